/*
 * Shows the screen for a phone log's notes. LogNotesController fills the title and notes on
 * Created and saves them on SaveClicked.
 */
using System;
using Android.App;
using Android.OS;
using Android.Widget;

namespace LanraRio
{
	[Activity(Label = "Log notes")]
	public class LogNotesActivity : Activity, ILogNotesView
	{
		#region events
		public event Action Created;
		public event Action SaveClicked;
		#endregion

		LogNotesController controller;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			SetContentView(Resource.Layout.logNotesLayout);

			FindViewById<Button>(Resource.Id.saveLogNotesButton).Click += (sender, e) => { if (SaveClicked != null) SaveClicked(); };

			// The LogIndex extra must be present. Its value is the position in the list
			// LogsCollection last built, and the controller must exist before Created fires.
			controller = LanraRioActivity.GetController().CreateLogNotesController(this, Intent.Extras.GetInt(LogsCollection.IndexKey));
			if (Created != null) Created();
		}

		#region ILogNotesView implementation
		public string ViewTitle
		{
			set { Title = value; }
		}

		public string Notes
		{
			get { return FindViewById<EditText>(Resource.Id.logNotes).Text; }
			set { FindViewById<EditText>(Resource.Id.logNotes).Text = value; }
		}

		public void Close()
		{
			SetResult(Result.Ok);
			Finish();
		}
		#endregion
	}
}
