using System;
using CyraNor;

namespace LanraRio
{
	public interface IAfrChartView
	{
		event Action Created;
		string ViewTitle { set; }
		void AddChartValue(float value, float minimumValue, float maximumValue);
	}

	/// <summary>
	/// Draws the log's AFR over time, one point a line of the log.
	/// </summary>
	public class AfrChartController
	{
		IAfrChartView view;
		Log log;

		public AfrChartController(IAfrChartView view, Log log)
		{
			this.view = view;
			this.log = log;
			view.Created += HandleViewCreated;
		}

		void HandleViewCreated()
		{
			view.ViewTitle = log.ToString();
			StatusValuesConverter converter = log.GetStatusValuesConverter();
			StatusValue afr = converter.StatusValues[StatusValueType.Afr];
			while (converter.ConvertSingleLine())
			{
				view.AddChartValue(afr.Value, afr.MinimumValue, afr.MaximumValue);
			}
		}
	}
}
