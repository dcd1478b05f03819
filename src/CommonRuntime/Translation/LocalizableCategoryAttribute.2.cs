using System;
using System.ComponentModel;
using System.Reflection;
using System.Resources;
using System.Globalization;

namespace VelneLio.CommonRuntime.Translation
{
   /// <summary>
   /// The category name is used as a resource key in resourcesType's ResourceManager with its
   /// Culture. CategoryAttribute calls GetLocalizedString and keeps the result; a null result
   /// leaves the original name.
   /// </summary>
   [AttributeUsage(AttributeTargets.All, Inherited = false, AllowMultiple = true)]
   public sealed class LocalizableCategoryAttribute : CategoryAttribute
   {
      private readonly Type resourcesType;

      public LocalizableCategoryAttribute(string category, Type resourcesType) : base(category)
      {
         this.resourcesType = resourcesType;
      }

      protected override string GetLocalizedString(string value)
      {
         var resourceManager = resourcesType.InvokeMember("ResourceManager", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.GetProperty, null, null, new object[0]) as ResourceManager;
         var cultureInfo = resourcesType.InvokeMember("Culture", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.GetProperty, null, null, new object[0]) as CultureInfo;

         return resourceManager.GetString(value, cultureInfo);
      }
   }
}
