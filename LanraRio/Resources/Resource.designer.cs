#pragma warning disable 1591
// Android resource ids of the app (Xamarin's Resource class); each id has its file or entry under
// Resources/.

namespace LanraRio
{
	public partial class Resource
	{
		public partial class Animation
		{
			public const int blink_animation = 2130968576;
			public const int click_animation = 2130968577;
		}

		public partial class Drawable
		{
			public const int action = 2130837504;
			public const int afr_afr_gauge = 2130837505;
			public const int chat = 2130837506;
			public const int earth = 2130837507;
			public const int instruments = 2130837508;
			public const int lambda_lambda_gauge = 2130837509;
			public const int log = 2130837510;
			public const int off_image = 2130837511;
			public const int on_image = 2130837512;
			public const int pin = 2130837513;
			public const int pin_friend = 2130837514;
			public const int pres_kpa_gauge = 2130837515;
			public const int pres_psi_gauge = 2130837516;
			public const int recording_off_image = 2130837517;
			public const int recording_on_image = 2130837518;
			public const int therm_c_engine_temp = 2130837519;
			public const int therm_c_exhaust_temp = 2130837520;
			public const int therm_c_intake_temp = 2130837521;
			public const int therm_f_engine_temp = 2130837522;
			public const int therm_f_exhaust_temp = 2130837523;
			public const int therm_f_intake_temp = 2130837524;
		}

		public partial class Id
		{
			public const int actionsLayout = 2131165184;
			public const int actionsListView = 2131165185;
			public const int afrChart = 2131165257;
			public const int alarmMaxValue = 2131165186;
			public const int alarmMinValue = 2131165187;
			public const int alarmName = 2131165188;
			public const int alarmScale = 2131165189;
			public const int alarmValue = 2131165190;
			public const int bankLabel0 = 2131165191;
			public const int bankLabel1 = 2131165192;
			public const int bankLabel2 = 2131165193;
			public const int bankLabel3 = 2131165194;
			public const int bankLabel4 = 2131165195;
			public const int bankLabel5 = 2131165196;
			public const int bankLabel6 = 2131165197;
			public const int bankLabel7 = 2131165198;
			public const int bankLayout0 = 2131165199;
			public const int bankLayout1 = 2131165200;
			public const int bankLayout2 = 2131165201;
			public const int bankLayout3 = 2131165202;
			public const int bankLayout4 = 2131165203;
			public const int bankLayout5 = 2131165204;
			public const int bankLayout6 = 2131165205;
			public const int bankLayout7 = 2131165206;
			public const int bankValue0 = 2131165207;
			public const int bankValue1 = 2131165208;
			public const int bankValue2 = 2131165209;
			public const int bankValue3 = 2131165210;
			public const int bankValue4 = 2131165211;
			public const int bankValue5 = 2131165212;
			public const int bankValue6 = 2131165213;
			public const int bankValue7 = 2131165214;
			public const int cancelAlarmButton = 2131165215;
			public const int cancelLambdaCalibrationButton = 2131165256;
			public const int chart = 2131165216;
			public const int chatLayout = 2131165217;
			public const int chatMessagesListView = 2131165218;
			public const int chatRecipientsSpinner = 2131165219;
			public const int chatSendMessageButton = 2131165220;
			public const int chatSendMessageEditText = 2131165221;
			public const int closeButton = 2131165222;
			public const int connectionStatusTextsLinearLayout = 2131165223;
			public const int ecuPower = 2131165224;
			public const int engineCheck = 2131165225;
			public const int engineNumberValue = 2131165226;
			public const int gaugeAfr = 2131165227;
			public const int gaugePressure = 2131165228;
			public const int gaugeRpm = 2131165229;
			public const int gaugesLayout = 2131165230;
			public const int gaugesLinearLayout = 2131165231;
			public const int gaugeThrottle = 2131165232;
			public const int lambdaCalibrationA = 2131165253;
			public const int lambdaCalibrationB = 2131165254;
			public const int logNotes = 2131165266;
			public const int logsLayout = 2131165233;
			public const int logsListView = 2131165234;
			public const int logStartStopButtonRec = 2131165235;
			public const int mapLayout = 2131165236;
			public const int maploaction = 2131165237;
			public const int oneAndOnlyBankLabel = 2131165238;
			public const int oneAndOnlyBankValue = 2131165239;
			public const int oneAndOnlyValueBankLayout = 2131165240;
			public const int password = 2131165259;
			public const int recordLogButton = 2131165241;
			public const int registerButton = 2131165262;
			public const int registerPassword = 2131165264;
			public const int registerUserButton = 2131165265;
			public const int registerUserName = 2131165263;
			public const int saveAlarmButton = 2131165242;
			public const int saveLambdaCalibrationButton = 2131165255;
			public const int saveLogNotesButton = 2131165267;
			public const int savePassword = 2131165260;
			public const int signInButton = 2131165261;
			public const int tabhost = 2131165243;
			public const int tempEngine = 2131165244;
			public const int tempExhaust = 2131165245;
			public const int tempIntake = 2131165246;
			public const int termosLinearLayout = 2131165247;
			public const int threeOutOfFourLinesBankLayout = 2131165248;
			public const int twoLinesBankLayout = 2131165249;
			public const int userAccount = 2131165250;
			public const int userName = 2131165258;
			public const int valuesLayout = 2131165251;
			public const int vinValue = 2131165252;
		}

		public partial class Layout
		{
			public const int afrChartLayout = 2130903043;
			public const int lambdaCalibrationLayout = 2130903042;
			public const int LanraRioLayout = 2130903040;
			public const int logNotesLayout = 2130903046;
			public const int registerLayout = 2130903045;
			public const int signInLayout = 2130903044;
			public const int valueAlarmLayout = 2130903041;
		}

		public partial class String
		{
			public const int app_name = 2131034112;
			public const int cancel = 2131034114;
			public const int register = 2131034119;
			public const int save = 2131034115;
			public const int save_password = 2131034117;
			public const int send = 2131034116;
			public const int server_address = 2131034113;
			public const int sign_in = 2131034118;
		}
	}
}
