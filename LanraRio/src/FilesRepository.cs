using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using CyraNor;

namespace LanraRio
{
	/// <summary>
	/// Files of the app: logs moved to the phone (values and their description), chat messages and
	/// CSV exports, each kind in its folder under the root.
	/// </summary>
	public class FilesRepository : IFilesRepository
	{
		readonly string logsPath;
		readonly string messagesPath;
		readonly string exportsPath;
		readonly XmlSerializer logSerializer = new XmlSerializer(typeof(Log));

		public FilesRepository(string rootPath)
		{
			logsPath = Directory.CreateDirectory(Path.Combine(rootPath, "logs")).FullName;
			messagesPath = Directory.CreateDirectory(Path.Combine(rootPath, "messages")).FullName;
			exportsPath = Directory.CreateDirectory(Path.Combine(rootPath, "exports")).FullName;
		}

		#region Logs
		string GetDescriptionPath(Log log)
		{
			return Path.Combine(logsPath, Path.ChangeExtension(log.FileName, ".xml"));
		}

		public List<Log> GetLogs()
		{
			return Directory.GetFiles(logsPath, "*.xml").Select(path =>
			{
				using (var stream = File.OpenRead(path))
				{
					return (Log)logSerializer.Deserialize(stream);
				}
			}).OrderByDescending(l => l.CreationDate).ToList();
		}

		/// <summary>
		/// Writes the description, and the values beside it when the log holds them.
		/// </summary>
		public void SaveLog(Log log)
		{
			byte[] valuesData = log.ValuesData;
			if (valuesData != null)
			{
				File.WriteAllBytes(Path.Combine(logsPath, log.FileName), valuesData);
			}
			log.ValuesData = null;
			using (var stream = File.Create(GetDescriptionPath(log)))
			{
				logSerializer.Serialize(stream, log);
			}
			log.ValuesData = valuesData;
		}

		public byte[] ReadLogValues(Log log)
		{
			return File.ReadAllBytes(Path.Combine(logsPath, log.FileName));
		}

		public void DeleteLog(Log log)
		{
			File.Delete(Path.Combine(logsPath, log.FileName));
			File.Delete(GetDescriptionPath(log));
		}
		#endregion

		#region Messages
		public List<Message> ReadMessages()
		{
			return Directory.GetFiles(messagesPath).Select(path => Message.Deserialize(File.ReadAllText(path)))
				.OrderBy(m => m.DateTimeUTC.GetUTCDateTime()).ToList();
		}

		/// <summary>
		/// Messages between the same pair within one second share an Id, so the file name adds a hash
		/// of the content that stays the same across re-saves and runs.
		/// </summary>
		public void SaveMessage(Message message)
		{
			var contentHash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(message.Content))).Substring(0, 8);
			File.WriteAllText(Path.Combine(messagesPath, message.Id + "-" + contentHash + ".txt"), message.Serialize());
		}
		#endregion

		public void SaveExportFile(string fileName, byte[] data)
		{
			File.WriteAllBytes(Path.Combine(exportsPath, fileName), data);
		}
	}
}
