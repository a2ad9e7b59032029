// Stand-in for Android.Graphics and Android.Graphics.Drawables: a Canvas records what is drawn
// (colour, bitmaps by resource name, text, lines, rectangles) for the screen; bitmaps are the app's
// drawable PNGs, their size read from the file.
using System.Collections.Generic;
using System.IO;
using Android.Content.Res;

namespace Android.Graphics
{
	/// <summary>
	/// Drawing here records text lines on a Canvas instead of pixels, and bitmaps carry only a
	/// resource name and size.
	/// </summary>
	public struct Color
	{
		public Color(int r, int g, int b)
		{
			R = (byte)r;
			G = (byte)g;
			B = (byte)b;
			A = 255;
		}

		public byte A { get; private set; }
		public byte R { get; private set; }
		public byte G { get; private set; }
		public byte B { get; private set; }

		public static Color Black => new Color(0, 0, 0);
		public static Color White => new Color(255, 255, 255);
		public static Color Red => new Color(255, 0, 0);
		public static Color Green => new Color(0, 255, 0);
		public static Color Cyan => new Color(0, 255, 255);

		public static implicit operator int(Color color) => color.A << 24 | color.R << 16 | color.G << 8 | color.B;
		public override string ToString() => "#" + R.ToString("X2") + G.ToString("X2") + B.ToString("X2");
	}

	public class Paint
	{
		public Color Color { get; set; } = Color.Black;
		public float TextSize { get; set; } = 12;
		public float StrokeWidth { get; set; }
		public bool AntiAlias { get; set; }
	}

	public class Bitmap
	{
		internal string Name;
		public int Width { get; internal set; }
		public int Height { get; internal set; }
	}

	public static class BitmapFactory
	{
		// The drawable's PNG; null when the file is no PNG, as Android answers what it cannot decode.
		public static Bitmap DecodeResource(Resources res, int id)
		{
			var path = Resources.DrawablePath(id);
			var bytes = File.ReadAllBytes(path);
			if (bytes.Length < 24 || bytes[1] != 'P' || bytes[2] != 'N' || bytes[3] != 'G') return null;
			return new Bitmap
			{
				Name = Path.GetFileNameWithoutExtension(path),
				Width = bytes[16] << 24 | bytes[17] << 16 | bytes[18] << 8 | bytes[19],
				Height = bytes[20] << 24 | bytes[21] << 16 | bytes[22] << 8 | bytes[23]
			};
		}
	}

	public class Canvas
	{
		internal readonly List<string> Drawn = new List<string>();

		static string At(float x, float y) => Views.View.Number(x) + "," + Views.View.Number(y);

		public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint) => Drawn.Add("bitmap " + bitmap.Name + " at " + At(left, top));
		public void DrawText(string text, float x, float y, Paint paint) => Drawn.Add("text " + Views.View.Quote(text) + " at " + At(x, y) + " " + paint.Color);
		public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint) => Drawn.Add("line " + At(startX, startY) + "-" + At(stopX, stopY) + " " + paint.Color);
		public void DrawRect(float left, float top, float right, float bottom, Paint paint) => Drawn.Add("rect " + At(left, top) + "-" + At(right, bottom) + " " + paint.Color);
	}
}

namespace Android.Graphics.Drawables
{
	public class Drawable
	{
		internal string Name;
	}
}
