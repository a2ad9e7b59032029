/*
 * Draws up to ValuesCount points as a polyline across the view's width, oldest at the left.
 * AddValue turns each value into a y coordinate using the height at that moment and drops the
 * oldest point beyond ValuesCount; OnDraw only joins the stored points.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace LanraRio
{
	/// <summary>
	/// The recent values as a line across the view, each scaled between the minimum and maximum
	/// given with it.
	/// </summary>
	public class ChartView : View
	{
		public const int ValuesCount = 30;
		readonly List<float> values = new List<float>();
		readonly Paint paint = new Paint { Color = Color.Green, StrokeWidth = 2, AntiAlias = true };

		public ChartView(Context context) : base(context)
		{
		}

		public ChartView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public void AddValue(float value, float minimumValue, float maximumValue)
		{
			// Value 15 in the range 10 to 20 gives position 0.5, so with Height 400 the y
			// coordinate is 200. Equal limits put the point on the bottom edge.
			var position = maximumValue == minimumValue ? 0 : (value - minimumValue) / (maximumValue - minimumValue);
			values.Add(Height * (1 - position));
			if (values.Count > ValuesCount)
			{
				values.RemoveAt(0);
			}
			Invalidate();
		}

		public void Reset()
		{
			values.Clear();
			Invalidate();
		}

		protected override void OnDraw(Canvas canvas)
		{
			// Dividing by 29 makes 30 points reach both edges; fewer points fill only the left
			// part.
			var step = Width / (float)(ValuesCount - 1);
			for (var i = 1; i < values.Count; i++)
			{
				canvas.DrawLine((i - 1) * step, values[i - 1], i * step, values[i], paint);
			}
		}
	}
}
