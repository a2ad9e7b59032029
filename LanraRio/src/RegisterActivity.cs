/*
 * Shows the registration screen. It raises RegisterClicked for RegisterController, which reads the
 * name and password fields and, once registration succeeds, shows a message and closes.
 */
using System;
using Android.App;
using Android.OS;
using Android.Widget;

namespace LanraRio
{
	[Activity(Label = "Register")]
	public class RegisterActivity : Activity, IRegisterView
	{
		#region event
		public event Action RegisterClicked;
		#endregion

		RegisterController controller;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			SetContentView(Resource.Layout.registerLayout);

			FindViewById<Button>(Resource.Id.registerUserButton).Click += (sender, e) => { if (RegisterClicked != null) RegisterClicked(); };

			controller = LanraRioActivity.GetController().CreateRegisterController(this);
		}

		#region IRegisterView implementation
		public string UserName
		{
			get { return FindViewById<EditText>(Resource.Id.registerUserName).Text; }
		}

		public string Password
		{
			get { return FindViewById<EditText>(Resource.Id.registerPassword).Text; }
		}

		public void ShowMessage(string message)
		{
			// The register callback may arrive off the UI thread, so the toast, like Finish in
			// Close, is posted to the UI thread.
			RunOnUiThread(() => Toast.MakeText(this, message, ToastLength.Short).Show());
		}

		public void Close()
		{
			RunOnUiThread(Finish);
		}
		#endregion
	}
}
