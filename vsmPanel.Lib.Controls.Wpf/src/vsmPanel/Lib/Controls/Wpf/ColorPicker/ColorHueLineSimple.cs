/*
 * Replaces the continuous strip with twelve flat swatches, spaced DeltaHue degrees apart from 0 to
 * 330. The swatch whose hue matches Hue gets an inner frame. SelectHue snaps the pointer position
 * down to the start of a swatch, so Hue only ever takes one of the twelve drawn values and the
 * frame lands on the swatch that was clicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using vsmPanel.Lib.Drawing;

namespace vsmPanel.Lib.Controls.Wpf.ColorPicker
{
	public class ColorHueLineSimple : ColorHueLine
	{
		private const int DeltaHue = 30;

		static ColorHueLineSimple()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorHueLineSimple), new FrameworkPropertyMetadata(typeof(ColorHueLineSimple)));
		}

		protected override void OnRender(DrawingContext dc)
		{
			var height = ActualHeight;
			var width = ActualWidth;
			// Below two pixels the swatches would get a negative size, which Rect refuses.
			if (width < 2 || height < 2)
			{
				return;
			}
			var clr = ColorHsv.FromHsv(0.0, 1.0, 1.0);
			double cur = 0.0;
			double shift = DeltaHue;
			Brush brsh;
			var penWhite = new Pen(Brushes.White, 1.0);
			var penBlack = new Pen(Brushes.Black, 1.0);

			// With DeltaHue set to 30, count is 12. The swatch hues run 0, 30, up to 330.
			int count = (int)Math.Round(360 / shift);

			// Aliased edges keep the 1-pixel borders and frames from being blended across
			// neighbouring pixels.
			RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);

			if (Orientation == Orientation.Vertical)
			{
				// The first swatch starts at y 1, and the swatches share the remaining height. A
				// height of 121 gives swatches 10 pixels tall.
				var delta = (height - 1) / count;
				double cur2 = 1;
				for (int i = 0; i < count; ++i)
				{
					brsh = new SolidColorBrush(clr.ToColor());
					var rect = new Rect(1.0, cur2, width - 2.0, delta);
					dc.DrawRectangle(brsh, penBlack, rect);

					// Draw selection frame.
					if (Math.Round(clr.Hue) == Math.Round(Hue))
					{
						// Light swatches, with an intensity of 0.5 or more, get a black frame.
						// Darker swatches get a white one, so the frame stays visible.
						bool dark = ColorArgb.FromHsv(clr).GetIntensity() >= 0.5f;
						dc.DrawRectangle(null, dark ? penBlack : penWhite, Rect.Inflate(rect, -1, -1));
					}

					cur += shift;
					cur2 += delta;
					clr.Hue = Math.Min(359.0, cur);
				}
			}
			else
			{
				var delta = (width - 1) / count;
				double cur2 = 0;
				for (int i = 0; i < count; ++i)
				{
					brsh = new SolidColorBrush(clr.ToColor());
					var rect = new Rect(cur2, 1.0, delta, height - 2.0);
					dc.DrawRectangle(brsh, penBlack, rect);

					// Draw selection frame.
					if (Math.Round(clr.Hue) == Math.Round(Hue))
					{
						bool dark = ColorArgb.FromHsv(clr).GetIntensity() >= 0.5f;
						dc.DrawRectangle(null, dark ? penBlack : penWhite, Rect.Inflate(rect, -1, -1));
					}

					cur += shift;
					cur2 += delta;
					clr.Hue = Math.Min(359.0, cur);
				}
			}
		}

		protected override void SelectHue(Point position)
		{
			if (Orientation == Orientation.Vertical)
			{
				var height = ActualHeight;
				position.Y = Math.Max(0.0, Math.Min(height, position.Y));
				// Integer division snaps down to a multiple of 30. On a 120-pixel strip, Y 50 maps
				// to 150. Y 120 maps to 360, which the Min caps at 330, the last swatch.
				Hue = Math.Min(360 - DeltaHue, ((int)((position.Y * 360.0) / height)) / DeltaHue * DeltaHue);
			}
			else
			{
				var width = ActualWidth;
				position.X = Math.Max(0.0, Math.Min(width, position.X));
				Hue = Math.Min(360 - DeltaHue, ((int)((position.X * 360.0) / width)) / DeltaHue * DeltaHue);
			}
		}
	}
}
