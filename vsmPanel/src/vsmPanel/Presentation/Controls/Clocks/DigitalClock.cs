/*
 * Digital clock control that adds a date line to the time label of its base Clock. Each time the
 * base asks for a time label, the override first rebuilds the read-only DateLabel from the same
 * adjusted time, so date and time come from one instant. The date format comes from the control's
 * DateFormat when it passes IsVisible, otherwise from the user settings.
 */
using System;
using System.Windows;
using vsmPanel.Lib.Extensions;

namespace vsmPanel.Presentation.Controls.Clocks
{
    public class DigitalClock : Clock
    {
        public static readonly DependencyProperty IsDateVisibleProperty;
        private static readonly DependencyPropertyKey DateLabelPropertyKey;
        public static readonly DependencyProperty DateLabelProperty;

        static DigitalClock()
        {
            IsDateVisibleProperty = DependencyProperty.Register("IsDateVisible", typeof(bool),
                typeof(DigitalClock), new FrameworkPropertyMetadata(false));

            // DateLabel is registered read-only; only code holding the private key, the setter
            // below, can change it.
            DateLabelPropertyKey = DependencyProperty.RegisterReadOnly("DateLabel", typeof(string),
                typeof(DigitalClock), new FrameworkPropertyMetadata(null));
            DateLabelProperty = DateLabelPropertyKey.DependencyProperty;

            DefaultStyleKeyProperty.OverrideMetadata(typeof(DigitalClock),
                new FrameworkPropertyMetadata(typeof(DigitalClock)));
            // For this type the label is visible by default; an explicit IsLabelVisible value
            // still wins.
            IsLabelVisibleProperty.OverrideMetadata(typeof(DigitalClock),
                new FrameworkPropertyMetadata(true));
        }

        public bool IsDateVisible
        {
            get { return (bool)GetValue(IsDateVisibleProperty); }
            set { SetValue(IsDateVisibleProperty, value); }
        }

        public string DateLabel
        {
            get { return (string)GetValue(DateLabelProperty); }
            private set { SetValue(DateLabelPropertyKey, value); }
        }

        protected override string BuildTimeLabel(DateTime adjustedTime)
        {
            DateLabel = BuildDateLabel(adjustedTime);
            return base.BuildTimeLabel(adjustedTime);
        }

        private string BuildDateLabel(DateTime adjustedTime)
        {
            string userDateFormat = UserSettings.Instance.DateFormat;
            string format = DateFormat.IsVisible() ? DateFormat :
                userDateFormat;
            // An invalid custom format makes ToString throw; that case falls back to the user's
            // format below, and an error with that format is not caught.
            try
            {
                return adjustedTime.ToString(format);
            }
            catch 
            {
                // ignored
            }

            return adjustedTime.ToString(userDateFormat);
        }
    }
}
