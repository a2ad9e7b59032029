/*
 * Runs the app's jobs end to end through Host commands. A test may set PHONE_* environment
 * variables, start a BoardStandIn and register it as the paired device, and launch the app. It
 * then sends tap, type, choose and similar commands and waits until the screen dump plus
 * everything Host printed contains the expected texts. Output is gathered by the Host.Printed
 * handler hooked in the constructor and emptied on every Launch, so a wait only matches output of
 * the current launch. Dispose backs the app out, stops the board and removes the variables; the
 * shared "Phone" collection keeps these tests from running in parallel with BoardTests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Android.App;
using CyraNor;
using LanraRioBoard;
using Xunit;

namespace LanraRio.Tests
{
	/// <summary>
	/// The jobs of the app, done like a user on the stand-in phone: the real LanraRioActivity and its
	/// Controller, with the board stand-in on a free port and the server stand-in.
	/// </summary>
	[Collection("Phone")]
	public class AppTests : IDisposable
	{
		/// <summary>
		/// Vin is the VIN row text expected after connecting. LiveEcuPower is the tail of a screen
		/// line whose quoted text ends in " V" and is followed by a color. The tests take it as the
		/// sign that live values have arrived, unlike the "Tap to connect" or "ECU not connected"
		/// texts.
		/// </summary>
		const string Vin = "vinValue \"VSSZZZ6JZ9R012345\"", LiveEcuPower = " V\" color";
		/// <summary>
		/// Each test instance gets its own empty directory, handed to the app through PHONE_DATA;
		/// tests read the app's exports and shared preferences from it, and relaunches within one
		/// test keep what the app stored there.
		/// </summary>
		readonly string phoneData = Directory.CreateTempSubdirectory("phone").FullName;
		/// <summary>
		/// Filled from Host.Printed and read by Seen; every access takes a lock on the list.
		/// </summary>
		readonly List<string> printed = new List<string>();
		/// <summary>
		/// Null until StartBoard runs, so Dispose and StartBoard use the null-conditional call
		/// before stopping it.
		/// </summary>
		BoardStandIn board;

		public AppTests()
		{
			// The server is set up before any launch, since the sign-in, chat, map and upload
			// tests talk to ServerStandIn.Server.
			ServerStandIn.Ensure();
			Environment.SetEnvironmentVariable("PHONE_DATA", phoneData);
			// Hooked once per instance and unhooked in Dispose, so one test's output is not added
			// to another test's list.
			Host.Printed += Print;
		}

		void Print(string text)
		{
			lock (printed) printed.Add(text);
		}

		/// <summary>
		/// Closes the app as a user would (dialogs, then the screens), so its controller lets the board go.
		/// </summary>
		public void Dispose()
		{
			// At most eight rounds, ending early once the app has ended or the first screen line
			// reads "(home screen)". Each round answers the topmost screen: "cancel" when a cancel
			// button shows, "ok" for any other dialog, otherwise "back". The cap stops a screen
			// that never closes from looping forever.
			for (int i = 0; i < 8 && !Host.IsEnded && Seen().Split('\n')[0] != "(home screen)"; i++)
			{
				var screen = string.Join("\n", Host.Screen());
				Host.Execute(screen.Contains(" cancel \"") ? "cancel" : screen.Contains("dialog buttons") ? "ok" : "back");
			}
			Host.Printed -= Print;
			board?.Stop();
			// Passing null to SetEnvironmentVariable deletes the variable, so the next test starts
			// without these phone settings.
			foreach (var name in new[] { "PHONE_DATA", "PHONE_PAIRED", "PHONE_BLUETOOTH", "PHONE_LOCATION", "PHONE_NETWORK" })
			{
				Environment.SetEnvironmentVariable(name, null);
			}
		}

		void StartBoard(params string[] args)
		{
			// A running board is stopped first so only one board listens for the app.
			board?.Stop();
			board = BoardStandIn.Start(0, BoardOptions.Parse(args));
			Environment.SetEnvironmentVariable("PHONE_PAIRED", "LanraRio=127.0.0.1:" + board.Port);
		}

		void Launch()
		{
			// Cleared before Host.Start so toasts and dialogs from an earlier launch cannot
			// satisfy the next WaitFor.
			lock (printed) printed.Clear();
			Host.Start(typeof(Resource).Assembly);
		}

		static void Do(params string[] commands)
		{
			// Results of Host.Execute are dropped; checks go through Seen, WaitFor or Host.Screen
			// afterwards.
			foreach (var command in commands) Host.Execute(command);
		}

		string Seen()
		{
			// The screen dump comes first, then every printed line; Dispose relies on the first
			// line being the current screen's heading.
			var screen = string.Join("\n", Host.Screen());
			lock (printed) return screen + "\n" + string.Join("\n", printed);
		}

		void WaitFor(params string[] texts)
		{
			// Polls up to 100 times at 100 ms, about ten seconds, stopping as soon as all texts
			// appear.
			for (int i = 0; i < 100 && !texts.All(Seen().Contains); i++) Thread.Sleep(100);
			var seen = Seen();
			// The failure message lists only the missing texts, followed by everything seen, to
			// show what was there instead.
			Assert.True(texts.All(seen.Contains), "Missing " + string.Join(" | ", texts.Where(t => !seen.Contains(t))) + " in:\n" + seen);
		}

		/// <summary>
		/// The number of the first row of a list (or of the dialog) showing the text.
		/// </summary>
		int Row(string list, string text)
		{
			WaitFor(text);
			// Builds a pattern such as actionsListView (\d+): [^\n]*"Configuration" and returns
			// the first captured number, 7 for the line actionsListView 7: "Configuration". If the
			// text appears only outside such a row, the match fails and int.Parse throws on the
			// empty group.
			return int.Parse(Regex.Match(Seen(), Regex.Escape(list) + @" (\d+): [^\n]*" + Regex.Escape(text)).Groups[1].Value);
		}

		void Choose(string item)
		{
			// The item is wrapped in quotes to match a dialog row's text exactly; for example,
			// "RPM" picks the dialog row showing "RPM".
			Do("choose " + Row("dialog", "\"" + item + "\""));
		}

		void SignIn(string name)
		{
			// Starts from the actions tab, so it works from any tab and can be called again to
			// switch users.
			Do("tab actions", "tap userAccount");
			WaitFor("SignInActivity");
			// The password is the user name plus "-pass".
			Do("type userName " + name, "type password " + name + "-pass", "tap signInButton");
			// Sign-in counts as done only when the userAccount field shows the name.
			WaitFor("userAccount \"" + name + "\"");
		}

		/// <summary>
		/// Jana's phone sharing her location in one exchange with the server; the devices it answers.
		/// </summary>
		static List<RemoteDevice> Jana(params Message[] messages)
		{
			var location = new Location { Latitude = 50.1, Longitude = 14.5 };
			// The position is timestamped now before it is sent.
			location.LastUpdateDateUTC.SetUTCDateTimeToNow();
			// Goes straight to the server's device manager, not through the app; callers read the
			// last entry of the returned list as this caller's own device, carrying the messages
			// waiting for it.
			return ServerStandIn.Server.Devices.UpdateDeviceStatusAndGetDevices(new RemoteDevice
			{
				UserName = "jana", OnlineLocationTurnedOn = true, Location = location, Messages = messages.ToList()
			});
		}

		static void WaitUntil(Func<bool> condition)
		{
			// Same ten-second polling as WaitFor, for conditions that are not screen text.
			for (int i = 0; i < 100 && !condition(); i++) Thread.Sleep(100);
			Assert.True(condition());
		}

		[Fact]
		public void StartShowsTheTabsWithTheConfiguredRanges()
		{
			// "none" makes the app report that there is no Bluetooth, confirmed by the toast
			// below; the tabs and gauges still appear.
			Environment.SetEnvironmentVariable("PHONE_BLUETOOTH", "none");
			Launch();
			WaitFor("tab gauges \"Gauges\" instruments current", "tab chat \"Chat\" chat", "tab actions \"Actions\" action", "ecuPower \"Tap to connect\"",
				"GaugeView gaugeAfr: bitmap afr_afr_gauge", "TermometerView tempEngine: bitmap therm_c_engine_temp", "toast: Bluetooth is not available on this phone");
			Do("tab values");
			WaitFor("bankLabel0 \"AFR\"", "bankLabel7 \"Throttle\"");
			Do("tab actions");
			WaitFor("userAccount \"Sign in\"", "actionsListView 7: \"Configuration\"");
			Do("tab logs");
			// No log has been recorded, so the logs list has no row 0.
			Assert.DoesNotContain("logsListView 0", Seen());
		}

		[Fact]
		public void TheBoardConnectsAndShowsLiveValues()
		{
			Environment.SetEnvironmentVariable("PHONE_BLUETOOTH", "off");
			Launch();
			// With Bluetooth off, the app asks for it to be turned on; clearing the variable lets
			// the next tap find Bluetooth available.
			WaitFor("toast: Please turn Bluetooth on");
			Environment.SetEnvironmentVariable("PHONE_BLUETOOTH", null);
			Do("tap ecuPower");
			// No board is paired yet, so tapping ecuPower makes the app scan.
			WaitFor("toast: The board is not paired: scanning for Bluetooth devices");
			// A "--no-ecu" board is paired next; the screen then reads "ECU not connected", and
			// leaving with back reports the disconnect.
			StartBoard("--no-ecu");
			Do("tap tempEngine");
			WaitFor("ecuPower \"ECU not connected\"");
			Do("back");
			WaitFor("toast: Board disconnected");

			// A full board plus a relaunch shows identification and live values.
			StartBoard();
			Launch();
			WaitFor(Vin, "engineNumberValue \"CGG 104233\"", LiveEcuPower, "engineCheck on_image");
			// The rpm gauge text must start with a digit from 1 to 9, a live nonzero reading.
			Assert.Matches("GaugeView gaugeRpm: line [^;]*; text \"[1-9]", Seen());
		}

		[Fact]
		public void ValueBanksChangeShowOneAloneAndAreKept()
		{
			StartBoard();
			Launch();
			Do("tab values", "tap bankLayout0", "choose 1");
			Choose("RPM");
			Do("tap bankLayout3", "choose 1", "choose 0", "tap bankLayout0", "choose 2");
			WaitFor("oneAndOnlyBankLabel \"RPM\"", "oneAndOnlyBankValue \"", " rpm\"", "ChartView chart: line");
			Do("back");
			// A relaunch still opens the single-bank view, so the choice is stored with the app's
			// data; choosing 2 there goes back to all banks, with RPM in bank 0 and bank 3 empty.
			Launch();
			Do("tab values");
			WaitFor("oneAndOnlyBankLabel \"RPM\"");
			Do("tap oneAndOnlyValueBankLayout", "choose 2");
			WaitFor("bankLabel0 \"RPM\"", "bankLabel3 \"\"", "bankLabel4 \"Engine temp\"");
		}

		[Fact]
		public void AValueAlarmTurnsItsBankRed()
		{
			StartBoard();
			Launch();
			Do("tab values", "tap bankLayout1", "choose 0");
			WaitFor("ValueAlarmActivity", "alarmName \"Ecu power [V]\"");
			// Seeking to 0 puts the alarm below the current ECU power, so the bank turns red and
			// blinks. Seeking to 10000 puts it above; the trailing "\n" ensures the white
			// background line carries no animation.
			Do("seek alarmScale 0", "tap saveAlarmButton");
			WaitFor("bankLayout1 vertical background #FF0000 animating click_animation");
			Do("tap bankLayout1", "choose 0", "seek alarmScale 10000", "tap saveAlarmButton");
			WaitFor("bankLayout1 vertical background #FFFFFF\n");
		}

		void RecordLog()
		{
			// Recording starts only once live values show, runs about half a second, then stops;
			// the new log becomes row 0 and the Logs tab becomes current.
			WaitFor(LiveEcuPower);
			Do("tap recordLogButton");
			WaitFor("recordLogButton recording_on_image animating blink_animation");
			Thread.Sleep(500);
			Do("tap recordLogButton");
			WaitFor("tab logs \"Logs\" log current", "recordLogButton recording_off_image", "logsListView 0: \"");
		}

		[Fact]
		public void TheRecordButtonRecordsAnEngineLog()
		{
			StartBoard();
			Launch();
			RecordLog();
			// The two spaces on each side of "Engine" mark the log kind in the row text; CAN logs
			// show "AllCAN" in the same place.
			Assert.Matches("logsListView 0: \"[^\"]*  Engine  ", Seen());
		}

		[Fact]
		public void ALogMovesToThePhoneAndIsSavedChartedNotedUploadedAndDeleted()
		{
			StartBoard();
			Launch();
			RecordLog();
			Do("item logsListView 0");
			// "Get from board" copies the log to the phone, after which the row reads ready to
			// upload.
			Choose("Get from board");
			WaitFor("\"Ready to upload to server\"");
			Do("item logsListView 0");
			Choose("Save as CSV file");
			WaitFor("toast: The CSV file was saved");
			// The export lands under files/exports in the PHONE_DATA directory.
			Assert.NotEmpty(Directory.GetFiles(Path.Combine(phoneData, "files", "exports"), "*.csv"));
			Do("item logsListView 0");
			Choose("Show AFR chart");
			WaitFor("AfrChartActivity", "ChartView afrChart: line");
			Do("back", "item logsListView 0");
			Choose("Add notes before upload");
			WaitFor("LogNotesActivity");
			Do("type logNotes idle test", "tap saveLogNotesButton", "item logsListView 0");
			Choose("Upload to server");
			// Upload needs a signed-in user; after sign-in the same choice succeeds.
			WaitFor("toast: Please sign in");
			SignIn("tomas");
			Do("tab logs", "item logsListView 0");
			Choose("Upload to server");
			WaitFor("\"Uploaded to server\"");
			// The server keeps uploaded logs in a "logs" folder next to its users file, named with
			// the uploader first; one of them must hold the notes typed above.
			var logs = Directory.GetFiles(Path.Combine(Path.GetDirectoryName(ServerStandIn.UsersPath), "logs"), "tomas_*");
			Assert.Contains(logs, f => File.ReadAllText(f).Contains("<Notes>idle test</Notes>"));
			Do("item logsListView 0");
			Choose("Delete");
			WaitFor("dialog \"Delete log\"");
			Do("ok");
			// Deletion is checked by waiting for row 0 to vanish, which WaitFor cannot express.
			WaitUntil(() => !Seen().Contains("logsListView 0"));
		}

		[Fact]
		public void ActionsRunBySwitchesRolesAndConfiguration()
		{
			Environment.SetEnvironmentVariable("PHONE_LOCATION", "50.08,14.42");
			StartBoard();
			Launch();
			// Row 4 (Read DTC) is refused before sign-in, while row 2 (Fast scan speed) toggles
			// without it.
			Do("tab actions", "item actionsListView 4");
			WaitFor("toast: Please sign in");
			Do("item actionsListView 2");
			WaitFor("dialog \"Fast scan speed\": \"On\"", "actionsListView 2: \"Fast scan speed\" \"On\"");
			Do("ok");
			SignIn("petr");
			Do("item actionsListView 4");
			// The first user signed in here lacks the right to read codes; the next one has it.
			WaitFor("dialog \"Read DTC\": \"You have no right to run this action.\"");
			Do("ok");
			SignIn("anna");
			WaitFor(LiveEcuPower);
			Do("item actionsListView 4");
			// Two codes, matching the two the Engine's Dtc list starts with.
			WaitFor("dialog \"DTC codes: 2\"", "\"P0171\" \"System too lean (bank 1)\"");
			Do("back", "item actionsListView 5");
			WaitFor("dialog \"Clear DTC\": \"The DTC codes were cleared\"");
			Do("ok", "item actionsListView 3");
			WaitFor("ecuPower \"Dealer mode\"", "dialog \"Dealer mode\": \"On\"");
			Do("ok", "item actionsListView 3");
			WaitFor("dialog \"Dealer mode\": \"Off\"");
			Do("ok", "item actionsListView 8");
			Choose("Log all CAN 500");
			WaitFor("actionsListView 8: \"CAN logging\" \"On\"");
			Do("item actionsListView 8");
			Choose("Log all CAN 500");
			// Stopping CAN logging adds a log of kind AllCAN to the logs list, and the test
			// returns to the actions tab afterwards.
			WaitFor("  AllCAN  ");
			Do("tab actions", "item actionsListView 9");
			// Row 9 has no action behind it and says so.
			WaitFor("toast: Sorry, this action is not implemented yet");
			Do("item actionsListView 7");
			Choose("AFR unit");
			WaitFor("dialog \"AFR unit\": \"Lambda\"");
			Do("ok", "item actionsListView 7");
			Choose("Lambda calibration");
			WaitFor("LambdaCalibrationActivity");
			Do("type lambdaCalibrationA x", "tap saveLambdaCalibrationButton");
			// A non-number is refused; "0,03" with a comma is accepted, and B stays 9.
			WaitFor("toast: A and B must be numbers");
			Do("type lambdaCalibrationA 0,03", "tap saveLambdaCalibrationButton");
			WaitFor("dialog \"Lambda calibration\": \"A = 0,03  B = 9\"");
			Do("ok", "tab gauges");
			// With the AFR unit switched to Lambda, the AFR gauge uses the lambda bitmap.
			WaitFor("GaugeView gaugeAfr: bitmap lambda_lambda_gauge");
		}

		[Fact]
		public void ANewUserRegistersAndSignsInWithTheSavedPassword()
		{
			// A fresh random name keeps registration from hitting a name the server already has.
			var name = "u" + Guid.NewGuid().ToString("N").Substring(0, 8);
			Launch();
			Do("tab actions", "tap userAccount", "tap registerButton");
			WaitFor("RegisterActivity");
			Do("type registerUserName " + name, "type registerPassword pw", "tap registerUserButton");
			// After registering, the app goes to sign-in with savePassword already checked.
			WaitFor("toast: You are registered: please sign in", "SignInActivity", "savePassword [x]");
			Do("type userName " + name, "type password pw", "tap signInButton");
			WaitFor("userAccount \"" + name + "\"");
			var preferences = File.ReadAllText(Path.Combine(phoneData, "shared_prefs", "LanraRio.xml"));
			Assert.Contains("<boolean name=\"SavePassword\" value=\"true\" />", preferences);
			Assert.Contains("<string name=\"Password\">", preferences);
			Do("back");
			// After a relaunch, the same user is still shown as signed in.
			Launch();
			Do("tab actions");
			WaitFor("userAccount \"" + name + "\"");
		}

		[Fact]
		public void TheMapShowsTheUsersAndLeadsToAChat()
		{
			Environment.SetEnvironmentVariable("PHONE_LOCATION", "50.08,14.42");
			// Posts the other user's position to the server before the app starts, so it appears
			// as a friend pin.
			Jana();
			Launch();
			SignIn("anna");
			Do("tab map");
			WaitFor("my location", "map marker \"anna\" at 50.08,14.42 pin\n", "map marker \"jana\" at 50.1,14.5 pin_friend");
			Do("marker jana");
			// Tapping the marker opens the user dialog; confirming it opens the chat with that
			// user selected.
			WaitFor("dialog \"User\": \"User: jana (online)");
			Do("ok");
			WaitFor("tab chat \"Chat\" chat current", "\"jana (online)\" selected");
		}

		[Fact]
		public void ChatMessagesAreSentAndReceived()
		{
			Environment.SetEnvironmentVariable("PHONE_LOCATION", "50.08,14.42");
			Jana();
			Launch();
			SignIn("tomas");
			Do("tab chat", "type chatSendMessageEditText hello", "tap chatSendMessageButton");
			Assert.Contains("chatSendMessageEditText \"hello\"", string.Join("\n", Host.Screen()));
			SignIn("anna");
			Do("tab chat");
			// Picks the recipient row that shows the other user as online.
			Do("item chatRecipientsSpinner " + Row("chatRecipientsSpinner", "\"jana (online)\""));
			// Starts in the first half of a second, so both sends below fall within the same
			// second.
			WaitUntil(() => DateTime.UtcNow.Millisecond < 500);
			// Two messages of one second: both are kept after a restart.
			Do("type chatSendMessageEditText hello jana", "tap chatSendMessageButton", "type chatSendMessageEditText hello again", "tap chatSendMessageButton");
			WaitFor("\"anna → jana  ", "\"hello jana\"", "\"hello again\"", "chatSendMessageEditText \"\"");
			// One exchange delivers a message to the app's user and collects what waits for the
			// other side. The app sends on its own timing, so later exchanges are added until the
			// sent message is seen.
			var received = new List<Message>(Jana(new Message { From = "jana", To = "anna", Content = "hi anna" }).Last().Messages);
			WaitUntil(() =>
			{
				received.AddRange(Jana().Last().Messages);
				return received.Any(m => m.From == "anna" && m.Content == "hello jana");
			});
			// A received message brings a sound notification and a toast.
			WaitFor("\"jana → anna  ", "\"hi anna\"", "notification 1: Sound", "toast: New messages received: ");
			Do("item chatMessagesListView " + Row("chatMessagesListView", "\"hi anna\""));
			// Tapping a received message moves to the map, centred on the sender's position at
			// zoom 13.
			WaitFor("tab map \"Map\" earth current", "camera 50.1,14.5 zoom 13");
			Do("back");
			// A relaunch without network warns on start, yet the chat still lists the kept
			// messages; tapping one then stays on the chat tab.
			Environment.SetEnvironmentVariable("PHONE_NETWORK", "off");
			Launch();
			WaitFor("needs an internet connection");
			Do("ok", "tab chat");
			var kept = Row("chatMessagesListView", "\"hi anna\"");
			WaitFor("\"hello jana\"", "\"hello again\"");
			Do("item chatMessagesListView " + kept);
			Assert.Contains("tab chat \"Chat\" chat current", string.Join("\n", Host.Screen()));
		}

		[Fact]
		public void TheOnlineLogSendsTheLiveValues()
		{
			StartBoard();
			Launch();
			SignIn("tomas");
			WaitFor(LiveEcuPower);
			Do("item actionsListView 1");
			WaitFor("dialog \"Online log\": \"On\"");
			// Reads the online log data the server holds for this user, or null while no such
			// device is known.
			Func<byte[]> sent = () => ServerStandIn.Server.Devices.GetDevices().FirstOrDefault(d => d.UserName == "tomas")?.OnlineLog.Data;
			// Waits for 18 bytes, then for different bytes, showing that live values are sent more
			// than once.
			WaitUntil(() => sent()?.Length == 18);
			var first = sent();
			WaitUntil(() => !sent().SequenceEqual(first));
			Do("ok", "item actionsListView 1");
			WaitFor("dialog \"Online log\": \"Off\"");
		}

		[Fact]
		public void AnOldProgramIsUpdatedAndTheAppCloses()
		{
			// "--old-board" cannot be updated; "--program 2.05" asks for 2.10.
			StartBoard("--old-board");
			Launch();
			WaitFor("dialog \"Old board\": \"This board is too old for the application and cannot be updated.\"");
			Do("ok", "back");
			StartBoard("--program", "2.05");
			Launch();
			WaitFor("dialog \"Board program 2.10 is required\": \"The board runs program 2.05. Update it now?\"");
			// Stopping the board before confirming makes the transfer fail.
			board.Stop();
			Do("ok");
			WaitFor("dialog \"Program update failed\"");
			Do("ok", "back");
			StartBoard("--program", "2.05");
			Launch();
			WaitFor("is required");
			Do("ok");
			// With the board running, the update succeeds and the app ends itself; a relaunch
			// connects without asking again.
			WaitFor("dialog \"Program updated\"");
			Do("ok");
			Assert.True(Host.IsEnded);
			Launch();
			WaitFor(LiveEcuPower);
			Assert.DoesNotContain("is required", Seen());
		}

		[Fact]
		public void RotationRelaysThePanelsAndCloseEndsTheApp()
		{
			Launch();
			// Each rotate switches the panels' orientation; the close dialog's cancel keeps the
			// app, and ok ends it.
			Do("rotate");
			WaitFor("termosLinearLayout horizontal", "gaugesLinearLayout horizontal");
			Do("rotate", "tap closeButton");
			WaitFor("termosLinearLayout vertical", "dialog \"Close\": \"Do you want to close the application?\"");
			Do("cancel");
			Assert.False(Host.IsEnded);
			Do("tap closeButton", "ok");
			Assert.True(Host.IsEnded);
		}
	}
}
