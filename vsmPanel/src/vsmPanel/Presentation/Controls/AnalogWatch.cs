// ReSharper disable CA1416

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using CommunityToolkit.Mvvm.ComponentModel;

using vsmPanel.Base;
using vsmPanel.Lib.Controls.Wpf;

namespace vsmPanel.Presentation.Controls {
	/// <summary>
	///   Analog clock and timer.
	/// </summary>
	[TemplatePart(Name = "PART_VisualHost", Type = typeof(DrawingVisualHost))]
	public class AnalogWatch : Control {
		/// <summary>
		///   Identifies the Press routed event.
		/// </summary>
		public static readonly RoutedEvent PressEvent = EventManager.RegisterRoutedEvent(
			"Press", RoutingStrategy.Bubble, typeof(MouseButtonEventHandler), typeof(AnalogWatch));

		/// <summary>
		///   Identifies the Release routed event.
		/// </summary>
		public static readonly RoutedEvent ReleaseEvent = EventManager.RegisterRoutedEvent(
			"Release", RoutingStrategy.Bubble, typeof(MouseButtonEventHandler), typeof(AnalogWatch));

		/// <summary>
		///   Identifies the HasTimer dependency property.
		/// </summary>
		public static readonly DependencyProperty HasTimerProperty = DependencyProperty.Register(
			nameof(HasTimer), typeof(bool), typeof(AnalogWatch), new FrameworkPropertyMetadata());

		/// <summary>
		///   Identifies the IsPressed dependency property.
		/// </summary>
		public static readonly DependencyProperty IsPressedProperty = DependencyProperty.Register(
			nameof(IsPressed), typeof(bool), typeof(AnalogWatch), new FrameworkPropertyMetadata());

		/// <summary>
		///   Identifies the TimeLabel dependency property.
		/// </summary>
		public static readonly DependencyProperty TimeLabelProperty = DependencyProperty.Register(
			nameof(TimeLabel), typeof(string), typeof(AnalogWatch), new FrameworkPropertyMetadata());

		/// <summary>
		///   Identifies the TimeValue dependency property.
		/// </summary>
		public static readonly DependencyProperty TimeValueProperty = DependencyProperty.Register(
			nameof(TimeValue), typeof(TimeSpan), typeof(AnalogWatch), new FrameworkPropertyMetadata(TimeSpan.Zero, TimeValuePropertyChanged));

		/// <summary>
		///   Identifies the CurrentTimeLabel dependency property.
		/// </summary>
		public static readonly DependencyProperty CurrentTimeLabelProperty = DependencyProperty.Register(
			nameof(CurrentTimeLabel), typeof(string), typeof(AnalogWatch), new FrameworkPropertyMetadata());

		/// <summary>
		///   Identifies the IsActive dependency property.
		/// </summary>
		public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(
			nameof(IsActive), typeof(bool), typeof(AnalogWatch), new FrameworkPropertyMetadata(false, IsActivePropertyChanged));

		/// <summary>
		///   Identifies the LabelForeground dependency property.
		/// </summary>
		public static readonly DependencyProperty LabelForegroundProperty = DependencyProperty.Register(
			nameof(LabelForeground), typeof(Brush), typeof(AnalogWatch), new FrameworkPropertyMetadata(null, LabelForegroundPropertyChanged));

		/// <summary>
		///   Identifies the RingForeground dependency property.
		/// </summary>
		public static readonly DependencyProperty RingForegroundProperty = DependencyProperty.Register(
			nameof(RingForeground), typeof(Brush), typeof(AnalogWatch), new FrameworkPropertyMetadata(null, RingForegroundPropertyChanged));

		/// <summary>
		/// Read-only from outside. It stays at positive infinity until the first size change sets
		/// it.
		/// </summary>
		private static readonly DependencyPropertyKey InnerSquareLengthPropertyKey = DependencyProperty.RegisterReadOnly(
			nameof(InnerSquareLength), typeof(double), typeof(AnalogWatch), new FrameworkPropertyMetadata(double.PositiveInfinity));

		/// <summary>
		///   Identifies the InnerSquareLength dependency property.
		/// </summary>
		public static readonly DependencyProperty InnerSquareLengthProperty = InnerSquareLengthPropertyKey.DependencyProperty;

		/// <summary>
		/// Starts empty, and Render returns early until OnRenderSizeChanged has set it, so nothing
		/// is drawn before the first layout pass.
		/// </summary>
		private static readonly DependencyPropertyKey RenderRectPropertyKey = DependencyProperty.RegisterReadOnly(
			nameof(RenderRect), typeof(Rect), typeof(AnalogWatch), new FrameworkPropertyMetadata(Rect.Empty));

		/// <summary>
		///   Identifies the RenderRect dependency property.
		/// </summary>
		public static readonly DependencyProperty RenderRectProperty = RenderRectPropertyKey.DependencyProperty;

		/// <summary>
		/// Multiplying a degree value by this gives radians for Math.Sin and Math.Cos. For example,
		/// 90 degrees becomes about 1.5708.
		/// </summary>
		private const double DegreesToRadians = (Math.PI / 180);

		private DrawingVisualHost _visualHost;
		/// <summary>
		/// Created lazily in Render and only while the watch is in clock mode.
		/// </summary>
		private PrecisionTimerTick? _timer;
		/// <summary>
		/// Time of the last label update. Only its second is compared, so the label changes at most
		/// once per second.
		/// </summary>
		private DateTime _now;

		/// <summary>
		/// Points the default style key at this type so the theme template that supplies
		/// PART_VisualHost is applied.
		/// </summary>
		static AnalogWatch() {
			DefaultStyleKeyProperty.OverrideMetadata(
				typeof(AnalogWatch),
				new FrameworkPropertyMetadata(typeof(AnalogWatch)));
		}

		/// <summary>
		/// Property callbacks skip drawing before the control is loaded, so the first full render
		/// happens here.
		/// </summary>
		public AnalogWatch() {
			Loaded += OnLoaded;
		}

		/// <summary>
		///   Occurs when a mouse button is pressed and the mouse pointer is over this element.
		/// </summary>
		public event MouseButtonEventHandler Press {
			add => AddHandler(PressEvent, value);
			remove => RemoveHandler(PressEvent, value);
		}

		/// <summary>
		/// New arguments are built so the routed event reports this control as its source, not the
		/// inner element that was hit. IsPressed is set before raising, so handlers already see the
		/// pressed state.
		/// </summary>
		private void RaisePressEvent(MouseButtonEventArgs e) {
			var newArgs = new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, e.ChangedButton) {
				RoutedEvent = PressEvent,
				Source = this
			};

			IsPressed = true;
			RaiseEvent(newArgs);
		}

		/// <summary>
		///   Occurs when a mouse button is released and the mouse pointer is over this element.
		/// </summary>
		public event MouseButtonEventHandler Release {
			add => AddHandler(ReleaseEvent, value);
			remove => RemoveHandler(ReleaseEvent, value);
		}

		/// <summary>
		/// Mirrors the Press event. IsPressed is cleared before handlers run.
		/// </summary>
		private void RaiseReleaseEvent(MouseButtonEventArgs e) {
			var newArgs = new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, e.ChangedButton) {
				RoutedEvent = ReleaseEvent,
				Source = this
			};

			IsPressed = false;
			RaiseEvent(newArgs);
		}

		/// <summary>
		///   clock or timer
		/// </summary>
		public bool HasTimer {
			get => (bool)GetValue(HasTimerProperty);
			set => SetValue(HasTimerProperty, value);
		}

		/// <summary>
		///   Current state.
		/// </summary>
		public bool IsPressed {
			get => (bool)GetValue(IsPressedProperty);
			set => SetValue(IsPressedProperty, value);
		}

		/// <summary>
		///   Timer label (may be empty)
		/// </summary>
		public string TimeLabel {
			get => (string)GetValue(TimeLabelProperty);
			set => SetValue(TimeLabelProperty, value);
		}

		/// <summary>
		///   Timer value (signed)
		/// </summary>
		public TimeSpan TimeValue {
			get => (TimeSpan)GetValue(TimeValueProperty);
			set => SetValue(TimeValueProperty, value);
		}

		/// <summary>
		/// Every change of the time value redraws the ring and the arc.
		/// </summary>
		private static void TimeValuePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
			var caller = (AnalogWatch)obj;
			caller.RenderIfLoaded();
		}

		/// <summary>
		///   Label for the current time value (label must be set, due to performance reasons)
		/// </summary>
		public string CurrentTimeLabel {
			get => (string)GetValue(CurrentTimeLabelProperty);
			set => SetValue(CurrentTimeLabelProperty, value);
		}

		/// <summary>
		///   An active timer runs.
		/// </summary>
		public bool IsActive {
			get => (bool)GetValue(IsActiveProperty);
			set => SetValue(IsActiveProperty, value);
		}

		private static void IsActivePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
			var caller = (AnalogWatch)obj;
			caller.RenderIfLoaded();
		}

		/// <summary>
		///   Foreground to use for labels.
		/// </summary>
		public Brush LabelForeground {
			get => (Brush)GetValue(LabelForegroundProperty);
			set => SetValue(LabelForegroundProperty, value);
		}

		private static void LabelForegroundPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
			var caller = (AnalogWatch)obj;
			caller.RenderIfLoaded();
		}

		/// <summary>
		///   Brush to use for back ring.
		/// </summary>
		public Brush RingForeground {
			get => (Brush)GetValue(RingForegroundProperty);
			set => SetValue(RingForegroundProperty, value);
		}

		private static void RingForegroundPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
			var caller = (AnalogWatch)obj;
			caller.RenderIfLoaded();
		}

		/// <summary>
		///   Length of the behind inner rect to use for keeping
		///   fitting radius of the clock at least in the square
		///    even if it will be zoomed and rotated in any way.
		/// </summary>
		public double InnerSquareLength {
			get => (double)GetValue(InnerSquareLengthProperty);
			private set => SetValue(InnerSquareLengthPropertyKey, value);
		}

		/// <summary>
		///   Size of the borders <see cref="UIElement.RenderSize">RenderInfo.RenderSize</see> in
		///   such a way that center of the render size is also
		///   center of the rendered clock.
		/// </summary>
		public Rect RenderRect {
			get => (Rect)GetValue(RenderRectProperty);
			private set => SetValue(RenderRectPropertyKey, value);
		}

		#region Overrides

		/// <summary>
		///   When overridden in a derived class, is invoked whenever application code
		///   or internal processes (such as a rebuilding layout pass) call
		///   <see cref="FrameworkElement.ApplyTemplate" />. In simplest terms, this
		///   means the method is called just before a UI element displays in an
		///   application. For more information, see Remarks.
		/// </summary>
		public override void OnApplyTemplate() {
			base.OnApplyTemplate();

			// The "as" cast leaves null when the template lacks the part. Drawing is then skipped
			// by RenderIfLoaded. Each template application gets a fresh DrawingVisual.
			_visualHost = GetTemplateChild("PART_VisualHost") as DrawingVisualHost;
			if (_visualHost != null) {
				_visualHost.VisualChild = new DrawingVisual();
			}
		}

		/// <summary>
		///   Invoked when an unhandled
		///   <see cref="UIElement.MouseLeftButtonDown">MouseLeftButtonDown</see> routed event
		///   reaches an element in its route that is derived from this class. Implement this
		///   method to add class handling for this event.
		/// </summary>
		/// <param name="e">
		///   The <see cref="MouseButtonEventArgs" /> that contains the event data. The
		///   event data reports that the left mouse button was pressed.
		/// </param>
		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e) {
			// Marking the mouse event handled stops it from bubbling further; only the Press event
			// continues up the tree.
			RaisePressEvent(e);
			e.Handled = true;
		}

		/// <summary>
		///   Invoked when an unhandled
		///   <see cref="UIElement.MouseLeftButtonUp">MouseLeftButtonUp</see> routed event
		///   reaches an element in its route that is derived from this class. Implement
		///   this method to add class handling for this event.
		/// </summary>
		/// <param name="e">
		///   The <see cref="MouseButtonEventArgs" /> that contains the event data. The
		///   event data reports that the left mouse button was released.
		/// </param>
		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e) {
			RaiseReleaseEvent(e);
			e.Handled = true;
		}

		/// <summary>
		///   Called when the <see cref="UIElement.RenderSize">RenderInfo.RenderSize</see> property changes.
		/// </summary>
		/// <param name="sizeInfo">Details of old and new size involved in the change.</param>
		protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo) {
			base.OnRenderSizeChanged(sizeInfo);

			// Calculate inner square length and size of the rect we render to
			var renderSize = RenderSize;
			// The clock square uses the smaller side. For example, a 300x200 size gives width 200,
			// radius 100, InnerSquareLength = sqrt(100² + 100²) ≈ 141.42, and RenderRect (50, 0,
			// 200, 200).
			double width = Math.Min(renderSize.Width, renderSize.Height);
			double squareRadius = width / 2.0;

			InnerSquareLength = new Vector(squareRadius, squareRadius).Length;
			RenderRect = new Rect(
				(renderSize.Width - width) / 2,
				(renderSize.Height - width) / 2,
				width, width);
			RenderIfLoaded();
		}

		#endregion

		/// <summary>
		/// The label string is rebuilt only when the second changes, not on every tick. The format
		/// comes from the user settings.
		/// </summary>
		private void timer_Tick(object sender, EventArgs e) {
			DateTime now = Time.Instance.Now;
			if (now.Second != _now.Second) {
				_now = now;
				CurrentTimeLabel = now.ToString(UserSettings.Instance.TimeFormat);
			}
		}

		private void OnLoaded(object sender, RoutedEventArgs e) {
			Render();
		}

		/// <summary>
		///   Re-renders the watch when its background or foreground changes.
		/// </summary>
		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e) {
			base.OnPropertyChanged(e);
			// Background and Foreground are inherited Control properties with no callbacks of
			// their own, so they are caught in this general override.
			if (e.Property == BackgroundProperty || e.Property == ForegroundProperty) {
				RenderIfLoaded();
			}
		}

		private void RenderIfLoaded() {
			if (IsLoaded && _visualHost != null) {
				Render();
			}
		}

		/// <summary>
		/// Requires _visualHost to be non-null, because it is dereferenced below. OnLoaded calls
		/// this directly, without the check in RenderIfLoaded.
		/// </summary>
		private void Render() {
			// Property 'RenderRect' is set in OnRenderSizeChanged(...)
			if (RenderRect.IsEmpty) {
			    return;
			}

			// Start or stop the 'Time event' for correct update of the time labels
			if (HasTimer) {
				// In timer mode the tick source reference is dropped. In clock mode it is created
				// once and then kept.
				if (_timer != null) {
					_timer = null;
				}
			} else {
				_timer ??= new PrecisionTimerTick(this, timer_Tick);
			}

			var context = _visualHost.VisualChild;
			var outerRimPen = new Pen(Foreground, 1);
			Rect rect = RenderRect;
			var center = new Point(rect.Left + rect.Width / 2, rect.Top + rect.Height / 2);
			double clockRadius = rect.Width / 2;
			double markerOffset = 7;
			double markerRadius = 1;
			Brush markerBrush = Foreground;
			// Size steps: a radius up to 100 uses offset 7 and dot radius 1. Above 100 it uses 11
			// and 2, and solid brushes are turned into a radial gradient. Above 160 it uses 16 and
			// 3, and the gradient is kept.
			if (clockRadius > 100) {
				markerOffset = 11;
				markerRadius = 2;
				if (markerBrush is SolidColorBrush brush) {
					var stops = new GradientStopCollection();
					stops.Add(new GradientStop(brush.Color, 0.4));
					stops.Add(new GradientStop(Colors.Black, 1.0));
					markerBrush = new RadialGradientBrush(stops);
				}
			}
			if (clockRadius > 160) {
				markerOffset = 16;
				markerRadius = 3;
			}
			// Line ticks are one unit thicker than the dot radius.
			var markerPen = new Pen(Foreground, markerRadius + 1);

			// Distance from the center to the ring of marker dots.
			double markerLength = clockRadius - markerOffset;
			const int degreesBetweenMarkers = 6;

			// Calculate point
			Func<double, double, Point> calcPoint = (radians, theRadius) => new Point(center.X + Math.Sin(radians) * theRadius, center.Y - Math.Cos(radians) * theRadius);

			using (DrawingContext dc = context.RenderOpen()) {
				// Background
				dc.DrawEllipse(Background, outerRimPen, center, clockRadius, clockRadius);

				var span = TimeValue;
				int seconds = span.Seconds;
				// Centers the trace ring inside the band left free by the marker offset.
				double arcTraceRadius = clockRadius - markerOffset / 2;

				// Back ring
				var arcTracePen = new Pen(RingForeground, markerOffset - 4);
				// Uses the magnitude, so negative spans also get the faint full ring once they
				// exceed one minute.
				double minutes = Math.Abs(span.TotalMinutes);
				if (minutes > 1) {
					Brush clonedBrush = RingForeground.Clone();
					clonedBrush.Opacity = 0.4;
					var tracePen = new Pen(clonedBrush, arcTracePen.Thickness);
					dc.DrawEllipse(null, tracePen, center, arcTraceRadius, arcTraceRadius);
				}

				// Arc
				if (minutes >= 1 && span.Seconds == 0) {
					dc.DrawEllipse(null, arcTracePen, center, arcTraceRadius, arcTraceRadius);
				} else {
					// Each second is 6 degrees. For example, 45 s gives 270°, which needs the
					// large-arc flag. Negative spans give negative seconds and sweep
					// counterclockwise.
					int secondsInDegrees = seconds * degreesBetweenMarkers;
					double secondsResult = secondsInDegrees * DegreesToRadians;
					Point startPoint = calcPoint(0, arcTraceRadius);
					Point finalPoint = calcPoint(secondsResult, arcTraceRadius);
					var arcGeometry = new StreamGeometry();
					using (StreamGeometryContext geometryContext = arcGeometry.Open()) {
						geometryContext.BeginFigure(startPoint, false, false);
						geometryContext.ArcTo(finalPoint,
							new Size(arcTraceRadius, arcTraceRadius),
							0, // rotationAngle
							secondsInDegrees > 180 || secondsInDegrees < -180, // isLargeArc
							seconds < 0 ? SweepDirection.Counterclockwise : SweepDirection.Clockwise, // sweepDirection
							true, // isStroked
							true); // isSmoothJoin
					}
					dc.DrawGeometry(null, arcTracePen, arcGeometry);
				}

				// Markers
				for (int degrees = 0; degrees < 360; degrees += degreesBetweenMarkers) {
					double secondsMarkerRadians = degrees * DegreesToRadians;

					// Degrees are multiples of 6, so this is true every 30 degrees, which means
					// every fifth second gets a line instead of a dot.
					if (degrees % 5 == 0) {
						// The line runs from half an offset inside the dot ring to one dot radius
						// outside it.
						Point p1 = calcPoint(secondsMarkerRadians, markerLength - markerOffset / 2);
						Point p2 = calcPoint(secondsMarkerRadians, markerLength + markerRadius);
						dc.DrawLine(markerPen, p1, p2);
					} else {
						Point point = calcPoint(secondsMarkerRadians, markerLength);
						dc.DrawEllipse(markerBrush, null, point, markerRadius, markerRadius);
					}
				}
			}
		}
	}
}
