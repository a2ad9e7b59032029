/*
 * Answers whether the phone has a connected network, so Server and location sharing can refuse to
 * work offline.
 */
using System;
using Android.Net;

namespace LanraRio
{
	public interface IInternetConnection
	{
		bool IsConnected { get; }
	}

	public class AndroidInternetConnection : IInternetConnection
	{
		#region connectivity manager
		ConnectivityManager connectivityManager;
		public ConnectivityManager ConnectivityManager
		{
			set
			{
				connectivityManager = value;
			}
		}
		#endregion

		public bool IsConnected
		{
			get
			{
				// The ConnectivityManager setter must run before this is read.
				NetworkInfo networkInfo = connectivityManager.ActiveNetworkInfo;
				return networkInfo != null && networkInfo.IsConnected;
			}
		}
	}
}
