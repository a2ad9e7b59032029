using System;

namespace LanraRio
{
	/// <summary>
	/// A fault code stored in the ECU, as the board reads it: the code (e.g. P0171) and its text.
	/// </summary>
	public class DTCCode
	{
		public string Code { get; set; }
		public string Text { get; set; }
	}
}
