// Stand-in for Android.Content.Res.Resources and Configuration: ids resolve through the app's
// Resource class (Resources/Resource.designer.cs) and its files under Resources/, copied beside its
// build output; the orientation is the host's (it turns with `rotate`).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Android.Content.Res
{
	public partial class Resources
	{
		static Type resourceClass;

		/// <summary>
		/// The app's Resource class: the loaded class named Resource with a nested String class.
		/// </summary>
		public static Type ResourceClass
		{
			get
			{
				if (resourceClass == null)
				{
					resourceClass = AppDomain.CurrentDomain.GetAssemblies()
						.Select(a => a.GetTypes().FirstOrDefault(t => t.Name == "Resource" && t.GetNestedType("String") != null))
						.First(t => t != null);
				}
				return resourceClass;
			}
		}

		/// <summary>
		/// The name of an id of the given kind ("String", "Id", "Layout", "Drawable", "Animation").
		/// </summary>
		public static string GetEntryName(string kind, int id)
		{
			var name = FindName(ResourceClass, kind, id);
			if (name == null) throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
			return name;
		}

		static string FindName(Type resourceClass, string kind, int id)
		{
			var nested = resourceClass.GetNestedType(kind);
			var field = nested == null ? null : nested.GetFields(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(f => (int)f.GetRawConstantValue() == id);
			return field == null ? null : field.Name;
		}

		static readonly Dictionary<string, string> kinds = new Dictionary<string, string>
		{
			{ "id", "Id" }, { "string", "String" }, { "layout", "Layout" }, { "drawable", "Drawable" }, { "anim", "Animation" }
		};

		public Configuration Configuration
		{
			get { return new Configuration { Orientation = Configuration.Current }; }
		}

		// The id of a name of the given type ("id", "string", …); 0 when there is none.
		public int GetIdentifier(string name, string defType, string defPackage)
		{
			var field = ResourceClass.GetNestedType(kinds[defType])?.GetField(name ?? "");
			return field == null ? 0 : (int)field.GetRawConstantValue();
		}

		public string GetResourceName(int resid)
		{
			foreach (var kind in kinds)
			{
				var name = FindName(ResourceClass, kind.Value, resid);
				if (name != null) return App.Activity.Package + ":" + kind.Key + "/" + name;
			}
			throw new NotFoundException("Unable to find resource ID #0x" + resid.ToString("x"));
		}

		public Graphics.Drawables.Drawable GetDrawable(int id)
		{
			return new Graphics.Drawables.Drawable { Name = Path.GetFileNameWithoutExtension(DrawablePath(id)) };
		}

		internal static string DrawablePath(int id)
		{
			var path = Path.Combine(FolderPath, "drawable", GetEntryName("Drawable", id) + ".png");
			if (!File.Exists(path)) throw new NotFoundException("File " + path + " from drawable resource ID #0x" + id.ToString("x"));
			return path;
		}

		// A layout's id value: "@+id/x" or "@id/x" (the app's), "@android:id/x" (the platform's).
		internal static int IdOf(string value)
		{
			if (value == null) return 0;
			var name = value.Substring(value.IndexOf('/') + 1);
			var platform = typeof(Android.Resource.Id).GetFields().FirstOrDefault(f => value.StartsWith("@android:") && f.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
			return platform != null ? (int)platform.GetRawConstantValue() : new Resources().GetIdentifier(name, "id", null);
		}

		internal static string IdName(int id)
		{
			return FindName(ResourceClass, "Id", id) ?? FindName(typeof(Android.Resource), "Id", id) ?? id.ToString();
		}

		public static string FolderPath
		{
			get { return Path.Combine(AppContext.BaseDirectory, "Resources"); }
		}

		public string GetString(int id)
		{
			var name = GetEntryName("String", id);
			var entry = XDocument.Load(Path.Combine(FolderPath, "values", "Strings.xml")).Root.Elements("string")
				.FirstOrDefault(e => (string)e.Attribute("name") == name);
			if (entry == null) throw new NotFoundException("String resource " + name);
			return entry.Value;
		}

		public class NotFoundException : Exception
		{
			public NotFoundException(string message) : base(message) { }
		}
	}

	public enum Orientation { Undefined = 0, Portrait = 1, Landscape = 2, Square = 3 }

	public class Configuration
	{
		internal static Orientation Current = Orientation.Portrait;

		public Orientation Orientation { get; set; }
	}
}
