/*
 * A display-name attribute that uses the constructor's text as a resource key. On the first read
 * of DisplayName, it replaces that text with the translation from the resources type's static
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
        AllowMultiple = true), ComVisible(true)]
    public sealed class LocalizableDisplayNameAttribute : DisplayNameAttribute
    {
        private readonly Type resourcesType;

        /// <summary>
        /// Ensures the reflection lookup runs once; afterwards DisplayNameValue holds the
        /// translation.
        /// </summary>
        private bool isLocalized = false;

        public LocalizableDisplayNameAttribute(string displayName, Type resourcesType)
            : base(displayName)
        {
            this.resourcesType = resourcesType;
        }

        public override string DisplayName
        {
            get
            {
                if (!isLocalized)
                {
                    // These are direct casts, so a property of another type throws
                    // InvalidCastException here; a null Culture is allowed and means the current
                    // UI culture.
                    var resourceManager = (ResourceManager)resourcesType.InvokeMember("ResourceManager", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.GetProperty, null, null, new object[] { });
                    var resourceCulture = (System.Globalization.CultureInfo)resourcesType.InvokeMember("Culture", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.GetProperty, null, null, new object[] { });
                    isLocalized = true;
                    // A key missing from the resources yields null, which then stays as the
                    // display name.
                    DisplayNameValue = resourceManager.GetString(DisplayNameValue, resourceCulture);
                }

                return DisplayNameValue;
            }
        }
    }
}
