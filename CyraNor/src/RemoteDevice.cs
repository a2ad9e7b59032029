/*
 * Keeps the server's view of one remote device: its user, last update time, online flag, state,
 * online log, location and two pending remote commands. UpdateFromRemoteDevice merges an incoming
 * report into this instance. It then returns a new reply object that holds the user name, the
 * timestamp, the location while sharing is on, and any command currently flagged Executing.
 * Handing a command over in the reply clears its flag here, so each request is passed on once.
 */
using System;
using System.Collections.Generic;

namespace CyraNor {
	public class RemoteDevice  {

		public int RemoteDeviceId { get; set; }

        public bool Myself { get; set; }
		public string UserName { get; set; }
		public DateTimeUTC LastUpdateDateUTC { get; set; }
        public bool Online { get; set; }

		public OnlineLog OnlineLog { get; set; }
		public DeviceState State { get; set; }

		public RemoteCommand ChangeKeepClearedDTCCommand { get; set; }
		public RemoteCommand ClearDTCCommand { get; set; }

        public Location Location { get; set; }

        public bool OnlineLocationTurnedOn { get; set; }
        public bool OnlineLogTurnedOn { get; set; }


        public List<Message> Messages { get; set; }

        /// <summary>
        /// Creates the nested objects that the update methods and CreateRemoteDeviceToSend use
        /// without null checks.
        /// </summary>
        public RemoteDevice() {
			UserName = "";
			LastUpdateDateUTC = new DateTimeUTC();
			OnlineLog = new OnlineLog();
			State = new DeviceState();
			Location = new Location();
			ChangeKeepClearedDTCCommand = new RemoteCommand();
			ClearDTCCommand = new RemoteCommand();
		}
		public void SetOnlineBasedOnLastUpdateDate() {
			// A device counts as online only if its last update was less than 10 seconds ago;
			// exactly 10 seconds counts as offline.
			Online = LastUpdateDateUTC.TimeSpanToNow.TotalSeconds < 10.0;
		}
		public void SetMyself(string userName) {
			// The user name comparison ignores case under the current culture.
			Myself = UserName.Equals(userName, StringComparison.CurrentCultureIgnoreCase);
		}
		/// <summary>
		/// This variant always updates the online log and leaves the sharing flags and the location
		/// untouched.
		/// </summary>
		public RemoteDevice UpdateFromRemoteDeviceOld(RemoteDevice updatedRemoteDevice) {
			LastUpdateDateUTC.SetUTCDateTimeToNow();
			State.Update(updatedRemoteDevice.State);

			OnlineLog.Update(updatedRemoteDevice.OnlineLog);

			return CreateRemoteDeviceToSend();
		}
        public RemoteDevice UpdateFromRemoteDevice(RemoteDevice updatedRemoteDevice)
        {
            LastUpdateDateUTC.SetUTCDateTimeToNow();
            State.Update(updatedRemoteDevice.State);

            // Both sharing flags are taken from every report. The log is updated only while log
            // sharing is on. The location is updated only while location sharing is on and the
            // incoming location is available for display; otherwise the previous location is kept.
            OnlineLogTurnedOn = updatedRemoteDevice.OnlineLogTurnedOn;
            if (OnlineLogTurnedOn) OnlineLog.Update(updatedRemoteDevice.OnlineLog);

            OnlineLocationTurnedOn = updatedRemoteDevice.OnlineLocationTurnedOn;
            if (OnlineLocationTurnedOn && updatedRemoteDevice.Location.AvailableForDisplay) Location.Update(updatedRemoteDevice.Location);
            
            return CreateRemoteDeviceToSend();
        }
        private RemoteDevice CreateRemoteDeviceToSend() {
			RemoteDevice remoteDeviceToSend = new RemoteDevice();
			remoteDeviceToSend.LastUpdateDateUTC = LastUpdateDateUTC;
            remoteDeviceToSend.UserName = UserName;


            remoteDeviceToSend.OnlineLocationTurnedOn = OnlineLocationTurnedOn;
            // The location is passed on while sharing is on; the pending ClearDTC flag always.
            if (OnlineLocationTurnedOn) remoteDeviceToSend.Location = Location;
            // The check and the reset happen under one lock on the command object, so a thread
            // that sets Executing under the same lock cannot have its request lost or sent twice.
            lock (ClearDTCCommand) {
                if (ClearDTCCommand.Executing) {
                    remoteDeviceToSend.ClearDTCCommand.Executing = true;
                    ClearDTCCommand.Executing = false;
                }
            }

            lock (ChangeKeepClearedDTCCommand) {
                if (ChangeKeepClearedDTCCommand.Executing) {
                    remoteDeviceToSend.ChangeKeepClearedDTCCommand.Executing = true;
                    ChangeKeepClearedDTCCommand.Executing = false;
                }
			}
			
			return remoteDeviceToSend;
		}
		public string LocationToString {
			get {
				// "not set" appears only when Location is null.
				if (Location != null) return Location.ToString();
				else return "not set";
			}
		}
		public string LastUpdateDateUTCToString {
			get {
				return LastUpdateDateUTC.GetLocalDateTime().ToString();
			}
		}

	}
}
