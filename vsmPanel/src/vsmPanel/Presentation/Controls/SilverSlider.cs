/*
 * Extends the WPF Slider with extra state for values pushed from outside and for touch input.
 * InboundValue lets a binding push an integer into Value without the resulting ValueChanged
 * travelling on, and it is held back while the user drags the thumb. Mouse presses are tracked and
 * exposed through IUserActiveProvider. A touch in progress disables the two large-step commands
 * this class binds. The read-only IsAtMaximum and IsAtMinimum flags are recomputed whenever Value,
 * Minimum or Maximum changes.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using vsmPanel.Presentation.State;
using System.Windows.Controls.Primitives;

namespace vsmPanel.Presentation.Controls
{
    /// <summary>
    /// Provides a Slider which supports use of a touch screen as input.
    /// </summary>
    public class SilverSlider : Slider, IUserActiveProvider
    {
        #region Dependency Properties

        /// <summary>
        /// Defaults to 0; on each change InboundValuePropertyChanged decides whether to copy the
        /// new value into Value. The coerce callback's cast returns the already-int value
        /// unchanged.
        /// </summary>
        public static readonly DependencyProperty InboundValueProperty
            = DependencyProperty.Register("InboundValue",
                                          typeof(int),
                                          typeof(SilverSlider),
                                          new FrameworkPropertyMetadata(0, InboundValuePropertyChanged, CoerceInboundValueProperty));

        /// <summary>
        /// Registered read-only, so only this class, which holds the key, can set it; other code
        /// reads it through IsAtMaximumProperty.
        /// </summary>
        private static readonly DependencyPropertyKey IsAtMaximumPropertyKey
            = DependencyProperty.RegisterReadOnly("IsAtMaximum",
                                                  typeof(bool),
                                                  typeof(SilverSlider),
                                                  new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty IsAtMaximumProperty
            = IsAtMaximumPropertyKey.DependencyProperty;

        private static readonly DependencyPropertyKey IsAtMinimumPropertyKey
            = DependencyProperty.RegisterReadOnly("IsAtMinimum",
                                                  typeof(bool),
                                                  typeof(SilverSlider),
                                                  new FrameworkPropertyMetadata(false));
        public static readonly DependencyProperty IsAtMinimumProperty
            = IsAtMinimumPropertyKey.DependencyProperty;

        #endregion

        #region Fields

        private bool _isTouch;
        private bool _isUserActive;
        private bool _interceptValueChanged;

        #endregion

        #region Constructors

        /// <summary>
        /// Points the default style key at this type, so the control looks up a SilverSlider style
        /// instead of the Slider one.
        /// </summary>
        static SilverSlider()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SilverSlider), new FrameworkPropertyMetadata(typeof(SilverSlider)));
        }

        /// <summary>
        /// Initializes a new instance of the SilverSlider class.
        /// </summary>
        public SilverSlider()
        {
            this.ValueChanged += Handle_ValueChanged;
            this.PreviewMouseDown += Handle_PreviewMouseDown;
            this.PreviewMouseUp += Handle_PreviewMouseUp;
            this.PreviewTouchDown += SilverSlider_PreviewTouchDown;
            this.PreviewTouchUp += SilverSlider_PreviewTouchUp;

            // These static commands are created once by the first constructor, so every instance's
            // binding holds the same command that the static property always returns.
            _decreseLargeCommand ??= new RoutedCommand("DecreaseLargeCommand", typeof(Slider));
            _increseLargeCommand ??= new RoutedCommand("IncreaseLargeCommand", typeof(Slider));

            // Each instance binds the shared commands to its own handlers, which forward to the
            // built-in Slider commands; CanExecute is false while a touch is down.
            CommandBinding decreaseCommandBinding = new()
            {
                Command = SilverSlider._decreseLargeCommand
            };
            decreaseCommandBinding.Executed += DecreseLargeCommand_Executed;
            decreaseCommandBinding.CanExecute += DecreaseLargeCommand_CanExecute;
            this.CommandBindings.Add(decreaseCommandBinding);

            CommandBinding increaseCommandBinding = new()
            {
                Command = SilverSlider._increseLargeCommand
            };
            increaseCommandBinding.Executed += IncreaseLargeCommand_Executed;
            increaseCommandBinding.CanExecute += IncreaseLargeCommand_CanExecute;
            CommandBindings.Add(increaseCommandBinding);

            // Sets the flags for the initial state: with Value and Minimum both 0, IsAtMinimum
            // starts true.
            AdjustMinMaxFlags();
        }

        #endregion

        protected override void OnMaximumChanged(double oldMaximum, double newMaximum)
        {
            // Maximum already holds the new value here, so the flags compare Value against the new
            // bound.
            this.AdjustMinMaxFlags();

            base.OnMaximumChanged(oldMaximum, newMaximum);
        }

        protected override void OnMinimumChanged(double oldMinimum, double newMinimum)
        {
            this.AdjustMinMaxFlags();

            base.OnMinimumChanged(oldMinimum, newMinimum);
        }

        #region Commands Support

        private static RoutedCommand _increseLargeCommand;
        public static RoutedCommand IncreaseLargeCommand
        {
            get
            {
                return _increseLargeCommand;
            }
        }

        private void IncreaseLargeCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (sender is Slider slider)
            {
                // Re-executes the built-in Slider command on the slider itself, where Slider's own
                // handling moves Value by LargeChange.
                Slider.IncreaseLarge.Execute(null, slider);
            }
        }

        private void IncreaseLargeCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Returns false between PreviewTouchDown and PreviewTouchUp, so the large-step command
            // cannot run during a touch.
            e.CanExecute = !_isTouch;
        }

        private static RoutedCommand _decreseLargeCommand;
        public static RoutedCommand DecreaseLargeCommand
        {
            get
            {
                return _decreseLargeCommand;
            }
        }

        private void DecreseLargeCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (sender is Slider slider)
            {
                Slider.DecreaseLarge.Execute(null, slider);
            }
        }

        private void DecreaseLargeCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !_isTouch;
        }

        #endregion

        #region Property Support

        public int InboundValue
        {
            get
            {
                return (int)GetValue(InboundValueProperty);
            }
            set
            {
                SetValue(InboundValueProperty, value);
            }
        }

        private static void InboundValuePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            SilverSlider slider = (SilverSlider)obj;

            bool shouldApplyInboundValue = true;

            ControlTemplate template = slider.Template;

            if (template != null)
            {
                // When a template is applied but has no PART_Track, inbound values are never
                // applied; with no template, or one not yet applied, they are applied directly.
                Track track = template.FindName("PART_Track", slider) as Track;

                // When a track is found, the value is held back only while its thumb is being
                // dragged, so an inbound update does not move the slider out from under the user's
                // drag.
                if (track == null ? slider.VisualChildrenCount > 0 : track.Thumb.IsDragging)
                {
                    shouldApplyInboundValue = false;
                }
            }

            if (shouldApplyInboundValue)
            {
                // The flag is on only for this synchronous assignment. ValueChanged fires inside
                // the Value setter, and Handle_ValueChanged marks it handled, so listeners that
                // skip handled events never see an inbound update. Value is still coerced into
                // range: InboundValue 15 with Maximum 10 gives Value 10.
                slider._interceptValueChanged = true;
                slider.Value = (int)e.NewValue;
                slider._interceptValueChanged = false;
            }
        }

        private static object CoerceInboundValueProperty(DependencyObject obj, object value)
        {
            return (int)value;
        }

        public bool IsAtMaximum
        {
            get
            {
                return (bool)GetValue(IsAtMaximumProperty);
            }
            private set
            {
                SetValue(IsAtMaximumPropertyKey, value);
            }
        }

        public bool IsAtMinimum
        {
            get
            {
                return (bool)GetValue(IsAtMinimumProperty);
            }
            private set
            {
                SetValue(IsAtMinimumPropertyKey, value);
            }
        }

        #endregion

        #region Private Helpers

        private void AdjustMinMaxFlags()
        {
            double value = this.Value;
            // Each bound is checked with Utility.AreClose; when Minimum equals Maximum the two
            // calls are identical, so both flags agree.
            this.IsAtMaximum = Utility.AreClose(value, this.Maximum);
            this.IsAtMinimum = Utility.AreClose(value, this.Minimum);
        }

        #endregion

        private void Handle_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Runs on every Value change, inbound or user-driven, before the interception check,
            // so the flags stay current even when the event is stopped.
            this.AdjustMinMaxFlags();

            if (_interceptValueChanged)
            {
                //stop event from continuing to fire
                e.Handled = true;
            }
        }

        private void Handle_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // IsUserActive stays true from a mouse press until the release reaches this slider.
            // Handled is forced to false so the press still routes on to the thumb and track, even
            // if an earlier preview handler had marked it.
            _isUserActive = true;
            e.Handled = false;
        }

        private void Handle_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            _isUserActive = false;
            e.Handled = false;
        }

        private void SilverSlider_PreviewTouchUp(object sender, TouchEventArgs e)
        {
            _isTouch = false;
        }

        private void SilverSlider_PreviewTouchDown(object sender, TouchEventArgs e)
        {
            // Sets the touch flag read by both CanExecute handlers; PreviewTouchUp clears it.
            _isTouch = true;
        }

        /// <summary>
        /// Explicit implementation, so IsUserActive is reachable only through IUserActiveProvider.
        /// </summary>
        bool IUserActiveProvider.IsUserActive
        {
            get { return _isUserActive; }
        }
    }
}
