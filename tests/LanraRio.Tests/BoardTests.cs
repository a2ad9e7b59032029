/*
 * Checks the app's Board object directly against BoardStandIn, without the UI. Each test connects
 * through the PhoneTestBase helpers, then calls Wait with a handler hookup and an action, and
 * asserts on the board's state and decoded values once the event has come. Shares the "Phone"
 * collection with AppTests, so the two never run in parallel.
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
	[Collection("Phone")]
	public class BoardTests : PhoneTestBase
	{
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
				// A no-op action makes this a wait for the next poll result; the two readings, 200
				// ms apart, must differ because Engine values follow its clock.
				Wait(h => inquirer.Updated += h, () => { });
				rpms[i] = values[StatusValueType.Rpm].Value;
				Thread.Sleep(200);
			}
			Assert.NotEqual(rpms[0], rpms[1]);
			foreach (var value in values.StatusValues.Values.Where(v => !v.TextType))
			{
				Assert.InRange(value.BaseValue, value.BaseMinimumValue, value.BaseMaximumValue);
			}
			// Engine gives rpm 800 + 55 × throttle, with the throttle between 5 and 95, so rpm
			// lies between 1075 and 6025.
			Assert.InRange(values[StatusValueType.Rpm].Value, 800, 6100);
			// The first code in Engine's Dtc list is 0x0420, shown as P0420.
			Assert.Equal("P0420", values[StatusValueType.DtcCode].TextValue);

			Wait(h => board.Disconnected += h, board.Disconnect);
			// After disconnecting, the decoded values and the VIN are reset.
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
			// Starting an engine log while CAN logging runs is refused and reported through
			// ErrorOccurred.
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
			// Switching dealer mode on releases the ECU; switching it off connects it again.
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
			// The progress maximum equals the program code length, and the reported steps add up
			// to it.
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
			// The event is looked up by the name given in the case and hooked by reflection; the
			// third case pairs a board under another name, so the connector scans.
			Wait(h => typeof(BoardBluetoothConnector).GetEvent(expected).AddEventHandler(connector, h), board.Connect);
			Assert.False(board.IsConnected);
		}

		[Fact]
		public void ABoardInDealerModeServesOnlyASpecialistPlus()
		{
			ServerStandIn.Ensure();
			StartBoard("--dealer");
			bool verified = false;
			// A user without the right is turned away: NotAuthorized carries true and the board
			// disconnects. A user with the right gets status in dealer mode with no ECU.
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
