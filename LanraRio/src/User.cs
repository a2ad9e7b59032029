using System;
using CyraNor;

namespace LanraRio
{
	public class User
	{
		public string UserName { get; set; }
		public string Password { get; set; }
		public bool SavePassword { get; set; }

		/// <summary>
		/// One value per RoleName, indexed by its number.
		/// </summary>
		public bool[] Roles { get; set; }

		public User()
		{
			UserName = "";
			Password = "";
			SavePassword = true;
			Roles = new bool[Enum.GetValues(typeof(RoleName)).Length];
		}

		public bool IsInRole(RoleName roleName)
		{
			return Roles[(int)roleName];
		}
	}
}
