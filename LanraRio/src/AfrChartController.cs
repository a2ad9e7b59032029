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
	/// Draws the log's AFR over time: the whole log fits the chart, each point the average of its
	/// share of the lines.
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
			int linesPerPoint = Math.Max(1, (int)Math.Ceiling(log.ValuePacketsCount / (float)ChartView.ValuesCount));
			float sum = 0;
			int count = 0;
			while (converter.ConvertSingleLine())
			{
				sum += afr.Value;
				if (++count == linesPerPoint)
				{
					view.AddChartValue(sum / count, afr.MinimumValue, afr.MaximumValue);
					sum = count = 0;
				}
			}
			if (count > 0)
			{
				view.AddChartValue(sum / count, afr.MinimumValue, afr.MaximumValue);
			}
		}
	}
}
