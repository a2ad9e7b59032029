// Stand-in for Android.Net: the active network follows PHONE_NETWORK ("off": none).
using System;

namespace Android.Net
{
	public class NetworkInfo
	{
		public bool IsConnected { get { return true; } }
	}

	public class ConnectivityManager
	{
		public NetworkInfo ActiveNetworkInfo
		{
			get { return Environment.GetEnvironmentVariable("PHONE_NETWORK") == "off" ? null : new NetworkInfo(); }
		}
	}
}
