// Stand-in for Android.Widget: the widgets keep their state (text, checked, progress, selection,
// current tab, adapter rows) and say it on the screen; a toast is printed when it is shown.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Res = Android.Content.Res.Resources;

namespace Android.Widget
{
	/// <summary>
	/// Widgets keep their state in fields and call Touch before each change. Apply reads layout
	/// attributes, and State and More give the text printed for a widget. AdapterView's Choose
	/// checks that the row exists before ListView or Spinner act on it.
	/// </summary>
	public enum Orientation { Horizontal = 0, Vertical = 1 }

	public class FrameLayout : ViewGroup { }

	public class LinearLayout : ViewGroup
	{
		Orientation orientation;

		public Orientation Orientation { get => orientation; set { Touch(); orientation = value; } }

		internal override void Apply(IAttributeSet attrs)
		{
			base.Apply(attrs);
			Enum.TryParse(XmlAttributeSet.Android(attrs, "orientation"), true, out orientation);
		}

		internal override string State() => " " + orientation.ToString().ToLowerInvariant();
	}

	public class TextView : View
	{
		string text = "";
		Color? color;

		public string Text { get => text; set { Touch(); text = value ?? ""; } }
		public void SetTextColor(Color color) { Touch(); this.color = color; }

		internal override void Apply(IAttributeSet attrs)
		{
			base.Apply(attrs);
			var value = XmlAttributeSet.Android(attrs, "text") ?? "";
			text = value.StartsWith("@string/") ? Resources.GetString(Resources.GetIdentifier(value.Substring(8), "string", null)) : value;
		}

		internal override string State() => " " + Quote(text) + (color == null ? "" : " color " + color);
	}

	public class EditText : TextView { }

	public class Button : TextView { }

	public class CheckBox : Button
	{
		bool isChecked;

		public bool Checked { get => isChecked; set { Touch(); isChecked = value; } }

		internal override bool PerformClick()
		{
			Checked = !Checked;
			base.PerformClick();
			return true;
		}

		internal override string State() => (isChecked ? " [x]" : " [ ]") + base.State();
	}

	public class ImageView : View
	{
		string image;

		public void SetImageResource(int resId)
		{
			Touch();
			image = System.IO.Path.GetFileNameWithoutExtension(Res.DrawablePath(resId));
		}

		internal override string State() => image == null ? "" : " " + image;
	}

	public class ProgressBar : View
	{
		int progress, max = 100;

		public int Max { get => max; set { max = value; SetProgress(progress, false); } }
		public int Progress { get => progress; set => SetProgress(value, false); }

		internal void SetProgress(int value, bool fromUser)
		{
			value = Math.Max(0, Math.Min(value, max));
			if (value == progress) return;
			progress = value;
			OnProgressChanged(fromUser);
		}

		internal virtual void OnProgressChanged(bool fromUser) { }

		internal override string State() => " " + progress + "/" + max;
	}

	public class SeekBar : ProgressBar
	{
		public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

		internal override void OnProgressChanged(bool fromUser) => ProgressChanged?.Invoke(this, new ProgressChangedEventArgs { Progress = Progress, FromUser = fromUser });

		public class ProgressChangedEventArgs : EventArgs
		{
			public int Progress { get; internal set; }
			public bool FromUser { get; internal set; }
		}
	}

	public class TabHost : FrameLayout
	{
		readonly List<TabSpec> tabs = new List<TabSpec>();
		int current = -1;

		public event EventHandler<TabChangeEventArgs> TabChanged;

		/// <summary>
		/// Unlike Android, whose Setup throws when the host has no TabWidget with the id tabs, this
		/// stub only forgets every tab and the current one.
		/// </summary>
		public void Setup()
		{
			tabs.Clear();
			current = -1;
		}

		public TabSpec NewTabSpec(string tag) => new TabSpec { Tag = tag };

		// A tab's content is gone until its tab is the current one; the first tab added is.
		public void AddTab(TabSpec tabSpec)
		{
			tabSpec.Content = FindViewById(tabSpec.ContentId);
			tabSpec.Content.Visibility = ViewStates.Gone;
			tabs.Add(tabSpec);
			if (current == -1) CurrentTab = 0;
		}

		public int CurrentTab
		{
			get { return current; }
			set
			{
				if (value == current || value < 0 || value >= tabs.Count) return;
				if (current >= 0) tabs[current].Content.Visibility = ViewStates.Gone;
				current = value;
				tabs[current].Content.Visibility = ViewStates.Visible;
				TabChanged?.Invoke(this, new TabChangeEventArgs());
			}
		}

		public string CurrentTabTag => current < 0 ? null : tabs[current].Tag;

		internal string Select(string tag)
		{
			var index = tabs.FindIndex(t => t.Tag == tag);
			if (index < 0) return "no tab " + tag;
			CurrentTab = index;
			return null;
		}

		internal override void More(List<string> lines)
		{
			for (var i = 0; i < tabs.Count; i++)
			{
				lines.Add("tab " + tabs[i].Tag + " " + Quote(tabs[i].Label) + (tabs[i].Icon == null ? "" : " " + tabs[i].Icon.Name) + (i == current ? " current" : ""));
			}
		}

		public class TabSpec
		{
			internal string Tag, Label;
			internal Drawable Icon;
			internal int ContentId;
			internal View Content;

			public TabSpec SetIndicator(string label, Drawable icon)
			{
				Label = label;
				Icon = icon;
				return this;
			}

			public TabSpec SetContent(int viewId)
			{
				ContentId = viewId;
				return this;
			}
		}

		public class TabChangeEventArgs : EventArgs { }
	}

	public interface IAdapter
	{
		int Count { get; }
		long GetItemId(int position);
		View GetView(int position, View convertView, ViewGroup parent);
	}

	public interface IListAdapter : IAdapter { }

	public interface ISpinnerAdapter : IAdapter { }

	public abstract class BaseAdapter : IListAdapter, ISpinnerAdapter
	{
		public abstract int Count { get; }
		public abstract long GetItemId(int position);
		public abstract View GetView(int position, View convertView, ViewGroup parent);
	}

	public abstract class BaseAdapter<T> : BaseAdapter
	{
		public abstract T this[int position] { get; }
	}

	public class ArrayAdapter<T> : BaseAdapter<T>
	{
		readonly Context context;
		readonly int resource;
		readonly IList<T> objects;

		public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects)
		{
			this.context = context;
			resource = textViewResourceId;
			this.objects = objects;
		}

		public override int Count => objects.Count;
		public override T this[int position] => objects[position];
		public override long GetItemId(int position) => position;

		// The item's text in the layout's text view (the root, else the one with id Text1).
		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			// With this constructor, Android needs the inflated view itself to be a TextView and
			// throws IllegalStateException otherwise. This stub instead falls back to a child with
			// id Text1.
			var view = convertView ?? ((LayoutInflater)context.GetSystemService(Context.LayoutInflaterService)).Inflate(resource, parent, false);
			(view as TextView ?? view.FindViewById<TextView>(Resource.Id.Text1)).Text = objects[position].ToString();
			return view;
		}
	}

	public abstract class AdapterView : ViewGroup
	{
		internal IAdapter Items;

		internal bool Has(int position) => Items != null && position >= 0 && position < Items.Count;
		internal string Choose(int position) => Has(position) ? Chosen(position) : "no row " + position;
		internal abstract string Chosen(int position);

		internal virtual string Marker(int position) => "";

		// A row as the user reads it: the texts of its text views.
		internal static string Row(IAdapter adapter, int position, ViewGroup parent) => string.Join(" ", adapter.GetView(position, null, parent).All()
			.OfType<TextView>().Where(t => t.IsShown).Select(t => Quote(t.Text) + (t.Enabled ? "" : " disabled")));

		internal override void More(List<string> lines)
		{
			if (Items == null) return;
			for (var i = 0; i < Items.Count; i++) lines.Add(Res.IdName(Id) + " " + i + ": " + Row(Items, i, this) + Marker(i));
		}

		public class ItemClickEventArgs : EventArgs
		{
			public int Position { get; internal set; }
		}
	}

	public class ListView : AdapterView
	{
		public IListAdapter Adapter { get => (IListAdapter)Items; set { Touch(); Items = value; } }
		public event EventHandler<ItemClickEventArgs> ItemClick;

		internal override string Chosen(int position)
		{
			ItemClick?.Invoke(this, new ItemClickEventArgs { Position = position });
			return null;
		}
	}

	// A new adapter selects its first row; choosing a row selects it.
	public class Spinner : AdapterView
	{
		public ISpinnerAdapter Adapter
		{
			get => (ISpinnerAdapter)Items;
			set
			{
				Touch();
				Items = value;
				SelectedItemPosition = value != null && value.Count > 0 ? 0 : -1;
			}
		}

		public int SelectedItemPosition { get; private set; } = -1;

		public void SetSelection(int position, bool animate)
		{
			Touch();
			if (position == SelectedItemPosition || !Has(position)) return;
			SelectedItemPosition = position;
		}

		internal override string Chosen(int position)
		{
			SetSelection(position, true);
			return null;
		}

		internal override string Marker(int position) => position == SelectedItemPosition ? " selected" : "";
	}

	public enum ToastLength { Short = 0, Long = 1 }

	public class Toast
	{
		string text;

		public static Toast MakeText(Context context, string text, ToastLength duration)
		{
			App.Host.RequireLooper();
			return new Toast { text = text };
		}

		public void Show() => App.Host.Print("toast: " + text);
	}
}
