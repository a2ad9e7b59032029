/*
 * Finds the board by name among the adapter's bonded devices, opens an RFCOMM socket on the serial
 * port profile, and exposes its streams for the board's requests. Connect reports each kind of
 * failure through its own event and returns false; Disconnect closes and forgets the socket.
 */
using System;
using System.IO;
using System.Linq;
using Android.Bluetooth;
using Java.Util;

namespace LanraRio
{
	public interface IBoardBluetoothConnector
	{
		event Action BluetoothIsNotAvailable;
		event Action BluetoothIsNotEnabled;
		event Action BluetoothScanForDevice;
		event Action<string> ErrorOccured;

		Stream InputStream { get; }
		Stream OutputStream { get; }

		bool Connect();
		void Disconnect();
	}

	/// <summary>
	/// Opens an RFCOMM socket to the paired device named DeviceName and hands its streams to the board.
	/// </summary>
	public class BoardBluetoothConnector : IBoardBluetoothConnector
	{
		#region events
		public event Action BluetoothIsNotAvailable;
		public event Action BluetoothIsNotEnabled;
		public event Action BluetoothScanForDevice;
		public event Action<string> ErrorOccured;
		#endregion

		// The serial port profile the board offers.
		static readonly UUID SerialPortServiceId = UUID.FromString("00001101-0000-1000-8000-00805F9B34FB");
		BluetoothSocket socket;

		public string DeviceName { get; set; }
		public int DefaultTimeout { get; set; }
		public BluetoothAdapter BluetoothAdapter { get; set; }

		public Stream InputStream
		{
			get { return socket.InputStream; }
		}

		public Stream OutputStream
		{
			get { return socket.OutputStream; }
		}

		/// <summary>
		/// False, after the event that tells why, when no socket could be opened.
		/// </summary>
		public bool Connect()
		{
			if (BluetoothAdapter == null)
			{
				Fire(BluetoothIsNotAvailable);
			}
			else if (!BluetoothAdapter.IsEnabled)
			{
				Fire(BluetoothIsNotEnabled);
			}
			else
			{
				// Only bonded devices are searched and the first name match wins, so an unpaired
				// board ends in BluetoothScanForDevice.
				var device = BluetoothAdapter.BondedDevices.FirstOrDefault(d => d.Name == DeviceName);
				if (device == null)
				{
					Fire(BluetoothScanForDevice);
					return false;
				}
				try
				{
					socket = device.CreateRfcommSocketToServiceRecord(SerialPortServiceId);
					socket.Connect();
					// The timeout is set only when the socket's stream supports one; ReadTimeout
					// takes milliseconds.
					if (socket.InputStream.CanTimeout)
					{
						socket.InputStream.ReadTimeout = DefaultTimeout;
					}
					return true;
				}
				catch (Exception e)
				{
					// A half-opened socket is closed before ErrorOccured reports the exception's
					// message.
					Disconnect();
					if (ErrorOccured != null) ErrorOccured(e.Message);
				}
			}
			return false;
		}

		public void Disconnect()
		{
			// Nulling the field makes further calls do nothing, and the stream getters then have
			// no socket to read from.
			if (socket != null) socket.Close();
			socket = null;
		}

		void Fire(Action handler)
		{
			if (handler != null) handler();
		}
	}
}
