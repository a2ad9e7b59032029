/*
 * Builds the table of every engine value the program knows, keyed by value type. Each entry gets
 * its label, unit, base range, decimals and special-value settings. Construction resets every
 * entry to its minimum, so, for example, the ignition angle starts at its trigger of 0 and shows
 * "n/a". The indexer hands out the shared StatusValue objects. SetUserConfiguration pushes one
 * configuration into every entry so that each converts and formats in user units, and Copy builds
 * a new collection that carries only the base values and that configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

namespace CyraNor {
	/// <summary>
	/// Třída definující pole hodnot, které se mohou v programu vyskytnout.
	/// Přidávání dalších typů vyžaduje dodatečné nastavení i v třídě Value.
	/// </summary>
    public class StatusValuesCollection {

        /// <summary>
        /// Each key equals the Type of its StatusValue; the loop at the end of initialization sets
        /// this.
        /// </summary>
        public Dictionary<StatusValueType, StatusValue> StatusValues;

        /// <summary>
        /// Kept only so Copy can pass it on; until SetUserConfiguration is called, each entry uses
        /// its own default Configuration.
        /// </summary>
        Configuration userConfiguration;


        public StatusValuesCollection() {
			// The entries must exist before they can be reset to their minimum values.
			InitializeStatusValues();
			SetDisconnectedValues();
		}

		private void InitializeStatusValues() {
			StatusValues=new Dictionary<StatusValueType,StatusValue>();

            // Lambda range 0.64–1.43; when AFR units are chosen, values are multiplied by 14.7, so
            // the displayed range becomes 9.408–21.021. Without its own default, the alarm sits at
            // the maximum.
            StatusValues.Add(StatusValueType.Afr, new StatusValue { BaseLabel = "Lambda", BaseMinimumValue = 0.64f, BaseMaximumValue = 1.43f, BaseDecimals = 2 });
            StatusValues.Add(StatusValueType.EcuPower, new StatusValue { BaseLabel = "Ecu power", BaseUnit = "V", BaseMinimumValue = 0f, BaseMaximumValue = 20f });
            // In PSI, pressure is shown as boost: 252 kPa × 0.145038 − 14.696 ≈ 21.85, and −3.5
            // kPa gives ≈ −15.20.
            StatusValues.Add(StatusValueType.Pressure, new StatusValue { BaseLabel = "Pressure", BaseUnit = "kPa", BaseMinimumValue = -3.5f, BaseMaximumValue = 252f });
            StatusValues.Add(StatusValueType.Rpm, new StatusValue { BaseLabel = "RPM", BaseUnit = "rpm", BaseMinimumValue = 0f, BaseMaximumValue = 10500f, BaseDecimals = 0 });
            // Entries with the unit ℃ switch to Fahrenheit when configured: 120 ℃ becomes 248 °F
            // and −10 ℃ becomes 14 °F.
            StatusValues.Add(StatusValueType.TempEngine, new StatusValue { BaseLabel = "Engine temp", BaseUnit = "℃", BaseMinimumValue = -10, BaseMaximumValue = 120 });
            StatusValues.Add(StatusValueType.TempExhaust, new StatusValue { BaseLabel = "Exhaust temp", BaseUnit = "℃", BaseMinimumValue = -10, BaseMaximumValue = 140 });
            StatusValues.Add(StatusValueType.TempIntake, new StatusValue { BaseLabel = "Intake temp", BaseUnit = "℃", BaseMinimumValue = -10, BaseMaximumValue = 100 });
            StatusValues.Add(StatusValueType.Throttle, new StatusValue { BaseLabel = "Throttle", BaseUnit = "%", BaseMinimumValue = 0f, BaseMaximumValue = 101f });
            // An empty unit means the formatted value gets no unit suffix.
            StatusValues.Add(StatusValueType.HeaterCurrent, new StatusValue { BaseLabel = "Heater current", BaseUnit = "", BaseMinimumValue = 0, BaseMaximumValue = 10000f, BaseDecimals = 0 });
            StatusValues.Add(StatusValueType.HeaterVoltage, new StatusValue { BaseLabel = "Heater voltage", BaseUnit = "", BaseMinimumValue = 0, BaseMaximumValue = 10000f, BaseDecimals = 0});

			//Ignition angle
			StatusValues.Add(StatusValueType.IgnitionAngle, new StatusValue {
				BaseLabel = "Ignition angle",
				BaseUnit = "°",
				BaseMinimumValue = 0f, BaseMaximumValue = 50f,
				DefaultBaseAlarmValue=40,
				Computable = true,
				SpecialValueType = UseSpecialValueType.EqualsTrigger,
				SpecialValueTrigger = 0,
				SpecialValue = "n/a"
			});

            // As a text value it never raises an alarm and is displayed through TextValue, which
            // the reset clears to "".
            StatusValues.Add(StatusValueType.DtcCode, new StatusValue { BaseLabel = "Check engine", BaseUnit = "", TextType = true,BaseMinimumValue = 0f, BaseMaximumValue = 1f });
            // The alarm fires above 900 ℃. Because the special type is No, the trigger 500 and the
            // text "COLD" are not used when formatting.
            StatusValues.Add(StatusValueType.Egt, new StatusValue { BaseLabel = "EGT", BaseUnit = "℃", BaseMinimumValue = 0, BaseMaximumValue = 1100, DefaultBaseAlarmValue = 900, BaseDecimals = 0, SpecialValueType = UseSpecialValueType.No, SpecialValueTrigger = 500, SpecialValue = "COLD" });
            // Any non-negative int counter fits in the range.
            StatusValues.Add(StatusValueType.Timestamp, new StatusValue { BaseLabel = "Timestamp", Computable = true, BaseUnit = "", BaseMinimumValue = 0f, BaseMaximumValue = int.MaxValue, BaseDecimals = 2, SpecialValueType = UseSpecialValueType.No});
            StatusValues.Add(StatusValueType.NoiseLevel, new StatusValue { BaseLabel = "Noise level", Computable = false, BaseUnit = "", BaseMinimumValue = 0f, BaseMaximumValue = int.MaxValue, BaseDecimals = 0, SpecialValueType = UseSpecialValueType.No });
            // A text value with no range given, so its minimum and reset value are 0.
            StatusValues.Add(StatusValueType.Memory, new StatusValue { BaseLabel = "Memory", BaseUnit = "", TextType = true });

            StatusValues.Add(StatusValueType.FuelPressure, new StatusValue { BaseLabel = "Fuel pressure", BaseUnit = "kPa", BaseMinimumValue = 0, BaseMaximumValue = 1001 });
            StatusValues.Add(StatusValueType.PedalPosition, new StatusValue { BaseLabel = "Pedal position", BaseUnit = "%", BaseMinimumValue = 0, BaseMaximumValue = 101 });
            StatusValues.Add(StatusValueType.VehicleSpeed, new StatusValue { BaseLabel = "Vehicle speed", BaseUnit = "km/h", BaseMinimumValue = 0, BaseMaximumValue = 6554, BaseDecimals = 1 });
            StatusValues.Add(StatusValueType.Sensor2, new StatusValue { BaseLabel = "Sensor 2", BaseUnit = "V", BaseMinimumValue = 0, BaseMaximumValue = 5.01f, BaseDecimals = 2 });


			// Copying each key into Type makes AlarmId, the unit conversions and Copy's lookup by
			// Type match the dictionary key; an entry without it would keep the enum's default
			// value.
			foreach (StatusValueType statusValueType in StatusValues.Keys) {
				StatusValues[statusValueType].Type = statusValueType;
			}
 		}


        public StatusValue this[StatusValueType statusValueType] {
			get {
				return StatusValues[statusValueType];
			}
            // Setting an entry replaces it without adjusting its Type or configuration.
            set { StatusValues[statusValueType] = value; }
		}
		public void SetDisconnectedValues() {
			foreach (StatusValue statusValue in StatusValues.Values) {
				// Each reset sets BaseValue and so re-evaluates the alarm, which can raise
				// AlarmActiveChanged.
				statusValue.SetDefaultValue();
			}
		}
        public List<StatusValue> GetOrderedValues() {
            // Sorts by BaseLabel, not by the displayed Label, and sorts again on every call.
            return StatusValues.Values.OrderBy(v => v.BaseLabel).ToList();
        }
        public StatusValue GetOrderedValue(int orderIndex) {
            // The index is a position in that sorted list; an out-of-range index throws.
            return GetOrderedValues()[orderIndex];
        }

        #region user configuration

        public void SetUserConfiguration(Configuration userConfiguration) {
            this.userConfiguration = userConfiguration;

            foreach (StatusValue statusValue in StatusValues.Values) {
                statusValue.UserConfiguration = userConfiguration;
            }
        }
        #endregion

		public StatusValuesCollection Copy() {
			// The copy starts from a freshly built collection, so labels, ranges and alarm
			// defaults come from initialization; alarm thresholds and text values set on this
			// instance are not carried over.
			StatusValuesCollection copiedStatusValuesCollection=new StatusValuesCollection();
			copiedStatusValuesCollection.SetUserConfiguration(userConfiguration);
			//neprohodime referenci statusValuesCollection, ale pouze zkopirujeme hodnoty;
			foreach (StatusValue statusValue in StatusValues.Values) {
				// Setting BaseValue on the copy re-evaluates the copy's alarm against its own
				// thresholds.
				copiedStatusValuesCollection.StatusValues[statusValue.Type].BaseValue = statusValue.BaseValue;
			}
			return copiedStatusValuesCollection;
		}

    }
	

}
