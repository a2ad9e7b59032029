using CyraNor;
using Resources = CyraNor.Properties.Resources;

namespace LanraRio
{
	/// <summary>
	/// None is 0, the parent type of the top-level actions.
	/// </summary>
	public enum UserActionType
	{
		None,
		OnlineLocation,
		OnlineLog,
		ScanSpeed,
		DealerMode,
		ReadDTC,
		ClearDTC,
		KeepClearedDTC,
		Configuration,
		AfrUnit,
		PressureUnit,
		TemperatureUnit,
		DecimalSeparator,
		LambdaCalibration,
		StartOnlineLocationWhenAppStarts,
		LogCAN,
		LogCANMessages,
		LogAllCAN250,
		LogAllCAN500,
		ResetWorkingHours,
		CodeKey,
		ReFlashECMTune,
		ReFlashECMOrg,
		ResetThrottle,
		Activations,
		ActivateFuelPump,
		ActivateCoil1,
		ActivateCoil2,
		ActivateCoil3,
		ActivateInjector1,
		ActivateInjector2,
		ActivateInjector3,
		History
	}

	public class UserAction
	{
		public UserActionType Type { get; set; }
		public UserActionType ParentType { get; set; }
		public string NameResourceId { get; set; }
		public bool IsParent { get; set; }
		public bool Switchable { get; set; }
		public bool RequiresRole { get; set; }
		public RoleName Role { get; set; }
		public bool Enabled { get; set; }
		public bool On { get; set; }

		#region Subname
		string subname;
		string subnameResourceId;

		/// <summary>
		/// The text under the name: the resource's text when a resource is set, else the plain text.
		/// </summary>
		public string Subname
		{
			get
			{
				return subnameResourceId != null ? Resources.ResourceManager.GetString(subnameResourceId) : subname;
			}
		}

		/// <summary>
		/// Returns true only when the subname changed.
		/// </summary>
		public bool ChangeSubnameResourceId(string resourceId)
		{
			if (resourceId == subnameResourceId)
			{
				return false;
			}
			subnameResourceId = resourceId;
			return true;
		}

		public bool ChangeSubname(string text)
		{
			if (text == subname && subnameResourceId == null)
			{
				return false;
			}
			subname = text;
			subnameResourceId = null;
			return true;
		}
		#endregion
	}
}
