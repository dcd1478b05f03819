using System.Globalization;

namespace VelneLio.CommonRuntime.Translation
{
    /// <summary>
    /// One entry of LanguageHelper's language table.
    /// </summary>
    public sealed class LanguageInfo
    {
        private CultureInfo _cultureInfo;

        /// <summary>
        /// The specific culture code, for example "de-DE".
        /// </summary>
        public string LanguageCode4 { get; set; }

        /// <summary>
        /// The lowercase two-letter code, for example "de".
        /// </summary>
        public string LanguageCode2 => LanguageCode4.Substring(0, 2).ToLowerInvariant();

        /// <summary>
        /// The four-letter code for Force4 entries, the two-letter code for all others.
        /// </summary>
        public string LanguageCode2Or4 => Force4 ? LanguageCode4 : LanguageCode2;

        public bool AutoTranslated { get; set; }

        public bool EndUserReady { get; set; }

        /// <summary>
        /// The language is known by its four-letter code only, for example "zh-CN".
        /// </summary>
        public bool Force4 { get; set; }

        /// <summary>
        /// Made with CultureInfo.CreateSpecificCulture, which also takes codes such as "en-EN"
        /// that name no culture of their own.
        /// </summary>
        public CultureInfo CultureInfo => _cultureInfo ?? (_cultureInfo = CultureInfo.CreateSpecificCulture(LanguageCode4));
    }
}
