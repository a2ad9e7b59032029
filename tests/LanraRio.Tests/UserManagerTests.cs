/*
 * Tests UserManager's sign-in, registration and role checks against one server shared by the whole
 * run. ServerStandIn copies users.xml to a temp file with a unique name and starts StandInServer
 * on it, so tests can edit users without touching the copy next to the binaries. Each test
 * instance points PHONE_DATA at a new folder, clears PHONE_NETWORK and keeps the server's last
 * error message. NewUserManager builds a fresh manager over the same preferences, which is how the
 * tests check what an earlier manager stored.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using CyraNor;
using CyraNorServer;
using Xunit;

namespace LanraRio.Tests
{
	/// <summary>
	/// The server stand-in, started once per test run on the app's port over a temp copy of its users.
	/// </summary>
	public static class ServerStandIn
	{
		public static readonly string UsersPath = Path.Combine(Path.GetTempPath(), "lanrario-users-" + Guid.NewGuid() + ".xml");
		public static readonly StandInServer Server;

		static ServerStandIn()
		{
			File.Copy(Path.Combine(AppContext.BaseDirectory, "users.xml"), UsersPath);
			Server = StandInServer.Start(5080, UsersPath);
			// The temp users file is removed only when the process exits.
			AppDomain.CurrentDomain.ProcessExit += (sender, e) => File.Delete(UsersPath);
		}

		/// <summary>
		/// Has no body; calling it runs the static constructor once, before the first test needs
		/// the server.
		/// </summary>
		public static void Ensure()
		{
		}
	}

	[Collection("Phone")]
	public class UserManagerTests : IDisposable
	{
		readonly string phoneData = Directory.CreateTempSubdirectory("phone").FullName;
		readonly Server server;
		string error;

		public UserManagerTests()
		{
			ServerStandIn.Ensure();
			Environment.SetEnvironmentVariable("PHONE_DATA", phoneData);
			Environment.SetEnvironmentVariable("PHONE_NETWORK", null);
			server = new Server
			{
				InternetConnection = new AndroidInternetConnection
				{
					ConnectivityManager = (Android.Net.ConnectivityManager)Application.Context.GetSystemService(Context.ConnectivityService)
				}
			};
			// Only the latest message is kept, so each assert sees the most recent failure.
			server.ExceptionOccurred += message => error = message;
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("PHONE_DATA", null);
			Environment.SetEnvironmentVariable("PHONE_NETWORK", null);
			Directory.Delete(phoneData, true);
		}

		UserManager NewUserManager()
		{
			return new UserManager
			{
				DataRepository = new AndroidDataRepository
				{
					SharedPreferences = Application.Context.GetSharedPreferences("LanraRio", FileCreationMode.Private),
					RootFolderPath = Application.Context.FilesDir.AbsolutePath
				},
				Server = server
			};
		}

		/// <summary>
		/// Here the call starts the work itself, and the limit is ten seconds.
		/// </summary>
		static T Wait<T>(Action<Action<T>> call)
		{
			var done = new TaskCompletionSource<T>();
			call(done.SetResult);
			Assert.True(done.Task.Wait(10000));
			return done.Task.Result;
		}

		static bool SignIn(UserManager userManager, string name, string password, bool savePassword = true)
		{
			return Wait<bool>(done => userManager.SignIn(name, password, savePassword, done));
		}

		static (bool, bool) Verify(UserManager userManager, RoleName role)
		{
			// The pair is (inRole, verified); verified false means the server gave no answer, as
			// in the no-network test.
			return Wait<(bool, bool)>(done => userManager.VerifyRoleWithServer(role, (inRole, verified) => done((inRole, verified))));
		}

		[Fact]
		public void SignInStoresTheRolesAndANewManagerReadsThemBack()
		{
			var userManager = NewUserManager();
			string dialog = "";
			userManager.SignInStarted += (title, message) => dialog += title;
			userManager.SignInStopped += () => dialog += " stopped";
			Assert.True(SignIn(userManager, "tomas", "tomas-pass"));
			Assert.Equal("Sign in stopped", dialog);

			// Roles go to shared_prefs/LanraRio.xml under PHONE_DATA as booleans, and the password
			// text is not in that file.
			var stored = File.ReadAllText(Path.Combine(phoneData, "shared_prefs", "LanraRio.xml"));
			Assert.Contains("<boolean name=\"RoleTechnician\" value=\"true\" />", stored);
			Assert.DoesNotContain("tomas-pass", stored);
			var reloaded = NewUserManager();
			Assert.Equal("tomas", reloaded.User.UserName);
			Assert.Equal("tomas-pass", reloaded.User.Password);
			Assert.True(reloaded.UserIsInRole(RoleName.Technician));
			Assert.False(reloaded.User.IsInRole(RoleName.Specialist));

			// Signing in anna without saving the password replaces tomas, so a reloaded manager
			// has an empty password.
			Assert.True(SignIn(reloaded, "anna", "anna-pass", false));
			reloaded = NewUserManager();
			Assert.Equal("anna", reloaded.User.UserName);
			Assert.Equal("", reloaded.User.Password);
			Assert.True(reloaded.UserIsInRole(RoleName.SpecialistPlus));
		}

		[Fact]
		public void AWrongPasswordLeavesNoUser()
		{
			var userManager = NewUserManager();
			bool required = false;
			userManager.SignInRequired += () => required = true;
			Assert.False(SignIn(userManager, "tomas", "wrong"));
			Assert.Equal("Wrong user name or password", error);
			Assert.False(NewUserManager().UserAvailable);
			Assert.False(userManager.IsUserSignedInElseRequire());
			Assert.True(required);
		}

		[Fact]
		public void WithoutNetworkTheInternetConnectionIsRequired()
		{
			Environment.SetEnvironmentVariable("PHONE_NETWORK", "off");
			int required = 0;
			server.InternetConnectionRequired += () => required++;
			var userManager = NewUserManager();
			Assert.False(SignIn(userManager, "anna", "anna-pass"));
			Assert.Equal((false, false), Verify(userManager, RoleName.Technician));
			// SignIn and VerifyRoleWithServer each raised InternetConnectionRequired once, giving
			// 2.
			Assert.Equal(2, required);
		}

		[Fact]
		public void ARoleNotHeldLocallyIsVerifiedWithTheServer()
		{
			var userManager = NewUserManager();
			// A GUID suffix keeps the name unused, since every test in the run shares one users
			// file.
			string name = "user" + Guid.NewGuid().ToString("N");
			Assert.True(Wait<bool>(done => userManager.Register(name, "secret", done)));
			Assert.False(Wait<bool>(done => userManager.Register(name, "other", done)));
			Assert.Contains("taken", error);
			Assert.True(SignIn(userManager, name, "secret"));
			Assert.DoesNotContain(true, userManager.User.Roles);
			Assert.Equal((false, true), Verify(userManager, RoleName.Technician));

			var users = XDocument.Load(ServerStandIn.UsersPath);
			// The role is granted only in the server's file, so the local check still says no
			// until verification, which raises Changed and stores the role for a new manager.
			users.Root.Elements("user").Single(u => (string)u.Attribute("name") == name).SetAttributeValue("roles", "Technician");
			users.Save(ServerStandIn.UsersPath);
			bool changed = false;
			userManager.Changed += () => changed = true;
			Assert.False(userManager.UserIsInRole(RoleName.Technician));
			Assert.Equal((true, true), Verify(userManager, RoleName.Technician));
			Assert.True(changed);
			Assert.True(NewUserManager().UserIsInRole(RoleName.Technician));
		}

		[Fact]
		public void StaleLocalRolesAreNotTrusted()
		{
			var userManager = NewUserManager();
			Assert.True(SignIn(userManager, "anna", "anna-pass"));
			// A check time one day in the future is not trusted either.
			userManager.LastRolesValidityCheckTime = DateTime.Now.AddDays(1);
			Assert.False(userManager.UserIsInRole(RoleName.Technician));
			userManager.LastRolesValidityCheckTime = DateTime.Now.AddDays(-8);
			// Saving a check time eight days old means a new manager loads Technician among its
			// stored roles, yet UserIsInRole refuses it until the server confirms it again.
			new AndroidDataRepository { SharedPreferences = Application.Context.GetSharedPreferences("LanraRio", FileCreationMode.Private) }
				.SaveUserRolesAndValidityTimes(userManager);
			var reloaded = NewUserManager();
			Assert.True(reloaded.User.IsInRole(RoleName.Technician));
			Assert.False(reloaded.UserIsInRole(RoleName.Technician));
			Assert.Equal((true, true), Verify(reloaded, RoleName.Technician));
			Assert.True(reloaded.UserIsInRole(RoleName.Technician));
		}
	}
}
