/*
 * Replaces the continuous square with a grid of swatches. There are SaturationSteps columns, each
 * split into ValueSteps cells, except the zero-saturation column, which has GraySteps cells.
 * OnRender and SelectSV walk the grid with the same arithmetic, so a click lands on the cell that
 * was drawn and sets Saturation and Value to that cell's exact values. Changing any step count
 * redraws the grid. The cell matching the current selection gets an inner frame.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using vsmPanel.Lib.Drawing;
namespace vsmPanel.Lib.Controls.Wpf.ColorPicker
{
	public class ColorSVPlaneSimple : ColorSVPlane
	{
		public static readonly DependencyProperty SaturationStepsProperty;
		public static readonly DependencyProperty ValueStepsProperty;
		public static readonly DependencyProperty GrayStepsProperty;

		public ColorSVPlaneSimple()
		{
		}

		static ColorSVPlaneSimple()
		{
			SaturationStepsProperty = DependencyProperty.Register("SaturationSteps", typeof(int), typeof(ColorSVPlaneSimple),
				new UIPropertyMetadata(5, SaturationStepsPropertyChanged, CoerceSaturationStepsProperty));
			ValueStepsProperty = DependencyProperty.Register("ValueSteps", typeof(int), typeof(ColorSVPlaneSimple),
				new UIPropertyMetadata(5, ValueStepsPropertyChanged, CoerceValueStepsProperty));
			GrayStepsProperty = DependencyProperty.Register("GraySteps", typeof(int), typeof(ColorSVPlaneSimple),
				new UIPropertyMetadata(5, GrayStepsPropertyChanged, CoerceGrayStepsProperty));
			DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorSVPlaneSimple), new FrameworkPropertyMetadata(typeof(ColorSVPlaneSimple)));
		}

		public int SaturationSteps
		{
			get { return (int)GetValue(SaturationStepsProperty); }
			set { SetValue(SaturationStepsProperty, value); }
		}
		private static void SaturationStepsPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			((ColorSVPlaneSimple)obj).InvalidateVisual();
		}
		private static object CoerceSaturationStepsProperty(DependencyObject obj, object value)
		{
			int val = (int)value;
			// A lower limit of 2 keeps the (steps - 1) divisors at least 1, and 64 caps the cell
			// count: 1 becomes 2 and 100 becomes 64.
			return Math.Max(2, Math.Min(64, val));
		}

		public int ValueSteps
		{
			get { return (int)GetValue(ValueStepsProperty); }
			set { SetValue(ValueStepsProperty, value); }
		}
		private static void ValueStepsPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			((ColorSVPlaneSimple)obj).InvalidateVisual();
		}
		private static object CoerceValueStepsProperty(DependencyObject obj, object value)
		{
			int val = (int)value;
			return Math.Max(2, Math.Min(64, val));
		}

		public int GraySteps
		{
			get { return (int)GetValue(GrayStepsProperty); }
			set { SetValue(GrayStepsProperty, value); }
		}
		private static void GrayStepsPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			((ColorSVPlaneSimple)obj).InvalidateVisual();
		}
		private static object CoerceGrayStepsProperty(DependencyObject obj, object value)
		{
			int val = (int)value;
			return Math.Max(2, Math.Min(64, val));
		}

		protected override void OnRender(DrawingContext dc)
		{
			double width = ActualWidth;
			double height = ActualHeight;
			// Below one pixel the cells would get a negative size, which Rect refuses.
			if (width < 1 || height < 1)
			{
				return;
			}
			vsmPanel.Lib.Drawing.ColorHsv hsv = vsmPanel.Lib.Drawing.ColorHsv.FromHsv(Hue, 0.0, 1.0);
			int xSteps = SaturationSteps;
			int ySteps = ValueSteps;
			// The grid starts one pixel in and spans width - 1, so a width of 101 with 5 steps
			// gives columns 20 wide. With 5 steps the saturations are 0, 0.25, 0.5, 0.75 and 1.
			double xStepLength = (width - 1) / xSteps;
			double yStepLength = (height - 1) / ySteps;
			double saturationDelta = 1.0 / (SaturationSteps - 1);
			double valueDelta = 1.0 / (ValueSteps - 1);
			double curSaturation = 0.0;
			double x = 1.0;
			// Turning off edge antialiasing keeps the 1-pixel black cell borders sharp.
			RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);
			Pen bp = new Pen(Brushes.Black, 1);
			Pen wp = new Pen(Brushes.White, 1);
			for (int i = 0; i < xSteps; i++)
			{
				double y = 1.0;
				double curValue = 1.0;
				hsv.Value = 1.0;
				int ySteps2 = ySteps;
				double yStepLength2 = yStepLength;
				double valueDelta2 = valueDelta;
				// curSaturation is exactly 0.0 only in the first column, since later columns hold
				// positive sums, so only that column uses GraySteps.
				if (curSaturation == 0.0)
				{
					ySteps2 = GraySteps;
					yStepLength2 = (height - 1) / GraySteps;
					valueDelta2 = 1.0 / (GraySteps - 1);
				}
				for (int i2 = 0; i2 < ySteps2; i2++)
				{
					Rect rc = new Rect(x, y, xStepLength, yStepLength2);
					Brush fill = new SolidColorBrush(hsv.ToColor());
					dc.DrawRectangle(fill, bp, rc);
					// Every cell within 0.02 of both current numbers is framed, in black on bright
					// cells and white on dark ones. A selection between cells frames none. With 64
					// steps, cells about 0.016 apart can frame two.
					if (IsClose(curSaturation, Saturation) && IsClose(curValue, Value))
					{
						bool isBrightColor = (vsmPanel.Lib.Drawing.ColorArgb.FromHsv(hsv).GetIntensity() >= 0.5f);
						dc.DrawRectangle(null, isBrightColor ? bp : wp, Rect.Inflate(rc, -1.0, -1.0));
					}
					y += yStepLength2;
					curValue -= valueDelta2;
					// Repeated subtraction can dip just below 0 on the last cell, so the value is
					// clamped.
					hsv.Value = Math.Max(0.0, curValue);
				}
				x += xStepLength;
				curSaturation += saturationDelta;
				hsv.Saturation = Math.Min(1.0, curSaturation);
			}
		}

		private bool IsClose(double value1, double value2)
		{
			return Math.Abs(value1 - value2) < 0.02;
		}

		/// <summary>
		/// Repeats OnRender's layout without clamping. A point in the 1-pixel margin or outside the
		/// grid changes nothing. Rect.Contains includes edges, so a point on a shared border goes
		/// to the first cell tested, which is the left column or the upper cell.
		/// </summary>
		protected override void SelectSV(Point position)
		{
			double width = ActualWidth;
			double height = ActualHeight;
			int scSteps = SaturationSteps;
			int scYsteps = ValueSteps;
			double xStepLength = (width - 1) / scSteps;
			double yStepLength = (height - 1) / scYsteps;
			double saturationDelta = 1.0 / (SaturationSteps - 1);
			double valueDelta = 1.0 / (ValueSteps - 1);
			double curSaturation = 0.0;
			double x = 1.0;
			for (int i = 0; i < scSteps; i++)
			{
				double y = 1.0;
				double curValue = 1.0;
				int ySteps = scYsteps;
				double yStepLength2 = yStepLength;
				double valueDelta2 = valueDelta;
				if (curSaturation == 0.0)
				{
					ySteps = GraySteps;
					yStepLength2 = (height - 1) / GraySteps;
					valueDelta2 = 1.0 / (GraySteps - 1);
				}
				for (int i2 = 0; i2 < ySteps; i2++)
				{
					Rect rc = new Rect(x, y, xStepLength, yStepLength2);
					if (rc.Contains(position))
					{
						// Saturation is set before Value, so SelectionChanged fires twice for one
						// click.
						Saturation = curSaturation;
						Value = curValue;
						return;
					}
					y += yStepLength2;
					curValue -= valueDelta2;
				}
				x += xStepLength;
				curSaturation += saturationDelta;
			}
		}
	}
}
