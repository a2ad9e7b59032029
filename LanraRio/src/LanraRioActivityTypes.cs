namespace LanraRio
{
	/// <summary>
	/// The tabs in the order LanraRioActivity adds them; ShowTab uses the number as the tab's index.
	/// </summary>
	public enum LanraRioActivityTabType
	{
		Gauges,
		Values,
		Logs,
		Map,
		Chat,
		Actions
	}

	public enum LanraRioActivityTermometerType
	{
		Engine,
		Exhaust,
		Intake
	}

	public enum LanraRioActivityGaugeType
	{
		Pressure,
		Rpm,
		Throttle,
		Afr
	}

	public enum RequestCode
	{
		AlarmValue,
		SignInView,
		LambdaCalibration,
		Charts
	}

	/// <summary>
	/// The commands of a bank; the number is the command's position in the list.
	/// </summary>
	public enum BankCommandType
	{
		SetAlarm,
		ChangeValueType,
		ChangeOneAndOnlyDisplay
	}

	/// <summary>
	/// The commands of a log by its state; the number is the command's position in the list.
	/// </summary>
	public enum BoardLogCommandType
	{
		GetFromBoard,
		Delete
	}

	public enum MobileEngineLogCommandType
	{
		AddNotesBeforeUpload,
		UploadToServer,
		SaveAsCsvFile,
		ShowAfrChart,
		Delete
	}

	public enum MobileEngineUploadedLogCommandType
	{
		SaveAsCsvFile,
		ShowAfrChart,
		Delete
	}

	public enum MobileCANLogCommandType
	{
		AddNotesBeforeUpload,
		UploadToServer,
		Delete
	}

	public enum MobileCANUploadedLogCommandType
	{
		Delete
	}
}
