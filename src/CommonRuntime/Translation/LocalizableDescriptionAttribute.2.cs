using System;
using System.ComponentModel;
using System.Reflection;
using System.Resources;
using System.Globalization;

namespace VelneLio.CommonRuntime.Translation
{
   /// <summary>
   /// The given description is a resource key. It is looked up through the static ResourceManager
   /// and Culture properties of resourcesType.
   /// </summary>
   [AttributeUsage(AttributeTargets.All, Inherited = false, AllowMultiple = true)]
   public sealed class LocalizableDescriptionAttribute : DescriptionAttribute
   {
      private readonly Type resourcesType;
      private bool isLocalized;

      public LocalizableDescriptionAttribute(string description, Type resourcesType) : base(description)
      {
         this.resourcesType = resourcesType;
      }

      public override string Description
      {
         get
         {
            if (!isLocalized)
            {
               var resourceManager = resourcesType.InvokeMember("ResourceManager", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.GetProperty, null, null, new object[0]) as ResourceManager;
               var cultureInfo = resourcesType.InvokeMember("Culture", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.GetProperty, null, null, new object[0]) as CultureInfo;

               // The flag is set before the lookup, so the key is replaced at most once. Later
               // reads return the stored text even if the culture changes.
               isLocalized = true;

               DescriptionValue = resourceManager.GetString(DescriptionValue, cultureInfo);
            }

            return DescriptionValue;
         }
      }
   }
}
