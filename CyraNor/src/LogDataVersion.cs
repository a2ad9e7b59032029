using System.Collections.Generic;
using System.Linq;

namespace CyraNor {
	public enum LogType { Engine, CAN, AllCAN }

	/// <summary>
	/// The layout of one line of values. The versions are ordered by date, so a comparison tells
	/// newer layouts from older ones; CANbytes holds raw CAN bytes with no values.
	/// </summary>
	public enum LogDataVersionType { v20160315, v20171116, CANbytes }

	public enum LogEcuType { Siemens, Bosch }

	public enum LogSpeedType { Normal, Fast }

	/// <summary>
	/// Byte layouts and timing of the log data versions.
	/// </summary>
	public static class LogDataVersion {
		static readonly StatusValueType[] sourceValuesOrderV20160315 = {
			StatusValueType.EcuPower, StatusValueType.TempEngine, StatusValueType.TempExhaust, StatusValueType.TempIntake,
			StatusValueType.Pressure, StatusValueType.Rpm, StatusValueType.Throttle, StatusValueType.Afr,
			StatusValueType.DtcCode, StatusValueType.Egt, StatusValueType.NoiseLevel
		};
		static readonly StatusValueType[] sourceValuesOrderV20171116 = {
			StatusValueType.EcuPower, StatusValueType.TempEngine, StatusValueType.TempExhaust, StatusValueType.TempIntake,
			StatusValueType.Pressure, StatusValueType.Rpm, StatusValueType.Throttle, StatusValueType.Afr,
			StatusValueType.DtcCode, StatusValueType.Egt, StatusValueType.NoiseLevel,
			StatusValueType.HeaterVoltage, StatusValueType.HeaterCurrent, StatusValueType.FuelPressure,
			StatusValueType.PedalPosition, StatusValueType.VehicleSpeed, StatusValueType.Sensor2
		};
		static readonly StatusValueType[] destinationValuesOrderV20160315 = {
			StatusValueType.Timestamp, StatusValueType.Rpm, StatusValueType.Pressure, StatusValueType.IgnitionAngle,
			StatusValueType.Throttle, StatusValueType.Afr, StatusValueType.TempEngine, StatusValueType.TempIntake,
			StatusValueType.TempExhaust, StatusValueType.EcuPower, StatusValueType.Egt, StatusValueType.NoiseLevel,
			StatusValueType.DtcCode
		};
		static readonly StatusValueType[] destinationValuesOrderV20171116 = {
			StatusValueType.Timestamp, StatusValueType.Rpm, StatusValueType.Pressure, StatusValueType.IgnitionAngle,
			StatusValueType.Throttle, StatusValueType.Afr, StatusValueType.TempEngine, StatusValueType.TempIntake,
			StatusValueType.TempExhaust, StatusValueType.EcuPower, StatusValueType.Egt, StatusValueType.NoiseLevel,
			StatusValueType.DtcCode, StatusValueType.HeaterVoltage, StatusValueType.HeaterCurrent,
			StatusValueType.FuelPressure, StatusValueType.PedalPosition, StatusValueType.VehicleSpeed, StatusValueType.Sensor2
		};

		/// <summary>
		/// The values in the order their bytes stand in a line.
		/// </summary>
		public static IEnumerable<StatusValueType> GetSourceValuesOrder(LogDataVersionType dataVersionType) {
			return dataVersionType >= LogDataVersionType.v20171116 ? sourceValuesOrderV20171116 : sourceValuesOrderV20160315;
		}

		/// <summary>
		/// The values as they are shown and exported, computed ones included.
		/// </summary>
		public static IEnumerable<StatusValueType> GetDestinationValuesOrder(LogDataVersionType dataVersionType) {
			return dataVersionType >= LogDataVersionType.v20171116 ? destinationValuesOrderV20171116 : destinationValuesOrderV20160315;
		}

		/// <summary>
		/// Bytes of one line: EcuPower and the three temperatures take one byte, every other value two.
		/// </summary>
		public static int GetValuePacketSize(LogDataVersionType dataVersionType) {
			return GetSourceValuesOrder(dataVersionType).Sum(t => t == StatusValueType.EcuPower || t == StatusValueType.TempEngine
				|| t == StatusValueType.TempExhaust || t == StatusValueType.TempIntake ? 1 : 2);
		}

		public static int GetValuePacketsCountPerSecond(LogDataVersionType dataVersionType, LogSpeedType speedType) {
			return speedType == LogSpeedType.Fast ? 20 : 10;
		}

		/// <summary>
		/// Seconds between two lines.
		/// </summary>
		public static float GetTimeFrequency(LogDataVersionType dataVersionType, LogSpeedType speedType) {
			return 1f / GetValuePacketsCountPerSecond(dataVersionType, speedType);
		}
	}
}
