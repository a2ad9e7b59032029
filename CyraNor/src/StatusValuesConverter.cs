/*
 * Decodes a packed byte log record by record into StatusValues. The caller sets EcuType,
 * DataVersionType and optionally Speed and UserConfiguration, calls InitializeConversion, then
 * calls ConvertSingleLine until it returns false, reading StatusValues after each call. Each line
 * first reads the fields in the version's source order, advancing a shared byte cursor by each
 * field's width. It then fills the computable values: IgnitionAngle from the decoded Rpm and
 * Pressure through MapsManager, and Timestamp from the line count. StatusValues is overwritten
 * each line, so values from earlier lines are not kept.
 */
using System;

namespace CyraNor
{
    public class StatusValuesConverter
    {
        byte[] byteData;
        /// <summary>
        /// Cursor into byteData, shared by every field decoder; each field advances it by its own
        /// width.
        /// </summary>
        int byteDataIndex;
        /// <summary>
        /// Number of lines already completed; Timestamp multiplies it.
        /// </summary>
        private int byteDataLineNumber;
        MapsManager mapsManager;
        CJ125Calculator cj125Calculator;

        public Configuration UserConfiguration { get; set; }
        public StatusValuesCollection StatusValues { get; set; }
        public LogEcuType EcuType { get; set; }
        public LogDataVersionType DataVersionType { get; set; }
        public LogSpeedType Speed { get; set; }

        public StatusValuesConverter()
        {
            UserConfiguration = new Configuration();
            StatusValues = new StatusValuesCollection();
            mapsManager = new MapsManager();
            cj125Calculator = new CJ125Calculator();
        }

        public void InitializeConversion(byte[] data)
        {
            // Must run before ConvertSingleLine, because byteData is otherwise null. Calling it
            // again restarts from the first record.
            byteData = data;
            byteDataIndex = 0;
            byteDataLineNumber = 0;
        }

        public bool ConvertSingleLine()
        {
            // False is returned only when the cursor is at or past the end. The data must hold
            // whole records, because a partial final record throws mid-line on an index or
            // BitConverter read.
            if (byteDataIndex >= byteData.Length)
            {
                return false;
            }
            else
            {
                // Raw fields are decoded before the computed ones because IgnitionAngle reads the
                // Rpm and Pressure of this same line.
                foreach (StatusValueType statusValueType in LogDataVersion.GetSourceValuesOrder(DataVersionType))
                {
                    ConvertBytesToStatusValue(statusValueType);
                }

                foreach (StatusValueType statusValueType in LogDataVersion.GetDestinationValuesOrder(DataVersionType))
                {
                    if (StatusValues[statusValueType].Computable)
                    {
                        CalculateComputableStatusValue(statusValueType);
                    }
                }

                // Incremented after the computation, so the first line's Timestamp is 0 and line n
                // gets frequency * n.
                byteDataLineNumber++;

                return true;
            }
        }

        void CalculateComputableStatusValue(StatusValueType valueType)
        {
            StatusValue statusValue = StatusValues[valueType];

            switch (valueType)
            {
                case StatusValueType.IgnitionAngle:
                    statusValue.BaseValue = mapsManager.GetIgnitionAngle(StatusValues[StatusValueType.Rpm].BaseValue,
                                                                         StatusValues[StatusValueType.Pressure].BaseValue,
                                                                         EcuType);
                    break;
                case StatusValueType.Timestamp:
                    statusValue.BaseValue = LogDataVersion.GetTimeFrequency(DataVersionType, Speed) * byteDataLineNumber;
                    break;
                default:
                    break;
            }
        }

        void ConvertBytesToStatusValue(StatusValueType valueType)
        {
            StatusValue statusValue = StatusValues[valueType];

            // Each case consumes a fixed width whatever EcuType is. For an EcuType other than
            // Siemens or Bosch, the value keeps the previous line's content while the cursor still
            // moves. EcuPower and the three temperatures take 1 byte, and every other field takes
            // 2.
            switch (valueType)
            {
                case StatusValueType.EcuPower:
                    // Example: byte 128 gives 10.0 for Siemens and 12.8 for Bosch.
                    if (EcuType == LogEcuType.Siemens)
                        statusValue.BaseValue = byteData[byteDataIndex] / 12.8f;
                    else if (EcuType == LogEcuType.Bosch)
                        statusValue.BaseValue = byteData[byteDataIndex] * 0.1f;
                    byteDataIndex++;
                    break;
                case StatusValueType.TempEngine:
                    if (EcuType == LogEcuType.Siemens)
                        statusValue.BaseValue = byteData[byteDataIndex] - 60;
                    else if (EcuType == LogEcuType.Bosch)
                    {
                        statusValue.BaseValue = byteData[byteDataIndex] - 60;
                    }
                    byteDataIndex++;
                    break;
                case StatusValueType.TempExhaust:
                    if (EcuType == LogEcuType.Siemens)
                        statusValue.BaseValue = byteData[byteDataIndex] - 60;
                    else if (EcuType == LogEcuType.Bosch)
                    {
                        statusValue.BaseValue = byteData[byteDataIndex] - 70;
                        // Example: byte 100 gives 30, then 30 * 50 / 59 * 28 / 25 ≈ 28.5,
                        // evaluated left to right in float.
                        statusValue.BaseValue = CorrectBoshTempExhaust(statusValue.BaseValue);
                    }
                    byteDataIndex++;
                    break;
                case StatusValueType.TempIntake:
                    if (EcuType == LogEcuType.Siemens)
                        statusValue.BaseValue = byteData[byteDataIndex] - 60;
                    else if (EcuType == LogEcuType.Bosch)
                        statusValue.BaseValue = byteData[byteDataIndex] - 60;
                    byteDataIndex++;
                    break;
                case StatusValueType.Pressure:
                    if (EcuType == LogEcuType.Siemens)
                        statusValue.BaseValue = byteData[byteDataIndex] * 0.1f + byteData[byteDataIndex + 1] * 25.6f;
                    else if (EcuType == LogEcuType.Bosch)
                        statusValue.BaseValue = ((byteData[byteDataIndex] + byteData[byteDataIndex + 1] * 256) / 256);
                    byteDataIndex += 2;
                    break;
                case StatusValueType.Rpm:
                    if (EcuType == LogEcuType.Siemens)
                        statusValue.BaseValue = byteData[byteDataIndex] + byteData[byteDataIndex + 1] * 256;
                    else if (EcuType == LogEcuType.Bosch)
                        statusValue.BaseValue = (int)((((byteData[byteDataIndex] << 8) + byteData[byteDataIndex + 1])) * .25f);
                    byteDataIndex += 2;
                    break;
                case StatusValueType.Throttle:
                    if (EcuType == LogEcuType.Siemens)
                        statusValue.BaseValue = byteData[byteDataIndex] * 0.0026f + byteData[byteDataIndex + 1] * 0.672f;
                    else if (EcuType == LogEcuType.Bosch)
                        statusValue.BaseValue = byteData[byteDataIndex] * 0.3922f;
                    byteDataIndex += 2;
                    break;
                case StatusValueType.HeaterVoltage:
                    // BitConverter reads in the machine's byte order, as given by
                    // BitConverter.IsLittleEndian.
                    statusValue.BaseValue = BitConverter.ToInt16(byteData, byteDataIndex);
                    byteDataIndex += 2;
                    break;
                case StatusValueType.HeaterCurrent:
                    statusValue.BaseValue = BitConverter.ToInt16(byteData, byteDataIndex);
                    byteDataIndex += 2;
                    break;
                case StatusValueType.Afr:
                    // The >= test compares the enum's underlying numeric values. Newer logs go
                    // through the CJ125 lambda table, and a raw 4095 yields 0.
                    if (DataVersionType >= LogDataVersionType.v20171116)
                    {
                        short adc = (BitConverter.ToInt16(byteData, byteDataIndex));
                        statusValue.BaseValue = cj125Calculator.CalculateLambda(adc);
                        byteDataIndex += 2;
                    }
                    else
                    {
                        // Older log versions apply UserConfiguration.LambdaCalibration to the raw
                        // signed value instead of the table.
                        statusValue.BaseValue = (((BitConverter.ToInt16(byteData, byteDataIndex)) * UserConfiguration.LambdaCalibration.A + UserConfiguration.LambdaCalibration.B) / 14.7f);
                        byteDataIndex += 2;
                    }                    
                    break;
                case StatusValueType.DtcCode:
                    // High byte first as hex. Example: 0x01 and 0x23 give "P0123", while two zero
                    // bytes give an empty text. BaseValue is not touched.
                    string txt = byteData[byteDataIndex].ToString("X2") + byteData[byteDataIndex + 1].ToString("X2");
                    if (txt == "0000")
                    {
                        statusValue.TextValue = "";
                    }
                    else
                    {
                        statusValue.TextValue = "P" + txt;
                    }
                    byteDataIndex += 2;
                    break;
                case StatusValueType.Egt:
                    if (DataVersionType >= LogDataVersionType.v20171116)
                    {
                        short adc = (BitConverter.ToInt16(byteData, byteDataIndex));
                        statusValue.BaseValue = cj125Calculator.CalculateTemperature(adc);
                        byteDataIndex += 2;
                    }
                    else
                    {
                        // Older logs: raw 900 gives (900 - 500) * 2.3 / 2 = 460.
                        statusValue.BaseValue = BitConverter.ToInt16(byteData, byteDataIndex);
                        statusValue.BaseValue = CorrectEGT(statusValue.BaseValue);
                        byteDataIndex += 2;
                    }
                    break;
                case StatusValueType.NoiseLevel:
                    statusValue.BaseValue = byteData[byteDataIndex] + byteData[byteDataIndex + 1] * 256;
                    byteDataIndex += 2;
                    break;
                case StatusValueType.FuelPressure:
                    short ff_adc = (BitConverter.ToInt16(byteData, byteDataIndex));
                    float ff_adc_v = cj125Calculator.CalculateVoltageFromADC_V(ff_adc);
                    // Uses the same 6.6 / 1023 voltage scale. Example: adc 310 gives 2.0 V and
                    // then 1500. Anything under 0.5 V clamps to 0.
                    if (ff_adc_v < 0.5)
                        statusValue.BaseValue = 0;
                    else
                        statusValue.BaseValue = (ff_adc_v - 0.5f) * 1000;
                    byteDataIndex += 2;
                    break;
                case StatusValueType.PedalPosition:
                    if (EcuType == LogEcuType.Siemens)
                        statusValue.BaseValue = 0;
                    else if (EcuType == LogEcuType.Bosch)
                        statusValue.BaseValue = byteData[byteDataIndex] * 0.3922f;
                    byteDataIndex += 2;
                    break;
                case StatusValueType.VehicleSpeed:
                    if (EcuType == LogEcuType.Siemens)
                        statusValue.BaseValue = 0;
                    else if (EcuType == LogEcuType.Bosch)
                        statusValue.BaseValue = (int)((((byteData[byteDataIndex] << 8) + byteData[byteDataIndex + 1])) * .1f);
                    byteDataIndex += 2;
                    break;
                case StatusValueType.Sensor2:
                    int adc_sensor2 = BitConverter.ToInt16(byteData, byteDataIndex);
                    // Counts 0 to 1023 map linearly to 0 to 6.6. Example: 512 gives about 3.303.
                    statusValue.BaseValue = ((adc_sensor2 / 1023.0f * 3.3f)) * 2.0f;
                    byteDataIndex += 2;
                    break;
                default:
                    // Every type in the source order must have a case above, or the line aborts
                    // here with the cursor part-way through the record.
                    throw new Exception("StatusValueType not handled by byte converter");
            }

        }

        float CorrectBoshTempEngine(float engineTemp)
        {
            return engineTemp * 88 / 103 * 91 / 95;
        }

        float CorrectBoshTempExhaust(float exhaustTemp)
        {
            return exhaustTemp * 50 / 59 * 28 / 25;
        }

        float CorrectTemp(float engineTemp, float zeroCorrectionPoint, float value, float correctValue)
        {
            return engineTemp * correctValue / value;
        }

        float CorrectEGT(float egt)
        {
            return (egt - 500) * 2.3f / 2f;
        }
    }
}
