/*
 * Lists Log entries in two-line rows: the first line is the log's ToString text and, for logs held
 * on the mobile, the second line says whether the log has been uploaded to the server or is ready
 * to upload.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using CyraNor;
using Resources = CyraNor.Properties.Resources;

namespace LanraRio
{
	public class LogsListAdapter : ArrayAdapter<Log>
	{
		private Context context;
		private List<Log> logsList;

		public LogsListAdapter(Context context, List<Log> logsList) : base(context, global::Android.Resource.Layout.SimpleListItem2, logsList)
		{
			this.context = context;
			this.logsList = logsList;
		}
		
		/// <summary>
		/// Inflates a fresh row on every call and ignores convertView, so logs at other locations
		/// keep the inflated, empty second line.
		/// </summary>
		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			LayoutInflater inflater = (LayoutInflater)this.context.GetSystemService(Context.LayoutInflaterService);
			View view = inflater.Inflate(Android.Resource.Layout.SimpleListItem2, parent, false);

			Log log = this.logsList[position];
			view.FindViewById<TextView>(Android.Resource.Id.Text1).Text = log.ToString();

			if (log.Location == LogLocation.OnMobile)
			{
				view.FindViewById<TextView>(Android.Resource.Id.Text2).Text = log.UploadedToServer ? Resources.ViewLogUploadedToServer : Resources.ViewLogReadyToUploadToServer;
			}

			return view;
		}
	}
}
