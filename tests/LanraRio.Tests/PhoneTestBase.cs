/*
 * Builds the app's model objects for each test over a new temporary phone folder, links them as
 * the app does, and takes them down afterwards. StartBoard or Connect launch a BoardStandIn and
 * publish its port through PHONE_PAIRED. Dispose disconnects, stops the board, clears every PHONE_
 * variable the tests set and deletes the folder. The two Wait helpers turn event callbacks into
 * blocking calls with a five-second limit.
 */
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
	/// The app's model objects, wired as Controller wires them, on a fresh phone folder and against
	/// the board stand-in on a free port.
	/// </summary>
	public abstract class PhoneTestBase : IDisposable
	{
		protected readonly string phoneData = Directory.CreateTempSubdirectory("phone").FullName;
		protected readonly AndroidDataRepository dataRepository;
		protected readonly BoardBluetoothConnector connector;
		protected readonly UserManager userManager;
		protected readonly Server server = NewServer();
		protected readonly Board board = new Board();
		protected readonly EngineValuesCollection values = new EngineValuesCollection();
		protected readonly EngineStatusInquirer inquirer = new EngineStatusInquirer { Interval = 100 };
		protected readonly Configuration configuration;
		protected BoardStandIn standIn;
		/// <summary>
		/// Board error names are appended here, separated by spaces.
		/// </summary>
		protected string errors = "";

		protected PhoneTestBase()
		{
			Environment.SetEnvironmentVariable("PHONE_DATA", phoneData);
			dataRepository = new AndroidDataRepository
			{
				AssetManager = Application.Context.Assets,
				SharedPreferences = Application.Context.GetSharedPreferences("LanraRio", FileCreationMode.Private),
				RootFolderPath = Application.Context.FilesDir.AbsolutePath
			};
			configuration = new Configuration { DataRepository = dataRepository };
			BoardProgram.DataRepository = dataRepository;
			connector = new BoardBluetoothConnector { DeviceName = "LanraRio", DefaultTimeout = 3000, BluetoothAdapter = BluetoothAdapter.DefaultAdapter };
			userManager = new UserManager
			{
				DataRepository = dataRepository,
				Server = server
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

		protected static Server NewServer()
		{
			return new Server
			{
				InternetConnection = new AndroidInternetConnection
				{
					ConnectivityManager = (Android.Net.ConnectivityManager)Application.Context.GetSystemService(Context.ConnectivityService)
				}
			};
		}

		public virtual void Dispose()
		{
			if (board.IsConnected)
			{
				// Waiting for Disconnected makes sure the board is disconnected before its
				// BoardStandIn is stopped.
				Wait(h => board.Disconnected += h, board.Disconnect);
			}
			standIn?.Stop();
			foreach (var name in new[] { "PHONE_DATA", "PHONE_PAIRED", "PHONE_BLUETOOTH", "PHONE_NETWORK", "PHONE_LOCATION" })
			{
				Environment.SetEnvironmentVariable(name, null);
			}
			Directory.Delete(phoneData, true);
		}

		protected void StartBoard(params string[] args)
		{
			standIn = BoardStandIn.Start(0, BoardOptions.Parse(args));
			// An "Other" device on port 1 is listed before LanraRio, so the connector has to find
			// the board by its DeviceName, not by order.
			Environment.SetEnvironmentVariable("PHONE_PAIRED", "Other=127.0.0.1:1,LanraRio=127.0.0.1:" + standIn.Port);
		}

		/// <summary>
		/// Hooks a handler on the event, runs the job and waits until the event comes.
		/// </summary>
		protected static void Wait(Action<Action> hook, Action job)
		{
			var done = new ManualResetEventSlim();
			// The handler is hooked before the job runs, so an event the job raises at once is not
			// missed.
			hook(done.Set);
			job();
			Assert.True(done.Wait(5000));
		}

		/// <summary>
		/// Runs the job and waits for the value its callback hands on.
		/// </summary>
		protected static T Wait<T>(Action<Action<T>> hook, Action job)
		{
			var done = new System.Threading.Tasks.TaskCompletionSource<T>();
			hook(done.SetResult);
			job();
			// If the callback never comes, the assert fails after five seconds instead of Result
			// blocking for good.
			Assert.True(done.Task.Wait(5000));
			return done.Task.Result;
		}

		protected void SignIn(string name)
		{
			// The ok flag is ignored; this only waits for the callback.
			Wait(h => userManager.SignIn(name, name + "-pass", false, ok => h()), () => { });
		}

		protected void Connect(params string[] args)
		{
			StartBoard(args);
			// Connect returns once the first status arrives from the board.
			Wait(h => board.StatusReceived += h, board.Connect);
		}
	}
}
