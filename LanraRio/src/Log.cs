using CyraNor;

namespace LanraRio
{
	public enum LogLocation
	{
		OnBoard,
		OnMobile
	}

	/// <summary>
	/// A log on the board or on the phone. Number is the board's number of the log, kept when the
	/// log moves to the phone.
	/// </summary>
	public class Log : LogBase
	{
		public LogLocation Location { get; set; }
		public bool UploadedToServer { get; set; }
		public int Number { get; set; }
		public int DataSize { get; set; }

		public override string Id
		{
			get { return Number.ToString(); }
		}

		public override int SizeBytes
		{
			get { return DataSize; }
		}

		public override string ToString()
		{
			return string.Format("{0}  {1}  {2}  {3}", CreationDateFormatted, TypeFormatted, TimeLengthFormatted, SizeKiloBytesFormatted);
		}
	}
}
