/*
 * Shows up to two timers from Kernel.Instance.Timers as colored rings on an analog face and as
 * text in read-only label properties. A PrecisionTimerTick calls timer_Tick, which asks each bound
 * timer to Update from its last displayed mark. Only a timer whose Update returns true has its
 * value and label cached, and then one redraw is requested. RenderOverride draws from the cached
 * values, and BuildTimeLabel copies the cached text into Timer1Label and Timer2Label.
 */
#region

using System;
using System.Windows;
using vsmPanel.Core;
using vsmPanel.Data;

#endregion

namespace vsmPanel.Presentation.Controls.Clocks;

public class AnalogStopwatch : Clock {
    #region Private Data Members

    /// <summary>
    /// The key stays private so only this class can set the label; others read it through the
    /// public property.
    /// </summary>
    private static readonly DependencyPropertyKey Timer1LabelPropertyKey
        = DependencyProperty.RegisterReadOnly("Timer1Label",
            typeof(string),
            typeof(AnalogStopwatch),
            new FrameworkPropertyMetadata(null));

    public static readonly DependencyProperty Timer1LabelProperty = Timer1LabelPropertyKey.DependencyProperty;

    private static readonly DependencyPropertyKey Timer2LabelPropertyKey
        = DependencyProperty.RegisterReadOnly("Timer2Label",
            typeof(string),
            typeof(AnalogStopwatch),
            new FrameworkPropertyMetadata(null));

    public static readonly DependencyProperty Timer2LabelProperty = Timer2LabelPropertyKey.DependencyProperty;

    /// <summary>
    /// Passed by ref to each timer's Update; long.MinValue is the value restored whenever the bound
    /// timer changes.
    /// </summary>
    private long _lastDisplayedTime1 = long.MinValue, _lastDisplayedTime2 = long.MinValue;

    /// <summary>
    /// Null until that timer's first Update returns true; RenderOverride skips the ring while it is
    /// null.
    /// </summary>
    private TimeSpan? _timer1Value, _timer2Value;

    private string _timer1Label, _timer2Label;

    private readonly PrecisionTimerTick _timerTick;

    #endregion

    #region Constructors

    static AnalogStopwatch() {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(AnalogStopwatch),
            new FrameworkPropertyMetadata(typeof(AnalogStopwatch)));
    }

    public AnalogStopwatch() {
        _timerTick = new PrecisionTimerTick(this, timer_Tick);
    }

    #endregion

    #region Dependency Properties

    // This property keeps track of the timer's text value
    public string Timer1Label {
        get => (string)GetValue(Timer1LabelProperty);

        private set => SetValue(Timer1LabelPropertyKey, value);
    }

    // This property keeps track of the timer's text value
    public string Timer2Label {
        get => (string)GetValue(Timer2LabelProperty);

        private set => SetValue(Timer2LabelPropertyKey, value);
    }

    #endregion

    #region Timer Event Handlers

    protected override void OnTimer1Changed() {
        base.OnTimer1Changed();

        // Only the mark is reset; the cached value and label stay until the next successful Update
        // replaces them.
        _lastDisplayedTime1 = long.MinValue;
        UpdateRenderAndTimeLabel();
    }

    protected override void OnTimer2Changed() {
        base.OnTimer2Changed();

        _lastDisplayedTime2 = long.MinValue;
        UpdateRenderAndTimeLabel();
    }

    #endregion

    #region Clock Implementation

    protected override void RenderOverride(RenderParameters rp, DateTime adjustedTime) {
        RenderShape(rp);

        // A ring needs a bound timer (nonzero RSN), a cached value and visibility; timer 2's ring
        // is drawn after timer 1's.
        if (Timer1Rsn != 0 && _timer1Value != null && IsTimer1Visible)
            RenderRing(rp, Ring1Brush, (TimeSpan)_timer1Value);

        if (Timer2Rsn != 0 && _timer2Value != null && IsTimer2Visible)
            RenderRing(rp, Ring2Brush, (TimeSpan)_timer2Value);

        RenderDots(rp);
    }

    protected override string BuildTimeLabel(DateTime adjustedTime) {
        // Labels reach the dependency properties only here; timer_Tick just caches them.
        Timer1Label = _timer1Label;
        Timer2Label = _timer2Label;
        return base.BuildTimeLabel(adjustedTime);
    }

    #endregion

    #region Event Handlers

    private void timer_Tick(object sender, EventArgs e) {
        var rsn1 = Timer1Rsn;
        var rsn2 = Timer2Rsn;
        var timers = Kernel.Instance.Timers;
        var needRedraw = false;
        bool? expired = default;

        if (rsn1 != 0) {
            // A nonzero RSN that finds no timer leaves the previously cached value and label in
            // place.
            var timer1 = timers[Timer1Rsn];
            if (timer1 != null) {
                // Value and label are stored and a redraw is flagged only when Update returns
                // true.
                if (timer1.Update(ref _lastDisplayedTime1, out var timer1Label, out var timer1Value, out expired)) {
                    _timer1Value = timer1Value;
                    _timer1Label = timer1Label;
                    needRedraw = true;
                }
            }
        }

        if (rsn2 != 0) {
            var timer2 = timers[Timer2Rsn];
            if (timer2 != null) {
                if (timer2.Update(ref _lastDisplayedTime2, out var timer2Label, out var timer2Value, out expired)) {
                    _timer2Value = timer2Value;
                    _timer2Label = timer2Label;
                    needRedraw = true;
                }
            }
        }

        // One redraw covers changes from either or both timers.
        if (needRedraw)
            UpdateRenderAndTimeLabel();
    }

    #endregion
}
