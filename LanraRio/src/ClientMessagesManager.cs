using System;
using System.Collections.Generic;
using System.Linq;
using CyraNor;
using Resources = CyraNor.Properties.Resources;

namespace LanraRio
{
	/// <summary>
	/// Another user to chat with, as the recipients list shows it.
	/// </summary>
	public class Recipient
	{
		public string UserName { get; set; }
		public bool Online { get; set; }

		public override string ToString()
		{
			return UserName + (Online ? Resources.ViewChatRecipientOnlineMarker : "");
		}
	}

	/// <summary>
	/// The phone's side of the chat: messages are stored in the files repository, new ones wait for
	/// the next exchange with the server, and the recipients are the other users the server lists.
	/// </summary>
	public class ClientMessagesManager
	{
		#region events
		public event Action<int> MessagesChanged;
		public event Action RecipientsChanged;
		public event Action StatusChanged;
		#endregion

		List<Message> messages = new List<Message>();
		List<RemoteDevice> devices = new List<RemoteDevice>();
		IFilesRepository database;
		UserManager userManager;

		public IFilesRepository Database
		{
			set { database = value; }
		}

		public UserManager UserManager
		{
			set
			{
				userManager = value;
				userManager.Changed += FireStatusChanged;
			}
		}

		/// <summary>
		/// The devices are kept from the manager's update, which runs under its write lock: asking
		/// the manager back from there would recurse into the lock.
		/// </summary>
		public RemoteDevicesManager RemoteDevicesManager
		{
			set
			{
				value.Updated += HandleRemoteDevicesUpdated;
			}
		}

		void HandleRemoteDevicesUpdated(List<RemoteDevice> updatedDevices)
		{
			devices = updatedDevices;
			FireRecipientsChanged();
		}

		/// <summary>
		/// Chatting needs a signed-in user.
		/// </summary>
		public bool ChatEnabled
		{
			get { return userManager.UserAvailable; }
		}

		/// <summary>
		/// The recipients are announced too, so that the view has its list (empty until the first
		/// exchange) from the start.
		/// </summary>
		public void ReadDataFromDatabase()
		{
			lock (messages)
			{
				messages = database.ReadMessages();
			}
			FireMessagesChanged(0);
			FireRecipientsChanged();
		}

		public List<Message> GetMessages()
		{
			lock (messages)
			{
				return new List<Message>(messages);
			}
		}

		public List<Recipient> GetRecipients(string ownUserName)
		{
			return devices
				.Where(d => !d.UserName.Equals(ownUserName, StringComparison.CurrentCultureIgnoreCase))
				.Select(d => new Recipient { UserName = d.UserName, Online = d.Online })
				.OrderBy(r => r.UserName).ToList();
		}

		public void AddMessage(Message message)
		{
			message.Status = MessageStatus.Created;
			Store(message);
			FireMessagesChanged(0);
		}

		#region exchange with the server
		public List<Message> GetMessagesToSend()
		{
			lock (messages)
			{
				return messages.Where(m => m.Status == MessageStatus.Created).ToList();
			}
		}

		public void MessagesSent(List<Message> sentMessages)
		{
			foreach (var message in sentMessages)
			{
				message.Status = MessageStatus.Sent;
				database.SaveMessage(message);
			}
		}

		public void MessagesReceived(List<Message> receivedMessages)
		{
			receivedMessages.ForEach(Store);
			if (receivedMessages.Count > 0)
			{
				FireMessagesChanged(receivedMessages.Count);
			}
		}
		#endregion

		void Store(Message message)
		{
			lock (messages)
			{
				messages.Add(message);
			}
			database.SaveMessage(message);
		}

		void FireMessagesChanged(int newReceivedMessagesCount)
		{
			if (MessagesChanged != null)
			{
				MessagesChanged(newReceivedMessagesCount);
			}
		}

		void FireRecipientsChanged()
		{
			if (RecipientsChanged != null)
			{
				RecipientsChanged();
			}
		}

		void FireStatusChanged()
		{
			if (StatusChanged != null)
			{
				StatusChanged();
			}
		}
	}
}
