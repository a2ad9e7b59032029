/*
 * Shows one log's AFR chart. The log is picked by the index passed in the intent extras, and
 * raising Created afterwards lets the controller set the title and add the points.
 */
using System;
using Android.App;
using Android.OS;

namespace LanraRio
{
	[Activity(Label = "AFR chart")]
	public class AfrChartActivity : Activity, IAfrChartView
	{
		#region event
		public event Action Created;
		#endregion

		AfrChartController controller;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			SetContentView(Resource.Layout.afrChartLayout);

			controller = LanraRioActivity.GetController().CreateAfrChartController(this, Intent.Extras.GetInt(LogsCollection.IndexKey));
			// The controller subscribes to Created in its constructor, so Created must be raised
			// only after the controller has been made.
			if (Created != null) Created();
		}

		#region IAfrChartView implementation
		public string ViewTitle
		{
			set { Title = value; }
		}

		public void AddChartValue(float value, float minimumValue, float maximumValue)
		{
			FindViewById<ChartView>(Resource.Id.afrChart).AddValue(value, minimumValue, maximumValue);
		}
		#endregion
	}
}
