/*
 * Pins StringHelper's observable outputs: serialization round trips and their null cases, file
 * size text under the invariant culture, and e-mail address checking and splitting.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Globalization;
using System.Threading;
using VelneLio.ClientLib;
using Xunit;

namespace VelneLio.Tests.ClientLib
{
    public class StringHelperTests
    {
        [Fact]
        public void SerializeToString_RoundTripsObjectsAndStringDictionaries()
        {
            // The null value and the marker key check together make sure a StringDictionary comes
            // back as a StringDictionary, with nulls intact and no extra key.
            var sd = new StringDictionary { { "a", "1" }, { "b", null } };
            var back = Assert.IsType<StringDictionary>(StringHelper.DeserializeFromString(StringHelper.SerializeToString(sd)));
            Assert.Equal("1", back["a"]);
            Assert.Null(back["b"]);
            Assert.False(back.ContainsKey("__is_StringDictionary_wrapper__"));

            var table = new Hashtable { { "x", 2 } };
            Assert.Equal(2, ((Hashtable)StringHelper.DeserializeFromString(StringHelper.SerializeToString(table)))["x"]);
            Assert.Equal("text", StringHelper.DeserializeFromString(StringHelper.SerializeToString("text")));
            // Null input gives null rather than some text that would deserialize to null.
            Assert.Null(StringHelper.SerializeToString(null));
        }

        [Fact]
        public void DeserializeFromString_GivesNullForTextThatIsNoSerializedObject()
        {
            Assert.Null(StringHelper.DeserializeFromString(null));
            Assert.Null(StringHelper.DeserializeFromString("not base64 !"));
            // "AAAA" is valid Base64 that holds no serialized object, so this covers a second
            // failure path besides bad Base64.
            Assert.Null(StringHelper.DeserializeFromString("AAAA"));
            // With false as the second argument, bad input throws FormatException instead of
            // yielding null.
            Assert.Throws<System.FormatException>(() => StringHelper.DeserializeFromString("not base64 !", false));
        }

        [Fact]
        public void FormatFileSize_PicksTheUnitAndPrecision()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            var uiCulture = Thread.CurrentThread.CurrentUICulture;
            try
            {
                // The invariant culture makes the decimal point ".". Both cultures are restored in
                // finally because later tests run on this thread, and parallel test execution is
                // disabled for the assembly.
                Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
                Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
                Assert.Equal("1023 Bytes", StringHelper.FormatFileSize(1023));
                Assert.Equal("1.5 KB", StringHelper.FormatFileSize(1536));
                // 205300 bytes are about 200.49 KB but are shown without decimals, so precision
                // drops as the number grows. The "1.50 TB" case shows that the top unit keeps two
                // places.
                Assert.Equal("200 KB", StringHelper.FormatFileSize(200 * 1024 + 500));
                Assert.Equal("2.5 MB", StringHelper.FormatFileSize(5L * 512 * 1024));
                Assert.Equal("3.25 GB", StringHelper.FormatFileSize(13L * 256 * 1024 * 1024));
                Assert.Equal("1.50 TB", StringHelper.FormatFileSize(3L * 512 * 1024 * 1024 * 1024));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = uiCulture;
            }
        }

        /// <summary>
        /// A list is valid only when every address in it is valid; ";" and "," both separate
        /// entries, and a display name with angle brackets is accepted.
        /// </summary>
        [Theory]
        [InlineData("a@b.de", true)]
        [InlineData("Name <a@b.de>", true)]
        [InlineData("a@b.de; c@d.com", true)]
        [InlineData("a@b.de, nobody", false)]
        [InlineData("a.b.de", false)]
        [InlineData("a@@b.de", false)]
        [InlineData("a@.b.de", false)]
        [InlineData("a@b.de.", false)]
        [InlineData("a@bde", false)]
        [InlineData("  ", false)]
        [InlineData(null, false)]
        public void IsValidEMailAddress(string address, bool valid)
        {
            Assert.Equal(valid, StringHelper.IsValidEMailAddress(address));
        }

        [Fact]
        public void SplitEMailAddresses_SplitsOutsideQuotesAndDropsDuplicates()
        {
            Assert.Equal(new[] { "\"Doe, John\" <j@d.de>", "a@b.de", "x" },
                StringHelper.SplitEMailAddresses("\"Doe, John\" <j@d.de>; a@b.de\r\nA@B.de,,x", false));
            // With true, entries that are not valid addresses are left out.
            Assert.Equal(new[] { "a@b.de" }, StringHelper.SplitEMailAddresses("a@b.de, x", true));
            Assert.Equal(new[] { "\"a@b.de\"", "c@d.de" }, StringHelper.SplitEMailAddresses("\"a@b.de\";c@d.de", false));
            Assert.Equal(new[] { "\"a@b.de\"" }, StringHelper.SplitEMailAddresses("\"a@b.de\"", false));
            Assert.Empty(StringHelper.SplitEMailAddresses(null, false));
        }
    }
}
