using System.Collections.Generic;
using System.Linq;

namespace CyraNor {
	/// <summary>
	/// The user's choice of units, decimal separator and lambda calibration, by which the status
	/// values are shown.
	/// </summary>
	public class Configuration {
		public AfrUnitType AfrUnitType { get; set; }
		public PressureUnitType PressureUnitType { get; set; }
		public TemperatureUnitType TemperatureUnitType { get; set; }
		public DecimalSeparatorType DecimalSeparatorType { get; set; }
		public LambdaCalibration LambdaCalibration { get; set; }

		public Configuration() {
			LambdaCalibration = new LambdaCalibration();
		}

		public Unit<AfrUnitType> AfrUnit {
			get { return Units<AfrUnitType>.Get(AfrUnitType); }
		}
		public Unit<PressureUnitType> PressureUnit {
			get { return Units<PressureUnitType>.Get(PressureUnitType); }
		}
		public Unit<TemperatureUnitType> TemperatureUnit {
			get { return Units<TemperatureUnitType>.Get(TemperatureUnitType); }
		}
		public DecimalSeparator DecimalSeparator {
			get { return DecimalSeparators.Get(DecimalSeparatorType); }
		}
	}

	// Each unit enum lists its members in the order of MeasurementSystemType (see Units).
	public enum MeasurementSystemType { Metric, Imperial }
	public enum AfrUnitType { Lambda, AirFuelRatio }
	public enum PressureUnitType { KPa, PSI }
	public enum TemperatureUnitType { Celsius, Fahrenheit }
	public enum DecimalSeparatorType { Comma, Dot }
	public enum LanguageType { English, Czech }

	public class Unit<T> {
		public T Type { get; private set; }
		public MeasurementSystemType MeasurementSystem { get; private set; }

		public Unit(T type, MeasurementSystemType measurementSystem) {
			Type = type;
			MeasurementSystem = measurementSystem;
		}

		/// <summary>
		/// The resource name of the unit, such as "PressureUnitTypePSI".
		/// </summary>
		public string NameResourceId {
			get { return typeof(T).Name + Type.ToString(); }
		}

		/// <summary>
		/// The unit as it is shown beside a value.
		/// </summary>
		public string Value {
			get { return Properties.Resources.ResourceManager.GetString(NameResourceId); }
		}
	}

	public static class DecimalSeparators {
		static readonly List<DecimalSeparator> list = new List<DecimalSeparator> {
			new DecimalSeparator(DecimalSeparatorType.Comma), new DecimalSeparator(DecimalSeparatorType.Dot)
		};

		public static DecimalSeparator Get(DecimalSeparatorType type) {
			return list.First(d => d.Type == type);
		}
	}
}
