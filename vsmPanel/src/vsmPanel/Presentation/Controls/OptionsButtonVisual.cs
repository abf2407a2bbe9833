/*
 * A toggle button whose content is a Popup of options, re-raising left-button presses and releases
 * as its own bubbling Press and Release events. Pressing or releasing Space while the button has
 * keyboard focus raises the same events with synthesized left-button arguments. On Loaded it finds
 * the popup's nose paths and list view by name and fills the list from the PanelButtonProxy in
 * DataContext. It then refreshes the bindings for the popup offset and nose margins, which depend
 * on how many options were counted. Closing the popup unchecks the button.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Shapes;
using vsmPanel.PresentationBinding;
using vsmPanel.Lib.Controls.Wpf.Extensions;

namespace vsmPanel.Presentation.Controls
{
    public class OptionsButtonVisual : ToggleButton
    {
        #region Routed event

        // Using a RoutedEvent
        public static readonly RoutedEvent PressEvent =
            EventManager.RegisterRoutedEvent("Press", RoutingStrategy.Bubble, typeof(MouseButtonEventHandler), typeof(OptionsButtonVisual));

        public event MouseButtonEventHandler Press
        {
            add { AddHandler(PressEvent, value); }
            remove { RemoveHandler(PressEvent, value); }
        }

        private void RaisePressEvent(MouseButtonEventArgs e)
        {
            // A fresh args object is raised with this button as its source, copying the device,
            // timestamp and button, instead of rerouting the incoming event.
            var newEventArgs = new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, e.ChangedButton);
            newEventArgs.RoutedEvent = PressEvent;
            newEventArgs.Source = this;
            RaiseEvent(newEventArgs);
        }



        // Using a RoutedEvent
        public static readonly RoutedEvent ReleaseEvent =
            EventManager.RegisterRoutedEvent("Release", RoutingStrategy.Bubble, typeof(MouseButtonEventHandler), typeof(OptionsButtonVisual));

        public event MouseButtonEventHandler Release
        {
            add { AddHandler(ReleaseEvent, value); }
            remove { RemoveHandler(ReleaseEvent, value); }
        }

        private void RaiseReleaseEvent(MouseButtonEventArgs e)
        {
            var newEventArgs = new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, e.ChangedButton);
            newEventArgs.RoutedEvent = ReleaseEvent;
            newEventArgs.Source = this;
            RaiseEvent(newEventArgs);
        }

        #endregion



        public OptionsButtonVisual()
        {
            // Ten options is the cap for the popup offset and nose margin; larger lists are
            // positioned as if they had ten.
            _maxParameters = 10;

            _parameterCount = 0;
            _verticalOffset = -20;

            Loaded += OptionsButtonVisual_Loaded;

            TextBoxContent = "Custom text...";
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Press is raised before base handling, so listeners see it before the toggle logic
            // runs.
            RaisePressEvent(e);
            base.OnMouseLeftButtonDown(e);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            RaiseReleaseEvent(e);
            base.OnMouseLeftButtonUp(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // Keyboard activation mirrors the mouse. Key events carry no mouse data, so
            // left-button args with timestamp 0 are made up here.
            if (e.Key == Key.Space && IsKeyboardFocused)
            {
                MouseButtonEventArgs args = new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left);
                RaisePressEvent(args);
            }
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            if (e.Key == Key.Space && IsKeyboardFocused)
            {
                MouseButtonEventArgs args = new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left);
                RaiseReleaseEvent(args);
            }
        }

        /// <summary>
        /// Example: 0 options give -20. Otherwise the offset is -5 minus 5 per option, so 4 options
        /// give -25 and any count above 10 gives -55.
        /// </summary>
        public double PopupVerticalOffset
        {
            get
            {
                if (_parameterCount == 0)
                {
                    return _verticalOffset;
                }
                if (_parameterCount <= _maxParameters)
                {
                    return -5 + -20 * _parameterCount / 4;
                }
                return -5 + -20 * _maxParameters / 4;
            }
        }

        public Thickness PopupNoseMargin
        {
            get
            {
                // Top is 11 plus 5 per option after the first, capped at ten options: 1 option
                // gives 11, 3 give 21, 10 or more give 56, and 0 gives 6.
                int top = _parameterCount <= _maxParameters ? 11 + (_parameterCount - 1) * 5 : 11 + (_maxParameters - 1) * 5;
                return new Thickness(-5, top, 0, 0);
            }
        }

        public Thickness PopupNoseShaddowMargin
        {
            get
            {
                // Evaluates to left 1, top one pixel below the nose and right -5, so the shadow
                // sits one pixel lower than the nose.
                return new Thickness(PopupNoseMargin.Right + 1, PopupNoseMargin.Top + 1, PopupNoseMargin.Left, PopupNoseMargin.Bottom);
            }
        }

        public string TextBoxContent { get; set; }

        void OptionsButtonVisual_Loaded(object sender, RoutedEventArgs e)
        {
            // Relies on Content being a Popup whose child holds paths and a list view with these
            // names.
            Popup popup = Content as Popup;
            _button = DataContext as PanelButtonProxy;
            popup.Closed += popup_Closed;

            popup.KeyDown += listView_KeyDown;

            Path nose = popup.Child.FindVisualChild<Path>("optionsPopupNose");
            Path noseShadow = popup.Child.FindVisualChild<Path>("optionsPopupNoseShaddow");

            ListView listView = popup.Child.FindVisualChild<ListView>("optionsListView");
            listView.PreviewMouseLeftButtonUp += listView_MouseLeftButtonUp;

            if (_button != null)
            {
                FillOptionsListView(listView, _button, popup, nose, noseShadow);
            }
        }

        private void listView_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ListView listView = sender as ListView;
            // Checks whichever option is selected when the button is released over the list; other
            // options keep their state.
            OptionsListViewParameter optionsListViewParameter = listView.SelectedItem as OptionsListViewParameter;
            if (optionsListViewParameter != null)
            {
                optionsListViewParameter.IsChecked = true;
            }
        }

        private void listView_KeyDown(object sender, KeyEventArgs e)
        {
        }

        void popup_Closed(object sender, EventArgs e)
        {
            // Keeps the toggle state in step with the popup however the popup was closed.
            IsChecked = false;
        }

        /// <summary>
        /// The count starts again from zero, so filling again on a later load does not add to the
        /// earlier total.
        /// </summary>
        private void FillOptionsListView(ListView listView, PanelButtonProxy button, Popup popup, Path nose, Path noseShadow)
        {
            _parameterCount = 0;
            if (button.ParameterValueTuples != null)
            {
                // Any non-null tuple list, even an empty one, marks the button as having options.
                button.HasOptions = true;

                var options = new System.Collections.Generic.List<OptionsListViewParameter>();
                foreach (var tuple in button.ParameterValueTuples)
                {
                    _parameterCount++;
                    // Each tuple supplies the display text first and the index second.
                    options.Add(new OptionsListViewParameter(tuple.Item2, tuple.Item1, Visibility.Visible));
                }

                listView.ItemsSource = options;
                // Restores the current choice by position, so ParameterVisualValue must index into
                // the order of ParameterValueTuples.
                listView.SelectedIndex = button.ParameterVisualValue;
            }

            // These getters raise no change notification, so the bindings on the nose, its shadow
            // and the popup offset are pushed by hand once _parameterCount is final. This also
            // happens when no tuples were found.
            nose.GetBindingExpression(FrameworkElement.MarginProperty).UpdateTarget();
            noseShadow.GetBindingExpression(FrameworkElement.MarginProperty).UpdateTarget();
            popup.GetBindingExpression(Popup.VerticalOffsetProperty).UpdateTarget();
        }

        #region Private fields

        private int _parameterCount;
        private int _verticalOffset;
        private int _maxParameters;
        private PanelButtonProxy _button;

        #endregion
    }
}
