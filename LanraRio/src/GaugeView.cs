using System;
using Android.Content;
using Android.Graphics;
using Android.Util;

namespace LanraRio
{
	/// <summary>
	/// A round gauge: the needle turns through 270 degrees from the minimum (lower left) to the
	/// maximum (lower right). The dial reads the value divided by ValueScale.
	/// </summary>
	public class GaugeView : IndicatorView
	{
		public GaugeView(Context context) : base(context)
		{
		}

		public GaugeView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public int ValueScale { get; set; } = 1;

		protected override float GetScaled(float value)
		{
			return value / ValueScale;
		}

		protected override void DrawIndicator(Canvas canvas, float position)
		{
			var angle = (135 + 270 * position) * Math.PI / 180;
			var radius = Math.Min(Width, Height) * 0.4f;
			canvas.DrawLine(Width / 2f, Height / 2f, Width / 2f + radius * (float)Math.Cos(angle), Height / 2f + radius * (float)Math.Sin(angle), Paint);
		}
	}
}
