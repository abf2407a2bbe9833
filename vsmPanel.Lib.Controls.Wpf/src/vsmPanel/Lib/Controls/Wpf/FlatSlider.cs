/*
 * A TextBox that shows a numeric Value as text and lets the user change it by dragging sideways,
 * with the keyboard, or by typing. Value is clamped to Minimum and Maximum. Each change re-renders
 * the text through ReflectValue and raises the bubbling ValueChanged event unless that event is
 * suspended. InboundValue sets Value with the event suppressed. Pressing on an unfocused control
 * captures the mouse; moving far enough starts a drag, and releasing without a drag focuses the
 * control for typing. Losing focus parses the text back into Value through CommitValue.
 */
namespace vsmPanel.Lib.Controls.Wpf;

using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

[TemplatePart(Name = "PART_ValueVisualizer", Type = typeof(FrameworkElement))]
[DefaultEvent("ValueChanged")]
public class FlatSlider : TextBox {
	static FlatSlider() {
		DefaultStyleKeyProperty.OverrideMetadata(typeof(FlatSlider), new FrameworkPropertyMetadata(typeof(FlatSlider)));
	}

	/// <summary>
	/// The default range runs from double.MinValue to double.MaxValue, so Value is effectively
	/// unbounded until Minimum or Maximum is set.
	/// </summary>
	public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum",
		typeof(double), typeof(FlatSlider),
		new UIPropertyMetadata(double.MinValue, new PropertyChangedCallback(MinimumPropertyChanged)));
	public double Minimum { get { return (double)GetValue(MinimumProperty); } set { SetValue(MinimumProperty, value); } }
	/// <summary>
	/// Raising Minimum above the current Value pulls Value up to it. For example, with Value 3,
	/// setting Minimum to 5 makes Value 5 and raises ValueChanged.
	/// </summary>
	static void MinimumPropertyChanged(DependencyObject obj,
		DependencyPropertyChangedEventArgs e) {
		FlatSlider nud = (FlatSlider)obj;
		double v = (double)e.NewValue;
		if (nud.Value < v) { nud.Value = v; }
	}

	public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(FlatSlider),
		new UIPropertyMetadata(double.MaxValue, new PropertyChangedCallback(MaximumPropertyChanged)));
	public double Maximum { get { return (double)GetValue(MaximumProperty); } set { SetValue(MaximumProperty, value); } }
	/// <summary>
	/// Lowering Maximum below the current Value pulls Value down to it, which also raises
	/// ValueChanged.
	/// </summary>
	static void MaximumPropertyChanged(DependencyObject obj,
		DependencyPropertyChangedEventArgs e) {
		FlatSlider nud = (FlatSlider)obj;
		double v = (double)e.NewValue;
		if (nud.Value > v) { nud.Value = v; }
	}

	public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(FlatSlider),
		new UIPropertyMetadata(0.0, new PropertyChangedCallback(ValuePropertyChanged), new CoerceValueCallback(CoerceValueProperty)));

	public double Value { get { return (double)GetValue(ValueProperty); } set { SetValue(ValueProperty, value); } }
	static void ValuePropertyChanged(DependencyObject obj,
		DependencyPropertyChangedEventArgs e) {
		var nud = (FlatSlider)obj;
		nud.ReflectValue();
		nud.RaiseValueChangedEvent((double)e.NewValue, (double)e.OldValue);
	}
	/// <summary>
	/// With Minimum 0, Maximum 10 and an input of 12, Math.Min gives 10 and Math.Max keeps 10. If
	/// Minimum is above Maximum, the result is Minimum.
	/// </summary>
	static object CoerceValueProperty(DependencyObject obj, object value) {
		double v = (double)value;
		FlatSlider nud = (FlatSlider)obj;
		return Math.Max(nud.Minimum, Math.Min(nud.Maximum, v));
	}

	public static readonly DependencyProperty InboundValueProperty = DependencyProperty.Register("InboundValue", typeof(double), typeof(FlatSlider),
		new FrameworkPropertyMetadata(0.0, new PropertyChangedCallback(InboundValuePropertyChanged), new CoerceValueCallback(CoerceInboundValueProperty)));
	public double InboundValue { get { return (double)GetValue(InboundValueProperty); } set { SetValue(InboundValueProperty, value); } }
	/// <summary>
	/// Value is set while ValueChanged is suspended, and ResumeValueChanged(false) raises nothing
	/// afterwards, so listeners get no event for inbound updates. The text is still refreshed,
	/// because ReflectValue is not suspended.
	/// </summary>
	static void InboundValuePropertyChanged(DependencyObject obj,
		DependencyPropertyChangedEventArgs e) {
		var nud = (FlatSlider)obj;
		nud.SuspendValueChanged();
		nud.Value = (double)e.NewValue;
		nud.ResumeValueChanged(false);
	}
	static object CoerceInboundValueProperty(DependencyObject obj, object value) {
		double v = (double)value;
		FlatSlider nud = (FlatSlider)obj;
		v = Math.Min(nud.Maximum, v);
		v = Math.Max(nud.Minimum, v);
		return v;
	}

	/// <summary>
	/// DragChange is the amount per drag step and per PageUp or PageDown. The arrow keys use at
	/// most 1.
	/// </summary>
	public static readonly DependencyProperty DragChangeProperty = DependencyProperty.Register("DragChange", typeof(double), typeof(FlatSlider),
		new UIPropertyMetadata(1.0));
	public double DragChange { get { return (double)GetValue(DragChangeProperty); } set { SetValue(DragChangeProperty, value); } }

	/// <summary>
	/// The validate callback rejects values outside 0 to 1, so SetValue throws for them. The speed
	/// is turned into a pixel step when a drag starts.
	/// </summary>
	public static readonly DependencyProperty DragSpeedProperty = DependencyProperty.Register("DragSpeed", typeof(double), typeof(FlatSlider),
		new UIPropertyMetadata(0.8), new ValidateValueCallback(ValidateDragSpeedProperty));
	public double DragSpeed { get { return (double)GetValue(DragSpeedProperty); } set { SetValue(DragSpeedProperty, value); } }
	static bool ValidateDragSpeedProperty(object value) {
		double v = (double)value;
		return v >= 0 && v <= 1;
	}

	/// <summary>
	/// The format string receives Value as {0}. Changing it re-renders the text immediately.
	/// </summary>
	public static readonly DependencyProperty FormatStringProperty = DependencyProperty.Register("FormatString", typeof(string), typeof(FlatSlider),
		new UIPropertyMetadata("{0}", new PropertyChangedCallback(FormatStringChanged)));
	public string FormatString { get { return (string)GetValue(FormatStringProperty); } set { SetValue(FormatStringProperty, value); } }
	static void FormatStringChanged(DependencyObject obj,
		DependencyPropertyChangedEventArgs e) {
		((FlatSlider)obj).ReflectValue();
	}

	public static readonly DependencyProperty DragDetectionDistanceProperty = DependencyProperty.Register("DragDetectionDistance", typeof(double), typeof(FlatSlider),
		new UIPropertyMetadata(8.0));
	public double DragDetectionDistance { get { return (double)GetValue(DragDetectionDistanceProperty); } set { SetValue(DragDetectionDistanceProperty, value); } }

	public static readonly DependencyProperty ValueConverterProperty = DependencyProperty.Register("ValueConverter", typeof(IValueConverter), typeof(FlatSlider),
		new UIPropertyMetadata(null));
	public IValueConverter ValueConverter { get { return (IValueConverter)GetValue(ValueConverterProperty); } set { SetValue(ValueConverterProperty, value); } }

	public static readonly DependencyProperty ValueConverterParameterProperty = DependencyProperty.Register("ValueConverterParameter", typeof(object), typeof(FlatSlider),
		new UIPropertyMetadata(null));
	public object? ValueConverterParameter { get { return GetValue(ValueConverterParameterProperty); } set { SetValue(ValueConverterParameterProperty, value); } }

	public static readonly DependencyProperty IsValueConverterBidirectionalProperty = DependencyProperty.Register("IsValueConverterBidirectional", typeof(bool), typeof(FlatSlider),
		new FrameworkPropertyMetadata(true));
	public bool IsValueConverterBidirectional { get { return (bool)GetValue(IsValueConverterBidirectionalProperty); } set { SetValue(IsValueConverterBidirectionalProperty, value); } }

	public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble, typeof(ValueChangedRoutedEventHandler), typeof(FlatSlider));
	public class ValueChangedRoutedEventArgs : RoutedEventArgs {
		public ValueChangedRoutedEventArgs(RoutedEvent routedEvent, object source, double newValue, double oldValue)
			: base(routedEvent, source) {
			this.NewValue = newValue;
			this.OldValue = oldValue;
		}
		public double NewValue { get; private set; }
		public double OldValue { get; private set; }
	}
	public delegate void ValueChangedRoutedEventHandler(object sender, ValueChangedRoutedEventArgs e);
	public event ValueChangedRoutedEventHandler ValueChanged {
		add { AddHandler(ValueChangedEvent, value); }
		remove { RemoveHandler(ValueChangedEvent, value); }
	}
	/// <summary>
	/// While suspended, events are dropped rather than queued.
	/// </summary>
	void RaiseValueChangedEvent(double newValue, double oldValue) {
		if (IsValueChangedSuspended) { return; }
		var ea = new ValueChangedRoutedEventArgs(ValueChangedEvent, this, newValue, oldValue);
		RaiseEvent(ea);
	}

	public static readonly DependencyProperty WantsReturnProperty = DependencyProperty.Register("WantsReturn", typeof(bool), typeof(FlatSlider),
		new FrameworkPropertyMetadata(false));
	public bool WantsReturn { get { return (bool)GetValue(WantsReturnProperty); } set { SetValue(WantsReturnProperty, value); } }

	public bool IsValueChangedSuspended { get; private set; }
	public void SuspendValueChanged() {
		IsValueChangedSuspended = true;
	}
	/// <summary>
	/// Changes made while suspended were not recorded, so raiseNow fires a single event that passes
	/// the current Value as both the new and the old value.
	/// </summary>
	public void ResumeValueChanged(bool raiseNow) {
		IsValueChangedSuspended = false;
		if (raiseNow) {
			RaiseValueChangedEvent(Value, Value);
		}
	}

	#region Overloads
	public override void OnApplyTemplate() {
		base.OnApplyTemplate();
		AttachVisualTree();
	}
	/// <summary>
	/// This runs only when the control is unfocused. It records the press point and captures the
	/// mouse, and marking the event handled keeps the TextBox from placing a caret. Once the
	/// control is focused, clicks fall through to normal text editing.
	/// </summary>
	protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e) {
		base.OnPreviewMouseLeftButtonDown(e);
		if (this.IsFocused == false) {
			_mouseDownPoint = e.GetPosition(this);
			this.CaptureMouse();
			e.Handled = true;
		}
	}
	protected override void OnPreviewMouseMove(MouseEventArgs e) {
		base.OnPreviewMouseMove(e);

		var p = e.GetPosition(this);

		// Horizontal movement becomes whole steps. With _dragStep 8, a 13 px move gives
		// Math.Round(1.625) = 2, so Value grows by 2 * DragChange. The reference point moves only
		// when a step is applied, so a 3 px move (rounding to 0) keeps accumulating.
		if (_isDragging) {
			var diff = p - _previousDragPoint;
			double cnt = Math.Round(diff.X / _dragStep);
			if (cnt != 0) {
				Value += cnt * DragChange;
				_previousDragPoint = p;
			}
			e.Handled = true;
			return;
		}
		// Before a drag starts, movement with the button down is swallowed. The drag begins once
		// the pointer is at least DragDetectionDistance (default 8) from the press point.
		if (_mouseDownPoint != null) {
			if ((p - _mouseDownPoint.Value).Length >= DragDetectionDistance) {
				_isDragging = true;
				_previousDragPoint = p;
				// DragSpeed 0.8 gives (0.2) * 40 = 8 px per step, DragSpeed 0 gives 40 px, and
				// DragSpeed 1 gives 0, which is raised to 1 px.
				_dragStep = Math.Max(1, (1 - DragSpeed) * 40);
				// OverrideCursor applies application-wide and is reset on mouse up or lost capture.
				Mouse.OverrideCursor = Cursors.SizeAll;
			}
			e.Handled = true;
			return;
		}
	}
	protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e) {
		base.OnPreviewMouseLeftButtonUp(e);
		if (_mouseDownPoint != null) {
			if (_isDragging) {
				_isDragging = false;
				Mouse.OverrideCursor = null;
			} else {
				this.Focus();
			}
			e.Handled = true;
			// The press point is cleared before the capture is released, so the OnLostMouseCapture
			// raised by that release finds it null and does nothing.
			_mouseDownPoint = null;
			this.ReleaseMouseCapture();
		}
	}
	/// <summary>
	/// When capture is lost some other way, this ends the drag and restores the cursor without
	/// focusing the control.
	/// </summary>
	protected override void OnLostMouseCapture(MouseEventArgs e) {
		base.OnLostMouseCapture(e);
		if (_mouseDownPoint != null) {
			if (_isDragging) {
				_isDragging = false;
				Mouse.OverrideCursor = null;
			}
			_mouseDownPoint = null;
		}
	}

	protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e) {
		base.OnGotKeyboardFocus(e);
		this.Cursor = Cursors.IBeam;

		// Without a two-way converter, the raw Value is shown so that double.TryParse can read the
		// edited text. With one, the converted text stays, since ConvertBack can parse it.
		// Clearing _commitValue marks the write as internal.
		if ((ValueConverter == null) || (IsValueConverterBidirectional == false)) {
			_commitValue = false;
			this.Text = this.Value.ToString();
			_commitValue = true;
		}

		this.SelectAll();
	}
	protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e) {
		base.OnLostKeyboardFocus(e);

		// The typed text is committed first and then re-rendered, so unparsable input is replaced
		// with the text of the unchanged Value.
		CommitValue();
		ReflectValue();
		this.ClearValue(CursorProperty);
	}
	protected override void OnPreviewKeyDown(KeyEventArgs e) {
		bool handled = true;
		switch (e.Key) {
		case Key.Enter:
		case Key.Escape:
			// Enter and Escape both move focus onward, and the resulting focus loss commits the
			// typed text. The key is marked handled only when WantsReturn is true.
			this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
			handled = WantsReturn;
			break;
		case Key.Up:
			// The arrow keys step by Math.Min(1, DragChange). DragChange 0.1 steps 0.1, while
			// DragChange 5 steps 1.
			Value += Math.Min(1, DragChange);
			break;
		case Key.Down:
			Value -= Math.Min(1, DragChange);
			break;
		case Key.PageUp:
			Value += DragChange;
			break;
		case Key.PageDown:
			Value -= DragChange;
			break;
		default:
			handled = false;
			break;
		}
		e.Handled = handled;
		base.OnPreviewKeyDown(e);
	}
	#endregion
	#region Misc
	/// <summary>
	/// The visualizer's Width is computed by ValueToRelativeWidthConverter from Value, Minimum,
	/// Maximum, the ActualWidth of the visualizer's nearest FrameworkElement ancestor, and the
	/// visualizer's own Margin. ReflectValue then sets the initial text.
	/// </summary>
	void AttachVisualTree() {
		var element = this.GetTemplateChild("PART_ValueVisualizer") as FrameworkElement;
		if (element != null) {
			var mb = new MultiBinding();
			mb.Converter = new ValueToRelativeWidthConverter();
			mb.Bindings.Add(new Binding("Value") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) });
			mb.Bindings.Add(new Binding("Minimum") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) });
			mb.Bindings.Add(new Binding("Maximum") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) });
			mb.Bindings.Add(new Binding("ActualWidth") { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(FrameworkElement), 1) });
			mb.Bindings.Add(new Binding("Margin") { RelativeSource = new RelativeSource(RelativeSourceMode.Self) });
			element.SetBinding(WidthProperty, mb);
		}
		ReflectValue();
	}

	/// <summary>
	/// When a two-way converter is present, any exception from ConvertBack leaves the input invalid
	/// and Value untouched. Otherwise the text goes through double.TryParse under the current
	/// culture. A valid number is clamped, and _reflectValue stays false while it is assigned, so
	/// the property-change callback does not rewrite the text; OnLostKeyboardFocus re-renders it
	/// afterwards.
	/// </summary>
	void CommitValue() {
		if (_commitValue) {
			double val = double.NaN;
			bool valid = false;
			if ((ValueConverter != null) && IsValueConverterBidirectional) {
				try {
					val = (double)ValueConverter.ConvertBack(this.Text, typeof(double), ValueConverterParameter, System.Globalization.CultureInfo.CurrentUICulture);
					valid = true;
				} catch (Exception) {
				}
			} else {
				valid = double.TryParse(this.Text, out val);
			}
			if (valid) {
				val = Math.Max(Minimum, Math.Min(Maximum, val));
				_reflectValue = false;

				Value = val;

				_reflectValue = true;
			}
		}
	}
	/// <summary>
	/// The converter is tried first. A null or non-string result falls back to FormatString, and an
	/// empty FormatString falls back to ToString. For example, "{0:F2}" with 3.14159 gives "3.14".
	/// </summary>
	void ReflectValue() {
		if (_reflectValue) {
			string? text = null;
			if (ValueConverter != null) {
				text = ValueConverter.Convert(this.Value, typeof(string), ValueConverterParameter, System.Globalization.CultureInfo.CurrentUICulture) as string;
			}

			if (text == null) {
				if (string.IsNullOrEmpty(this.FormatString)) {
					text = this.Value.ToString();
				} else {
					text = string.Format(this.FormatString, this.Value);
				}
			}

			_commitValue = false;
			this.Text = text;
			_commitValue = true;
		}
	}

	// Data
	bool _isDragging;
	/// <summary>
	/// This is the number of pixels per drag step, fixed when the drag starts from DragSpeed.
	/// </summary>
	double _dragStep;
	Point _previousDragPoint;
	/// <summary>
	/// This is non-null from a press on the unfocused control until release or loss of capture.
	/// </summary>
	Point? _mouseDownPoint;
	/// <summary>
	/// CommitValue does nothing while this is false, which happens only while the control itself
	/// writes Text.
	/// </summary>
	bool _commitValue = true;
	/// <summary>
	/// ReflectValue does nothing while this is false, which happens only while CommitValue assigns
	/// Value.
	/// </summary>
	bool _reflectValue = true;
	#endregion
}
