// Stand-in for Android.App activities, dialogs and notifications, Android.Content intents,
// Android.OS, Android.Provider and Support v4 fragments: the host (Host.cs) runs their lifecycle on
// its UI thread; a dialog stays on the screen until a button, an item or back closes it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
	public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public bool MainLauncher { get; set; }
		public string Theme { get; set; }
		public ConfigChanges ConfigurationChanges { get; set; }
	}

	public class Activity : Context
	{
		internal Activity Caller;
		internal int RequestCode = -1;
		internal Result ResultCode;
		internal Intent ResultData;
		internal bool Resumed, Stopped = true;
		internal View Content;

		public Intent Intent { get; set; }
		public string Title { get; set; }
		public string PackageName => Package;

		/// <summary>
		/// The package name is read from Properties/AndroidManifest.xml under the program's base
		/// directory on every call, whereas Android takes it from the installed package.
		/// </summary>
		internal static string Package => (string)XDocument.Load(System.IO.Path.Combine(AppContext.BaseDirectory, "Properties", "AndroidManifest.xml")).Root.Attribute("package");

		protected virtual void OnCreate(Bundle savedInstanceState) { }
		protected virtual void OnStart() { }
		protected virtual void OnResume() { }
		protected virtual void OnPause() { }
		protected virtual void OnStop() { }
		protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
		public virtual void OnConfigurationChanged(Content.Res.Configuration newConfig) { }

		internal void Create(Bundle state) => OnCreate(state);
		internal void Configure() => OnConfigurationChanged(Resources.Configuration);

		internal void Pause()
		{
			if (Resumed) OnPause();
			Resumed = false;
		}

		internal void Stop()
		{
			Pause();
			if (!Stopped) OnStop();
			Stopped = true;
		}

		// Starts when stopped, takes the result of a finished activity it started, then resumes.
		internal void Resume(Activity finished)
		{
			if (Stopped) OnStart();
			Stopped = false;
			if (finished != null && finished.Caller == this && finished.RequestCode >= 0) OnActivityResult(finished.RequestCode, finished.ResultCode, finished.ResultData);
			if (!Resumed) OnResume();
			Resumed = true;
		}

		public bool RequestWindowFeature(WindowFeatures featureId)
		{
			// Once content is set, this throws as Android does; before that it always answers
			// true, whereas Android returns whether the feature ended up enabled.
			if (Content != null) throw new InvalidOperationException("requestFeature() must be called before adding content");
			return true;
		}

		public void SetContentView(int layoutResId)
		{
			Content = ((LayoutInflater)GetSystemService(LayoutInflaterService)).Inflate(layoutResId, null, false);
			Content.Window = this;
		}

		public View FindViewById(int id) => Content?.FindViewById(id);
		public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
		public void RunOnUiThread(Action action) => Host.RunOnUiThread(action);
		public void StartActivity(Intent intent) => Host.Launch(this, intent, -1);
		public void StartActivityForResult(Intent intent, int requestCode) => Host.Launch(this, intent, requestCode);
		public void SetResult(Result resultCode) => SetResult(resultCode, null);

		public void SetResult(Result resultCode, Intent data)
		{
			ResultCode = resultCode;
			ResultData = data;
		}

		public void Finish() => Host.Post(() => Host.Finish(this));
	}

	// The screen Settings.ActionLocationSourceSettings opens; the user leaves it with back.
	class LocationSourceSettingsActivity : Activity
	{
		protected override void OnCreate(Bundle savedInstanceState)
		{
			Title = "Location source settings: GPS " + (new Locations.LocationManager().IsProviderEnabled(Locations.LocationManager.GpsProvider) ? "on" : "off");
		}
	}

	public class AlertDialog
	{
		internal readonly Context Owner;
		internal bool Cancelable = true;
		internal string TitleText, Message;
		internal string[] Items;
		internal IListAdapter Adapter;
		internal EventHandler<DialogClickEventArgs> ItemHandler;
		internal readonly string[] ButtonTexts = new string[2];
		internal readonly EventHandler<DialogClickEventArgs>[] ButtonHandlers = new EventHandler<DialogClickEventArgs>[2];

		internal AlertDialog(Context context) { Owner = context; }

		public bool IsShowing => Host.Dialogs.Contains(this);
		public void SetTitle(string title) => TitleText = title;
		public void SetMessage(string message) => Message = message;
		public void SetCancelable(bool flag) => Cancelable = flag;
		public void Dismiss() => Host.Dialogs.Remove(this);
		int Count => Items != null ? Items.Length : Adapter != null ? Adapter.Count : 0;

		public void Show()
		{
			Host.RequireLooper();
			if (!IsShowing) Host.Dialogs.Add(this);
		}

		internal virtual void Describe(List<string> lines)
		{
			lines.Add("dialog " + View.Quote(TitleText) + (Message == null ? "" : ": " + View.Quote(Message)));
			for (var i = 0; i < Count; i++) lines.Add("dialog " + i + ": " + (Items != null ? View.Quote(Items[i]) : AdapterView.Row(Adapter, i, null)));
			if (ButtonTexts.Any(t => t != null))
			{
				lines.Add("dialog buttons:" + (ButtonTexts[0] == null ? "" : " ok " + View.Quote(ButtonTexts[0])) + (ButtonTexts[1] == null ? "" : " cancel " + View.Quote(ButtonTexts[1])));
			}
		}

		// choose N (an item), ok (the positive button, which -1) or cancel (the negative one, -2).
		internal string Press(string verb, int n)
		{
			var handler = ItemHandler;
			if (verb == "choose" && (n < 0 || n >= Count)) return "no item " + n;
			if (verb != "choose")
			{
				var button = verb == "ok" ? 0 : 1;
				if (ButtonTexts[button] == null) return "no " + verb + " button";
				handler = ButtonHandlers[button];
				n = -1 - button;
			}
			if (handler != null) handler(this, new DialogClickEventArgs(n));
			Dismiss();
			return null;
		}

		public class Builder
		{
			readonly AlertDialog dialog;

			public Builder(Context context) { dialog = new AlertDialog(context); }

			public Builder SetTitle(string title) { dialog.TitleText = title; return this; }
			public Builder SetMessage(string message) { dialog.Message = message; return this; }
			public Builder SetCancelable(bool cancelable) { dialog.Cancelable = cancelable; return this; }
			public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) { dialog.Items = items; return SetButton(-1, handler); }
			public Builder SetAdapter(IListAdapter adapter, EventHandler<DialogClickEventArgs> handler) { dialog.Adapter = adapter; return SetButton(-1, handler); }
			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(0, handler, text);
			public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(1, handler, text);
			/// <summary>
			/// Create hands back the one dialog this builder fills, so a second Create or Show
			/// gives the same object and later builder calls change it, whereas Android's builder
			/// makes a new dialog each time.
			/// </summary>
			public AlertDialog Create() => dialog;

			Builder SetButton(int button, EventHandler<DialogClickEventArgs> handler, string text = null)
			{
				if (button < 0) dialog.ItemHandler = handler;
				else
				{
					dialog.ButtonTexts[button] = text;
					dialog.ButtonHandlers[button] = handler;
				}
				return this;
			}

			public AlertDialog Show()
			{
				dialog.Show();
				return dialog;
			}
		}
	}

	public enum ProgressDialogStyle { Spinner = 0, Horizontal = 1 }

	public class ProgressDialog : AlertDialog
	{
		ProgressDialogStyle style;
		int progress;

		public ProgressDialog(Context context) : base(context) { }

		public bool Indeterminate { get; set; }
		public int Max { get; set; } = 100;
		public int Progress { get => progress; set => progress = Math.Max(0, Math.Min(value, Max)); }
		public void SetProgressStyle(ProgressDialogStyle style) => this.style = style;
		public void IncrementProgressBy(int diff) => Progress += diff;

		internal override void Describe(List<string> lines)
		{
			lines.Add("progress " + View.Quote(TitleText) + ": " + View.Quote(Message) + (Indeterminate || style == ProgressDialogStyle.Spinner ? " spinning" : " " + progress + "/" + Max));
		}
	}

	[Flags]
	public enum NotificationFlags { ShowLights = 1, AutoCancel = 16 }

	[Flags]
	public enum NotificationDefaults { Sound = 1, Vibrate = 2, Lights = 4 }

	public class Notification
	{
		public NotificationFlags Flags;
		public NotificationDefaults Defaults;
		public int LedARGB, LedOnMS, LedOffMS;

		public override string ToString() => Defaults + "; " + Flags + "; light #" + (LedARGB & 0xFFFFFF).ToString("X6") + " " + LedOnMS + "/" + LedOffMS + " ms";
	}

	public class NotificationManager
	{
		/// <summary>
		/// The notification is only printed as one line by the host, with its id; nothing is shown
		/// or kept, unlike Android's NotificationManager.
		/// </summary>
		public void Notify(int id, Notification notification) => Host.Print("notification " + id + ": " + notification);
	}
}

namespace Android.Content
{
	public class Intent
	{
		internal readonly Type Component;

		public Intent() { }
		public Intent(Context packageContext, Type type) { Component = type; }
		public Intent(string action) { Action = action; }

		public string Action { get; private set; }
		public Bundle Extras { get; private set; }

		public Intent PutExtra(string name, int value) => Put(name, value);
		public Intent PutExtra(string name, float value) => Put(name, value);

		Intent Put(string name, object value)
		{
			(Extras = Extras ?? new Bundle()).Values[name] = value;
			return this;
		}
	}

	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which) { Which = which; }

		public int Which { get; private set; }
	}
}

namespace Android.Content.PM
{
	[Flags]
	public enum ConfigChanges { KeyboardHidden = 32, Orientation = 128 }
}

namespace Android.OS
{
	public class Bundle
	{
		internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

		T Get<T>(string key) => Values.TryGetValue(key, out var value) && value is T ? (T)value : default(T);
		public int GetInt(string key) => Get<int>(key);
		public float GetFloat(string key) => Get<float>(key);
	}

	public static class Process
	{
		public static int MyPid() => Environment.ProcessId;

		public static void KillProcess(int pid)
		{
			if (pid == MyPid()) App.Host.Kill();
		}
	}
}

namespace Android.Runtime
{
	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
	public sealed class GeneratedEnumAttribute : Attribute { }
}

namespace Android.Provider
{
	public static class Settings
	{
		public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
	}
}

namespace Android.Support.V4.App
{
	public class FragmentActivity : Android.App.Activity
	{
		FragmentManager fragmentManager;

		public FragmentManager SupportFragmentManager => fragmentManager = fragmentManager ?? new FragmentManager(this);

		protected override void OnStart()
		{
			base.OnStart();
			SupportFragmentManager.ExecutePending();
		}
	}

	public class Fragment
	{
		public string Tag { get; internal set; }
		internal int Container;

		internal virtual Android.Views.View CreateView(Context context) => null;
	}

	// A committed transaction runs on the UI thread's next turn, or when the activity starts.
	public class FragmentManager
	{
		readonly Android.App.Activity activity;
		readonly List<Fragment> added = new List<Fragment>();
		internal readonly List<Fragment> Pending = new List<Fragment>();

		internal FragmentManager(Android.App.Activity activity) { this.activity = activity; }

		public Fragment FindFragmentByTag(string tag) => added.LastOrDefault(f => f.Tag == tag);
		public FragmentTransaction BeginTransaction() => new FragmentTransaction { Manager = this };

		internal void ExecutePending()
		{
			foreach (var fragment in Pending)
			{
				added.Add(fragment);
				var view = fragment.CreateView(activity);
				if (view != null) ((ViewGroup)activity.FindViewById(fragment.Container)).Add(view);
			}
			Pending.Clear();
		}
	}

	public class FragmentTransaction
	{
		internal FragmentManager Manager;
		readonly List<Fragment> adds = new List<Fragment>();

		public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag)
		{
			fragment.Container = containerViewId;
			fragment.Tag = tag;
			adds.Add(fragment);
			return this;
		}

		public int Commit()
		{
			Manager.Pending.AddRange(adds);
			Android.App.Host.Post(Manager.ExecutePending);
			// Always 0 here, whereas Android returns the back stack entry's identifier after
			// addToBackStack and a negative number otherwise.
			return 0;
		}
	}
}

namespace Android.Support.V4.View
{
	// The app names this namespace without using a member of it.
	static class ViewCompat { }
}
