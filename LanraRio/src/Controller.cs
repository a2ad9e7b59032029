/*
 * Connects the main activity to the model objects. The constructor subscribes to the activity's
 * view events, builds the model objects, gives them references to one another and then subscribes
 * to their events, in that order. View events such as taps, menu picks and dialog confirmations
 * become calls on the board, logs, banks, user actions, chat and location objects. Model events
 * become view updates, messages and dialogs. Menus are sent as string arrays indexed by command
 * enum values, and the index the view returns is cast back to the same enum, so each menu builder
 * and its handler must stay in step.
 */
using System;
using System.Timers;
using System.Collections.Generic;
using System.Linq;
using CyraNor;
using Properties = CyraNor.Properties;

namespace LanraRio
{
	/// <summary>
	/// Wires the activity's view events to the model objects and model events back to view updates.
	/// The activity drives it through the ILanraRioActivity events, and it owns every model object
	/// it creates.
	/// </summary>
	public class Controller
	{
		/// <summary>
		/// The concrete activity. It is used only to reach platform services while building the
		/// model: assets, shared preferences, the files directory and system services. The same
		/// instance is also held in view.
		/// </summary>
		LanraRioActivity lanraRioActivity;
		/// <summary>
		/// The activity seen through its interface. Every view event is subscribed here, and every
		/// screen update goes through it.
		/// </summary>
		ILanraRioActivity view;
		AndroidDataRepository dataRepository;
		Configuration configuration;
		/// <summary>
		/// Held as an interface. It is assigned to board.Connector, and its Bluetooth availability,
		/// scan and error events are turned into messages.
		/// </summary>
		IBoardBluetoothConnector boardConnector;
		Board board;
		EngineValuesCollection engineValues;
		/// <summary>
		/// After PassModelObjectsReferences, its Values is the same collection as engineValues. The
		/// display code reads values through this inquirer, while the alarm handlers index
		/// engineValues directly.
		/// </summary>
		EngineStatusInquirer engineStatusInquirer;
		ServerConnector serverConnector;
		/// <summary>
		/// Bank slots chosen by the user, each empty or showing one value type, plus an optional
		/// one-and-only display. Bank indexes from the view are used directly as indexes into this
		/// collection.
		/// </summary>
		ValuesBanksCollection banks;
		LogsCollection logs;
		IInternetConnection internetConnection;
		Server server;
		UserManager userManager;
		UserActionsCollection userActions;
		OnlineLocationInquirer onlineLocationInquirer;
		RemoteDevicesManager remoteDevicesManager;
		OnlineLogManager onlineLogManager;
		ClientMessagesManager messagesManager;

		/// <summary>
		/// Each of the four setup steps depends on the one before it. Model objects must exist
		/// before they can be cross-referenced, and must be cross-referenced before their events
		/// are hooked. The view handlers only read model fields when they run.
		/// </summary>
		public Controller(LanraRioActivity lanraRioActivity)
		{
			var bT = new DateTimeUTC();
			bT.UTCString = "2013-06-26 11:30:31";
			var n = DateTime.Now;
			n.ToUniversalTime().Subtract(bT.GetUTCDateTime());

			// Both fields point at the same activity: one typed as the concrete class, one as the
			// view interface.
			this.lanraRioActivity = lanraRioActivity;
			this.view = lanraRioActivity;

			SetViewEventHandlers();
			CreateModelObjects();
			PassModelObjectsReferences();
			SetModelEventHandlers();
		}

		#region Handle view events ----------------------------------------------------------

		/// <summary>
		/// The handlers read model fields only when they are called, not when they are subscribed.
		/// Subscribing them before CreateModelObjects therefore holds as long as the activity
		/// raises none of these events while the constructor is still running.
		/// </summary>
		void SetViewEventHandlers()
		{
			view.Started +=
				new Action(HandleViewStarted);
			view.Stopped +=
				new Action(HandleViewStopped);
			view.ProgramUpdateConfirmed +=
				new Action(HandleProgramUpdateConfirmed);
			view.ProgramUpdatedAcknowledged +=
				new Action(HandleProgramUpdatedAcknowledged);
			view.RecordLogButtonClicked +=
				new Action(HandleRecordLogButtonClicked);
			view.TermometersLinearLayoutClicked +=
				new Action(HandleTermometersLinearLayoutClicked);
			view.GaugesLinearLayoutClicked +=
				new Action(HandleGaugesLinearLayoutClicked);
			view.BankClicked +=
				new Action<int>(HandleBankClicked);
			view.BankCommandSelected +=
				new Action<int, int>(HandleBankCommandSelected);
			view.BankValueTypeSelected +=
				new Action<int, int>(HandleBankValueTypeSelected);
			view.BankValueAlarmViewSaveButtonClicked +=
				new Action<int, float>(HandleBankValueAlarmViewSaveButtonClicked);
			view.LogClicked +=
				new Action<int>(HandleLogClicked);
			view.LogCommandSelected += 
				new Action<int, int>(HandleLogCommandSelected);
			view.DeleteLogConfirmed +=
				new Action<int>(HandleDeleteLogConfirmed);
			view.UserActionClicked +=
				new Action<int>(HandleUserActionClicked);
			view.UserActionChildSelected +=
				new Action<int, int>(HandleUserActionChildSelected);
			view.UserAccountNameClicked +=
				new Action(HandleUserAccountNameClicked);
			view.EcuPowerClicked +=
				new Action(HandleEcuPowerClicked);
			view.CloseButtonClicked +=
				new Action(HandleCloseButtonClicked);
			view.CloseConfirmed +=
				new Action(HandleCloseConfirmed);
			view.ChatMessageClicked +=
				new Action<Message>(HandleChatMessageClicked);
			view.ChatSendButtonClicked +=
				new Action<string, string>(HandleChatSendButtonClicked);
			view.MapUserClicked +=
				new Action<string>(HandleMapUserClicked);
			view.MapUserChatClicked +=
				new Action<string>(HandleMapUserChatClicked);
			view.SignInViewFinishedOk +=
				new Action(HandleSignInViewFinishedOk);
			view.MapTabSelected +=
				new Action(HandleMapTabSelected);
		}

		/// <summary>
		/// Opening the map tab, like finishing sign-in, asks the location inquirer for its
		/// automatic start. The decision whether to actually start rests with the inquirer.
		/// </summary>
		void HandleMapTabSelected ()
		{
			onlineLocationInquirer.AutomaticStart();
		}

		/// <summary>
		/// Signing in may give the user the role that location sharing needs, so the automatic
		/// start is tried again here.
		/// </summary>
		void HandleSignInViewFinishedOk ()
		{
			onlineLocationInquirer.AutomaticStart();
		}

		/// <summary>
		/// The chat tab is brought forward before the recipient is set, so the user lands on a chat
		/// already addressed to the tapped map user.
		/// </summary>
		void HandleMapUserChatClicked(string username)
		{
			view.ShowTab(LanraRioActivityTabType.Chat);

			view.SetChatRecipient(username);
		}

		/// <summary>
		/// Shows a dialog with a remote user's name, position and last update time. Its OK button
		/// leads to HandleMapUserChatClicked through the view.
		/// </summary>
		void HandleMapUserClicked(string username)
		{
			var remoteDevice = remoteDevicesManager.GetDevice(username);

			// An unknown username, where GetDevice returns null, shows no dialog at all.
			if (remoteDevice != null)
			{
				var messageFormat = Properties.Resources.ViewMapUserInfoMessage;
				// Format arguments are: {0} a line break, {1} the user name with the online marker
				// appended when the device is online, {2} latitude, {3} longitude, {4} the last
				// update turned to local time as year-month-day hour:minute on a 24-hour clock.
				string message = string.Format(messageFormat, Environment.NewLine, 
					remoteDevice.UserName + (remoteDevice.Online ? Properties.Resources.ViewChatRecipientOnlineMarker : ""),
					remoteDevice.Location.Latitude.ToString(), remoteDevice.Location.Longitude.ToString(), 
					remoteDevice.Location.LastUpdateDateUTC.GetLocalDateTime().ToString("yyyy-MM-dd HH:mm"));

				var dialogSettings = new DialogSettings()
				{
					Title = Properties.Resources.ViewMapUserInfoTitle,
					Message = message,
					OkButtonText = Properties.Resources.ViewMapUserInfoChatButton
				};

				view.ShowMapUserInfoDialog(dialogSettings);
			}
		}

		/// <summary>
		/// Sends a chat message from the signed-in user. Nothing happens, and the typed text stays,
		/// when the recipient is null or empty or the content is the empty string.
		/// </summary>
		void HandleChatSendButtonClicked(string recipientUsername, string content)
		{
			if (!string.IsNullOrEmpty(recipientUsername) && content != "")
			{
				var message = new Message
				{
					From = userManager.User.UserName,
					To = recipientUsername,
					Content = content
				};

				// The messages manager takes over from here. The chat list is refreshed later
				// through its MessagesChanged event, not here.
				messagesManager.AddMessage(message);

				// The input box is cleared only after the message has been handed over.
				view.ClearChatMessageContent();
			}
		}

		/// <summary>
		/// Tapping a received message makes its sender the chat recipient. If the sender's position
		/// is known and displayable, the map tab is opened and centred on it.
		/// </summary>
		void HandleChatMessageClicked(Message message)
		{
			var username = message.From;

			// The user's own messages are ignored. The comparison ignores case under the current
			// culture, so "Bob" and "bob" count as the same user.
			if (!username.Equals(userManager.User.UserName, StringComparison.CurrentCultureIgnoreCase))
			{
				view.SetChatRecipient(username);

				var remoteDevice = remoteDevicesManager.GetDevice(username);
				
				// If the sender is sending his coords
				if (remoteDevice != null && remoteDevice.Location.AvailableForDisplay)
				{
					// The tab is switched before navigating, so the map is the visible tab when it
					// moves.
					view.ShowTab(LanraRioActivityTabType.Map);

					view.NavigateToMapLocation(remoteDevice);
				}
			}
		}

		/// <summary>
		/// Called after the delete dialog from ViewConfirmDeleteLog is confirmed. The view supplies
		/// the index of the log whose menu was opened.
		/// </summary>
		void HandleDeleteLogConfirmed(int selectedLogIndex)
		{
			logs.DeleteLog(selectedLogIndex);
		}

		void HandleCloseConfirmed()
		{
			ViewKill();
		}

		/// <summary>
		/// Ends the activity. It is reached after the close dialog is confirmed and after a board
		/// program update is acknowledged.
		/// </summary>
		void ViewKill()
		{
			view.Kill();
		}

		/// <summary>
		/// Closing needs two steps. This only asks; HandleCloseConfirmed does the closing.
		/// </summary>
		void HandleCloseButtonClicked()
		{
			var dialogSettings = new DialogSettings()
			{
				Title = Properties.Resources.ViewCloseTitle,
				Message = Properties.Resources.ViewCloseMessage,
			};

			view.ShowCloseConfirmDialog(dialogSettings);
		}

		/// <summary>
		/// Tapping the ECU power label, which reads "tap to connect" while disconnected, runs the
		/// same connect sequence as starting the view.
		/// </summary>
		void HandleEcuPowerClicked()
		{
			ModelConnect();
		}

		void HandleProgramUpdatedAcknowledged()
		{
			ViewKill();
		}

		void HandleUserAccountNameClicked()
		{
			view.ShowSignInView();
		}

		/// <summary>
		/// The result comes back through userActions events: Run, NoRoleToRun or SelectChild. It
		/// does not come back from this call.
		/// </summary>
		void HandleUserActionChildSelected(int parentUserActionIndex, int childUserActionIndex)
		{
			userActions.RunAction(parentUserActionIndex, childUserActionIndex);
		}

		/// <summary>
		/// A parent action with children raises SelectChild. HandleSelectUserActionChild then shows
		/// the children, and the pick returns through HandleUserActionChildSelected.
		/// </summary>
		void HandleUserActionClicked(int selectedUserActionIndex)
		{
			userActions.RunAction(selectedUserActionIndex);
		}

		/// <summary>
		/// The view sends the position picked in the menu built by HandleLogClicked. The same test
		/// on location, log kind and upload state is repeated here to choose which enum the
		/// position belongs to. The two methods must branch identically, or a position will be read
		/// against the wrong command list.
		/// </summary>
		void HandleLogCommandSelected(int selectedLogIndex, int logCommandIndex)
		{
			var log = logs.GetLog(selectedLogIndex);

			// A log whose location is neither OnBoard nor OnMobile falls through with no action
			// here, while HandleLogClicked throws for it.
			if (log.Location == LogLocation.OnBoard)
			{			
				// Board logs offer only fetching to the phone and deleting. Delete opens a confirm
				// dialog rather than deleting at once.
				var boardLogCommandType = (BoardLogCommandType)logCommandIndex;

				switch (boardLogCommandType)
				{
					case BoardLogCommandType.GetFromBoard:
						logs.GetLogFromBoard(log);
						break;

					case BoardLogCommandType.Delete:
						ViewConfirmDeleteLog();
						break;
				}
			}
			else if (log.Location == LogLocation.OnMobile)
			{
				if (log.IsEngineValuesLog)
				{
					// An engine log not yet uploaded offers note adding and upload, besides the
					// CSV, chart and delete commands that uploaded logs keep.
					if (log.UploadedToServer == false)
					{
						var mobileEngineLogCommandType =
							(MobileEngineLogCommandType)logCommandIndex;

						switch (mobileEngineLogCommandType)
						{
							case MobileEngineLogCommandType.AddNotesBeforeUpload:
								view.ShowAddLogNoteView();
								break;

							case MobileEngineLogCommandType.UploadToServer:
								logs.UploadLogToServer(log);
								break;

							case MobileEngineLogCommandType.SaveAsCsvFile:
								logs.SaveAsCsvFile(log);
								break;

							case MobileEngineLogCommandType.ShowAfrChart:
								ViewShowAfrChart();
								break;

							case MobileEngineLogCommandType.Delete:
								ViewConfirmDeleteLog();
								break;
						}
					}
					else
					{
						// Uploaded engine logs drop the notes and upload commands, so their
						// positions map onto a shorter enum.
						var mobileEngineUploadedLogCommandType =
							(MobileEngineUploadedLogCommandType)logCommandIndex;

						switch (mobileEngineUploadedLogCommandType)
						{
							
							case MobileEngineUploadedLogCommandType.SaveAsCsvFile:
								logs.SaveAsCsvFile(log);
								break;

							case MobileEngineUploadedLogCommandType.ShowAfrChart:
								ViewShowAfrChart();
								break;
							
							case MobileEngineUploadedLogCommandType.Delete:
								ViewConfirmDeleteLog();
								break;
						}
					}
				}
				else
				{
					if (log.UploadedToServer == false)
					{
						// CAN logs never offer CSV export or the AFR chart. Before upload they
						// offer notes, upload and delete.
						var mobileCANLogCommandType =
							(MobileCANLogCommandType)logCommandIndex;

						switch (mobileCANLogCommandType)
						{
							case MobileCANLogCommandType.AddNotesBeforeUpload:
								view.ShowAddLogNoteView();
								break;

							case MobileCANLogCommandType.UploadToServer:
								logs.UploadLogToServer(log);
								break;

							case MobileCANLogCommandType.Delete:
								ViewConfirmDeleteLog();
								break;
						}
					}
					else
					{
						// After upload, delete is the only command for a CAN log.
						var mobileCANUploadedLogCommandType =
							(MobileCANUploadedLogCommandType)logCommandIndex;

						switch (mobileCANUploadedLogCommandType)
						{
							
							case MobileCANUploadedLogCommandType.Delete:
								ViewConfirmDeleteLog();
								break;
						}
					}
				}
			}
		}

		/// <summary>
		/// The chart activity gets its data from CreateAfrChartController, which the activity calls
		/// with the log index.
		/// </summary>
		void ViewShowAfrChart()
		{
			view.ShowAfrChart();
		}

		/// <summary>
		/// Only asks for confirmation. The actual removal happens in HandleDeleteLogConfirmed.
		/// </summary>
		void ViewConfirmDeleteLog()
		{
			var dialogSettings = new DialogSettings()
			{
				Title = Properties.Resources.ViewLogCommandDeleteConfirmTitle,
				Message = Properties.Resources.ViewLogCommandDeleteConfirmMessage,
			};

			view.ShowDeleteLogConfirmDialog(dialogSettings);
		}

		/// <summary>
		/// Builds the command menu for one log. Each array is sized by the number of names in its
		/// enum, and each entry is stored at its enum value cast to int. This needs each command
		/// enum to number its members from zero with no gaps; a value at or above the count would
		/// throw IndexOutOfRangeException.
		/// </summary>
		void HandleLogClicked(int selectedLogIndex)
		{
			Log log = logs.GetLog(selectedLogIndex);

			string[] commandsList;

			if (log.Location == LogLocation.OnBoard)
			{
				// For example, with GetFromBoard at 0 and Delete at 1, the array holds two
				// strings, and a pick at position 1 is read back as Delete in
				// HandleLogCommandSelected.
				commandsList =
					new string[Enum.GetNames(typeof(BoardLogCommandType)).Length];
				commandsList[(int)BoardLogCommandType.GetFromBoard] =
					Properties.Resources.ViewLogCommandGetFromBoard;
				commandsList[(int)BoardLogCommandType.Delete] =
					Properties.Resources.ViewLogCommandDelete;
			}
			else if (log.Location == LogLocation.OnMobile)
			{
				if (log.IsEngineValuesLog)
				{
					if (log.UploadedToServer == false)
					{
						commandsList =
							new string[Enum.GetNames(typeof(MobileEngineLogCommandType)).Length];
						commandsList[(int)MobileEngineLogCommandType.AddNotesBeforeUpload] = 
							Properties.Resources.ViewLogCommandAddNotesBeforeUpload;
						commandsList[(int)MobileEngineLogCommandType.UploadToServer] =
							Properties.Resources.ViewLogCommandUploadToServer;
						commandsList[(int)MobileEngineLogCommandType.SaveAsCsvFile] =
							Properties.Resources.ViewLogCommandSaveAsCsvFile;
						commandsList[(int)MobileEngineLogCommandType.ShowAfrChart] =
							Properties.Resources.ViewLogCommandShowAfrChart;
						commandsList[(int)MobileEngineLogCommandType.Delete] =
							Properties.Resources.ViewLogCommandDelete;
					}
					else
					{
						// Uploaded engine logs use a separate three-entry enum, so position 0 here
						// means SaveAsCsvFile, not AddNotesBeforeUpload.
						commandsList =
							new string[Enum.GetNames(typeof(MobileEngineUploadedLogCommandType)).Length];
						commandsList[(int)MobileEngineUploadedLogCommandType.SaveAsCsvFile] =
							Properties.Resources.ViewLogCommandSaveAsCsvFile;
						commandsList[(int)MobileEngineUploadedLogCommandType.ShowAfrChart] =
							Properties.Resources.ViewLogCommandShowAfrChart;
						commandsList[(int)MobileEngineUploadedLogCommandType.Delete] =
							Properties.Resources.ViewLogCommandDelete;
					}
				}
				else
				{
					if (log.UploadedToServer == false)
					{
						commandsList =
							new string[Enum.GetNames(typeof(MobileCANLogCommandType)).Length];
						commandsList[(int)MobileCANLogCommandType.AddNotesBeforeUpload] = 
							Properties.Resources.ViewLogCommandAddNotesBeforeUpload;
						commandsList[(int)MobileCANLogCommandType.UploadToServer] =
							Properties.Resources.ViewLogCommandUploadToServer;
						commandsList[(int)MobileCANLogCommandType.Delete] =
							Properties.Resources.ViewLogCommandDelete;
					}
					else
					{
						commandsList =
							new string[Enum.GetNames(typeof(MobileCANUploadedLogCommandType)).Length];
						// The uploaded CAN menu has a single entry, so any pick reaches Delete.
						commandsList[(int)MobileCANUploadedLogCommandType.Delete] =
							Properties.Resources.ViewLogCommandDelete;
					}
				}
			}
			else
			{
				// Any other location is treated as a programming error, and the menu is not shown.
				throw new Exception("Unhandled LogLocation");
			}

			// The picked position returns through the LogCommandSelected event, handled by
			// HandleLogCommandSelected.
			view.ShowLogCommands(Properties.Resources.ViewLogCommandsTitle, commandsList);
		}

		/// <summary>
		/// The alarm is stored against the value type the bank currently shows, not against the
		/// bank slot. Every bank showing that type is affected, and alarm changes come back through
		/// AlarmActiveChanged.
		/// </summary>
		void HandleBankValueAlarmViewSaveButtonClicked(int bankIndex, float alarmValue)
		{
			engineStatusInquirer.Values.SaveValueAlarm(banks.GetValueType(bankIndex), alarmValue);
		}

		/// <summary>
		/// The index is a position in the list built by ViewShowBankValuesTypesSelection, whose
		/// first entry is blank.
		/// </summary>
		void HandleBankValueTypeSelected(int bankIndex, int valuesTypesListIndex)
		{
			// Picking the blank first entry clears the bank.
			if (valuesTypesListIndex == 0)
			{
				banks.SetEmpty(bankIndex);
			}
			else
			{
				// Shifts past the blank entry. For example, list position 3 becomes index 2 in the
				// label-ordered values.
				var valueTypeIndex = valuesTypesListIndex - 1;
				// This works only if GetValuesOrderedByLabel returns the same order as when the
				// list was shown.
				var valueType = engineStatusInquirer.Values.GetValuesOrderedByLabel()[valueTypeIndex].Type;
				
				banks.SetValueType(bankIndex, valueType);
			}
		}

		/// <summary>
		/// The command index is cast to BankCommandType, matching the array positions filled in
		/// HandleBankClicked.
		/// </summary>
		void HandleBankCommandSelected(int bankIndex, int commandIndex)
		{
			var bankCommandType = (BankCommandType)commandIndex;

			switch (bankCommandType)
			{
				case BankCommandType.SetAlarm:
					view.ShowValueAlarmView();
					break;

				case BankCommandType.ChangeValueType:
					ViewShowBankValuesTypesSelection();
					break;

				// The collection toggles which bank is shown alone. Its Changed event then
				// refreshes labels, visibility and the chart.
				case BankCommandType.ChangeOneAndOnlyDisplay:
					banks.ChangeOneAndOnlySelection(bankIndex);
					break;
			}
		}

		/// <summary>
		/// Shows the value types for a bank, ordered by label, behind one blank entry that stands
		/// for "empty".
		/// </summary>
		void ViewShowBankValuesTypesSelection()
		{
			var valuesTypesList = new List<string>();
			
			// Position 0 is reserved for the empty choice that HandleBankValueTypeSelected treats
			// as clearing the bank.
			valuesTypesList.Add("");
			// Labels are inserted from position 1 in GetValuesOrderedByLabel order, so list
			// position n matches value n - 1.
			valuesTypesList.InsertRange(1, 
			         engineStatusInquirer.Values.GetValuesOrderedByLabel().ConvertAll(
						v => v.Label));
			
			view.ShowBankValuesTypesSelection(Properties.Resources.ViewBankValuesTypesSelectionTitle, valuesTypesList.ToArray());
		}

		/// <summary>
		/// An empty bank goes straight to the value type list. A filled bank gets a command menu
		/// instead.
		/// </summary>
		void HandleBankClicked(int bankIndex)
		{
			if (banks.IsEmpty(bankIndex))
			{
				ViewShowBankValuesTypesSelection();
			}
			else
			{				
				// Sized by the enum's name count and filled by enum value, as in HandleLogClicked.
				var commandsList = new string[Enum.GetNames(typeof(BankCommandType)).Length];
				
				commandsList[(int)BankCommandType.SetAlarm] = 
					Properties.Resources.ViewBankCommandSetAlarm;
				commandsList[(int)BankCommandType.ChangeValueType] = 
					Properties.Resources.ViewBankCommandChangeValueType;
				// The toggle's label depends on state. The bank currently shown alone offers to
				// show the other values again; any other bank offers to become the one-and-only
				// display.
				commandsList[(int)BankCommandType.ChangeOneAndOnlyDisplay] =
					bankIndex == banks.OneAndOnlyBankIndex ? 
					Properties.Resources.ViewBankCommandShowOtherValues :
					Properties.Resources.ViewBankCommandShowAsOneAndOnly;
				
				view.ShowBankCommands(Properties.Resources.ViewBankCommandsTitle, commandsList);
			}
		}

		/// <summary>
		/// Tapping the gauges, the thermometers or the ECU power label all run the same connect
		/// sequence.
		/// </summary>
		void HandleGaugesLinearLayoutClicked()
		{
			ModelConnect();
		}

		void HandleTermometersLinearLayoutClicked()
		{
			ModelConnect();
		}

		/// <summary>
		/// Stopping the view drops the board link and location inquiries. Starting again reconnects
		/// through HandleViewStarted.
		/// </summary>
		void HandleViewStopped()
		{
			ModelDisconnect();
		}

		/// <summary>
		/// Shared by view start and by taps on the gauges, thermometers and ECU power label. Each
		/// call reloads stored chat messages, tries the automatic location start, then asks the
		/// board to connect.
		/// </summary>
		void ModelConnect()
		{
			// Messages are reloaded from the database before going online.
			messagesManager.ReadDataFromDatabase();
			
			onlineLocationInquirer.AutomaticStart();
			// The board connection is asked for last. Its progress arrives through the Connecting,
			// Connected and Disconnected events.
			board.Connect();
		}

		/// <summary>
		/// Reverses ModelConnect for the board and location inquirer. Chat data loaded from the
		/// database is not unloaded.
		/// </summary>
		void ModelDisconnect()
		{
			board.Disconnect();
			onlineLocationInquirer.Stop();
		}

		/// <summary>
		/// Pushes the whole current state to a freshly started view: account name, gauge and
		/// thermometer scales, banks, the disconnected ECU label, logs, user actions and chat
		/// status. Only then does it connect, so incoming values land on a view that is already set
		/// up.
		/// </summary>
		void HandleViewStarted()
		{
			ViewSetUserAccountName();
			ViewSetTermometersBoundariesAndBackgrounds();
			ViewSetGaugesBoundariesBackgroundsAndScales();
			ViewSetBanksLabels();
			ViewSetBanksVisibility();
			ViewSetDisconnectedEcuPower();
			ViewShowLogs();
			ViewShowUserActions();
			ViewSetChatStatus();

			// Connecting comes after the view setup, so the first status updates find scales and
			// bank labels already in place.
			ModelConnect();
		}

		void ViewUpdateChatMessages()
		{
			view.UpdateChatMessages(messagesManager.GetMessages());
		}
		
		void ViewUpdateChatRecipients()
		{
			// Recipients are listed relative to the signed-in user's name, so this assumes
			// userManager.User is set.
			view.UpdateChatRecipients(messagesManager.GetRecipients(userManager.User.UserName));
		}

		/// <summary>
		/// Shows the signed-in name, or the sign-in prompt when no user is available. Tapping it
		/// opens the sign-in view.
		/// </summary>
		void ViewSetUserAccountName()
		{
			if (userManager.UserAvailable)
			{
				view.SetUserAccountName(userManager.User.UserName);
			}
			else
			{
				view.SetUserAccountName(Properties.Resources.ViewUserAccountSignIn);
			}
		}

		/// <summary>
		/// One button both starts and stops engine logging. The resulting state arrives as
		/// LoggingEngineStarted or LoggingEngineStopped.
		/// </summary>
		void HandleRecordLogButtonClicked()
		{
			board.StartStopEngineLogging();
		}

		/// <summary>
		/// Reached only after the dialog from HandleBoardProgramRequiresUpdate is confirmed. The
		/// result arrives as ProgramUpdated or ProgramUpdateFailed.
		/// </summary>
		void HandleProgramUpdateConfirmed()
		{
			board.TransferProgramUpdate();
		}

		#endregion

		#region Create and pass model objects references ----------------------------------------------
		
		/// <summary>
		/// Creates each model object with only its own settings. References between objects are
		/// left to PassModelObjectsReferences, because several objects need each other.
		/// </summary>
		void CreateModelObjects()
		{
			// Preferences are private to the app under the "LanraRio" name, and files go under the
			// app's internal files directory.
			dataRepository = new AndroidDataRepository()
			{
				AssetManager = lanraRioActivity.Assets,
				SharedPreferences = lanraRioActivity.GetSharedPreferences("LanraRio", Android.Content.FileCreationMode.Private),
				RootFolderPath = lanraRioActivity.FilesDir.AbsolutePath
			};

			// Reads and writes through dataRepository once PassModelObjectsReferences sets it.
			configuration = new Configuration();
			
			// The connector looks for a paired device named "LanraRio". A timeout value of 3000 is
			// applied when no other timeout is given.
			boardConnector = new BoardBluetoothConnector
			{
				DeviceName = "LanraRio",
				DefaultTimeout = 3000,
				BluetoothAdapter = Android.Bluetooth.BluetoothAdapter.DefaultAdapter
			};

			board = new Board();

			engineValues = new EngineValuesCollection();
			
			// The inquirer polls the board for engine status with an Interval of 400. Each poll
			// that completes raises Updated, which drives HandleEngineStatusInquirerUpdated.
			engineStatusInquirer = new EngineStatusInquirer()
			{
				Interval = 400,
			};

			serverConnector = new ServerConnector();

			banks = new ValuesBanksCollection();
			logs = new LogsCollection();

			// Wraps the platform's connectivity service, cast from the untyped GetSystemService
			// result. The server and location inquirer use it to check for an internet connection.
			internetConnection = new AndroidInternetConnection
			{
				ConnectivityManager = 
					(Android.Net.ConnectivityManager)lanraRioActivity.GetSystemService(Android.Content.Context.ConnectivityService)
			};

			server = new Server();

			userManager = new UserManager();

			userActions = new UserActionsCollection();

			// The only model object that receives its platform service through the constructor
			// rather than through a property.
			onlineLocationInquirer = new OnlineLocationInquirer(
				(Android.Locations.LocationManager)lanraRioActivity.GetSystemService(Android.Content.Context.LocationService));
			
			remoteDevicesManager = new RemoteDevicesManager();

			onlineLogManager = new OnlineLogManager();
			
			messagesManager = new ClientMessagesManager();
		}

		/// <summary>
		/// Done in one place after every object exists, because some references run in both
		/// directions. For example, serverConnector holds onlineLocationInquirer and
		/// onlineLogManager, and each of those holds serverConnector.
		/// </summary>
		void PassModelObjectsReferences()
		{
			configuration.DataRepository = dataRepository;
			// Set on the type itself, so the static BoardProgram shares the same repository as the
			// instances.
			BoardProgram.DataRepository = dataRepository;
			
			board.Connector = boardConnector;
			board.UserManager = userManager;

			engineValues.DataRepository = dataRepository;
			engineValues.Configuration = configuration;

			engineStatusInquirer.Board = board;
			engineStatusInquirer.Values = engineValues;
			engineStatusInquirer.Configuration = configuration;

			serverConnector.Board = board;
			serverConnector.EngineStatusInquirer = engineStatusInquirer;
			serverConnector.Server = server;			
			serverConnector.UserManager = userManager;
			serverConnector.OnlineLocationInquirer = onlineLocationInquirer;
			serverConnector.OnlineLogManager = onlineLogManager;
			serverConnector.RemoteDevicesManager = remoteDevicesManager;
			serverConnector.MessagesManager = messagesManager;
			
			banks.DataRepository = dataRepository;

			logs.DataRepository = dataRepository;
			logs.Board = board;
			logs.UserManager = userManager;
			logs.Server = server;
			logs.Configuration = configuration;

			server.InternetConnection = internetConnection;

			userManager.DataRepository = dataRepository;
			userManager.Server = server;
			
			userActions.UserManager = userManager;
			userActions.Board = board;
			userActions.Configuration = configuration;
			userActions.OnlineLocationInquirer = onlineLocationInquirer;
			userActions.OnlineLogManager = onlineLogManager;

			// The inquirer reports positions through serverConnector, which receives remote
			// devices' positions for remoteDevicesManager.
			onlineLocationInquirer.ServerConnector = serverConnector;
			onlineLocationInquirer.UserManager = userManager;
			onlineLocationInquirer.Configuration = configuration;
			onlineLocationInquirer.InternetConnection = internetConnection;

			// The online log manager sends values read by engineStatusInquirer through the same
			// server connector.
			onlineLogManager.ServerConnector = serverConnector;
			onlineLogManager.EngineStatusInquirer = engineStatusInquirer;
			onlineLogManager.Board = board;
			onlineLogManager.UserManager = userManager;

			// Chat history is kept in the repository's file store.
			messagesManager.Database = dataRepository.Files;
			messagesManager.RemoteDevicesManager = remoteDevicesManager;
			messagesManager.UserManager = userManager;
		}

		#endregion

		#region Handle model events --------------------------------------------------------------

		/// <summary>
		/// Several events share one handler. Board and log errors both go to HandleErrorOccurred.
		/// Board processing and log moves both drive the same progress dialog through the
		/// HandleProcessing handlers.
		/// </summary>
		void SetModelEventHandlers()
		{
			configuration.Changed += 
				new Action(HandleConfigurationChanged);
			configuration.AfrUnitChanged += 
				new Action(HandleConfigurationAfrUnitChanged);
			configuration.PressureUnitChanged += 
				new Action(HandleConfigurationPressureUnitChanged);
			configuration.TemperatureUnitChanged += 
				new Action(HandleConfigurationTemperatureUnitChanged);
			configuration.DecimalSeparatorChanged += 
				new Action(HandleConfigurationDecimalSeparatorChanged);
			configuration.LambdaCalibrationChanged +=
				new Action(HandleConfigurationLambdaCalibrationChanged);

			boardConnector.BluetoothIsNotAvailable += 
				new Action(HandleBoardConnectorBluetoothIsNotAvailable);
			boardConnector.BluetoothIsNotEnabled += 
				new Action(HandleBoardConnectorBluetoothIsNotEnabled);
			boardConnector.BluetoothScanForDevice += 
				new Action(HandleBoardConnectorBluetoothScanForDevice);
			boardConnector.ErrorOccured += 
				new Action<string>(HandleBoardConnectorErrorOccured);

			board.NotAuthorized +=
				new Action<bool>(HandleBoardNotAuthorized);
			board.Connecting += 
				new Action(HandleBoardConnecting);
			board.Connected += 
				new Action(HandleBoardConnected);
			board.Disconnecting += 
				new Action(HandleBoardDisconnecting);
			board.Disconnected +=
				new Action(HandleBoardDisconnected);
			board.StatusReceived += 
				new Action(HandleBoardStatusReceived);
			board.ScanSpeedChanged +=
				new Action(HandleBoardScanSpeedChanged);
			board.DealerModeChanged +=
				new Action(HandleBoardDealerModeChanged);
			board.KeepClearedDTCChanged +=
				new Action(HandleBoardKeepClearedDTCChanged);
			board.OldBoardDetected +=
				new Action(HandleOldBoardDetected);
			board.ProgramRequiresUpdate +=
				new Action(HandleBoardProgramRequiresUpdate);
			board.ProgramUpdated +=
				new Action(HandleBoardProgramUpdated);
			board.ProgramUpdateFailed +=
				new Action(HandleBoardProgramUpdateFailed);
			board.LoggingEngineStarted += 
				new Action(HandleBoardLoggingEngineStarted);
			board.LoggingEngineStopped += 
				new Action(HandleBoardLoggingEngineStopped);
			// Board and log errors carry a resource name rather than text. HandleErrorOccurred
			// resolves it and falls back to the raw name.
			board.ErrorOccurred +=
				new Action<string>(HandleErrorOccurred);
			board.LoggingCANStarted +=
				new Action(HandleBoardLoggingCANStarted);
			board.LoggingCANStopped +=
				new Action(HandleBoardLoggingCANStopped);
			// Board processing and log moves use one progress dialog, so only one of them can be
			// shown at a time.
			board.ProcessingStarted +=
				new Action<string, string, bool, int>(HandleProcessingStarted);
			board.ProcessingProgressed +=
				new Action<int>(HandleProcessingProgressed);
			board.ProcessingStopped +=
				new Action(HandleProcessingStopped);
			board.DTCCodesUpdated +=
				new Action(HandleBoardDTCCodesUpdated);
			board.DTCCodesCleared +=
				new Action(HandleBoardDTCCodesCleared);
			
			engineValues.AlarmActiveChanged +=
				new Action<StatusValueType>(HandleEngineValuesAlarmActiveChanged);
			
			engineStatusInquirer.Updated +=
				new Action(HandleEngineStatusInquirerUpdated);
			
			serverConnector.Failed +=
				new Action(HandleServerConnectorFailed);

			banks.Changed +=
				new Action(HandleValuesBanksCollectionChanged);
			
			logs.Changed +=
				new Action(HandleLogsChanged);
			logs.ErrorOccurred +=
				new Action<string>(HandleErrorOccurred);
			// Log moves report with the same four arguments as board processing: title and message
			// resource names, indeterminate flag, maximum.
			logs.MoveLogStarted +=
				new Action<string, string, bool, int>(HandleProcessingStarted);
			logs.MoveLogProgressed +=
				new Action<int>(HandleProcessingProgressed);
			logs.MoveLogStopped +=
				new Action(HandleProcessingStopped);
			logs.FileSaved +=
				new Action(HandleLogFileSaved);

			server.InternetConnectionRequired +=
				new Action(HandleInternetConnectionRequired);
			server.ExceptionOccurred +=
				new Action<string>(HandleExceptionOccurred);

			userManager.SignInRequired +=
				new Action(HandleUserSignInRequired);
			userManager.Changed +=
				new Action(HandleUserChanged);
			userManager.SignInStarted +=
				new Action<string,string>(HandleSignInStarted);
			userManager.SignInStopped +=
				new Action(HandleSignInStopped);

			userActions.Changed +=
				new Action(HandleUserActionsChanged);
			userActions.Run +=
				new Action<UserAction>(HandleRunUserAction);
			userActions.NoRoleToRun +=
				new Action<UserAction, bool>(HandleNoRoleToRunUserAction);
			userActions.SelectChild +=
				new Action<UserAction>(HandleSelectUserActionChild);

			onlineLocationInquirer.Failed +=
				new Action<OnlineLocationInquirerFailureReason>(HandleOnlineLocationInquirerFailed);
			onlineLocationInquirer.Changed +=
				new Action(HandleOnlineLocationInquirerChanged);

			remoteDevicesManager.Updated +=
				new Action<List<RemoteDevice>>(HandleRemoteDevicesManagerUpdated);

			onlineLogManager.Failed +=
				new Action<string>(HandleOnlineLogManagerFailed);
			onlineLogManager.Changed +=
				new Action(HandleOnlineLogManagerChanged);
			
			messagesManager.MessagesChanged +=
				new Action<int>(HandleMessagesChanged);
			messagesManager.RecipientsChanged +=
				new Action(HandleRecipientsChanged);
			messagesManager.StatusChanged +=
				new Action(HandleChatStatusChanged);
		}

		void HandleChatStatusChanged ()
		{
			ViewSetChatStatus();
		}

		/// <summary>
		/// Passes the chat enabled flag to the view. Called at start and whenever the messages
		/// manager raises StatusChanged.
		/// </summary>
		void ViewSetChatStatus()
		{
			view.SetChatStatus(messagesManager.ChatEnabled);
		}

		void HandleRecipientsChanged ()
		{
			ViewUpdateChatRecipients();
		}

		/// <summary>
		/// The message list is always refreshed. The sound and the new-message notice happen only
		/// when the count of newly received messages is above zero, so a change caused by sending
		/// makes no sound.
		/// </summary>
		void HandleMessagesChanged (int newReceivedMessagesCount)
		{
			ViewUpdateChatMessages();

			if (newReceivedMessagesCount > 0)
			{
				view.PlaySoundNotification();
				view.ShowNewChatMessagesReceived(newReceivedMessagesCount);
			}
		}

		void HandleServerConnectorFailed ()
		{
			view.ShowMessage(Properties.Resources.ViewConnectionWithServerFailedError);
		}

		/// <summary>
		/// Redraws the map from scratch for each update. Devices whose location is not available
		/// for display vanish from the map rather than keeping an old marker.
		/// </summary>
		void HandleRemoteDevicesManagerUpdated (List<RemoteDevice> remoteDevicesList)
		{
			view.ClearAllMapLocations();

			var filteredUsers = remoteDevicesList.Where(d => d.Location.AvailableForDisplay);

			foreach (var device in filteredUsers)
			{
				view.SetUserLocationOnMap(device);
			}
		}

		/// <summary>
		/// The my-location button is visible only while the location inquirer is turned on.
		/// </summary>
		void HandleOnlineLocationInquirerChanged ()
		{
			view.SetMapMyLocationButtonVisibility(onlineLocationInquirer.TurnedOn);
		}

		/// <summary>
		/// Each failure reason gets its own message. Any reason other than the three tested here
		/// shows nothing.
		/// </summary>
		void HandleOnlineLocationInquirerFailed (OnlineLocationInquirerFailureReason failureReason)
		{
			var dialogSettings = new DialogSettings()
			{
				Title = Properties.Resources.ViewOnlineLocationInquirerFailedTitle
			};

			// With no location provider, the dialog offers the device's location source settings
			// instead of a plain acknowledgement.
			if (failureReason == OnlineLocationInquirerFailureReason.NoProvider)
			{
				dialogSettings.Message = Properties.Resources.ViewOnlineLocationInquirerFailedNoProviderMessage;

				view.ShowDialogWithLocationSourceSettings(dialogSettings);
			}
			else if (failureReason == OnlineLocationInquirerFailureReason.NoRole)
			{
				dialogSettings.Message = Properties.Resources.ViewOnlineLocationInquirerFailedNoRoleMessage;

				view.ShowAcknowledgeDialog(dialogSettings);
			}
			else if (failureReason == OnlineLocationInquirerFailureReason.NoInternetConnection)
			{
				dialogSettings.Message = Properties.Resources.ViewOnlineLocationInquirerFailedNoInternetMessage;
				
				view.ShowAcknowledgeDialog(dialogSettings);
			}
		}

		void HandleOldBoardDetected ()
		{
			var dialogSettings = new DialogSettings()
			{
				Title = Properties.Resources.ViewOldBoardDetectedTitle,
				Message = Properties.Resources.ViewOldBoardDetectedMessage
			};

			view.ShowAcknowledgeDialog(dialogSettings);
		}

		/// <summary>
		/// The toggle handlers for keep-cleared DTC, dealer mode, scan speed and online log all
		/// show the new state as the on or off text.
		/// </summary>
		void HandleBoardKeepClearedDTCChanged()
		{
			var dialogSettings = new DialogSettings()
			{
				Title = Properties.Resources.ViewBoardChangeKeepClearedDTCTitle,
				Message = board.KeepClearedDTC ?
					Properties.Resources.ViewUserActionSwitchableOn :
					Properties.Resources.ViewUserActionSwitchableOff
			};

			view.ShowAcknowledgeDialog(dialogSettings);
		}

		void HandleLogFileSaved ()
		{
			view.ShowMessage(Properties.Resources.ViewLogCommandSaveAsCsvFileSuccess);
		}

		void HandleConfigurationDecimalSeparatorChanged()
		{
			var dialogSettings = new DialogSettings()
			{
				Title = Properties.Resources.ViewUserActionDecimalSeparatorChanged,
				Message = configuration.DecimalSeparator.Name
			};

			view.ShowAcknowledgeDialog(dialogSettings);
		}

		void HandleConfigurationTemperatureUnitChanged()
		{
			var dialogSettings = new DialogSettings()
			{
				Title = Properties.Resources.ViewUserActionTemperatureUnitChanged,
				Message = configuration.TemperatureUnit.Value
			};

			view.ShowAcknowledgeDialog(dialogSettings);
		}

		void HandleConfigurationPressureUnitChanged()
		{
			var dialogSettings = new DialogSettings()
			{
				Title = Properties.Resources.ViewUserActionPressureUnitChanged,
				Message = configuration.PressureUnit.Value
			};

			view.ShowAcknowledgeDialog(dialogSettings);
		}

		void HandleConfigurationAfrUnitChanged()
		{
			var dialogSettings = new DialogSettings()
			{
				Title = Properties.Resources.ViewUserActionAfrUnitChanged,
				Message = configuration.AfrUnit.Value
			};

			view.ShowAcknowledgeDialog(dialogSettings);
		}

		void HandleConfigurationLambdaCalibrationChanged()
		{
			var dialogSettings = new DialogSettings()
			{
				Title = Properties.Resources.ViewUserActionConfigurationLambdaCalibrationChanged,
				Message = configuration.LambdaCalibration.GetValueFormatted(configuration)
			};
			
			view.ShowAcknowledgeDialog(dialogSettings);
		}
		
		void HandleBoardDealerModeChanged ()
		{
			var dialogSettings = new DialogSettings()
			{
				Title = Properties.Resources.ViewBoardChangeDealerModeTitle,
				Message = board.DealerMode ?
					Properties.Resources.ViewUserActionSwitchableOn :
					Properties.Resources.ViewUserActionSwitchableOff
			};

			view.ShowAcknowledgeDialog(dialogSettings);
		}

		void HandleSignInStopped()
		{
			view.DismissProgressDialog();
		}

		/// <summary>
		/// The sign-in progress dialog is indeterminate with a maximum of 0. It is dismissed by
		/// HandleSignInStopped.
		/// </summary>
		void HandleSignInStarted(string title, string message)
		{
			view.ShowProgressDialog(title, message, true, 0);
		}

		/// <summary>
		/// Same two messages as HandleNoRoleToRunUserAction. The second, used when the role could
		/// not be verified with the server, also mentions the missing internet connection.
		/// </summary>
		void HandleBoardNotAuthorized(bool verifiedWithServer)
		{
			var dialogSettings = new DialogSettings()
			{
				Title = Properties.Resources.ViewBoardConnectTitle,
				Message = verifiedWithServer ?
					Properties.Resources.ViewUserActionNoRoleToRun : 
					Properties.Resources.ViewUserActionNoRoleAndNoInternetToRun
			};
			
			view.ShowAcknowledgeDialog(dialogSettings);
		}
		
		/// <summary>
		/// The id is a resource name. If it is missing from resources, GetResString returns null
		/// and the dialog has no message.
		/// </summary>
		void HandleOnlineLogManagerFailed(string errorMessageId)
		{
			var dialogSettings = new DialogSettings()
			{
				Title = Properties.Resources.ViewOnlineLogErrorTitle,
				Message = GetResString(errorMessageId)
			};
			
			view.ShowAcknowledgeDialog(dialogSettings);
		}

		void HandleOnlineLogManagerChanged()
		{
			var dialogSettings = new DialogSettings()
			{
				Title = Properties.Resources.ViewOnlineLogChangedTitle,
				Message = onlineLogManager.TurnedOn ? Properties.Resources.ViewUserActionSwitchableOn :
					Properties.Resources.ViewUserActionSwitchableOff
			};
			
			view.ShowAcknowledgeDialog(dialogSettings);
		}
		
		void HandleBoardProgramUpdateFailed()
		{
			var dialogSettings = new DialogSettings()
			{
				Title = Properties.Resources.ViewBoardTransferProgramUpdateErrorTitle,
				Message = Properties.Resources.ViewBoardTransferProgramUpdateErrorMessage
			};

			view.ShowAcknowledgeDialog(dialogSettings);
		}

		/// <summary>
		/// Uses a dialog whose acknowledgement raises ProgramUpdatedAcknowledged, and that closes
		/// the activity.
		/// </summary>
		void HandleBoardProgramUpdated()
		{
			var dialogSettings = new DialogSettings()
			{
				Title = Properties.Resources.ViewBoardTransferProgramUpdatedTitle,
				Message = Properties.Resources.ViewBoardTransferProgramUpdatedMessage
			};

			view.ShowAcknowledgeProgramUpdatedDialog(dialogSettings);
		}

		void HandleBoardDTCCodesCleared()
		{
			var dialogSettings = new DialogSettings()
			{
				Title = Properties.Resources.ViewBoardClearDTCCodesTitle,
				Message = Properties.Resources.ViewBoardClearDTCCodesMessage
			};

			view.ShowAcknowledgeDialog(dialogSettings);
		}

		/// <summary>
		/// The title carries the code count. For example, with three codes it reads as the list
		/// title followed by ": 3".
		/// </summary>
		void HandleBoardDTCCodesUpdated()
		{
			string title = string.Format("{0}: {1}", Properties.Resources.ViewBoardReadDTCCodesListTitle,
				board.DtcCodesList.Count);
			
			view.ShowDTCCodesList(title, board.DtcCodesList);
		}

		/// <summary>
		/// When either CAN or engine logging stops, the button animation stops and the logs tab
		/// opens so the new log is in view.
		/// </summary>
		void HandleBoardLoggingCANStopped()
		{
			ViewStopRecordLogButtonAnimation();
			ViewShowLogsTab();
		}
		
		void HandleBoardLoggingCANStarted()
		{			
			ViewStartRecordLogButtonAnimation();
		}

		/// <summary>
		/// The dialog title is the parent action's localized name. The child picked is reported
		/// with both indexes through UserActionChildSelected.
		/// </summary>
		void HandleSelectUserActionChild(UserAction parentUserAction)
		{
			var childrenUserActionsList =
				userActions.GetChildrenUserActionsList(parentUserAction);

			view.ShowUserActionChildren(GetResString(parentUserAction.NameResourceId),
			                            childrenUserActionsList);
		}

		/// <summary>
		/// Looks up a string in the app's resources by name. ResourceManager.GetString returns null
		/// for an unknown name.
		/// </summary>
		string GetResString(string resourceId)
		{
			return Properties.Resources.ResourceManager.GetString(resourceId);
		}

		/// <summary>
		/// The verified flag chooses between a plain missing-role message and one that also blames
		/// the missing internet connection.
		/// </summary>
		void HandleNoRoleToRunUserAction(UserAction userAction, bool verified)
		{
			var dialogSettings = new DialogSettings()
			{
				Title = GetResString(userAction.NameResourceId),
				Message = verified ? Properties.Resources.ViewUserActionNoRoleToRun : 
					Properties.Resources.ViewUserActionNoRoleAndNoInternetToRun
			};

			view.ShowAcknowledgeDialog(dialogSettings);
		}

		/// <summary>
		/// Runs an action that userActions has already allowed. Board toggles, configuration
		/// changes and online switches report back through their own events, which show the
		/// resulting dialogs.
		/// </summary>
		void HandleRunUserAction(UserAction userAction)
		{
			switch (userAction.Type)
			{
				case UserActionType.LogCANMessages:
					board.StartStopCANMessagesLogging();
					break;

				case UserActionType.LogAllCAN250:
					board.StartStopCANAll250Logging();
					break;

				case UserActionType.LogAllCAN500:					
					board.StartStopCANAll500Logging();
					break;

				case UserActionType.AfrUnit:
					configuration.ChangeAfrUnitType();
					break;

				case UserActionType.PressureUnit:
					configuration.ChangePressureUnitType();
					break;

				case UserActionType.TemperatureUnit:
					configuration.ChangeTemperatureUnitType();
					break;

				case UserActionType.DecimalSeparator:
					configuration.ChangeDecimalSeparatorType();
					break;

				case UserActionType.ReadDTC:
					board.ReadDTCCodes();
					break;

				case UserActionType.ClearDTC:
					board.ClearDTCCodes();
					break;

				case UserActionType.ScanSpeed:
					board.ChangeScanSpeed();
					break;
				
				case UserActionType.OnlineLog:
					onlineLogManager.Switch();
					break;

				case UserActionType.DealerMode:
					board.ChangeDealerMode();
					break;

				case UserActionType.KeepClearedDTC:
					board.ChangeKeepClearedDTC();
					break;

				case UserActionType.LambdaCalibration:
					ViewShowLambdaCalibrationView();
					break;

				case UserActionType.OnlineLocation:
					onlineLocationInquirer.Switch();
					break;

				case UserActionType.StartOnlineLocationWhenAppStarts:
					configuration.ChangeStartOnlineLocationWhenAppStarts();
					break;

				// Action types with no case here only produce a fixed message.
				default:
					view.ShowMessage("Sorry, this action is not implemented yet");
					break;
			}
		}

		void ViewShowLambdaCalibrationView()
		{
			view.ShowLambdaCalibrationView();
		}

		void HandleUserActionsChanged()
		{
			ViewShowUserActions();
		}

		void ViewShowUserActions()
		{
			view.ShowUserActions(userActions.GetUserActionsList());
		}

		void HandleUserChanged()
		{
			ViewSetUserAccountName();
		}

		void HandleExceptionOccurred(string exceptionMessage)
		{
			view.ShowMessage(exceptionMessage);
		}

		void HandleInternetConnectionRequired()
		{
			view.ShowMessage(Properties.Resources.ViewServerPleaseTurnOnInternetConnection);
		}

		void HandleUserSignInRequired()
		{
			view.ShowMessage(Properties.Resources.ViewUserPleaseSignIn);
		}

		void HandleProcessingStopped()
		{
			view.DismissProgressDialog();
		}

		void HandleProcessingProgressed(int progress)
		{
			view.IncrementProgressBy(progress);
		}

		/// <summary>
		/// Title and message arrive as resource names and are resolved here. Board processing, log
		/// moves and sign-in all share this one progress dialog.
		/// </summary>
		void HandleProcessingStarted(string titleName, string messageName, 
			bool indeterminate, int progressMax)
		{
			view.ShowProgressDialog(GetResString(titleName), GetResString(messageName), 
				indeterminate, progressMax);
		}
		
		/// <summary>
		/// Shows an error prefixed with the localized error word. The name is resolved as a
		/// resource when possible.
		/// </summary>
		void HandleErrorOccurred(string messageName)
		{
			var message = GetResString(messageName);
			// A name with no resource, or an empty one, is shown as given. For example, a name
			// that matches no resource is shown as the error prefix, ": " and then that name.
			var nullString = message == null || message == "";
			
			if (nullString)
			{
				message = messageName;
			}

			string title = string.Format("{0}: {1}", Properties.Resources.ViewErrorPrefix, message);
			
			view.ShowMessage(title);
		}
		
		void HandleLogsChanged()
		{
			ViewShowLogs();
		}
		
		/// <summary>
		/// The same value type may be on several banks and on the one-and-only display, and each of
		/// them is animated or stopped. The one-and-only slot is checked first, then every regular
		/// slot.
		/// </summary>
		void HandleEngineValuesAlarmActiveChanged(StatusValueType statusValueType)
		{
			if (banks.IsOneAndOnlyBankSelected &&
			    banks.OneAndOnlyBank.ValueType == statusValueType)
			{
				if (engineValues[statusValueType].AlarmActive)
				{
					// OneAndOnlyBankIndex is -1, the view's slot of the one-and-only display.
					view.StartBankAnimation(banks.OneAndOnlyBankIndex);
				}
				else
				{
					view.StopBankAnimation(banks.OneAndOnlyBankIndex);
				}
			}

			// Loops to the view's bank count and indexes banks.Banks with it, so the collection
			// must hold at least that many banks.
			for (int i = 0; i < view.BanksCount; i++)
			{
				if (!banks.Banks[i].Empty)
				{
					var bankValueType = banks.Banks[i].ValueType;
					
					if (bankValueType == statusValueType)
					{
						if (engineValues[statusValueType].AlarmActive)
						{
							view.StartBankAnimation(i);
						}
						else
						{
							view.StopBankAnimation(i);
						}
					}
				}
			}
		}

		/// <summary>
		/// A bank change can alter both labels and which display is visible, so both are redrawn.
		/// </summary>
		void HandleValuesBanksCollectionChanged()
		{
			ViewSetBanksLabels();
			ViewSetBanksVisibility();
		}

		/// <summary>
		/// A configuration change can alter units, so labels and every gauge and thermometer scale
		/// are redrawn. Individual unit events also show their own acknowledgement dialog.
		/// </summary>
		void HandleConfigurationChanged()
		{
			ViewSetBanksLabels();
			ViewSetGaugesBoundariesBackgroundsAndScales();
			ViewSetTermometersBoundariesAndBackgrounds();
		}

		/// <summary>
		/// Shows or hides the one-and-only display and syncs its alarm animation with the current
		/// alarm state.
		/// </summary>
		void ViewSetBanksVisibility()
		{
			view.SetOneAndOnlyBankVisibility(banks.IsOneAndOnlyBankSelected);
			
			// The chart is cleared on every bank change, so the plot starts over for a newly
			// chosen value.
			view.ResetChart();

			if (banks.IsOneAndOnlyBankSelected)
			{
				if (engineValues[banks.OneAndOnlyBank.ValueType].AlarmActive)
				{
					view.StartBankAnimation(banks.OneAndOnlyBankIndex);
				}
				else
				{
					view.StopBankAnimation(banks.OneAndOnlyBankIndex);
				}
			}
			else
			{
				// The one-and-only display slot, as in SetBankValue and SetBankLabel. Its animation
				// is stopped when that display is hidden.
				view.StopBankAnimation(banks.OneAndOnlyBankIndex);
			}
		}

		void HandleBoardScanSpeedChanged()
		{
			var dialogSettings = new DialogSettings()
			{
				Title = Properties.Resources.ViewBoardChangeFastScanSpeedTitle,
				Message = board.FastScanSpeed ?
					Properties.Resources.ViewUserActionSwitchableOn :
					Properties.Resources.ViewUserActionSwitchableOff
			};

			view.ShowAcknowledgeDialog(dialogSettings);
		}

		/// <summary>
		/// Board connector errors arrive as ready text, unlike board and log errors, and are shown
		/// after a fixed prefix.
		/// </summary>
		void HandleBoardConnectorErrorOccured(string errorMessage)
		{
			var message = string.Format("{0}: {1}", 
				Properties.Resources.ViewConnectionWithBoardErrorOccurred, errorMessage);
			
			view.ShowMessage(message);
		}

		/// <summary>
		/// When the device must be searched for, the user is told and the view starts a Bluetooth
		/// scan.
		/// </summary>
		void HandleBoardConnectorBluetoothScanForDevice()
		{
			view.ShowMessage(Properties.Resources.ViewBluetoothScanForDevice);
			view.ScanBluetoothDevices();
		}

		void HandleBoardConnectorBluetoothIsNotEnabled()
		{
			view.ShowMessage(Properties.Resources.ViewBluetoothIsNotEnabled);
		}

		void HandleBoardConnectorBluetoothIsNotAvailable()
		{
			view.ShowMessage(Properties.Resources.ViewBluetoothIsNotAvailable);
		}

		void HandleBoardDisconnecting()
		{
			view.ShowMessage(Properties.Resources.ViewBoardDisconnecting);
		}

		void HandleBoardConnecting()
		{
			view.ShowMessage(Properties.Resources.ViewBoardConnecting);
		}

		/// <summary>
		/// Mirrors HandleBoardLoggingCANStopped: the animation stops and the logs tab opens to show
		/// the recorded log.
		/// </summary>
		void HandleBoardLoggingEngineStopped()
		{
			ViewStopRecordLogButtonAnimation();
			ViewShowLogsTab();
		}

		void ViewShowLogsTab()
		{
			view.ShowTab(LanraRioActivityTabType.Logs);
		}

		void HandleBoardLoggingEngineStarted()
		{
			ViewStartRecordLogButtonAnimation();
		}

		void ViewStopRecordLogButtonAnimation()
		{
			view.StopRecordLogButtonAnimation();
		}

		void ViewStartRecordLogButtonAnimation()
		{
			view.StartRecordLogButtonAnimation();
		}

		/// <summary>
		/// Runs once per completed status poll and refreshes every live display from
		/// engineStatusInquirer.Values.
		/// </summary>
		void HandleEngineStatusInquirerUpdated()
		{
			// Temperatures
			ViewSetTermometersValues();
			// Pressure - RPM - Throttle - AFR
			ViewSetGaugesValues();
			// Banks
			ViewSetBanksValues();
			ViewSetEcuPowerLabelValueAndColor();
			ViewSetEngineCheckImage();
		}

		/// <summary>
		/// The ECU power label shows the formatted value and the color carried by the value itself.
		/// </summary>
		void ViewSetEcuPowerLabelValueAndColor()
		{
			var ecuPowerValue = engineStatusInquirer.Values[StatusValueType.EcuPower];
			view.SetEcuPowerLabelValueAndColor(ecuPowerValue.ValueFormattedWithUnit, ecuPowerValue.Color);
		}

		/// <summary>
		/// The check-engine image is lit when the DTC value has any text, and is off for null or
		/// empty text.
		/// </summary>
		void ViewSetEngineCheckImage()
		{
			var engineCheckValue = engineStatusInquirer.Values[StatusValueType.DtcCode];
			var textValueNotEmpty = engineCheckValue.TextValue != null && engineCheckValue.TextValue != "";
			
			view.SetEngineCheckImage(textValueNotEmpty);
		}

		void ViewSetDisconnectedEngineCheckImage()
		{
			view.SetEngineCheckImage(false);
		}

		void ViewSetTermometersValues ()
		{
			view.SetTermometerValue(
				LanraRioActivityTermometerType.Engine, 
				engineStatusInquirer.Values[StatusValueType.TempEngine].Value);
			
			view.SetTermometerValue(
				LanraRioActivityTermometerType.Exhaust, 
				engineStatusInquirer.Values[StatusValueType.TempExhaust].Value);
			
			view.SetTermometerValue(
				LanraRioActivityTermometerType.Intake, 
				engineStatusInquirer.Values[StatusValueType.TempIntake].Value);
		}

		void ViewSetGaugesValues ()
		{
			view.SetGaugeValue(
				LanraRioActivityGaugeType.Pressure, 
				engineStatusInquirer.Values[StatusValueType.Pressure].Value);

			view.SetGaugeValue(
				LanraRioActivityGaugeType.Rpm, 
				engineStatusInquirer.Values[StatusValueType.Rpm].Value);

			view.SetGaugeValue(LanraRioActivityGaugeType.Afr, 
				engineStatusInquirer.Values[StatusValueType.Afr].Value);

			view.SetGaugeValue(
				LanraRioActivityGaugeType.Throttle, 
				engineStatusInquirer.Values[StatusValueType.Throttle].Value);
		}

		/// <summary>
		/// In one-and-only mode, only that slot and the chart get new values. The regular banks are
		/// not updated until the mode is left.
		/// </summary>
		void ViewSetBanksValues()
		{
			if (banks.IsOneAndOnlyBankSelected)
			{
				var statusValue = engineStatusInquirer.Values[banks.OneAndOnlyBank.ValueType];

				view.SetBankValue(banks.OneAndOnlyBankIndex, statusValue.ValueFormattedWithUnit);
				view.AddChartValue(statusValue.Value, statusValue.MinimumValue, statusValue.MaximumValue);
			}
			else
			{
				// Empty banks keep whatever text they had. ViewSetBanksLabels blanks their labels.
				for (int i = 0; i < view.BanksCount; i++)
				{
					if (!banks.Banks[i].Empty)
					{
						var valueType = banks.Banks[i].ValueType;
						view.SetBankValue(i, engineStatusInquirer.Values[valueType].ValueFormattedWithUnit);
					}
				}
			}
		}

		/// <summary>
		/// Every regular slot gets either its value's label or the empty string, so a cleared bank
		/// loses its old label.
		/// </summary>
		void ViewSetBanksLabels()
		{
			for (int i = 0; i < view.BanksCount; i++)
			{
				if (!banks.Banks[i].Empty)
				{
					view.SetBankLabel(i, engineStatusInquirer.Values[banks.Banks[i].ValueType].Label);
				}
				else
				{
					view.SetBankLabel(i, "");
				}
			}

			// The one-and-only slot is labelled separately, with its own index.
			if (banks.IsOneAndOnlyBankSelected)
			{
				view.SetBankLabel(banks.OneAndOnlyBankIndex, 
					engineStatusInquirer.Values[banks.OneAndOnlyBank.ValueType].Label);
			}
		}

		/// <summary>
		/// Resets every board-derived display: the ECU label back to "tap to connect", VIN and
		/// engine number blanked, check image off. It then tells the user.
		/// </summary>
		void HandleBoardDisconnected()
		{
			ViewSetDisconnectedEcuPower();

			view.SetVINValue("");
			view.SetEngineNumberValue("");
			ViewSetDisconnectedEngineCheckImage();
			view.ShowMessage(Properties.Resources.ViewBoardDisconnected);
		}

		void ViewSetDisconnectedEcuPower()
		{
			view.SetEcuPowerLabelValueAndColor(
				Properties.Resources.ViewBoardTapToConnect,
			    CyraNor.Color.White);
		}

		/// <summary>
		/// A status from the board tells whether the ECU link is up. The ECU power label is blanked
		/// when it is up, and set to an orange notice otherwise.
		/// </summary>
		void HandleBoardStatusReceived()
		{
			if (board.IsConnectedWithEcu)
			{
				view.SetEcuPowerLabelValueAndColor("", CyraNor.Color.White);
				view.SetVINValue(board.Vin);
				view.SetEngineNumberValue(board.EngineNumber);

				// The check image is set to off here. The next status poll sets it from the DTC
				// value.
				ViewSetDisconnectedEngineCheckImage();
			}
			else
			{
				// Without an ECU link, dealer mode gets its own orange notice instead of the
				// generic "ECU not connected".
				if (board.DealerMode)
				{
					view.SetEcuPowerLabelValueAndColor(Properties.Resources.ViewBoardInDealerMode, 
						CyraNor.Color.Orange);
				}
				else
				{
					view.SetEcuPowerLabelValueAndColor(
						Properties.Resources.ViewBoardEcuNotConnected,
					    CyraNor.Color.Orange);
				}
			}
		}

		void HandleBoardConnected()
		{
			view.ShowMessage(Properties.Resources.ViewBoardConnected);
		}

		/// <summary>
		/// The title is formatted with the program number BoardProgram holds, and the message with
		/// the number the board reports. Confirming calls HandleProgramUpdateConfirmed.
		/// </summary>
		void HandleBoardProgramRequiresUpdate()
		{
			var dialogSettings = new DialogSettings()
			{
				Title = string.Format(Properties.Resources.ViewBoardTransferProgramRequiredTitle,
					BoardProgram.Number.ToString()),
				Message = string.Format(Properties.Resources.ViewBoardTransferProgramRequiredMessage,
					board.ProgramNumber.ToString())
			};

			view.ShowUpdateProgramConfirmDialog(dialogSettings);
		}

		/// <summary>
		/// Picks the background image and range for each gauge from the configured units. A unit
		/// type matching neither branch leaves that gauge as it was.
		/// </summary>
		void ViewSetGaugesBoundariesBackgroundsAndScales()
		{
			if (configuration.AfrUnitType == AfrUnitType.AirFuelRatio)
			{
				view.SetGaugeBackgroundResource(LanraRioActivityGaugeType.Afr, 
				    Resource.Drawable.afr_afr_gauge);
				view.SetGaugeMinimumValue(LanraRioActivityGaugeType.Afr, 10f);
				view.SetGaugeMaximumValue(LanraRioActivityGaugeType.Afr, 20f);
			}
			else if (configuration.AfrUnitType == AfrUnitType.Lambda)
			{
				view.SetGaugeBackgroundResource(LanraRioActivityGaugeType.Afr, 
				    Resource.Drawable.lambda_lambda_gauge);
				view.SetGaugeMinimumValue(LanraRioActivityGaugeType.Afr, 0.64f);
				view.SetGaugeMaximumValue(LanraRioActivityGaugeType.Afr, 1.36f);
			}
			
			// kPa uses a range of 0 to 25 with a value scale of 10; PSI uses -15 to 22 with a
			// scale of 1.
			if (configuration.PressureUnitType == PressureUnitType.KPa)
			{
				view.SetGaugeBackgroundResource(LanraRioActivityGaugeType.Pressure, 
				    Resource.Drawable.pres_kpa_gauge);
				view.SetGaugeMinimumValue(LanraRioActivityGaugeType.Pressure, 0);
				view.SetGaugeMaximumValue(LanraRioActivityGaugeType.Pressure, 25);
				view.SetGaugeValueScale(LanraRioActivityGaugeType.Pressure, 10);
			}
			else if (configuration.PressureUnitType == PressureUnitType.PSI)
			{
				view.SetGaugeBackgroundResource(LanraRioActivityGaugeType.Pressure, 
				    Resource.Drawable.pres_psi_gauge);
				view.SetGaugeMinimumValue(LanraRioActivityGaugeType.Pressure, -15);
				view.SetGaugeMaximumValue(LanraRioActivityGaugeType.Pressure, 22);
				view.SetGaugeValueScale(LanraRioActivityGaugeType.Pressure, 1);
			}
		}

		/// <summary>
		/// Sets each thermometer's background and range for the configured temperature unit. Any
		/// other unit type leaves them unchanged.
		/// </summary>
		void ViewSetTermometersBoundariesAndBackgrounds()
		{
			if (configuration.TemperatureUnitType == TemperatureUnitType.Celsius)
			{
				view.SetTermometerBackgroundBitmap(
					LanraRioActivityTermometerType.Engine, 
					Resource.Drawable.therm_c_engine_temp);
				
				view.SetTermometerMinimumValue(
					LanraRioActivityTermometerType.Engine, -10);
				
				view.SetTermometerMaximumValue(
					LanraRioActivityTermometerType.Engine, 120);
				
				
				view.SetTermometerBackgroundBitmap(
					LanraRioActivityTermometerType.Exhaust, 
					Resource.Drawable.therm_c_exhaust_temp);
				
				view.SetTermometerMinimumValue(
					LanraRioActivityTermometerType.Exhaust, -10);
				
				view.SetTermometerMaximumValue(
					LanraRioActivityTermometerType.Exhaust, 140);
				
				
				view.SetTermometerBackgroundBitmap(
					LanraRioActivityTermometerType.Intake, 
					Resource.Drawable.therm_c_intake_temp);
				
				view.SetTermometerMinimumValue(
					LanraRioActivityTermometerType.Intake, -10);
				
				view.SetTermometerMaximumValue(
					LanraRioActivityTermometerType.Intake, 100);
			}
			else if (configuration.TemperatureUnitType == TemperatureUnitType.Fahrenheit)
			{
				// The Fahrenheit bounds are the Celsius ones converted: -10 °C is 14 °F, 120 °C is
				// 248 °F, 140 °C is 284 °F and 100 °C is 212 °F.
				view.SetTermometerBackgroundBitmap(
					LanraRioActivityTermometerType.Engine, 
					Resource.Drawable.therm_f_engine_temp);
				
				view.SetTermometerMinimumValue(
					LanraRioActivityTermometerType.Engine, 14);
				
				view.SetTermometerMaximumValue(
					LanraRioActivityTermometerType.Engine, 248);
				
				
				view.SetTermometerBackgroundBitmap(
					LanraRioActivityTermometerType.Exhaust, 
					Resource.Drawable.therm_f_exhaust_temp);
				
				view.SetTermometerMinimumValue(
					LanraRioActivityTermometerType.Exhaust, 14);
				
				view.SetTermometerMaximumValue(
					LanraRioActivityTermometerType.Exhaust, 284);
				
				
				view.SetTermometerBackgroundBitmap(
					LanraRioActivityTermometerType.Intake, 
					Resource.Drawable.therm_f_intake_temp);
				
				view.SetTermometerMinimumValue(
					LanraRioActivityTermometerType.Intake, 14);
				
				view.SetTermometerMaximumValue(
					LanraRioActivityTermometerType.Intake, 212);
			}
		}

		#endregion

		#region Create controllers for child activities

		/// <summary>
		/// Gives the alarm activity the status value object for the type shown on the given bank,
		/// so it works on the same object the displays read.
		/// </summary>
		public ValueAlarmController CreateValueAlarmController(ValueAlarmActivity activity, int bankIndex)
		{
			return new ValueAlarmController(activity, 
				engineStatusInquirer.Values[banks.GetValueType(bankIndex)]);
		}

		/// <summary>
		/// The lambda calibration activity gets the shared configuration itself, not a copy of its
		/// values.
		/// </summary>
		public LambdaCalibrationController CreateLambdaCalibrationController(LambdaCalibrationActivity activity)
		{
			return new LambdaCalibrationController(activity, configuration);
		}

		/// <summary>
		/// Uses GetLogWithValues rather than GetLog, so the chart controller gets the log together
		/// with its recorded values.
		/// </summary>
		public AfrChartController CreateAfrChartController(AfrChartActivity activity, int logIndex)
		{
			return new AfrChartController(activity, logs.GetLogWithValues(logIndex));
		}

		void ViewShowLogs()
		{
			view.ShowLogsList(logs.GetLogs());
		}

		public SignInController CreateSignInController(SignInActivity activity)
		{
			return new SignInController(activity, userManager);
		}

		public RegisterController CreateRegisterController(RegisterActivity activity)
		{
			return new RegisterController(activity, userManager);
		}

		/// <summary>
		/// The notes controller gets the collection and the selected log, so notes apply to the log
		/// later uploaded from HandleLogCommandSelected.
		/// </summary>
		public LogNotesController CreateLogNotesController(LogNotesActivity activity, int selectedLogIndex)
		{
			return new LogNotesController(activity, logs, logs.GetLog(selectedLogIndex));
		}
		
		#endregion
	}
}
