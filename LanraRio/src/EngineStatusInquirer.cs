using System;
using System.Timers;
using CyraNor;

namespace LanraRio
{
	/// <summary>
	/// While the board is connected with the ECU, asks it for a status line every Interval ms,
	/// decodes the line as a log line of the board's ECU type and data version and puts the values
	/// into Values, whose alarms then follow them.
	/// </summary>
	public class EngineStatusInquirer
	{
		public event Action Updated;

		readonly Timer timer = new Timer { AutoReset = false };
		Board board;
		Configuration configuration;
		StatusValuesConverter converter;

		public int Interval
		{
			set
			{
				timer.Interval = value;
			}
		}

		public Board Board
		{
			set
			{
				board = value;
				board.Connected += HandleBoardConnected;
				board.Disconnected += HandleBoardDisconnected;
			}
		}

		public EngineValuesCollection Values { get; set; }

		/// <summary>
		/// The latest status line as the board sent it; null while none is coming.
		/// </summary>
		public byte[] LastStatusData { get; private set; }

		public Configuration Configuration
		{
			set
			{
				configuration = value;
			}
		}

		public EngineStatusInquirer()
		{
			timer.Elapsed += HandleTimerElapsed;
		}

		void HandleBoardConnected()
		{
			// The user's configuration carries the lambda calibration of the older data versions.
			converter = new StatusValuesConverter
			{
				UserConfiguration = configuration,
				EcuType = board.EcuType,
				DataVersionType = board.DataVersion,
				Speed = board.FastScanSpeed ? LogSpeedType.Fast : LogSpeedType.Normal
			};
			timer.Start();
		}

		void HandleBoardDisconnected()
		{
			timer.Stop();
			LastStatusData = null;
			Values.SetDisconnectedValues();
		}

		void HandleTimerElapsed(object sender, ElapsedEventArgs e)
		{
			var line = board.IsConnectedWithEcu ? board.ReadStatusLine() : null;
			LastStatusData = line;
			if (line != null)
			{
				converter.InitializeConversion(line);
				converter.ConvertSingleLine();
				foreach (StatusValueType type in LogDataVersion.GetDestinationValuesOrder(converter.DataVersionType))
				{
					Values[type].BaseValue = converter.StatusValues[type].BaseValue;
					Values[type].TextValue = converter.StatusValues[type].TextValue;
				}
				if (Updated != null) Updated();
			}
			if (board.IsConnected)
			{
				timer.Start();
			}
		}
	}
}
