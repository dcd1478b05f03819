/*
 * Pins down LanguageHelper's handling of language codes by example: mapping, list splitting,
 * lookup, native names, auto-translation flags, the sorted culture lists and the English-or-German
 * guard. CultureScope lets the guard test change the thread culture and restores it afterwards.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using VelneLio.CommonRuntime.Translation;
using Xunit;

namespace VelneLio.Tests.CommonRuntime;

// Sets the thread's culture and UI culture; Dispose puts both back.
internal sealed class CultureScope : IDisposable
{
    /// <summary>
    /// Field initializers run before the constructor body replaces the cultures, so this captures
    /// the original pair for Dispose to restore.
    /// </summary>
    private readonly CultureInfo _c = CultureInfo.CurrentCulture, _ui = CultureInfo.CurrentUICulture;

    public CultureScope(string name) => Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo(name);

    public void Dispose()
    {
        Thread.CurrentThread.CurrentCulture = _c;
        Thread.CurrentThread.CurrentUICulture = _ui;
    }
}

public class LanguageHelperTests
{
    /// <summary>
    /// Matching ignores case. A region the table lacks falls back to the two-letter code (de-CH
    /// gives de), while a bare ZH maps to the four-letter zh-cn. Null, too-short and unknown codes
    /// all give en.
    /// </summary>
    [Theory]
    [InlineData("de-CH", "de")]
    [InlineData("zh-CN", "zh-cn")]
    [InlineData("ZH", "zh-cn")]
    [InlineData("x", "en")]
    [InlineData(null, "en")]
    [InlineData("qq-QQ", "en")]
    public void MapLanguageCode_GivesTableCodeOrEnglish(string code, string expected) =>
        Assert.Equal(expected, LanguageHelper.MapLanguageCode(code));

    /// <summary>
    /// de-CH maps to de, and the first table entry for de is de-DE, so the specific culture is
    /// de-DE rather than de-CH.
    /// </summary>
    [Theory]
    [InlineData("de-CH", "de-DE")]
    [InlineData("zh", "zh-CN")]
    public void CreateSpecificCulture_TakesFirstTableEntryOfMappedCode(string code, string expected) =>
        Assert.Equal(expected, LanguageHelper.CreateSpecificCulture(code).Name);

    [Fact]
    public void SplitLanguageCodes_DedupesLowercasesAndExpandsAll()
    {
        // Semicolons, commas and spaces all separate codes, and the output is lowercased without
        // duplicates, so " DE; en,de  fr" gives de, en, fr.
        Assert.Equal(new[] { "de", "en", "fr" }, LanguageHelper.SplitLanguageCodes(" DE; en,de  fr"));
        Assert.Empty(LanguageHelper.SplitLanguageCodes(null));
        var valid = LanguageHelper.ValidLanguageCodes;
        Assert.Contains("zh-CN", valid);
        Assert.Equal(valid.Select(c => c.ToLowerInvariant()), LanguageHelper.SplitLanguageCodes("{all}"));
    }

    /// <summary>
    /// An exact match ignores case (DE-de finds de-DE). Otherwise the two-letter prefix picks an
    /// entry (de-CH finds de-DE, zh finds zh-CN). Unknown codes and one-letter codes give null.
    /// </summary>
    [Theory]
    [InlineData("DE-de", "de-DE")]
    [InlineData("de-CH", "de-DE")]
    [InlineData("zh", "zh-CN")]
    [InlineData("qq-QQ", null)]
    [InlineData("q", null)]
    public void GetLanguageInfo_MatchesExactlyThenByPrefix(string code, string expected) =>
        Assert.Equal(expected, LanguageHelper.GetLanguageInfo(code)?.LanguageCode4);

    [Theory]
    [InlineData("DE", true)]
    [InlineData("zh-cn", true)]
    [InlineData("de-CH", false)]
    [InlineData(null, false)]
    public void IsLanguageSupported_NeedsExactCode(string code, bool expected) =>
        Assert.Equal(expected, LanguageHelper.IsLanguageSupported(code));

    [Fact]
    public void GetNativeLanguageName_UsesParentUnlessForce4()
    {
        Assert.Equal("Français", LanguageHelper.GetNativeLanguageName("fr"));
        Assert.Equal("Deutsch", LanguageHelper.GetNativeLanguageName("DE-de"));
        // For zh the expected name is zh-CN's own, which the next assertion shows differs from its
        // neutral parent's; fr and de give the neutral language names.
        var zh = CultureInfo.CreateSpecificCulture("zh-CN");
        Assert.Equal(zh.NativeName, LanguageHelper.GetNativeLanguageName("zh"));
        Assert.NotEqual(zh.Parent.NativeName, zh.NativeName);
        Assert.Null(LanguageHelper.GetNativeLanguageName("qq"));
    }

    [Theory]
    [InlineData("de", false)]
    [InlineData("FR", true)]
    [InlineData("qq", false)]
    public void IsAutoTranslated_ReadsTable(string code, bool expected) =>
        Assert.Equal(expected, LanguageHelper.IsAutoTranslated(code));

    [Fact]
    public void CultureLists_HoldEveryEntrySortedByParentName()
    {
        var all = LanguageHelper.AllTranslatableCultures;
        Assert.Contains(all, l => l.LanguageCode4 == "en-EN");
        Assert.All(all, l => Assert.Equal(l.LanguageCode2, l.CultureInfo.Parent.TwoLetterISOLanguageName));
        for (int i = 1; i < all.Length; i++)
        {
            // string.Compare uses the current culture, so the list must be ordered by language
            // display name rather than by code.
            Assert.True(string.Compare(all[i - 1].CultureInfo.Parent.DisplayName, all[i].CultureInfo.Parent.DisplayName) <= 0);
        }

        Assert.Equal(LanguageHelper.ValidLanguageCodes.OrderBy(c => c), LanguageHelper.AllEndUserCultures.Select(l => l.LanguageCode2Or4).OrderBy(c => c));
    }

    [Fact]
    public void LanguageSwitchGuard_SwitchesOtherLanguagesToEnglishAndBack()
    {
        using (new CultureScope("fr-FR"))
        {
            // Under fr-FR the guard switches both cultures to en-US and its Dispose restores
            // fr-FR; under de-DE it leaves the culture as it is.
            using (LanguageHelper.RestrictLanguageToEnglishOrGerman())
            {
                Assert.Equal("en-US", CultureInfo.CurrentCulture.Name);
                Assert.Equal("en-US", CultureInfo.CurrentUICulture.Name);
            }

            Assert.Equal("fr-FR", CultureInfo.CurrentCulture.Name);
            Assert.Equal("fr-FR", CultureInfo.CurrentUICulture.Name);
        }

        using (new CultureScope("de-DE"))
        using (LanguageHelper.RestrictLanguageToEnglishOrGerman())
        {
            Assert.Equal("de-DE", CultureInfo.CurrentCulture.Name);
        }
    }
}
