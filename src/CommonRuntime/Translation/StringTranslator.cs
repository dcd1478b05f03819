/*
 * Translates text using a resources type. TranslateScript replaces every TX(key) or TX(key,url)
 * token in the text with the resource string for that key, optionally wrapping part of it in a
 * link, while TranslateFull treats the whole text as one key. Both run AppResInformation
 * placeholder replacement before and after the lookup, so placeholders in the source text and in
 * the resource strings are both resolved.
 */
using System;
using System.Globalization;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using VelneLio.ApplicationResources;

namespace VelneLio.CommonRuntime.Translation
{
    [ComVisible(true)]
    public class StringTranslator
    {
        /// <summary>
        /// Built on first use and reused afterwards.
        /// </summary>
        private static Regex _regexText;
        public static Regex RegexText
        {
            get
            {
                // Group 1 is the key, up to the first comma or closing parenthesis; group 2 is the
                // text after the comma, up to the closing parenthesis. "TX(Help)" gives key "Help"
                // and an empty group 2, while "TX(Help,/faq)" also gives "/faq".
                return _regexText ?? (_regexText = new Regex(@"TX\(([^\)),]*)(?:,([^\))]*))*\)", RegexOptions.Compiled | RegexOptions.Singleline));
            }
        }

        public static string TranslateScript(string text, Type resourceType)
        {
            return TranslateScript(text, resourceType, null);
        }

        public static string TranslateScript(string text, Type resourceType, CultureInfo culture)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            text = AppResInformation.ReplacePlaceholders(text);
            var matchCollection = RegexText.Matches(text);
            var resourceManager = new ResourceManager(resourceType);
            foreach (Match currentMatch in matchCollection)
            {
                var resName = currentMatch.Groups[1].Value;
                // A null culture lets the resource manager use the current UI culture. Tokens
                // whose key is not found stay in the text unchanged.
                var resObject = culture == null ? resourceManager.GetObject(resName) : resourceManager.GetObject(resName, culture);
                if (resObject != null)
                {
                    var resValue = resObject.ToString();
                    var url = currentMatch.Groups.Count > 1 ? currentMatch.Groups[2].Value : null;
                    // A link is built only when a URL was given and the resource contains both {0}
                    // and {1}. With "See {0}the guide{1}" and URL "/faq", the token becomes See <a
                    // href="/faq">the guide</a>; otherwise the resource text replaces the token as
                    // is.
                    if (string.IsNullOrEmpty(url) || !resValue.Contains("{0}") || !resValue.Contains("{1}"))
                    {
                        // Replace swaps every occurrence of the same token at once.
                        text = text.Replace(currentMatch.Value, CleanText(resValue));
                    }
                    else
                    {
                        var startAnchor = "<a href=\"" + url + "\">";
                        text = text.Replace(currentMatch.Value, string.Format(CleanText(resValue), startAnchor, "</a>"));
                    }
                }
            }

            return AppResInformation.ReplacePlaceholders(text);
        }

        public static string TranslateFull(string text, Type resourceType, CultureInfo culture)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            text = AppResInformation.ReplacePlaceholders(text);
            var resourceManager = new ResourceManager(resourceType);
            // The whole text, after placeholder replacement, is the resource key; if it is not
            // found, the text is returned with only placeholders replaced.
            var resObject = culture == null ? resourceManager.GetObject(text) : resourceManager.GetObject(text, culture);
            if (resObject != null)
            {
                var resValue = resObject.ToString();
                text = text.Replace(text, CleanText(resValue));
            }

            return AppResInformation.ReplacePlaceholders(text);
        }

        /// <summary>
        /// Returns the text unchanged; every translated value passes through here.
        /// </summary>
        public static string CleanText(string text)
        {
            return text;
        }
    }
}
