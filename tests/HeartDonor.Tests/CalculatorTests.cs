/*
 * Checks the Calculator model directly, without the phone: Calculate, the feet-and-inches parser,
 * FormatValue with and without bound checks, and the height and weight conversions. Inputs are the
 * strings a user types, so each case also fixes what malformed or out-of-range text turns into.
 */
using System;
using com.teldavio.heartdonor.Models;
using Xunit;

namespace HeartDonor.Tests
{
    public class CalculatorTests
    {
        // Recipient male, 40, 1.8 m, 80 kg against a donor who differs only in weight; the
        // mismatches are worked out from the LV and RV formulas.
        [Theory]
        [InlineData("67", "Green", "Suitable")]                 // -9.6%
        [InlineData("66", "Amber", "Caution advised")]          // -10.3%
        [InlineData("61", "Amber", "Caution advised")]          // -14.3%
        [InlineData("60", "Red", "Extreme caution advised")]    // -15.1%
        [InlineData("120", "Green", "Suitable")]                // +26.0%, a heavier donor
        public void ResultColour_FollowsTheUndersizingLimits(string donorWeight, string colour, string confirmation)
        {
            var calculator = new Calculator(Calculator.UnitSystems.METRIC);

            // Donor sex, age, height and weight come first, then the recipient's; only the donor
            // weight changes between rows.
            calculator.Calculate("Male", "40", "1.8", donorWeight, "Male", "40", "1.8", "80");

            Assert.True(calculator.IsValid);
            // The rows sit on either side of two limits, between -9.6% and -10.3% and between
            // -14.3% and -15.1%, and a donor 26% larger is still Green.
            Assert.Equal(colour, calculator.ResultColour);
            Assert.Equal(confirmation, calculator.Confirmation);
        }

        [Theory]
        [InlineData(Calculator.UnitSystems.METRIC, "", "40", "1.8")]
        [InlineData(Calculator.UnitSystems.METRIC, "Other", "40", "1.8")]
        [InlineData(Calculator.UnitSystems.METRIC, "Male", "forty", "1.8")]
        [InlineData(Calculator.UnitSystems.IMPERIAL, "Male", "40", "5'x")]
        public void Calculate_IsInvalidWithoutSexOrWithAValueThatDoesNotParse(Calculator.UnitSystems units, string donorSex, string donorAge, string donorHeight)
        {
            var calculator = new Calculator(units);

            // Each row breaks one donor field: no sex, a sex the calculator does not take, an age
            // that is not a number, or an imperial height with text after the foot mark; the
            // recipient stays valid.
            calculator.Calculate(donorSex, donorAge, donorHeight, "80", "Female", "50", "1.65", "70");

            Assert.False(calculator.IsValid);
        }

        [Theory]
        [InlineData("5'10\"", 70)]
        [InlineData("5'", 60)]
        [InlineData("5'14", 71)]    // 12 to 19 inches clamp to 11
        [InlineData("5'25", 62)]    // from 20 on keeps the first digit
        [InlineData("5'20", 62)]
        [InlineData("6", 72)]
        [InlineData("5.5", 66)]
        public void FeetInchesToInches_ParsesAndClamps(string feetInches, double inches)
        {
            // Inches after the mark are read as a whole number: 5'14 gives 5 × 12 + 11 = 71, while
            // 5'25 and 5'20 give 5 × 12 + 2 = 62. A plain or decimal figure is feet, so 5.5 gives
            // 66.
            Assert.Equal(inches, Calculator.FeetInchesToInches(feetInches));
        }

        [Theory]
        [InlineData("tall")]
        [InlineData("5'1.5")]
        public void FeetInchesToInches_RejectsBadFormats(string feetInches)
        {
            // Text that is not a number and fractional inches both throw instead of giving a
            // value.
            Assert.ThrowsAny<Exception>(() => Calculator.FeetInchesToInches(feetInches));
        }

        [Theory]
        [InlineData(Calculator.Measurement.AGE, Calculator.UnitSystems.METRIC, "90", true, "")]
        [InlineData(Calculator.Measurement.AGE, Calculator.UnitSystems.METRIC, "90", false, "90")]
        [InlineData(Calculator.Measurement.AGE, Calculator.UnitSystems.METRIC, "4x", false, "")]
        [InlineData(Calculator.Measurement.HEIGHT, Calculator.UnitSystems.METRIC, "1.", true, "1.")]
        [InlineData(Calculator.Measurement.HEIGHT, Calculator.UnitSystems.METRIC, "2.6", true, "")]
        [InlineData(Calculator.Measurement.HEIGHT, Calculator.UnitSystems.IMPERIAL, "5'14", true, "5' 11")]
        [InlineData(Calculator.Measurement.HEIGHT, Calculator.UnitSystems.IMPERIAL, "9'", true, "")]
        [InlineData(Calculator.Measurement.WEIGHT, Calculator.UnitSystems.IMPERIAL, "385", true, "385")]   // 174.6 kg
        [InlineData(Calculator.Measurement.WEIGHT, Calculator.UnitSystems.METRIC, " ", true, " ")]
        public void FormatValue_ChecksBoundsOnlyWhenAsked(Calculator.Measurement measurement, Calculator.UnitSystems units, string value, bool checkBounds, string expected)
        {
            // With checkBounds, an age of 90, a height of 2.6 m or one of 9 ft becomes empty, yet
            // 90 passes without it. 4x is emptied either way, while a partial 1. and a blank come
            // back unchanged. 5'14 is clamped and written as 5' 11.
            Assert.Equal(expected, Calculator.FormatValue(units, measurement, null, value, checkBounds));
        }

        [Theory]
        [InlineData("1.8", Calculator.UnitSystems.IMPERIAL, "5' 11")]
        [InlineData("5' 11", Calculator.UnitSystems.METRIC, "1.8034")]
        [InlineData("", Calculator.UnitSystems.IMPERIAL, "")]
        public void ConvertHeight_ConvertsTowardTheTargetUnit(string height, Calculator.UnitSystems units, string expected)
        {
            // 1.8 m is about 70.87 in, shown as 5' 11. Back in metric, 71 × 0.0254 gives 1.8034,
            // and an empty height stays empty.
            Assert.Equal(expected, Calculator.ConvertHeight(height, units));
        }

        [Theory]
        [InlineData("200", Calculator.UnitSystems.METRIC, "90.7185")]
        [InlineData("80", Calculator.UnitSystems.IMPERIAL, "176.3698")]
        [InlineData("heavy", Calculator.UnitSystems.IMPERIAL, "")]
        public void ConvertWeight_ConvertsTowardTheTargetUnit(string weight, Calculator.UnitSystems units, string expected)
        {
            // The expected values are 200 × 0.45359237 = 90.7185 kg and 80 ÷ 0.45359237 = 176.3698
            // lb to four places; text that does not parse gives an empty string.
            Assert.Equal(expected, Calculator.ConvertWeight(weight, units));
        }
    }
}
