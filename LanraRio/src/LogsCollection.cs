using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyraNor;

namespace LanraRio
{
	/// <summary>
	/// The logs the list shows: the board's while it is connected, then the phone's. The list's
	/// positions are the indexes the commands use.
	/// </summary>
	public class LogsCollection
	{
		#region events
		public event Action Changed;
		public event Action<string> ErrorOccurred;
		public event Action<string, string, bool, int> MoveLogStarted;
		public event Action<int> MoveLogProgressed;
		public event Action MoveLogStopped;
		public event Action FileSaved;
		#endregion

		/// <summary>
		/// The intent extra that carries the log's index to the child screens.
		/// </summary>
		public const string IndexKey = "LogIndex";

		IDataRepository dataRepository;
		Board board;
		UserManager userManager;
		Server server;
		Configuration configuration;
		List<Log> boardLogs = new List<Log>();
		List<Log> logs = new List<Log>();

		public IDataRepository DataRepository { set { dataRepository = value; } }
		public UserManager UserManager { set { userManager = value; } }
		public Server Server { set { server = value; } }
		public Configuration Configuration { set { configuration = value; } }

		public Board Board
		{
			set
			{
				board = value;
				board.Connected += RefreshBoardLogs;
				board.LoggingEngineStopped += RefreshBoardLogs;
				board.LoggingCANStopped += RefreshBoardLogs;
				board.Disconnected += HandleBoardDisconnected;
			}
		}

		void HandleBoardDisconnected()
		{
			boardLogs = new List<Log>();
			FireChanged();
		}

		void RefreshBoardLogs()
		{
			board.ReadLogsList(list =>
			{
				boardLogs = list;
				FireChanged();
			});
		}

		public List<Log> GetLogs()
		{
			logs = boardLogs.Concat(dataRepository.Files.GetLogs()).ToList();
			return logs;
		}

		public Log GetLog(int index)
		{
			return logs[index];
		}

		/// <summary>
		/// The phone's log with its values read from the files.
		/// </summary>
		public Log GetLogWithValues(int index)
		{
			Log log = GetLog(index);
			log.ValuesData = dataRepository.Files.ReadLogValues(log);
			return log;
		}

		/// <summary>
		/// Reads the log from the board with progress, keeps it on the phone and deletes it on the board.
		/// </summary>
		public void GetLogFromBoard(Log log)
		{
			FireMoveLogStarted("ViewLogMoveTitle", "ViewLogMoveMessage", false, board.GetLogChunksCount(log));
			board.ReadLog(log, FireMoveLogProgressed, data =>
			{
				FireMoveLogStopped();
				if (data == null)
				{
					FireErrorOccurred("ViewLogMoveError");
					return;
				}
				log.ValuesData = data;
				log.Location = LogLocation.OnMobile;
				dataRepository.Files.SaveLog(log);
				log.ValuesData = null;
				board.DeleteLog(log, deleted => RefreshBoardLogs());
			});
		}

		public void DeleteLog(int index)
		{
			Log log = GetLog(index);
			if (log.Location == LogLocation.OnBoard)
			{
				board.DeleteLog(log, deleted => RefreshBoardLogs());
			}
			else
			{
				dataRepository.Files.DeleteLog(log);
				FireChanged();
			}
		}

		public void SaveNotes(Log log, string notes)
		{
			log.Notes = notes;
			dataRepository.Files.SaveLog(log);
			FireChanged();
		}

		/// <summary>
		/// Needs a signed-in user; the log is marked uploaded when the server took it.
		/// </summary>
		public void UploadLogToServer(Log log)
		{
			if (userManager.IsUserSignedInElseRequire())
			{
				log.ValuesData = dataRepository.Files.ReadLogValues(log);
				server.UploadLog(userManager.User, log, uploaded =>
				{
					log.ValuesData = null;
					if (uploaded)
					{
						log.UploadedToServer = true;
						dataRepository.Files.SaveLog(log);
						FireChanged();
					}
				});
			}
		}

		/// <summary>
		/// Saves the values as CSV and, beside them, the table of the AFR over rpm and pressure.
		/// </summary>
		public void SaveAsCsvFile(Log log)
		{
			Task.Run(() =>
			{
				log.ValuesData = dataRepository.Files.ReadLogValues(log);
				dataRepository.Files.SaveExportFile(log.CsvFileName, log.GetCsvData(configuration));
				dataRepository.Files.SaveExportFile(log.GetTableCsvFileName(StatusValueType.Afr), log.GetTableCsvData(StatusValueType.Afr, configuration));
				log.ValuesData = null;
				FireFileSaved();
			});
		}

		#region fire events
		void FireChanged()
		{
			if (Changed != null)
			{
				Changed();
			}
		}

		void FireErrorOccurred(string messageName)
		{
			if (ErrorOccurred != null)
			{
				ErrorOccurred(messageName);
			}
		}

		void FireMoveLogStarted(string titleName, string messageName, bool indeterminate, int progressMax)
		{
			if (MoveLogStarted != null)
			{
				MoveLogStarted(titleName, messageName, indeterminate, progressMax);
			}
		}

		void FireMoveLogProgressed(int progress)
		{
			if (MoveLogProgressed != null)
			{
				MoveLogProgressed(progress);
			}
		}

		void FireMoveLogStopped()
		{
			if (MoveLogStopped != null)
			{
				MoveLogStopped();
			}
		}

		void FireFileSaved()
		{
			if (FileSaved != null)
			{
				FileSaved();
			}
		}
		#endregion
	}
}
