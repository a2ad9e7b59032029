using System;

namespace LanraRio
{
	public interface ILogNotesView
	{
		event Action Created;
		event Action SaveClicked;
		string ViewTitle { set; }
		string Notes { get; set; }
		void Close();
	}

	/// <summary>
	/// Edits the notes of a phone log, which go with it to the server.
	/// </summary>
	public class LogNotesController
	{
		ILogNotesView view;
		LogsCollection logs;
		Log log;

		public LogNotesController(ILogNotesView view, LogsCollection logs, Log log)
		{
			this.view = view;
			this.logs = logs;
			this.log = log;
			view.Created += HandleViewCreated;
			view.SaveClicked += HandleSaveClicked;
		}

		void HandleViewCreated()
		{
			view.ViewTitle = log.ToString();
			view.Notes = log.Notes;
		}

		void HandleSaveClicked()
		{
			logs.SaveNotes(log, view.Notes);
			view.Close();
		}
	}
}
