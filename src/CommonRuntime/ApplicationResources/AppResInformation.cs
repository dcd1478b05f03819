/*
 * Fills the placeholders that texts and resources may hold with values of the running program.
 */
using System.Reflection;

namespace VelneLio.ApplicationResources
{
    public static class AppResInformation
    {
        public const string ProductNamePlaceholder = "{ProductName}";

        /// <summary>
        /// The AssemblyProduct of the entry assembly, or of this assembly where there is no entry
        /// assembly or it names no product.
        /// </summary>
        public static string ProductName
        {
            get
            {
                var product = Assembly.GetEntryAssembly()?.GetCustomAttribute<AssemblyProductAttribute>()?.Product;
                return string.IsNullOrEmpty(product)
                    ? typeof(AppResInformation).Assembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product
                    : product;
            }
        }

        /// <summary>
        /// Replaces {ProductName} with <see cref="ProductName"/>; null and empty come back as they
        /// are.
        /// </summary>
        public static string ReplacePlaceholders(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            return text.Replace(ProductNamePlaceholder, ProductName);
        }
    }
}
