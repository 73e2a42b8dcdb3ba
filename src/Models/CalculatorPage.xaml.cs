/*
 * Holds the app's fixed text, its tabbed shell, the view models for the donor/recipient
 * calculator, and the page's tap handlers. Bound entry fields write raw text into
 * CalculatorViewModel setters. Each setter trims the text, passes the old and new text to
 * Calculator.FormatValue, stores the result and raises a change notification. Changing either sex
 * runs PerformBoundsCheck, which sends all six numeric inputs through their setters again with the
 * bounds flag on, then sets IsValid. Many steps raise a notification with an empty name, which
 * tells bindings to re-read every property, including the labels and result fields that never
 * notify on their own.
 */
using System;
using System.Linq;
using CarouselView.FormsPlugin;
using CarouselView.FormsPlugin.Abstractions;
using com.teldavio.heartdonor.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace com.teldavio.heartdonor.Models
{
    /// <summary>
    /// Shared strings: the app title, the HTML copy shown in the about, result and first-run views,
    /// and the three result verdict phrases.
    /// </summary>
    public static class Constants
    {
        // custom constants
        public const string APPLICATION_TITLE = "Heart Transplant Sizing App";
        public const string APPLICATION_DESCRIPTION = "";
        public const string VIEW_COPY_ABOUT = @"<html><body><font face='HelveticaNeue'>Predicted total heart mass is the sum of predicted LV and RV mass, using equations derived from cardiac MRI assessment of subjects enrolled in Multi-Ethnic Study of Atherosclerosis (MESA). This study recruited white, African-American, Hispanic and Chinese individuals between 45-84 years old and free of clinically apparent cardiovascular disease. The number of individuals who contributed to the study were 4968 (LV mass) and 4123 (RV mass).<br/><br/><b>Predicted LV mass (g) =</b><br/>a x height<sup><small>0.54</small></sup>(m) x weight<sup><small>0.61</small></sup>(kg)<br/><i>a = 6.82 for women and 8.25 for men</i><br/><br/><b>Predicted RV mass (g) =</b><br/>a x age<sup><small>-0.32</small></sup>(years) x height<sup><small>1.135</small></sup>(m) x weight<sup><small>0.315</small></sup>(kg)<br/><i> a = 10.59 for women and 11.25 for men</i><br/><br/><small>References<br/>Kawut SM et al. Circulation 2011;123:2542&#45;2551.<br/>Bluemke DA et al. J Am Coll Cardiol 2008;52:2148&#45;2155.<br/><br/>&copy; Dr Jordan Blake, Consultant Cardiologist<br/>at Northfield Infirmary</small></font></body></html>";
        public const string VIEW_COPY_RESULT = @"<html><body><font face='HelveticaNeue'>Mismatch is presented as the difference between donor and recipient predicted heart mass, relative to recipient predicted heart mass. For donor D and recipient R, the mismatch is (D-R)/R. If the predicted donor heart mass is smaller than the predicted recipient heart mass, then the mismatch will be a negative number.<br/><br/>The calculation may help clinicians identify undersizing, but other factors such as donor organ function, recipient pulmonary vascular resistance, anticipated ischaemic time and recipient jeopardy should be considered when making a holistic decision about whether to use a particular donor organ for a particular recipient.<br/><br/>Guidance about suitability is derived from a study of 31,634 recipient-donor pairs in the United Network for Organ Sharing (UNOS) registry, each of whom has predicted total heart mass and survival data. Mismatch of 10-15% below the recipients predicted heart mass was associated with an increased risk of mortality.<br/><br/>Reference: Reed RM et al. JACC: Heart Failure 2014;2:73&#45;83.</font></body></html>";
        public const string VIEW_COPY_FIRSTRUN = @"<html><body><font face='HelveticaNeue' color='#FFFFFF' style='color:rgb(255,255,255)'>This app is designed for use by clinicians to promote research into heart transplant size-matching. Information provided on this app should not be considered as medical advice.<br/><br/>The researchers &amp; developers accept no responsibility whatsoever for any consequences resulting from the use of this app as part of a medical care programme.</font></body></html>";

        // standard constants 
        public const string VIEW_TITLE_CALCULATOR = "Calculator";
        /// <summary>
        /// Built at run time from APPLICATION_TITLE, so a title change carries through to it.
        /// </summary>
        public static readonly string VIEW_TITLE_ABOUT = "About " + APPLICATION_TITLE + " v1.0";

        /// <summary>
        /// The three verdicts run from most to least severe.
        /// </summary>
        public const string RESULT_CONFIRMATION_NO = "Extreme caution advised";
        public const string RESULT_CONFIRMATION_MAYBE = "Caution advised";
        public const string RESULT_CONFIRMATION_OK = "Suitable";
    }
}

namespace com.teldavio.heartdonor
{
    /// <summary>
    /// Tabbed shell whose only child is the calculator page.
    /// </summary>
    public class MainPage: TabbedPage
    {
        public MainPage()
        {
			var bundle = new Xamarin.Forms.Xaml.ArrayExtension();

			Console.WriteLine(bundle.GetType ());

			Xamarin.Forms.Page tabPage = null;

			// On iOS the calculator sits inside a NavigationPage, which gives it a navigation bar.
			// Other platforms add the page directly.
			switch (Device.RuntimePlatform)
			{
				case Device.iOS:
					tabPage = new NavigationPage(new CalculatorPage())
					{
						Title = "Heart Transplant Sizing App"
					};
					break;

				default:
					tabPage = new CalculatorPage()
					{
						Title = "Heart Transplant Sizing App"
					};
					break;
			}

			Children.Add(tabPage);

			Title = "Heart Transplant Sizing App";
        }

		/// <summary>
		/// Sets Title again after the base handler runs, so the shell shows the app title whichever
		/// tab is selected.
		/// </summary>
		protected override void OnCurrentPageChanged ()
		{
			base.OnCurrentPageChanged ();

			Title = "Heart Transplant Sizing App";
		}
    }
}

namespace com.teldavio.heartdonor.ViewModels
{
    /// <summary>
    /// Base for view models. It holds Title and IsBusy, raises PropertyChanged, and has a helper
    /// that undoes foot/inch symbols when the user deletes them.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        string title = string.Empty;
        bool isBusy;

        /// <summary>
        /// Cuts newValue to 5 characters, then checks for a single-character deletion: newValue
        /// must equal currentValue with its last character removed. If so, it also drops the unit
        /// text left behind. For example, current "5' 1\"" becomes new "5' 1", which is cut to "5'
        /// ". Current "5'" becomes new "5", which is cut to "". Any other edit returns the cut
        /// newValue unchanged.
        /// </summary>
        protected string EditTrailingSymbols(string currentValue, string newValue)
        {
            if (newValue.Length > 5)
            {
                newValue = newValue.Substring(0, 5);
            }

            // The prefix comparison confirms that only the final character was removed, not a
            // character in the middle.
            if (newValue != null && currentValue != null && (currentValue.Length - newValue.Length) == 1 && newValue == currentValue.Substring(0, newValue.Length))
            {
                if (currentValue.EndsWith("\' "))
                    return newValue.Substring(0, currentValue.Length - 3);
                else if (currentValue.EndsWith("\'") || currentValue.EndsWith("\""))
                    return newValue.Substring(0, currentValue.Length - 2);
            }

            return newValue;
        }

        #region Observable
        public bool IsBusy
        {
            get { return this.isBusy; }
            set { SetProperty(ref this.isBusy, value, "IsBusy"); }
        }

        public string Title
        {
            get { return this.title; }
            set { SetProperty(ref this.title, value, "Title"); }
        }

        /// <summary>
        /// Stores the value and notifies only when it differs under the type's default equality,
        /// and returns whether it changed. onChanged runs before PropertyChanged is raised, so
        /// handlers see any side effects it causes.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value,
            [CallerMemberName]string propertyName = "",
            Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName]string propertyName = "")
        {
            // Copies the delegate to a local before the null check, so a handler that unsubscribes
            // between the check and the call cannot cause a null invocation.
            var changed = PropertyChanged;
            if (changed == null)
                return;

            changed.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #endregion
    }

    /// <summary>
    /// Calculator form state. It keeps all eight inputs as formatted strings, tracks the unit
    /// system, and holds the mismatch results that the page binds to.
    /// </summary>
    public class CalculatorViewModel : BaseViewModel
    {
        protected bool m_TermsAndConditionsAgreed = false;
        /// <summary>
        /// True only while PerformBoundsCheck runs. It is passed to FormatValue so bounds are
        /// applied on that pass and not on each keystroke.
        /// </summary>
        protected bool m_IsBoundsChecking = false;

        protected Calculator.UnitSystems m_UnitSystem;
        protected bool m_IsValid = false;

        protected string m_DonorSex;
        protected string m_DonorAge;
        protected string m_DonorHeight;
        protected string m_DonorWeight;

        protected string m_RecipientSex;
        protected string m_RecipientAge;
        protected string m_RecipientHeight;
        protected string m_RecipientWeight;

        /// <summary>
        /// Kept as a fraction. MismatchHeading multiplies it by 100 to show a percentage.
        /// </summary>
        protected double m_Mismatch;

        public bool TermsAndConditionsAgreed
        {
            get { return m_TermsAndConditionsAgreed; }
            // Notifies on every set, even when the value is the same.
            set { m_TermsAndConditionsAgreed = value; OnPropertyChanged("TermsAndConditionsAgreed"); }
        }

        protected string m_TermsAndConditions = @"<html><body><font face='HelveticaNeue' color='#FFFFFF' style='color:rgb(255,255,255)'>This app is designed for use by clinicians to promote research into heart transplant size-matching. Information provided on this app should not be considered as medical advice.<br/><br/>The researchers &amp; developers accept no responsibility whatsoever for any consequences resulting from the use of this app as part of a medical care programme.</font></body></html>";
        public string TermsAndConditions
        {
            get { return m_TermsAndConditions; }
        }

        public Calculator.UnitSystems UnitSytem
        {
            get { return m_UnitSystem; }
            // SetProperty stores the new system first, so the four conversions below receive the
            // new value. The empty-name notification then refreshes the converted inputs and every
            // unit-dependent label.
            set
            {
                SetProperty(ref m_UnitSystem, value, "UnitSytem");
                m_DonorHeight = Calculator.ConvertHeight(m_DonorHeight, m_UnitSystem);
                m_DonorWeight = Calculator.ConvertWeight(m_DonorWeight, m_UnitSystem);
                m_RecipientHeight = Calculator.ConvertHeight(m_RecipientHeight, m_UnitSystem);
                m_RecipientWeight = Calculator.ConvertWeight(m_RecipientWeight, m_UnitSystem);
                OnPropertyChanged(string.Empty);
            }
        }

        /// <summary>
        /// These unit helpers have no notification of their own. Their labels refresh through the
        /// empty-name notification raised when UnitSytem changes.
        /// </summary>
        protected string HeightUnit
        {
            get { return UnitSytem == Calculator.UnitSystems.METRIC ? "m" : "ft/in"; }
        }

        protected string WeightUnit
        {
            get { return UnitSytem == Calculator.UnitSystems.METRIC ? "kg" : "lbs"; }
        }

        protected string ResultWeightUnit
        {
            get { return UnitSytem == Calculator.UnitSystems.METRIC ? "g" : "oz"; }
        }

        public bool IsValid
        {
            get { return m_IsValid; }
        }

        public string HeightLabel
        {
            get { return "Height (" + HeightUnit + ")"; }
        }

        public string WeightLabel
        {
            get { return "Weight (" + WeightUnit + ")"; }
        }

        public string DonorSex
        {
            get { return m_DonorSex; }
            // A sex change sets no value of its own. Instead it re-checks every input and
            // recomputes IsValid.
            set { m_DonorSex = value; PerformBoundsCheck (); }
        }

        public string DonorAge
        {
            get { return m_DonorAge; }
            // Null becomes "" and leading zeros are removed before formatting, so "007" arrives as
            // "7" and "0" arrives as "". The notification fires even when the stored text is
            // unchanged, so the entry reads back the formatted value rather than what was typed.
            set { m_DonorAge = Calculator.FormatValue(UnitSytem, Calculator.Measurement.AGE, m_DonorAge, (value ?? "").TrimStart('0'), m_IsBoundsChecking); OnPropertyChanged("DonorAge"); }
        }

        public string DonorHeight
        {
            get { return m_DonorHeight; }
            set {
				// Symbol removal runs on the raw previous text before FormatValue sees either
				// value.
				var val = EditTrailingSymbols(m_DonorHeight, (value ?? "").TrimStart('0'));
				m_DonorHeight = Calculator.FormatValue(UnitSytem, Calculator.Measurement.HEIGHT, m_DonorHeight, val, m_IsBoundsChecking);
				OnPropertyChanged("DonorHeight"); }
        }

        public string DonorWeight
        {
            get { return m_DonorWeight; }
            set { m_DonorWeight = Calculator.FormatValue(UnitSytem, Calculator.Measurement.WEIGHT, m_DonorWeight, (value ?? "").TrimStart('0'), m_IsBoundsChecking); OnPropertyChanged("DonorWeight"); }
        }

        public string RecipientSex
        {
            get { return m_RecipientSex; }
            set { m_RecipientSex = value; PerformBoundsCheck(); }
        }

        public string RecipientAge
        {
            get { return m_RecipientAge; }
            set { m_RecipientAge = Calculator.FormatValue(UnitSytem, Calculator.Measurement.AGE, m_RecipientAge, (value ?? "").TrimStart('0'), m_IsBoundsChecking); OnPropertyChanged("RecipientAge"); }
        }

        public string RecipientHeight
        {
            get { return m_RecipientHeight; }
            set {
				var val = EditTrailingSymbols(m_RecipientHeight, value ?? "");
				m_RecipientHeight = Calculator.FormatValue(UnitSytem, Calculator.Measurement.HEIGHT, m_RecipientHeight, val, m_IsBoundsChecking);
				OnPropertyChanged("RecipientHeight"); }
        }

        public string RecipientWeight
        {
            get { return m_RecipientWeight; }
            set { m_RecipientWeight = Calculator.FormatValue(UnitSytem, Calculator.Measurement.WEIGHT, m_RecipientWeight, (value ?? "").TrimStart('0'), m_IsBoundsChecking); OnPropertyChanged("RecipientWeight"); }
        }

        public double Mismatch
        {
            get { return m_Mismatch; }
            // The empty-name notification lets MismatchHeading, the Show flags and any result
            // fields set before Mismatch appear together.
            set { m_Mismatch = value; OnPropertyChanged(string.Empty); }
        }

        /// <summary>
        /// Plain auto-properties that raise no notification. Bound views see them only after a
        /// later empty-name notification.
        /// </summary>
        public string DonorMass { get; set; }
        public string RecipientMass { get; set; }
        public string MassDifference { get; set; }
        public string MismatchConfirmation { get; set; }
        public decimal PHMRatio { get; set; }

        public string DonorMassLabel
        {
            get { return "Donor Mass (" + ResultWeightUnit + ")"; }
        }

        public string RecipientMassLabel
        {
            get { return "Recipient Mass (" + ResultWeightUnit + ")"; }
        }

        public string MassDifferenceLabel
        {
            get { return "Difference (" + ResultWeightUnit + ")"; }
        }

        public string PHMRatioLabel
        {
            get { return "PHM Ratio"; }
        }

        public string ResultColour { get; set; }
        /// <summary>
        /// Exact string matches. An empty ResultColour, as set by Clear, leaves all three flags
        /// false.
        /// </summary>
        public bool ShowRed
        {
            get { return ResultColour == "Red"; }
        }

        public bool ShowAmber
        {
            get { return ResultColour == "Amber"; }
        }

        public bool ShowGreen
        {
            get { return ResultColour == "Green"; }
        }

        /// <summary>
        /// Built fresh on each read. Mismatch -0.127 gives -12.7, which rounds to "-13%".
        /// Math.Round rounds halves to even, so 0.125 becomes "12%". A smaller "mismatch" line
        /// follows the figure.
        /// </summary>
        public FormattedString MismatchHeading
        {
            get {
                FormattedString retVal = new FormattedString();

                retVal.Spans.Add(new Span { Text = Convert.ToString(Math.Round(Mismatch * 100, 0)) + "%", Font = Font.SystemFontOfSize(40) });
                retVal.Spans.Add(new Span { Text = "\r\nmismatch\r\n ", Font = Font.SystemFontOfSize(14) });
                return retVal;
            }
        }

        public CalculatorViewModel(Calculator.UnitSystems units)
        {
            // Set through the property rather than the field, so the conversions and label
            // notification run at construction.
            UnitSytem = units;
            Title = Constants.APPLICATION_TITLE;
        }

        /// <summary>
        /// Clears through the public setters, so each empty value is formatted and each sex reset
        /// runs a bounds check. Results are then zeroed and IsValid is forced false. One final
        /// broadcast refreshes the whole form.
        /// </summary>
        public void Clear(bool resetDonor, bool resetRecipient)
        {
            if (resetDonor)
            {
                DonorSex = string.Empty;
                DonorAge = string.Empty;
                DonorHeight = string.Empty;
                DonorWeight = string.Empty;
            }

            if (resetRecipient)
            {
                RecipientSex = string.Empty;
                RecipientAge = string.Empty;
                RecipientHeight = string.Empty;
                RecipientWeight = string.Empty;
            }

            ResultColour = string.Empty;
            Mismatch = 0;
            PHMRatio = 0;

            m_IsValid = false;
            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Sends each numeric field through its own setter with the bounds flag on, so FormatValue
        /// re-formats the stored text under bounds rules. The flag is cleared before the closing
        /// broadcast.
        /// </summary>
        public void PerformBoundsCheck ()
        {
            m_IsBoundsChecking = true;

            DonorAge = m_DonorAge;
            DonorHeight = m_DonorHeight;
            DonorWeight = m_DonorWeight;
            RecipientAge = m_RecipientAge;
            RecipientHeight = m_RecipientHeight;
            RecipientWeight = m_RecipientWeight;

            string[] values = { DonorSex, m_DonorAge, m_DonorHeight, m_DonorWeight, RecipientSex, m_RecipientAge, m_RecipientHeight, m_RecipientWeight };
            // Valid only when all eight inputs, the two sex values included, are non-null and
            // non-empty after formatting.
            m_IsValid = !values.Any(v => string.IsNullOrEmpty(v));

            m_IsBoundsChecking = false;

            OnPropertyChanged(string.Empty);
        }
    }
}

namespace com.teldavio.heartdonor
{
    public partial class CalculatorPage : ContentPage
    {
        /// <summary>
        /// Tap handlers only forward to SetUnits or ResetFields. The two clear handlers choose
        /// which side to reset: donor only or recipient only.
        /// </summary>
        void MetricUnits_Tapped()
        {
            SetUnits(Models.Calculator.UnitSystems.METRIC);
        }

        void ImperialUnits_Tapped()
        {
            SetUnits(Models.Calculator.UnitSystems.IMPERIAL);
        }

        void ClearDonor_Tapped()
        {
            ResetFields(true, false);
        }

        void ClearRecipient_Tapped()
        {
            ResetFields(false, true);
        }
    }
}
