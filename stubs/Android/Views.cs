// Stand-in for Android.Views, Android.Views.Animations, Android.Util.IAttributeSet and the
// platform's Android.Resource: views are built from the app's layout XML
// (Resources/layout/NAME.axml beside the build output) and describe themselves for the screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views.Animations;
using Android.Widget;
using Res = Android.Content.Res.Resources;

namespace Android
{
	/// <summary>
	/// Views are built from layout XML with stub widgets or the app's own classes, get no measuring
	/// or real drawing, and report themselves as screen lines: a visible view with an id gives a
	/// line, with its OnDraw output recorded on a Canvas and kept until Invalidate.
	/// </summary>
	public class Resource
	{
		public class Layout
		{
			public const int SimpleListItem1 = 17367043;
			public const int SimpleListItem2 = 17367044;
		}

		public class Id
		{
			public const int Text1 = 16908308;
			public const int Text2 = 16908309;
		}
	}
}

namespace Android.Util
{
	public interface IAttributeSet
	{
		string GetAttributeValue(string namespaceUri, string name);
	}

	class XmlAttributeSet : IAttributeSet
	{
		public const string AndroidNamespace = "http://schemas.android.com/apk/res/android";
		readonly XElement element;

		public XmlAttributeSet(XElement element) { this.element = element; }

		public string GetAttributeValue(string namespaceUri, string name) => (string)element.Attribute(XName.Get(name, namespaceUri ?? ""));
		public static string Android(IAttributeSet attrs, string name) => attrs.GetAttributeValue(AndroidNamespace, name);
	}
}

namespace Android.Views
{
	public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

	public enum WindowFeatures { NoTitle = 1, IndeterminateProgress = 5 }

	public class View
	{
		ViewStates visibility;
		bool enabled = true;
		Color? background;
		bool dirty = true;
		List<string> drawn = new List<string>();
		internal ViewGroup Parent;
		internal App.Activity Window;

		/// <summary>
		/// Every view is 200 by 200 unless its layout gives a number; Android measures views and
		/// answers 0 before layout.
		/// </summary>
		internal View() { Width = Height = 200; }

		public View(Context context) : this() { Context = context; }
		public View(Context context, IAttributeSet attrs) : this(context) { Apply(attrs); }

		// Reads the layout attributes: id, visibility, a size given in dp or px (else 200).
		internal virtual void Apply(IAttributeSet attrs)
		{
			Id = Res.IdOf(XmlAttributeSet.Android(attrs, "id"));
			Enum.TryParse(XmlAttributeSet.Android(attrs, "visibility"), true, out visibility);
			Width = Size(XmlAttributeSet.Android(attrs, "layout_width"), Width);
			Height = Size(XmlAttributeSet.Android(attrs, "layout_height"), Height);
		}

		/// <summary>
		/// match_parent, wrap_content and other words fall back, and dp is taken as px with no
		/// density scaling.
		/// </summary>
		static int Size(string value, int otherwise) => int.TryParse((value ?? "").Replace("dp", "").Replace("px", ""), out var size) ? size : otherwise;

		public Context Context { get; internal set; }
		public Res Resources => Context.Resources;
		public int Id { get; set; }
		public int Width { get; private set; }
		public int Height { get; private set; }
		public Animation Animation { get; private set; }
		public ViewStates Visibility { get => visibility; set { Touch(); visibility = value; } }
		public bool Enabled { get => enabled; set { Touch(); enabled = value; } }
		public event EventHandler Click;

		// As Android, only the UI thread may touch the views of an activity's window.
		internal void Touch()
		{
			var root = this;
			while (root.Parent != null) root = root.Parent;
			if (root.Window != null && !App.Host.OnUiThread) throw new InvalidOperationException("Only the original thread that created a view hierarchy can touch its views.");
		}

		public void SetBackgroundColor(Color color) { Touch(); background = color; }
		public void StartAnimation(Animation animation) { Touch(); Animation = animation; }
		public void ClearAnimation() { Touch(); Animation = null; }

		protected virtual void OnDraw(Canvas canvas) { }

		public void Invalidate()
		{
			Touch();
			dirty = true;
		}

		public View FindViewById(int id) => All().FirstOrDefault(v => v.Id == id);
		public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
		internal virtual IEnumerable<View> All() => new[] { this };
		internal bool IsShown => visibility == ViewStates.Visible && (Parent == null || Parent.IsShown);

		internal virtual bool PerformClick()
		{
			if (Click == null) return false;
			Click(this, EventArgs.Empty);
			return true;
		}

		internal static string Quote(string text) => "\"" + text + "\"";
		internal static string Number(float value) => value.ToString("0.##", CultureInfo.InvariantCulture);

		// A view with an id says what it shows; its drawing is recorded again after Invalidate.
		internal virtual void Describe(List<string> lines)
		{
			if (visibility != ViewStates.Visible || Id == 0) return;
			if (dirty)
			{
				var canvas = new Canvas();
				OnDraw(canvas);
				drawn = canvas.Drawn;
				dirty = false;
			}
			lines.Add(GetType().Name + " " + Res.IdName(Id) + State() + (enabled ? "" : " disabled")
				+ (background == null ? "" : " background " + background) + (Animation == null ? "" : " animating " + Animation.Name)
				+ (drawn.Count == 0 ? "" : ": " + string.Join("; ", drawn)));
			More(lines);
		}

		internal virtual void More(List<string> lines) { }

		internal virtual string State() => "";
	}

	public class ViewGroup : View
	{
		readonly List<View> children = new List<View>();

		internal void Add(View child)
		{
			children.Add(child);
			child.Parent = this;
		}

		internal override IEnumerable<View> All() => base.All().Concat(children.SelectMany(c => c.All()));

		internal override void Describe(List<string> lines)
		{
			base.Describe(lines);
			if (Visibility == ViewStates.Visible) foreach (var child in children) child.Describe(lines);
		}
	}

	public class LayoutInflater
	{
		readonly Context context;

		internal LayoutInflater(Context context) { this.context = context; }

		public View Inflate(int resource, ViewGroup root, bool attachToRoot)
		{
			View view;
			if (resource == Resource.Layout.SimpleListItem1 || resource == Resource.Layout.SimpleListItem2)
			{
				view = new TextView { Context = context, Id = Resource.Id.Text1 };
				if (resource == Resource.Layout.SimpleListItem2)
				{
					var group = new LinearLayout { Context = context, Orientation = Orientation.Vertical };
					group.Add(view);
					group.Add(new TextView { Context = context, Id = Resource.Id.Text2 });
					view = group;
				}
			}
			else
			{
				var path = Path.Combine(Res.FolderPath, "layout", Res.GetEntryName("Layout", resource) + ".axml");
				if (!File.Exists(path)) throw new Res.NotFoundException("File " + path + " from layout resource ID #0x" + resource.ToString("x"));
				view = Build(XDocument.Load(path).Root);
			}
			// Returns the inflated view even when it is attached, where Android returns the root.
			if (root != null && attachToRoot) root.Add(view);
			return view;
		}

		// The element name picks the class: a stand-in widget, or an app class by its full name.
		View Build(XElement element)
		{
			var name = element.Name.LocalName;
			var attrs = new XmlAttributeSet(element);
			var type = name.Contains('.')
				? Res.ResourceClass.Assembly.GetTypes().FirstOrDefault(t => string.Equals(t.FullName, name, StringComparison.OrdinalIgnoreCase))
				: typeof(View).Assembly.GetType("Android.Widget." + name) ?? typeof(View).Assembly.GetType("Android.Views." + name);
			if (type == null) throw new InvalidOperationException("Binary XML file: Error inflating class " + name);
			View view;
			if (type.Assembly == typeof(View).Assembly)
			{
				view = (View)Activator.CreateInstance(type);
				view.Context = context;
				view.Apply(attrs);
			}
			else
			{
				view = (View)Activator.CreateInstance(type, context, attrs);
			}
			foreach (var child in element.Elements()) ((ViewGroup)view).Add(Build(child));
			return view;
		}
	}
}

namespace Android.Views.Animations
{
	public class Animation
	{
		internal string Name;
	}

	public static class AnimationUtils
	{
		public static Animation LoadAnimation(Context context, int id)
		{
			var name = Res.GetEntryName("Animation", id);
			var path = Path.Combine(Res.FolderPath, "anim", name + ".xml");
			if (!File.Exists(path)) throw new Res.NotFoundException("File " + path + " from anim resource ID #0x" + id.ToString("x"));
			// The animation file must exist but is not read; the animation only carries its name.
			return new Animation { Name = name };
		}
	}
}
