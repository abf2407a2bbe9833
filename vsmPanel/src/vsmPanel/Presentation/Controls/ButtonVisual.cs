/*
 * A Button that adds two bubbling routed events, Press and Release. They are raised on left mouse
 * button down and up, and also on Space key down and up while the button has keyboard focus, so
 * listeners get one pair of events for mouse and keyboard alike.
 */
namespace vsmPanel.Presentation.Controls {
    using System.Windows.Input;
    using System.Windows;

    public class ButtonVisual : System.Windows.Controls.Button {
        public event MouseButtonEventHandler Press {
            add { AddHandler(ButtonVisual.PressEvent, value); }
            remove { RemoveHandler(ButtonVisual.PressEvent, value); }
        }
        /// <summary>
        /// Registered with bubbling routing, so an ancestor can listen for Press from any
        /// ButtonVisual below it with AddHandler.
        /// </summary>
        public static readonly RoutedEvent PressEvent =
            EventManager.RegisterRoutedEvent("Press", RoutingStrategy.Bubble, typeof(MouseButtonEventHandler), typeof(ButtonVisual));
        /// <summary>
        /// Builds new args that copy the device, timestamp and button, with Source set to this
        /// control; a handler marking Press handled does not touch the original mouse event e.
        /// </summary>
        void RaisePressEvent(MouseButtonEventArgs e)
        {
            var args = new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, e.ChangedButton)
            {
                RoutedEvent = ButtonVisual.PressEvent,
                Source = this
            };
            RaiseEvent(args);
        }

        public event MouseButtonEventHandler Release {
            add { AddHandler(ButtonVisual.ReleaseEvent, value); }
            remove { RemoveHandler(ButtonVisual.ReleaseEvent, value); }
        }
        public static readonly RoutedEvent ReleaseEvent =
            EventManager.RegisterRoutedEvent("Release", RoutingStrategy.Bubble, typeof(MouseButtonEventHandler), typeof(ButtonVisual));
        void RaiseReleaseEvent(MouseButtonEventArgs e)
        {
            var args = new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, e.ChangedButton)
            {
                RoutedEvent = ButtonVisual.ReleaseEvent,
                Source = this
            };
            RaiseEvent(args);
        }
        /// <summary>
        /// Press is raised before the base Button handler runs, so listeners see it ahead of the
        /// Button's own processing of the press.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e) {
            RaisePressEvent(e);
            base.OnMouseLeftButtonDown(e);
        }
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e) {
            RaiseReleaseEvent(e);
            base.OnMouseLeftButtonUp(e);
        }

        protected override void OnKeyDown(KeyEventArgs e) {
            base.OnKeyDown(e);

            // raise Press event when the space key is pressed on the focused button
            if (e.Key == Key.Space && IsKeyboardFocused) {
                // A keystroke has no mouse event to copy, so the args are made up: primary mouse
                // device, timestamp 0 and left button, which look the same as a left click to
                // listeners.
                RaisePressEvent(new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left));
            }
        }

        protected override void OnKeyUp(KeyEventArgs e) {
            base.OnKeyUp(e);

            // raise Release event when the space key is released on the focused button
            if (e.Key == Key.Space && IsKeyboardFocused) {
                RaiseReleaseEvent(new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left));
            }
        }
    }
}
