/*
 * Declares the contract between the main screen and its controller. The screen raises events for
 * user actions, many of them carrying list positions, and the controller pushes values, labels,
 * lists and dialogs back through the setters and Show methods. A position in an event indexes into
 * a list the controller handed out, so both sides must keep the same order.
 */
using System;
using System.Collections.Generic;
using CyraNor;

namespace LanraRio
{
	/// <summary>
	/// What the controller sees of the main screen: its events and the members that show the model.
	/// </summary>
	public interface ILanraRioActivity
	{
		event Action Started;
		event Action Stopped;
		event Action RecordLogButtonClicked;
		event Action ProgramUpdateConfirmed;
		event Action ProgramUpdatedAcknowledged;
		event Action EcuPowerClicked;
		event Action CloseButtonClicked;
		event Action CloseConfirmed;
		event Action<string, string> ChatSendButtonClicked;
		event Action<CyraNor.Message> ChatMessageClicked;
		event Action UserAccountNameClicked;
		/// <summary>
		/// The selected position means a different command for each log state: position 1 is Delete
		/// for a board log, UploadToServer for an engine log on the phone not yet uploaded, and
		/// ShowAfrChart for an uploaded one.
		/// </summary>
		event Action<int, int> LogCommandSelected;
		/// <summary>
		/// The index only holds against the list LogsCollection.GetLogs last built, which has the
		/// board's logs first and then the phone's.
		/// </summary>
		event Action<int> LogClicked;
		event Action<int> DeleteLogConfirmed;
		event Action<int, int> UserActionChildSelected;
		event Action<int> UserActionClicked;
		event Action TermometersLinearLayoutClicked;
		event Action GaugesLinearLayoutClicked;
		event Action<int> BankClicked;
		/// <summary>
		/// The command position follows BankCommandType: 0 sets the alarm, 1 changes the value type
		/// and 2 changes the one-and-only display.
		/// </summary>
		event Action<int, int> BankCommandSelected;
		event Action<int, int> BankValueTypeSelected;
		event Action<int, float> BankValueAlarmViewSaveButtonClicked;
		event Action<string> MapUserClicked;
		event Action<string> MapUserChatClicked;
		event Action SignInViewFinishedOk;
		event Action MapTabSelected;
		void SetMapMyLocationButtonVisibility(bool visible);
		void ShowMessage(string message);
		void ScanBluetoothDevices();
		int BanksCount { get; }
		void SetBankValue(int bankIndex, string valueFormatted);
		void SetBankLabel(int bankIndex, string label);
		void SetTermometerValue(LanraRioActivityTermometerType termometerType, float value);
		void SetTermometerBackgroundBitmap(LanraRioActivityTermometerType termometerType, int resourceId);
		void SetTermometerMinimumValue(LanraRioActivityTermometerType termometerType, float minimumValue);
		void SetTermometerMaximumValue(LanraRioActivityTermometerType termometerType, float maximumValue);
		/// <summary>
		/// GaugeView divides the value by its ValueScale before placing the needle but prints the
		/// raw value. With value 3000, scale 1000, minimum 0 and maximum 8, the needle sits at 3/8
		/// of the sweep, at 236.25 degrees.
		/// </summary>
		void SetGaugeValue(LanraRioActivityGaugeType gaugeType, float value);
		/// <summary>
		/// A value outside the bounds pins the needle to the nearer end. With equal bounds, a value
		/// at or below them sits at the minimum and one above sits at the maximum.
		/// </summary>
		void SetGaugeMinimumValue(LanraRioActivityGaugeType gaugeType, float minimumValue);
		void SetGaugeMaximumValue(LanraRioActivityGaugeType gaugeType, float maximumValue);
		void SetGaugeBackgroundResource(LanraRioActivityGaugeType gaugeType, int gaugeBitmapResourceId);
		void SetGaugeValueScale(LanraRioActivityGaugeType gaugeType, int valueScale);
		/// <summary>
		/// The list order must follow BankCommandType so the selected position maps back to the
		/// right command.
		/// </summary>
		void ShowBankCommands(string commandsTitle, string[] commandsList);
		void ShowBankValuesTypesSelection(string selectionTitle, string[] valuesTypesList);
		void SetOneAndOnlyBankVisibility(bool oneAndOnlyVisible);
		void AddChartValue(float value, float minValue, float maxValue);
		void ResetChart();
		void ShowValueAlarmView();
		void ShowLambdaCalibrationView();
		void StartBankAnimation(int bankIndex);
		void StopBankAnimation(int bankIndex);
		void ShowLogsList(List<Log> logsList);
		void ShowLogCommands(string logsCommandsTitle, string[] commandsList);
		void ShowDeleteLogConfirmDialog(DialogSettings dialogSettings);
		/// <summary>
		/// The arguments have the same shape as LogsCollection.MoveLogStarted, whose maximum is the
		/// board's chunk count for the log.
		/// </summary>
		void ShowProgressDialog(string title, string message, bool indeterminate, int maxProgress);
		void IncrementProgressBy(int progress);
		void DismissProgressDialog();
		void ShowTab(LanraRioActivityTabType tabType);
		void StartRecordLogButtonAnimation();
		void StopRecordLogButtonAnimation();
		void SetEcuPowerLabelValueAndColor(string ecuPowerValueFormatted, CyraNor.Color ecuPowerColor);
		void SetVINValue(string vinValueFormatted);
		void SetEngineNumberValue(string engineNumberValueFromatted);
		void ShowUserActions(List<UserAction> userActionsList);
		void ShowAcknowledgeDialog(DialogSettings dialogSettings);
		void ShowUpdateProgramConfirmDialog(DialogSettings dialogSetting);
		void ShowAcknowledgeProgramUpdatedDialog(DialogSettings dialogSettings);
		void ShowUserActionChildren(string userActionChildrenTitle, List<UserAction> userActionChildrenList);
		void SetUserAccountName(string username);
		void ShowSignInView();
		void ShowDTCCodesList(string dtcCodesTitle, List<DTCCode> dtcCodesList);
		void Kill();
		void ShowCloseConfirmDialog(DialogSettings dialogSetting);
		void SetEngineCheckImage(bool on);
		void ShowAfrChart();
		void ShowAddLogNoteView();
		void ShowDialogWithLocationSourceSettings(DialogSettings dialogSetting);
		void ClearAllMapLocations();
		void SetUserLocationOnMap(RemoteDevice remoteDevice);
		void UpdateChatMessages(List<CyraNor.Message> messagesList);
		void UpdateChatRecipients(List<Recipient> recipientsList);
		void SetChatStatus(bool enabled);
		void ShowNewChatMessagesReceived(int messagesCount);
		void ClearChatMessageContent();
		void SetChatRecipient(string username);
		void ShowMapUserInfoDialog(DialogSettings dialogSettings);
		void NavigateToMapLocation(RemoteDevice remoteDevice);
		void PlaySoundNotification();
	}
}
