/*
 * Holds the fixed table of supported languages and answers questions about it: mapping raw codes
 * to supported two- or four-letter codes, finding LanguageInfo entries, native names and cultures,
 * and parsing code lists. Lookups walk SpecificValidLanguageCodes in declaration order and return
 * the first match, so the table's order decides ties. The end-user and translatable views build
 * and sort a new array on each call. LanguageSwitchGuard is a disposable scope that forces the
 * creating thread to en-US unless its culture is already German or English, and restores the saved
 * cultures on Dispose.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;
using System.Threading;

namespace VelneLio.CommonRuntime.Translation
{
   public static class LanguageHelper
   {
      /// <summary>
      /// Fallback used whenever a code is empty, too short or unknown.
      /// </summary>
      public const string DefaultLanguageCode2 = "en";


      /// <summary>
      /// Use in a using block: the returned guard switches the current thread to en-US unless it is
      /// already German or English, and Dispose switches back.
      /// </summary>
      public static LanguageSwitchGuard RestrictLanguageToEnglishOrGerman()
      {
         return new LanguageSwitchGuard();
      }

      /// <summary>
      /// Example: "DE, en;de" gives ["de", "en"]: splits on comma, semicolon and space, trims,
      /// lowercases and keeps only the first of duplicates. Null or empty gives an empty array.
      /// </summary>
      public static string[] SplitLanguageCodes(string raw)
      {
         if (string.IsNullOrEmpty(raw))
         {
            return new string[0];
         }

         // The literal {all} expands to every end-user-ready code before splitting.
         if (raw == "{all}")
         {
            raw = string.Join(",", ValidLanguageCodes);
         }

         var ret = new List<string>();
         var split = raw.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
         foreach (string item in split)
         {
            string i = item.Trim().ToLowerInvariant();
            if (!ret.Contains(i))
            {
               ret.Add(i);
            }
         }

         return ret.ToArray();
      }

      /// <summary>
      /// Example: "/help/{L2}/" with "de" gives "/help/de/"; the match is case-sensitive, and null
      /// or empty input comes back unchanged.
      /// </summary>
      public static string ReplaceLanguagePlaceholder(string s, string lang2)
      {
         if (string.IsNullOrEmpty(s))
         {
            return s;
         }

         // The r.lang may contain "{L2}" which has to be replaced by the language code. This way
         // language specific hyperlinks can be created easier within the translation - without coding.

         return s.Replace("{L2}", lang2);
      }

      /// <summary>
      /// Master table; lookups return the first match, so order matters. Only zh-CN has Force4,
      /// which keeps its four-letter code instead of collapsing to zh. Every entry is EndUserReady,
      /// so the end-user and translatable lists currently hold the same languages.
      /// </summary>
      private static readonly List<LanguageInfo> SpecificValidLanguageCodes = new List<LanguageInfo>
                                                                              {
                                                                                 new LanguageInfo {LanguageCode4 = "de-DE", AutoTranslated = false, EndUserReady = true},
                                                                                 new LanguageInfo {LanguageCode4 = "en-EN", AutoTranslated = false, EndUserReady = true},
                                                                                 new LanguageInfo {LanguageCode4 = "tr-TR", AutoTranslated = false, EndUserReady = true},
                                                                                 new LanguageInfo {LanguageCode4 = "da-DK", AutoTranslated = false, EndUserReady = true},
                                                                                 new LanguageInfo {LanguageCode4 = "zh-CN", AutoTranslated = true, EndUserReady = true, Force4 = true},

                                                                                 new LanguageInfo {LanguageCode4 = "es-ES", AutoTranslated = true, EndUserReady = true},
                                                                                 new LanguageInfo {LanguageCode4 = "ja-JP", AutoTranslated = true, EndUserReady = true},
                                                                                 new LanguageInfo {LanguageCode4 = "pt-PT", AutoTranslated = true, EndUserReady = true},
                                                                                 new LanguageInfo {LanguageCode4 = "ar-AE", AutoTranslated = true, EndUserReady = true},
                                                                                 new LanguageInfo {LanguageCode4 = "fr-FR", AutoTranslated = true, EndUserReady = true},
                                                                                 new LanguageInfo {LanguageCode4 = "ru-RU", AutoTranslated = true, EndUserReady = true},
                                                                                 new LanguageInfo {LanguageCode4 = "ko-KR", AutoTranslated = true, EndUserReady = true},
                                                                                 new LanguageInfo {LanguageCode4 = "it-IT", AutoTranslated = true, EndUserReady = true},
                                                                                 new LanguageInfo {LanguageCode4 = "pl-PL", AutoTranslated = true, EndUserReady = true},
                                                                                 new LanguageInfo {LanguageCode4 = "nl-NL", AutoTranslated = true, EndUserReady = true},
                                                                                 new LanguageInfo {LanguageCode4 = "sv-SE", AutoTranslated = true, EndUserReady = true},
                                                                                 new LanguageInfo {LanguageCode4 = "fi-FI", AutoTranslated = true, EndUserReady = true},
                                                                                 new LanguageInfo {LanguageCode4 = "sk-SK", AutoTranslated = true, EndUserReady = true},
                                                                                 new LanguageInfo {LanguageCode4 = "cs-CZ", AutoTranslated = true, EndUserReady = true},
                                                                                 new LanguageInfo {LanguageCode4 = "he-IL", AutoTranslated = true, EndUserReady = true},
                                                                                 new LanguageInfo {LanguageCode4 = "hi-IN", AutoTranslated = true, EndUserReady = true},
                                                                                 new LanguageInfo {LanguageCode4 = "id-ID", AutoTranslated = true, EndUserReady = true},
                                                                                 new LanguageInfo {LanguageCode4 = "el-GR", AutoTranslated = true, EndUserReady = true},
                                                                                 new LanguageInfo {LanguageCode4 = "fa-IR", AutoTranslated = true, EndUserReady = true},
                                                                                 new LanguageInfo {LanguageCode4 = "hu-HU", AutoTranslated = true, EndUserReady = true},
                                                                                 new LanguageInfo {LanguageCode4 = "nb-NO", AutoTranslated = true, EndUserReady = true},
                                                                                 new LanguageInfo {LanguageCode4 = "ro-RO", AutoTranslated = true, EndUserReady = true},
                                                                                 new LanguageInfo {LanguageCode4 = "vi-VN", AutoTranslated = true, EndUserReady = true},
                                                                                 new LanguageInfo {LanguageCode4 = "bg-BG", AutoTranslated = true, EndUserReady = true},
                                                                                 new LanguageInfo {LanguageCode4 = "et-EE", AutoTranslated = true, EndUserReady = true},
                                                                                 new LanguageInfo {LanguageCode4 = "lv-LV", AutoTranslated = true, EndUserReady = true},
                                                                                 new LanguageInfo {LanguageCode4 = "lt-LT", AutoTranslated = true, EndUserReady = true},
                                                                                 new LanguageInfo {LanguageCode4 = "sl-SI", AutoTranslated = true, EndUserReady = true},
                                                                                 new LanguageInfo {LanguageCode4 = "uk-UA", AutoTranslated = true, EndUserReady = true}
                                                                              };
      /// <summary>
      /// Builds a new array on each access, in table order, from end-user-ready entries only.
      /// </summary>
      public static string[] ValidLanguageCodes
      {
         get
         {
            var list = new List<string>();
            foreach (var lang in SpecificValidLanguageCodes)
            {
               if (lang.EndUserReady)
               {
                  list.Add(lang.LanguageCode2Or4);
               }
            }

            return list.ToArray();
         }
      }

      /// <summary>
      /// Neutral culture for the default code en.
      /// </summary>
      public static readonly CultureInfo DefaultCulture = new CultureInfo(DefaultLanguageCode2);

      /// <summary>
      /// Only lowercases; no trimming or validation, so "DE-de" becomes "de-de".
      /// </summary>
      public static string NormalizeLanguageCode(string languageCodeIso639)
      {
         if (string.IsNullOrEmpty(languageCodeIso639))
         {
            return DefaultLanguageCode2;
         }

         return languageCodeIso639.ToLowerInvariant();
      }

      /// <summary>
      /// New array on each call, with all entries sorted by the display name of their parent
      /// culture.
      /// </summary>
      public static LanguageInfo[] AllTranslatableCultures
      {
         get
         {
            var list = new List<LanguageInfo>();

            foreach (var code in SpecificValidLanguageCodes)
            {
               list.Add(code);
            }

            list.Sort((x, y) => string.Compare(x.CultureInfo.Parent.DisplayName, y.CultureInfo.Parent.DisplayName));
            return list.ToArray();
         }
      }

      /// <summary>
      /// Same sort as AllTranslatableCultures but filtered to EndUserReady; IsLanguageSupported and
      /// GetLanguageInfo iterate this, so each of their calls sorts the table again.
      /// </summary>
      public static LanguageInfo[] AllEndUserCultures
      {
         get
         {
            var list = new List<LanguageInfo>();

            foreach (var code in SpecificValidLanguageCodes)
            {
               if (code.EndUserReady)
               {
                  list.Add(code);
               }
            }

            list.Sort((x, y) => string.Compare(x.CultureInfo.Parent.DisplayName, y.CultureInfo.Parent.DisplayName));
            return list.ToArray();
         }
      }

      /// <summary>
      /// Matches the two-letter ISO name or the full culture name, ignoring case; lang2Or4 must not
      /// be null. Returns null when nothing matches.
      /// </summary>
      public static string GetNativeLanguageName(string lang2Or4)
      {
         foreach (var lang in SpecificValidLanguageCodes)
         {
            if (lang.CultureInfo.TwoLetterISOLanguageName.ToLowerInvariant() == lang2Or4.ToLowerInvariant() ||
               lang.CultureInfo.Name.ToLowerInvariant() == lang2Or4.ToLowerInvariant())
            {
               // Force4 entries use the specific culture's native name, which can include the
               // region; all others use the neutral parent's name.
               if (lang.Force4)
               {
                  return UppercaseFirst(lang.CultureInfo.NativeName);
               }

               var parentCultureInfo = lang.CultureInfo.Parent;
               return UppercaseFirst(parentCultureInfo.NativeName);
            }
         }

         return null;
      }

      /// <summary>
      /// Normalizes first, so null or empty is checked as en; compares only against two-letter
      /// codes and returns false for unknown ones.
      /// </summary>
      public static bool IsAutoTranslated(string lang2)
      {
         lang2 = NormalizeLanguageCode(lang2);

         foreach (var lang in SpecificValidLanguageCodes)
         {
            if (lang.LanguageCode2 == lang2)
            {
               return lang.AutoTranslated;
            }
         }

         return false;
      }

      /// <summary>
      /// Returns an empty string, never null, for null or empty input; uppercases with the current
      /// culture, e.g. deutsch becomes Deutsch.
      /// </summary>
      public static string UppercaseFirst(string s)
      {
         if (string.IsNullOrEmpty(s))
         {
            return string.Empty;
         }

         char[] a = s.ToCharArray();
         a[0] = char.ToUpper(a[0]);
         return new string(a);
      }

      // de-DE -> de
      // de-CH -> de
      // en-EN -> en
      public static string MapLanguageCode(string lang2Or4)
      {
         // Shorter than two characters after trimming cannot hold a language code.
         if (string.IsNullOrEmpty(lang2Or4) || lang2Or4.Trim().Length < 2)
         {
            // error
            return DefaultLanguageCode2;
         }

         // Example: de-CH has no exact entry, but its first two letters match the parent of de-DE,
         // giving de; zh or zh-CN hits the Force4 entry and gives zh-cn.
         foreach (var lang in SpecificValidLanguageCodes)
         {
            if (lang.Force4 && (lang2Or4.ToLowerInvariant() == lang.LanguageCode4.ToLowerInvariant() || lang2Or4.ToLowerInvariant() == lang.LanguageCode2.ToLowerInvariant()))
            {
               return lang.LanguageCode4.ToLowerInvariant();
            }

            // Compares only the first two characters, so any region of a listed language maps to
            // that language.
            var parentCultureInfo = lang.CultureInfo.Parent;
            if (lang2Or4.Substring(0, 2).ToLowerInvariant() == parentCultureInfo.TwoLetterISOLanguageName.ToLowerInvariant())
            {
               return parentCultureInfo.TwoLetterISOLanguageName.ToLowerInvariant();
            }
         }

         // Unmatched codes such as xx-YY fall back to en.
         return DefaultLanguageCode2;
      }

      /// <summary>
      /// Case-insensitive exact match; null or empty arguments give false.
      /// </summary>
      public static bool Contains(string[] languageCodes2, string language2)
      {
         if (languageCodes2 == null || languageCodes2.Length <= 0)
         {
            return false;
         }

         if (string.IsNullOrEmpty(language2))
         {
            return false;
         }

         var list = new List<string>(languageCodes2);
         return list.Find(s => string.Compare(s, language2, true) == 0) != null;
      }

      /// <summary>
      /// Maps the input first, then takes the first table entry whose lowercased four-letter code
      /// starts with the result; e.g. de-AT maps to de and yields a culture for de-DE. Returns null
      /// when no entry starts with it.
      /// </summary>
      public static CultureInfo CreateSpecificCulture(string s)
      {
         s = MapLanguageCode(s);

         foreach (LanguageInfo lang in SpecificValidLanguageCodes)
         {
            if (lang.LanguageCode4.ToLowerInvariant().StartsWith(s))
            {
               return CultureInfo.CreateSpecificCulture(lang.LanguageCode4);
            }
         }

         return null;
      }

      /// <summary>
      /// Only exact two- or four-letter matches count, ignoring case; unlike GetLanguageInfo, there
      /// is no fallback to the first two letters.
      /// </summary>
      public static bool IsLanguageSupported(string browserLanguage2Or4)
      {
         if (string.IsNullOrEmpty(browserLanguage2Or4))
         {
            return false;
         }

         foreach (var lang in AllEndUserCultures)
         {
            if (string.Compare(lang.LanguageCode2, browserLanguage2Or4, true) == 0 || string.Compare(lang.LanguageCode4, browserLanguage2Or4, true) == 0)
            {
               return true;
            }
         }

         return false;
      }

      public static LanguageInfo GetLanguageInfo(CultureInfo ci)
      {
         // Looks up by the culture's full name, e.g. de-AT.
         return GetLanguageInfo(ci.Name);
      }

      /// <summary>
      /// Tries an exact match first, then, for longer codes, the first two letters alone; e.g.
      /// de-AT finds no entry, then de finds de-DE. Returns null if both fail.
      /// </summary>
      public static LanguageInfo GetLanguageInfo(string lang2Or4)
      {
         foreach (var lang in AllEndUserCultures)
         {
            if (string.Compare(lang.LanguageCode2, lang2Or4, true) == 0 || string.Compare(lang.LanguageCode4, lang2Or4, true) == 0)
            {
               return lang;
            }
         }

         if (lang2Or4.Length > 2)
         {
            lang2Or4 = lang2Or4.Substring(0, 2);
            foreach (var lang in AllEndUserCultures)
            {
               if (string.Compare(lang.LanguageCode2, lang2Or4, true) == 0 || string.Compare(lang.LanguageCode4, lang2Or4, true) == 0)
               {
                  return lang;
               }
            }
         }

         return null;
      }
   }

   /// <summary>
   /// Restores the thread's cultures when disposed; only the thread that created it is ever changed
   /// back.
   /// </summary>
   public sealed class LanguageSwitchGuard : IDisposable
   {
      private CultureInfo _initialCulture;
      private CultureInfo _initialUICulture;
      /// <summary>
      /// Captured at construction, so the guard belongs to the thread that called
      /// RestrictLanguageToEnglishOrGerman.
      /// </summary>
      private readonly Thread _thread = Thread.CurrentThread;

      internal LanguageSwitchGuard()
      {
         // Only CurrentCulture is tested, but both cultures are switched; for a German or English
         // thread the fields stay null and Dispose changes nothing. Example: an fr-FR thread runs
         // as en-US until the guard is disposed.
         if (!(
            Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName.StartsWith("de", StringComparison.CurrentCultureIgnoreCase) ||
            Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName.StartsWith("en", StringComparison.CurrentCultureIgnoreCase)))
         {
            _initialCulture = Thread.CurrentThread.CurrentCulture;
            _initialUICulture = Thread.CurrentThread.CurrentUICulture;

            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
         }
      }
      /// <summary>
      /// Runs doDispose too, which returns at once on the finalizer thread.
      /// </summary>
      ~LanguageSwitchGuard()
      {
         doDispose();
      }

      public void Dispose()
      {
         // The finalizer is suppressed first because the restoring work is done here.
         GC.SuppressFinalize(this);
         doDispose();
      }

      private void doDispose()
      {
         // Only the creating thread is restored, never the finalizer's thread.
         if (Thread.CurrentThread != _thread)
         {
            return;
         }
         // Fields are cleared before assigning, so a second Dispose has nothing left to restore.
         if (_initialCulture != null)
         {
            CultureInfo ci = _initialCulture;
            _initialCulture = null;
            Thread.CurrentThread.CurrentCulture = ci;
         }
         if (_initialUICulture != null)
         {
            CultureInfo ci = _initialUICulture;
            _initialUICulture = null;
            Thread.CurrentThread.CurrentUICulture = ci;
         }
      }
   }
}
