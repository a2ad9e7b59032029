namespace CyraNor {
	/// <summary>
	/// The values in the order StatusValuesCollection registers them; ValueBank gives bank i the
	/// type number i.
	/// </summary>
	public enum StatusValueType {
		Afr,
		EcuPower,
		Pressure,
		Rpm,
		TempEngine,
		TempExhaust,
		TempIntake,
		Throttle,
		HeaterCurrent,
		HeaterVoltage,
		IgnitionAngle,
		DtcCode,
		Egt,
		Timestamp,
		NoiseLevel,
		Memory,
		FuelPressure,
		PedalPosition,
		VehicleSpeed,
		Sensor2
	}

	public enum UseSpecialValueType {
		No,
		/// <summary>
		/// The special text is shown while the base value equals the trigger.
		/// </summary>
		EqualsTrigger
	}
}
