using System;

namespace LanraRio
{
	/// <summary>
	/// The files the app keeps under its root folder (the app's files directory).
	/// </summary>
	public interface IFilesRepository
	{
	}

	public class FilesRepository : IFilesRepository
	{
		string rootPath;

		public FilesRepository(string rootPath)
		{
			this.rootPath = rootPath;
		}
	}
}
