/*
 * Checks CalculatorViewModel without the phone: when bounds are applied, what IsValid needs, and
 * how the imperial height field handles its foot mark.
 */
using com.teldavio.heartdonor.Models;
using com.teldavio.heartdonor.ViewModels;
using Xunit;

namespace HeartDonor.Tests
{
    public class CalculatorViewModelTests
    {
        private static CalculatorViewModel Filled()
        {
            return new CalculatorViewModel(Calculator.UnitSystems.METRIC)
            {
                DonorSex = "Male",
                DonorAge = "40",
                DonorHeight = "1.8",
                DonorWeight = "80",
                RecipientSex = "Female",
                RecipientAge = "50",
                RecipientHeight = "1.65",
                RecipientWeight = "70"
            };
        }

        [Fact]
        public void IsValid_OnlyWhenAllEightFieldsHoldValuesAfterTheBoundsCheck()
        {
            var vm = Filled();
            vm.PerformBoundsCheck();
            Assert.True(vm.IsValid);

            vm.RecipientWeight = "200";
            Assert.Equal("200", vm.RecipientWeight);
            vm.PerformBoundsCheck();
            // 200 kg is kept when set and emptied only by PerformBoundsCheck, after which IsValid
            // fails because one of the eight fields is empty.
            Assert.Equal(string.Empty, vm.RecipientWeight);
            Assert.False(vm.IsValid);

            vm = Filled();
            vm.DonorSex = string.Empty;
            Assert.False(vm.IsValid);
        }

        [Fact]
        public void Height_BackspaceOverUnitMarkDropsTheMarkToo()
        {
            var vm = new CalculatorViewModel(Calculator.UnitSystems.IMPERIAL);

            vm.DonorHeight = "6'";
            Assert.Equal("6' ", vm.DonorHeight);

            // Setting 6' is one character short of the 6'  now shown, as after a backspace over
            // the added space, so the mark goes too and the field is emptied.
            vm.DonorHeight = "6'";
            Assert.Equal(string.Empty, vm.DonorHeight);
        }
    }
}
