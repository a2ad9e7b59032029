/*
 * A dialog-styled screen where the user picks an alarm threshold on a seek bar between a minimum
 * and a maximum. OnCreate builds the view, reads the bank index, obtains a controller for that
 * bank and raises Created; SetAlarmValues then sets the range and starting value. Save returns the
 * chosen value in the AlarmValue extra with an OK result, and Cancel returns Canceled with no
 * data.
 */
using System;
using System.Globalization;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace LanraRio
{
    /// <summary>
    /// Orientation and keyboard changes do not restart the activity, so the range and chosen value
    /// survive a rotation.
    /// </summary>
    [Activity(
        Label = "Set Alarm", 
        Theme = "@android:style/Theme.Dialog",
        ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.KeyboardHidden)]
	public class ValueAlarmActivity : Activity, IValueAlarmView
	{
		#region event
		public event Action Created;
		#endregion

		#region constants
		public const string BankIndex = "BankIndex";
		public const string AlarmValue = "AlarmValue";
		#endregion

		/// <summary>
		/// Seek bar positions 0 to 10000 map linearly onto the minimum-to-maximum range.
		/// </summary>
		int scaleLength = 10000;
		int bankIndex;
		ValueAlarmController controller;
		float alarmValue;
		float minimumValue;
		float maximumValue;

		TextView alarmValueTextView;
        NumberFormatInfo numberFormatInfo;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
            RequestWindowFeature(WindowFeatures.IndeterminateProgress);
			SetContentView(Resource.Layout.valueAlarmLayout);

			FindViewById<Button>(Resource.Id.saveAlarmButton).Click += HandleSaveClick;
			FindViewById<Button>(Resource.Id.cancelAlarmButton).Click += HandleCancelClick;

			alarmValueTextView = FindViewById<TextView>(Resource.Id.alarmValue);
			// A new NumberFormatInfo uses invariant settings, so with no group separator, "N"
			// shows 1234.5 as 1234.50.
			numberFormatInfo = new NumberFormatInfo();
			numberFormatInfo.NumberGroupSeparator = "";


			SeekBar seekBar = FindViewById<SeekBar>(Resource.Id.alarmScale);
			seekBar.Max = scaleLength;
			seekBar.ProgressChanged += HandleProgressChanged;

			// Bundle.GetInt returns 0 when the extra is missing.
			bankIndex = Intent.Extras.GetInt(BankIndex);
            controller = LanraRioActivity.GetController().CreateValueAlarmController(this, bankIndex);
            
			// Raised last, so handlers find the views and controller already in place.
			FireCreated();
		}

		#region IValueAlarmView implementation

		public NumberFormatInfo NumberFormat
		{
			get
			{
				return numberFormatInfo;
			}
		}

		public string AlarmName
		{
			set
			{
				FindViewById<TextView>(Resource.Id.alarmName).Text = value;
			}
		}

		public string ViewTitle
		{
			set
			{
                this.Title = value;
			}
		}

		public void SetAlarmValues(float minimumValue, float maximumValue, float alarmValue)
		{
			this.minimumValue = minimumValue;
			this.maximumValue = maximumValue;
			this.alarmValue = alarmValue;

			FindViewById<TextView>(Resource.Id.alarmMinValue).Text = minimumValue.ToString("N", numberFormatInfo);
			FindViewById<TextView>(Resource.Id.alarmMaxValue).Text = maximumValue.ToString("N", numberFormatInfo);

			SetAlarmValueTextView();
			SetProgress();
		}

		private void SetAlarmValueTextView()
		{
			alarmValueTextView.Text = alarmValue.ToString("N", numberFormatInfo);
		}

		public void SetProgress()
		{
			// For example, a range of 0 to 100 with value 25 gives 25 * 10000 / 100 = 2500. A
			// changed Progress raises ProgressChanged, which rebuilds alarmValue from the rounded
			// position.
			FindViewById<SeekBar>(Resource.Id.alarmScale).Progress = (int)Math.Round
				((alarmValue - minimumValue) * scaleLength / (maximumValue - minimumValue));
		}

		#endregion


		private void HandleCancelClick(object sender, EventArgs e)
		{
			SetResult(Result.Canceled);
			Finish();
		}

		private void HandleSaveClick(object sender, EventArgs e)
		{
			Intent intent = new Intent();

			intent.PutExtra(AlarmValue, alarmValue);
			SetResult(Result.Ok, intent);
			Finish();
		}

		private void HandleProgressChanged(object sender, SeekBar.ProgressChangedEventArgs e)
		{
			// The arithmetic is in float, so nothing is truncated: position 2500 on a range of 0
			// to 100 gives 0 + 100 * 2500 / 10000 = 25.
			alarmValue = minimumValue + ((maximumValue - minimumValue) * e.Progress / scaleLength);
			SetAlarmValueTextView();
		}

        private void FireCreated()
        {
            if(Created != null)
            {
				Created();
            }
        }
	}
}
