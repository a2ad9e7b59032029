// Stand-in for the phone that runs the app: one UI thread with its queue, the activity stack and
// lifecycle, the open dialogs, rotation, and the user's fingers: Execute runs one command of
// stubs/Phone on the top activity and answers with the screen or what changed on it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Maps;
using Android.Views;
using Android.Widget;
using Res = Android.Content.Res;

namespace Android.App
{
	/// <summary>
	/// Imitates the phone the app runs on: one background thread drains a queue of actions, and
	/// Start, Screen and Execute hand work to it through Invoke and wait. An exception there prints
	/// a fatal message and ends the process, after which queued actions are skipped until Start. A
	/// command answers with the screen lines that went or came, or the whole screen when another
	/// activity is on top.
	/// </summary>
	public static class Host
	{
		static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
		static readonly ManualResetEvent ended = new ManualResetEvent(false);
		static readonly Thread ui = new Thread(Loop) { IsBackground = true, Name = "main" };
		static readonly List<Activity> stack = new List<Activity>();
		internal static readonly List<AlertDialog> Dialogs = new List<AlertDialog>();

		// Toasts, notifications, a crash and the end of the process, when they happen.
		public static event Action<string> Printed;
		public static event Action Ended;
		public static bool IsEnded { get; private set; }

		static Host()
		{
			Context.SystemServices[Context.LayoutInflaterService] = c => new LayoutInflater(c);
			Context.SystemServices[Context.NotificationService] = c => new NotificationManager();
			ui.Start();
		}

		static void Loop()
		{
			foreach (var action in queue.GetConsumingEnumerable())
			{
				try
				{
					if (!IsEnded) action();
				}
				catch (Exception e)
				{
					Print("FATAL EXCEPTION: " + e);
					Kill();
				}
			}
		}

		internal static bool OnUiThread => Thread.CurrentThread == ui;
		internal static void Post(Action action) => queue.Add(action);
		static Activity Top => stack.LastOrDefault();

		internal static void RequireLooper()
		{
			if (!OnUiThread) throw new InvalidOperationException("Can't create handler inside thread that has not called Looper.prepare()");
		}

		internal static void Print(string text) => Printed?.Invoke(text);

		internal static void RunOnUiThread(Action action)
		{
			if (OnUiThread) action();
			else Post(action);
		}

		// Runs on the UI thread and waits for the answer (default when the process ends first).
		public static T Invoke<T>(Func<T> function)
		{
			if (OnUiThread) return function();
			var result = default(T);
			var done = new ManualResetEvent(false);
			Post(() =>
			{
				try { result = function(); }
				finally { done.Set(); }
			});
			WaitHandle.WaitAny(new WaitHandle[] { done, ended });
			return result;
		}

		internal static void Kill()
		{
			if (IsEnded) return;
			IsEnded = true;
			Print("process killed");
			ended.Set();
			Ended?.Invoke();
		}

		// Starts the app's MainLauncher activity in a fresh process.
		public static void Start(Assembly app)
		{
			var type = app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
			IsEnded = false;
			ended.Reset();
			Invoke(() =>
			{
				stack.Clear();
				Dialogs.Clear();
				Show(Create(type, new Intent(Application.Context, type), null, -1));
				return 0;
			});
		}

		static ActivityAttribute Attribute(Type type) => type.GetCustomAttribute<ActivityAttribute>() ?? new ActivityAttribute();

		static Activity Create(Type type, Intent intent, Activity caller, int requestCode)
		{
			var label = Attribute(type).Label ?? "";
			var resources = Application.Context.Resources;
			var activity = (Activity)Activator.CreateInstance(type);
			activity.Title = label.StartsWith("@string/") ? resources.GetString(resources.GetIdentifier(label.Substring(8), "string", null)) : label;
			activity.Intent = intent;
			activity.Caller = caller;
			activity.RequestCode = requestCode;
			return activity;
		}

		// The activity named by the intent, or by its action, starts on the UI thread's next turn.
		internal static void Launch(Activity caller, Intent intent, int requestCode)
		{
			var type = intent.Component ?? (intent.Action == Provider.Settings.ActionLocationSourceSettings ? typeof(LocationSourceSettingsActivity) : null);
			// Android throws ActivityNotFoundException here; this stub throws
			// InvalidOperationException and knows only explicit components and the
			// location-settings action.
			if (type == null) throw new InvalidOperationException("No Activity found to handle Intent { act=" + intent.Action + " }");
			Post(() => Show(Create(type, intent, caller, requestCode)));
		}

		static void Show(Activity activity)
		{
			var below = Top;
			below?.Pause();
			stack.Add(activity);
			activity.Create(null);
			activity.Resume(null);
			// A dialog-themed activity leaves the one below visible: paused, not stopped.
			if (below != null && !(Attribute(activity.GetType()).Theme ?? "").Contains("Dialog")) below.Stop();
		}

		internal static void Finish(Activity activity)
		{
			var wasTop = activity == Top;
			if (!stack.Remove(activity)) return;
			Dialogs.RemoveAll(d => d.Owner == activity);
			activity.Pause();
			if (wasTop) Top?.Resume(activity);
			activity.Stop();
		}

		static void Rotate()
		{
			Res.Configuration.Current = Res.Configuration.Current == Res.Orientation.Portrait ? Res.Orientation.Landscape : Res.Orientation.Portrait;
			// Activities without the orientation flag are left as they are, where Android destroys
			// and recreates them.
			foreach (var activity in stack.Where(a => Attribute(a.GetType()).ConfigurationChanges.HasFlag(ConfigChanges.Orientation))) activity.Configure();
		}

		// The top activity: its title, its shown views with an id, then its open dialogs.
		public static List<string> Screen()
		{
			return Invoke(() =>
			{
				var lines = new List<string> { Top == null ? "(home screen)" : Top.GetType().Name + " " + View.Quote(Top.Title) };
				Top?.Content?.Describe(lines);
				foreach (var dialog in Dialogs.Where(d => d.Owner == Top)) dialog.Describe(lines);
				return lines;
			}) ?? new List<string>();
		}

		// Runs one command; `screen` answers the screen, the others what changed on it ("- " gone,
		// "+ " new), or the whole screen when another activity came to the top.
		public static string Execute(string command)
		{
			var words = command.Trim().Split(' ', 2);
			var rest = words.Length > 1 ? words[1].Trim() : "";
			var arguments = rest.Split(' ', 2);
			if (!int.TryParse(rest.Split(' ').Last(), out var number)) number = -1;
			if (words[0] == "" || IsEnded) return "";
			var before = Screen();
			if (words[0] == "wait") Thread.Sleep(Math.Max(number, 0));
			else if (words[0] != "screen")
			{
				var error = Invoke(() => Act(words[0], arguments[0], arguments.Length > 1 ? arguments[1] : "", rest, number));
				if (error != null) return error + "\n";
			}
			for (var i = 0; i < 3 && words[0] != "screen"; i++)
			{
				Thread.Sleep(30);
				Invoke(() => 0);
			}
			var after = Screen();
			if (words[0] == "screen" || after.FirstOrDefault() != before.FirstOrDefault()) return string.Concat(after.Select(l => l + "\n"));
			return string.Concat(before.Except(after).Select(l => "- " + l + "\n").Concat(after.Except(before).Select(l => "+ " + l + "\n")));
		}

		static string Act(string verb, string id, string text, string rest, int number)
		{
			var top = Top;
			if (top == null) return "no activity";
			var dialog = Dialogs.LastOrDefault(d => d.Owner == top);
			if (verb == "back")
			{
				if (dialog == null) Finish(top);
				else if (dialog.Cancelable) dialog.Dismiss();
				return null;
			}
			if (verb == "rotate")
			{
				Rotate();
				return null;
			}
			if (verb == "choose" || verb == "ok" || verb == "cancel") return dialog == null ? "no dialog" : dialog.Press(verb, number);
			if (dialog != null) return "a dialog is open";
			var views = top.Content?.All().Where(v => v.IsShown).ToList() ?? new List<View>();
			var tabHost = views.OfType<TabHost>().FirstOrDefault();
			var map = views.OfType<MapView>().FirstOrDefault();
			if (verb == "tab") return tabHost == null ? "no tabs" : tabHost.Select(rest);
			if (verb == "marker") return map == null ? "no map" : map.Map.Click(rest);
			var view = views.FirstOrDefault(v => v.Id != 0 && Res.Resources.IdName(v.Id) == id);
			if (view == null) return "no view " + id + " on the screen";
			if (!view.Enabled) return id + " is disabled";
			switch (verb)
			{
				case "tap":
					for (var v = view; v != null && !v.PerformClick(); v = v.Parent) { }
					return null;
				case "check":
					return view is CheckBox && view.PerformClick() ? null : id + " is not a check box";
				case "item":
					return view is AdapterView list ? list.Choose(number) : id + " is not a list";
				case "type":
					if (!(view is EditText edit)) return id + " is not a text box";
					edit.Text = text;
					return null;
				case "seek":
					if (!(view is SeekBar seekBar) || number < 0) return id + " is not a seek bar";
					seekBar.SetProgress(number, true);
					return null;
			}
			return "unknown command " + verb;
		}
	}
}
