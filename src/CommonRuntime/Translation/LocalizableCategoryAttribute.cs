/*
 * A category attribute whose text is looked up in a resources class. The string given to the
 * constructor is the resource key, and reflection reads the static ResourceManager and Culture
 * properties of the given type to fetch the translation.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;

namespace VelneLio.CommonRuntime.Translation
{
    [AttributeUsage(
        AttributeTargets.All,
        Inherited = false,
        AllowMultiple = true),
        ComVisible(true)]
    public sealed class LocalizableCategoryAttribute : CategoryAttribute
    {
        /// <summary>
        /// Must expose static ResourceManager and Culture properties, public or not; if either is
        /// missing, InvokeMember throws.
        /// </summary>
        private readonly Type resourcesType;

        public LocalizableCategoryAttribute(string category, Type resourcesType)
            : base(category)
        {
            this.resourcesType = resourcesType;
        }

        /// <summary>
        /// CategoryAttribute calls this with the category key and keeps the key itself when null
        /// comes back, which is what GetString returns for a missing key. A null Culture makes
        /// GetString use the current UI culture.
        /// </summary>
        protected override string GetLocalizedString(string value)
        {
            var resourceManager = resourcesType.InvokeMember(
                "ResourceManager",
                BindingFlags.Static |
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.GetProperty,
                null,
                null,
                new object[] { }) as ResourceManager;

#pragma warning disable IDE0002 // Simplify Member Access
            var resourceCulture = resourcesType.InvokeMember("Culture",
                BindingFlags.Static |
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.GetProperty,
                null,
                null,
                new object[] { }) as System.Globalization.CultureInfo;
#pragma warning restore IDE0002 // Simplify Member Access

            return resourceManager.GetString(value, resourceCulture);
        }
    }
}
