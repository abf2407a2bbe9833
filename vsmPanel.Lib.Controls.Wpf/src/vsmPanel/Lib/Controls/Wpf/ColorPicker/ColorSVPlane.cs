/*
 * Draws a saturation-value square for one hue and lets the user pick a point in it with the mouse.
 * Saturation runs from 0 at the left to 1 at the right, and value from 0 at the bottom to 1 at the
 * top. A change to Hue, Saturation or Value from any source redraws the square and raises the
 * bubbling SelectionChanged event with all three numbers. SelectSV maps a point to saturation and
 * value; it is virtual, and ColorSVPlaneSimple overrides it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using vsmPanel.Lib.Drawing;
namespace vsmPanel.Lib.Controls.Wpf.ColorPicker
{
	public class ColorSVPlane : Control
	{
		public static readonly DependencyProperty HueProperty;
		public static readonly DependencyProperty SaturationProperty;
		public static readonly DependencyProperty ValueProperty;

		public static readonly RoutedEvent SelectionChangedEvent;

		static ColorSVPlane()
		{
			HueProperty = DependencyProperty.Register("Hue", typeof(double), typeof(ColorSVPlane),
				new UIPropertyMetadata(0.0, HuePropertyChanged, CoerceHueProperty));
			SaturationProperty = DependencyProperty.Register("Saturation", typeof(double), typeof(ColorSVPlane),
				new UIPropertyMetadata(0.0, SaturationPropertyChanged, CoerceSaturationProperty));
			ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(ColorSVPlane),
				new UIPropertyMetadata(0.0, ValuePropertyChanged, CoerceValueProperty));
			SelectionChangedEvent = EventManager.RegisterRoutedEvent("SelectionChanged", RoutingStrategy.Bubble,
				typeof(SelectionChangedRoutedEventHandler), typeof(ColorSVPlane));
			DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorSVPlane), new FrameworkPropertyMetadata(typeof(ColorSVPlane)));
		}

		public double Hue
		{
			get { return (double)GetValue(HueProperty); }
			set { SetValue(HueProperty, value); }
		}
		/// <summary>
		/// The event takes the new value from the arguments and the other two from the current
		/// properties.
		/// </summary>
		private static void HuePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			ColorSVPlane svPlane = (ColorSVPlane)obj;
			svPlane.InvalidateVisual();
			svPlane.RaiseSelectionChangedEvent((double)e.NewValue, svPlane.Saturation, svPlane.Value);
		}
		private static object CoerceHueProperty(DependencyObject obj, object value)
		{
			double val = (double)value;
			// Clamped, not wrapped: 400 becomes 359 and -10 becomes 0.
			return Math.Min(359, Math.Max(0, val));
		}

		public double Saturation
		{
			get { return (double)GetValue(SaturationProperty); }
			set { SetValue(SaturationProperty, value); }
		}
		private static void SaturationPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			ColorSVPlane svPlane = (ColorSVPlane)obj;
			svPlane.InvalidateVisual();
			svPlane.RaiseSelectionChangedEvent(svPlane.Hue, (double)e.NewValue, svPlane.Value);
		}
		private static object CoerceSaturationProperty(DependencyObject obj, object value)
		{
			double val = (double)value;
			// Clamped to 0..1, so 1.5 becomes 1.
			return Math.Min(1, Math.Max(0, val));
		}

		public double Value
		{
			get { return (double)GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}
		private static void ValuePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			ColorSVPlane svPlane = (ColorSVPlane)obj;
			svPlane.InvalidateVisual();
			svPlane.RaiseSelectionChangedEvent(svPlane.Hue, svPlane.Saturation, (double)e.NewValue);
		}
		private static object CoerceValueProperty(DependencyObject obj, object value)
		{
			double val = (double)value;
			return Math.Min(1, Math.Max(0, val));
		}

		public event SelectionChangedRoutedEventHandler SelectionChanged
		{
			add { AddHandler(SelectionChangedEvent, value); }
			remove { RemoveHandler(SelectionChangedEvent, value); }
		}

		private void RaiseSelectionChangedEvent(double hue, double saturation, double value)
		{
			SelectionChangedRoutedEventArgs args = new SelectionChangedRoutedEventArgs(SelectionChangedEvent, this, hue, saturation, value);
			RaiseEvent(args);
		}

		/// <summary>
		/// Draws one horizontal gradient line per pixel row, from zero saturation to full
		/// saturation. Value starts at 1 on the top row and falls by 1/(height - 1) per row,
		/// clamped at 0: with a height of 101 the step is 0.01, and row 100 gets value 0.
		/// </summary>
		protected override void OnRender(DrawingContext dc)
		{
			double width = ActualWidth;
			double height = ActualHeight;
			vsmPanel.Lib.Drawing.ColorHsv hsvSL = vsmPanel.Lib.Drawing.ColorHsv.FromHsv(Hue, 0.0, 1.0);
			vsmPanel.Lib.Drawing.ColorHsv hsvEL = vsmPanel.Lib.Drawing.ColorHsv.FromHsv(Hue, 1.0, 1.0);
			double valueDelta = 1.0;
			double valueStep = 1.0 / (height - 1.0);
			for (double y = 0.0; y < height; y++)
			{
				LinearGradientBrush lgb = new LinearGradientBrush(hsvSL.ToColor(), hsvEL.ToColor(), 0);
				dc.DrawLine(new Pen(lgb, 1), new Point(0, y), new Point(width, y));
				valueDelta -= valueStep;
				if (valueDelta < 0)
				{
					valueDelta = 0;
				}
				hsvSL.Value = (float)valueDelta;
				hsvEL.Value = (float)valueDelta;
			}
			double x1, y1;
			x1 = width * Saturation;
			// Value 1 is at the top, so y is measured down from the height.
			y1 = height - height * Value;
			Point pt = new Point(x1, y1);
			// A white ring of radius 5 around a black ring of radius 4 keeps the marker visible on
			// both light and dark areas.
			dc.DrawEllipse(null, new Pen(Brushes.White, 1.0), pt, 5.0, 5.0);
			dc.DrawEllipse(null, new Pen(Brushes.Black, 1.0), pt, 4.0, 4.0);
		}

		/// <summary>
		/// Takes all the space it is offered. Only when a direction is unbounded, as inside a
		/// StackPanel or ScrollViewer, does that direction fall back to 120.
		/// </summary>
		protected override Size MeasureOverride(Size constraint)
		{
			double width;
			if (double.IsInfinity(constraint.Width))
			{
				width = 120.0;
			}
			else
			{
				width = constraint.Width;
			}
			double height;
			if (double.IsInfinity(constraint.Height))
			{
				height = 120.0;
			}
			else
			{
				height = constraint.Height;
			}
			return new Size(width, height);
		}

		protected virtual void SelectSV(Point position)
		{
			double width = ActualWidth;
			double height = ActualHeight;
			// Clamping keeps drags outside the control pinned to its edges.
			position.X = Math.Max(0, Math.Min(width, position.X));
			position.Y = Math.Max(0, Math.Min(height, position.Y));
			// With width 200 and x 50, saturation is 0.25; with height 100 and y 25, value is
			// 0.75. Saturation is set before Value, so two events are raised and the first still
			// carries the old value.
			Saturation = position.X / width;
			Value = 1.0 - (position.Y / height);
		}

		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonDown(e);
			SelectSV(e.GetPosition(this));
			Focus();
			// Capturing the mouse keeps moves and the release outside the control coming here
			// until the button is let go.
			CaptureMouse();
		}
		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (IsMouseCaptured)
			{
				SelectSV(e.GetPosition(this));
			}
		}
		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonUp(e);
			if (IsMouseCaptured)
			{
				SelectSV(e.GetPosition(this));
				ReleaseMouseCapture();
			}
		}

		public delegate void SelectionChangedRoutedEventHandler(object sender, SelectionChangedRoutedEventArgs e);
		/// <summary>
		/// Holds a snapshot of the three numbers at the moment the event was raised.
		/// </summary>
		public class SelectionChangedRoutedEventArgs : RoutedEventArgs
		{
			public double Hue { get; private set; }

			public double Saturation { get; private set; }

			public double Value { get; private set; }

			public SelectionChangedRoutedEventArgs(RoutedEvent routedEvent, object source, double hue, double saturation, double value)
				: base(routedEvent, source)
			{
				Hue = hue;
				Saturation = saturation;
				Value = value;
			}
		}
	}
}
