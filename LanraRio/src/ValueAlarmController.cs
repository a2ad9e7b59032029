using System;
using System.Globalization;
using CyraNor;
using Resources = CyraNor.Properties.Resources;

namespace LanraRio
{
	public interface IValueAlarmView
	{
		event Action Created;
		NumberFormatInfo NumberFormat { get; }
		string AlarmName { set; }
		string ViewTitle { set; }
		void SetAlarmValues(float minimumValue, float maximumValue, float alarmValue);
		void SetProgress();
	}

	/// <summary>
	/// Fills the alarm screen from the bank's live value: its name and unit, its range and its alarm,
	/// in the user's units and decimal separator.
	/// </summary>
	public class ValueAlarmController
	{
		IValueAlarmView view;
		StatusValue statusValue;

		public ValueAlarmController(IValueAlarmView view, StatusValue statusValue)
		{
			this.view = view;
			this.statusValue = statusValue;
			view.Created += HandleViewCreated;
		}

		void HandleViewCreated()
		{
			view.NumberFormat.NumberDecimalSeparator = statusValue.UserConfiguration.DecimalSeparator.Value;
			view.ViewTitle = Resources.ViewValueAlarmTitle;
			view.AlarmName = CsvConverter.GetHeader(statusValue);
			view.SetAlarmValues(statusValue.MinimumValue, statusValue.MaximumValue, statusValue.AlarmValue);
		}
	}
}
