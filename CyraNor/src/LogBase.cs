/*
 * Describes one stored log: its header fields, its raw value bytes, and display strings derived
 * from them for size, duration, speed, type and file names. Conversion always starts from a new
 * StatusValuesConverter that is built from ValuesData and the header's data version, ECU type and
 * speed. CSV export runs a CsvConverter either over that converter or over a DataTable calculated
 * from it for one value type. Subclasses supply the identifier and the byte size.
 */
using System;
using System.Linq;

namespace CyraNor {
	/// <summary>
	/// Třída, která reprezentuje jeden záznam logu  
	/// </summary>
	public abstract class LogBase  {

        public virtual LogType Type { get; set; }
		public virtual LogDataVersionType DataVersionType { get; set; }
		public virtual LogEcuType EcuType { get; set; }
		public virtual LogSpeedType SpeedType { get; set; }

		public virtual string Notes { get; set; }
        public virtual string Vin { get; set; }
        public virtual string EngineNumber { get; set; }
        public virtual string SerialNumber { get; set; }
		public virtual DateTime CreationDate { get; set; }
		public int SizeKiloBytes {
			get {
                // Rounds up to whole kilobytes: 1025 bytes give Ceiling(1.00098) = 2, and 0 bytes
                // give 0.
                return (int)Math.Ceiling(this.SizeBytes / 1024.0); 
			}
		}
        public string SizeKiloBytesFormatted {
            get {
                return this.SizeKiloBytes.ToString()+"kB";
            }
        }
        public string CreationDateFormatted {
            get {
                return this.CreationDate.ToString("dd.MM.yyyy HH:mm");
            }
        }

        public abstract string Id { get; }
        public virtual byte[] ValuesData { get; set; }
        public abstract int SizeBytes { get; }
        public virtual int ValuePacketsCount { get; set; }
        public TimeSpan TimeLength {
			get {
				// Divides the packet count by the packets per second for this data version and
				// speed, then truncates to whole seconds; for example, 1005 packets at 10 per
				// second give 100.5, which becomes 100 s.
				return new TimeSpan(0, 0, (int)(((float)this.ValuePacketsCount) / LogDataVersion.GetValuePacketsCountPerSecond(this.DataVersionType,this.SpeedType)));
			}
		}
		public string TimeLengthFormatted {
			get {
                if (Type == LogType.Engine) {
                    TimeSpan timeLength = this.TimeLength;
                    // Only the Hours component is shown, which runs from 0 to 23, so a log of 25
                    // hours displays as 01h. Non-engine logs show "-".
                    return string.Format("{0}h:{1}m:{2}s", timeLength.Hours.ToString("00"), timeLength.Minutes.ToString("00"), timeLength.Seconds.ToString("00"));
                }
                else {
                    return "-";
                }
			}
		}


        public bool IsEngineValuesLog {
            get {
                return Type == LogType.Engine;
            }
        }
        public bool IsCANMessagesLog {
            get {
                return Type == LogType.CAN||Type==LogType.AllCAN;
            }
        }


        /// <summary>
        /// Hands the raw bytes to the converter and keeps ValuesData, so a second call, or
        /// GetCsvData afterwards, works on the same data.
        /// </summary>
        public StatusValuesConverter GetStatusValuesConverter() {
            StatusValuesConverter statusValuesConverter = new StatusValuesConverter();

            statusValuesConverter.DataVersionType = this.DataVersionType;
            statusValuesConverter.EcuType = this.EcuType;
            statusValuesConverter.Speed = this.SpeedType;

            statusValuesConverter.InitializeConversion(this.ValuesData);

            return statusValuesConverter;
        }
        public int ValuesDataLenght {
            get {
                if (ValuesData == null) return 0;
                else return ValuesData.Length;
            }
        }
        public string ValuesDataPreview {
            get {
                if (ValuesData == null) return "";
                else return string.Join(" ", ValuesData.Take(Math.Min(ValuesData.Length, 20)).ToList().ConvertAll<string>(b => b.ToString("X2")));
            }
        }
        public string TypeFormatted {
            get {
                return Type.ToString();
            }
        }
        public string EcuTypeFormatted {
            get {
                return EcuType.ToString();
            }
        }
		public string FileName {
			get{
                return string.Format("{0}_{1}_{2}.bin",this.SerialNumber,this.TypeFormatted,Id);
            }
		}
        public string CsvFileName {
			get{
                return string.Format("{0}_{1}_{2}.csv", this.SerialNumber, TypeFormatted ,Id);
            }
		}
        public string GetTableCsvFileName(StatusValueType statusValueType) {
            // Unlike the other two names, this one puts the Id before the uppercased value type
            // name, so each value type's table gets its own file per log.
            return string.Format("{0}_{1}_{2}.csv", this.SerialNumber,Id, statusValueType.ToString().ToUpper());
        }
        public byte[] GetCsvData(Configuration userConfiguration) {
            CsvConverter csvConverter = new CsvConverter();
            // The user configuration must be pushed into the converter's status values before
            // Convert runs, so the CSV holds values in the user's units and decimal separator.
            StatusValuesConverter valuesConverter = GetInitializedDataConverter(userConfiguration);
            valuesConverter.StatusValues.SetUserConfiguration(userConfiguration);

			csvConverter.Convert(valuesConverter);
            return csvConverter.ConvertedLinesAsBytes;
        }
        public byte[] GetTableCsvData(StatusValueType statusValueType, Configuration userConfiguration)
        {
            CsvConverter csvConverter = new CsvConverter();
			// The configuration is applied to the table after it has been calculated but before it
			// is converted to CSV lines.
			DataTable dataTable=GetDataTable(statusValueType, userConfiguration);
			dataTable.SetUserConfiguration(userConfiguration);
			
			csvConverter.Convert(dataTable);
			return csvConverter.ConvertedLinesAsBytes;
        }
        public DataTable GetDataTable(StatusValueType statusValueType, Configuration userConfiguration) {
            DataTable dataTable = new DataTable();
            // The calculation has to be initialized for the chosen value type before Calculate
            // consumes a freshly initialized converter.
            dataTable.InitializeCalculation(statusValueType);
            dataTable.Calculate(GetInitializedDataConverter(userConfiguration));

            return dataTable;
        }

        public bool IsConvertableToCsv {
            get {
                // The CANbytes data version is the only one excluded from CSV export.
                return !(this.DataVersionType == LogDataVersionType.CANbytes);
            }
        }
		public string SpeedTypeFormatted {
			get {
                if (Type == LogType.Engine) {
                    if (this.SpeedType == LogSpeedType.Normal) return "Normal";
                    else return "Fast";
                }
                else {
                    return "-";
                }
			}
		}

        /// <summary>
        /// Unlike GetStatusValuesConverter, the converter built here also carries the user
        /// configuration. Each call creates a new converter from the same ValuesData.
        /// </summary>
        StatusValuesConverter GetInitializedDataConverter(Configuration configuration) {
            StatusValuesConverter valuesConverter = new StatusValuesConverter {
                EcuType = this.EcuType,
                DataVersionType = this.DataVersionType,
                Speed = this.SpeedType,
                UserConfiguration = configuration
            };
            valuesConverter.InitializeConversion(this.ValuesData);
            return valuesConverter;
        }
        public bool ContainsData {
            get {
                // An empty array still counts as data; only null means none.
                return this.ValuesData != null;
            }
        }
    }
}
