/*
 * Shows the board's fault codes, one two-line row per DTCCode in the list passed in, with the code
 * above its text.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace LanraRio
{
	public class DTCCodesListAdapter : ArrayAdapter<DTCCode>
	{
		private Context context;
		private List<DTCCode> dtcCodesList;

		public DTCCodesListAdapter(Context context, List<DTCCode> dtcCodesList) : base(context, global::Android.Resource.Layout.SimpleListItem2, dtcCodesList)
		{
			this.context = context;
			this.dtcCodesList = dtcCodesList;
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			// Each call inflates a row from the system two-line layout and fills Text1 and Text2
			// from the entry at position in the constructor's list.
			LayoutInflater inflater = (LayoutInflater)this.context.GetSystemService(Context.LayoutInflaterService);
			View view = inflater.Inflate(Android.Resource.Layout.SimpleListItem2, parent, false);

			DTCCode dtcCode = this.dtcCodesList[position];
			view.FindViewById<TextView>(Android.Resource.Id.Text1).Text = dtcCode.Code;
			view.FindViewById<TextView>(Android.Resource.Id.Text2).Text = dtcCode.Text;

			return view;
		}
	}
}
