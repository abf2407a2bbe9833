/*
 * Edits one DateTime through two template parts: a FlatSlider whose Text holds the date, and a
 * TimePicker holding the time of day. Value is kept inside Minimum and Maximum. ReflectValue
 * pushes Value out to the parts, and CommitValue reads the parts back when either reports a
 * change; the _commitValue and _reflectValue flags stop each direction from triggering the other.
 * Each effective change of Value raises the bubbling ValueChanged event after ReflectValue has
 * run.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace vsmPanel.Lib.Controls.Wpf
{
    [TemplatePart(Name = "PART_Date", Type = typeof(FlatSlider))]
    [TemplatePart(Name = "PART_Time", Type = typeof(TimePicker))]
    public class DateTimePicker : Control
    {
        /// <summary>
        /// Holds the value before and after a change of Value, both already coerced into range.
        /// </summary>
        public class ValueChangedRoutedEventArgs : RoutedEventArgs
        {
            public DateTime NewValue { get; set; }
            public DateTime OldValue { get; set; }
            public ValueChangedRoutedEventArgs(RoutedEvent routedEvent, object source, DateTime newValue, DateTime oldValue)
                : base(routedEvent, source)
            {
                NewValue = newValue;
                OldValue = oldValue;
            }
        }

        public delegate void ValueChangedRoutedEventHandler(object sender, ValueChangedRoutedEventArgs e);
        #region Public Interface

        /// <summary>
        /// Clamped into Minimum..Maximum by CoerceValueProperty; an effective change refreshes the
        /// parts and raises ValueChanged.
        /// </summary>
        public DateTime Value
        {
            get { return (DateTime)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Coerced to be no later than Maximum; raising it above Value moves Value up to it.
        /// </summary>
        public DateTime Minimum
        {
            get { return (DateTime)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public DateTime Maximum
        {
            get { return (DateTime)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        /// <summary>
        /// Custom pattern for the date text, used both to write it and to parse it exactly; null
        /// falls back to the culture's short date pattern and lenient parsing.
        /// </summary>
        public string DateFormat
        {
            get { return (string)GetValue(FormatProperty); }
            set { SetValue(FormatProperty, value); }
        }

        public event ValueChangedRoutedEventHandler ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        /// <summary>
        /// Called only from the Value property callback, so it fires once per effective change.
        /// </summary>
        void RaiseValueChangedEvent(DateTime newValue, DateTime oldValue)
        {
            ValueChangedRoutedEventArgs args =
                new ValueChangedRoutedEventArgs(ValueChangedEvent, this, newValue, oldValue);
            RaiseEvent(args);
        }

        /// <summary>
        /// Rebinds to the parts of the new template and shows the current Value in them.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            AttachToVisualTree();
        }

        #endregion Public Interface

        #region Private Implementation

        static DateTimePicker()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(DateTimePicker), new FrameworkPropertyMetadata(typeof(DateTimePicker)));
        }

        /// <summary>
        /// The parts are refreshed before handlers run, so a ValueChanged handler already sees them
        /// in sync with Value.
        /// </summary>
        private static void ValuePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var picker = (DateTimePicker)obj;
            picker.ReflectValue();
            picker.RaiseValueChangedEvent((DateTime)e.NewValue, (DateTime)e.OldValue);
        }

        /// <summary>
        /// Clamps to the range: a value below Minimum becomes Minimum, and one above Maximum
        /// becomes Maximum.
        /// </summary>
        private static object CoerceValueProperty(DependencyObject obj, object value)
        {
            var v = (DateTime)value;
            var picker = (DateTimePicker)obj;
            if (v < picker.Minimum)
            {
                v = picker.Minimum;
            }
            if (v > picker.Maximum)
            {
                v = picker.Maximum;
            }
            return v;
        }

        /// <summary>
        /// WPF does not rerun Value's coercion when Minimum changes, so this assigns Value
        /// directly; the assignment goes through the normal callback and raises ValueChanged.
        /// </summary>
        private static void MinimumPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var picker = (DateTimePicker)obj;
            var minimum = (DateTime)e.NewValue;
            if (picker.Value < minimum)
            {
                picker.Value = minimum;
            }
        }

        /// <summary>
        /// A Minimum later than Maximum is pulled down to Maximum, so this property cannot invert
        /// the range.
        /// </summary>
        private static object CoerceMinimumProperty(DependencyObject obj, object value)
        {
            var min = (DateTime)value;
            var picker = (DateTimePicker)obj;
            if (min > picker.Maximum)
            {
                min = picker.Maximum;
            }
            return min;
        }

        /// <summary>
        /// Mirror of MinimumPropertyChanged: a Maximum below Value pulls Value down to it.
        /// </summary>
        private static void MaximumPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var picker = (DateTimePicker)obj;
            var maximum = (DateTime)e.NewValue;
            if (picker.Value > maximum)
            {
                picker.Value = maximum;
            }
        }

        private static object CoerceMaximumProperty(DependencyObject obj, object value)
        {
            var max = (DateTime)value;
            var picker = (DateTimePicker)obj;
            if (max < picker.Minimum)
            {
                max = picker.Minimum;
            }
            return max;
        }

        #endregion Private Implementation

        #region DependencyProperties

        /// <summary>
        /// The DateTime.Now default is computed once, when this field is initialized, and is shared
        /// by every picker that never sets Value.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(
                "Value",                                // Name of the property
                typeof(DateTime),                        // Type of the property
                typeof(DateTimePicker),                 // Owner of the property
                new UIPropertyMetadata(DateTime.Now,    // Default value
                    ValuePropertyChanged,               // Delegate called when the value is changed
                    CoerceValueProperty));              // Delegate coercing the value of the property

        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(DateTime), typeof(DateTimePicker),
                new UIPropertyMetadata(DateTime.MinValue, MinimumPropertyChanged, CoerceMinimumProperty));

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(DateTime), typeof(DateTimePicker),
                new UIPropertyMetadata(DateTime.MaxValue, MaximumPropertyChanged, CoerceMaximumProperty));

        /// <summary>
        /// Registered under the name DateFormat although the field is named FormatProperty; XAML
        /// and bindings use DateFormat.
        /// </summary>
        public static readonly DependencyProperty FormatProperty =
            DependencyProperty.Register("DateFormat", typeof(string), typeof(DateTimePicker),
                new FrameworkPropertyMetadata(null));

        public static readonly RoutedEvent ValueChangedEvent =
            EventManager.RegisterRoutedEvent(
                "ValueChanged", RoutingStrategy.Bubble, typeof(ValueChangedRoutedEventHandler), typeof(DateTimePicker));

        #endregion DependencyProperties

        #region Visual Tree management

        /// <summary>
        /// Template parts, null when absent; each use checks them, so the picker also works with
        /// only one part.
        /// </summary>
        private FlatSlider _datePicker;
        private TimePicker _timePicker;

        /// <summary>
        /// Detaches first so re-applying a template leaves no handlers on the old parts, then
        /// subscribes to the new ones and fills them from Value.
        /// </summary>
        private void AttachToVisualTree()
        {
            DetachFromVisualTree();

            _datePicker = GetTemplateChild("PART_Date") as FlatSlider;
            _timePicker = GetTemplateChild("PART_Time") as TimePicker;

            if (_datePicker != null)
            {
                _datePicker.ValueChanged += datePicker_ValueChanged;
            }
            if (_timePicker != null)
            {
                _timePicker.ValueChanged += timePicker_ValueChanged;
            }

            ReflectValue();
        }

        private void DetachFromVisualTree()
        {
            if (_datePicker != null)
            {
                _datePicker.ValueChanged -= datePicker_ValueChanged;
            }
            if (_timePicker != null)
            {
                _timePicker.ValueChanged -= timePicker_ValueChanged;
            }
        }

        private void datePicker_ValueChanged(object sender, FlatSlider.ValueChangedRoutedEventArgs e)
        {
            CommitValue();
        }

        private void timePicker_ValueChanged(object sender, TimePicker.ValueChangedRoutedEventArgs e)
        {
            CommitValue();
        }

        /// <summary>
        /// Re-entrancy guards. _commitValue is cleared while ReflectValue writes into the parts,
        /// whose ValueChanged events would otherwise call CommitValue. _reflectValue is cleared
        /// while CommitValue sets Value, so the resulting callback does not overwrite the text
        /// being typed.
        /// </summary>
        bool _commitValue = true;
        bool _reflectValue = true;

        /// <summary>
        /// Builds a new Value from the date parsed out of the date part's text and the time from
        /// the time part, then writes it back through coercion.
        /// </summary>
        private void CommitValue()
        {
            if (_commitValue)
            {
                var newValue = Value;
                var newDate = Value.Date;
                // Fallbacks are the date of the current Value and midnight, so without a time part
                // the time of day becomes 00:00:00.
                var newTime = Value.Date;

                if (_timePicker != null)
                {
                    newTime = _timePicker.Value;
                }
                if (_datePicker != null)
                {
                    DateTime parsedDate;
                    // Exact parsing against DateFormat with the current culture (null provider),
                    // allowing surrounding whitespace; text that does not parse leaves the current
                    // date unchanged.
                    if (DateFormat != null)
                    {
                        if (DateTime.TryParseExact(_datePicker.Text, DateFormat, null,
                            DateTimeStyles.AllowWhiteSpaces, out parsedDate))
                        {
                            newDate = parsedDate;
                        }
                    }
                    else
                    {
                        // Without a format, culture-aware lenient parsing is used; a failure again
                        // keeps the current date.
                        if (DateTime.TryParse(_datePicker.Text, out parsedDate))
                        {
                            newDate = parsedDate;
                        }
                    }
                }

                // Only whole seconds survive: milliseconds and the old Value's Kind are dropped,
                // so the result has Kind Unspecified.
                newValue = new DateTime(newDate.Year, newDate.Month, newDate.Day,
                    newTime.Hour, newTime.Minute, newTime.Second);

                // Suppress ReflectValue during this assignment so the parts keep what the user
                // entered.
                _reflectValue = false;
                Value = newValue;
                _reflectValue = true;

                // Coercion changed the value, for example a time past Maximum clamped to Maximum,
                // so the clamped value is pushed back to the parts.
                if (Value != newValue) // Value was corrected
                {
                    ReflectValue();
                }
            }
        }

        /// <summary>
        /// Writes Value into the parts: the date as text in DateFormat or the short date pattern,
        /// and the whole DateTime into the time part.
        /// </summary>
        private void ReflectValue()
        {
            if (_reflectValue)
            {
                // Block CommitValue while the parts raise ValueChanged from these writes.
                _commitValue = false;
                if (_datePicker != null)
                {
                    _datePicker.Text = (DateFormat != null)
                        ? Value.ToString(DateFormat)
                        : Value.ToShortDateString();
                }
                if (_timePicker != null)
                {
                    _timePicker.Value = Value;
                }
                _commitValue = true;
            }
        }

        #endregion Visual Tree management
    }
}
