/*
 * Estimates donor and recipient heart masses from sex, age, height and weight with power-law
 * formulas for each ventricle, then grades how well the donor heart fits the recipient. Calculate
 * parses eight input strings into the protected fields and sets IsValid; imperial input is
 * converted to meters and kilograms on the way in. Every mass, ratio and colour property is
 * recomputed from those fields on each read, so Calculate or the setters must run first. The
 * static helpers check and reformat typed values and convert between metric and imperial units.
 */
using System;
using System.Text.RegularExpressions;

namespace com.teldavio.heartdonor.Models
{
	public class Calculator
	{
		#region Constants

		/**
		 * MALE
		 * LVMass: LVMass = 8.25 * height^0.54 * wgt^0.61
		 * RVMass: RVMass = 11.25 * age^(–0.32) * height^1.135 * wgt^0.315 
		 * 
		 * FEMALE
		 * LVMass: LVMass = 6.82 * height^0.54 * wgt^0.61
		 * RVMass: RVMass = 10.59 * age^(–0.32) * height^1.135 * wgt^0.315
		 * 
		 * The following figures are currently used to estimate the size of a donor’s heart using
		 * a blood relation, by incorporating factors such as their (donor/recipient) age, dimen-
		 * sions and their sex: see table below. Unfortunately, it is not known how the formulae
		 * were obtained.
		 *                      Male        Female
		 * LV Base Mass         8.25        6.82
		 * LV Height Exponent   0.54        0.54
		 * LV Weight Exponent   0.61        0.61
		 * RV Base Mass         11.25       10.59
		 * RV Age Exponent      -0.32       -0.32
		 * RV Height Exponent   1.135       1.135
		 * RV Weight Exponent   0.315       0.315
		 * 
		 * For example, the mass of the Left Ventricle (LV) can be calculated as follows (male):
		 * LVMass =8.25 × height^0.54 × weight^0.61
		 * 
		 * Once this figure is calculated, a measurement of absolute difference between the
		 * donor and recipients is found to compare against a fixed set of ranges in the pres-
		 * ent software to indicate the chance of a successful transplant. The classifica-
		 * tion uses the following thresholds for a donated heart’s suitability for a recipient;
		 * Green: ≤ 10% PHM
		 * Amber: ≤ 15% PHM
		 * Red: >15% PHM
		 */

		public const int MIN_AGE = 16;
		/// <summary>
		/// These limits are enforced only by FormatValue when checkBounds is true; Calculate
		/// accepts any number that parses.
		/// </summary>
		public const int MAX_AGE = 75;

		public const double MIN_HEIGHT = 1.0;
		public const double MAX_HEIGHT = 2.5;

		public const double MIN_WEIGHT = 35.0;
		public const double MAX_WEIGHT = 175.0;

		private const double LV_BASEMASS_FEMALE = 6.82;
		private const double LV_BASEMASS_MALE = 8.25;

		private const double LV_HEIGHT_EXP = 0.54;
		private const double LV_WEIGHT_EXP = 0.61;

		private const double RV_BASEMASS_FEMALE = 10.59;
		private const double RV_BASEMASS_MALE = 11.25;

		private const double RV_AGE_EXP = -0.32;
		private const double RV_HEIGHT_EXP = 1.135;
		private const double RV_WEIGHT_EXP = 0.315;


		/// <summary>
		/// Thresholds on Mismatch as fractions: 0.1 is a 10% shortfall and 0.15 is a 15% shortfall.
		/// </summary>
		private const double MISMATCH_ABS_RANGE_GREEN = 0.1;
		private const double MISMATCH_ABS_RANGE_AMBER = 0.15;

		/// <summary>
		/// The same strings are returned by ResultColour and used as the case labels in
		/// Confirmation, so changing one changes both.
		/// </summary>
		public const string RES_IMAGE_HEART_GREEN = "Green";
		public const string RES_IMAGE_HEART_AMBER = "Amber";
		public const string RES_IMAGE_HEART_RED = "Red";


		#endregion

		#region Enums
		public enum Sex { MALE, FEMALE }
		public enum UnitSystems { METRIC, IMPERIAL }
		public enum Measurement { AGE, WEIGHT, HEIGHT }

		#endregion

		#region Properties

		public UnitSystems UnitSystem { get; set; }

		/// <summary>
		/// Written only by Calculate; it stays false until one call parses every value.
		/// </summary>
		protected bool m_IsValid;
		public bool IsValid
		{
			get { return m_IsValid; }
		}

		#region Donor

		protected Sex m_Donor_Sex;
		public Sex Donor_Sex
		{
			get { return m_Donor_Sex; }
			set { m_Donor_Sex = value; }
		}


		protected int m_Donor_Age;
		public int Donor_Age
		{
			get { return m_Donor_Age; }
			set { m_Donor_Age = value; }
		}


		protected double m_Donor_Height;
		public double Donor_Height
		{
			get { return m_Donor_Height; }
			set { m_Donor_Height = value; }
		}


		protected double m_Donor_Weight;
		public double Donor_Weight
		{
			get { return m_Donor_Weight; }
			set { m_Donor_Weight = value; }
		}


		/// <summary>
		/// Nothing is cached: each read recomputes from the current fields, so changing a setter
		/// changes every derived value at once.
		/// </summary>
		public double Donor_LVMass
		{
			get { return GetLVMass(Donor_Sex, Donor_Height, Donor_Weight); }
		}


		public double Donor_RVMass
		{
			get { return GetRVMass(Donor_Sex, Donor_Age, Donor_Height, Donor_Weight); }
		}


		/// <summary>
		/// Sum of both ventricle estimates, treated as grams because the display properties convert
		/// it with GramsToOunces.
		/// </summary>
		public double Donor_HeartMass
		{
			get { return Donor_LVMass + Donor_RVMass; }
		}

		public string Donor_HeartMassDisplay
		{
			get
			{
				// In imperial mode grams become ounces, for example 164.13 g gives 5.79; ToString
				// uses the current culture.
				double result = UnitSystem == UnitSystems.METRIC ? Donor_HeartMass : GramsToOunces(Donor_HeartMass);

				return Math.Round(result, 2).ToString();
			}
		}
		#endregion

		#region Recipient

		protected Sex m_Recipient_Sex;
		public Sex Recipient_Sex
		{
			get { return m_Recipient_Sex; }
			set { m_Recipient_Sex = value; }
		}


		protected int m_Recipient_Age;
		public int Recipient_Age
		{
			get { return m_Recipient_Age; }
			set { m_Recipient_Age = value; }
		}


		protected double m_Recipient_Height;
		public double Recipient_Height
		{
			get { return m_Recipient_Height; }
			set { m_Recipient_Height = value; }
		}


		protected double m_Recipient_Weight;
		public double Recipient_Weight
		{
			get { return m_Recipient_Weight; }
			set { m_Recipient_Weight = value; }
		}


		public double Recipient_LVMass
		{
			get { return GetLVMass(Recipient_Sex, Recipient_Height, Recipient_Weight); }
		}


		public double Recipient_RVMass
		{
			get { return GetRVMass(Recipient_Sex, Recipient_Age, Recipient_Height, Recipient_Weight); }
		}


		public double Recipient_HeartMass
		{
			get { return Recipient_LVMass + Recipient_RVMass; }
		}

		public string Recipient_HeartMassDisplay
		{
			get
			{
				double result = UnitSystem == UnitSystems.METRIC ? Recipient_HeartMass : GramsToOunces(Recipient_HeartMass);

				return Math.Round(result, 2).ToString();
			}
		}

		/// <summary>
		/// Signed: it is positive when the donor heart is heavier and negative when it is lighter.
		/// </summary>
		public double AbsoluteMassDifference
		{
			get { return Donor_HeartMass - Recipient_HeartMass; }
		}

		public string AbsoluteMassDifferenceDisplay
		{
			get
			{
				double result = UnitSystem == UnitSystems.METRIC ? AbsoluteMassDifference : GramsToOunces(AbsoluteMassDifference);

				return Math.Round(result, 2).ToString();
			}
		}

		/// <summary>
		/// Relative difference against the recipient, for example a 230 g donor and a 250 g
		/// recipient give -0.08.
		/// </summary>
		public double Mismatch
		{
			get { return (Donor_HeartMass - Recipient_HeartMass) / Recipient_HeartMass; }
		}

		public decimal PHMRatio
		{
			get
			{
				// A 230 g donor and a 250 g recipient give 0.92; Convert.ToDecimal throws
				// OverflowException if the ratio is infinite or NaN.
				return Math.Round(Convert.ToDecimal(Donor_HeartMass / Recipient_HeartMass), 2);
			}
		}

		public string ResultColour
		{
			get
			{
				double absDifference = Math.Abs(Mismatch);

				// Any donor at least as heavy as the recipient is Green, however large. Only a
				// lighter donor is graded: 230/250 (-0.08) is Green, 220/250 (-0.12) is Amber,
				// 200/250 (-0.2) is Red, and a NaN mismatch falls through to Red.
				if (Mismatch >= 0 || absDifference <= MISMATCH_ABS_RANGE_GREEN)
				{
					return RES_IMAGE_HEART_GREEN;
				}
				if (absDifference <= MISMATCH_ABS_RANGE_AMBER)
				{
					return RES_IMAGE_HEART_AMBER;
				}
				return RES_IMAGE_HEART_RED;
			}
		}

		public string Confirmation
		{
			get
			{
				// Maps each colour to its message in Constants.
				switch (ResultColour)
				{
					case RES_IMAGE_HEART_GREEN:

						return Constants.RESULT_CONFIRMATION_OK;

					case RES_IMAGE_HEART_AMBER:

						return Constants.RESULT_CONFIRMATION_MAYBE;

					case RES_IMAGE_HEART_RED:

						return Constants.RESULT_CONFIRMATION_NO;

					default:

						return string.Empty;
				}
			}
		}
		#endregion

		protected string m_ResultColour = string.Empty;
		protected string m_Confirmation = string.Empty;

		#endregion

		#region Constructor

		/// <summary>
		/// The unit system decides how Calculate parses heights and weights and how the display
		/// properties format masses; it can be changed later.
		/// </summary>
		public Calculator(UnitSystems unit)
		{
			UnitSystem = unit;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Arguments are the donor's sex, age, height and weight, then the recipient's. Sex must be
		/// "male" or "female" in any letter case; anything else returns with IsValid false. Because
		/// the donor sex is stored before the recipient sex is checked, a failed call can still
		/// change it.
		/// </summary>
		public void Calculate(string ds, string da, string dh, string dw, string rs, string ra, string rh, string rw)
		{
			m_IsValid = false;

			// Check the sex fields.
			if (string.IsNullOrEmpty(ds) || string.IsNullOrEmpty(rs))
			{
				return;
			}

			// Determine the sex.
			switch (ds.ToLower())
			{
				case "female":
					m_Donor_Sex = Sex.FEMALE;
					break;
				case "male":
					m_Donor_Sex = Sex.MALE;
					break;
				default:
					return;
			}
			switch (rs.ToLower())
			{
				case "female":
					m_Recipient_Sex = Sex.FEMALE;
					break;
				case "male":
					m_Recipient_Sex = Sex.MALE;
					break;
				default:
					return;
			}

			// Get values
			if (UnitSystem == UnitSystems.METRIC)
			{
				// Values parse straight into the backing fields and the && stops at the first
				// failure. Earlier fields then hold new values, the failing one is reset to 0 by
				// TryParse, and later fields keep their old values. Heights must be given in
				// meters and weights in kilograms.
				if (int.TryParse(da, out m_Donor_Age) &&
					double.TryParse(dh, out m_Donor_Height) &&
					double.TryParse(dw, out m_Donor_Weight) &&
					int.TryParse(ra, out m_Recipient_Age) &&
					double.TryParse(rh, out m_Recipient_Height) &&
					double.TryParse(rw, out m_Recipient_Weight))
				{
					// Success
					m_IsValid = true;
				}
				else
				{
					// Fail
					m_IsValid = false;
				}
			}
			else // IMPERIAL
			{
				try
				{
					// Heights go through feet-and-inches parsing into meters. Weights parse as
					// pounds and are converted to kilograms only after all six values succeed, so
					// on failure a parsed weight field still holds pounds.
					if (int.TryParse(da, out m_Donor_Age) &&
						TryParseFeetInchesToMeters(dh, out m_Donor_Height) &&
						double.TryParse(dw, out m_Donor_Weight) &&
						int.TryParse(ra, out m_Recipient_Age) &&
						TryParseFeetInchesToMeters(rh, out m_Recipient_Height) &&
						double.TryParse(rw, out m_Recipient_Weight))
					{
						// All values are good
						// Convert pounds to kilos
						m_Donor_Weight = PoundsToKilos(m_Donor_Weight);
						m_Recipient_Weight = PoundsToKilos(m_Recipient_Weight);

						// Success
						m_IsValid = true;
					}
					else
					{
						// On failure the red colour and negative confirmation are also written to
						// the protected fields.
						m_ResultColour = RES_IMAGE_HEART_RED;
						m_Confirmation = Constants.RESULT_CONFIRMATION_NO;

						// Failed
						m_IsValid = false;
					}
				}
				catch (Exception)
				{
					m_ResultColour = RES_IMAGE_HEART_RED;
					m_Confirmation = Constants.RESULT_CONFIRMATION_NO;

					m_IsValid = false;
				}
			}
		}

		/// <summary>
		/// Age is not used here. For a male of 1.8 m and 80 kg: 8.25 × 1.8^0.54 (1.374) × 80^0.61
		/// (14.48) gives about 164.1 g.
		/// </summary>
		public double GetLVMass(Sex sex, double height, double weight)
		{
			// Coefficient values
			double lv_base = sex == Sex.MALE ? LV_BASEMASS_MALE : LV_BASEMASS_FEMALE;

			return lv_base * Math.Pow(height, LV_HEIGHT_EXP) * Math.Pow(weight, LV_WEIGHT_EXP);
		}

		/// <summary>
		/// The negative age exponent makes older people give a smaller right ventricle, and age 0
		/// makes Math.Pow return infinity. For a male aged 40, 1.8 m, 80 kg: 11.25 × 0.307 × 1.949
		/// × 3.976 gives about 26.8 g.
		/// </summary>
		public double GetRVMass(Sex sex, int age, double height, double weight)
		{
			// Coefficient values
			double rv_base = sex == Sex.MALE ? RV_BASEMASS_MALE : RV_BASEMASS_FEMALE;

			return rv_base * Math.Pow(age, RV_AGE_EXP) * Math.Pow(height, RV_HEIGHT_EXP) * Math.Pow(weight, RV_WEIGHT_EXP);
		}
		#endregion

		#region Utility

		/// <summary>
		/// Limits are inclusive, and passing false for performCheck makes any value pass.
		/// </summary>
		public static bool BoundsCheck(bool performCheck, double value, double min, double max)
		{
			return !performCheck || ((value >= min) && (value <= max));
		}

		public static bool BoundsCheck(bool performCheck, int value, int min, int max)
		{
			return !performCheck || ((value >= min) && (value <= max));
		}
		public static string FormatValue(UnitSystems unitSystem, Measurement measurement, string currentValue, string newValue, bool checkBounds)
		{
			// Null or blank input is returned as given. A valid value comes back trimmed, and a
			// rejected one comes back as an empty string.
			if (newValue == null || newValue.Trim() == string.Empty)
				return newValue;

			newValue = newValue.Trim();

			switch (measurement)
			{
				case Measurement.AGE:
					if (int.TryParse(newValue, out int newIntValue) &&
						BoundsCheck(checkBounds, newIntValue, MIN_AGE, MAX_AGE))
					{
						return newValue;
					}
					break;
				case Measurement.HEIGHT:
					// TrimEnd('.') lets a partly typed value such as "1." pass, while the returned
					// string keeps the dot.
					if (unitSystem == UnitSystems.METRIC &&
						double.TryParse(newValue.TrimEnd('.'), out double newDoubleValue) &&
						BoundsCheck(checkBounds, newDoubleValue, MIN_HEIGHT, MAX_HEIGHT))
					{
						return newValue;
					}
					else if (unitSystem == UnitSystems.IMPERIAL &&
						TryParseFeetInchesToMeters(newValue, out newDoubleValue) &&
						BoundsCheck(checkBounds, newDoubleValue, MIN_HEIGHT, MAX_HEIGHT))
					{
						// Imperial heights come back normalised: "5'11\"" gives 1.8034 m, which
						// rounds to 71 inches and returns "5' 11".
						return MetersToFeetInches(newDoubleValue);
					}
					break;
				case Measurement.WEIGHT:
					double weight = 0;
					bool parsed = double.TryParse(newValue, out weight);

					// Pounds are converted before the kilogram range check: 80 lb (36.3 kg) passes
					// and 70 lb (31.75 kg) fails. A failed parse leaves weight at 0, but parsed
					// stays false.
					if (unitSystem == UnitSystems.IMPERIAL)
						weight = PoundsToKilos(weight);

					if (parsed && BoundsCheck(checkBounds, weight, MIN_WEIGHT, MAX_WEIGHT))
						return newValue;

					break;
			}

			return string.Empty;
		}
		/// <summary>
		/// GRAM_OUNCE_PERC is the number of grams in one ounce.
		/// </summary>
		public static double GramsToOunces(double grams)
		{
			return grams / GRAM_OUNCE_PERC;
		}

		public static double OuncesToGrams(double ounces)
		{
			if (ounces == 0)
				return 0;
			return ounces * GRAM_OUNCE_PERC;
		}

		const double GRAM_OUNCE_PERC = 28.349523125;

		#region Weight/Height

		public static double KilosToPounds(double kilos)
		{
			return kilos * KILO_POUND_PERC;
		}

		/// <summary>
		/// Divides by pounds per kilogram, so 176.37 lb gives 80 kg.
		/// </summary>
		public static double PoundsToKilos(double pounds)
		{
			if (pounds == 0)
				return 0;

			return pounds / KILO_POUND_PERC;
		}

		/// <summary>
		/// Rounds to whole inches with Math.Round's default to-even rule, so 1.8 m (70.87) gives
		/// 71.
		/// </summary>
		public static double MetersToInches(double meters)
		{
			if (meters == 0)
				return 0;
			return Math.Round(meters / METERS_INCHES_PERC);
		}

		public static double InchesToMeters(double inches)
		{
			if (inches == 0)
				return 0;
			return inches * METERS_INCHES_PERC;
		}

		/// <summary>
		/// Any exception from FeetInchesToMeters, including one caused by null input, becomes false
		/// with meters left at 0.
		/// </summary>
		public static bool TryParseFeetInchesToMeters(string input, out double meters)
		{
			meters = 0;
			try
			{
				meters = FeetInchesToMeters(input);

				return true;
			}
			catch (Exception)
			{
			}

			return false;
		}

		/// <summary>
		/// Accepts only digits, or text containing an apostrophe or a dot but not both; anything
		/// else throws. Text without an apostrophe is read as feet, so "6" gives 72 and "5.5" gives
		/// 66.
		/// </summary>
		public static double FeetInchesToInches(string feetInches)
		{
			double feet;
			double inches = 0;

			// Check if just a regular number
			var regex = new Regex("^\\d+$");

			// Check the format
			if ((!regex.IsMatch(feetInches) && (!feetInches.Contains("'") && !feetInches.Contains("."))) ||
				(feetInches.Contains("'") && feetInches.Contains(".")))
				throw new Exception("String was incorrectly formatted");

			// Has feet
			if (feetInches.Contains("'"))
			{
				// Double quotes are stripped before splitting on the apostrophe, so "5'11\"" gives
				// 5 and 11, or 71 inches. "5'" leaves an empty second part, so inches stay 0 and
				// the result is 60. Parts after a second apostrophe are ignored.
				string[] split = feetInches.Replace("\"", string.Empty).Split('\'');
				if (!double.TryParse(split[0].Trim(), out feet))
					throw new Exception(PARSING_ERROR);

				if (split.Length > 1 && 
					split[1].Trim().Length > 0 && 
					!double.TryParse(split[1].Trim(), out inches))
					throw new Exception(PARSING_ERROR);

				// Inch values above 11 are forced back into one foot: 12 to 19 become 11, and
				// values from 20 keep only their first digit, so 5'25 reads as 5 feet 2 inches.
				if (inches > 11 && inches < 20)
				{
					inches = 11;
				}
				else if (inches >= 20)
				{
					inches = double.Parse(split[1].Trim().Substring(0, 1));
				}

				return inches + (feet * 12);
			}


			if (!double.TryParse(feetInches.Trim(), out feet))
				throw new Exception(PARSING_ERROR);

			return feet * 12;
		}

		public static double FeetInchesToMeters(string feetInches)
		{
			double inches = FeetInchesToInches(feetInches);
			return InchesToMeters(inches);
		}

		public static double MetersToFeet(double metres)
		{
			double inches = MetersToInches(metres);
			return inches / 12;
		}

		public static string MetersToFeetInches(double metres)
		{
			double inches = MetersToInches(metres);
			return InchesToFeetInches(inches);
		}

		/// <summary>
		/// 71 gives "5' 11" and 72 gives "6' " with a trailing space. The int cast drops any
		/// fraction of an inch before the remainder is taken.
		/// </summary>
		public static string InchesToFeetInches(double inches)
		{
			if (inches == 0)
				return "0'";

			decimal feet_d = ((decimal)inches) / 12;
			int feet = (int)Math.Truncate(feet_d);
			int remainingInches = ((int)(decimal)inches) % 12;

			if (remainingInches == 0)
				return feet + "' ";

			return feet + "' " + remainingInches;
		}

		#endregion

		/// <summary>
		/// unitSystem is the target system: IMPERIAL treats the input as kilograms and returns
		/// pounds, and METRIC does the reverse. The result is rounded to four places, so 80 kg
		/// gives 176.3698; unparsable input gives an empty string.
		/// </summary>
		public static string ConvertWeight(string current, UnitSystems unitSystem)
		{
			double currWeight = 0;

			if (current != string.Empty && double.TryParse(current, out currWeight))
			{
				currWeight = unitSystem == UnitSystems.IMPERIAL ? Calculator.KilosToPounds(currWeight) : Calculator.PoundsToKilos(currWeight);

				return Math.Round(currWeight, 4).ToString();
			}

			return string.Empty;
		}

		/// <summary>
		/// unitSystem is the target system. IMPERIAL reads meters and returns feet and inches,
		/// while METRIC reads feet and inches and returns meters to four places. Because inches are
		/// rounded, 1.8 becomes "5' 11" and converts back to 1.8034.
		/// </summary>
		public static string ConvertHeight(string current, UnitSystems unitSystem)
		{
			double currHeight = 0;

			if (!string.IsNullOrEmpty(current))
			{
				if (unitSystem == UnitSystems.IMPERIAL && double.TryParse(current, out currHeight))
				{
					return MetersToFeetInches(currHeight);
				} 
				else if (unitSystem == UnitSystems.METRIC && TryParseFeetInchesToMeters(current, out currHeight))
				{
					return Math.Round(currHeight, 4).ToString();
				}
			}

			return string.Empty;
		}

		/// <summary>
		/// Pounds per kilogram.
		/// </summary>
		const double KILO_POUND_PERC = 2.2046226218;
		const double INCHES_CM_PERC = 0.3937;
		/// <summary>
		/// Meters per inch, used by both inch conversions.
		/// </summary>
		const double METERS_INCHES_PERC = 0.0254;

		const string PARSING_ERROR = "Error passing value";

		#endregion
	}
}
