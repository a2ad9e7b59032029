using System;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using CyraNor;
using LanraRioBoard;
using Xunit;

namespace LanraRio.Tests
{
	/// <summary>
	/// The app's board objects, wired as Controller wires them, against the board stand-in on a free port.
	/// </summary>
	[Collection("Phone")]
	public class BoardTests : IDisposable
	{
		readonly string phoneData = Directory.CreateTempSubdirectory("phone").FullName;
		readonly AndroidDataRepository dataRepository;
		readonly BoardBluetoothConnector connector;
		readonly UserManager userManager;
		readonly Board board = new Board();
		readonly EngineValuesCollection values = new EngineValuesCollection();
		readonly EngineStatusInquirer inquirer = new EngineStatusInquirer { Interval = 100 };
		BoardStandIn standIn;
		string errors = "";

		public BoardTests()
		{
			Environment.SetEnvironmentVariable("PHONE_DATA", phoneData);
			dataRepository = new AndroidDataRepository
			{
				AssetManager = Application.Context.Assets,
				SharedPreferences = Application.Context.GetSharedPreferences("LanraRio", FileCreationMode.Private),
				RootFolderPath = Application.Context.FilesDir.AbsolutePath
			};
			var configuration = new Configuration { DataRepository = dataRepository };
			BoardProgram.DataRepository = dataRepository;
			connector = new BoardBluetoothConnector { DeviceName = "LanraRio", DefaultTimeout = 3000, BluetoothAdapter = BluetoothAdapter.DefaultAdapter };
			userManager = new UserManager
			{
				DataRepository = dataRepository,
				Server = new Server
				{
					InternetConnection = new AndroidInternetConnection
					{
						ConnectivityManager = (Android.Net.ConnectivityManager)Application.Context.GetSystemService(Context.ConnectivityService)
					}
				}
			};
			board.Connector = connector;
			board.UserManager = userManager;
			board.ErrorOccurred += name => errors += name + " ";
			values.DataRepository = dataRepository;
			values.Configuration = configuration;
			inquirer.Board = board;
			inquirer.Values = values;
			inquirer.Configuration = configuration;
		}

		public void Dispose()
		{
			if (board.IsConnected)
			{
				Wait(h => board.Disconnected += h, board.Disconnect);
			}
			standIn?.Stop();
			foreach (var name in new[] { "PHONE_DATA", "PHONE_PAIRED", "PHONE_BLUETOOTH" })
			{
				Environment.SetEnvironmentVariable(name, null);
			}
			Directory.Delete(phoneData, true);
		}

		void StartBoard(params string[] args)
		{
			standIn = BoardStandIn.Start(0, BoardOptions.Parse(args));
			Environment.SetEnvironmentVariable("PHONE_PAIRED", "Other=127.0.0.1:1,LanraRio=127.0.0.1:" + standIn.Port);
		}

		/// <summary>
		/// Hooks a handler on the event, runs the job and waits until the event comes.
		/// </summary>
		static void Wait(Action<Action> hook, Action job)
		{
			var done = new ManualResetEventSlim();
			hook(done.Set);
			job();
			Assert.True(done.Wait(5000));
		}

		void SignIn(string name)
		{
			Wait(h => userManager.SignIn(name, name + "-pass", false, ok => h()), () => { });
		}

		void Connect(params string[] args)
		{
			StartBoard(args);
			Wait(h => board.StatusReceived += h, board.Connect);
		}

		[Fact]
		public void ConnectingIdentifiesTheBoardAndPollsDecodedLiveValues()
		{
			Connect();
			Assert.True(board.IsConnectedWithEcu);
			Assert.Equal(17, board.Vin.Length);
			Assert.NotEqual("", board.EngineNumber);
			Assert.True(board.ProgramNumber.IsEqual(BoardProgram.Number));
			var rpms = new float[2];
			for (int i = 0; i < 2; i++)
			{
				Wait(h => inquirer.Updated += h, () => { });
				rpms[i] = values[StatusValueType.Rpm].Value;
				Thread.Sleep(200);
			}
			Assert.NotEqual(rpms[0], rpms[1]);
			foreach (var value in values.StatusValues.Values.Where(v => !v.TextType))
			{
				Assert.InRange(value.BaseValue, value.BaseMinimumValue, value.BaseMaximumValue);
			}
			Assert.InRange(values[StatusValueType.Rpm].Value, 800, 6100);
			Assert.Equal("P0420", values[StatusValueType.DtcCode].TextValue);

			Wait(h => board.Disconnected += h, board.Disconnect);
			Assert.Equal(0, values[StatusValueType.Rpm].Value);
			Assert.Equal("", board.Vin);
		}

		[Fact]
		public void LoggingStartsAndStops()
		{
			Connect("--bosch", "--v20171116");
			Wait(h => board.LoggingEngineStarted += h, board.StartStopEngineLogging);
			Wait(h => board.LoggingEngineStopped += h, board.StartStopEngineLogging);
			Wait(h => board.LoggingCANStarted += h, board.StartStopCANAll500Logging);
			Assert.True(board.IsLoggingCAN);
			Wait(h => board.ErrorOccurred += n => h(), board.StartStopEngineLogging);
			Assert.Equal("ViewBoardRequestRefused ", errors);
			Wait(h => board.LoggingCANStopped += h, board.StartStopCANAll500Logging);
			Assert.False(board.IsLoggingCAN);
		}

		[Fact]
		public void DtcCodesAreReadThenCleared()
		{
			Connect();
			Wait(h => board.DTCCodesUpdated += h, board.ReadDTCCodes);
			Assert.Contains(board.DtcCodesList, c => c.Code == "P0420" && c.Text.StartsWith("Catalyst"));
			Wait(h => board.DTCCodesCleared += h, board.ClearDTCCodes);
			Wait(h => board.DTCCodesUpdated += h, board.ReadDTCCodes);
			Assert.DoesNotContain(board.DtcCodesList, c => c.Code == "P0420");
		}

		[Fact]
		public void DealerModeSwitchesOnAndOffAndReleasesTheEcu()
		{
			Connect();
			Wait(h => board.DealerModeChanged += h, board.ChangeDealerMode);
			Assert.True(board.DealerMode);
			Assert.False(board.IsConnectedWithEcu);
			Wait(h => board.DealerModeChanged += h, board.ChangeDealerMode);
			Assert.False(board.DealerMode);
			Assert.True(board.IsConnectedWithEcu);
		}

		[Fact]
		public void AnOlderProgramIsUpdatedInChunks()
		{
			StartBoard("--program", "2.05");
			Wait(h => board.ProgramRequiresUpdate += h, board.Connect);
			Assert.Equal("2.05", board.ProgramNumber.ToString());
			int progress = 0, max = 0;
			board.ProcessingStarted += (title, message, indeterminate, progressMax) => max = progressMax;
			board.ProcessingProgressed += step => progress += step;
			Wait(h => board.ProgramUpdated += h, board.TransferProgramUpdate);
			Assert.True(board.ProgramNumber.IsEqual(BoardProgram.Number));
			Assert.Equal(BoardProgram.GetRequiredBoardProgramCode().Length, max);
			Assert.Equal(max, progress);
		}

		[Fact]
		public void ABoardTooOldIsDetectedAndRefusesTheUpdate()
		{
			StartBoard("--old-board");
			Wait(h => board.OldBoardDetected += h, board.Connect);
			Wait(h => board.ProgramUpdateFailed += h, board.TransferProgramUpdate);
			Assert.Equal("1.20", board.ProgramNumber.ToString());
		}

		[Theory]
		[InlineData("none", null, nameof(BoardBluetoothConnector.BluetoothIsNotAvailable))]
		[InlineData("off", null, nameof(BoardBluetoothConnector.BluetoothIsNotEnabled))]
		[InlineData(null, "Other=127.0.0.1:1", nameof(BoardBluetoothConnector.BluetoothScanForDevice))]
		public void WithoutAReachableBoardTheConnectorTellsWhy(string bluetooth, string paired, string expected)
		{
			Environment.SetEnvironmentVariable("PHONE_BLUETOOTH", bluetooth);
			Environment.SetEnvironmentVariable("PHONE_PAIRED", paired);
			connector.BluetoothAdapter = BluetoothAdapter.DefaultAdapter;
			Wait(h => typeof(BoardBluetoothConnector).GetEvent(expected).AddEventHandler(connector, h), board.Connect);
			Assert.False(board.IsConnected);
		}

		[Fact]
		public void ABoardInDealerModeServesOnlyASpecialistPlus()
		{
			ServerStandIn.Ensure();
			StartBoard("--dealer");
			bool verified = false;
			board.NotAuthorized += v => verified = v;
			SignIn("tomas");
			Wait(h => board.Disconnected += h, board.Connect);
			Assert.True(verified);

			SignIn("anna");
			Wait(h => board.StatusReceived += h, board.Connect);
			Assert.True(board.DealerMode);
			Assert.False(board.IsConnectedWithEcu);
		}
	}
}
