namespace CyraNor {
	/// <summary>
	/// A device's last known position; until a fix is set it is not available for display.
	/// </summary>
	public class Location {
		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public DateTimeUTC LastUpdateDateUTC { get; set; }

		public Location() {
			LastUpdateDateUTC = new DateTimeUTC();
		}

		public bool AvailableForDisplay {
			get { return LastUpdateDateUTC.UTCString != ""; }
		}

		public void Update(Location updatedLocation) {
			Latitude = updatedLocation.Latitude;
			Longitude = updatedLocation.Longitude;
			LastUpdateDateUTC.UTCString = updatedLocation.LastUpdateDateUTC.UTCString;
		}

		public override string ToString() {
			return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:F5}, {1:F5}", Latitude, Longitude);
		}
	}

	/// <summary>
	/// A command for a remote device, handed over once while it is executing.
	/// </summary>
	public class RemoteCommand {
		public bool Executing { get; set; }
	}

	public enum MessageStatus { Created, Sent, Received }

	/// <summary>
	/// Numbered 0, 1, 2 … without gaps: the stored roles are indexed by these numbers.
	/// </summary>
	public enum RoleName {
		UserReadOnly,
		UserClear,
		UserKeepClearedDTC,
		UserLogCAN,
		UserResetWorkingHours,
		UserCodeKey,
		UserReFlashECM,
		UserResetThrottle,
		UserActivations,
		Technician,
		TechnicianView,
		Specialist,
		SpecialistPlus
	}
}
