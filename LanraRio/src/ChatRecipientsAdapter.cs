using System.Collections.Generic;
using Android.Content;
using Android.Widget;

namespace LanraRio
{
	/// <summary>
	/// The spinner's rows are the recipients' names with the online marker (Recipient.ToString).
	/// </summary>
	public class ChatRecipientsAdapter : ArrayAdapter<Recipient>
	{
		private List<Recipient> recipientsList;

		public ChatRecipientsAdapter(Context context, List<Recipient> recipientsList) : base(context, global::Android.Resource.Layout.SimpleListItem1, recipientsList)
		{
			this.recipientsList = recipientsList;
		}

		/// <summary>
		/// A position outside the list (-1 when nothing is selected) answers a recipient with no user name.
		/// </summary>
		public Recipient GetRecipient(int position)
		{
			return position >= 0 && position < this.recipientsList.Count ? this.recipientsList[position] : new Recipient();
		}

		/// <summary>
		/// -1 when no recipient has the user name.
		/// </summary>
		public int GetRecipientPosition(string userName)
		{
			return this.recipientsList.FindIndex(r => r.UserName == userName);
		}
	}
}
