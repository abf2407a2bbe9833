/*
 * Draws a continuous hue strip, either vertical or horizontal, with a pair of triangular markers
 * at the current Hue, and lets the user pick a hue by pressing and dragging on it. A position
 * along the strip maps linearly to a hue in the range 0 to 360, and the hue is then coerced to 0
 * to 359. Changing Orientation or Hue invalidates the visual, which makes OnRender draw the strip
 * and the markers again. SelectHue is virtual, so a derived class can change how a pointer
 * position becomes a hue.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using vsmPanel.Lib.Drawing;

namespace vsmPanel.Lib.Controls.Wpf.ColorPicker
{
	/// <summary>
	/// Represents a WPF control derived from System.Windows.Controls.Control that displays the color hue line with the current selection.
	/// </summary>
	public class ColorHueLine : Control
	{
		public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
			"Orientation", typeof(Orientation), typeof(ColorHueLine), new UIPropertyMetadata(Orientation.Vertical, OrientationPropertyChanged));

		public static readonly DependencyProperty HueProperty = DependencyProperty.Register("Hue", typeof(double),
			typeof(ColorHueLine), new UIPropertyMetadata((double)0, HuePropertyChanged, CoerceHueProperty));

		static ColorHueLine()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorHueLine), new FrameworkPropertyMetadata(typeof(ColorHueLine)));
		}

		public Orientation Orientation
		{
			get => (Orientation)GetValue(OrientationProperty);
			set => SetValue(OrientationProperty, value);
		}

		private static void OrientationPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			var hueline = (ColorHueLine)obj;
			hueline.CreateSelectionArrowsGeometry();
			hueline.InvalidateVisual();
		}

		public double Hue
		{
			get => (double)GetValue(HueProperty);
			set => SetValue(HueProperty, value);
		}

		private static void HuePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			var hueline = (ColorHueLine)obj;
			hueline.CreateSelectionArrowsGeometry();
			hueline.InvalidateVisual();
		}

		/// <summary>
		/// Clamps every assigned value to 0 to 359, so -20 is stored as 0 and 400 is stored as 359.
		/// </summary>
		private static object CoerceHueProperty(DependencyObject obj, object value)
		{
			var hue = (double)value;
			return Math.Max(0.0, Math.Min(359.0, hue));
		}

		/// <summary>
		/// Builds two closed triangles, each 7 pixels deep and 10 pixels wide, one at each edge of
		/// the strip. Each triangle points inward at the hue's position. With a height of 180 and a
		/// Hue of 90, y is 45, so the triangles span y 40 to 50.
		/// </summary>
		private Geometry CreateSelectionArrowsGeometry()
		{
			double height = ActualHeight;
			double width = ActualWidth;
			var pg = new PathGeometry();
			if (Orientation == Orientation.Vertical)
			{
				double y = (Hue / 360.0) * height;
				var pf1 = new PathFigure()
				{
					StartPoint = new Point(0, y - 5),
					IsClosed = true
				};
				pf1.Segments.Add(new LineSegment(new Point(7, y), false));
				pf1.Segments.Add(new LineSegment(new Point(0, y + 5), false));
				pg.Figures.Add(pf1);
				var pf2 = new PathFigure()
				{
					StartPoint = new Point(width, y - 5),
					IsClosed = true
				};
				pf2.Segments.Add(new LineSegment(new Point(width - 7, y), false));
				pf2.Segments.Add(new LineSegment(new Point(width, y + 5), false));
				pg.Figures.Add(pf2);
			}
			else
			{
				double x = (Hue / 360.0) * width;
				var pf1 = new PathFigure()
				{
					StartPoint = new Point(x - 5, 0),
					IsClosed = true
				};
				pf1.Segments.Add(new LineSegment(new Point(x, 7), false));
				pf1.Segments.Add(new LineSegment(new Point(x + 5, 0), false));
				pg.Figures.Add(pf1);
				var pf2 = new PathFigure()
				{
					StartPoint = new Point(x - 5, height),
					IsClosed = true
				};
				pf2.Segments.Add(new LineSegment(new Point(x, height - 7), false));
				pf2.Segments.Add(new LineSegment(new Point(x + 5, height), false));
				pg.Figures.Add(pf2);
			}

			return pg;
		}

		/// <summary>
		/// Paints one 1-pixel line per pixel row or column. The hue advances by 360 divided by the
		/// length, so a height of 360 gives one degree per line. The hue is capped at 359 to stay
		/// in range. The markers are drawn last so they sit on top of the strip.
		/// </summary>
		protected override void OnRender(DrawingContext dc)
		{
			var height = ActualHeight;
			var width = ActualWidth;
			var clr = ColorHsv.FromHsv(0.0, 1.0, 1.0);
			double cur = 0.0;
			if (Orientation == Orientation.Vertical)
			{
				var delta = 360.0 / height;
				for (double i = 0.0; i < height; ++i)
				{
					var brsh = new SolidColorBrush(clr.ToColor());
					dc.DrawLine(new Pen(brsh, 1), new Point(0.0, i), new Point(width, i));
					cur += delta;
					clr.Hue = Math.Min(359.0, cur);
				}
			}
			else
			{
				var delta = 360.0 / width;
				for (double i = 0.0; i < width; ++i)
				{
					var brsh = new SolidColorBrush(clr.ToColor());
					dc.DrawLine(new Pen(brsh, 1), new Point(i, 0.0), new Point(i, height));
					cur += delta;
					clr.Hue = Math.Min(359.0, cur);
				}
			}

			dc.DrawGeometry(Brushes.Black, null, CreateSelectionArrowsGeometry());
		}

		/// <summary>
		/// Clamps the pointer to the control's extent and scales it linearly to a hue. On a
		/// 200-pixel-wide strip, X 50 gives 90. X 200 gives 360, which the coercion lowers to 359.
		/// </summary>
		protected virtual void SelectHue(Point position)
		{
			if (Orientation == Orientation.Vertical)
			{
				var height = ActualHeight;
				position.Y = Math.Max(0.0, Math.Min(height, position.Y));
				Hue = (position.Y * 360.0) / height;
			}
			else
			{
				var width = ActualWidth;
				position.X = Math.Max(0.0, Math.Min(width, position.X));
				Hue = (position.X * 360.0) / width;
			}
		}

		/// <summary>
		/// Capturing the mouse keeps OnMouseMove and OnMouseLeftButtonUp arriving while the pointer
		/// is dragged outside the control. Taking focus lets keyboard handling follow the click.
		/// </summary>
		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonDown(e);
			SelectHue(e.GetPosition(this));
			Focus();
			CaptureMouse();
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (IsMouseCaptured)
				SelectHue(e.GetPosition(this));
		}

		/// <summary>
		/// Applies the final pointer position before releasing capture. After the release,
		/// IsMouseCaptured is false, so later moves no longer change Hue.
		/// </summary>
		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonUp(e);
			if (IsMouseCaptured)
			{
				SelectHue(e.GetPosition(this));
				ReleaseMouseCapture();
			}
		}
	}
}
