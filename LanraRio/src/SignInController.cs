using System;

namespace LanraRio
{
	public interface ISignInView
	{
		event Action Created;
		event Action SignInClicked;
		event Action RegisterClicked;
		string UserName { get; set; }
		string Password { get; set; }
		bool SavePassword { get; set; }
		void ShowRegisterView();
		void FinishOk();
	}

	/// <summary>
	/// Signs the user in with the name and password typed; the screen closes with Ok when it worked
	/// (the reasons of a failure are shown by the main controller from the server's events).
	/// </summary>
	public class SignInController
	{
		ISignInView view;
		UserManager userManager;

		public SignInController(ISignInView view, UserManager userManager)
		{
			this.view = view;
			this.userManager = userManager;
			view.Created += HandleViewCreated;
			view.SignInClicked += HandleSignInClicked;
			view.RegisterClicked += view.ShowRegisterView;
		}

		void HandleViewCreated()
		{
			view.UserName = userManager.User.UserName;
			view.Password = userManager.User.Password;
			view.SavePassword = userManager.User.SavePassword;
		}

		void HandleSignInClicked()
		{
			userManager.SignIn(view.UserName, view.Password, view.SavePassword, signedIn =>
			{
				if (signedIn)
				{
					view.FinishOk();
				}
			});
		}
	}
}
