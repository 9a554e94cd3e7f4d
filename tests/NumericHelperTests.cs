/*
 * Checks that Val reads the leading number of a string, while IsNumeric judges the whole string.
 * The cases cover hex, currency, a comma culture, and the object and char overloads.
 */
using System.Globalization;
using Xunit;

namespace LandaRia.Tests
{
    public class NumericHelperTests
    {
        [Fact]
        public void ValAndIsNumericReadPrefixesHexAndCurrency()
        {
            Assert.Equal(12.5, NumericHelper.Val("12.5kg"));
            Assert.Equal(31, NumericHelper.Val("0x1F"));
            Assert.Equal(31, NumericHelper.Val("&H1F"));
            Assert.True(NumericHelper.IsNumeric("$1,000.50"));
            Assert.True(NumericHelper.IsNumeric("(1,000)"));
            // Unlike Val, IsNumeric refuses a number with letters after it.
            Assert.False(NumericHelper.IsNumeric("2345fg"));
        }

        [Fact]
        public void ValReadsADotAsTheDecimalSeparatorInACommaCulture()
        {
            CultureInfo aCulture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // The dot is expected to stay the decimal separator even where the culture uses a
                // comma.
                Assert.Equal(12.5, NumericHelper.Val("12.5kg"));
                Assert.Equal(12.5, NumericHelper.Val((object)"12.5"));
            }
            finally
            {
                // Restored so later tests on this thread keep their culture.
                CultureInfo.CurrentCulture = aCulture;
            }
        }

        [Fact]
        public void ObjectAndCharOverloadsReadBooleansDatesAndDigits()
        {
            // "True" reads as -1 and "false" as 0, and text with no leading digit, such as "kg",
            // reads as 0.
            Assert.Equal(-1, NumericHelper.Val((object)"True"));
            Assert.Equal(0, NumericHelper.Val((object)"false"));
            Assert.Equal(17, NumericHelper.Val((object)"2020-03-17"));
            Assert.Equal(0, NumericHelper.Val((object)"kg"));
            Assert.True(NumericHelper.IsNumeric((object)true));
            Assert.Equal(7, NumericHelper.Val('7'));
            Assert.Equal(0, NumericHelper.Val('x'));
        }
    }
}
