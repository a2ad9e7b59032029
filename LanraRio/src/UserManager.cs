using System;
using System.Collections.Generic;
using System.Linq;
using CyraNor;
using Resources = CyraNor.Properties.Resources;

namespace LanraRio
{
	/// <summary>
	/// The signed-in user and his roles. The roles come from the server and are kept in the data
	/// repository; they count only from their last check with the server until RolesValidityPeriod
	/// has passed, after which a role must be verified with the server again.
	/// </summary>
	public class UserManager
	{
		#region events
		public event Action Changed;
		public event Action SignInRequired;
		public event Action<string, string> SignInStarted;
		public event Action SignInStopped;
		#endregion

		#region data repository
		IDataRepository dataRepository;
		public IDataRepository DataRepository
		{
			set
			{
				dataRepository = value;
				dataRepository.GetUserRolesAndValidityTimes(this);
			}
		}
		#endregion

		#region server
		Server server;
		public Server Server
		{
			set
			{
				server = value;
			}
		}
		#endregion

		#region Ids
		public readonly string UserNameId = "UserName";
		public readonly string PasswordId = "Password";
		public readonly string SavePasswordId = "SavePassword";
		public readonly string LastRolesRefreshTimeId = "LastRolesRefreshTime";
		public readonly string LastRolesValidityCheckTimeId = "LastRolesValidityCheckTime";
		#endregion

		static readonly TimeSpan RolesValidityPeriod = TimeSpan.FromDays(7);

		public User User { get; }

		/// <summary>
		/// When the stored roles were last replaced by the server's.
		/// </summary>
		public DateTime LastRolesRefreshTime { get; set; }

		/// <summary>
		/// When the stored roles were last checked with the server.
		/// </summary>
		public DateTime LastRolesValidityCheckTime { get; set; }

		public UserManager()
		{
			User = new User();
		}

		public bool UserAvailable
		{
			get
			{
				return User.UserName != "";
			}
		}

		public string GetRoleKey(RoleName roleName)
		{
			return "Role" + roleName.ToString();
		}

		public bool IsUserSignedInElseRequire()
		{
			if (!UserAvailable)
			{
				FireSignInRequired();
			}
			return UserAvailable;
		}

		/// <summary>
		/// A check time in the future (the clock was set back) does not count either.
		/// </summary>
		public bool UserIsInRole(RoleName role)
		{
			TimeSpan sinceCheck = DateTime.Now - LastRolesValidityCheckTime;
			return User.IsInRole(role) && sinceCheck >= TimeSpan.Zero && sinceCheck < RolesValidityPeriod;
		}

		public void VerifyRoleWithServer(RoleName role, Action<bool, bool> callback)
		{
			server.SignIn(User.UserName, User.Password, roles =>
			{
				if (roles == null)
				{
					callback(false, false);
					return;
				}
				if (StoreRoles(roles))
				{
					FireChanged();
				}
				callback(User.IsInRole(role), true);
			});
		}

		public void SignIn(string userName, string password, bool savePassword, Action<bool> finished)
		{
			FireSignInStarted(Resources.ViewUserSignInTitle, Resources.ViewUserSignInMessage);
			server.SignIn(userName, password, roles =>
			{
				FireSignInStopped();
				if (roles != null)
				{
					User.UserName = userName;
					User.Password = password;
					User.SavePassword = savePassword;
					LastRolesRefreshTime = DateTime.Now;
					StoreRoles(roles);
					FireChanged();
				}
				finished(roles != null);
			});
		}

		public void Register(string userName, string password, Action<bool> finished)
		{
			server.Register(userName, password, finished);
		}

		/// <summary>
		/// Keeps the server's roles and the check time; true when the roles differ from the stored ones.
		/// </summary>
		bool StoreRoles(List<UserRole> userRoles)
		{
			var roles = new bool[User.Roles.Length];
			foreach (UserRole userRole in userRoles)
			{
				roles[(int)userRole.RoleName] = userRole.InRole;
			}
			bool changed = !roles.SequenceEqual(User.Roles);
			if (changed)
			{
				User.Roles = roles;
				LastRolesRefreshTime = DateTime.Now;
			}
			LastRolesValidityCheckTime = DateTime.Now;
			dataRepository.SaveUserRolesAndValidityTimes(this);
			return changed;
		}

		void FireChanged()
		{
			if (Changed != null)
			{
				Changed();
			}
		}

		void FireSignInRequired()
		{
			if (SignInRequired != null)
			{
				SignInRequired();
			}
		}

		void FireSignInStarted(string title, string message)
		{
			if (SignInStarted != null)
			{
				SignInStarted(title, message);
			}
		}

		void FireSignInStopped()
		{
			if (SignInStopped != null)
			{
				SignInStopped();
			}
		}
	}
}
