/*
 * Extends the stopwatch dial with a clock: the base pass draws shape, timer rings and dots, then
 * hour labels and hands are drawn after them.
 */
#region

using System;
using System.Windows;
using vsmPanel.Data;

#endregion

namespace vsmPanel.Presentation.Controls.Clocks;

public class AnalogClockWithStopwatch : AnalogStopwatch {
    static AnalogClockWithStopwatch() {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(AnalogClockWithStopwatch),
            new FrameworkPropertyMetadata(typeof(AnalogClockWithStopwatch)));
    }

    #region Clock Implementation

    protected override void RenderOverride(RenderParameters rp, DateTime adjustedTime) {
        // The base pass runs first, so the labels and hands are layered over the rings.
        base.RenderOverride(rp, adjustedTime);
        RenderHourLabels(rp, rp.ringThickness / 2);
        RenderHands(rp, adjustedTime.TimeOfDay);
    }

    #endregion
}
