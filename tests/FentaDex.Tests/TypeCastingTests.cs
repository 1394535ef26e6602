/*
 * Exercises the FentaDex.TypeCasting extension methods one area per test: hex text, dates and
 * business days, numbers and currency, string markup swaps, 12-hour time text and byte helpers.
 * The tests that parse or format dates and numbers first set the current culture to en-US. That
 * way the US-style inputs and the expected strings such as "$1,234.50" match the culture in
 * effect, whatever the machine's own setting is.
 */
using System;
using System.Globalization;
using System.IO;
using FentaDex.TypeCasting;
using Xunit;

namespace FentaDex.Tests
{
    public class TypeCastingTests
    {
        [Fact]
        public void HexConverts()
        {
            Assert.Equal("41627a", "Abz".ConvertStringToHex());
            Assert.Equal("Abz", "41627a".ConvertHexToString());
            // Hex is taken over UTF-8 bytes in lowercase: é is two bytes and € is three, giving
            // ten hex digits.
            Assert.Equal("c3a9e282ac", "\u00e9\u20ac".ConvertStringToHex());
            Assert.Equal("\u00e9\u20ac", "c3a9e282ac".ConvertHexToString());
            // Each byte is padded to two digits, so 0 becomes 00 and 16 becomes 10.
            Assert.Equal("00ff10", new byte[] { 0, 255, 16 }.BytesToHex());
        }

        [Fact]
        public void DatesParseAndConvert()
        {
            // Setting CurrentCulture changes it for the running thread, so 12/11/2026 reads month
            // first.
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            Assert.True("12/11/2026".IsDate());
            Assert.False("not a date".IsDate());
            // An eight-digit string with no separators is read as month, day, year: 12252026 gives
            // 25 December 2026.
            Assert.Equal(new DateTime(2026, 12, 25), "12252026".ToDate());
            Assert.Equal(new DateTime(2026, 1, 2), "1/2/2026".ToDate());
            Assert.Equal(new DateTime(2026, 12, 11, 0, 0, 0, DateTimeKind.Utc), 1796947200.FromUnixTimestamp());
            Assert.Equal(1796947200, new DateTime(2026, 12, 11, 0, 0, 0, DateTimeKind.Utc).ToUnixTimestamp());
            // Converting to local time first gives the same seconds, so ToUnixTimestamp takes the
            // DateTime's kind into account instead of treating the clock fields as UTC.
            Assert.Equal(1796947200, new DateTime(2026, 12, 11, 0, 0, 0, DateTimeKind.Utc).ToLocalTime().ToUnixTimestamp());
        }

        /// <summary>
        /// Walking the first row: from Thursday 10 December, Friday counts 1, the weekend is
        /// skipped, Monday is 2 and Tuesday 15 is 3. A weekend start counts on from the following
        /// Monday, and zero days returns the start unchanged.
        /// </summary>
        [Theory]
        [InlineData("2026-12-10", 3, "2026-12-15")] // Thursday over a weekend
        [InlineData("2026-12-09", 5, "2026-12-16")] // a whole week
        [InlineData("2026-12-12", 1, "2026-12-14")] // from a Saturday
        [InlineData("2026-12-13", 2, "2026-12-15")] // from a Sunday
        [InlineData("2026-12-09", 0, "2026-12-09")]
        public void AddBusinessDaysSkipsWeekends(string start, int days, string expected)
        {
            Assert.Equal(DateTime.Parse(expected), Date.AddBusinessDays(DateTime.Parse(start), days));
        }

        /// <summary>
        /// Monday 7 to Friday 18 spans ten weekdays but expects 9, so one end date is left out of
        /// the count. The Saturday-start and Sunday-end rows fix how a weekend at either end is
        /// treated, and any change to the method has to keep all four rows.
        /// </summary>
        [Theory]
        [InlineData("2026-12-11", "2026-12-14", 1)] // Friday to Monday
        [InlineData("2026-12-07", "2026-12-18", 9)]
        [InlineData("2026-12-12", "2026-12-16", 2)] // from a Saturday
        [InlineData("2026-12-14", "2026-12-20", 4)] // to a Sunday
        public void GetBusinessDaysSkipsWeekends(string start, string end, int expected)
        {
            Assert.Equal(expected, Date.GetBusinessDays(DateTime.Parse(start), DateTime.Parse(end)));
        }

        [Fact]
        public void NumbersParseAndFormat()
        {
            // In en-US the comma is a group separator and the point a decimal mark, which
            // "1,234.5" and "$1,234.50" rely on.
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            Assert.True("1,234.5".IsNumeric());
            Assert.True(12.IsNumeric());
            Assert.False("12a".IsNumeric());
            // IsNumeric takes any object, including a boxed int and null, and it reports false for
            // null rather than throwing.
            Assert.False(((object)null).IsNumeric());
            Assert.Equal(12.5m, "12.5".ToDecimal());
            // The OrNull variant maps an empty string to null, while ToInt on bad text throws
            // FormatException instead of returning a default.
            Assert.Null("".ToDecimalOrNull());
            Assert.Equal(3.25m, "3.25".ToDecimalOrNull());
            Assert.Equal(42, "42".ToInt());
            Assert.Equal(9000000000L, "9000000000".ToInt64());
            Assert.Equal(-5L, "-5".ToInt64());
            Assert.Equal(0.5, "0.5".ToDouble());
            Assert.Equal("$1,234.50", 1234.5m.FormatCurrency());
            Assert.Throws<FormatException>(() => "abc".ToInt());
        }

        [Fact]
        public void StringsReplaceSplitAndFormat()
        {
            // Input and expected text are built from Environment.NewLine, so the two swaps are
            // checked with the platform's own line break.
            Assert.Equal("a<br/>b", ("a" + Environment.NewLine + "b").ReplaceNewLine());
            Assert.Equal("a" + Environment.NewLine + "b", "a<br/>b".ReplaceHtmlBreak());
            // Blank and null input both come back as the empty string rather than null.
            Assert.Equal("", " ".ReplaceNewLine());
            Assert.Equal("", ((string)null).ReplaceHtmlBreak());
            Assert.Equal("Split Camel Case", "SplitCamelCase".SplitCamelCase());
            Assert.Equal("1 and two", "{0} and {1}".FormatString(1, "two"));
        }

        /// <summary>
        /// Hours are shown in 12-hour form with no leading zero, and minutes keep two digits. So
        /// 13:05 is 1:05 PM, noon stays 12, and hour 0 becomes 12 AM.
        /// </summary>
        [Theory]
        [InlineData(13, 5, "1:05 PM")]
        [InlineData(12, 30, "12:30 PM")]
        [InlineData(9, 7, "9:07 AM")]
        [InlineData(0, 5, "12:05 AM")]
        public void TimeOfDayConverts(int hours, int minutes, string expected)
        {
            Assert.Equal(expected, new TimeSpan(hours, minutes, 0).ConvertTimespanToString());
        }

        [Fact]
        public void BytesCombineAndRead()
        {
            // Combine appends the argument after the receiver's bytes, and ToByteArray reads a
            // fresh stream from position zero to its end.
            Assert.Equal(new byte[] { 1, 2, 3 }, new byte[] { 1 }.Combine(new byte[] { 2, 3 }));
            Assert.Equal(new byte[] { 4, 5 }, new MemoryStream(new byte[] { 4, 5 }).ToByteArray());
        }
    }
}
