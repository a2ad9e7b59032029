// Stand-in for Google Maps (Android.Gms.Maps, Android.Gms.Maps.Model): the map keeps its options,
// markers, camera and my-location state, shows them on the screen in its fragment's container, and
// a marker tapped by the user raises MarkerClick.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Gms.Maps.Model;
using Android.Views;

namespace Android.Gms.Maps
{
	/// <summary>
	/// Keeps map state as plain data for the screen instead of drawing tiles: the fragment builds
	/// the map when its view is made, and the host's marker command raises MarkerClick by title.
	/// </summary>
	public class GoogleMap
	{
		public const int MapTypeNormal = 1;
		public const int MapTypeSatellite = 2;

		internal readonly GoogleMapOptions Options;
		internal readonly List<Marker> Markers = new List<Marker>();
		internal CameraUpdate Camera;

		internal GoogleMap(GoogleMapOptions options) { Options = options; }

		public bool MyLocationEnabled { get; set; }
		public event EventHandler<MarkerClickEventArgs> MarkerClick;

		public void Clear() => Markers.Clear();
		/// <summary>
		/// The camera jumps at once, where Android moves it over time.
		/// </summary>
		public void AnimateCamera(CameraUpdate update) => Camera = update;

		public Marker AddMarker(MarkerOptions options)
		{
			var marker = new Marker { Title = options.Title, Position = options.Position, Icon = options.Icon };
			Markers.Add(marker);
			return marker;
		}

		internal string Click(string title)
		{
			var marker = Markers.LastOrDefault(m => m.Title == title);
			if (marker == null) return "no marker " + title;
			MarkerClick?.Invoke(this, new MarkerClickEventArgs { P0 = marker });
			return null;
		}

		public class MarkerClickEventArgs : EventArgs
		{
			public Marker P0 { get; internal set; }
		}
	}

	public class GoogleMapOptions
	{
		internal int MapType = GoogleMap.MapTypeNormal;
		internal bool ZoomControls = true, Compass = true;

		public GoogleMapOptions InvokeMapType(int mapType) { MapType = mapType; return this; }
		public GoogleMapOptions InvokeZoomControlsEnabled(bool enabled) { ZoomControls = enabled; return this; }
		public GoogleMapOptions InvokeCompassEnabled(bool enabled) { Compass = enabled; return this; }
	}

	// Its map exists once the fragment is added to the activity (see FragmentManager).
	public class SupportMapFragment : Support.V4.App.Fragment
	{
		GoogleMapOptions options;

		public static SupportMapFragment NewInstance(GoogleMapOptions options) => new SupportMapFragment { options = options };

		public GoogleMap Map { get; private set; }

		internal override View CreateView(Context context)
		{
			Map = new GoogleMap(options ?? new GoogleMapOptions());
			return new MapView { Context = context, Map = Map };
		}
	}

	class MapView : View
	{
		internal GoogleMap Map;

		internal override void Describe(List<string> lines)
		{
			if (Visibility != ViewStates.Visible) return;
			var options = Map.Options;
			lines.Add("map " + (options.MapType == GoogleMap.MapTypeSatellite ? "satellite" : "normal") + (options.ZoomControls ? ", zoom buttons" : "")
				+ (options.Compass ? ", compass" : "") + (Map.MyLocationEnabled ? ", my location" : "")
				+ (Map.Camera == null ? "" : ", camera " + Map.Camera.Target + " zoom " + Number(Map.Camera.Zoom)));
			foreach (var marker in Map.Markers) lines.Add("map marker " + Quote(marker.Title) + " at " + marker.Position + (marker.Icon == null ? "" : " " + marker.Icon.Name));
		}
	}

	public class CameraUpdate
	{
		internal LatLng Target;
		internal float Zoom;
	}

	public static class CameraUpdateFactory
	{
		public static CameraUpdate NewLatLngZoom(LatLng latLng, float zoom) => new CameraUpdate { Target = latLng, Zoom = zoom };
	}
}

namespace Android.Gms.Maps.Model
{
	public class LatLng
	{
		public readonly double Latitude;
		public readonly double Longitude;

		/// <summary>
		/// The values are kept as given, whereas Google's LatLng clamps latitude to -90..90 and
		/// wraps longitude into -180..180.
		/// </summary>
		public LatLng(double latitude, double longitude)
		{
			Latitude = latitude;
			Longitude = longitude;
		}

		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0:0.#####},{1:0.#####}", Latitude, Longitude);
	}

	public class Marker
	{
		public string Title { get; internal set; }
		public LatLng Position { get; internal set; }
		internal BitmapDescriptor Icon;
	}

	public class MarkerOptions
	{
		internal string Title;
		internal LatLng Position;
		internal BitmapDescriptor Icon;

		public MarkerOptions SetPosition(LatLng position) => With(() => Position = position);
		public MarkerOptions SetTitle(string title) => With(() => Title = title);
		public MarkerOptions InvokeIcon(BitmapDescriptor icon) => With(() => Icon = icon);

		MarkerOptions With(Action set)
		{
			set();
			return this;
		}
	}

	public class BitmapDescriptor
	{
		internal string Name;
	}

	public static class BitmapDescriptorFactory
	{
		public static BitmapDescriptor FromResource(int resourceId) => new BitmapDescriptor { Name = Path.GetFileNameWithoutExtension(Content.Res.Resources.DrawablePath(resourceId)) };
	}
}
