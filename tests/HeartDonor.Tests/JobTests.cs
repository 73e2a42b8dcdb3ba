/*
 * Drives the app end to end through Phone, which starts the launcher activity, and asserts on the
 * text lines of Phone.Screen. Each test but the first two reaches the form through the first-run
 * carousel, where the IAgree switch must be on before OK works, and the helpers fill each side by
 * view name. A Phone reads and writes its data folder, so the agreement test starts a second Phone
 * on the same folder to see what was kept.
 */
using System;
using System.IO;
using com.teldavio.heartdonor;
using Host;
using Xamarin.Forms;
using Xunit;

// The app runs on Xamarin.Forms' static state (Application.Current, Device.PlatformServices,
// DependencyService), so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HeartDonor.Tests
{
    /// <summary>
    /// Each job as a user does it on the phone, started through the launcher activity.
    /// </summary>
    public class JobTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets a fresh Guid folder, and
        /// Dispose removes it afterwards if anything was written there.
        /// </summary>
        private readonly string m_Data = Path.Combine(Path.GetTempPath(), "heartdonor-" + Guid.NewGuid());

        public void Dispose()
        {
            if (Directory.Exists(m_Data))
                Directory.Delete(m_Data, true);
        }

        /// <summary>
        /// Splits the screen into lines and drops blank ones, without trimming, so an empty entry
        /// still reads as "Entry DonorAge: " with its trailing space.
        /// </summary>
        private static string[] Screen(Phone phone)
        {
            return phone.Screen().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
        }

        private Phone StartAndAgree()
        {
            var phone = new Phone(m_Data, true);
            // Index 5 is the carousel page holding IAgree and OK.
            phone.Swipe("FirstRunCarousel", 5);
            phone.Toggle("IAgree");
            phone.Click("OK");
            return phone;
        }

        /// <summary>
        /// Donor male, 40, 1.8 m, 80 kg; recipient female, 50, 1.65 m, 70 kg.
        /// </summary>
        private Phone StartAndFillExample()
        {
            var phone = StartAndAgree();
            Fill(phone, "Donor", "Male", "40", "1.8", "80");
            Fill(phone, "Recipient", "Female", "50", "1.65", "70");
            return phone;
        }

        private static void Fill(Phone phone, string side, string sex, string age, string height, string weight)
        {
            phone.Pick(side + "Sex", sex);
            phone.Type(side + "Age", age);
            phone.Type(side + "Height", height);
            phone.Type(side + "Weight", weight);
        }

        [Fact]
        public void Start_LauncherLoadsCalculatorInNavigationPage()
        {
            var phone = new Phone(m_Data, true);

            Assert.IsType<App>(Application.Current);
            Assert.IsType<NavigationPage>(Application.Current.MainPage);
            Assert.IsType<CalculatorPage>(phone.Page);
            Assert.Contains("Button Calculate: Calculate", Screen(phone));
        }

        [Fact]
        public void FirstRun_AgreementEnablesOkAndIsRememberedOnNextStart()
        {
            var phone = new Phone(m_Data, true);
            // Before agreeing, no line starts with [, so the navigation bar and its About item are
            // hidden, and the last line is the calculator's first prompt.
            Assert.Equal("Label: Enter the donor's sex, age, height and weight.", Screen(phone)[^1]);
            Assert.DoesNotContain(Screen(phone), line => line.StartsWith("["));

            phone.Swipe("FirstRunCarousel", 5);
            // Phone.Click skips a disabled button, so this click leaves the first-run page in
            // place.
            phone.Click("OK");
            Assert.Contains("Switch IAgree: off", Screen(phone));
            Assert.Contains("Button OK: OK (disabled)", Screen(phone));

            phone.Toggle("IAgree");
            Assert.Contains("Button OK: OK", Screen(phone));
            phone.Click("OK");
            // Once OK works, the bar appears with the page title and its one menu item, About.
            Assert.Equal("[Heart Transplant Sizing App] About", Screen(phone)[0]);
            Assert.DoesNotContain("Button OK: OK", Screen(phone));

            // clearData false keeps the folder the first Phone wrote, and the bar shows from the
            // start.
            var again = new Phone(m_Data, false);
            Assert.Equal("[Heart Transplant Sizing App] About", Screen(again)[0]);
            Assert.DoesNotContain("Switch IAgree: off", Screen(again));
        }

        [Fact]
        public void Calculate_ShowsResultsAndBackReturnsToForm()
        {
            var phone = StartAndFillExample();

            phone.Click("Calculate");
            string[] result = Screen(phone);
            Assert.Contains("Label Mismatch: 37% mismatch", result);
            Assert.Contains("BoxView: #FF008000", result);
            Assert.Contains("Label MismatchConfirmation: Suitable", result);
            Assert.Contains("Label DonorHeartMass: 190.9", result);
            Assert.Contains("Label RecipientHeartMass: 139.71", result);
            Assert.Contains("Label MassDifference: 51.19", result);
            Assert.Contains("Label: 1.37", result);
            Assert.DoesNotContain("Button Calculate: Calculate", result);

            phone.Click("Back");
            Assert.Contains("Button Calculate: Calculate", Screen(phone));
            Assert.DoesNotContain("Button Back: Back", Screen(phone));
        }

        [Fact]
        public void Validation_OutOfRangeIsEmptiedAndCalculateStaysOnForm()
        {
            var phone = StartAndAgree();
            Fill(phone, "Donor", "Male", "90", "1.8", "80");
            Fill(phone, "Recipient", "Female", "50", "1.65", "70");
            // The age of 90 is already empty once Type has left the field, so the form has a gap
            // and Calculate keeps it on screen.
            Assert.Contains("Entry DonorAge: ", Screen(phone));

            phone.Click("Calculate");
            Assert.Contains("Button Calculate: Calculate", Screen(phone));
            Assert.DoesNotContain("Button Back: Back", Screen(phone));
        }

        [Fact]
        public void Units_ImperialConvertsFieldsCaptionsAndResultsAndMetricConvertsBack()
        {
            var phone = StartAndFillExample();

            phone.Tap("ImperialLabel");
            string[] imperial = Screen(phone);
            Assert.Contains("Entry DonorHeight: 5' 11", imperial);
            Assert.Contains("Entry DonorWeight: 176.3698", imperial);
            Assert.Contains("Label: Height (ft/in)", imperial);
            Assert.Contains("Label: Weight (lbs)", imperial);

            // 5' 11 and 176.3698 lbs against 5' 5 and 154.3236 lbs, in ounces.
            phone.Click("Calculate");
            Assert.Contains("Label: Donor Mass (oz)", Screen(phone));
            Assert.Contains("Label DonorHeartMass: 6.74", Screen(phone));
            Assert.Contains("Label RecipientHeartMass: 4.93", Screen(phone));
            phone.Click("Back");

            phone.Tap("MetricLabel");
            string[] metric = Screen(phone);
            Assert.Contains("Entry DonorWeight: 80", metric);
            // 1.65 m went to 5' 5 and comes back as 65 × 0.0254 = 1.651, while 176.3698 lb returns
            // to 80 kg.
            Assert.Contains("Entry RecipientHeight: 1.651", metric);
            Assert.Contains("Label: Height (m)", metric);
        }

        [Fact]
        public void Clear_EmptiesOneSideAndResetEmptiesBoth()
        {
            var phone = StartAndFillExample();

            phone.Tap("ClearDonor");
            string[] cleared = Screen(phone);
            // With nothing picked, the picker shows its title, Please Select; the recipient side
            // is untouched until Reset.
            Assert.Contains("Picker DonorSex: Please Select", cleared);
            Assert.Contains("Entry DonorWeight: ", cleared);
            Assert.Contains("Picker RecipientSex: Female", cleared);
            Assert.Contains("Entry RecipientWeight: 70", cleared);

            phone.Click("Reset");
            Assert.Contains("Picker RecipientSex: Please Select", Screen(phone));
            Assert.Contains("Entry RecipientWeight: ", Screen(phone));
        }

        [Fact]
        public void About_MenuOpensTextAndCloseHidesIt()
        {
            var phone = StartAndAgree();

            phone.Menu("About");
            // The About text is an HtmlFormattedLabel, whose markup Phone.Screen drops before the
            // text is matched.
            Assert.Contains(Screen(phone), line => line.StartsWith("HtmlFormattedLabel AboutText: Predicted total heart mass"));

            phone.Click("Close");
            Assert.DoesNotContain(Screen(phone), line => line.StartsWith("HtmlFormattedLabel AboutText"));
        }
    }
}
