/*
 * Speaks the board's framed request protocol over the connector's streams and keeps the board's
 * identification in properties. Connect opens the link, reads the identification, checks the
 * dealer-mode role, and then reports the connection and any program update need. DisconnectNow
 * closes the link and clears the VIN, modes, DTC list and logging state. Public operations hand
 * their work to a pool thread through RunOffUiThread and Try, send frames through Request, and
 * report through events or callbacks. connectLock orders connecting against disconnecting, and
 * Request checks IsConnected before each frame.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CyraNor;

namespace LanraRio
{
	/// <summary>
	/// The LanraRio board at the far end of Bluetooth. Every request is one frame (command byte,
	/// payload length in 2 bytes little-endian, payload) answered by a frame of the same command, or
	/// by '!' with the reason when the board refuses it. Requests run off the calling thread and end
	/// in events; a broken link disconnects the board.
	/// </summary>
	public class Board
	{
		#region events
		public event Action Connecting;
		public event Action Connected;
		public event Action Disconnecting;
		public event Action Disconnected;
		public event Action StatusReceived;
		public event Action<bool> NotAuthorized;
		public event Action ScanSpeedChanged;
		public event Action DealerModeChanged;
		public event Action KeepClearedDTCChanged;
		public event Action OldBoardDetected;
		public event Action ProgramRequiresUpdate;
		public event Action ProgramUpdated;
		public event Action ProgramUpdateFailed;
		public event Action LoggingEngineStarted;
		public event Action LoggingEngineStopped;
		public event Action LoggingCANStarted;
		public event Action LoggingCANStopped;
		public event Action DTCCodesUpdated;
		public event Action DTCCodesCleared;
		public event Action<string> ErrorOccurred;
		public event Action<string, string, bool, int> ProcessingStarted;
		public event Action<int> ProcessingProgressed;
		public event Action ProcessingStopped;
		#endregion

		// Logging kinds as the board names them; the index is the start request's payload.
		static readonly string[] LoggingNames = { "Engine", "CANMessages", "CANAll250", "CANAll500" };
		/// <summary>
		/// NotLogging is -1, matching what Array.IndexOf returns when the board's Logging name is
		/// not in LoggingNames. LogChunkSize is never sent to the board; GetLogChunksCount only
		/// assumes that each 'R' reply brings that many bytes.
		/// </summary>
		const int NotLogging = -1, LoggingEngine = 0, ProgramChunkSize = 256, LogChunkSize = 4096;
		// Programs before 2.00 have no loader, so such a board cannot take an update over Bluetooth.
		static readonly ProgramNumber FirstUpdatableProgram = new ProgramNumber(2, 0);

		/// <summary>
		/// Raised by Request when the board answers '!', carrying the board's reason text; Try
		/// tells it apart from link failures, which also disconnect.
		/// </summary>
		class RefusedException : Exception
		{
			public RefusedException(string reason) : base(reason) { }
		}

		/// <summary>
		/// connectLock keeps Connect and DisconnectNow from interleaving. requestLock keeps each
		/// request/reply pair whole and lets DisconnectNow close the connector only between
		/// requests.
		/// </summary>
		readonly object connectLock = new object(), requestLock = new object();
		IBoardBluetoothConnector connector;
		UserManager userManager;
		/// <summary>
		/// Index into LoggingNames of the logging now running, or NotLogging.
		/// </summary>
		int logging = NotLogging;
		/// <summary>
		/// Kept from Identify only to be copied into each log that ParseLog builds.
		/// </summary>
		string serialNumber;

		public IBoardBluetoothConnector Connector
		{
			set
			{
				connector = value;
			}
		}

		public UserManager UserManager
		{
			set
			{
				userManager = value;
			}
		}

		#region identification
		public bool IsConnected { get; private set; }
		public bool IsConnectedWithEcu { get; private set; }
		public string Vin { get; private set; }
		public string EngineNumber { get; private set; }
		public ProgramNumber ProgramNumber { get; private set; }
		public LogEcuType EcuType { get; private set; }
		public LogDataVersionType DataVersion { get; private set; }
		public bool DealerMode { get; private set; }
		public bool KeepClearedDTC { get; private set; }
		public bool FastScanSpeed { get; private set; }
		public List<DTCCode> DtcCodesList { get; private set; }

		public bool IsLoggingCAN
		{
			// Indices 1 to 3 are the CAN kinds, so NotLogging (-1) and engine logging (0) both
			// give false.
			get { return logging > LoggingEngine; }
		}
		#endregion

		public Board()
		{
			// ProgramNumber must exist before SetDisconnectedValues, which resets it in place.
			ProgramNumber = new ProgramNumber();
			SetDisconnectedValues();
		}

		#region connection
		public void Connect()
		{
			RunOffUiThread(() =>
			{
				lock (connectLock)
				{
					// IsConnected is checked under the lock, so a second Connect queued while one
					// is running returns without opening another link.
					if (IsConnected) return;
					Fire(Connecting);
					// When connecting fails, the concrete connector has already fired its own
					// event telling why; the board stays disconnected and Disconnected is not
					// raised.
					if (!connector.Connect()) return;
					// IsConnected must be true before Identify, because Request refuses to send
					// otherwise.
					IsConnected = true;
					Identify();
					// Without dealer mode, anyone may use the board. Otherwise the user must be
					// signed in and in the role, which is checked locally first and then with the
					// server, whose answer comes back through Authorized.
					if (!DealerMode)
					{
						Authorized(true, false);
					}
					else if (userManager.IsUserSignedInElseRequire())
					{
						// A board in dealer mode serves only a user in role SpecialistPlus.
						if (userManager.UserIsInRole(RoleName.SpecialistPlus))
						{
							Authorized(true, false);
						}
						else
						{
							userManager.VerifyRoleWithServer(RoleName.SpecialistPlus, Authorized);
						}
					}
					else
					{
						DisconnectNow();
					}
				}
			});
		}

		/// <summary>
		/// Final step of connecting, called directly or as the server role check's callback;
		/// verifiedWithServer tells NotAuthorized whether the refusal came from the server.
		/// </summary>
		void Authorized(bool inRole, bool verifiedWithServer)
		{
			if (!inRole)
			{
				if (NotAuthorized != null) NotAuthorized(verifiedWithServer);
				DisconnectNow();
				return;
			}
			Fire(Connected);
			Fire(StatusReceived);
			// Below 2.00 the board has no loader to update, so only a board at or above it but
			// below the bundled BoardProgram.Number is asked to update.
			if (ProgramNumber.IsLessThan(FirstUpdatableProgram))
			{
				Fire(OldBoardDetected);
			}
			else if (ProgramNumber.IsLessThan(BoardProgram.Number))
			{
				Fire(ProgramRequiresUpdate);
			}
		}

		public void Disconnect()
		{
			RunOffUiThread(DisconnectNow);
		}

		/// <summary>
		/// Disconnecting fires before the link closes, and Disconnected fires after the values are
		/// reset. Taking requestLock waits out a request in progress, so the connector is never
		/// closed mid-frame.
		/// </summary>
		void DisconnectNow()
		{
			lock (connectLock)
			{
				if (!IsConnected) return;
				Fire(Disconnecting);
				lock (requestLock)
				{
					// The flag drops before the connector closes, so a request that was waiting
					// for the lock then throws IOException instead of writing to a closed stream.
					IsConnected = false;
					connector.Disconnect();
				}
				SetDisconnectedValues();
				Fire(Disconnected);
			}
		}

		void SetDisconnectedValues()
		{
			IsConnectedWithEcu = DealerMode = KeepClearedDTC = FastScanSpeed = false;
			Vin = EngineNumber = "";
			ProgramNumber.SetDisconnectedValues();
			// A new list rather than Clear, so a list already handed out through DtcCodesList
			// keeps its items.
			DtcCodesList = new List<DTCCode>();
			logging = NotLogging;
		}

		void Identify()
		{
			// The reply is lines of key=value, and splitting into at most two parts lets a value
			// contain '='. Every key read below must be present, or the lookup throws
			// KeyNotFoundException.
			var fields = Lines(Request('I')).Select(l => l.Split(new[] { '=' }, 2)).ToDictionary(f => f[0], f => f[1]);
			// Program comes as major.minor; for example, "2.10" gives Major 2 and Minor 10.
			var number = fields["Program"].Split('.');
			ProgramNumber.Major = int.Parse(number[0]);
			ProgramNumber.Minor = int.Parse(number[1]);
			EcuType = (LogEcuType)Enum.Parse(typeof(LogEcuType), fields["Ecu"]);
			DataVersion = (LogDataVersionType)Enum.Parse(typeof(LogDataVersionType), fields["DataVersion"]);
			IsConnectedWithEcu = fields["EcuConnected"] == "1";
			serialNumber = fields["Serial"];
			Vin = fields["Vin"];
			EngineNumber = fields["EngineNumber"];
			DealerMode = fields["DealerMode"] == "1";
			KeepClearedDTC = fields["KeepClearedDTC"] == "1";
			FastScanSpeed = fields["FastScanSpeed"] == "1";
			// A name not in LoggingNames gives -1, which is NotLogging.
			logging = Array.IndexOf(LoggingNames, fields["Logging"]);
		}
		#endregion

		#region status, logging, DTC codes, modes
		/// <summary>
		/// One line of values in the layout of DataVersion, or null when it could not be read.
		/// </summary>
		public byte[] ReadStatusLine()
		{
			byte[] line = null;
			// This runs on the calling thread, unlike the other operations. A failure leaves line
			// null, and a broken link also disconnects the board through Try.
			Try(() => line = Request('S'));
			return line;
		}

		public void StartStopEngineLogging()
		{
			StartStopLogging(LoggingEngine);
		}

		public void StartStopCANMessagesLogging()
		{
			StartStopLogging(1);
		}

		public void StartStopCANAll250Logging()
		{
			StartStopLogging(2);
		}

		public void StartStopCANAll500Logging()
		{
			StartStopLogging(3);
		}

		void StartStopLogging(int kind)
		{
			RunOffUiThread(() =>
			{
				// Asking for the kind already running stops it with 'X'; any other kind is started
				// with 'L' and its index. Because logging changes only after Request returns, a
				// refused or failed request keeps the old state and fires no event.
				bool stop = logging == kind;
				Request(stop ? 'X' : 'L', stop ? new byte[0] : new[] { (byte)kind });
				logging = stop ? NotLogging : kind;
				if (kind == LoggingEngine)
				{
					Fire(stop ? LoggingEngineStopped : LoggingEngineStarted);
				}
				else
				{
					Fire(stop ? LoggingCANStopped : LoggingCANStarted);
				}
			});
		}

		public void ReadDTCCodes()
		{
			RunOffUiThread(() =>
			{
				// Each line is code;text, split at the first ';' so the text may hold more.
				DtcCodesList = Lines(Request('C')).Select(l => l.Split(new[] { ';' }, 2))
					.Select(f => new DTCCode { Code = f[0], Text = f[1] }).ToList();
				Fire(DTCCodesUpdated);
			});
		}

		public void ClearDTCCodes()
		{
			RunOffUiThread(() =>
			{
				Request('E');
				// The list is emptied only after the board has accepted 'E'.
				DtcCodesList = new List<DTCCode>();
				Fire(DTCCodesCleared);
			});
		}

		public void ChangeScanSpeed()
		{
			ChangeMode(0, !FastScanSpeed, ScanSpeedChanged);
		}

		public void ChangeDealerMode()
		{
			ChangeMode(1, !DealerMode, DealerModeChanged);
		}

		public void ChangeKeepClearedDTC()
		{
			ChangeMode(2, !KeepClearedDTC, KeepClearedDTCChanged);
		}

		/// <summary>
		/// A mode can change what else the board reports (dealer mode releases the ECU), so the
		/// identification is read again.
		/// </summary>
		void ChangeMode(byte mode, bool on, Action changed)
		{
			RunOffUiThread(() =>
			{
				// The payload is the mode number (0 scan speed, 1 dealer mode, 2 keep cleared DTC)
				// followed by 1 or 0. The target value was computed from the property when the
				// public method was called.
				Request('M', mode, (byte)(on ? 1 : 0));
				Identify();
				Fire(StatusReceived);
				Fire(changed);
			});
		}
		#endregion

		#region logs
		/// <summary>
		/// The board's logs; an empty list when they could not be read.
		/// </summary>
		public void ReadLogsList(Action<List<Log>> finished)
		{
			RunOffUiThread(() =>
			{
				var logs = new List<Log>();
				// A failure leaves logs as the empty list, so finished runs either way.
				Try(() => logs = Lines(Request('G')).Select(ParseLog).ToList());
				finished(logs);
			});
		}

		Log ParseLog(string line)
		{
			// Fields in order are number, type, data version, ECU type, speed, data size in bytes,
			// and creation time in UTC as yyyy-MM-dd HH:mm:ss, which is turned into local time.
			var fields = line.Split(';');
			var log = new Log
			{
				Location = LogLocation.OnBoard,
				Number = int.Parse(fields[0]),
				Type = (LogType)Enum.Parse(typeof(LogType), fields[1]),
				DataVersionType = (LogDataVersionType)Enum.Parse(typeof(LogDataVersionType), fields[2]),
				EcuType = (LogEcuType)Enum.Parse(typeof(LogEcuType), fields[3]),
				SpeedType = (LogSpeedType)Enum.Parse(typeof(LogSpeedType), fields[4]),
				DataSize = int.Parse(fields[5]),
				CreationDate = DateTime.SpecifyKind(DateTime.ParseExact(fields[6], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), DateTimeKind.Utc).ToLocalTime(),
				SerialNumber = serialNumber,
				Vin = Vin,
				EngineNumber = EngineNumber
			};
			if (log.IsConvertableToCsv)
			{
				// Integer division counts whole packets only; for example, 1010 bytes with a
				// packet size of 20 give 50.
				log.ValuePacketsCount = log.DataSize / LogDataVersion.GetValuePacketSize(log.DataVersionType);
			}
			return log;
		}

		public int GetLogChunksCount(Log log)
		{
			// Ceiling division: 10000 bytes give (10000 + 4095) / 4096 = 3 chunks, and 0 bytes
			// give none.
			return (log.DataSize + LogChunkSize - 1) / LogChunkSize;
		}

		/// <summary>
		/// Reads the log's values in chunks, raising progressed(1) after each; finished gets null when
		/// the reading failed.
		/// </summary>
		public void ReadLog(Log log, Action<int> progressed, Action<byte[]> finished)
		{
			RunOffUiThread(() =>
			{
				var data = new MemoryStream();
				bool read = Try(() =>
				{
					// Each 'R' sends the log number (2 bytes) and the offset reached so far (4
					// bytes). The board decides how much each reply carries, and the loop ends
					// once DataSize bytes or more are held.
					while (data.Length < log.DataSize)
					{
						var chunk = Request('R', BitConverter.GetBytes((ushort)log.Number).Concat(BitConverter.GetBytes((int)data.Length)).ToArray());
						// An empty reply before DataSize is reached would loop forever; the
						// IOException makes Try report it and disconnect.
						if (chunk.Length == 0) throw new IOException("The log ended early");
						data.Write(chunk);
						progressed(1);
					}
				});
				// A log with DataSize 0 sends no request and finishes with an empty array, not
				// null.
				finished(read ? data.ToArray() : null);
			});
		}

		public void DeleteLog(Log log, Action<bool> finished)
		{
			// finished gets true only when the board accepted 'D'.
			RunOffUiThread(() => finished(Try(() => Request('D', BitConverter.GetBytes((ushort)log.Number)))));
		}
		#endregion

		#region program update
		/// <summary>
		/// Sends the bundled image in chunks (progress in bytes); the board then runs BoardProgram.Number.
		/// </summary>
		public void TransferProgramUpdate()
		{
			RunOffUiThread(() =>
			{
				var image = BoardProgram.GetRequiredBoardProgramCode();
				if (ProcessingStarted != null)
				{
					// The total passed here is the image length, matching the byte counts later
					// given to ProcessingProgressed.
					ProcessingStarted("ViewBoardTransferProgramTitle", "ViewBoardTransferProgramMessage", false, image.Length);
				}
				bool updated = Try(() =>
				{
					// 'U' announces the program number and the image length in 4 bytes before any
					// data is sent.
					Request('U', new[] { (byte)BoardProgram.Number.Major, (byte)BoardProgram.Number.Minor }
						.Concat(BitConverter.GetBytes(image.Length)).ToArray());
					// A 600-byte image goes out as 256, 256 and 88 bytes, with Take cutting the
					// last chunk short.
					for (int offset = 0; offset < image.Length; offset += ProgramChunkSize)
					{
						var chunk = image.Skip(offset).Take(ProgramChunkSize).ToArray();
						Request('W', chunk);
						if (ProcessingProgressed != null) ProcessingProgressed(chunk.Length);
					}
					// 'F' ends the transfer, and Identify then reads the program number the board
					// now runs.
					Request('F');
					Identify();
				});
				// ProcessingStopped fires whether or not the transfer worked, before the outcome
				// event.
				Fire(ProcessingStopped);
				Fire(updated ? ProgramUpdated : ProgramUpdateFailed);
			});
		}
		#endregion

		#region requests
		byte[] Request(char command, params byte[] payload)
		{
			lock (requestLock)
			{
				if (!IsConnected) throw new IOException("The board is not connected");
				// The header is the command, then the payload length's low byte and high byte; a
				// 300-byte payload sends 0x2C, 0x01.
				connector.OutputStream.Write(new[] { (byte)command, (byte)payload.Length, (byte)(payload.Length >> 8) }.Concat(payload).ToArray());
				connector.OutputStream.Flush();
				var header = Read(3);
				// The reply body is read in full even for '!', so the next frame starts at a
				// header. Since << binds tighter than |, the high byte is shifted before it is
				// combined.
				var reply = Read(header[1] | header[2] << 8);
				if (header[0] == '!') throw new RefusedException(Encoding.UTF8.GetString(reply));
				if (header[0] != command) throw new IOException("Unexpected reply from the board");
				return reply;
			}
		}

		byte[] Read(int count)
		{
			var bytes = new byte[count];
			// ReadExactly blocks until count bytes arrive. When the stream ends first it throws
			// EndOfStreamException, an IOException, which Try treats as a broken link.
			connector.InputStream.ReadExactly(bytes);
			return bytes;
		}

		static string[] Lines(byte[] text)
		{
			// Empty entries are dropped, so an empty payload or a trailing newline adds no lines.
			return Encoding.UTF8.GetString(text).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
		}

		void RunOffUiThread(Action work)
		{
			// Try catches refusals and stream errors inside the task, so they end in ErrorOccurred
			// rather than in a faulted task.
			Task.Run(() => Try(work));
		}

		/// <summary>
		/// Runs the requests of one job: a refusal is reported, a broken link also disconnects.
		/// </summary>
		bool Try(Action work)
		{
			try
			{
				work();
				return true;
			}
			catch (RefusedException)
			{
				Fire(ErrorOccurred, "ViewBoardRequestRefused");
			}
			catch (Exception e) when (e is IOException || e is ObjectDisposedException)
			{
				Fire(ErrorOccurred, "ViewConnectionWithBoardErrorOccurred");
				// When the job already holds connectLock, as in Connect, DisconnectNow reenters
				// it, which Monitor allows on the same thread.
				DisconnectNow();
			}
			return false;
		}

		void Fire(Action handler)
		{
			if (handler != null) handler();
		}

		void Fire(Action<string> handler, string name)
		{
			if (handler != null) handler(name);
		}
		#endregion
	}
}
