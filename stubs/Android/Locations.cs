// Stand-in for Android.Locations: with PHONE_LOCATION ("lat,lon") set, the GPS provider is enabled
// and reports that fix to its listeners.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

namespace Android.Locations
{
	/// <summary>
	/// The GPS fix is the fixed PHONE_LOCATION value, and every other provider reads as disabled.
	/// </summary>
	public class Location
	{
		public Location(string provider)
		{
			Provider = provider;
		}

		public string Provider { get; private set; }
		public double Latitude { get; set; }
		public double Longitude { get; set; }
	}

	public interface ILocationListener
	{
		void OnLocationChanged(Location location);
	}

	public class LocationManager
	{
		public const string GpsProvider = "gps";

		static readonly Dictionary<ILocationListener, Timer> listeners = new Dictionary<ILocationListener, Timer>();

		static string Fix
		{
			get { return Environment.GetEnvironmentVariable("PHONE_LOCATION"); }
		}

		public bool IsProviderEnabled(string provider)
		{
			return provider == GpsProvider && !string.IsNullOrEmpty(Fix);
		}

		Location GetFix(string provider)
		{
			if (!IsProviderEnabled(provider)) return null;
			var latLon = Fix.Split(',');
			return new Location(provider)
			{
				Latitude = double.Parse(latLon[0], CultureInfo.InvariantCulture),
				Longitude = double.Parse(latLon[1], CultureInfo.InvariantCulture)
			};
		}

		/// <summary>
		/// The fix is reported at once and then every minTime milliseconds (one second at least).
		/// </summary>
		public void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener)
		{
			RemoveUpdates(listener);
			if (!IsProviderEnabled(provider)) return;
			lock (listeners)
			{
				// Updates arrive on a timer thread, not the caller's looper as on Android, and
				// minDistance is ignored.
				listeners[listener] = new Timer(_ => listener.OnLocationChanged(GetFix(provider)),
					null, 0, Math.Max(minTime, 1000));
			}
		}

		public void RemoveUpdates(ILocationListener listener)
		{
			lock (listeners)
			{
				Timer timer;
				if (listeners.TryGetValue(listener, out timer))
				{
					timer.Dispose();
					listeners.Remove(listener);
				}
			}
		}
	}
}
