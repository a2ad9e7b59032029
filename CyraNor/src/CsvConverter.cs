/*
 * Builds CSV text in memory from either a converter's log lines or a data table's averages,
 * appending both to one list of lines that ConvertedLinesAsBytes joins. Calling Convert twice on
 * one instance appends the second block after the first.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CyraNor {
	/// <summary>
	/// Writes log values as CSV: a header of labels with units, then one line a row, numbers with
	/// the user's decimal separator (so the columns are split by semicolons).
	/// </summary>
	public class CsvConverter {
		const string Separator = ";";
		readonly List<string> convertedLines = new List<string>();

		public static string GetHeader(StatusValue statusValue) {
			// An empty unit leaves the label bare; a label "Pressure" with unit "kPa" gives
			// "Pressure [kPa]".
			return statusValue.Unit == "" ? statusValue.Label : statusValue.Label + " [" + statusValue.Unit + "]";
		}

		public void Convert(StatusValuesConverter statusValuesConverter) {
			List<StatusValueType> valuesOrder = LogDataVersion.GetDestinationValuesOrder(statusValuesConverter.DataVersionType).ToList();
			StatusValuesCollection values = statusValuesConverter.StatusValues;

			convertedLines.Add(string.Join(Separator, valuesOrder.Select(t => GetHeader(values[t]))));
			while (statusValuesConverter.ConvertSingleLine()) {
				// Each row keeps the header's column order and stops when ConvertSingleLine
				// returns false.
				convertedLines.Add(string.Join(Separator, valuesOrder.Select(t => values[t].ValueFormatted)));
			}
		}

		public void Convert(DataTable dataTable) {
			IEnumerable<int> sections = Enumerable.Range(0, DataTable.SectionsCount);

			// The corner cell holds the title, then pressure section starts; each later row begins
			// with its rpm section start.
			convertedLines.Add(dataTable.Title + Separator + string.Join(Separator, sections.Select(p => dataTable.GetPressureSectionFormatted(p))));
			foreach (int rpmSection in sections) {
				convertedLines.Add(dataTable.GetRpmSectionFormatted(rpmSection) + Separator
					+ string.Join(Separator, sections.Select(p => dataTable.GetAverageFormatted(rpmSection, p))));
			}
		}

		public byte[] ConvertedLinesAsBytes {
			// Every line, the last included, ends in CRLF; GetBytes adds no byte-order mark.
			get { return Encoding.UTF8.GetBytes(string.Join("\r\n", convertedLines) + "\r\n"); }
		}
	}
}
