/*
 * Unit tests of the CyraNor library on its own: status lines decoded per ECU type and data
 * version, values formatted in user units, alarms, CSV export from a log, and message relay by the
 * server's device manager.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CyraNor;
using Xunit;

namespace LanraRio.Tests
{
	public class CyraNorTests
	{
		// Siemens, data version before v20171116: power 128, temperatures 150/100/80, pressure 10+4*256,
		// rpm 232+3*256, throttle 0/10, AFR 100, DTC 01 71, EGT 700, noise 5.
		static readonly byte[] SiemensLine = { 128, 150, 100, 80, 10, 4, 0xE8, 3, 0, 10, 100, 0, 0x01, 0x71, 0xBC, 2, 5, 0 };
		// Bosch, v20171116: power 140, temperatures 150/129/80, pressure 0+100*256, rpm 0x0FA0, throttle 100,
		// AFR adc 100, no DTC, EGT adc 100, noise 0, heater 500/300, fuel adc 310, pedal 50, speed 0x01F4, sensor 512.
		static readonly byte[] BoschLine = { 140, 150, 129, 80, 0, 100, 0x0F, 0xA0, 100, 0, 100, 0, 0, 0, 100, 0, 0, 0,
			0xF4, 1, 0x2C, 1, 0x36, 1, 50, 0, 0x01, 0xF4, 0, 2 };

		/// <summary>
		/// A minimal log with the fixed id "7" and a size of ValuesDataLenght.
		/// </summary>
		class TestLog : LogBase
		{
			public override string Id => "7";
			public override int SizeBytes => ValuesDataLenght;
		}

		static StatusValuesConverter Convert(byte[] data, LogEcuType ecuType, LogDataVersionType version)
		{
			// Converts one line and asserts that it succeeded; the returned converter can read
			// further lines.
			var converter = new StatusValuesConverter { EcuType = ecuType, DataVersionType = version };
			converter.InitializeConversion(data);
			Assert.True(converter.ConvertSingleLine());
			return converter;
		}

		[Fact]
		public void SiemensLineOfOlderVersionDecodes()
		{
			var values = Convert(SiemensLine, LogEcuType.Siemens, LogDataVersionType.v20160315).StatusValues;
			// Worked through: power 128 / 12.8 = 10 V. Temperatures lose an offset of 60, so 150 →
			// 90 and 100 → 40. Pressure is 10 × 0.1 + 4 × 25.6 = 103.4. Rpm bytes E8 03,
			// little-endian, give 1000. Throttle high byte 10 × 0.672 = 6.72. EGT 0x02BC = 700
			// gives (700 − 500) × 1.15 = 230.
			Assert.Equal(10f, values[StatusValueType.EcuPower].BaseValue, 3);
			Assert.Equal(90f, values[StatusValueType.TempEngine].BaseValue);
			Assert.Equal(40f, values[StatusValueType.TempExhaust].BaseValue);
			Assert.Equal(103.4f, values[StatusValueType.Pressure].BaseValue, 3);
			Assert.Equal(1000f, values[StatusValueType.Rpm].BaseValue);
			Assert.Equal(6.72f, values[StatusValueType.Throttle].BaseValue, 3);
			Assert.Equal((100 * 0.023478f + 9f) / 14.7f, values[StatusValueType.Afr].BaseValue, 4);
			Assert.Equal("P0171", values[StatusValueType.DtcCode].TextValue);
			Assert.Equal(230f, values[StatusValueType.Egt].BaseValue, 3);
			Assert.Equal(9.909f, values[StatusValueType.IgnitionAngle].BaseValue, 2);
			Assert.Equal(0f, values[StatusValueType.Timestamp].BaseValue);
		}

		[Fact]
		public void BoschLineOfNewerVersionDecodes()
		{
			// Two copies of the line: the second ConvertSingleLine reads the copy with timestamp
			// 0.1, and a third call returns false because the data is used up.
			var converter = Convert(BoschLine.Concat(BoschLine).ToArray(), LogEcuType.Bosch, LogDataVersionType.v20171116);
			var values = converter.StatusValues;
			// Bosch scaling: 140 / 10 = 14 V. Exhaust is (129 − 70) × 50 × 28 / (59 × 25) = 56.
			// Rpm 0x0FA0 = 4000, big-endian, divided by 4 = 1000. Throttle is 100 × 0.3922. Fuel
			// ADC 0x0136 = 310 gives 310 × 6.6 / 1023 ≈ 2.0, then (2.0 − 0.5) × 1000 = 1500. Speed
			// 0x01F4 = 500 / 10 = 50. Sensor 512 × 6.6 / 1023 ≈ 3.3032.
			Assert.Equal(14f, values[StatusValueType.EcuPower].BaseValue, 3);
			Assert.Equal(56f, values[StatusValueType.TempExhaust].BaseValue, 3);
			Assert.Equal(100f, values[StatusValueType.Pressure].BaseValue);
			Assert.Equal(1000f, values[StatusValueType.Rpm].BaseValue);
			Assert.Equal(39.22f, values[StatusValueType.Throttle].BaseValue, 3);
			// In this version AFR and EGT come from the CJ125Calculator curves, which Engine
			// inverts when it encodes.
			Assert.Equal(1.3808f, values[StatusValueType.Afr].BaseValue, 3);
			Assert.Equal("", values[StatusValueType.DtcCode].TextValue);
			Assert.Equal(907.04f, values[StatusValueType.Egt].BaseValue, 1);
			Assert.Equal(500f, values[StatusValueType.HeaterVoltage].BaseValue);
			Assert.Equal(1500f, values[StatusValueType.FuelPressure].BaseValue, 1);
			Assert.Equal(19.61f, values[StatusValueType.PedalPosition].BaseValue, 2);
			Assert.Equal(50f, values[StatusValueType.VehicleSpeed].BaseValue);
			Assert.Equal(3.3032f, values[StatusValueType.Sensor2].BaseValue, 3);
			Assert.Equal(11f, values[StatusValueType.IgnitionAngle].BaseValue, 3);

			Assert.True(converter.ConvertSingleLine());
			Assert.Equal(0.1f, values[StatusValueType.Timestamp].BaseValue, 4);
			Assert.False(converter.ConvertSingleLine());
		}

		[Fact]
		public void ValuesFollowUserUnitsAndSeparator()
		{
			var values = new StatusValuesCollection();
			var configuration = new Configuration { AfrUnitType = AfrUnitType.AirFuelRatio, PressureUnitType = PressureUnitType.PSI,
				TemperatureUnitType = TemperatureUnitType.Fahrenheit, DecimalSeparatorType = DecimalSeparatorType.Comma };
			values.SetUserConfiguration(configuration);
			values[StatusValueType.Afr].BaseValue = 1f;
			values[StatusValueType.Pressure].BaseValue = 200f;
			values[StatusValueType.TempEngine].BaseValue = 90f;

			// Lambda 1 shows as 14,70 in AFR units and 90 ℃ as 194,0 ℉; IgnitionAngle was never
			// set and shows "n/a".
			Assert.Equal("AFR", values[StatusValueType.Afr].Label);
			Assert.Equal("14,70", values[StatusValueType.Afr].ValueFormattedWithUnit);
			Assert.Equal("14,3 psi", values[StatusValueType.Pressure].ValueFormattedWithUnit);
			Assert.Equal("194,0 ℉", values[StatusValueType.TempEngine].ValueFormattedWithUnit);
			Assert.Equal("n/a", values[StatusValueType.IgnitionAngle].ValueFormattedWithUnit);

			// Edits to the same Configuration object after SetUserConfiguration take effect on the
			// next read, switching the separator and units back.
			configuration.DecimalSeparatorType = DecimalSeparatorType.Dot;
			configuration.TemperatureUnitType = TemperatureUnitType.Celsius;
			configuration.PressureUnitType = PressureUnitType.KPa;
			Assert.Equal("90.0 ℃", values[StatusValueType.TempEngine].ValueFormattedWithUnit);
			Assert.Equal("200.0 kPa", values[StatusValueType.Pressure].ValueFormattedWithUnit);
		}

		[Fact]
		public void AlarmGoesActiveAndBackInUserUnits()
		{
			var value = new StatusValuesCollection()[StatusValueType.TempEngine];
			value.UserConfiguration = new Configuration { TemperatureUnitType = TemperatureUnitType.Fahrenheit };
			var changes = new List<bool>();
			// The handler records AlarmActive at each change event.
			value.AlarmActiveChanged += type => changes.Add(value.AlarmActive);
			value.BaseValue = 110f;
			// 110 ℃ raises nothing while no alarm value is set.
			Assert.Empty(changes);

			// 212 ℉ in the user unit is stored as 100 ℃; the current 110 is above it, so the alarm
			// turns on and the value's color becomes orange.
			value.AlarmValue = 212f;
			Assert.Equal(100f, value.AlarmBaseValue, 3);
			Assert.Equal(new[] { true }, changes);
			Assert.Equal(Color.Orange.G, value.Color.G);

			value.BaseValue = 105f;
			// 105 stays above the alarm and raises no event; 90 drops below and turns it off.
			value.BaseValue = 90f;
			Assert.Equal(new[] { true, false }, changes);
		}

		[Fact]
		public void LogExportsCsvAndAfrTable()
		{
			var configuration = new Configuration { DecimalSeparatorType = DecimalSeparatorType.Comma };
			var log = new TestLog { EcuType = LogEcuType.Siemens, DataVersionType = LogDataVersionType.v20160315, SerialNumber = "S1" };
			var lowPressureLine = (byte[])SiemensLine.Clone();
			// The third line's pressure bytes become 240, 0, putting that line in a different
			// pressure column of the AFR table.
			lowPressureLine[4] = 240;
			lowPressureLine[5] = 0;
			log.ValuesData = SiemensLine.Concat(SiemensLine).Concat(lowPressureLine).ToArray();
			// Checks that the log's converter decodes its data before anything is exported.
			Assert.True(log.GetStatusValuesConverter().ConvertSingleLine());

			var table = Encoding.UTF8.GetString(log.GetTableCsvData(StatusValueType.Afr, configuration)).Split("\r\n");
			Assert.Equal("S1_7_AFR.csv", log.GetTableCsvFileName(StatusValueType.Afr));
			Assert.StartsWith("Lambda / RPM [rpm] \\ Pressure [kPa];-3,5;22,0;", table[0]);
			// Lambda (100 × 0.023478 + 9) / 14.7 ≈ 0.77, from the Siemens line.
			Assert.Equal("0;;0,77;;;0,77;;;;;", table[1]);

			var lines = Encoding.UTF8.GetString(log.GetCsvData(configuration)).Split("\r\n");
			Assert.Equal("Timestamp;RPM [rpm];Pressure [kPa];Ignition angle [°];Throttle [%];Lambda;Engine temp [℃];Intake temp [℃];"
				+ "Exhaust temp [℃];Ecu power [V];EGT [℃];Noise level;Check engine", lines[0]);
			// The second data line: timestamp 0,10 and the Siemens values rounded, with a comma
			// separator.
			Assert.Equal("0,10;1000;103,4;9,9;6,7;0,77;90,0;20,0;40,0;10,0;230;5;P0171", lines[2]);
			// The engine CSV name is serial, "Engine", id; the AFR table name is serial, id, value
			// label.
			Assert.Equal("S1_Engine_7.csv", log.CsvFileName);
		}

		[Fact]
		public void ServerRelaysMessageOnceAndListsDevices()
		{
			var devices = new RemoteDevicesManager { MessagesManager = new ServerMessagesManager() };
			var message = new Message { From = "anna", To = "bob", Content = "hi" };
			var fromAnna = new RemoteDevice { UserName = "anna", OnlineLocationTurnedOn = true, Messages = new List<Message> { message } };
			fromAnna.Location.Latitude = 50.1;
			fromAnna.Location.LastUpdateDateUTC.SetUTCDateTimeToNow();
			devices.UpdateDeviceStatusAndGetDevices(fromAnna);

			var toBob = devices.UpdateDeviceStatusAndGetDevices(new RemoteDevice { UserName = "bob", Messages = new List<Message>() });
			var bob = toBob.Last();
			Assert.Equal("bob", bob.UserName);
			// The recipient's exchange returns the message with status Received and lists the
			// sender as online with her latitude; the last entry is the caller's own device.
			Assert.Equal("hi", Assert.Single(bob.Messages).Content);
			Assert.Equal(MessageStatus.Received, bob.Messages[0].Status);
			var anna = toBob.Single(d => d.UserName == "anna");
			Assert.True(anna.Online);
			Assert.Equal(50.1, anna.Location.Latitude);

			var again = devices.UpdateDeviceStatusAndGetDevices(new RemoteDevice { UserName = "bob", Messages = new List<Message>() });
			// A second exchange finds nothing left, so each message is delivered once.
			Assert.Empty(again.Last().Messages);

			// A command flag set on the server's copy of a device is returned to that device on
			// its next exchange.
			devices.GetDevice("anna").ClearDTCCommand.Executing = true;
			var toAnna = devices.UpdateDeviceStatusAndGetDevices(new RemoteDevice { UserName = "anna", OnlineLocationTurnedOn = true, Messages = new List<Message>() });
			Assert.True(toAnna.Last().ClearDTCCommand.Executing);
		}
	}
}
