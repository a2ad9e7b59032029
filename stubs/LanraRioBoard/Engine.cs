// Stand-in for the car behind the LanraRio board: a simulated engine whose values move with time,
// packed as the board packs a status line (the LogDataVersion layout, decoded by StatusValuesConverter),
// its CAN traffic and its stored fault codes.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using CyraNor;

namespace LanraRioBoard
{
	class Engine
	{
		readonly Stopwatch clock = Stopwatch.StartNew();
		readonly CJ125Calculator cj125 = new CJ125Calculator();
		public LogEcuType EcuType;
		public LogDataVersionType DataVersion;
		public readonly List<ushort> Dtc = new List<ushort> { 0x0420, 0x0171 };
		public static readonly Dictionary<ushort, string> DtcTexts = new Dictionary<ushort, string>
		{
			{ 0x0171, "System too lean (bank 1)" },
			{ 0x0420, "Catalyst system efficiency below threshold (bank 1)" }
		};

		/// <summary>
		/// One drive cycle: the throttle swings between 5 and 95 % and the other values follow it.
		/// </summary>
		public float Value(StatusValueType type)
		{
			float t = (float)clock.Elapsed.TotalSeconds, th = 50 + 45 * MathF.Sin(t * 0.5f), rpm = 800 + th * 55;
			switch (type)
			{
				case StatusValueType.EcuPower: return 13.8f + 0.4f * MathF.Sin(t * 1.3f);
				case StatusValueType.TempEngine: return Math.Min(90, 20 + t);
				case StatusValueType.TempExhaust: return 40 + th * 0.8f;
				case StatusValueType.TempIntake: return 25 + th * 0.1f;
				case StatusValueType.Pressure: return 30 + th * 1.6f;
				case StatusValueType.Rpm: return rpm;
				case StatusValueType.Afr: return 1 - 0.003f * (th - 50);
				case StatusValueType.Egt: return 600 + th * 2.5f;
				case StatusValueType.NoiseLevel: return 100 + th * 3;
				case StatusValueType.HeaterVoltage: return 500 + 20 * MathF.Sin(t);
				case StatusValueType.HeaterCurrent: return 300 + 15 * MathF.Cos(t);
				case StatusValueType.FuelPressure: return 300 + th;
				case StatusValueType.VehicleSpeed: return rpm / 50;
				case StatusValueType.Sensor2: return 2 + th / 100;
				default: return th;
			}
		}

		public byte[] StatusLine()
		{
			var s = new MemoryStream();
			bool bosch = EcuType == LogEcuType.Bosch, cj = DataVersion >= LogDataVersionType.v20171116;
			foreach (var type in LogDataVersion.GetSourceValuesOrder(DataVersion))
			{
				float v = Value(type);
				int high;
				switch (type)
				{
					case StatusValueType.EcuPower: s.WriteByte(B(bosch ? v * 10 : v * 12.8f)); break;
					case StatusValueType.TempExhaust: s.WriteByte(B(bosch ? v * 59 * 25 / (50 * 28) + 70 : v + 60)); break;
					case StatusValueType.TempEngine:
					case StatusValueType.TempIntake: s.WriteByte(B(v + 60)); break;
					case StatusValueType.Pressure:
						high = bosch ? B(v) : (int)(v / 25.6f);
						Two(s, bosch ? 0 : B((v - high * 25.6f) / 0.1f), high);
						break;
					case StatusValueType.Rpm: if (bosch) Two(s, (int)(v * 4) >> 8, (int)(v * 4)); else Little(s, v); break;
					case StatusValueType.Throttle:
						high = bosch ? 0 : (int)(v / 0.672f);
						Two(s, B(bosch ? v / 0.3922f : (v - high * 0.672f) / 0.0026f), high);
						break;
					case StatusValueType.Afr: Little(s, cj ? Inverse(cj125.CalculateLambda, v) : (v * 14.7f - 9f) / 0.023478f); break;
					case StatusValueType.DtcCode: Two(s, Dtc.Count > 0 ? Dtc[0] >> 8 : 0, Dtc.Count > 0 ? Dtc[0] : 0); break;
					case StatusValueType.Egt: Little(s, cj ? Inverse(cj125.CalculateTemperature, v) : v / 1.15f + 500); break;
					case StatusValueType.FuelPressure: Little(s, (v / 1000 + 0.5f) * 1023 / 6.6f); break;
					case StatusValueType.PedalPosition: Two(s, bosch ? B(v / 0.3922f) : 0, 0); break;
					case StatusValueType.VehicleSpeed: Two(s, bosch ? (int)(v * 10) >> 8 : 0, bosch ? (int)(v * 10) : 0); break;
					case StatusValueType.Sensor2: Little(s, v / 6.6f * 1023); break;
					default: Little(s, v); break;
				}
			}
			return s.ToArray();
		}

		/// <summary>
		/// CAN frames on the bus now: id (2 bytes, big-endian), length, 8 data bytes carrying the ECU's values.
		/// </summary>
		public byte[] CanFrames(int count)
		{
			var line = StatusLine();
			var s = new MemoryStream();
			for (int i = 0; i < count; i++)
			{
				Two(s, (0x280 + 8 * i) >> 8, 0x280 + 8 * i);
				s.WriteByte(8);
				for (int j = 0; j < 8; j++) s.WriteByte(line[(i * 8 + j) % line.Length]);
			}
			return s.ToArray();
		}

		/// <summary>
		/// A lean mixture stores its fault code; in keep-cleared mode the board clears the codes as they come.
		/// </summary>
		public void Tick(bool keepCleared)
		{
			if (keepCleared) Dtc.Clear();
			else if (Value(StatusValueType.Afr) > 1.12f && !Dtc.Contains(0x0171)) Dtc.Add(0x0171);
		}

		static byte B(float v)
		{
			return (byte)Math.Clamp(MathF.Round(v), 0, 255);
		}

		static void Two(Stream s, int first, int second)
		{
			s.WriteByte((byte)first);
			s.WriteByte((byte)second);
		}

		static void Little(Stream s, float v)
		{
			int i = (int)MathF.Round(v);
			Two(s, i, i >> 8);
		}

		/// <summary>
		/// The ADC reading a CJ125 sensor gives for a value: the decoder's curve searched backwards (it is monotonic).
		/// </summary>
		static float Inverse(Func<short, float> curve, float value)
		{
			short low = -1023, high = 1023;
			bool rising = curve(high) > curve(low);
			while (high - low > 1)
			{
				short middle = (short)((low + high) / 2);
				if ((curve(middle) < value) == rising) low = middle; else high = middle;
			}
			return low;
		}
	}
}
