using System;
using System.Collections.Generic;
using System.Timers;
using CyraNor;

namespace LanraRio
{
	/// <summary>
	/// While the user is signed in and location sharing or the online log is on, exchanges the own
	/// device (state, location, online log, outgoing messages) with the server at a steady interval,
	/// and hands the answer to the remote devices and messages managers.
	/// </summary>
	public class ServerConnector
	{
		#region events
		public event Action Failed;
		#endregion

		const int ExchangeInterval = 3000;

		Board board;
		EngineStatusInquirer engineStatusInquirer;
		Server server;
		UserManager userManager;
		OnlineLocationInquirer onlineLocationInquirer;
		OnlineLogManager onlineLogManager;
		RemoteDevicesManager remoteDevicesManager;
		ClientMessagesManager messagesManager;
		Timer timer;
		bool exchanging;

		public Board Board { set { board = value; } }
		public EngineStatusInquirer EngineStatusInquirer { set { engineStatusInquirer = value; } }
		public Server Server { set { server = value; } }
		public OnlineLocationInquirer OnlineLocationInquirer { set { onlineLocationInquirer = value; } }
		public OnlineLogManager OnlineLogManager { set { onlineLogManager = value; } }
		public RemoteDevicesManager RemoteDevicesManager { set { remoteDevicesManager = value; } }
		public ClientMessagesManager MessagesManager { set { messagesManager = value; } }

		public UserManager UserManager
		{
			set
			{
				userManager = value;
				userManager.Changed += Refresh;
			}
		}

		public ServerConnector()
		{
			timer = new Timer(ExchangeInterval);
			timer.Elapsed += (sender, e) => Exchange();
		}

		/// <summary>
		/// Starts or stops the exchanges as the user and the two switches now ask.
		/// </summary>
		public void Refresh()
		{
			bool run = userManager.UserAvailable && (onlineLocationInquirer.TurnedOn || onlineLogManager.TurnedOn);
			if (run && !timer.Enabled)
			{
				timer.Start();
				Exchange();
			}
			else if (!run)
			{
				timer.Stop();
			}
		}

		void Exchange()
		{
			lock (timer)
			{
				if (exchanging)
				{
					return;
				}
				exchanging = true;
			}

			var own = new RemoteDevice
			{
				UserName = userManager.User.UserName,
				OnlineLocationTurnedOn = onlineLocationInquirer.TurnedOn,
				OnlineLogTurnedOn = onlineLogManager.TurnedOn,
				Messages = messagesManager.GetMessagesToSend()
			};
			own.State.KeepClearedDTCOn = board.KeepClearedDTC;
			if (own.OnlineLocationTurnedOn)
			{
				own.Location = onlineLocationInquirer.Location;
			}
			if (own.OnlineLogTurnedOn)
			{
				own.OnlineLog = new OnlineLog
				{
					DataVersion = board.DataVersion,
					EcuType = board.EcuType,
					Data = engineStatusInquirer.LastStatusData
				};
			}

			server.ExchangeDevices(userManager.User, own, devices =>
			{
				exchanging = false;
				if (devices == null)
				{
					FireFailed();
					return;
				}
				messagesManager.MessagesSent(own.Messages);
				remoteDevicesManager.UpdateDevices(devices, own.UserName);
				HandleOwnDevice(remoteDevicesManager.GetMyself());
			});
		}

		/// <summary>
		/// Takes the messages meant for this user and runs the commands that come back executing.
		/// </summary>
		void HandleOwnDevice(RemoteDevice myself)
		{
			if (myself == null)
			{
				return;
			}
			messagesManager.MessagesReceived(myself.Messages ?? new List<Message>());
			if (myself.ClearDTCCommand.Executing)
			{
				board.ClearDTCCodes();
			}
			if (myself.ChangeKeepClearedDTCCommand.Executing)
			{
				board.ChangeKeepClearedDTC();
			}
		}

		void FireFailed()
		{
			if (Failed != null)
			{
				Failed();
			}
		}
	}
}
