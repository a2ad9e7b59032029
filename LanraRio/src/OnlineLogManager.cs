using System;
using CyraNor;

namespace LanraRio
{
	/// <summary>
	/// Sends the live values to the server: while it is on, each exchange carries the latest
	/// status line of the board as the online log. It needs the live values of a connected board
	/// and the role Technician; a disconnect turns it off.
	/// </summary>
	public class OnlineLogManager
	{
		#region events
		public event Action Changed;
		public event Action<string> Failed;
		#endregion

		const RoleName Role = RoleName.Technician;

		ServerConnector serverConnector;
		EngineStatusInquirer engineStatusInquirer;
		Board board;
		UserManager userManager;

		public ServerConnector ServerConnector { set { serverConnector = value; } }
		public EngineStatusInquirer EngineStatusInquirer { set { engineStatusInquirer = value; } }
		public UserManager UserManager { set { userManager = value; } }

		public Board Board
		{
			set
			{
				board = value;
				board.Disconnected += HandleBoardDisconnected;
			}
		}

		public bool TurnedOn { get; private set; }

		void HandleBoardDisconnected()
		{
			if (TurnedOn)
			{
				SetTurnedOn(false);
			}
		}

		public void Switch()
		{
			if (TurnedOn)
			{
				SetTurnedOn(false);
			}
			else if (engineStatusInquirer.LastStatusData == null)
			{
				FireFailed("ViewOnlineLogErrorBoardNotConnected");
			}
			else if (userManager.IsUserSignedInElseRequire())
			{
				if (userManager.UserIsInRole(Role))
				{
					SwitchOnVerifyRoleWithServerCallback(true, false);
				}
				else
				{
					userManager.VerifyRoleWithServer(Role, SwitchOnVerifyRoleWithServerCallback);
				}
			}
		}

		void SwitchOnVerifyRoleWithServerCallback(bool inRole, bool verifiedWithServer)
		{
			if (inRole)
			{
				SetTurnedOn(true);
			}
			else
			{
				FireFailed("ViewOnlineLogErrorNotAllowed");
			}
		}

		void SetTurnedOn(bool turnedOn)
		{
			TurnedOn = turnedOn;
			FireChanged();
			serverConnector.Refresh();
		}

		void FireChanged()
		{
			if (Changed != null)
			{
				Changed();
			}
		}

		void FireFailed(string errorMessageId)
		{
			if (Failed != null)
			{
				Failed(errorMessageId);
			}
		}
	}
}
