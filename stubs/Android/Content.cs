// Stand-in for Android's Android.Content, Android.Content.Res.AssetManager, Android.App.Application
// and Java.IO.File: the phone's data folder (PHONE_DATA) holds preferences and files, and the
// app's Assets folder is read beside the app's build output.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Android.Content
{
	/// <summary>
	/// Imitates an app's context: preferences and files live under one data folder, assets and
	/// resources come from beside the build output, and system services are made on each request,
	/// some through factories the host puts in SystemServices.
	/// </summary>
	public enum FileCreationMode { Private = 0 }

	public class Context
	{
		public const string ConnectivityService = "connectivity";
		public const string LocationService = "location";
		public const string LayoutInflaterService = "layout_inflater";
		public const string NotificationService = "notification";

		/// <summary>
		/// The phone's data folder: PHONE_DATA, else ~/.lanrario-phone.
		/// </summary>
		public static string DataFolder
		{
			get
			{
				var folder = Environment.GetEnvironmentVariable("PHONE_DATA");
				if (string.IsNullOrEmpty(folder))
				{
					folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".lanrario-phone");
				}
				Directory.CreateDirectory(folder);
				return folder;
			}
		}

		public Java.IO.File FilesDir
		{
			get
			{
				var path = Path.Combine(DataFolder, "files");
				Directory.CreateDirectory(path);
				return new Java.IO.File(path);
			}
		}

		public Res.AssetManager Assets
		{
			get { return new Res.AssetManager(); }
		}

		public virtual Res.Resources Resources
		{
			get { return new Res.Resources(); }
		}

		public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
		{
			return SharedPreferences.Open(Path.Combine(DataFolder, "shared_prefs", name + ".xml"));
		}

		/// <summary>
		/// Services are made on request; the UI services come from the host (see SystemServices).
		/// </summary>
		public virtual object GetSystemService(string name)
		{
			// Each call makes a new connectivity or location manager, where Android hands back the
			// same one for a context.
			switch (name)
			{
				case ConnectivityService:
					return new Net.ConnectivityManager();
				case LocationService:
					return new Locations.LocationManager();
				default:
					Func<Context, object> create;
					return SystemServices.TryGetValue(name, out create) ? create(this) : null;
			}
		}

		/// <summary>
		/// Services the rest of the stand-in adds (layout inflater, notifications).
		/// </summary>
		public static readonly Dictionary<string, Func<Context, object>> SystemServices = new Dictionary<string, Func<Context, object>>();
	}

	public interface ISharedPreferences
	{
		bool Contains(string key);
		int GetInt(string key, int defValue);
		float GetFloat(string key, float defValue);
		bool GetBoolean(string key, bool defValue);
		string GetString(string key, string defValue);
		ISharedPreferencesEditor Edit();
	}

	public interface ISharedPreferencesEditor
	{
		ISharedPreferencesEditor PutInt(string key, int value);
		ISharedPreferencesEditor PutFloat(string key, float value);
		ISharedPreferencesEditor PutBoolean(string key, bool value);
		ISharedPreferencesEditor PutString(string key, string value);
		bool Commit();
	}

	/// <summary>
	/// Preferences kept in an XML file, as Android keeps them: one element a value, named by its type.
	/// </summary>
	class SharedPreferences : ISharedPreferences, ISharedPreferencesEditor
	{
		static readonly Dictionary<string, SharedPreferences> opened = new Dictionary<string, SharedPreferences>();
		readonly string path;
		readonly Dictionary<string, object> values = new Dictionary<string, object>();
		readonly Dictionary<string, object> edits = new Dictionary<string, object>();

		public static SharedPreferences Open(string path)
		{
			lock (opened)
			{
				SharedPreferences preferences;
				if (!opened.TryGetValue(path, out preferences))
				{
					preferences = opened[path] = new SharedPreferences(path);
				}
				return preferences;
			}
		}

		SharedPreferences(string path)
		{
			this.path = path;
			if (!File.Exists(path)) return;
			foreach (var element in XDocument.Load(path).Root.Elements())
			{
				var key = (string)element.Attribute("name");
				switch (element.Name.LocalName)
				{
					case "int": values[key] = (int)element.Attribute("value"); break;
					case "float": values[key] = (float)element.Attribute("value"); break;
					case "boolean": values[key] = (bool)element.Attribute("value"); break;
					default: values[key] = element.Value; break;
				}
			}
		}

		T Get<T>(string key, T defValue)
		{
			lock (this)
			{
				object value;
				return values.TryGetValue(key, out value) ? (T)value : defValue;
			}
		}

		public bool Contains(string key) { lock (this) return values.ContainsKey(key); }
		public int GetInt(string key, int defValue) { return Get(key, defValue); }
		public float GetFloat(string key, float defValue) { return Get(key, defValue); }
		public bool GetBoolean(string key, bool defValue) { return Get(key, defValue); }
		public string GetString(string key, string defValue) { return Get(key, defValue); }
		/// <summary>
		/// Every Edit returns this same object, so pending puts from separate editors mix, unlike
		/// Android, where each Edit gives a fresh editor with its own changes.
		/// </summary>
		public ISharedPreferencesEditor Edit() { return this; }

		ISharedPreferencesEditor Put(string key, object value)
		{
			lock (this) edits[key] = value;
			return this;
		}

		public ISharedPreferencesEditor PutInt(string key, int value) { return Put(key, value); }
		public ISharedPreferencesEditor PutFloat(string key, float value) { return Put(key, value); }
		public ISharedPreferencesEditor PutBoolean(string key, bool value) { return Put(key, value); }
		public ISharedPreferencesEditor PutString(string key, string value) { return Put(key, value); }

		public bool Commit()
		{
			lock (this)
			{
				foreach (var edit in edits) values[edit.Key] = edit.Value;
				edits.Clear();
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				new XDocument(new XElement("map", values.OrderBy(v => v.Key).Select(v => v.Value is string
					? new XElement("string", new XAttribute("name", v.Key), v.Value)
					: new XElement(v.Value is int ? "int" : v.Value is float ? "float" : "boolean",
						new XAttribute("name", v.Key), new XAttribute("value", v.Value))))).Save(path);
				// A failed write throws here instead of Commit answering false as on Android.
				return true;
			}
		}
	}
}

namespace Android.Content.Res
{
	public class AssetManager
	{
		/// <summary>
		/// The app's Assets folder, copied beside its build output; a missing file throws.
		/// </summary>
		public Stream Open(string fileName)
		{
			return File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Assets", fileName));
		}
	}
}

namespace Android.App
{
	public class Application
	{
		public static Android.Content.Context Context = new Android.Content.Context();
	}
}

namespace Java.IO
{
	public class File
	{
		public File(string path)
		{
			AbsolutePath = path;
		}

		public string AbsolutePath { get; private set; }
	}
}
