namespace vsmPanel.Presentation.Controls {
    using System;
    using System.Linq;
    using System.Windows.Input;
    using System.Windows;
    using vsmPanel.Lib.Controls.Wpf.Extensions;
    using System.Windows.Controls.Primitives;
    using System.Windows.Controls;


    /// <summary>
    /// Thumb class for levels (sliders), handles the touch event of levels
    /// </summary>
    public class CustomThumb : Thumb {
        /// <summary>
        /// Offset between the touch point and the thumb's leading edge at touch down, so the thumb
        /// does not jump to put its edge under the finger.
        /// </summary>
        double _touchDelta;

        TouchDevice _currentDevice;
        PanelVisual _panelVisual;
        Point _touchPoint;

        Slider _slider;

        protected override void OnTouchMove(TouchEventArgs e) {
            if(_slider == null) {
                // Slider is found lazily on first use and cached; a move arriving before any touch
                // down still needs it for GetTouchPoint.
                _slider = (e.OriginalSource as UIElement).FindVisualParent<Slider>();
            }

            var pos = e.GetTouchPoint(_slider).Position;
            var thumbPosition = 0.0;
            var value = 0.0;

            if(_currentDevice != null) {
                if(_slider.Orientation == Orientation.Vertical) {
                    thumbPosition = pos.Y - _touchDelta;
                    // Vertical: the track runs from (slider height minus thumb height) at Minimum
                    // up to 0 at Maximum, since a higher value sits nearer the top.
                    value = ConvertRange(_slider.ActualHeight - ActualHeight, 0, _slider.Minimum, _slider.Maximum, thumbPosition);
                } else {
                    thumbPosition = pos.X - _touchDelta;
                    // Horizontal arguments are passed in reverse: old range (track, 0) maps to
                    // (Maximum, Minimum), so position 0 gives Minimum. Example: track 200, Min 0,
                    // Max 100, position 50 gives 25.
                    value = ConvertRange(_slider.ActualWidth - ActualWidth, 0, _slider.Maximum, _slider.Minimum, thumbPosition);
                }

                // Compares the value at 2 decimals with the slider value rounded to a whole
                // number, so moves that stay on the current integer send nothing.
                if(Math.Round(value, 2) != Math.Round(_slider.Value)) {
                    // Clamped to Minimum..Maximum and truncated toward zero; the slider itself
                    // still gets the unrounded value.
                    var newValueInteger = (int)Math.Min(Math.Max(_slider.Minimum, value), _slider.Maximum);

                    if(_panelVisual == null) {
                        _panelVisual = this.FindVisualParent<PanelVisual>();
                    }

                    if(_slider.Value != newValueInteger) {
                        _slider.Value = value;
                        // The panel is told only the integer value, and only when it differs from
                        // the slider's current value.
                        _panelVisual.HandleSliderValueChanged(_slider, newValueInteger);
                    }
                }
            }

            e.Handled = true;
        }

        protected override void OnLostTouchCapture(TouchEventArgs e) {
            if(_currentDevice != null) {
                // When capture is lost while a touch is tracked, it is taken again so the drag
                // continues.
                CaptureCurrentDevice(e);
            }

            e.Handled = true;
        }

        protected override void OnPreviewTouchDown(TouchEventArgs e) {
            // Release any Touch that was being captured and capture this new one
            ReleaseCurrentDevice();
            // Handling the preview stops the base Thumb from starting its own drag for this touch.
            CaptureCurrentDevice(e);

            e.Handled = true;
        }

        protected override void OnPreviewTouchUp(TouchEventArgs e) {
            // Release any Touch that was being captured
            ReleaseCurrentDevice();

            // prepare next TouchDown
            IsManipulationEnabled = true;

            e.Handled = true;
        }

        protected override void OnPreviewMouseUp(MouseButtonEventArgs e) {
            // Thumbs prepare an empty CaptureTouch() if no Touch is captured to prevent
            // mouse capture. This results in a global Mouse.Capture-Lock.
            // DragStarted/Completed is send nevertheless.
            e.Handled = true;
        }

        static double ConvertRange(
            double OldMin, double OldMax, double NewMin, double NewMax, double OldValue) {
            // Linear map from [OldMin, OldMax] to [NewMin, NewMax]. Example: (0, 10, 0, 100, 5)
            // gives 50. Equal OldMin and OldMax divide by zero, which happens when the slider and
            // thumb are the same size.
            return NewMin + ((OldValue - OldMin) / (OldMax - OldMin)) * (NewMax - NewMin);
        }

        /// <summary>
        /// Releases the current touch device.
        /// </summary>
        private void ReleaseCurrentDevice() {
            if(_currentDevice != null) {
                var formerDevice = _currentDevice;

                // reset _currentDevice, so the Lost... method doesn't go on infinitively
                _currentDevice = null;

                IsDragging = false;

                // Capture is released only after _currentDevice is cleared, so that
                // OnLostTouchCapture does not capture the device again.
                ReleaseTouchCapture(formerDevice);
                ReleaseMouseCapture();
            }
        }


        /// <summary>
        /// Captures the current touch device.
        /// </summary>
        /// <param name="e">TouchEventArgs</param>
        private void CaptureCurrentDevice(TouchEventArgs e) {
            // set capture, so all Touch-Manipulations are transferred to this Thumb
            if(CaptureTouch(e.TouchDevice)) {
                IsDragging = true;

                if(_slider == null) {
                    _slider = (e.OriginalSource as UIElement).FindVisualParent<Slider>();
                }

                _currentDevice = e.TouchDevice;

                _touchPoint = e.GetTouchPoint(_slider).Position;

                var screenSize = 0.0;
                var thumbPosition = 0.0; // Thumb.Top, -Left, -Right
                if(_slider.Orientation == Orientation.Vertical) {
                    screenSize = _slider.ActualHeight - ActualHeight;
                    // Vertical offset is mirrored: Maximum sits at the top (0), Minimum at the
                    // bottom (screenSize).
                    thumbPosition = screenSize - ConvertRange(_slider.Minimum, _slider.Maximum, 0.0, screenSize, _slider.Value);
                    _touchDelta = _touchPoint.Y - thumbPosition;
                } else {
                    screenSize = _slider.ActualWidth - ActualWidth;
                    thumbPosition = ConvertRange(_slider.Minimum, _slider.Maximum, 0.0, screenSize, _slider.Value);
                    _touchDelta = _touchPoint.X - thumbPosition;
                }
            }
        }
    }
}
