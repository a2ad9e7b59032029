/*
 * Runs log handling, uploads, location sharing, chat and role-gated actions end to end against the
 * board and server that PhoneTestBase and ServerStandIn start. The constructor links a
 * LogsCollection to the base class's objects. Each test then triggers a board or phone action and
 * blocks on the event it raises, through the base Wait helpers or the local WaitUntil poll. The
 * nested Phone class builds a separate user, location, log and message set per name, with its own
 * preferences and folder, so two signed-in users can reach each other through one server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Locations;
using CyraNor;
using Xunit;

namespace LanraRio.Tests
{
	/// <summary>
	/// Logs between the board and the phone, and the exchange with the server, wired as Controller wires them.
	/// </summary>
	[Collection("Phone")]
	public class LogsAndOnlineTests : PhoneTestBase
	{
		readonly LogsCollection logs = new LogsCollection();

		public LogsAndOnlineTests()
		{
			// Touching ServerStandIn runs its static constructor, so the server is listening
			// before anything wired below can call it.
			ServerStandIn.Ensure();
			logs.DataRepository = dataRepository;
			logs.Board = board;
			logs.UserManager = userManager;
			logs.Server = server;
			logs.Configuration = configuration;
		}

		/// <summary>
		/// startStop is called twice: once to begin recording, then, half a second later, as the
		/// job whose end the stopped event signals. The method then polls until the collection
		/// holds logsCount logs, so logsCount is the expected total, not an increment.
		/// </summary>
		void RecordLog(Action startStop, Action<Action> stopped, int logsCount)
		{
			startStop();
			Thread.Sleep(500);
			Wait(stopped, startStop);
			WaitUntil(() => logs.GetLogs().Count == logsCount);
		}

		[Fact]
		public void ABoardLogMovesToThePhoneAndIsSavedAsCsv()
		{
			Connect();
			RecordLog(board.StartStopEngineLogging, h => board.LoggingEngineStopped += h, 1);
			var log = Assert.Single(logs.GetLogs());
			Assert.Equal(LogLocation.OnBoard, log.Location);
			int progress = 0, max = 0;
			logs.MoveLogStarted += (title, message, indeterminate, progressMax) => max = progressMax;
			logs.MoveLogProgressed += step => progress += step;
			// The waits are nested: the inner one runs GetLogFromBoard and blocks until
			// MoveLogStopped, and only then does the outer one wait for Changed, each with its own
			// five-second limit.
			Wait(h => logs.Changed += h, () => Wait(h => logs.MoveLogStopped += h, () => logs.GetLogFromBoard(log)));
			// The steps reported during the move must add up exactly to the progressMax given at
			// its start.
			Assert.Equal(max, progress);

			var moved = Assert.Single(logs.GetLogs());
			Assert.Equal(LogLocation.OnMobile, moved.Location);
			Assert.Equal(log.DataSize, logs.GetLogWithValues(0).ValuesData.Length);
			Assert.True(moved.ValuePacketsCount > 0);
			Wait(h => logs.FileSaved += h, () => logs.SaveAsCsvFile(moved));
			var exports = Path.Combine(Application.Context.FilesDir.AbsolutePath, "exports");
			// The CSV has one line more than the log's value packets, so 40 packets read back as
			// 41 lines.
			Assert.Equal(moved.ValuePacketsCount + 1, File.ReadAllLines(Path.Combine(exports, moved.CsvFileName)).Length);
			Assert.StartsWith("AFR / RPM", File.ReadAllText(Path.Combine(exports, moved.GetTableCsvFileName(StatusValueType.Afr))));

			RecordLog(board.StartStopCANMessagesLogging, h => board.LoggingCANStopped += h, 2);
			// GetLogs lists the new board log before the moved one, so the first DeleteLog(0)
			// removes the board log and the second removes the phone log.
			Assert.Equal(new[] { LogLocation.OnBoard, LogLocation.OnMobile }, logs.GetLogs().Select(l => l.Location));
			Wait(h => logs.Changed += h, () => logs.DeleteLog(0));
			Assert.Equal(LogLocation.OnMobile, Assert.Single(logs.GetLogs()).Location);
			Wait(h => logs.Changed += h, () => logs.DeleteLog(0));
			Assert.Empty(logs.GetLogs());
		}

		[Fact]
		public void UploadNeedsASignedInUserAndMarksTheLog()
		{
			var log = new Log { Location = LogLocation.OnMobile, Number = 3, SerialNumber = "S", ValuesData = new byte[18], DataSize = 18 };
			dataRepository.Files.SaveLog(log);
			bool required = false;
			userManager.SignInRequired += () => required = true;
			// With nobody signed in, the upload only raises SignInRequired; nothing is awaited
			// here.
			logs.UploadLogToServer(logs.GetLogs()[0]);
			Assert.True(required);

			SignIn("tomas");
			Wait(h => logs.Changed += h, () => logs.UploadLogToServer(logs.GetLogs()[0]));
			Assert.True(logs.GetLogs()[0].UploadedToServer);
			// The uploaded copy is looked for in a logs folder next to the users file, among files
			// whose names start with the user name.
			var uploaded = Directory.GetFiles(Path.Combine(Path.GetDirectoryName(ServerStandIn.UsersPath), "logs"), "tomas_*");
			Assert.Contains(uploaded, f => File.ReadAllText(f).Contains("<ValuesData>AAAAAAAAAAAAAAAAAAAAAAAA</ValuesData>"));
		}

		/// <summary>
		/// One phone's user, location sharing and chat, with its own preferences and files.
		/// </summary>
		class Phone
		{
			public readonly UserManager UserManager;
			public readonly OnlineLocationInquirer Location = new OnlineLocationInquirer(new LocationManager());
			public readonly OnlineLogManager OnlineLog = new OnlineLogManager();
			public readonly RemoteDevicesManager Devices = new RemoteDevicesManager();
			public readonly ClientMessagesManager Messages = new ClientMessagesManager();
			/// <summary>
			/// Filled from MessagesChanged under a lock, since the count is read from the test
			/// thread.
			/// </summary>
			public readonly List<int> Received = new List<int>();

			public Phone(string name, Board board, EngineStatusInquirer inquirer)
			{
				// A preferences file and root folder named after the user keep each phone's
				// sign-in and messages apart from the other phone in the same test.
				var dataRepository = new AndroidDataRepository
				{
					SharedPreferences = Application.Context.GetSharedPreferences(name, FileCreationMode.Private),
					RootFolderPath = Path.Combine(Application.Context.FilesDir.AbsolutePath, name)
				};
				var server = NewServer();
				UserManager = new UserManager { DataRepository = dataRepository, Server = server };
				OnlineLog.Board = board;
				OnlineLog.EngineStatusInquirer = inquirer;
				OnlineLog.UserManager = UserManager;
				// One connector joins board, status, location, log and message managers to this
				// phone's server, and is then handed back to OnlineLog and Location.
				var connector = new ServerConnector
				{
					Board = board, EngineStatusInquirer = inquirer, Server = server, UserManager = UserManager, OnlineLocationInquirer = Location,
					OnlineLogManager = OnlineLog, RemoteDevicesManager = Devices, MessagesManager = Messages
				};
				OnlineLog.ServerConnector = connector;
				Location.ServerConnector = connector;
				Location.UserManager = UserManager;
				Location.Configuration = new Configuration { DataRepository = dataRepository };
				Location.InternetConnection = new AndroidInternetConnection { ConnectivityManager = new Android.Net.ConnectivityManager() };
				Messages.Database = dataRepository.Files;
				Messages.RemoteDevicesManager = Devices;
				Messages.UserManager = UserManager;
				Messages.MessagesChanged += count => { lock (Received) Received.Add(count); };
				// SignIn starts inside the hook, so the job is empty; the wait only proves the
				// callback came, not that sign-in succeeded.
				Wait(h => UserManager.SignIn(name, name + "-pass", false, ok => h()), () => { });
			}
		}

		static void WaitUntil(Func<bool> condition)
		{
			// Polls up to 100 times at 100 ms, about ten seconds, then asserts the condition once
			// more.
			for (int i = 0; i < 100 && !condition(); i++)
			{
				Thread.Sleep(100);
			}
			Assert.True(condition());
		}

		[Fact]
		public void TwoUsersSeeEachOtherAndAMessagePassesOnce()
		{
			Environment.SetEnvironmentVariable("PHONE_LOCATION", "50.08,14.42");
			var anna = new Phone("anna", board, inquirer);
			var jana = new Phone("jana", board, inquirer);
			anna.Location.Switch();
			jana.Location.Switch();
			Assert.True(anna.Location.TurnedOn && jana.Location.TurnedOn);
			WaitUntil(() => anna.Devices.GetDevices().Any(d => d.UserName == "jana" && d.Online && d.Location.Latitude == 50.08));
			Assert.Equal("jana (online)", anna.Messages.GetRecipients("anna").Single(r => r.UserName == "jana").ToString());

			anna.Messages.AddMessage(new Message { From = "anna", To = "jana", Content = "hello" });
			WaitUntil(() => jana.Messages.GetMessages().Any(m => m.Content == "hello"));
			// The pause leaves time for any repeat delivery, so the counts below prove one copy
			// arrived and one MessagesChanged had a positive count.
			Thread.Sleep(3500);
			Assert.Equal(1, jana.Messages.GetMessages().Count(m => m.Content == "hello"));
			Assert.Equal(1, jana.Received.Count(c => c > 0));
			anna.Location.Stop();
			jana.Location.Stop();
		}

		[Theory]
		[InlineData("tomas", "50,14", null, OnlineLocationInquirerFailureReason.NoRole)]
		[InlineData("anna", null, null, OnlineLocationInquirerFailureReason.NoProvider)]
		[InlineData("anna", "50,14", "off", OnlineLocationInquirerFailureReason.NoInternetConnection)]
		public void LocationSharingTellsWhyItCannotStart(string user, string location, string network, OnlineLocationInquirerFailureReason expected)
		{
			// Location is set before the Phone is built and the network only after, so the
			// constructor's sign-in does not see the "off" row.
			Environment.SetEnvironmentVariable("PHONE_LOCATION", location);
			var phone = new Phone(user, board, inquirer);
			Environment.SetEnvironmentVariable("PHONE_NETWORK", network);
			var reasons = new List<OnlineLocationInquirerFailureReason>();
			phone.Location.Failed += reasons.Add;
			// Failed is hooked twice, once to record and once to end the wait; Assert.Single then
			// demands exactly one failure.
			Wait(h => phone.Location.Failed += r => h(), phone.Location.Switch);
			Assert.Equal(expected, Assert.Single(reasons));
			Assert.False(phone.Location.TurnedOn);
		}
	
		[Fact]
		public void AnActionNeedingARoleTheUserLacksIsRefusedAfterTheServerSaysSo()
		{
			var phone = new Phone("tomas", board, inquirer);
			var actions = new UserActionsCollection
			{
				UserManager = phone.UserManager, Board = board, Configuration = configuration,
				OnlineLocationInquirer = phone.Location, OnlineLogManager = phone.OnlineLog
			};
			var run = new List<UserActionType>();
			actions.Run += a => run.Add(a.Type);
			// Run is asserted as soon as RunAction returns, so ReadDTC must raise it before
			// returning.
			actions.RunAction(actions.GetUserActionsList().FindIndex(a => a.Type == UserActionType.ReadDTC));
			Assert.Equal(new[] { UserActionType.ReadDTC }, run);

			// DealerMode must be refused through NoRoleToRun with verified true; afterwards it is
			// disabled and Run stays at the single ReadDTC entry.
			var refused = Wait<(UserAction, bool)>(done => actions.NoRoleToRun += (a, verified) => done((a, verified)),
				() => actions.RunAction(actions.GetUserActionsList().FindIndex(a => a.Type == UserActionType.DealerMode)));
			Assert.Equal((UserActionType.DealerMode, true), (refused.Item1.Type, refused.Item2));
			Assert.False(actions.GetUserAction(UserActionType.DealerMode).Enabled);
			Assert.Single(run);
		}
	}
}
