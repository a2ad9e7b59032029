/*
 * Shows a dialog-styled screen for the two lambda calibration coefficients. It forwards the typed
 * texts to LambdaCalibrationController, which parses them, and closes with an OK result once the
 * controller accepts them.
 */
using System;
using Android.App;
using Android.OS;
using Android.Widget;

namespace LanraRio
{
	[Activity(Label = "Lambda calibration", Theme = "@android:style/Theme.Dialog")]
	public class LambdaCalibrationActivity : Activity, ILambdaCalibrationView
	{
		#region events
		public event Action Created;
		public event Action<string, string> SaveClicked;
		#endregion

		LambdaCalibrationController controller;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			SetContentView(Resource.Layout.lambdaCalibrationLayout);

			FindViewById<Button>(Resource.Id.saveLambdaCalibrationButton).Click += (sender, e) =>
			{
				if (SaveClicked != null) SaveClicked(FindViewById<EditText>(Resource.Id.lambdaCalibrationA).Text, FindViewById<EditText>(Resource.Id.lambdaCalibrationB).Text);
			};
			// Cancel finishes without setting a result.
			FindViewById<Button>(Resource.Id.cancelLambdaCalibrationButton).Click += (sender, e) => Finish();

			// The controller subscribes to Created and SaveClicked in its constructor, so it must
			// exist before Created is raised; otherwise the fields stay empty.
			controller = LanraRioActivity.GetController().CreateLambdaCalibrationController(this);
			if (Created != null) Created();
		}

		#region ILambdaCalibrationView implementation
		public void SetCalibration(string a, string b)
		{
			FindViewById<EditText>(Resource.Id.lambdaCalibrationA).Text = a;
			FindViewById<EditText>(Resource.Id.lambdaCalibrationB).Text = b;
		}

		public void ShowMessage(string message)
		{
			Toast.MakeText(this, message, ToastLength.Short).Show();
		}

		public void Close()
		{
			SetResult(Result.Ok);
			Finish();
		}
		#endregion
	}
}
