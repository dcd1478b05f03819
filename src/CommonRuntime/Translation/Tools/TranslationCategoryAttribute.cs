/*
 * A category attribute whose constructor text is a resource key, translated through the static
 * ResourceManager and Culture properties that reflection reads from the given resources type.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;

namespace VelneLio.CommonRuntime.Translation.Tools
{
    [AttributeUsage(
        AttributeTargets.All,
        Inherited = false,
        AllowMultiple = true)]
    [ComVisible(true)]
    public sealed class TranslationCategoryAttribute : CategoryAttribute
    {
        /// <summary>
        /// Must expose static ResourceManager and Culture properties, public or not; if either is
        /// missing, InvokeMember throws.
        /// </summary>
        private readonly Type resourcesType;

        public TranslationCategoryAttribute(string category, Type resourcesType)
            : base(category)
        {
            this.resourcesType = resourcesType;
        }

        /// <summary>
        /// CategoryAttribute calls this with the key and keeps the key when null is returned, which
        /// is what GetString does for a missing key. A null Culture means the current UI culture.
        /// </summary>
        protected override string GetLocalizedString(string value)
        {
            var resourceManager = resourcesType.InvokeMember(
                "ResourceManager",
                BindingFlags.Static | BindingFlags.Public |
                BindingFlags.NonPublic | BindingFlags.GetProperty,
                null,
                null,
                new object[] { }) as ResourceManager;

            var resourceCulture = resourcesType.InvokeMember(
                "Culture",
                BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.GetProperty,
                null,
                null,
                new object[] { }) as System.Globalization.CultureInfo;

            return resourceManager.GetString(value, resourceCulture);
        }
    }
}
