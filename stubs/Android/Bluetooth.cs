// Stand-in for Android.Bluetooth: PHONE_BLUETOOTH ("none": no adapter, "off": disabled) and
// PHONE_PAIRED ("Name=host:port,…"); an RFCOMM socket to a paired device is a TCP connection to
// its address.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;

namespace Android.Bluetooth
{
	public class BluetoothAdapter
	{
		public static BluetoothAdapter DefaultAdapter
		{
			get { return Environment.GetEnvironmentVariable("PHONE_BLUETOOTH") == "none" ? null : new BluetoothAdapter(); }
		}

		public bool IsEnabled
		{
			get { return Environment.GetEnvironmentVariable("PHONE_BLUETOOTH") != "off"; }
		}

		public ICollection<BluetoothDevice> BondedDevices
		{
			get
			{
				var paired = Environment.GetEnvironmentVariable("PHONE_PAIRED") ?? "";
				return paired.Split(',', StringSplitOptions.RemoveEmptyEntries)
					.Select(p => p.Split('=', 2))
					.Where(p => p.Length == 2)
					.Select(p => new BluetoothDevice(p[0].Trim(), p[1].Trim()))
					.ToList();
			}
		}

		/// <summary>
		/// The stand-in finds no devices that are not paired already.
		/// </summary>
		public bool StartDiscovery()
		{
			return IsEnabled;
		}
	}

	public class BluetoothDevice
	{
		public BluetoothDevice(string name, string address)
		{
			Name = name;
			Address = address;
		}

		public string Name { get; private set; }
		public string Address { get; private set; }

		public BluetoothSocket CreateRfcommSocketToServiceRecord(Java.Util.UUID uuid)
		{
			return new BluetoothSocket(Address);
		}
	}

	public class BluetoothSocket : IDisposable
	{
		readonly string address;
		TcpClient client;

		internal BluetoothSocket(string address)
		{
			this.address = address;
		}

		public void Connect()
		{
			var hostPort = address.Split(':');
			client = new TcpClient();
			client.Connect(hostPort[0], int.Parse(hostPort[1]));
		}

		public Stream InputStream
		{
			get { return client.GetStream(); }
		}

		public Stream OutputStream
		{
			get { return client.GetStream(); }
		}

		public void Close()
		{
			if (client != null) client.Close();
		}

		public void Dispose()
		{
			Close();
		}
	}
}

namespace Java.Util
{
	public class UUID
	{
		public static UUID FromString(string value)
		{
			// The string is ignored, so a malformed one gives no error as
			// java.util.UUID.fromString would, and CreateRfcommSocketToServiceRecord ignores the
			// UUID anyway.
			return new UUID();
		}
	}
}
