/*
 * Tests translation at three levels. TranslationManager loads simple key=value text and falls back
 * to English. StringTranslator and the Localizable attributes look texts up in the TestStrings
 * resources. AppResInformation fills in the product name. ProductName computes the value the tests
 * expect to be inserted: the entry assembly's product attribute, or VelneLio when that is absent
 * or empty.
 */
using System;
using System.Globalization;
using System.Reflection;
using VelneLio.ApplicationResources;
using VelneLio.CommonRuntime.Translation;
using VelneLio.CommonRuntime.Translation.Tools;
using Xunit;

namespace VelneLio.Tests.CommonRuntime;

public class TranslationTests
{
    private static string Lines(params string[] lines) => string.Join(Environment.NewLine, lines);

    private static string ProductName
    {
        get
        {
            var product = Assembly.GetEntryAssembly()?.GetCustomAttribute<AssemblyProductAttribute>()?.Product;
            return string.IsNullOrEmpty(product) ? "VelneLio" : product;
        }
    }

    [Fact]
    public void LoadLanguageFileSimple_ParsesLines_AndUnloadedLanguageFallsBackToEnglish()
    {
        var tm = new TranslationManager();
        // Keys and values are trimmed and \n becomes a newline. A line without "=" is skipped, and
        // a line with two "=" signs is not stored at all, so looking up x throws. An empty value
        // is kept as an empty string.
        tm.LoadLanguageFileSimple("EN", Lines(" Title = Hello ", "Multi=A\\nB", "no separator", "x=y=z", "Empty="));

        Assert.Equal("Hello", tm.GetValue("en", "Title"));
        Assert.Equal("A\nB", tm.GetValue("en", "Multi"));
        Assert.Equal("", tm.GetValue("en", "Empty"));
        Assert.Throws<Exception>(() => tm.GetValue("en", "x"));
        // fr was never loaded, so the lookup falls back to English.
        Assert.Equal("Hello", tm.GetValue("fr", "Title"));
        Assert.Throws<ArgumentNullException>(() => tm.LoadLanguageFileSimple("de", ""));
    }

    [Fact]
    public void GetValue_ThrowsForKeyMissingInLoadedLanguage()
    {
        // With nothing loaded there is no English to fall back to, so the lookup throws. Once de
        // is loaded, a key missing from it throws a message naming 'de' instead of falling back.
        Assert.Throws<Exception>(() => new TranslationManager().GetValue("fr", "K"));
        var tm = new TranslationManager();
        tm.LoadLanguageFileSimple("en", "K=v");
        tm.LoadLanguageFileSimple("de", "Other=w");
        Assert.Contains("'de'", Assert.Throws<Exception>(() => tm.GetValue("de", "K")).Message);
    }

    [Theory]
    [InlineData("AR", true)]
    [InlineData("de", false)]
    [InlineData(null, false)]
    public void IsLanguageRtl(string code, bool expected) => Assert.Equal(expected, new TranslationManager().IsLanguageRtl(code));

    [Fact]
    public void CheckLoadLanguageFileSimple_LoadsOnlyEnglishAndUiLanguage()
    {
        using (new CultureScope("de-DE"))
        {
            var tm = new TranslationManager();
            // The UI culture is de-DE, so only de and English (the null code) are loaded and fr is
            // ignored. GetValue without a language uses the UI language, and fr falls back to
            // English.
            tm.CheckLoadLanguageFileSimple("fr", "K=fr");
            tm.CheckLoadLanguageFileSimple("DE", "K=de");
            tm.CheckLoadLanguageFileSimple(null, "K=en");
            Assert.Equal(new[] { "de", "en" }, tm.GetAvailableLanguages());
            Assert.Equal("de", tm.GetValue("K"));
            Assert.Equal("en", tm.GetValue("fr", "K"));
        }
    }

    [Fact]
    public void TranslateScript_ReplacesKnownTokens_WithLinkWhenUrlGiven()
    {
        // TX(Key) becomes the resource value, and TX(Link,url) wraps it in an anchor. Without a
        // url, the {0} and {1} markers surround it instead. Unknown keys stay as written, and
        // {ProductName} is replaced.
        Assert.Equal(
            "Hallo See <a href=\"/faq\">the guide</a> See {0}the guide{1} TX(Nope) Hallo " + ProductName,
            StringTranslator.TranslateScript("TX(Hello) TX(Link,/faq) TX(Link) TX(Nope) TX(Hello) {ProductName}", typeof(TestStrings)));
        Assert.Equal("Hallo", StringTranslator.TranslateScript("TX(Hello)", typeof(TestStrings), CultureInfo.InvariantCulture));
    }

    [Fact]
    public void TranslateFull_LooksUpWholeText_AndReplacesPlaceholders()
    {
        Assert.Equal("Hallo", StringTranslator.TranslateFull("Hello", typeof(TestStrings), null));
        Assert.Equal(ProductName + " rocks", StringTranslator.TranslateFull("Product", typeof(TestStrings), CultureInfo.InvariantCulture));
        Assert.Equal("Nope", StringTranslator.TranslateFull("Nope", typeof(TestStrings), null));
    }

    [Fact]
    public void LocalizableAttributes_TranslateTheirKeyOnce()
    {
        Assert.Equal("Hallo", new LocalizableCategoryAttribute("Hello", typeof(TestStrings)).Category);
        Assert.Equal("Nope", new LocalizableCategoryAttribute("Nope", typeof(TestStrings)).Category);
        Assert.Equal("Hallo", new TranslationCategoryAttribute("Hello", typeof(TestStrings)).Category);
        var description = new LocalizableDescriptionAttribute("Hello", typeof(TestStrings));
        Assert.Equal("Hallo", description.Description);
        // The second read must still give the translated text; the attribute must not translate
        // its already translated value again.
        Assert.Equal("Hallo", description.Description);
        var displayName = new LocalizableDisplayNameAttribute("Hello", typeof(TestStrings));
        Assert.Equal("Hallo", displayName.DisplayName);
        Assert.Equal("Hallo", displayName.DisplayName);
    }

    [Fact]
    public void ReplacePlaceholders_InsertsProductName()
    {
        Assert.Equal("a " + ProductName + " b " + ProductName, AppResInformation.ReplacePlaceholders("a {ProductName} b {ProductName}"));
        Assert.Null(AppResInformation.ReplacePlaceholders(null));
        Assert.Equal("", AppResInformation.ReplacePlaceholders(""));
    }
}
