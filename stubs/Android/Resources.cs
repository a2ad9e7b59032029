// Stand-in for Android.Content.Res.Resources: ids resolve through the app's Resource class
// (Resources/Resource.designer.cs) and its files under Resources/, copied beside its build output.
using System;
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
			var nested = ResourceClass.GetNestedType(kind);
			var field = nested == null ? null : nested.GetFields(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(f => (int)f.GetRawConstantValue() == id);
			if (field == null) throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
			return field.Name;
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
}
