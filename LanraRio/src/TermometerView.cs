using Android.Content;
using Android.Graphics;
using Android.Util;

namespace LanraRio
{
	/// <summary>
	/// A thermometer: a bar rising from the bottom of the scale to the value.
	/// </summary>
	public class TermometerView : IndicatorView
	{
		public TermometerView(Context context) : base(context)
		{
		}

		public TermometerView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		protected override void DrawIndicator(Canvas canvas, float position)
		{
			var bottom = Height * 0.85f;
			canvas.DrawRect(Width * 0.4f, bottom - (bottom - Height * 0.05f) * position, Width * 0.6f, bottom, Paint);
		}
	}
}
