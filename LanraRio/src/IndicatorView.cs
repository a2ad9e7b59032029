using System;
using System.Globalization;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace LanraRio
{
	/// <summary>
	/// A value between a minimum and a maximum drawn over a background bitmap, with the value as text.
	/// </summary>
	public abstract class IndicatorView : View
	{
		#region Fields
		Bitmap backgroundBitmap;
		float minimumValue;
		float maximumValue = 100;
		float value;
		protected readonly Paint Paint = new Paint { Color = Color.Red, StrokeWidth = 3, AntiAlias = true, TextSize = 20 };
		#endregion

		protected IndicatorView(Context context) : base(context)
		{
		}

		/// <summary>
		/// The layout may give the scale's maximum (app:maximumValue) where the configuration does not.
		/// </summary>
		protected IndicatorView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			float.TryParse(attrs.GetAttributeValue("http://schemas.android.com/apk/res-auto", "maximumValue") ?? "100", NumberStyles.Float, CultureInfo.InvariantCulture, out maximumValue);
		}

		#region Properties
		public float MinimumValue
		{
			get { return minimumValue; }
			set { minimumValue = value; Invalidate(); }
		}

		public float MaximumValue
		{
			get { return maximumValue; }
			set { maximumValue = value; Invalidate(); }
		}
		#endregion

		public void SetBackgroundBitmap(int resourceId)
		{
			backgroundBitmap = BitmapFactory.DecodeResource(Resources, resourceId);
			Invalidate();
		}

		public void ShowValue(float value)
		{
			this.value = value;
			Invalidate();
		}

		/// <summary>
		/// The value as the scale between the minimum and the maximum reads it.
		/// </summary>
		protected virtual float GetScaled(float value)
		{
			return value;
		}

		protected abstract void DrawIndicator(Canvas canvas, float position);

		protected override void OnDraw(Canvas canvas)
		{
			if (backgroundBitmap != null)
			{
				canvas.DrawBitmap(backgroundBitmap, 0, 0, null);
			}

			var position = (GetScaled(value) - minimumValue) / (maximumValue - minimumValue);
			DrawIndicator(canvas, Math.Max(0, Math.Min(1, float.IsNaN(position) ? 0 : position)));
			canvas.DrawText(value.ToString("0.##"), Width / 2f, Height * 0.95f, Paint);
		}
	}
}
