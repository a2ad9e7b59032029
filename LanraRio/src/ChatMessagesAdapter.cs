/*
 * Lists chat messages in a two-line row: sender → recipient with the local time, then the content.
 * Rows come from the list given to the constructor, which the base adapter shares.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using CyraNor;

namespace LanraRio
{
	public class ChatMessagesAdapter : ArrayAdapter<Message>
	{
		private Context context;
		private List<Message> messagesList;

		public ChatMessagesAdapter(Context context, List<Message> messagesList) : base(context, global::Android.Resource.Layout.SimpleListItem2, messagesList)
		{
			this.context = context;
			this.messagesList = messagesList;
		}

		public Message GetMessage(int position)
		{
			// The position indexes the same list the rows are built from.
			return this.messagesList[position];
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			LayoutInflater inflater = (LayoutInflater)this.context.GetSystemService(Context.LayoutInflaterService);
			View view = inflater.Inflate(Android.Resource.Layout.SimpleListItem2, parent, false);

			Message message = this.messagesList[position];
			// The stored UTC time is converted to local time and shown as yyyy-MM-dd HH:mm.
			view.FindViewById<TextView>(Android.Resource.Id.Text1).Text = string.Format("{0} \u2192 {1}  {2}",
				message.From, message.To, message.DateTimeUTC.GetLocalDateTime().ToString("yyyy-MM-dd HH:mm"));
			view.FindViewById<TextView>(Android.Resource.Id.Text2).Text = message.Content;

			return view;
		}
	}
}
