/*
 * Turns GPS location sharing on and off. Start checks sign-in, then the Specialist role (locally
 * or by asking the server), then the internet and the GPS provider, and reports the first one
 * missing through Failed. Success registers for GPS fixes every 5 seconds. Each switch fires
 * Changed and refreshes the server connector, and every setter must be given before Start runs.
 */
using System;
using Android.Locations;
using CyraNor;
using Location = CyraNor.Location;

namespace LanraRio
{
	public enum OnlineLocationInquirerFailureReason
	{
		NoProvider,
		NoRole,
		NoInternetConnection
	}

	/// <summary>
	/// Shares the phone's location: while it is on, the GPS fixes go into Location, which the server
	/// connector sends with each exchange.
	/// </summary>
	public class OnlineLocationInquirer : ILocationListener
	{
		#region events
		public event Action Changed;
		public event Action<OnlineLocationInquirerFailureReason> Failed;
		#endregion

		const RoleName Role = RoleName.Specialist;
		const long UpdatesInterval = 5000;

		LocationManager locationManager;
		ServerConnector serverConnector;
		UserManager userManager;
		Configuration configuration;
		IInternetConnection internetConnection;

		public ServerConnector ServerConnector { set { serverConnector = value; } }
		public UserManager UserManager { set { userManager = value; } }
		public Configuration Configuration { set { configuration = value; } }
		public IInternetConnection InternetConnection { set { internetConnection = value; } }

		public bool TurnedOn { get; private set; }
		public Location Location { get; private set; }

		public OnlineLocationInquirer(LocationManager locationManager)
		{
			this.locationManager = locationManager;
			Location = new Location();
		}

		public void Switch()
		{
			if (TurnedOn)
			{
				Stop();
			}
			else
			{
				Start();
			}
		}

		/// <summary>
		/// Starts only when the configuration asks for it and the user holds the role.
		/// </summary>
		public void AutomaticStart()
		{
			if (!TurnedOn && configuration.StartOnlineLocationWhenAppStarts && userManager.UserIsInRole(Role))
			{
				Start();
			}
		}

		void Start()
		{
			// When nobody is signed in, nothing starts and no Failed event fires.
			if (userManager.IsUserSignedInElseRequire())
			{
				if (userManager.UserIsInRole(Role))
				{
					// Held the role locally, so it skips the server round trip; false marks the
					// role as not verified with the server.
					StartVerifyRoleWithServerCallback(true, false);
				}
				else
				{
					// Not in the role locally, so the server decides, answering through the same
					// callback.
					userManager.VerifyRoleWithServer(Role, StartVerifyRoleWithServerCallback);
				}
			}
		}

		void StartVerifyRoleWithServerCallback(bool inRole, bool verifiedWithServer)
		{
			if (!inRole)
			{
				FireFailed(OnlineLocationInquirerFailureReason.NoRole);
			}
			else if (!internetConnection.IsConnected)
			{
				FireFailed(OnlineLocationInquirerFailureReason.NoInternetConnection);
			}
			else if (!locationManager.IsProviderEnabled(LocationManager.GpsProvider))
			{
				FireFailed(OnlineLocationInquirerFailureReason.NoProvider);
			}
			else
			{
				// A 5000 ms interval and a minimum distance of 0 m mean fixes arrive by time
				// alone.
				locationManager.RequestLocationUpdates(LocationManager.GpsProvider, UpdatesInterval, 0, this);
				SetTurnedOn(true);
			}
		}

		public void Stop()
		{
			// When already off this does nothing, so there is no Changed event and no server
			// refresh.
			if (TurnedOn)
			{
				locationManager.RemoveUpdates(this);
				SetTurnedOn(false);
			}
		}

		void SetTurnedOn(bool turnedOn)
		{
			TurnedOn = turnedOn;
			FireChanged();
			serverConnector.Refresh();
		}

		/// <summary>
		/// Updates the same Location object in place, so holders of it see new coordinates. It
		/// keeps the last fix after Stop.
		/// </summary>
		public void OnLocationChanged(Android.Locations.Location location)
		{
			Location.Latitude = location.Latitude;
			Location.Longitude = location.Longitude;
			Location.LastUpdateDateUTC.SetUTCDateTimeToNow();
		}

		void FireChanged()
		{
			if (Changed != null)
			{
				Changed();
			}
		}

		void FireFailed(OnlineLocationInquirerFailureReason failureReason)
		{
			if (Failed != null)
			{
				Failed(failureReason);
			}
		}
	}
}
