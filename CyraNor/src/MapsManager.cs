using System;
using System.Collections.Generic;

namespace CyraNor {
	/// <summary>
	/// Ignition angle maps of the ECU types: degrees by rpm (rows) and pressure in kPa (columns),
	/// read between the points by bilinear interpolation. An ECU type without a map, and a stopped
	/// engine, give 0, which the ignition angle shows as its special value.
	/// </summary>
	public class MapsManager {
		class IgnitionMap {
			public float[] Rpm;
			public float[] Pressure;
			public float[,] Angle;
		}

		readonly Dictionary<LogEcuType, IgnitionMap> maps = new Dictionary<LogEcuType, IgnitionMap>();

		public MapsManager() {
			maps.Add(LogEcuType.Siemens, new IgnitionMap {
				Rpm = new float[] { 0, 1000, 3000, 6000 },
				Pressure = new float[] { 20, 100, 250 },
				Angle = new float[,] { { 0, 0, 0 }, { 12, 10, 6 }, { 36, 30, 20 }, { 42, 36, 26 } }
			});
			maps.Add(LogEcuType.Bosch, new IgnitionMap {
				Rpm = new float[] { 0, 1000, 3000, 6000 },
				Pressure = new float[] { 20, 100, 250 },
				Angle = new float[,] { { 0, 0, 0 }, { 14, 11, 7 }, { 38, 32, 22 }, { 44, 38, 28 } }
			});
		}

		public float GetIgnitionAngle(float rpm, float pressure, LogEcuType ecuType) {
			IgnitionMap map;
			if (!maps.TryGetValue(ecuType, out map)) return 0;

			int r; float rt; Locate(map.Rpm, rpm, out r, out rt);
			int p; float pt; Locate(map.Pressure, pressure, out p, out pt);
			float low = map.Angle[r, p] + (map.Angle[r, p + 1] - map.Angle[r, p]) * pt;
			float high = map.Angle[r + 1, p] + (map.Angle[r + 1, p + 1] - map.Angle[r + 1, p]) * pt;
			return low + (high - low) * rt;
		}

		/// <summary>
		/// Finds the segment of the axis that holds the value and the value's share of it; values
		/// outside the axis take its end.
		/// </summary>
		static void Locate(float[] axis, float value, out int index, out float share) {
			value = Math.Max(axis[0], Math.Min(axis[axis.Length - 1], value));
			index = 0;
			while (index < axis.Length - 2 && value > axis[index + 1]) index++;
			share = (value - axis[index]) / (axis[index + 1] - axis[index]);
		}
	}
}
