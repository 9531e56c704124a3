using System;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using Xunit;

namespace RALDALIN.Tests.Infrastructure
{
    public class ConversionTests
    {
        [Fact]
        public void StringConversions_FallBackToTheDefaultOnBadInput()
        {
            // The "IfNullOrEmpty" forms return the fallback for unparsable text too, not only for
            // null or empty; the fallback is 0 unless one is given.
            Assert.Equal(12, "12".ToInt32IfNullOrEmpty());
            Assert.Equal(-1, "abc".ToInt32IfNullOrEmpty(-1));
            Assert.Equal(5, ((object)null).ToInt32IfNull(5));
            Assert.Equal(1.5m, "1.5".ToDecimal());
            Assert.Null("x".ToDecimal());
            Assert.Equal(7m, "x".ToDecimal(7m));
            Assert.Equal(new DateTime(2024, 5, 3), "2024-05-03".ToDateTimeIfNullOrEmpty());
            // An unparsable date gives default(DateTime), not an exception.
            Assert.Equal(default(DateTime), "no date".ToDateTimeIfNullOrEmpty());
        }

        [Fact]
        public void ToInt32_GivesNullForANumberBeyondTheIntRange()
        {
            Assert.Equal(12, "12".ToInt32());
            // This exceeds Int32.MaxValue (2,147,483,647), so the result is null rather than an
            // overflow.
            Assert.Null("13800138000".ToInt32());
        }

        [Fact]
        public void ToBool_IsTrueForTrueAndPositiveNumbersOnly()
        {
            Assert.True("TRUE".ToBool());
            Assert.True("2".ToBool());
            // Only "true" in any case, or a number above zero, is true; -1 and "yes" are false.
            Assert.False("-1".ToBool());
            Assert.False("yes".ToBool());
            // Empty text gives the supplied default.
            Assert.True("".ToBoolean(true));
        }

        [Fact]
        public void ToJoinSqlString_QuotesItemsAndDropsThoseWithSqlKeywords()
        {
            // The embedded quote is doubled, and the item holding a SQL keyword is dropped whole
            // rather than escaped.
            Assert.Equal("'a','b''c'", new[] { "a", "b'c", "1; drop table t" }.ToJoinSqlString());
        }

        [Fact]
        public void DateAndPageHelpers_WeeksRunMondayToSundayAndPagesRoundUp()
        {
            // Weeks start on Monday, so a Sunday maps back six days.
            Assert.Equal(new DateTime(2024, 4, 29), TimeHelper.GetWeekFirstDay(new DateTime(2024, 5, 5)));
            Assert.Equal(new DateTime(2024, 5, 5), TimeHelper.GetWeekEndDay(new DateTime(2024, 4, 29)));
            // 25 rows at 10 per page round up to 3 pages.
            Assert.Equal(3, pageHelper.getPageCount(25, 10));
            Assert.Equal(0, pageHelper.getStart(0, 10));
        }
    }
}
