/*
 * Stores phone logs, with their values loaded separately by ReadLogValues, plus chat messages and
 * exported files.
 */
using System.Collections.Generic;
using CyraNor;

namespace LanraRio
{
	public interface IFilesRepository
	{
		List<Log> GetLogs();
		void SaveLog(Log log);
		byte[] ReadLogValues(Log log);
		void DeleteLog(Log log);
		List<Message> ReadMessages();
		void SaveMessage(Message message);
		void SaveExportFile(string fileName, byte[] data);
	}
}
