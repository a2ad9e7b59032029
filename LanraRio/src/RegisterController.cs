using System;
using Resources = CyraNor.Properties.Resources;

namespace LanraRio
{
	public interface IRegisterView
	{
		event Action RegisterClicked;
		string UserName { get; }
		string Password { get; }
		void ShowMessage(string message);
		void Close();
	}

	/// <summary>
	/// Registers a new user with the server; the user then signs in on the sign-in screen.
	/// </summary>
	public class RegisterController
	{
		IRegisterView view;
		UserManager userManager;

		public RegisterController(IRegisterView view, UserManager userManager)
		{
			this.view = view;
			this.userManager = userManager;
			view.RegisterClicked += HandleRegisterClicked;
		}

		void HandleRegisterClicked()
		{
			userManager.Register(view.UserName, view.Password, registered =>
			{
				if (registered)
				{
					view.ShowMessage(Resources.ViewRegisterDone);
					view.Close();
				}
			});
		}
	}
}
