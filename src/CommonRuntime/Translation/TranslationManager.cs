/*
 * Holds translations loaded from simple key=value text, one table per lowercase language code, and
 * looks strings up in the current UI language with fallback to English. Codes are normalized the
 * same way on load and on lookup, so null or empty means "en" and case does not matter. A key
 * missing from a loaded language throws rather than falling back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;

namespace VelneLio.CommonRuntime.Translation
{
    [ComVisible(true)]
    public class TranslationManager
    {
        /// <summary>
        /// Maps a language code to its key-to-value table; loading the same language again replaces
        /// its whole table.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, string>> _languageCodesIso639 = new Dictionary<string, Dictionary<string, string>>();

        private const string DefaultLanguage = "en";
        /// <summary>
        /// Stored for keys whose value is empty in the file.
        /// </summary>
        private const string FallBackValue = "";

        public static string GetLanguageCodeIso639(CultureInfo cultureInfo)
        {
            if (cultureInfo == null)
            {
                throw new ArgumentNullException("cultureInfo");
            }

            // TwoLetterISOLanguageName is lowercase, for example "de" for de-CH, so it matches
            // normalized codes.
            return cultureInfo.TwoLetterISOLanguageName;
        }

        /// <summary>
        /// Returns the loaded language codes sorted, for example "de" before "en".
        /// </summary>
        public string[] GetAvailableLanguages()
        {
            var returnList = new List<string>();
            foreach (var current in _languageCodesIso639)
            {
                returnList.Add(current.Key);
            }
            returnList.Sort();
            return returnList.ToArray();
        }

        /// <summary>
        /// Loads the content only if its language is English or the current UI language; content
        /// for any other language is ignored without error.
        /// </summary>
        public void CheckLoadLanguageFileSimple(
            string languageCodeIso639,
            string fileContent)
        {
            languageCodeIso639 = normalizeLanguageCode(languageCodeIso639);

            if (languageCodeIso639 == DefaultLanguage)
            {
                LoadLanguageFileSimple(languageCodeIso639, fileContent);
                return;
            }

            if (languageCodeIso639 == GetLanguageCodeIso639(CultureInfo.CurrentUICulture))
            {
                LoadLanguageFileSimple(languageCodeIso639, fileContent);
                return;
            }
        }

        public void LoadLanguageFileSimple(
            string languageCodeIso639,
            string fileContent)
        {
            languageCodeIso639 = normalizeLanguageCode(languageCodeIso639);

            // Null or empty content throws, so a language is never registered from no content.
            if (string.IsNullOrEmpty(fileContent))
            {
                throw new ArgumentNullException("fileContent");
            }

            var languageValues = new Dictionary<string, string>();
            // Lines are split on Environment.NewLine, which is CR LF on Windows, and blank lines
            // are dropped.
            var lines = fileContent.Trim().Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var currentLine in lines)
            {
                var splitted = currentLine.Split(new char[] { '=' });
                // A line is kept only if it has exactly one '=', so lines without one and values
                // containing '=' are skipped. "Title = Hello" gives key "Title" and value "Hello",
                // and a repeated key keeps its last value.
                if (splitted.Length == 2)
                {
                    var key = splitted[0].Trim();
                    var value = splitted[1].Trim();
                    languageValues[key] = prepareValue(value);
                }
            }

            _languageCodesIso639[languageCodeIso639] = languageValues;
        }

        private static string prepareValue(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return FallBackValue;
            }

            // Turns the two-character escapes \r, \n and \t written in the file into real carriage
            // return, line feed and tab characters, so "A\nB" becomes two lines.
            return s.Replace("\\r", "\r").Replace("\\n", "\n").Replace("\\t", "\t");
        }

        public string GetValue(string key)
        {
            // Uses the two-letter code of the current UI culture.
            return GetValue(GetLanguageCodeIso639(CultureInfo.CurrentUICulture), key);
        }

        public string GetValue(string languageCodeIso639, string key)
        {
            languageCodeIso639 = normalizeLanguageCode(languageCodeIso639);

            Dictionary<string, string> languageValues;
            // For a loaded language the key must exist in that language's table; a missing key
            // throws even if English has it.
            if (_languageCodesIso639.TryGetValue(languageCodeIso639, out languageValues))
            {
                string value;
                if (languageValues.TryGetValue(key, out value))
                {
                    return value;
                }

                throwNotPresent(languageCodeIso639, key);

                return FallBackValue;
            }

            // A language that is not loaded falls back to English once; if English is not loaded
            // either, the lookup throws.
            if (languageCodeIso639 == DefaultLanguage)
            {
                throwNotPresent(languageCodeIso639, key);
                return FallBackValue;
            }

            return GetValue(DefaultLanguage, key);
        }

        /// <summary>
        /// Always throws a plain Exception naming the language and the key.
        /// </summary>
        private static void throwNotPresent(string languageCodeIso639, string key)
        {
            throw new Exception(string.Format("For language '{0}', there is no string with key '{1}'.", languageCodeIso639, key));
        }

        /// <summary>
        /// For example, "DE" becomes "de", and null or empty becomes "en".
        /// </summary>
        private static string normalizeLanguageCode(string languageCodeIso639)
        {
            if (string.IsNullOrEmpty(languageCodeIso639))
            {
                return DefaultLanguage;
            }

            return languageCodeIso639.ToLowerInvariant();
        }

        /// <summary>
        /// Returns true for the listed right-to-left language codes; null or empty is treated as
        /// "en" and gives false.
        /// </summary>
        public bool IsLanguageRtl(string languageCodeIso639)
        {
            languageCodeIso639 = normalizeLanguageCode(languageCodeIso639);

            switch (languageCodeIso639.ToLower())
            {
                case "ar": // Arabic
                case "arc": // Aramaic
                case "dv": // Divehi
                case "fa": // Persian
                case "ha": // Hausa
                case "he": // Hebrew
                case "ks": // Kashmiri
                case "ku": // Kurdish
                case "ps": // Pashto
                case "ur": // Urdu
                case "yi": // Yiddish
                    {
                        return true;
                    }
            }

            return false;
        }
    }
}
