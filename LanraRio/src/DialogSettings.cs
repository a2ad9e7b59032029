using Resources = CyraNor.Properties.Resources;

namespace LanraRio
{
	/// <summary>
	/// Title, message and button texts of a dialog the controller asks the view to show.
	/// </summary>
	public class DialogSettings
	{
		public string Title { get; set; }
		public string Message { get; set; }
		public string OkButtonText { get; set; }
		public string CancelButtonText { get; set; }

		public DialogSettings()
		{
			OkButtonText = Resources.ViewDialogOk;
			CancelButtonText = Resources.ViewDialogCancel;
		}
	}
}
