/*
 * Android sign-in screen that only relays: its buttons raise SignInClicked and RegisterClicked,
 * its fields are read and set through the ISignInView properties, and a controller from the main
 * controller handles them.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;

namespace LanraRio
{
	[Activity(Label = "Sign in")]
	public class SignInActivity : Activity, ISignInView
	{
		#region events
		public event Action Created;
		public event Action SignInClicked;
		public event Action RegisterClicked;
		#endregion

		SignInController controller;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			SetContentView(Resource.Layout.signInLayout);

			FindViewById<Button>(Resource.Id.signInButton).Click += (sender, e) => { if (SignInClicked != null) SignInClicked(); };
			FindViewById<Button>(Resource.Id.registerButton).Click += (sender, e) => { if (RegisterClicked != null) RegisterClicked(); };

			// Created is raised only after the controller exists, so a handler it subscribes when
			// built already hears it.
			controller = LanraRioActivity.GetController().CreateSignInController(this);
			if (Created != null) Created();
		}

		#region ISignInView implementation
		public string UserName
		{
			get { return FindViewById<EditText>(Resource.Id.userName).Text; }
			set { FindViewById<EditText>(Resource.Id.userName).Text = value; }
		}

		public string Password
		{
			get { return FindViewById<EditText>(Resource.Id.password).Text; }
			set { FindViewById<EditText>(Resource.Id.password).Text = value; }
		}

		public bool SavePassword
		{
			get { return FindViewById<CheckBox>(Resource.Id.savePassword).Checked; }
			set { FindViewById<CheckBox>(Resource.Id.savePassword).Checked = value; }
		}

		public void ShowRegisterView()
		{
			StartActivity(new Intent(this, typeof(RegisterActivity)));
		}

		public void FinishOk()
		{
			// FinishOk comes from the sign-in callback, which need not run on the UI thread, so
			// setting the result and finishing are posted there.
			RunOnUiThread(() =>
			{
				SetResult(Result.Ok);
				Finish();
			});
		}
		#endregion
	}
}
