//------------------------------------------------------------------------------
// Strongly typed access to Resources.resx: one property for each string that the code reads
// by name. Strings read by a name built at run time are reached through ResourceManager.
//------------------------------------------------------------------------------

namespace CyraNor.Properties {
	using System.Globalization;
	using System.Resources;

	public class Resources {
		static ResourceManager resourceMan;
		static CultureInfo resourceCulture;

		public static ResourceManager ResourceManager {
			get { return resourceMan ?? (resourceMan = new ResourceManager("CyraNor.Properties.Resources", typeof(Resources).Assembly)); }
		}

		public static string ViewBankCommandChangeValueType => ResourceManager.GetString(nameof(ViewBankCommandChangeValueType), resourceCulture);
		public static string ViewBankCommandSetAlarm => ResourceManager.GetString(nameof(ViewBankCommandSetAlarm), resourceCulture);
		public static string ViewBankCommandShowAsOneAndOnly => ResourceManager.GetString(nameof(ViewBankCommandShowAsOneAndOnly), resourceCulture);
		public static string ViewBankCommandShowOtherValues => ResourceManager.GetString(nameof(ViewBankCommandShowOtherValues), resourceCulture);
		public static string ViewBankCommandsTitle => ResourceManager.GetString(nameof(ViewBankCommandsTitle), resourceCulture);
		public static string ViewBankValuesTypesSelectionTitle => ResourceManager.GetString(nameof(ViewBankValuesTypesSelectionTitle), resourceCulture);
		public static string ViewBluetoothIsNotAvailable => ResourceManager.GetString(nameof(ViewBluetoothIsNotAvailable), resourceCulture);
		public static string ViewBluetoothIsNotEnabled => ResourceManager.GetString(nameof(ViewBluetoothIsNotEnabled), resourceCulture);
		public static string ViewBluetoothScanForDevice => ResourceManager.GetString(nameof(ViewBluetoothScanForDevice), resourceCulture);
		public static string ViewBoardChangeDealerModeTitle => ResourceManager.GetString(nameof(ViewBoardChangeDealerModeTitle), resourceCulture);
		public static string ViewBoardChangeFastScanSpeedTitle => ResourceManager.GetString(nameof(ViewBoardChangeFastScanSpeedTitle), resourceCulture);
		public static string ViewBoardChangeKeepClearedDTCTitle => ResourceManager.GetString(nameof(ViewBoardChangeKeepClearedDTCTitle), resourceCulture);
		public static string ViewBoardClearDTCCodesMessage => ResourceManager.GetString(nameof(ViewBoardClearDTCCodesMessage), resourceCulture);
		public static string ViewBoardClearDTCCodesTitle => ResourceManager.GetString(nameof(ViewBoardClearDTCCodesTitle), resourceCulture);
		public static string ViewBoardConnectTitle => ResourceManager.GetString(nameof(ViewBoardConnectTitle), resourceCulture);
		public static string ViewBoardConnected => ResourceManager.GetString(nameof(ViewBoardConnected), resourceCulture);
		public static string ViewBoardConnecting => ResourceManager.GetString(nameof(ViewBoardConnecting), resourceCulture);
		public static string ViewBoardDisconnected => ResourceManager.GetString(nameof(ViewBoardDisconnected), resourceCulture);
		public static string ViewBoardDisconnecting => ResourceManager.GetString(nameof(ViewBoardDisconnecting), resourceCulture);
		public static string ViewBoardEcuNotConnected => ResourceManager.GetString(nameof(ViewBoardEcuNotConnected), resourceCulture);
		public static string ViewBoardInDealerMode => ResourceManager.GetString(nameof(ViewBoardInDealerMode), resourceCulture);
		public static string ViewBoardReadDTCCodesListTitle => ResourceManager.GetString(nameof(ViewBoardReadDTCCodesListTitle), resourceCulture);
		public static string ViewBoardTapToConnect => ResourceManager.GetString(nameof(ViewBoardTapToConnect), resourceCulture);
		public static string ViewBoardTransferProgramRequiredMessage => ResourceManager.GetString(nameof(ViewBoardTransferProgramRequiredMessage), resourceCulture);
		public static string ViewBoardTransferProgramRequiredTitle => ResourceManager.GetString(nameof(ViewBoardTransferProgramRequiredTitle), resourceCulture);
		public static string ViewBoardTransferProgramUpdateErrorMessage => ResourceManager.GetString(nameof(ViewBoardTransferProgramUpdateErrorMessage), resourceCulture);
		public static string ViewBoardTransferProgramUpdateErrorTitle => ResourceManager.GetString(nameof(ViewBoardTransferProgramUpdateErrorTitle), resourceCulture);
		public static string ViewBoardTransferProgramUpdatedMessage => ResourceManager.GetString(nameof(ViewBoardTransferProgramUpdatedMessage), resourceCulture);
		public static string ViewBoardTransferProgramUpdatedTitle => ResourceManager.GetString(nameof(ViewBoardTransferProgramUpdatedTitle), resourceCulture);
		public static string ViewChatNewMessageReceived => ResourceManager.GetString(nameof(ViewChatNewMessageReceived), resourceCulture);
		public static string ViewChatRecipientOnlineMarker => ResourceManager.GetString(nameof(ViewChatRecipientOnlineMarker), resourceCulture);
		public static string ViewCloseMessage => ResourceManager.GetString(nameof(ViewCloseMessage), resourceCulture);
		public static string ViewCloseTitle => ResourceManager.GetString(nameof(ViewCloseTitle), resourceCulture);
		public static string ViewConnectionWithBoardErrorOccurred => ResourceManager.GetString(nameof(ViewConnectionWithBoardErrorOccurred), resourceCulture);
		public static string ViewConnectionWithServerFailedError => ResourceManager.GetString(nameof(ViewConnectionWithServerFailedError), resourceCulture);
		public static string ViewDialogCancel => ResourceManager.GetString(nameof(ViewDialogCancel), resourceCulture);
		public static string ViewDialogOk => ResourceManager.GetString(nameof(ViewDialogOk), resourceCulture);
		public static string ViewErrorPrefix => ResourceManager.GetString(nameof(ViewErrorPrefix), resourceCulture);
		public static string ViewLambdaCalibrationNotANumber => ResourceManager.GetString(nameof(ViewLambdaCalibrationNotANumber), resourceCulture);
		public static string ViewLogCommandAddNotesBeforeUpload => ResourceManager.GetString(nameof(ViewLogCommandAddNotesBeforeUpload), resourceCulture);
		public static string ViewLogCommandDelete => ResourceManager.GetString(nameof(ViewLogCommandDelete), resourceCulture);
		public static string ViewLogCommandDeleteConfirmMessage => ResourceManager.GetString(nameof(ViewLogCommandDeleteConfirmMessage), resourceCulture);
		public static string ViewLogCommandDeleteConfirmTitle => ResourceManager.GetString(nameof(ViewLogCommandDeleteConfirmTitle), resourceCulture);
		public static string ViewLogCommandGetFromBoard => ResourceManager.GetString(nameof(ViewLogCommandGetFromBoard), resourceCulture);
		public static string ViewLogCommandSaveAsCsvFile => ResourceManager.GetString(nameof(ViewLogCommandSaveAsCsvFile), resourceCulture);
		public static string ViewLogCommandSaveAsCsvFileSuccess => ResourceManager.GetString(nameof(ViewLogCommandSaveAsCsvFileSuccess), resourceCulture);
		public static string ViewLogCommandShowAfrChart => ResourceManager.GetString(nameof(ViewLogCommandShowAfrChart), resourceCulture);
		public static string ViewLogCommandUploadToServer => ResourceManager.GetString(nameof(ViewLogCommandUploadToServer), resourceCulture);
		public static string ViewLogCommandsTitle => ResourceManager.GetString(nameof(ViewLogCommandsTitle), resourceCulture);
		public static string ViewLogReadyToUploadToServer => ResourceManager.GetString(nameof(ViewLogReadyToUploadToServer), resourceCulture);
		public static string ViewLogUploadedToServer => ResourceManager.GetString(nameof(ViewLogUploadedToServer), resourceCulture);
		public static string ViewMapUserInfoChatButton => ResourceManager.GetString(nameof(ViewMapUserInfoChatButton), resourceCulture);
		public static string ViewMapUserInfoMessage => ResourceManager.GetString(nameof(ViewMapUserInfoMessage), resourceCulture);
		public static string ViewMapUserInfoTitle => ResourceManager.GetString(nameof(ViewMapUserInfoTitle), resourceCulture);
		public static string ViewOldBoardDetectedMessage => ResourceManager.GetString(nameof(ViewOldBoardDetectedMessage), resourceCulture);
		public static string ViewOldBoardDetectedTitle => ResourceManager.GetString(nameof(ViewOldBoardDetectedTitle), resourceCulture);
		public static string ViewOnlineLocationInquirerFailedNoInternetMessage => ResourceManager.GetString(nameof(ViewOnlineLocationInquirerFailedNoInternetMessage), resourceCulture);
		public static string ViewOnlineLocationInquirerFailedNoProviderMessage => ResourceManager.GetString(nameof(ViewOnlineLocationInquirerFailedNoProviderMessage), resourceCulture);
		public static string ViewOnlineLocationInquirerFailedNoRoleMessage => ResourceManager.GetString(nameof(ViewOnlineLocationInquirerFailedNoRoleMessage), resourceCulture);
		public static string ViewOnlineLocationInquirerFailedTitle => ResourceManager.GetString(nameof(ViewOnlineLocationInquirerFailedTitle), resourceCulture);
		public static string ViewOnlineLogChangedTitle => ResourceManager.GetString(nameof(ViewOnlineLogChangedTitle), resourceCulture);
		public static string ViewOnlineLogErrorTitle => ResourceManager.GetString(nameof(ViewOnlineLogErrorTitle), resourceCulture);
		public static string ViewRegisterDone => ResourceManager.GetString(nameof(ViewRegisterDone), resourceCulture);
		public static string ViewServerPleaseTurnOnInternetConnection => ResourceManager.GetString(nameof(ViewServerPleaseTurnOnInternetConnection), resourceCulture);
		public static string ViewUserAccountSignIn => ResourceManager.GetString(nameof(ViewUserAccountSignIn), resourceCulture);
		public static string ViewUserActionAfrUnitChanged => ResourceManager.GetString(nameof(ViewUserActionAfrUnitChanged), resourceCulture);
		public static string ViewUserActionConfigurationLambdaCalibrationChanged => ResourceManager.GetString(nameof(ViewUserActionConfigurationLambdaCalibrationChanged), resourceCulture);
		public static string ViewUserActionDecimalSeparatorChanged => ResourceManager.GetString(nameof(ViewUserActionDecimalSeparatorChanged), resourceCulture);
		public static string ViewUserActionNoRoleAndNoInternetToRun => ResourceManager.GetString(nameof(ViewUserActionNoRoleAndNoInternetToRun), resourceCulture);
		public static string ViewUserActionNoRoleToRun => ResourceManager.GetString(nameof(ViewUserActionNoRoleToRun), resourceCulture);
		public static string ViewUserActionPressureUnitChanged => ResourceManager.GetString(nameof(ViewUserActionPressureUnitChanged), resourceCulture);
		public static string ViewUserActionSwitchableOff => ResourceManager.GetString(nameof(ViewUserActionSwitchableOff), resourceCulture);
		public static string ViewUserActionSwitchableOn => ResourceManager.GetString(nameof(ViewUserActionSwitchableOn), resourceCulture);
		public static string ViewUserActionTemperatureUnitChanged => ResourceManager.GetString(nameof(ViewUserActionTemperatureUnitChanged), resourceCulture);
		public static string ViewUserPleaseSignIn => ResourceManager.GetString(nameof(ViewUserPleaseSignIn), resourceCulture);
		public static string ViewUserSignInMessage => ResourceManager.GetString(nameof(ViewUserSignInMessage), resourceCulture);
		public static string ViewUserSignInTitle => ResourceManager.GetString(nameof(ViewUserSignInTitle), resourceCulture);
		public static string ViewValueAlarmTitle => ResourceManager.GetString(nameof(ViewValueAlarmTitle), resourceCulture);
	}
}
