/*
 * A templated control that shows the current time and reports presses. Left mouse down and up
 * raise bubbling Press and Release events, set IsPressed to true or false, and mark the mouse
 * event handled. A PrecisionTimerTick created in the constructor calls timer_Tick, which refreshes
 * CurrentTimeLabel from Time.Instance.Now using UserSettings.Instance.TimeFormat, but only when
 * the seconds value changes. TimeLabel and HasTimer are only stored as dependency properties here.
 */
namespace vsmPanel.Presentation.Controls {
    using System;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Controls;
    using vsmPanel.Base;

    public class DigitalWatch : Control {
        #region Construction

        /// <summary>
        /// Overriding the default style key makes WPF apply the theme style keyed by DigitalWatch,
        /// so the control's visuals come entirely from that style's template.
        /// </summary>
        static DigitalWatch() {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DigitalWatch), new FrameworkPropertyMetadata(typeof(DigitalWatch)));

            EmptyDelegate = delegate() { };
        }

        public DigitalWatch() {
            _timer = new PrecisionTimerTick(this, timer_Tick);
        }

        #endregion

        #region Press Event

        public event MouseButtonEventHandler Press {
            add { AddHandler(DigitalWatch.PressEvent, value); }
            remove { RemoveHandler(DigitalWatch.PressEvent, value); }
        }

        public static readonly RoutedEvent PressEvent =
            EventManager.RegisterRoutedEvent("Press", RoutingStrategy.Bubble, typeof(MouseButtonEventHandler), typeof(DigitalWatch));

        void RaisePressEvent(MouseButtonEventArgs e) {
            var args = new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, e.ChangedButton) {
                RoutedEvent = DigitalWatch.PressEvent,
                Source = this
            };

            // IsPressed is set before the event is raised, so Press handlers already read true.
            IsPressed = true;

            RaiseEvent(args);
        }

        #endregion

        #region Release Event

        public event MouseButtonEventHandler Release {
            add { AddHandler(DigitalWatch.ReleaseEvent, value); }
            remove { RemoveHandler(DigitalWatch.ReleaseEvent, value); }
        }

        public static readonly RoutedEvent ReleaseEvent =
            EventManager.RegisterRoutedEvent("Release", RoutingStrategy.Bubble, typeof(MouseButtonEventHandler), typeof(DigitalWatch));

        void RaiseReleaseEvent(MouseButtonEventArgs e) {
            var args = new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, e.ChangedButton) {
                RoutedEvent = DigitalWatch.ReleaseEvent,
                Source = this
            };

            // Cleared before raising, so Release handlers already read false.
            IsPressed = false;

            RaiseEvent(args);
        }

        #endregion

        #region Properties

        public static readonly DependencyProperty TimeLabelProperty =
            DependencyProperty.Register("TimeLabel", typeof(string), typeof(DigitalWatch), new FrameworkPropertyMetadata(null));

        public string TimeLabel {
            get { return (string)GetValue(TimeLabelProperty); }
            set { SetValue(TimeLabelProperty, value); }
        }

        public static readonly DependencyProperty HasTimerProperty =
            DependencyProperty.Register("HasTimer", typeof(bool), typeof(DigitalWatch), new FrameworkPropertyMetadata(false));

        public bool HasTimer {
            get { return (bool)GetValue(HasTimerProperty); }
            set { SetValue(HasTimerProperty, value); }
        }

        public static readonly DependencyProperty IsPressedProperty =
            DependencyProperty.Register("IsPressed", typeof(bool), typeof(DigitalWatch), new FrameworkPropertyMetadata(false));

        public bool IsPressed {
            get { return (bool)GetValue(IsPressedProperty); }
            set { SetValue(IsPressedProperty, value); }
        }

        public static readonly DependencyProperty CurrentTimeLabelProperty =
            DependencyProperty.Register("CurrentTimeLabel", typeof(string), typeof(DigitalWatch), new FrameworkPropertyMetadata(null));

        public string CurrentTimeLabel {
            get { return (string)GetValue(CurrentTimeLabelProperty); }
            set { SetValue(CurrentTimeLabelProperty, value); }
        }

        #endregion

        #region Overrides

        /// <summary>
        /// The base is not called and the event is marked handled, so after Press is raised, normal
        /// handlers above this control do not receive MouseLeftButtonDown.
        /// </summary>
        protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e) {
            RaisePressEvent(e);

            e.Handled = true;
        }

        protected override void OnMouseLeftButtonUp(System.Windows.Input.MouseButtonEventArgs e) {
            RaiseReleaseEvent(e);

            e.Handled = true;
        }

        #endregion

        #region Implementation

        private void timer_Tick(object sender, EventArgs e) {
            DateTime now = Time.Instance.Now;
            // Only the seconds field is compared. For example, ticks at 12:30:07.2 and 12:30:07.9
            // both return here, and a tick at 12:30:08.1 goes on to update the label.
            if(now.Second == _now.Second) {
                return;
            }

            _now = now;

            // The format string from the user settings is passed to DateTime.ToString; for
            // example, "HH:mm:ss" turns 12:30:08 into "12:30:08".
            CurrentTimeLabel = now.ToString(UserSettings.Instance.TimeFormat);
        }

        private PrecisionTimerTick _timer;
        /// <summary>
        /// Last time written to CurrentTimeLabel, which timer_Tick compares against.
        /// </summary>
        private DateTime _now;
        private static Action EmptyDelegate;

        #endregion
    }
}
