/*
 * Keeps a fixed menu of user actions, some grouped as children under a parent action, and keeps
 * their On, Enabled and subname values in step with the user manager, online location and log
 * services, board and configuration assigned through the write-only properties. Most setters
 * subscribe to their object's events and then do a silent first sync; later events update the
 * matching action and raise Changed so a list can redraw. Running an action checks its role
 * locally, then with the server through a callback, and ends in Run, SelectChild or NoRoleToRun.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using CyraNor;
using Environment = System.Environment;
using Resources = CyraNor.Properties.Resources;

namespace LanraRio
{
	public class UserActionsCollection
	{
		/// <summary>
		/// Master list of every action, parents and children alike; its insertion order sets the
		/// row order returned by GetUserActionsList and GetChildrenUserActionsList.
		/// </summary>
		private List<UserAction> userActionsList;
		/// <summary>
		/// Action awaiting the role check; RunActionVerifyRoleWithServerCallback reads it, so a
		/// second RunAction before a server reply arrives makes that reply act on the newer action.
		/// </summary>
		private UserAction userActionToRun;
		private UserManager userManager;
		private OnlineLocationInquirer onlineLocationInquirer;
		private OnlineLogManager onlineLogManager;
		private Board board;
		private Configuration configuration;

		/// <summary>
		/// Raised after a change that a list of actions should redraw; the other three events
		/// report how RunAction ended.
		/// </summary>
		public event Action Changed;
		public event Action<UserAction> Run;
		public event Action<UserAction, bool> NoRoleToRun;
		public event Action<UserAction> SelectChild;

		/// <summary>
		/// Must be set before RunAction or UpdateActionsAccessibility is used, since both read
		/// userManager and its User without null checks; the first sync passes false, so assigning
		/// it never raises Changed.
		/// </summary>
		public UserManager UserManager
		{
			set
			{
				this.userManager = value;
				this.userManager.Changed += this.HandleUserChanged;
				this.UpdateActionsAccessibility(false);
			}
		}

		public OnlineLocationInquirer OnlineLocationInquirer
		{
			set
			{
				this.onlineLocationInquirer = value;
				this.onlineLocationInquirer.Changed += this.HandleOnlineLocationInquirerChanged;
				this.UpdateOnlineLocationActionStatus(false);
			}
		}

		private void HandleOnlineLocationInquirerChanged()
		{
			this.UpdateOnlineLocationActionStatus(true);
		}

		public OnlineLogManager OnlineLogManager
		{
			set
			{
				this.onlineLogManager = value;
				this.onlineLogManager.Changed += this.HandleOnlineLogManagerChanged;
				this.UpdateOnlineLogActionStatus(false);
			}
		}

		private void HandleOnlineLogManagerChanged()
		{
			this.UpdateOnlineLogActionStatus(true);
		}

		/// <summary>
		/// Unlike the other setters this one does no first sync, so the four board-driven actions
		/// keep their current On value until the board raises one of these events.
		/// </summary>
		public Board Board
		{
			set
			{
				this.board = value;
				this.board.LoggingCANStarted += this.HandleBoardLoggingChanged;
				this.board.LoggingCANStopped += this.HandleBoardLoggingChanged;
				this.board.ScanSpeedChanged += this.HandleBoardScanSpeedChanged;
				this.board.DealerModeChanged += this.HandleBoardDealerModeChanged;
				this.board.KeepClearedDTCChanged += this.HandleBoardKeepClearedDTCChanged;
				this.board.StatusReceived += this.HandleBoardStatusReceived;
			}
		}

		private void HandleBoardKeepClearedDTCChanged()
		{
			this.UpdateKeepClearedDTCActionStatus(true);
		}

		/// <summary>
		/// One status message can change all four board-driven switches at once; each update that
		/// finds a difference raises Changed on its own, so listeners may see up to four Changed
		/// calls here.
		/// </summary>
		private void HandleBoardStatusReceived()
		{
			this.UpdateLogCANActionStatus(true);
			this.UpdateDealerModeActionStatus(true);
			this.UpdateLogFastScanSpeedActionStatus(true);
			this.UpdateKeepClearedDTCActionStatus(true);
		}

		private void HandleBoardDealerModeChanged()
		{
			this.UpdateDealerModeActionStatus(true);
		}

		private void HandleBoardScanSpeedChanged()
		{
			this.UpdateLogFastScanSpeedActionStatus(true);
		}

		public Configuration Configuration
		{
			set
			{
				this.configuration = value;
				this.configuration.Changed += this.HandleConfigurationChanged;
				this.UpdateConfigurationActionsSubnames(false);
			}
		}

		private void HandleConfigurationChanged()
		{
			this.UpdateConfigurationActionsSubnames(true);
		}

		/// <summary>
		/// Copies each configured unit, the separator and the formatted lambda calibration into the
		/// subname of its child action under Configuration. The last step sets On directly instead
		/// of going through UpdateActionStatus, so a change to StartOnlineLocationWhenAppStarts
		/// alone raises no Changed even when allowChangedEvent is true.
		/// </summary>
		private void UpdateConfigurationActionsSubnames(bool allowChangedEvent)
		{
			this.UpdateActionSubnameResource(
				UserActionType.AfrUnit,
				Units<AfrUnitType>.Get(this.configuration.AfrUnitType).NameResourceId,
				allowChangedEvent
			);

			this.UpdateActionSubnameResource(
				UserActionType.PressureUnit, 
				Units<PressureUnitType>.Get(this.configuration.PressureUnitType).NameResourceId,
				allowChangedEvent);

			this.UpdateActionSubnameResource(
				UserActionType.TemperatureUnit,
				Units<TemperatureUnitType>.Get(this.configuration.TemperatureUnitType).NameResourceId,
				allowChangedEvent);

			this.UpdateActionSubnameResource(
				UserActionType.DecimalSeparator, 
				DecimalSeparators.Get(this.configuration.DecimalSeparatorType).NameResourceId, 
				allowChangedEvent);

			this.UpdateActionSubname(
				UserActionType.LambdaCalibration,
				this.configuration.LambdaCalibration.GetValueFormatted(this.configuration),
				allowChangedEvent);

			this.GetUserAction(UserActionType.StartOnlineLocationWhenAppStarts).On = this.configuration.StartOnlineLocationWhenAppStarts;
		}

		private void HandleBoardLoggingChanged()
		{
			this.UpdateLogCANActionStatus(true);
		}

		private void HandleUserChanged()
		{
			this.UpdateActionsAccessibility(true);
		}

		/// <summary>
		/// The list is built here, so GetUserAction and the list getters work before any dependency
		/// is assigned, but each Update method still needs its own source set.
		/// </summary>
		public UserActionsCollection()
		{
			this.CreateUserActions();
		}
		
		/// <summary>
		/// Builds the fixed tree: actions given a ParentType are listed only under that parent, the
		/// rest form the top level. The top-level list runs from OnlineLocation at 0 to History at
		/// 15, with Configuration at 7, LogCAN at 8 and Activations at 14, so inserting or moving
		/// an Add here shifts the indexes RunAction receives.
		/// </summary>
		private void CreateUserActions()
		{
			this.userActionsList = new List<UserAction>();

			UserAction userAction = new UserAction
			{
				Type = UserActionType.OnlineLocation,
				NameResourceId = "ViewUserActionNameOnlineLocation",
				Switchable = true,
				RequiresRole = true,
				Role = RoleName.Specialist
			};
			this.userActionsList.Add(userAction);

			userAction = new UserAction
			{
				Type = UserActionType.OnlineLog,
				NameResourceId = "ViewUserActionNameOnlineLog",
				Switchable = true,
				RequiresRole = true,
				Role = RoleName.Technician
			};
			this.userActionsList.Add(userAction);

			userAction = new UserAction
			{
				Type = UserActionType.ScanSpeed,
				NameResourceId = "ViewUserActionNameFastScanSpeed",
				Switchable = true
			};
			this.userActionsList.Add(userAction);

			userAction = new UserAction
			{
				Type = UserActionType.DealerMode,
				NameResourceId = "ViewUserActionNameDealerMode",
				Switchable = true,
				RequiresRole = true,
				Role = RoleName.SpecialistPlus
			};
			this.userActionsList.Add(userAction);

			userAction = new UserAction
			{
				Type = UserActionType.ReadDTC,
				NameResourceId = "ViewUserActionNameReadDTC",
				RequiresRole = true,
				Role = RoleName.UserReadOnly
			};
			this.userActionsList.Add(userAction);

			userAction = new UserAction
			{
				Type = UserActionType.ClearDTC,
				NameResourceId = "ViewUserActionNameClearDTC",
				RequiresRole = true,
				Role = RoleName.UserClear
			};
			this.userActionsList.Add(userAction);
			
			userAction = new UserAction
			{
				Type = UserActionType.KeepClearedDTC,
				NameResourceId = "ViewUserActionNameKeepClearedDTC",
				Switchable = true,
				RequiresRole = true,
				Role = RoleName.UserKeepClearedDTC
			};
			this.userActionsList.Add(userAction);

			userAction = new UserAction
			{
				IsParent = true,
				Type = UserActionType.Configuration,
				NameResourceId = "ViewUserActionNameConfiguration",
			};
			this.userActionsList.Add(userAction);

			userAction = new UserAction
			{
				ParentType = UserActionType.Configuration,
				Type = UserActionType.AfrUnit,
				NameResourceId = "ViewUserActionNameAfrUnit",
			};
			this.userActionsList.Add(userAction);

			userAction = new UserAction
			{
				ParentType = UserActionType.Configuration,
				Type = UserActionType.PressureUnit,
				NameResourceId = "ViewUserActionNamePressureUnit",
			};
			this.userActionsList.Add(userAction);

			userAction = new UserAction
			{
				ParentType = UserActionType.Configuration,
				Type = UserActionType.TemperatureUnit,
				NameResourceId = "ViewUserActionNameTemperatureUnit",
			};
			this.userActionsList.Add(userAction);

			userAction = new UserAction
			{
				ParentType = UserActionType.Configuration,
				Type = UserActionType.DecimalSeparator,
				NameResourceId = "ViewUserActionNameDecimalSeparator",
			};
			this.userActionsList.Add(userAction);

			userAction = new UserAction
			{
				ParentType = UserActionType.Configuration,
				Type = UserActionType.LambdaCalibration,
				NameResourceId = "ViewUserActionNameLambdaCalibration",
			};
			this.userActionsList.Add(userAction);

			userAction = new UserAction
			{
				ParentType = UserActionType.Configuration,
				Switchable = true,
				Type = UserActionType.StartOnlineLocationWhenAppStarts,
				NameResourceId = "ViewUserActionNameStartOnlineLocationWhenAppStarts",
			};
			this.userActionsList.Add(userAction);

			// LogCAN is both Switchable and a parent: running it raises SelectChild rather than
			// Run, while its On value is driven by the board's logging events.
			userAction = new UserAction
			{
				IsParent = true,
				Type = UserActionType.LogCAN,
				NameResourceId = "ViewUserActionNameLogCAN",
				Switchable = true,
				RequiresRole = true,
				Role = RoleName.UserLogCAN
			};
			this.userActionsList.Add(userAction);

			userAction = new UserAction
			{
				ParentType = UserActionType.LogCAN,
				Type = UserActionType.LogCANMessages,
				NameResourceId = "ViewUserActionNameLogCANMessages",
				RequiresRole = true,
				Role = RoleName.UserLogCAN
			};
			this.userActionsList.Add(userAction);

			userAction = new UserAction
			{
				ParentType = UserActionType.LogCAN,
				Type = UserActionType.LogAllCAN250,
				NameResourceId = "ViewUserActionNameLogAllCAN250",
				RequiresRole = true,
				Role = RoleName.UserLogCAN
			};
			this.userActionsList.Add(userAction);

			userAction = new UserAction
			{
				ParentType = UserActionType.LogCAN,
				Type = UserActionType.LogAllCAN500,
				NameResourceId = "ViewUserActionNameLogAllCAN500",
				RequiresRole = true,
				Role = RoleName.UserLogCAN
			};
			this.userActionsList.Add(userAction);

			userAction = new UserAction
			{
				Type = UserActionType.ResetWorkingHours,
				NameResourceId = "ViewUserActionNameResetWorkingHours",
				RequiresRole = true,
				Role = RoleName.UserResetWorkingHours
			};
			this.userActionsList.Add(userAction);

			userAction = new UserAction
			{
				Type = UserActionType.CodeKey,
				NameResourceId = "ViewUserActionNameCodeKey",
				RequiresRole = true,
				Role = RoleName.UserCodeKey
			};
			this.userActionsList.Add(userAction);

			userAction = new UserAction
			{
				Type = UserActionType.ReFlashECMTune,
				NameResourceId = "ViewUserActionNameReFlashECMTune",
				RequiresRole = true,
				Role = RoleName.UserReFlashECM
			};
			this.userActionsList.Add(userAction);

			userAction = new UserAction
			{
				Type = UserActionType.ReFlashECMOrg,
				NameResourceId = "ViewUserActionNameReFlashECMOrg",
				RequiresRole = true,
				Role = RoleName.UserReFlashECM
			};
			this.userActionsList.Add(userAction);

			userAction = new UserAction
			{
				Type = UserActionType.ResetThrottle,
				NameResourceId = "ViewUserActionNameResetThrottle",
				RequiresRole = true,
				Role = RoleName.UserResetThrottle
			};
			this.userActionsList.Add(userAction);

			userAction = new UserAction
			{
				IsParent = true,
				Type = UserActionType.Activations,
				NameResourceId = "ViewUserActionNameActivations",
				RequiresRole = true,
				Role = RoleName.UserActivations
			};
			this.userActionsList.Add(userAction);

			userAction = new UserAction
			{
				ParentType = UserActionType.Activations,
				Type = UserActionType.ActivateFuelPump,
				NameResourceId = "ViewUserActionNameActivateFuelPump",
				RequiresRole = true,
				Role = RoleName.UserActivations
			};
			this.userActionsList.Add(userAction);

			userAction = new UserAction
			{
				ParentType = UserActionType.Activations,
				Type = UserActionType.ActivateCoil1,
				NameResourceId = "ViewUserActionNameActivateCoil1",
				RequiresRole = true,
				Role = RoleName.UserActivations
			};
			this.userActionsList.Add(userAction);

			userAction = new UserAction
			{
				ParentType = UserActionType.Activations,
				Type = UserActionType.ActivateCoil2,
				NameResourceId = "ViewUserActionNameActivateCoil2",
				RequiresRole = true,
				Role = RoleName.UserActivations
			};
			this.userActionsList.Add(userAction);

			userAction = new UserAction
			{
				ParentType = UserActionType.Activations,
				Type = UserActionType.ActivateCoil3,
				NameResourceId = "ViewUserActionNameActivateCoil3",
				RequiresRole = true,
				Role = RoleName.UserActivations
			};
			this.userActionsList.Add(userAction);

			userAction = new UserAction
			{
				ParentType = UserActionType.Activations,
				Type = UserActionType.ActivateInjector1,
				NameResourceId = "ViewUserActionNameActivateInjector1",
				RequiresRole = true,
				Role = RoleName.UserActivations
			};
			this.userActionsList.Add(userAction);

			userAction = new UserAction
			{
				ParentType = UserActionType.Activations,
				Type = UserActionType.ActivateInjector2,
				NameResourceId = "ViewUserActionNameActivateInjector2",
				RequiresRole = true,
				Role = RoleName.UserActivations
			};
			this.userActionsList.Add(userAction);

			userAction = new UserAction
			{
				ParentType = UserActionType.Activations,
				Type = UserActionType.ActivateInjector3,
				NameResourceId = "ViewUserActionNameActivateInjector3",
				RequiresRole = true,
				Role = RoleName.UserActivations
			};
			this.userActionsList.Add(userAction);

			userAction = new UserAction
			{
				Type = UserActionType.History,
				NameResourceId = "ViewUserActionNameHistory",
				RequiresRole = true,
				Role = RoleName.TechnicianView
			};
			this.userActionsList.Add(userAction);
		}

		/// <summary>
		/// Linear search that returns the first action of that type, or null if there is none; the
		/// Update methods use the result unchecked, so each type they pass must be added in
		/// CreateUserActions, and a second action of the same type would never be found.
		/// </summary>
		public UserAction GetUserAction(UserActionType type)
		{
			return this.userActionsList.FirstOrDefault(a => a.Type == type);
		}
		
		/// <summary>
		/// Both indexes are positions in the filtered lists, not in userActionsList: RunAction(7,
		/// 4) takes the eighth top-level action, Configuration, and then its fifth child,
		/// LambdaCalibration. An index past either list's end throws ArgumentOutOfRangeException.
		/// </summary>
		public void RunAction(int parentUserActionIndex, int childUserActionIndex)
		{
			UserAction childAction = this.GetChildrenUserActionsList(GetUserActionsList()[parentUserActionIndex])[childUserActionIndex];

			this.RunAction(childAction);
		}

		public void RunAction(int selectedUserActionIndex)
		{
			UserAction userAction = this.GetUserActionsList()[selectedUserActionIndex];
			
			this.RunAction(userAction);
		}

		/// <summary>
		/// The action is stored in a field first because the server check answers through a
		/// callback that carries only the role result. If IsUserSignedInElseRequire returns false,
		/// no event is raised at all; a local role match skips the server and passes false for
		/// verifiedWithServer.
		/// </summary>
		private void RunAction(UserAction userAction)
		{
			this.userActionToRun = userAction;
			if (this.userActionToRun.RequiresRole)
			{
				if(this.userManager.IsUserSignedInElseRequire())
				{
					if (this.userManager.UserIsInRole(this.userActionToRun.Role))
					{
						this.RunActionVerifyRoleWithServerCallback(true, false);
					}
					else
					{
						this.userManager.VerifyRoleWithServer(this.userActionToRun.Role, RunActionVerifyRoleWithServerCallback);
					}
				}
			}
			else
			{
				this.RunActionVerifyRoleWithServerCallback(true, false);
			}
		}

		/// <summary>
		/// Shared end point of the local and server paths: a parent that passes opens its children
		/// through SelectChild, a leaf raises Run, and a failure raises NoRoleToRun with the flag
		/// saying whether the server gave the answer.
		/// </summary>
		private void RunActionVerifyRoleWithServerCallback(bool inRole, bool verifiedWithServer)
		{
			if (inRole)
			{
				if (this.userActionToRun.IsParent)
				{
					this.FireSelectChildAction(userActionToRun);
				}
				else
				{
					this.FireRun(this.userActionToRun);
				}
			}
			else
			{
				this.FireNoRoleToRun(this.userActionToRun, verifiedWithServer);
			}
		}

		/// <summary>
		/// Each Fire method checks for subscribers first, because invoking an event with none
		/// attached would throw NullReferenceException.
		/// </summary>
		private void FireNoRoleToRun(UserAction userAction, bool verified)
		{
			if (this.NoRoleToRun != null)
			{
				this.NoRoleToRun(userAction, verified);
			}
		}

		private void FireRun(UserAction userAction)
		{
			if (this.Run != null)
			{
				this.Run(userAction);
			}
		}

		private void FireSelectChildAction(UserAction userAction)
		{
			if (this.SelectChild != null)
			{
				this.SelectChild(userAction);
			}
		}

		public List<UserAction> GetUserActionsList()
		{
			// ToList builds a new list on each call, so an adapter holding it sees later On or
			// Enabled changes on the shared actions but not a changed set of actions.
			return this.userActionsList.Where(a => a.ParentType == UserActionType.None).ToList();
		}

		public List<UserAction> GetChildrenUserActionsList(UserAction parentAction)
		{
			return this.userActionsList.Where(a => a.ParentType == parentAction.Type).ToList();
		}

		private void DisableActionsRequiringRole()
		{
			this.userActionsList.Where(a => a.RequiresRole).ToList().ForEach(a => { a.Enabled = false; });
		}

		/// <summary>
		/// Enables each role-bound action exactly when the current user holds its role, and enables
		/// every action that needs no role. Unlike UpdateActionStatus, it gathers all differences
		/// and raises Changed at most once, and only when allowChangedEvent is true and something
		/// differed.
		/// </summary>
		public void UpdateActionsAccessibility(bool allowChangedEvent)
		{
			bool changed = false;
			foreach (UserAction action in this.userActionsList)
			{
				if (action.RequiresRole)
				{
					if (action.Enabled != this.userManager.User.IsInRole(action.Role))
					{
						action.Enabled = this.userManager.User.IsInRole(action.Role);
						changed = true;
					}
				}
				else
				{
					if (!action.Enabled)
					{
						action.Enabled = true;
						changed = true;
					}
				}
			}
			
			if (allowChangedEvent)
			{
				if (changed)
				{
					this.FireChanged();
				}
			}
		}

		private void FireChanged()
		{
			if (this.Changed != null)
			{
				this.Changed();
			}
		}

		/// <summary>
		/// These wrappers each read one boolean from their source object, which must already be
		/// assigned because the field is used without a null check.
		/// </summary>
		private void UpdateOnlineLogActionStatus(bool allowChangedEvent)
		{
			UpdateActionStatus(UserActionType.OnlineLog, this.onlineLogManager.TurnedOn, allowChangedEvent);
		}

		private void UpdateOnlineLocationActionStatus(bool allowChangedEvent)
		{
			UpdateActionStatus(UserActionType.OnlineLocation, this.onlineLocationInquirer.TurnedOn, allowChangedEvent);
		}
		
		private void UpdateKeepClearedDTCActionStatus(bool allowChangedEvent)
		{
			UpdateActionStatus(UserActionType.KeepClearedDTC, this.board.KeepClearedDTC, allowChangedEvent);
		}

		private void UpdateDealerModeActionStatus(bool allowChangedEvent)
		{
			UpdateActionStatus(UserActionType.DealerMode, this.board.DealerMode, allowChangedEvent);
		}
		
		private void UpdateLogFastScanSpeedActionStatus(bool allowChangedEvent)
		{
			UpdateActionStatus(UserActionType.ScanSpeed, this.board.FastScanSpeed, allowChangedEvent);
		}

		private void UpdateLogCANActionStatus(bool allowChangedEvent)
		{
			UpdateActionStatus(UserActionType.LogCAN, this.board.IsLoggingCAN, allowChangedEvent);
		}
		
		/// <summary>
		/// Raises Changed only when On actually flips and allowChangedEvent is true; the setters
		/// pass false so the first sync stays silent, while event handlers pass true. Example: the
		/// board reports DealerMode true while the action is off, so On becomes true and one
		/// Changed fires; a repeat report changes nothing.
		/// </summary>
		private void UpdateActionStatus(UserActionType type, bool on, bool allowChangedEvent)
		{
			UserAction action = this.GetUserAction(type);

			if (action.On != on)
			{
				action.On = on;

				if (allowChangedEvent)
				{
					this.FireChanged();
				}
			}
		}

		/// <summary>
		/// Changed fires only when ChangeSubnameResourceId reports a change, so reapplying the same
		/// resource id, as every configuration event does for all unit actions, stays silent.
		/// </summary>
		public void UpdateActionSubnameResource(UserActionType type, string subnameResourceId, bool allowChangedEvent)
		{
			UserAction action = this.GetUserAction(type);
			
			if (action.ChangeSubnameResourceId(subnameResourceId))
			{
				if (allowChangedEvent)
				{
					this.FireChanged();
				}
			}
		}

		/// <summary>
		/// Same pattern for a literal subname, used here for the formatted lambda calibration
		/// value.
		/// </summary>
		public void UpdateActionSubname(UserActionType type, string subname, bool allowChangedEvent)
		{
			UserAction action = this.GetUserAction(type);

			if (action.ChangeSubname(subname))
			{
				if (allowChangedEvent)
				{
					this.FireChanged();
				}
			}
		}
	}
}
