using System;
using CyraNor;

namespace LanraRio
{
	/// <summary>
	/// The board program bundled with the app: its number and its image (Assets/LanraRioBT.hex).
	/// </summary>
	public static class BoardProgram
	{
		static IDataRepository dataRepository;
		public static IDataRepository DataRepository
		{
			set
			{
				dataRepository = value;
			}
		}

		public static readonly ProgramNumber Number = new ProgramNumber(2, 10);

		public static byte[] GetRequiredBoardProgramCode()
		{
			return dataRepository.GetRequiredBoardProgramCode();
		}
	}
}
