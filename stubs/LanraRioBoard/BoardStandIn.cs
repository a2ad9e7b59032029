// Stand-in for the LanraRio board, the device at the far end of Bluetooth: it listens on 127.0.0.1
// (the phone's RFCOMM socket is a TCP connection there) and serves the app's Board with real state.
//
// Frames, both ways: command (1 ASCII byte) | payload length (2 bytes, little-endian) | payload.
// A reply carries the command of its request; a refused request is answered by '!' and the reason as text.
// Texts are UTF-8, lists one item a line ('\n'), numbers little-endian.
//   'I'                 identification: lines key=value: Program (major.minor), Serial, Ecu (Siemens|Bosch),
//                       DataVersion (v20160315|v20171116), EcuConnected, Vin, EngineNumber, DealerMode,
//                       KeepClearedDTC, FastScanSpeed (0|1), Logging (None|Engine|CANMessages|CANAll250|CANAll500)
//   'S'                 one status line of values in the LogDataVersion layout of DataVersion
//   'L' type            start logging: 0 engine, 1 CAN messages, 2 all CAN 250, 3 all CAN 500
//   'X'                 stop logging: the new log's id (2 bytes)
//   'G'                 the log list: lines id;type (Engine|CAN|AllCAN);dataVersion (CANbytes for CAN);ecu;
//                       speed (Normal|Fast);size in bytes;start (yyyy-MM-dd HH:mm:ss, UTC)
//   'R' id(2) offset(4) a chunk of the log from offset: up to 4096 bytes, none past the end
//   'D' id(2)           delete the log
//   'C'                 the stored DTC codes: lines code;text (code as P0171)
//   'E'                 clear the stored DTC codes
//   'M' mode on         switch a mode (0 fast scan speed, 1 dealer mode, 2 keep cleared DTC) on (1) or off (0)
//   'U' major minor size(4)  begin a program update (refused by a board too old to update: program before 2.00)
//   'W' bytes           the next chunk of the program image: bytes received so far (4 bytes)
//   'F'                 finish: the image must have the announced size and be valid Intel HEX; the board runs it
// Engine logs hold status lines at the log speed (10 a second, 20 with fast scan speed); CAN logs hold the
// raw frames seen on the bus (id 2 bytes big-endian, length, 8 data bytes). The ECU link needs an ECU and
// is released to the dealer's tester in dealer mode; 'S', 'L', 'C' and 'E' need it.
// As a board's memory would, the stand-in keeps counting its log numbers across starts: the next number is
// kept in the temporary folder, in lanrario-board-<port> (not for port 0, a fresh board on any free port).
// Start: dotnet run --project stubs/LanraRioBoard -- [port] [--program 2.05] [--old-board] [--dealer]
//        [--no-ecu] [--bosch] [--v20171116]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CyraNor;

namespace LanraRioBoard
{
	public class BoardOptions
	{
		public string Program = "2.10";
		public bool DealerMode, NoEcu;
		public LogEcuType Ecu = LogEcuType.Siemens;
		public LogDataVersionType DataVersion = LogDataVersionType.v20160315;

		public static BoardOptions Parse(string[] args)
		{
			var options = new BoardOptions();
			for (int i = 0; i < args.Length; i++)
			{
				switch (args[i])
				{
					case "--program": options.Program = args[++i]; break;
					case "--old-board": options.Program = "1.20"; break;
					case "--dealer": options.DealerMode = true; break;
					case "--no-ecu": options.NoEcu = true; break;
					case "--bosch": options.Ecu = LogEcuType.Bosch; break;
					case "--v20171116": options.DataVersion = LogDataVersionType.v20171116; break;
				}
			}
			return options;
		}
	}

	public class BoardStandIn : IDisposable
	{
		class Log
		{
			public int Id;
			public LogType Type;
			public LogDataVersionType DataVersion;
			public LogSpeedType Speed;
			public DateTime Start;
			public MemoryStream Data = new MemoryStream();
		}

		static readonly string[] LoggingNames = { "None", "Engine", "CANMessages", "CANAll250", "CANAll500" };
		static readonly int[] CanFramesPerLine = { 0, 0, 2, 6, 12 };
		readonly TcpListener listener;
		readonly List<TcpClient> clients = new List<TcpClient>();
		readonly Engine engine = new Engine();
		readonly Dictionary<int, Log> logs = new Dictionary<int, Log>();
		readonly BoardOptions options;
		readonly Timer ticker;
		readonly string stateFile;
		Version program;
		bool dealerMode, keepClearedDTC, fastScanSpeed;
		int logging, ticks, nextLogId = 1;
		Log log;
		MemoryStream update;
		Version updateProgram;
		int updateSize;

		public int Port { get; private set; }

		public static void Main(string[] args)
		{
			int port = args.Select(a => int.TryParse(a, out int p) ? p : 0).FirstOrDefault(p => p > 0, 5081);
			var board = Start(port, BoardOptions.Parse(args));
			Console.WriteLine("LanraRio board stand-in on 127.0.0.1:{0}, program {1}", board.Port, Number(board.program));
			Thread.Sleep(Timeout.Infinite);
		}

		public static BoardStandIn Start(int port, BoardOptions options)
		{
			return new BoardStandIn(port, options);
		}

		BoardStandIn(int port, BoardOptions options)
		{
			this.options = options;
			program = Version.Parse(options.Program);
			dealerMode = options.DealerMode;
			engine.EcuType = options.Ecu;
			engine.DataVersion = options.DataVersion;
			stateFile = port > 0 ? Path.Combine(Path.GetTempPath(), "lanrario-board-" + port) : null;
			if (stateFile != null && File.Exists(stateFile)) nextLogId = int.Parse(File.ReadAllText(stateFile));
			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Port = ((IPEndPoint)listener.LocalEndpoint).Port;
			new Thread(Accept) { IsBackground = true }.Start();
			ticker = new Timer(Tick, null, 50, 50);
		}

		public void Stop()
		{
			ticker.Dispose();
			listener.Stop();
			lock (clients) clients.ForEach(c => c.Close());
		}

		public void Dispose()
		{
			Stop();
		}

		bool EcuConnected
		{
			get { return !options.NoEcu && !dealerMode; }
		}

		void Accept()
		{
			try
			{
				while (true)
				{
					var client = listener.AcceptTcpClient();
					lock (clients) clients.Add(client);
					new Thread(() => Serve(client)) { IsBackground = true }.Start();
				}
			}
			catch (Exception e) when (e is SocketException || e is InvalidOperationException) { }
		}

		void Serve(TcpClient client)
		{
			try
			{
				var stream = client.GetStream();
				var header = new byte[3];
				while (true)
				{
					stream.ReadExactly(header);
					var payload = new byte[header[1] | header[2] << 8];
					stream.ReadExactly(payload);
					var command = (char)header[0];
					byte[] reply;
					try
					{
						lock (engine) reply = Handle(command, payload);
					}
					catch (InvalidOperationException e)
					{
						command = '!';
						reply = Encoding.UTF8.GetBytes(e.Message);
					}
					stream.Write(new[] { (byte)command, (byte)reply.Length, (byte)(reply.Length >> 8) }.Concat(reply).ToArray());
				}
			}
			catch (Exception e) when (e is IOException || e is ObjectDisposedException) { }
			finally
			{
				client.Close();
				lock (clients) clients.Remove(client);
			}
		}

		byte[] Handle(char command, byte[] payload)
		{
			switch (command)
			{
				case 'I':
					return Text(string.Join("\n",
						"Program=" + Number(program), "Serial=LR2-004711", "Ecu=" + engine.EcuType,
						"DataVersion=" + engine.DataVersion, "EcuConnected=" + Bit(EcuConnected),
						"Vin=" + (EcuConnected ? "VSSZZZ6JZ9R012345" : ""), "EngineNumber=" + (EcuConnected ? "CGG 104233" : ""),
						"DealerMode=" + Bit(dealerMode), "KeepClearedDTC=" + Bit(keepClearedDTC),
						"FastScanSpeed=" + Bit(fastScanSpeed), "Logging=" + LoggingNames[logging]));
				case 'S':
					NeedEcu();
					return engine.StatusLine();
				case 'L':
					NeedEcu();
					Check(logging == 0, "already logging");
					Check(payload.Length == 1 && payload[0] < 4, "unknown log type");
					logging = payload[0] + 1;
					log = new Log
					{
						Id = nextLogId++, Start = DateTime.UtcNow,
						Type = logging == 1 ? LogType.Engine : logging == 2 ? LogType.CAN : LogType.AllCAN,
						DataVersion = logging == 1 ? engine.DataVersion : LogDataVersionType.CANbytes,
						Speed = fastScanSpeed ? LogSpeedType.Fast : LogSpeedType.Normal
					};
					if (stateFile != null) File.WriteAllText(stateFile, nextLogId.ToString());
					return new byte[0];
				case 'X':
					Check(logging != 0, "not logging");
					logging = 0;
					logs[log.Id] = log;
					return new[] { (byte)log.Id, (byte)(log.Id >> 8) };
				case 'G':
					return Text(string.Join("\n", logs.Values.Select(l => string.Join(";", l.Id, l.Type, l.DataVersion,
						engine.EcuType, l.Speed, l.Data.Length, l.Start.ToString("yyyy-MM-dd HH:mm:ss")))));
				case 'R':
					var data = FindLog(payload).Data.ToArray();
					int offset = Math.Min(BitConverter.ToInt32(payload, 2), data.Length);
					return data.Skip(offset).Take(4096).ToArray();
				case 'D':
					logs.Remove(FindLog(payload).Id);
					return new byte[0];
				case 'C':
					NeedEcu();
					return Text(string.Join("\n", engine.Dtc.Select(c => "P" + c.ToString("X4") + ";" + Engine.DtcTexts[c])));
				case 'E':
					NeedEcu();
					engine.Dtc.Clear();
					return new byte[0];
				case 'M':
					Check(payload.Length == 2 && payload[0] < 3, "unknown mode");
					if (payload[0] == 0) fastScanSpeed = payload[1] == 1;
					else if (payload[0] == 1) dealerMode = payload[1] == 1;
					else keepClearedDTC = payload[1] == 1;
					return new[] { payload[1] };
				case 'U':
					Check(program >= new Version(2, 0), "this board cannot be updated");
					Check(logging == 0, "logging");
					updateProgram = new Version(payload[0], payload[1]);
					updateSize = BitConverter.ToInt32(payload, 2);
					update = new MemoryStream();
					return new byte[0];
				case 'W':
					Check(update != null, "no update begun");
					update.Write(payload);
					return BitConverter.GetBytes((int)update.Length);
				case 'F':
					Check(update != null && update.Length == updateSize && IsIntelHex(update.ToArray()), "invalid program image");
					program = updateProgram;
					update = null;
					return new byte[0];
				default:
					throw new InvalidOperationException("unknown command " + command);
			}
		}

		void Tick(object state)
		{
			lock (engine)
			{
				engine.Tick(keepClearedDTC);
				if (logging == 0 || (log.Speed == LogSpeedType.Normal && ++ticks % 2 == 0)) return;
				log.Data.Write(logging == 1 ? engine.StatusLine() : engine.CanFrames(CanFramesPerLine[logging]));
			}
		}

		Log FindLog(byte[] payload)
		{
			Check(payload.Length >= 2 && logs.ContainsKey(BitConverter.ToUInt16(payload, 0)), "no such log");
			return logs[BitConverter.ToUInt16(payload, 0)];
		}

		void NeedEcu()
		{
			Check(EcuConnected, dealerMode ? "in dealer mode" : "no ECU connected");
		}

		static void Check(bool condition, string reason)
		{
			if (!condition) throw new InvalidOperationException(reason);
		}

		static string Number(Version version)
		{
			return version.Major + "." + version.Minor.ToString("D2");
		}

		static string Bit(bool value)
		{
			return value ? "1" : "0";
		}

		static byte[] Text(string text)
		{
			return Encoding.UTF8.GetBytes(text);
		}

		/// <summary>
		/// Every line a record ":LLAAAATT…CC" whose bytes sum to 0, the last one the end-of-file record.
		/// </summary>
		static bool IsIntelHex(byte[] image)
		{
			var lines = Encoding.ASCII.GetString(image).Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(l => l.Trim()).ToList();
			return lines.Count > 0 && lines.Last() == ":00000001FF" && lines.All(l =>
			{
				if (l.Length < 11 || l.Length % 2 == 0 || l[0] != ':') return false;
				try
				{
					var bytes = Convert.FromHexString(l.Substring(1));
					return bytes.Length == bytes[0] + 5 && bytes.Sum(b => b) % 256 == 0;
				}
				catch (FormatException) { return false; }
			});
		}
	}
}
