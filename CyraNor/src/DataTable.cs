namespace CyraNor {
	/// <summary>
	/// The average of one value in each section of rpm (rows) by pressure (columns).
	/// </summary>
	public class DataTable {
		public const int SectionsCount = 10;

		StatusValuesCollection statusValues;
		StatusValue averagedValue;
		DataTableAxis rpmAxis;
		DataTableAxis pressureAxis;
		float[,] sums;
		int[,] counts;

		public void InitializeCalculation(StatusValueType statusValueType) {
			statusValues = new StatusValuesCollection();
			averagedValue = statusValues[statusValueType];
			rpmAxis = new DataTableAxis { SectionsCount = SectionsCount, StatusValue = statusValues[StatusValueType.Rpm] };
			pressureAxis = new DataTableAxis { SectionsCount = SectionsCount, StatusValue = statusValues[StatusValueType.Pressure] };
			sums = new float[SectionsCount, SectionsCount];
			counts = new int[SectionsCount, SectionsCount];
		}

		/// <summary>
		/// Reads every line of the converter and adds its value to the section of its rpm and
		/// pressure.
		/// </summary>
		public void Calculate(StatusValuesConverter statusValuesConverter) {
			while (statusValuesConverter.ConvertSingleLine()) {
				rpmAxis.SetValue(statusValuesConverter.StatusValues[StatusValueType.Rpm]);
				pressureAxis.SetValue(statusValuesConverter.StatusValues[StatusValueType.Pressure]);
				sums[rpmAxis.SectionIndex, pressureAxis.SectionIndex] += statusValuesConverter.StatusValues[averagedValue.Type].BaseValue;
				counts[rpmAxis.SectionIndex, pressureAxis.SectionIndex]++;
			}
		}

		public void SetUserConfiguration(Configuration userConfiguration) {
			statusValues.SetUserConfiguration(userConfiguration);
		}

		public string Title {
			get { return CsvConverter.GetHeader(averagedValue) + " / " + CsvConverter.GetHeader(rpmAxis.StatusValue) + " \\ " + CsvConverter.GetHeader(pressureAxis.StatusValue); }
		}

		public string GetRpmSectionFormatted(int section) {
			return GetSectionStartFormatted(rpmAxis.StatusValue, section);
		}

		public string GetPressureSectionFormatted(int section) {
			return GetSectionStartFormatted(pressureAxis.StatusValue, section);
		}

		/// <summary>
		/// Sections start at the minimum and at multiples of their length after it, as
		/// DataTableAxis counts them.
		/// </summary>
		static string GetSectionStartFormatted(StatusValue axisValue, int section) {
			axisValue.BaseValue = axisValue.BaseMinimumValue + section * (axisValue.BaseMaximumValue - axisValue.BaseMinimumValue) / SectionsCount;
			return axisValue.ValueFormatted;
		}

		/// <summary>
		/// Empty where no line fell in the section.
		/// </summary>
		public string GetAverageFormatted(int rpmSection, int pressureSection) {
			if (counts[rpmSection, pressureSection] == 0) return "";
			averagedValue.BaseValue = sums[rpmSection, pressureSection] / counts[rpmSection, pressureSection];
			return averagedValue.ValueFormatted;
		}
	}
}
