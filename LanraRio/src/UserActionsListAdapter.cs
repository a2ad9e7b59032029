/*
 * Draws each user action as a two-line row: the first line is the name looked up from its resource
 * id, the second shows On or Off for switchable actions and the subname otherwise, and both lines
 * are shown disabled when the action is not enabled.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using CyraNor;
using Resources = CyraNor.Properties.Resources;

namespace LanraRio
{
	public class UserActionsListAdapter : ArrayAdapter<UserAction>
	{
		private Context context;
		private List<UserAction> actionsList;

		public UserActionsListAdapter(
			Context context, 
			List<UserAction> actionsList) : base(context, global::Android.Resource.Layout.SimpleListItem2, actionsList)
		{
			this.context = context;
			this.actionsList = actionsList;
		}

		/// <summary>
		/// A new row is inflated on every call and convertView is never reused; the black
		/// background is set on each row here.
		/// </summary>
		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			LayoutInflater inflater = (LayoutInflater)this.context.GetSystemService(Context.LayoutInflaterService);
			View view = inflater.Inflate(Android.Resource.Layout.SimpleListItem2, parent, false);

			UserAction action = this.actionsList[position];
			view.FindViewById<TextView>(Android.Resource.Id.Text1).Text = Resources.ResourceManager.GetString(action.NameResourceId);

			if (action.Switchable)
			{
				view.FindViewById<TextView>(Android.Resource.Id.Text2).Text = action.On ? Resources.ViewUserActionSwitchableOn : Resources.ViewUserActionSwitchableOff;
			}
			else
			{
				view.FindViewById<TextView>(Android.Resource.Id.Text2).Text = action.Subname;
			}

			view.FindViewById<TextView>(Android.Resource.Id.Text1).Enabled = action.Enabled;
			view.FindViewById<TextView>(Android.Resource.Id.Text2).Enabled = action.Enabled;

			view.SetBackgroundColor(Android.Graphics.Color.Black);

			return view;
		}
	}
}
