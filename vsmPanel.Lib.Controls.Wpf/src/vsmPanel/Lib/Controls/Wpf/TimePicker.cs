/*
 * Edits the time of day of a DateTime through three template sliders for hour, minute and second,
 * and exposes that time both as Value and as the TimeSpan TimeSpanValue. Slider changes rebuild
 * Value on its existing date. Value changes are written back to the sliders and copied to
 * TimeSpanValue, and TimeSpanValue changes are added to Value's date. Flags suppress the echo of
 * each update so none of them loops, and every Value change raises the bubbling ValueChanged
 * routed event with the old and new values.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace vsmPanel.Lib.Controls.Wpf
{
	[TemplatePart(Name = "PART_Hour", Type = typeof(FlatSlider))]
	[TemplatePart(Name = "PART_Minute", Type = typeof(FlatSlider))]
	[TemplatePart(Name = "PART_Second", Type = typeof(FlatSlider))]
	public class TimePicker : Control
	{
		private FlatSlider _hourPart;
		private FlatSlider _minutePart;
		private FlatSlider _secondPart;

		/// <summary>
		/// Value 
		/// </summary>
		public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
			nameof(Value),
			typeof(DateTime),
			typeof(TimePicker),
			new UIPropertyMetadata(DateTime.Now, ValuePropertyChanged));

		/// <summary>
		/// The default DateTime.Now is read only once, when the property is registered.
		/// </summary>
		public DateTime Value
		{
			get => (DateTime)GetValue(ValueProperty);
			set => SetValue(ValueProperty, value);
		}

		/// <summary>
		/// CommitValue clears this flag so that a Value built from the sliders is not written back
		/// into them.
		/// </summary>
		private bool _reflectValueChanged = true;

		private static void ValuePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			var picker = (TimePicker)obj;
			var value = (DateTime)e.NewValue;

			if (picker._reflectValueChanged)
				picker.ReflectValue();

			// This step is skipped while TimeSpanValuePropertyChanged is setting Value, because
			// TimeSpanValue already holds the new span. Otherwise, setting Value back to its own
			// date plus this span leaves it unchanged, so the cycle stops.
			if (picker._reflectTimeSpanValue)
				picker.TimeSpanValue = value - value.Date;

			// The event is raised after both sync steps, so handlers already see TimeSpanValue
			// updated.
			picker.RaiseValueChangedEvent(value, (DateTime)e.OldValue);
		}

		/// <summary>
		/// TimeSpanValue
		/// </summary>
		public static readonly DependencyProperty TimeSpanValueProperty = DependencyProperty.Register(
			nameof(TimeSpanValue),
			typeof(TimeSpan),
			typeof(TimePicker),
			new UIPropertyMetadata(TimeSpan.Zero, TimeSpanValuePropertyChanged, CoerceTimeSpanValueProperty));

		public TimeSpan TimeSpanValue
		{
			get => (TimeSpan)GetValue(TimeSpanValueProperty);
			set => SetValue(TimeSpanValueProperty, value);
		}

		private bool _reflectTimeSpanValue = true;

		private static void TimeSpanValuePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			var picker = (TimePicker)obj;

			picker._reflectTimeSpanValue = false;
			// The date is kept and the time is replaced. A span of 25 hours moves Value to 01:00
			// on the next day, while TimeSpanValue stays at 25 hours.
			picker.Value = picker.Value.Date + (TimeSpan)e.NewValue;
			picker._reflectTimeSpanValue = true;
		}

		private static object CoerceTimeSpanValueProperty(DependencyObject obj, object value)
		{
			return (TimeSpan)value;
		}

		/// <summary>
		/// ValueChanged RoutedEvent
		/// </summary>
		public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
			"ValueChanged",
			RoutingStrategy.Bubble,
			typeof(ValueChangedRoutedEventHandler),
			typeof(TimePicker));

		public event ValueChangedRoutedEventHandler ValueChanged
		{
			add => AddHandler(ValueChangedEvent, value);
			remove => RemoveHandler(ValueChangedEvent, value);
		}

		public class ValueChangedRoutedEventArgs : RoutedEventArgs
		{
			public DateTime NewValue { get; set; }

			public DateTime OldValue { get; set; }

			public ValueChangedRoutedEventArgs(RoutedEvent routedEvent, object source, DateTime newValue, DateTime oldValue) : base(routedEvent, source)
			{
				NewValue = newValue;
				OldValue = oldValue;
			}
		}

		public delegate void ValueChangedRoutedEventHandler(object sender, ValueChangedRoutedEventArgs e);

		private void RaiseValueChangedEvent(DateTime newValue, DateTime oldValue)
		{
			var e = new ValueChangedRoutedEventArgs(ValueChangedEvent, this, newValue, oldValue);
			RaiseEvent(e);
		}

		static TimePicker()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(TimePicker), new FrameworkPropertyMetadata(typeof(TimePicker)));
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			AttachToVisualTree();
		}

		private void AttachToVisualTree()
		{
			// Unhooking the parts of a previous template first means that reapplying a template
			// neither leaves handlers on old sliders nor subscribes twice.
			DetachFromVisualTree();

			_hourPart = GetTemplateChild("PART_Hour") as FlatSlider;
			_minutePart = GetTemplateChild("PART_Minute") as FlatSlider;
			_secondPart = GetTemplateChild("PART_Second") as FlatSlider;

			if (_hourPart is not null)
			{
				_hourPart.Minimum = 0;
				_hourPart.Maximum = 23;
				_hourPart.ValueChanged += part_ValueChanged;
				_hourPart.PreviewTextInput += part_PreviewTextInput;
			}

			if (_minutePart is not null)
			{
				_minutePart.Minimum = 0;
				_minutePart.Maximum = 59;
				_minutePart.ValueChanged += part_ValueChanged;
				_minutePart.PreviewTextInput += part_PreviewTextInput;
			}

			if (_secondPart is not null)
			{
				_secondPart.Minimum = 0;
				_secondPart.Maximum = 59;
				_secondPart.ValueChanged += part_ValueChanged;
				_secondPart.PreviewTextInput += part_PreviewTextInput;
			}

			// Shows the current Value on the sliders just found.
			ReflectValue();
		}

		private void DetachFromVisualTree()
		{
			if (_hourPart is not null)
			{
				_hourPart.ValueChanged -= part_ValueChanged;
				_hourPart.PreviewTextInput -= part_PreviewTextInput;
			}

			if (_minutePart is not null)
			{
				_minutePart.ValueChanged -= part_ValueChanged;
				_minutePart.PreviewTextInput -= part_PreviewTextInput;
			}

			if (_secondPart is not null)
			{
				_secondPart.ValueChanged -= part_ValueChanged;
				_secondPart.PreviewTextInput -= part_PreviewTextInput;
			}
		}

		private bool _handlePartValueChanged = true;

		private void part_ValueChanged(object sender, FlatSlider.ValueChangedRoutedEventArgs e)
		{
			if (_handlePartValueChanged) CommitValue();
		}

		private void part_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			// Typing the culture's time separator, such as a colon, moves focus to the next
			// element instead of entering the character.
			if (e.Text == CultureInfo.CurrentUICulture.DateTimeFormat.TimeSeparator)
			{
				((FrameworkElement)sender).MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
				e.Handled = true;
			}
		}

		private void CommitValue()
		{
			var oldValue = Value;

			_reflectValueChanged = false;
			// Slider values are cut to whole numbers, a missing part counts as 0, and any
			// fractional seconds of the old Value are dropped. For example, an hour slider at 13.7
			// gives hour 13.
			Value = new DateTime(oldValue.Year, oldValue.Month, oldValue.Day, HourValue, MinuteValue, SecondValue);
			_reflectValueChanged = true;
		}

		private void ReflectValue()
		{
			// This stops part_ValueChanged from committing on each slider write, which would
			// rebuild Value from partly updated sliders.
			_handlePartValueChanged = false;

			if (_hourPart is not null) _hourPart.Value = Value.Hour;
			if (_minutePart is not null) _minutePart.Value = Value.Minute;
			if (_secondPart is not null) _secondPart.Value = Value.Second;

			_handlePartValueChanged = true;
		}

		private int HourValue => _hourPart is null ? 0 : (int)_hourPart.Value;

		private int MinuteValue => _minutePart is null ? 0 : (int)_minutePart.Value;

		private int SecondValue => _secondPart is null ? 0 : (int)_secondPart.Value;
	}
}
