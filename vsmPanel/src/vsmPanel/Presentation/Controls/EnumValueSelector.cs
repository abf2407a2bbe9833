namespace vsmPanel.Presentation.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Lib.Controls.Wpf.Extensions;
    using PresentationBinding;
    using State;

    /// <summary>
    /// A <see cref="Control"/> of enumeration values.
    /// </summary>
    [TemplatePart(Name = "PART_ValueList", Type = typeof(ListBox))]
    public class EnumValueSelector : Control, IUserActiveProvider
    {
        /// <summary>
        /// Identifies the <see cref="Value"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value),
            typeof(int?),
            typeof(EnumValueSelector),
            new FrameworkPropertyMetadata(null, (obj, e) =>
            {
                var instance = (EnumValueSelector)obj;
                // The flag is raised while the value is set from code (a new Values list, an
                // inbound value or a template change), so only edits that start in the list reach
                // ValueChanged listeners.
                if (!instance.suspendValueChanged)
                {
                    instance.RaiseValueChangedEvent((int?)e.OldValue, (int?)e.NewValue);
                }
            }));

        /// <summary>
        /// Identifies the <see cref="ValueChanged"/> routed event.
        /// </summary>
        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(ValueChanged), RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<int?>), typeof(EnumValueSelector));

        /// <summary>
        /// Identifies the <see cref="Values"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ValuesProperty = DependencyProperty.Register(
            nameof(Values),
            typeof(IEnumerable<Tuple<string, int>>),
            typeof(EnumValueSelector),
            new FrameworkPropertyMetadata(null, (obj, e) =>
            {
                var instance = (EnumValueSelector)obj;
                // A new list may not hold the old value, so the value is cleared. The flag keeps
                // this reset from raising ValueChanged.
                instance.suspendValueChanged = true;
                instance.Value = null;
                instance.suspendValueChanged = false;
            }));

        /// <summary>
        /// Identifies the <see cref="InboundValue"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty InboundValueProperty = DependencyProperty.Register(
            nameof(InboundValue),
            typeof(int?),
            typeof(EnumValueSelector),
            new FrameworkPropertyMetadata(null, (obj, e) => ((EnumValueSelector)obj).InternalSetValue((int?)e.NewValue)));

        private bool suspendValueChanged;
        private bool isUserActive;
        private ListBox valueList;

        static EnumValueSelector()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(EnumValueSelector), new FrameworkPropertyMetadata(typeof(EnumValueSelector)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EnumValueSelector"/> class.
        /// </summary>
        public EnumValueSelector()
        {
            // NOTE: Since the child controls are handling mouse events, we will preview these events.
            // This seems hacky, but is better then the alternative of eating all events.
            PreviewMouseDown += EnumValueSelector_PreviewMouseDown;
            PreviewMouseUp += EnumValueSelector_PreviewMouseUp;
        }

        /// <summary>
        /// Gets or sets the set value.
        /// </summary>
        public int? Value
        {
            get => (int?)GetValue(ValueProperty);

            set => SetValue(ValueProperty, value);
        }

        /// <summary>
        /// Occurs when the <see cref="Value"/> property changes.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<int?> ValueChanged
        {
            add => AddHandler(ValueChangedEvent, value);

            remove => RemoveHandler(ValueChangedEvent, value);
        }

        /// <summary>
        /// Gets or sets the enum values.
        /// </summary>
        public IEnumerable<Tuple<string, int>> Values
        {
            get => (IEnumerable<Tuple<string, int>>)GetValue(ValuesProperty);

            set => SetValue(ValuesProperty, value);
        }

        /// <summary>
        /// Gets or sets the value from an inbound source.
        /// </summary>
        public int? InboundValue
        {
            get => (int?)GetValue(InboundValueProperty);

            set => SetValue(InboundValueProperty, value);
        }

        #region IUserActiveProvider implementation

        /// <inheritdoc/>
        bool IUserActiveProvider.IsUserActive => isUserActive;

        #endregion

        /// <inheritdoc/>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // A template can be applied more than once. The old part is unhooked so it stops
            // feeding Value through a stale handler.
            if (valueList != null)
            {
                valueList.ClearBinding(ItemsControl.ItemsSourceProperty);
                valueList.SelectionChanged -= valueList_SelectionChanged;
            }

            valueList = GetTemplateChild("PART_ValueList") as ListBox;

            if (valueList != null)
            {
                valueList.SetTemplateBinding(ItemsControl.ItemsSourceProperty, nameof(Values));
                valueList.SelectionMode = SelectionMode.Single;
                valueList.SelectionChanged += valueList_SelectionChanged;
            }

            // Applies the inbound value set before the template existed to the new list. Value
            // already holds it mapped to packed, so it is not mapped a second time.
            InternalSetValue(InboundValue);
        }

        /// <summary>
        /// Raises the <see cref="ValueChanged"/> event.
        /// </summary>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        private void RaiseValueChangedEvent(int? oldValue, int? newValue)
        {
            var args = new RoutedPropertyChangedEventArgs<int?>(oldValue, newValue, ValueChangedEvent) { Source = this };
            RaiseEvent(args);
        }

        /// <summary>
        /// Sets the internal value of the control.
        /// </summary>
        /// <param name="newValue">The new value.</param>
        private void InternalSetValue(int? newValue)
        {
            // If we are sparse, unpack the value.
            if (newValue.HasValue)
            {
                // The inbound value is sparse and the list holds packed values, so it is mapped
                // first. This throws if DataContext is not a PanelButtonProxy, and it runs from
                // OnApplyTemplate too whenever Value is set.
                newValue = ((PanelButtonProxy)DataContext).MapValueSparseToPacked(newValue.Value);
            }

            var valueList = this.valueList;
            var values = Values;

            // Setting SelectedItem raises SelectionChanged, and setting Value raises the change
            // callback. The flag must stay set across both, or an inbound update would echo back
            // as a user change.
            suspendValueChanged = true;

            if (valueList != null && values != null)
            {
                // When no item matches, match is null. The selection is then cleared and Value
                // still takes the mapped value.
                var match = values
                    .Where(value => value?.Item2 == newValue)
                    .FirstOrDefault();

                valueList.SelectedItem = match;
                valueList.ScrollIntoView(match);
            }

            Value = newValue;

            suspendValueChanged = false;
        }

        /// <summary>
        /// Handles the value list selection changed event.
        /// </summary>
        /// <param name="sender">The event source.</param>
        /// <param name="e">Event arguments.</param>
        private void valueList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!suspendValueChanged)
            {
                // A cleared selection (for example after Values is replaced) gives a null Value
                // and not a default of zero.
                if (valueList.SelectedItem is Tuple<string, int> value)
                {
                    Value = value.Item2;
                }
                else
                {
                    Value = null;
                }
            }
        }

        /// <summary>
        /// Handles the MouseDown event, marking the user as active.
        /// </summary>
        /// <param name="sender">The event source.</param>
        /// <param name="e">Event arguments.</param>
        private void EnumValueSelector_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Preview events tunnel in before the ListBox items handle the mouse, so the active
            // state is seen even on clicks the children consume. The event is left unhandled so
            // the children still get it.
            isUserActive = true;
            e.Handled = false;
        }

        /// <summary>
        /// Handles the MouseUp event, marking the user as no longer active.
        /// </summary>
        /// <param name="sender">The event source.</param>
        /// <param name="e">Event arguments.</param>
        private void EnumValueSelector_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Active lasts only while a button is held. A release outside the control never
            // arrives here, so the flag can stay set.
            isUserActive = false;
            e.Handled = false;
        }
    }
}
