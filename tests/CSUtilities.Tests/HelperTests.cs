/*
 * Pins down CSUtilities' helpers that touch no database. They pack dates as yyyymmdd and times as
 * hhmmss integers and unpack them again, and they turn packed values and cents into display text.
 * They also tidy typed numbers and read an embedded resource. Invalid packed input gives today's
 * date or a placeholder string rather than an exception.
 */
using System;
using System.Globalization;
using System.IO;
using Xunit;

namespace VeldaTro.Tests
{
    public class HelperTests
    {
        [Fact]
        public void DatesAndTimesPackAsIntsAndBack()
        {
            // Packing is year*10000 + month*100 + day: 2024*10000 + 3*100 + 15 = 20240315.
            Assert.Equal(20240315, CSUtilities.GetDate(new DateTime(2024, 3, 15)));
            Assert.Equal(new DateTime(2024, 3, 15), CSUtilities.MakeDateFromInt(20240315));
            // Month 00 and month 13 are not valid dates, and both give today instead.
            Assert.Equal(DateTime.Today, CSUtilities.MakeDateFromInt(18000000).Date);
            Assert.Equal(DateTime.Today, CSUtilities.MakeDateFromInt(20241340).Date);
            // Packed the same way as dates: 14*10000 + 5*100 + 9 = 140509.
            Assert.Equal(140509, CSUtilities.GetTime(new DateTime(2024, 3, 15, 14, 5, 9)));
            Assert.Equal(20240300, CSUtilities.GetYearMonth(new DateTime(2024, 3, 15)));
            // December rolls over into January of the next year, and the day part stays 00.
            Assert.Equal(20240400, CSUtilities.GetNextYearMonth(new DateTime(2024, 3, 15)));
            Assert.Equal(20250100, CSUtilities.GetNextYearMonth(new DateTime(2024, 12, 31)));
            // Eighteen years back is 18*10000 = 180000 off the packed date, so 20240315 becomes
            // 20060315.
            Assert.Equal(CSUtilities.GetDate(DateTime.Now) - 180000, CSUtilities.GetBirthDayCutOff(18));
        }

        [Fact]
        public void DisplayTextForPackedDatesAndTimes()
        {
            // The expected strings are en-US forms, so the culture is set first.
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            Assert.Equal("3/15/2024", CSUtilities.FormatDate("20240315"));
            // Only an eight-digit string is read as a date, and anything else gives the zero
            // placeholder.
            Assert.Equal("00/00/0000", CSUtilities.FormatDate("2024315"));
            // Five digits are read as h mmss; noon shows as PM and hour 00 as 12 AM.
            Assert.Equal("9:30:15 AM", CSUtilities.FormatTime("93015"));
            Assert.Equal("2:30:15 PM", CSUtilities.FormatTime("143015"));
            Assert.Equal("12:05:00 PM", CSUtilities.FormatTime("120500"));
            Assert.Equal("12:30:15 AM", CSUtilities.FormatTime("003015"));
            Assert.Equal("00:00:00", CSUtilities.FormatTime("3015"));
        }

        [Fact]
        public void MoneyAndNumberText()
        {
            Assert.Equal("0.00", CSUtilities.FormatNumberToMoney(0, false));
            Assert.Equal("$0.00", CSUtilities.FormatNumberToMoney(0, true));
            Assert.Equal("12.05", CSUtilities.FormatNumberToMoney(1205, false));
            Assert.Equal("12.30", CSUtilities.FormatNumberToMoney(1230, false));
            Assert.Equal("$12.05", CSUtilities.FormatNumberToMoney(1205, true));
            Assert.Equal("-12.05", CSUtilities.FormatNumberToMoney(-1205, false));
            // The minus sign goes before the dollar sign.
            Assert.Equal("-$12.05", CSUtilities.FormatNumberToMoney(-1205, true));
            Assert.Equal("12.05", CSUtilities.FormatCurrency("1205"));
            // FormatCurrency puts the point two digits from the right with no leading zero, yet
            // empty input gives 0.00.
            Assert.Equal(".45", CSUtilities.FormatCurrency("45"));
            Assert.Equal(".05", CSUtilities.FormatCurrency("5"));
            Assert.Equal("0.00", CSUtilities.FormatCurrency(""));
            // fixDecimalsText pads to at least two decimals but keeps a third; fixPercentageText
            // pads to three.
            Assert.Equal("12.00", CSUtilities.fixDecimalsText("12"));
            Assert.Equal("12.50", CSUtilities.fixDecimalsText("12.5"));
            Assert.Equal("12.345", CSUtilities.fixDecimalsText("12.345"));
            Assert.Equal("7.000", CSUtilities.fixPercentageText("7."));
            Assert.Equal("7.500", CSUtilities.fixPercentageText("7.5"));
            Assert.Equal("7.250", CSUtilities.fixPercentageText("7.25"));
            Assert.Equal("5551234567", CSUtilities.RemoveFormatting("(555) 123-4567"));
            // Only digits survive, and text with none gives a single space rather than an empty
            // string.
            Assert.Equal(" ", CSUtilities.RemoveFormatting("n/a"));
        }

        [Fact]
        public void GetStreamReadsAResourceBesideTheCallersType()
        {
            // The resource is found beside the type of the object passed in, and a missing name
            // gives null rather than an exception.
            using (Stream icon = CSUtilities.GetStream(this, "Icon.txt"))
            {
                Assert.Equal("icon", new StreamReader(icon).ReadToEnd());
            }
            Assert.Null(CSUtilities.GetStream(this, "Missing.txt"));
        }
    }
}
