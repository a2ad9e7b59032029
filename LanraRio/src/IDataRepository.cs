using System;
using CyraNor;

namespace LanraRio
{
	/// <summary>
	/// Where the model objects load and save what the phone keeps: preferences, files and the
	/// board program image.
	/// </summary>
	public interface IDataRepository
	{
		IFilesRepository Files { get; }

		Byte[] GetRequiredBoardProgramCode();

		void GetAlarmBaseValue(StatusValue statusValue);
		void SaveAlarmBaseValue(StatusValue statusValue);

		void GetBankValueType(ValueBank valueBank);
		void SaveBankValueType(ValueBank valueBank);
		void GetOneAndOnlyBank(ValuesBanksCollection valuesBanksCollection);
		void SaveOneAndOnlyBank(ValuesBanksCollection valuesBanksCollection);

		void GetConfigurationValues(Configuration configuration);
		void SaveConfigurationValues(Configuration configuration);

		void GetUserRolesAndValidityTimes(UserManager userManager);
		void SaveUserRolesAndValidityTimes(UserManager userManager);
	}
}
