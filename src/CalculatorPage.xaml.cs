/*
 * Code-behind for the calculator page: the constructor looks up the named XAML controls, wires
 * their events to handlers, and creates one CalculatorViewModel that is the binding context for
 * both the page and the first-run carousel. Input reaches the view model through bindings and the
 * sex-picker handlers, and leaving any entry runs the view model's bounds check. Calculate passes
 * the view model's values to a new Calculator, copies its results back, and swaps the calculator
 * view for the result view. A flag read from the persisted application properties decides whether
 * the first-run view shows, and OnAppearing uses that flag to decide whether to show the
 * navigation bar and the About item. Tapping a unit label switches the unit system and swaps the
 * label styles held in the page resources.
 */
using System;
using com.teldavio.heartdonor.Controls;
using com.teldavio.heartdonor.Models;
using com.teldavio.heartdonor.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.teldavio.heartdonor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalculatorPage : ContentPage
    {
        /// <summary>
        /// Key in Application.Current.Properties; only its presence is checked, so any stored value
        /// counts as agreement.
        /// </summary>
        private const string PREFS_KEYS_AGREED = "Agreed";

        /// <summary>
        /// Resource keys of the two source styles; their contents are copied under the metric and
        /// imperial keys to mark which unit label is selected.
        /// </summary>
        private const string STYLE_LABEL_ACTIVEUNIT = "activeUnitLabel";
        private const string STYLE_LABEL_INACTIVEUNIT = "inactiveUnitLabel";

        /// <summary>
        /// Resource keys that hold the unit labels' styles; SetUnits overwrites the entries under
        /// these keys rather than changing the labels directly.
        /// </summary>
        private const string STYLE_LABEL_METRICUNIT = "metricUnitLabel";
        private const string STYLE_LABEL_IMPERIALUNIT = "imperialUnitLabel";

        /// <summary>
        /// Main calculator form view model 
        /// 
        /// This is bound to the ContentPage.
        /// </summary>
        private CalculatorViewModel m_ViewModel;

        /// <summary>
        /// Donor sex picker
        /// </summary>
        private Picker m_Donor_Sex;

        /// <summary>
        /// Donor age field
        /// </summary>
        private Entry m_Donor_Age;

        /// <summary>
        /// Donor height field
        /// </summary>
        private Entry m_Donor_Height;

        /// <summary>
        /// Donor weight field
        /// </summary>
        private Entry m_Donor_Weight;

        /// <summary>
        /// Recipient sex picker
        /// </summary>
        private Picker m_Recipient_Sex;

        /// <summary>
        /// Recipient age field
        /// </summary>
        private Entry m_Recipient_Age;

        /// <summary>
        /// Recipient height field
        /// </summary>
        private Entry m_Recipient_Height;

        /// <summary>
        /// Recipient weight field
        /// </summary>
        private Entry m_Recipient_Weight;

        /// <summary>
        /// Donor predicted heart mass field (output only) 
        /// </summary>
        private Label m_Donor_Mass;

        /// <summary>
        /// Recipient heart mass field (output only)
        /// </summary>
        private Label m_Recipient_Mass;

        /// <summary>
        /// Absolute difference between donor and recipient predicted heart masses (output only)
        /// </summary>
        private Label m_MassDifference;

        /// <summary>
        /// Calculated mismatch (output only)
        /// </summary>
        private Label m_Mismatch;

        /// <summary>
        /// Mismatch confirmation (output only)
        /// </summary>
        private Label m_MismatchConfirmation;

        /// <summary>
        /// Calculate button
        /// </summary>
        private Button m_CalcButton;

        /// <summary>
        /// Clear donor fields label
        /// </summary>
        private Label m_ClearDonor;

        /// <summary>
        /// Clear recipient fields label
        /// </summary>
        private Label m_ClearRecipient;

        /// <summary>
        /// Constituent main UI views
        /// </summary>
        private Layout<View> m_CalculatorView, m_ResultView, m_AboutView, m_FirstRunView;

        /// <summary>
        /// I Agree switch
        /// </summary>
        private Switch m_IAgreeSwitch;

        /// <summary>
        /// Show first run dialog
        /// </summary>
        private bool m_FirstRunDialogDismissed;

        /// <summary>
        /// OK button for first-run dialog
        /// </summary>
        private Button m_OKButton;

        /// <summary>
        /// Starting unit system passed to the view model; the constructor's initial style
        /// assignment marks metric as active to match this METRIC value, and SetUnits records each
        /// newly chosen system here.
        /// </summary>
        private Models.Calculator.UnitSystems m_DefaultUnitType = Models.Calculator.UnitSystems.METRIC;

        private Label m_MetricLabel;
        private Label m_ImperialLabel;

        public CalculatorPage()
        {
            // Must run before any lookup: it builds the XAML tree, and FindByName returns null for
            // a name it cannot find, which would make the event hookups below throw.
            InitializeComponent();

            // Create view model
            BindingContext = m_ViewModel = new CalculatorViewModel(m_DefaultUnitType);

            // Hook up controls and bind them to the view model
            m_Donor_Sex = (Picker)this.Content.FindByName("DonorSex");
            // Sex pickers push the chosen item text into the view model through the handlers below
            // instead of through a binding.
            m_Donor_Sex.SelectedIndexChanged += DonorSex_SelectedIndexChanged;

            m_Donor_Age = (Entry)this.Content.FindByName("DonorAge");
            // All six entries share one handler that runs the bounds check when the entry loses
            // focus.
            m_Donor_Age.Unfocused += Input_Unfocused;

            m_Donor_Height = (Entry)this.Content.FindByName("DonorHeight");
            m_Donor_Height.Unfocused += Input_Unfocused;

            m_Donor_Weight = (Entry)this.Content.FindByName("DonorWeight");
            m_Donor_Weight.Unfocused += Input_Unfocused;

            m_Recipient_Sex = (Picker)this.Content.FindByName("RecipientSex");
            m_Recipient_Sex.SelectedIndexChanged += RecipientSex_SelectedIndexChanged;

            m_Recipient_Age = (Entry)this.Content.FindByName("RecipientAge");
            m_Recipient_Age.Unfocused += Input_Unfocused;

            m_Recipient_Height = (Entry)this.Content.FindByName("RecipientHeight");
            m_Recipient_Height.Unfocused += Input_Unfocused;

            m_Recipient_Weight = (Entry)this.Content.FindByName("RecipientWeight");
            m_Recipient_Weight.Unfocused += Input_Unfocused;

            // Output-only labels; their text comes from the view model properties that
            // Calculate_Clicked fills in.
            m_Donor_Mass = (Label)this.Content.FindByName("DonorHeartMass");
            m_Recipient_Mass = (Label)this.Content.FindByName("RecipientHeartMass");
            m_MassDifference = (Label)this.Content.FindByName("MassDifference");
            m_Mismatch = (Label)this.Content.FindByName("Mismatch");
            m_MismatchConfirmation = (Label)this.Content.FindByName("MismatchConfirmation");

            m_CalcButton = (Button)this.Content.FindByName("Calculate");

            // Only one of these two views is visible at a time; Calculate_Clicked and Back_Clicked
            // swap their visibility.
            m_CalculatorView = (Layout<View>)this.Content.FindByName("CalculatorView");
            m_ResultView = (Layout<View>)this.Content.FindByName("ResultView");

            // Mismatch text is HTML because AboutText not available when XAML is compiled
            HtmlFormattedLabel mismatchText = (HtmlFormattedLabel)this.Content.FindByName("MismatchText");
            // Explanation text rendered as HTML by HtmlFormattedLabel, which is why entities such
            // as &#45; are used in place of plain characters.
            mismatchText.Text =
            "<html><body><font face='HelveticaNeue'>Mismatch is presented as the difference between donor and recipient predicted heart mass, relative to recipient predicted heart mass. For donor D and recipient R, the mismatch is (D-R)/R. If the predicted donor heart mass is smaller than the predicted recipient heart mass, then the mismatch will be a negative number." +
            "<br/><br/>The calculation may help clinicians identify undersizing, but other factors such as donor organ function, recipient pulmonary vascular resistance, anticipated ischaemic time and recipient jeopardy should be considered when making a holistic decision about whether to use a particular donor organ for a particular recipient." +
            "<br/><br/>Guidance about suitability is derived from a study of 31,634 recipient-donor pairs in the United Network for Organ Sharing (UNOS) registry, each of whom has predicted total heart mass and survival data. Mismatch of 10-15% below the recipients predicted heart mass was associated with an increased risk of mortality." +
            "<br/><br/>Reference: Reed RM et al. JACC: Heart Failure 2014;2:73&#45;83." +
            "</font></body></html>";

            m_AboutView = (Layout<View>)this.Content.FindByName("AboutView");

            // About text is HTML because AboutText not available when XAML is compiled
            HtmlFormattedLabel aboutText = (HtmlFormattedLabel)this.Content.FindByName("AboutText");
            // Built the same way as the mismatch text; the small tag opened before the references
            // stays open until just before the closing font tag.
            aboutText.Text =
            "<html><body><font face='HelveticaNeue'>Predicted total heart mass is the sum of predicted LV and RV mass, using equations derived from cardiac MRI assessment of subjects enrolled in Multi-Ethnic Study of Atherosclerosis (MESA). This study recruited white, African-American, Hispanic and Chinese individuals between 45-84 years old and free of clinically apparent cardiovascular disease. The number of individuals who contributed to the study were 4968 (LV mass) and 4123 (RV mass)." +
            "<br/><br/><b>Predicted LV mass (g) =</b><br/>a x height<sup><small>0.54</small></sup>(m) x weight<sup><small>0.61</small></sup>(kg)" +
            "<br/><i>a = 6.82 for women and 8.25 for men</i>" +
            "<br/><br/><b>Predicted RV mass (g) =</b><br/>a x age<sup><small>-0.32</small></sup>(years) x height<sup><small>1.135</small></sup>(m) x weight<sup><small>0.315</small></sup>(kg)" +
            "<br/><i> a = 10.59 for women and 11.25 for men</i>" +
            "<br/><br/><small>References" + // Text must return to regular font at the end of this
            "<br/>Kawut SM et al. Circulation 2011;123:2542&#45;2551." +
            "<br/>Bluemke DA et al. J Am Coll Cardiol 2008;52:2148&#45;2155." +
            "<br/><br/>&copy; Dr Jane Example, Consultant Cardiologist" +
            "<br/>at Example Hospital" +
            "</small></font></body></html>";

            m_FirstRunView = (Layout<View>)this.Content.FindByName("FirstRunView");

            // Looked up inside the first-run view rather than in the page content.
            var firstRunCarousel = m_FirstRunView.FindByName<CarouselView.FormsPlugin.Abstractions.CarouselViewControl>("FirstRunCarousel");

            // Must match both the number of grids named Carousel0 upward in the layout and the six
            // templates assigned below; a name that is not found puts a null into the list.
            int numOfFirstRunPages = 6;
            var carouselGrids = new System.Collections.Generic.List<Grid>();
            var carouselSource = (StackLayout)this.Content.FindByName("CarouselSource");

            for (int i = 0; i < numOfFirstRunPages; i++)
            {
                // Grids are found by "Carousel" plus the index, so their names must run from
                // Carousel0 with no gaps.
                var grid = (Grid)this.Content.FindByName("Carousel" + i);
                carouselGrids.Add(grid);

                // Once controls referenced we need to remove them from CarouselSource scrollview
                // , but the referenced carousel controls are still loaded
                // This is part of the workaround to get the different carousel pages to handle controls correctly
                // i.e. the StackLayout is used to manage things like control naming and data bindings
                // , then the reference is used to set for the rest of the carousel moves
                carouselSource.Children.Remove(grid);
            }

            // Each template returns the same grid instance that was already built, so the carousel
            // shows controls that keep the names and bindings the page gave them.
            firstRunCarousel.ItemsSource = new System.Collections.Generic.List<DataTemplate>
            {
                new DataTemplate(() => carouselGrids[0]),
                new DataTemplate(() => carouselGrids[1]),
                new DataTemplate(() => carouselGrids[2]),
                new DataTemplate(() => carouselGrids[3]),
                new DataTemplate(() => carouselGrids[4]),
                new DataTemplate(() => carouselGrids[5])
            };

            // Carousel pages bind to the same view model as the main form, so both read and write
            // the same state.
            firstRunCarousel.BindingContext = m_ViewModel;

            // First run dialog only appears if agreed value is not set
            m_FirstRunDialogDismissed = Application.Current.Properties.ContainsKey(PREFS_KEYS_AGREED);

            // A user who agreed on an earlier launch starts with agreement already set in the view
            // model and never sees the first-run view.
            m_ViewModel.TermsAndConditionsAgreed = m_FirstRunDialogDismissed;
            m_FirstRunView.IsVisible = !m_FirstRunDialogDismissed;

            // Initial styles mark metric as active to match the default unit system; after this,
            // SetUnits swaps them only when the system actually changes.
            Resources[STYLE_LABEL_METRICUNIT] = Resources[STYLE_LABEL_ACTIVEUNIT];
            Resources[STYLE_LABEL_IMPERIALUNIT] = Resources[STYLE_LABEL_INACTIVEUNIT];

            m_MetricLabel = (Label)this.Content.FindByName("MetricLabel");
            m_ImperialLabel = (Label)this.Content.FindByName("ImperialLabel");

            // Tapping a unit label switches the unit system; tapping the label that is already
            // active does nothing.
            m_MetricLabel.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(
                (cmdSender) =>
                {
                        SetUnits(Models.Calculator.UnitSystems.METRIC);
                })
            });

            m_ImperialLabel.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(
                (cmdSender) =>
                {
                    SetUnits(Models.Calculator.UnitSystems.IMPERIAL);
                })
            });

            m_ClearDonor = (Label)this.Content.FindByName("ClearDonor");
            m_ClearRecipient = (Label)this.Content.FindByName("ClearRecipient");

            // Each clear label resets only its own side of the form.
            m_ClearDonor.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(
                (cmdSender) =>
                {
                    ResetFields(true, false);
                })
            });

            m_ClearRecipient.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(
                (cmdSender) =>
                {
                    ResetFields(false, true);
                })
            });
        }

        void DonorSex_SelectedIndexChanged(object sender, EventArgs e)
        {
            var vm = (CalculatorViewModel)this.BindingContext;
            // A SelectedIndex of -1, such as ResetFields sets, stores an empty string instead of
            // indexing Items.
            vm.DonorSex = m_Donor_Sex.SelectedIndex >= 0 ? m_Donor_Sex.Items[m_Donor_Sex.SelectedIndex] : string.Empty;
        }

        void RecipientSex_SelectedIndexChanged(object sender, EventArgs e)
        {
            var vm = (CalculatorViewModel)this.BindingContext;
            vm.RecipientSex = m_Recipient_Sex.SelectedIndex >= 0 ? m_Recipient_Sex.Items[m_Recipient_Sex.SelectedIndex] : string.Empty;
        }

        void Input_Unfocused(object sender, FocusEventArgs e)
        {
            var vm = (CalculatorViewModel)this.BindingContext;
            // Runs whenever any entry loses focus, whichever field was edited.
            vm.PerformBoundsCheck();
        }

        void IAgree_Toggled(object sender, ToggledEventArgs e)
        {
            var vm = (CalculatorViewModel)this.BindingContext;
            // Mirrors the switch, so turning it off withdraws agreement in the view model; the
            // persisted flag is written only by OK_Clicked.
            vm.TermsAndConditionsAgreed = e.Value;
        }

        /// <summary>
        /// Update label formats for unit changes 
        /// </summary>
        private void SetUnits(Models.Calculator.UnitSystems unitSystem)
        {
            var vm = (CalculatorViewModel)this.BindingContext;

            // Guard stops repeated taps on the active label from reassigning the view model and
            // the resources.
            if (vm.UnitSytem != unitSystem)
            {
                vm.UnitSytem = unitSystem;
                
                m_DefaultUnitType = unitSystem;

                // For METRIC, the metric key gets the active style and the imperial key the
                // inactive one; for IMPERIAL it is the reverse.
                string selectedStyle = (unitSystem == Models.Calculator.UnitSystems.METRIC) ? STYLE_LABEL_METRICUNIT : STYLE_LABEL_IMPERIALUNIT;
                string nonSelectedStyle = (unitSystem == Models.Calculator.UnitSystems.METRIC) ? STYLE_LABEL_IMPERIALUNIT : STYLE_LABEL_METRICUNIT;

                Resources[selectedStyle] = Resources[STYLE_LABEL_ACTIVEUNIT];
                Resources[nonSelectedStyle] = Resources[STYLE_LABEL_INACTIVEUNIT];
            }
        }

        private void ResetFields(bool resetDonor, bool resetRecipient)
        {
            if (resetDonor)
            {
                // Title is set so the picker shows the placeholder. When the index changes to -1,
                // SelectedIndexChanged fires and the handler writes an empty sex into the view
                // model.
                m_Donor_Sex.Title = "Please Select";
                m_Donor_Sex.SelectedIndex = -1;
            }
            if (resetRecipient)
            {
                m_Recipient_Sex.Title = "Please Select";
                m_Recipient_Sex.SelectedIndex = -1;
            }
            var vm = (CalculatorViewModel)this.BindingContext;

            // Clears the view model values for the same sides whose pickers were reset above.
            vm.Clear(resetDonor, resetRecipient);
        }

        private async void OK_Clicked(object sender, EventArgs e)
        {
            // The stored value is never read back, because the constructor's ContainsKey check
            // treats the key's existence as agreement; saving persists it so the first-run view
            // stays hidden on later launches.
            Application.Current.Properties[PREFS_KEYS_AGREED] = true;
            await Application.Current.SavePropertiesAsync();

            m_FirstRunView.IsVisible = false;
            m_FirstRunDialogDismissed = true;

            // The navigation bar was hidden by OnAppearing while the first-run view showed; it is
            // shown here together with the About item.
            NavigationPage.SetHasNavigationBar(this, true);

            Command showAbout = new Command((cmdSender) =>
            {
                m_AboutView.IsVisible = true;
            });

            // OnAppearing adds its own About item only when ToolbarItems is empty, so this one is
            // not duplicated when the page appears again.
            this.ToolbarItems.Add(new ToolbarItem { Text = "About", Command = showAbout });
        }

        private async void Back_Clicked(object sender, EventArgs e)
        {
            var vm = (CalculatorViewModel)this.BindingContext;

            // Clears the result colour and mismatch before returning; the mass and difference
            // values stay until the next calculation overwrites them.
            vm.ResultColour = null;
            vm.Mismatch = 0;

            m_CalculatorView.IsVisible = true;
            m_ResultView.IsVisible = false;
        }

        private async void Close_Clicked(object sender, EventArgs e)
        {
            // Hides the About view that the toolbar item shows.
            m_AboutView.IsVisible = false;
        }

        private async void Reset_Clicked(object sender, EventArgs e)
        {
            // Clears both sides, the same as tapping both clear labels.
            ResetFields(true, true);
        }

        private async void Calculate_Clicked(object sender, EventArgs e)
        {
            var vm = (CalculatorViewModel)this.BindingContext;

            // There are two gates, the view model's validity and then the calculator's after it
            // runs; failing either leaves the calculator view on screen and shows nothing new.
            if (vm.IsValid)
            {
                // A new Calculator is built on every press using the current unit system, so no
                // result state carries over between calculations.
                var calculations = new Models.Calculator(vm.UnitSytem);

                calculations.Calculate(
                    vm.DonorSex, vm.DonorAge, vm.DonorHeight, vm.DonorWeight,
                    vm.RecipientSex, vm.RecipientAge, vm.RecipientHeight, vm.RecipientWeight);

                if (calculations.IsValid)
                {
                    // Results are copied into the view model, which updates the bound output
                    // labels before the result view is shown.
                    vm.DonorMass = calculations.Donor_HeartMassDisplay;
                    vm.RecipientMass = calculations.Recipient_HeartMassDisplay;
                    vm.MassDifference = calculations.AbsoluteMassDifferenceDisplay;
                    vm.MismatchConfirmation = calculations.Confirmation;
                    vm.ResultColour = calculations.ResultColour;
                    vm.PHMRatio = calculations.PHMRatio;
                    vm.Mismatch = calculations.Mismatch;

                    m_CalculatorView.IsVisible = false;
                    m_ResultView.IsVisible = true;
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The flag is set in the constructor from the stored properties and again by
            // OK_Clicked, so it is already known the first time the page appears.
            if (m_FirstRunDialogDismissed)
            {
                // On some recent phones the first time the app is loaded, the About button was not appearing
                // Seemingly the call to increment the app start counter is happening too early so simple fix was
                // , to add an additional check so that the about button ALWAYS appears when the page is visible
                if (this.ToolbarItems.Count == 0)
                {
                    NavigationPage.SetHasNavigationBar(this, true);

                    Command showAbout = new Command((cmdSender) =>
                    {
                        m_AboutView.IsVisible = true;
                    });

                    this.ToolbarItems.Add(new ToolbarItem { Text = "About", Command = showAbout });
                }
            }
            else
            {
                // While the first-run view is pending, the navigation bar and its About item stay
                // hidden.
                NavigationPage.SetHasNavigationBar(this, false);
            }
        }
    }
}
