using System;
using System.Globalization;

namespace CyraNor {
	/// <summary>
	/// One engine value: its description in base units (°C, kPa, lambda) and its view in the
	/// units of the user configuration, with the alarm that fires when the value passes its
	/// threshold.
	/// </summary>
	public class StatusValue {
		public event Action<StatusValueType> AlarmActiveChanged;

		public StatusValueType Type { get; set; }
		public string BaseLabel { get; set; }
		public string BaseUnit { get; set; }
		public float BaseMinimumValue { get; set; }
		public float BaseMaximumValue { get; set; }
		public int BaseDecimals { get; set; }
		public bool Computable { get; set; }
		public bool TextType { get; set; }
		public string TextValue { get; set; }
		public UseSpecialValueType SpecialValueType { get; set; }
		public float SpecialValueTrigger { get; set; }
		public string SpecialValue { get; set; }
		public Configuration UserConfiguration { get; set; }

		float? defaultBaseAlarmValue;
		/// <summary>
		/// Without a default of its own the alarm sits at the maximum, which the value does not pass.
		/// </summary>
		public float DefaultBaseAlarmValue {
			get { return defaultBaseAlarmValue ?? BaseMaximumValue; }
			set { defaultBaseAlarmValue = value; }
		}

		public StatusValue() {
			BaseUnit = "";
			BaseDecimals = 1;
			TextValue = "";
			UserConfiguration = new Configuration();
		}

		float baseValue;
		public float BaseValue {
			get { return baseValue; }
			set {
				baseValue = value;
				UpdateAlarmActive();
			}
		}

		#region alarm
		public string AlarmId {
			get { return "Alarm" + Type.ToString(); }
		}

		float? alarmBaseValue;
		/// <summary>
		/// The default alarm until one is set.
		/// </summary>
		public float AlarmBaseValue {
			get { return alarmBaseValue ?? DefaultBaseAlarmValue; }
			set {
				alarmBaseValue = value;
				UpdateAlarmActive();
			}
		}

		public float AlarmValue {
			get { return ToUserUnits(AlarmBaseValue); }
			set { AlarmBaseValue = ToBaseUnits(value); }
		}

		public bool AlarmActive { get; private set; }

		void UpdateAlarmActive() {
			bool active = !TextType && baseValue > AlarmBaseValue;
			if (active != AlarmActive) {
				AlarmActive = active;
				if (AlarmActiveChanged != null) AlarmActiveChanged(Type);
			}
		}

		public Color Color {
			get { return AlarmActive ? Color.Orange : Color.White; }
		}
		#endregion

		public void SetDefaultValue() {
			BaseValue = BaseMinimumValue;
			TextValue = "";
		}

		#region user units
		bool IsTemperature {
			get { return BaseUnit == "℃"; }
		}

		float ToUserUnits(float value) {
			if (Type == StatusValueType.Afr && UserConfiguration.AfrUnitType == AfrUnitType.AirFuelRatio) return value * StoichiometricRatio;
			// Psi are shown as boost, relative to the atmosphere.
			if (Type == StatusValueType.Pressure && UserConfiguration.PressureUnitType == PressureUnitType.PSI) return value * PsiPerKPa - AtmospherePsi;
			if (IsTemperature && UserConfiguration.TemperatureUnitType == TemperatureUnitType.Fahrenheit) return value * 9 / 5 + 32;
			return value;
		}

		float ToBaseUnits(float value) {
			if (Type == StatusValueType.Afr && UserConfiguration.AfrUnitType == AfrUnitType.AirFuelRatio) return value / StoichiometricRatio;
			if (Type == StatusValueType.Pressure && UserConfiguration.PressureUnitType == PressureUnitType.PSI) return (value + AtmospherePsi) / PsiPerKPa;
			if (IsTemperature && UserConfiguration.TemperatureUnitType == TemperatureUnitType.Fahrenheit) return (value - 32) * 5 / 9;
			return value;
		}

		const float StoichiometricRatio = 14.7f;
		const float PsiPerKPa = 0.145038f;
		const float AtmospherePsi = 14.696f;

		public float Value {
			get { return ToUserUnits(BaseValue); }
		}
		public float MinimumValue {
			get { return ToUserUnits(BaseMinimumValue); }
		}
		public float MaximumValue {
			get { return ToUserUnits(BaseMaximumValue); }
		}

		public string Label {
			get {
				if (Type == StatusValueType.Afr && UserConfiguration.AfrUnitType == AfrUnitType.AirFuelRatio) return UserConfiguration.AfrUnit.Value;
				return BaseLabel;
			}
		}

		public string Unit {
			get {
				if (Type == StatusValueType.Pressure) return UserConfiguration.PressureUnit.Value;
				if (IsTemperature) return UserConfiguration.TemperatureUnit.Value;
				return BaseUnit;
			}
		}

		bool SpecialValueShown {
			get { return SpecialValueType == UseSpecialValueType.EqualsTrigger && BaseValue == SpecialValueTrigger; }
		}

		/// <summary>
		/// The value as text with the user's decimal separator: a text value as it is, the special
		/// text while the trigger matches, else the number with its decimals.
		/// </summary>
		public string ValueFormatted {
			get {
				if (TextType) return TextValue;
				if (SpecialValueShown) return SpecialValue;
				NumberFormatInfo numberFormatInfo = new NumberFormatInfo();
				numberFormatInfo.NumberDecimalSeparator = UserConfiguration.DecimalSeparator.Value;
				numberFormatInfo.NegativeSign = "-";
				return Value.ToString("F" + BaseDecimals, numberFormatInfo);
			}
		}

		public string ValueFormattedWithUnit {
			get {
				string valueFormatted = ValueFormatted;
				if (TextType || Unit == "" || SpecialValueShown) return valueFormatted;
				return valueFormatted + " " + Unit;
			}
		}
		#endregion
	}
}
