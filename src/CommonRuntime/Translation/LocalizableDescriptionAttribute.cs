/*
 * A description attribute that treats the constructor's text as a resource key. On the first read
 * of Description, it replaces that text with the string found through the resources type's static
 * ResourceManager and Culture properties.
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
    public sealed class LocalizableDescriptionAttribute : DescriptionAttribute
    {
        private readonly Type resourcesType;

        /// <summary>
        /// Makes the lookup run only on the first read; later reads return the stored translation.
        /// </summary>
        private bool isLocalized;

        public LocalizableDescriptionAttribute(string description, Type resourcesType)
            : base(description)
        {
            this.resourcesType = resourcesType;
        }

        public override string Description
        {
            get
            {
                if (!isLocalized)
                {
                    var resourceManager = resourcesType.InvokeMember(
                        "ResourceManager",
                        BindingFlags.Static | BindingFlags.Public |
                            BindingFlags.NonPublic | BindingFlags.GetProperty,
                        null,
                        null,
                        new object[] { }) as ResourceManager;

#pragma warning disable IDE0002 // Simplify Member Access
                    var resourceCulture = resourcesType.InvokeMember("Culture",
                        BindingFlags.Static | BindingFlags.Public |
                            BindingFlags.NonPublic | BindingFlags.GetProperty,
                        null,
                        null,
                        new object[] { }) as System.Globalization.CultureInfo;
#pragma warning restore IDE0002 // Simplify Member Access

                    // Set before the lookup, so if GetString throws, later reads return the
                    // untranslated key without retrying.
                    isLocalized = true;
                    // Overwrites the key with the translation. A missing key makes GetString
                    // return null, so Description becomes null; a null Culture means the current
                    // UI culture.
                    DescriptionValue = resourceManager.GetString(
                        DescriptionValue,
                        resourceCulture);
                }

                return DescriptionValue;
            }
        }
    }
}
