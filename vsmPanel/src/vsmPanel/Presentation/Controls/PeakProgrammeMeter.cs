/*
 * Draws a peak programme meter as a WPF control: a dB scale with labels and tickmarks, one or two
 * level bars with peak markers, a header with overrange alarm dots and a correlation bar, and a
 * footer with silence alarm dots. A static timer wrapper fetches all PPM values once per
 * precision-timer tick and hands the same snapshot to every loaded meter. Each meter's OnTimerTick
 * turns the snapshot into levels, decays the peaks, applies the optional return-time fall and then
 * calls Render. Render redraws the scale only when _isRenderScaleRequired is set and the bars only
 * when their dirty flags are set. Most dependency properties just set those flags or force a full
 * redraw. Loaded and Unloaded attach and detach the timer, data-context and alarm-gadget handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using CommunityToolkit.Diagnostics;
using vsmPanel.Base;
using vsmPanel.Core;
using vsmPanel.Data;
using vsmPanel.Data.Ppm;
using vsmPanel.Dom;
using vsmPanel.Lib.Controls.Wpf;
using vsmPanel.PresentationBinding;
using vsmPanel.Presentation.Controls.Ppm;
using Brush = System.Windows.Media.Brush;
using Brushes = System.Windows.Media.Brushes;

namespace vsmPanel.Presentation.Controls;

/// <summary>
/// Declares three named template parts that OnApplyTemplate looks up by these names. A part that
/// the template lacks leaves its host field null, and the render methods that need it return
/// without drawing.
/// </summary>
[TemplatePart(Name = PpmTemplateName, Type = typeof(DrawingVisualHost))]
[TemplatePart(Name = HeaderTemplateName, Type = typeof(DrawingVisualHost))]
[TemplatePart(Name = FooterTemplateName, Type = typeof(DrawingVisualHost))]
public class PeakProgrammeMeter : Control
{
#region Static

    /// <summary>
    /// Sets the size of the header and footer alarm dots; the dot radius is the smaller of half the
    /// host height and a third of this value (5). When no label fits, mono thick tickmarks also run
    /// this far beyond the scale rectangle.
    /// </summary>
    private const double AlarmButtonDiameter = 15;

    /// <summary>
    /// Is static, so any number of meters share one PrecisionTimer subscription, and each tick
    /// produces one value snapshot that every handler reads.
    /// </summary>
    private static class PpmTimer
    {
        /// <summary>
        /// Wraps the dictionary of all PPM values, keyed by gadget RSN, that was taken when the
        /// tick fired. Handlers query it per gadget instead of calling the dispatcher themselves.
        /// </summary>
        public class PpmTimerTickEventArgs(Dictionary<ulong, PpmValue> ppmValues) : EventArgs
        {
            private readonly int _currentTicks = Time.TickCount;

            /// <summary>
            /// Returns the level in dB, or NaN when the gadget has no entry or its value is older
            /// than duration. Callers use NaN to tell "no current data" apart from a real level.
            /// </summary>
            public double GetPpmValue(ulong gadgetRsn, TimeSpan duration)
            {
                if (ppmValues.TryGetValue(gadgetRsn, out PpmValue? value))
                {
                    // Measures a value's age as the dispatcher's Elapsed minus the value's
                    // Timestamp. For example, with a 500 ms window, a value stamped 600 ms ago
                    // counts as stale.
                    if (Kernel.Instance.PpmDataDispatcher.Elapsed - value.Timestamp <= duration)
                    {
                        // Passes Db values through unchanged and converts every other kind with
                        // ConvertValueToDb.
                        return value.Kind != PpmValueKind.Db ? value.ConvertValueToDb() : value.DbValue;
                    }
                }

                return double.NaN;
            }

            /// <summary>
            /// Returns the correlation reading, with 0 for a missing or stale gadget. RenderHeader
            /// maps 0 to (100 + 0) / 200 = 0.5, so the marker rests at the centre of the track when
            /// there is no data.
            /// </summary>
            public double GetCorrelationValue(ulong gadgetRsn, TimeSpan duration)
            {
                if (!ppmValues.TryGetValue(gadgetRsn, out PpmValue? value))
                {
                    return 0.0;
                }

                if (Kernel.Instance.PpmDataDispatcher.Elapsed - value.Timestamp <= duration)
                {
                    // Uses ScaledValue for non-Db kinds here, where GetPpmValue converts to dB.
                    return value.Kind != PpmValueKind.Db ? value.ScaledValue : value.DbValue;
                }

                return 0.0;
            }
        }

        /// <summary>
        /// Uses custom accessors so that the PrecisionTimer subscription exists only while at least
        /// one handler is attached. With two loaded meters there is one subscription, and after
        /// both unload there is none.
        /// </summary>
        public static event EventHandler<PpmTimerTickEventArgs> Tick
        {
            add
            {
                // Subscribes only on the change from zero handlers to one, so PrecisionTimer_Tick
                // is never attached twice.
                if (InternalTick == null)
                {
                    PrecisionTimer.Tick += PrecisionTimer_Tick;
                }

                InternalTick += value;
            }
            remove
            {
                // Removes the handler before the null check, so removing the last handler is what
                // drops the timer subscription.
                InternalTick -= value;
                if (InternalTick == null)
                {
                    PrecisionTimer.Tick -= PrecisionTimer_Tick;
                }
            }
        }

        private static event EventHandler<PpmTimerTickEventArgs>? InternalTick;

        private static void OnTick(PpmTimerTickEventArgs e)
        {
            // Passes a null sender because the event is static and has no owning instance.
            InternalTick?.Invoke(null, e);
        }

        private static void PrecisionTimer_Tick(object? sender, EventArgs e)
        {
            // Fetches GetAllPpmValues once per tick, and every subscribed meter receives that same
            // dictionary.
            OnTick(new PpmTimerTickEventArgs(Kernel.Instance.PpmDataDispatcher.GetAllPpmValues()));
        }
    }

    /// <summary>
    /// Holds the level the bar shows. It follows LeftDb directly, or through an animation when
    /// IsSmoothing is set, and falls on its own when HasReturnTime is set. It defaults to
    /// double.MinValue.
    /// </summary>
    public static readonly DependencyProperty LeftVisualDbProperty =
        DependencyProperty.Register("LeftVisualDb", typeof(double), typeof(PeakProgrammeMeter),
                                    new FrameworkPropertyMetadata(double.MinValue, LeftVisualDbPropertyChanged));

    /// <summary>
    /// Mirrors LeftVisualDb for the right channel.
    /// </summary>
    public static readonly DependencyProperty RightVisualDbProperty =
        DependencyProperty.Register("RightVisualDb", typeof(double), typeof(PeakProgrammeMeter),
                                    new FrameworkPropertyMetadata(double.MinValue, RightVisualDbPropertyChanged));

    /// <summary>
    /// Identifies the gadget feeding the left bar; 0 means none, and OnTimerTick skips a channel
    /// with 0. Clearing it while loaded drops LeftDb to double.MinValue. Changes also trigger a
    /// scale redraw through OnPropertyChanged, because tickmark placement depends on which channels
    /// exist.
    /// </summary>
    public static readonly DependencyProperty LeftPpmGadgetRsnProperty =
        DependencyProperty.Register("LeftPpmGadgetRsn", typeof(ulong), typeof(PeakProgrammeMeter),
                                    new FrameworkPropertyMetadata(0UL, (obj, e) =>
                                    {
                                        var ppm = (PeakProgrammeMeter)obj;
                                        // Resets only while loaded; before loading, there is no
                                        // bar to clear.
                                        if ((ulong)e.NewValue == 0 && ppm.IsLoaded)
                                        {
                                            ppm.LeftDb = double.MinValue;
                                        }
                                    }));

    /// <summary>
    /// Mirrors LeftPpmGadgetRsn for the right channel.
    /// </summary>
    public static readonly DependencyProperty RightPpmGadgetRsnProperty =
        DependencyProperty.Register("RightPpmGadgetRsn", typeof(ulong), typeof(PeakProgrammeMeter),
                                    new FrameworkPropertyMetadata(0UL, (obj, e) =>
                                    {
                                        var ppm = (PeakProgrammeMeter)obj;
                                        if ((ulong)e.NewValue == 0 && ppm.IsLoaded)
                                        {
                                            ppm.RightDb = double.MinValue;
                                        }
                                    }));

    /// <summary>
    /// Looks up the old and new gadgets from Kernel.Instance.Gadgets and moves the Refresh
    /// subscription from one to the other. This means only the current alarm gadget redraws the
    /// header and footer.
    /// </summary>
    public static readonly DependencyProperty LeftAlarmGadgetRsnProperty =
        DependencyProperty.Register("LeftAlarmGadgetRsn", typeof(ulong), typeof(PeakProgrammeMeter),
                                    new FrameworkPropertyMetadata(0UL, (sender, e) =>
                                    {
                                        // Can yield null, which OnLeftAlarmGadgetChanged treats as
                                        // no gadget.
                                        Gadget oldGadget = Kernel.Instance.Gadgets[(ulong)e.OldValue];
                                        Gadget newGadget = Kernel.Instance.Gadgets[(ulong)e.NewValue];
                                        ((PeakProgrammeMeter)sender).OnLeftAlarmGadgetChanged(oldGadget, newGadget);
                                    }));

    /// <summary>
    /// Mirrors LeftAlarmGadgetRsn for the right overrange/silence alarm.
    /// </summary>
    public static readonly DependencyProperty RightAlarmGadgetRsnProperty =
        DependencyProperty.Register("RightAlarmGadgetRsn", typeof(ulong), typeof(PeakProgrammeMeter),
                                    new FrameworkPropertyMetadata(0UL, (sender, e) =>
                                    {
                                        Gadget oldGadget = Kernel.Instance.Gadgets[(ulong)e.OldValue];
                                        Gadget newGadget = Kernel.Instance.Gadgets[(ulong)e.NewValue];
                                        ((PeakProgrammeMeter)sender).OnRightAlarmGadgetChanged(oldGadget, newGadget);
                                    }));

    /// <summary>
    /// Has no change callback; OnPropertyChanged redraws on a change. OnTimerTick reads the
    /// correlation only when this is non-zero, and RenderHeader draws the correlation bar only
    /// then.
    /// </summary>
    public static readonly DependencyProperty CorrelationGadgetRsnProperty =
        DependencyProperty.Register("CorrelationGadgetRsn", typeof(ulong), typeof(PeakProgrammeMeter),
                                    new FrameworkPropertyMetadata(0UL));

    /// <summary>
    /// Drives the correlation bar's colour: a non-zero alarm value turns it red. Only the header is
    /// redrawn when this changes.
    /// </summary>
    public static readonly DependencyProperty CorrelationAlarmGadgetRsnProperty =
        DependencyProperty.Register("CorrelationAlarmGadgetRsn", typeof(ulong), typeof(PeakProgrammeMeter),
                                    new FrameworkPropertyMetadata(0UL, (sender, e) =>
                                    {
                                        Gadget oldGadget = Kernel.Instance.Gadgets[(ulong)e.OldValue];
                                        Gadget newGadget = Kernel.Instance.Gadgets[(ulong)e.NewValue];
                                        ((PeakProgrammeMeter)sender).OnCorrelationAlarmGadgetChanged(oldGadget, newGadget);
                                    }));

    /// <summary>
    /// Selects animated level changes in the LeftDb and RightDb setters instead of direct
    /// assignment.
    /// </summary>
    public static readonly DependencyProperty IsSmoothingProperty =
        DependencyProperty.Register("IsSmoothing", typeof(bool), typeof(PeakProgrammeMeter),
                                    new FrameworkPropertyMetadata(false, IsSmoothingPropertyChanged));

    /// <summary>
    /// Sets the horizontal inset of the bars and scale. It is coerced into 0..100, so 150 becomes
    /// 100 and -5 becomes 0.
    /// </summary>
    public static readonly DependencyProperty OuterMarginProperty =
        DependencyProperty.Register("OuterMargin", typeof(int), typeof(PeakProgrammeMeter),
                                    new FrameworkPropertyMetadata(10, OuterMarginPropertyChanged, CoerceOuterMarginProperty));

    /// <summary>
    /// Sets the bar width in pixels. It is coerced into 2..100, so 0 becomes 2 and 200 becomes 100.
    /// </summary>
    public static readonly DependencyProperty DefaultBarWidthProperty =
        DependencyProperty.Register("DefaultBarWidth", typeof(int), typeof(PeakProgrammeMeter),
                                    new FrameworkPropertyMetadata(16, DefaultBarWidthPropertyChanged, CoerceDefaultBarWidthProperty));

    /// <summary>
    /// Toggles the correlation bar in the header; a change redraws only the header.
    /// </summary>
    public static readonly DependencyProperty IsCorrelationMeterVisibleProperty =
        DependencyProperty.Register("IsCorrelationMeterVisible", typeof(bool), typeof(PeakProgrammeMeter),
                                    new FrameworkPropertyMetadata(true, IsCorrelationMeterVisiblePropertyChanged));

    /// <summary>
    /// Toggles the overrange dots and label in the header; the header is hidden only when this and
    /// IsCorrelationMeterVisible are both false.
    /// </summary>
    public static readonly DependencyProperty IsOverrangeVisibleProperty =
        DependencyProperty.Register("IsOverrangeVisible", typeof(bool), typeof(PeakProgrammeMeter),
                                    new FrameworkPropertyMetadata(true, IsOverrangeVisiblePropertyChanged));

    /// <summary>
    /// Toggles the silence dots and label in the footer; a change redraws only the footer.
    /// </summary>
    public static readonly DependencyProperty IsSilenceVisibleProperty =
        DependencyProperty.Register("IsSilenceVisible", typeof(bool), typeof(PeakProgrammeMeter),
                                    new FrameworkPropertyMetadata(true, IsSilenceVisiblePropertyChanged));

    /// <summary>
    /// Caps the width of the scale rectangle; RenderScale narrows it equally on both sides. The
    /// default of int.MaxValue never narrows.
    /// </summary>
    public static readonly DependencyProperty MaximumScaleWidthProperty =
        DependencyProperty.Register("MaximumScaleWidth", typeof(int), typeof(PeakProgrammeMeter),
                                    new FrameworkPropertyMetadata(int.MaxValue, MaximumScaleWidthPropertyChanged));

    /// <summary>
    /// Sets the colour of bar segments above the upper threshold. Changing it marks both bars
    /// dirty, so the next Render repaints them.
    /// </summary>
    public static readonly DependencyProperty TopBarBrushProperty =
        DependencyProperty.Register("TopBarBrush", typeof(Brush), typeof(PeakProgrammeMeter),
                                    new FrameworkPropertyMetadata(Brushes.Red, TopBarBrushPropertyChanged));

    /// <summary>
    /// Sets the colour between the two colour thresholds.
    /// </summary>
    public static readonly DependencyProperty MiddleBarBrushProperty =
        DependencyProperty.Register("MiddleBarBrush", typeof(Brush), typeof(PeakProgrammeMeter),
                                    new FrameworkPropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 154, 204, 0)),
                                                                  MiddleBarBrushPropertyChanged));

    /// <summary>
    /// Sets the colour below the lower threshold.
    /// </summary>
    public static readonly DependencyProperty BottomBarBrushProperty =
        DependencyProperty.Register("BottomBarBrush", typeof(Brush), typeof(PeakProgrammeMeter),
                                    new FrameworkPropertyMetadata(Brushes.Gold, BottomBarBrushPropertyChanged));

    public static readonly DependencyProperty PeakBrushProperty =
        DependencyProperty.Register("PeakBrush", typeof(Brush), typeof(PeakProgrammeMeter),
                                    new FrameworkPropertyMetadata(Brushes.Gold, PeakBrushPropertyChanged));

    /// <summary>
    /// Sets an optional dB value for the upper colour boundary. Null or 0 selects the logic's
    /// default; see UpperColorThresholdSegment. Changes only mark the bars dirty, and the next
    /// timer tick repaints them.
    /// </summary>
    public static readonly DependencyProperty UpperColorThresholdProperty =
        DependencyProperty.Register("UpperColorThreshold", typeof(int?), typeof(PeakProgrammeMeter),
                                    new FrameworkPropertyMetadata(null, (obj, e) =>
                                    {
                                        var ppm = (PeakProgrammeMeter)obj;
                                        if (ppm.IsLoaded)
                                        {
                                            ppm._isLeftBarDirty = true;
                                            ppm._isRightBarDirty = true;
                                        }
                                    }));

    /// <summary>
    /// Sets the lower counterpart of UpperColorThreshold, with the same null and 0 fallback to the
    /// logic's default.
    /// </summary>
    public static readonly DependencyProperty LowerColorThresholdProperty =
        DependencyProperty.Register("LowerColorThreshold", typeof(int?), typeof(PeakProgrammeMeter),
                                    new FrameworkPropertyMetadata(null, (obj, e) =>
                                    {
                                        var ppm = (PeakProgrammeMeter)obj;
                                        if (ppm.IsLoaded)
                                        {
                                            ppm._isLeftBarDirty = true;
                                            ppm._isRightBarDirty = true;
                                        }
                                    }));

    /// <summary>
    /// Holds a dB amount that OnTimerTick adds to each valid incoming level before it reaches
    /// LeftDb/RightDb; NaN readings are not offset.
    /// </summary>
    public static readonly DependencyProperty DbOffsetProperty =
        DependencyProperty.Register("DbOffset", typeof(int), typeof(PeakProgrammeMeter),
                                    new FrameworkPropertyMetadata(0));

    /// <summary>
    /// Swaps the scale logic, which defines the dB range, segments, labels and colour defaults. Any
    /// value outside the five named types falls back to DigitalPpmLogic.
    /// </summary>
    public static readonly DependencyProperty LogicTypeProperty =
        DependencyProperty.Register("LogicType", typeof(LogicType), typeof(PeakProgrammeMeter),
                                    new FrameworkPropertyMetadata(LogicType.Digital, (obj, e) =>
                                    {
                                        var ppm = (PeakProgrammeMeter)obj;
                                        var newValue = (LogicType)e.NewValue;
                                        // A new logic object replaces the old one with the segment
                                        // count derived from Segments. For Continuous and Automatic
                                        // this passes 0 and leaves the choice to the logic class.
                                        PpmLogic ppmLogic = newValue switch
                                        {
                                            LogicType.Aes => new AesPpmLogic(GetSegmentCount(ppm)),
                                            LogicType.Din => new DinPpmLogic(GetSegmentCount(ppm)),
                                            LogicType.Bbc => new BbcPpmLogic(GetSegmentCount(ppm)),
                                            LogicType.Nordic => new NordicPpmLogic(GetSegmentCount(ppm)),
                                            LogicType.Cbc => new CbcPpmLogic(GetSegmentCount(ppm)),
                                            _ => new DigitalPpmLogic(GetSegmentCount(ppm))
                                        };
                                        // Stores the new logic before the IsLoaded check, so a
                                        // meter configured before loading starts with it; only the
                                        // redraw waits for loading.
                                        ppm._ppmLogic = ppmLogic;

                                        if (!ppm.IsLoaded)
                                        {
                                            return;
                                        }

                                        ppm._isRenderScaleRequired = true;
                                        ppm.Render();
                                    }));

    /// <summary>
    /// Selects discrete or continuous bars through _segments and sets the segment count on the
    /// current logic. 53 and 26 are fixed counts; every other value calls ResetSegmentCount.
    /// </summary>
    public static readonly DependencyProperty SegmentsProperty =
        DependencyProperty.Register("Segments", typeof(LogicSegments), typeof(PeakProgrammeMeter),
                                    new FrameworkPropertyMetadata(LogicSegments.Automatic, (obj, e) =>
                                    {
                                        var peakProgrammeMeter = (PeakProgrammeMeter)obj;
                                        // Caches the value in _segments, which RenderBars and
                                        // GetSegmentY read instead of the dependency property.
                                        peakProgrammeMeter._segments = (LogicSegments)e.NewValue;
                                        switch (peakProgrammeMeter._segments)
                                        {
                                            case LogicSegments.Segments53:
                                                peakProgrammeMeter._ppmLogic.UpdateSegmentCount(53);
                                                break;
                                            case LogicSegments.Segments26:
                                                peakProgrammeMeter._ppmLogic.UpdateSegmentCount(26);
                                                break;
                                            case LogicSegments.Continuous:
                                            case LogicSegments.Automatic:
                                            default:
                                                peakProgrammeMeter._ppmLogic.ResetSegmentCount();
                                                break;
                                        }

                                        if (peakProgrammeMeter.IsLoaded)
                                        {
                                            peakProgrammeMeter._isRenderScaleRequired = true;
                                            peakProgrammeMeter.Render();
                                        }
                                    }));

    /// <summary>
    /// Chooses which channels are drawn. A requested single side without a gadget falls back to the
    /// other side: asking for Left while LeftPpmGadgetRsn is 0 stores Right in _stereo.
    /// </summary>
    public static readonly DependencyProperty StereoProperty =
        DependencyProperty.Register("Stereo", typeof(LogicStereoType), typeof(PeakProgrammeMeter),
                                    new FrameworkPropertyMetadata(LogicStereoType.Mono, (obj, e) =>
                                    {
                                        var peakProgrammeMeter = (PeakProgrammeMeter)obj;
                                        var logicStereoType = (LogicStereoType)e.NewValue;
                                        // Compares with the stored _stereo rather than the
                                        // property's old value, because a fallback can leave the
                                        // two different. The fallback is checked only when Stereo
                                        // is set, not when a gadget RSN changes later.
                                        if (logicStereoType != peakProgrammeMeter._stereo)
                                        {
                                            peakProgrammeMeter._stereo = logicStereoType;
                                            switch (logicStereoType)
                                            {
                                                case LogicStereoType.Left:
                                                    if (peakProgrammeMeter.LeftPpmGadgetRsn == 0L)
                                                    {
                                                        peakProgrammeMeter._stereo = LogicStereoType.Right;
                                                    }

                                                    break;
                                                case LogicStereoType.Right:
                                                    if (peakProgrammeMeter.RightPpmGadgetRsn == 0L)
                                                    {
                                                        peakProgrammeMeter._stereo = LogicStereoType.Left;
                                                    }

                                                    break;
                                            }
                                        }

                                        if (peakProgrammeMeter.IsLoaded)
                                        {
                                            peakProgrammeMeter._isRenderScaleRequired = true;
                                            peakProgrammeMeter.Render();
                                        }
                                    }));

    /// <summary>
    /// Sets the peak hold time in milliseconds, mirrored into _hold for OnTimerTick. With the
    /// default -1, the hold comparison is always true, so the peak starts decaying at once.
    /// </summary>
    public static readonly DependencyProperty HoldProperty =
        DependencyProperty.Register("Hold", typeof(int), typeof(PeakProgrammeMeter),
                                    new FrameworkPropertyMetadata(-1,
                                                                  (obj, e) =>
                                                                      ((PeakProgrammeMeter)obj)._hold = (int)e.NewValue));

    /// <summary>
    /// Sets the decay parameter, mirrored into _decay and passed unchanged to the logic's
    /// CalculateFallRate.
    /// </summary>
    public static readonly DependencyProperty DecayProperty =
        DependencyProperty.Register("Decay", typeof(int), typeof(PeakProgrammeMeter),
                                    new FrameworkPropertyMetadata(-1,
                                                                  (obj, e) =>
                                                                      ((PeakProgrammeMeter)obj)._decay = (int)e.NewValue));

    static PeakProgrammeMeter()
    {
        // Overrides the default style key so the control picks up the theme style keyed on its own
        // type, which supplies the template and its PART_ elements.
        DefaultStyleKeyProperty.OverrideMetadata(typeof(PeakProgrammeMeter),
                                                 new FrameworkPropertyMetadata(typeof(PeakProgrammeMeter)));
    }
#endregion

    /// <summary>
    /// Names the template part that hosts the scale drawing and both bar visuals.
    /// </summary>
    private const string PpmTemplateName = "PART_PpmVisualHost";
    private const string HeaderTemplateName = "PART_HeaderVisualHost";
    private const string FooterTemplateName = "PART_FooterVisualHost";

    /// <summary>
    /// Holds the template hosts found in OnApplyTemplate; each is null until a template with that
    /// part is applied.
    /// </summary>
    private DrawingVisualHost? _ppmVisualHost;
    private DrawingVisualHost? _headerVisualHost;
    private DrawingVisualHost? _footerVisualHost;

    /// <summary>
    /// Holds the scale drawing in _ppmVisual's own content and the two bar visuals as its children;
    /// the header and footer visuals belong to their own hosts.
    /// </summary>
    private DrawingVisual? _ppmVisual;
    private DrawingVisual? _leftBarVisual;
    private DrawingVisual? _rightBarVisual;
    private DrawingVisual? _headerVisual;
    private DrawingVisual? _footerVisual;

    /// <summary>
    /// Holds the active scale logic, replaced by LogicType and updated by Segments. Every
    /// dB-to-segment mapping and range limit comes from it.
    /// </summary>
    private PpmLogic _ppmLogic;

    /// <summary>
    /// Holds the most recent actual levels (after DbOffset) and the correlation, as distinct from
    /// the displayed LeftVisualDb/RightVisualDb.
    /// </summary>
    private double _leftDb;
    private double _rightDb;
    private double _correlationValue;

    private LogicSegments _segments;
    private LogicStereoType _stereo;

    /// <summary>
    /// Records the time of the previous return-time step. OnLoaded resets it so the first fall
    /// after loading uses a short interval, not the time spent unloaded.
    /// </summary>
    private DateTime _lastTick;

    /// <summary>
    /// Is set when a level is shown directly. Because OnTimerTick sets levels before the
    /// return-time step, this flag stops that same tick's step from lowering a level that has just
    /// risen; the step then clears it.
    /// </summary>
    private bool _holdRightDb;
    private bool _holdLeftDb;
    /// <summary>
    /// Requests a scale redraw. Layout, logic and gadget changes set it, and RenderScale clears it
    /// first thing, even when it then returns without drawing.
    /// </summary>
    private bool _isRenderScaleRequired;

    /// <summary>
    /// Holds the upper and lower colour thresholds as segment indices. A segment's colour index is
    /// the number of thresholds at or above which it lies; with {10, 30}, segment 5 gets 0, 10 gets
    /// 1 and 30 gets 2.
    /// </summary>
    private readonly int[] _colorThresholdSegments = new int[2];

    /// <summary>
    /// Holds the Top, Middle and Bottom brushes in that order, indexed by the count from
    /// _colorThresholdSegments; RenderBars refills it each time.
    /// </summary>
    private readonly Brush[] _colors = new Brush[3];

    /// <summary>
    /// Holds the peak level per channel. It is raised in the LeftDb/RightDb setters and decayed in
    /// OnTimerTick. The timestamps record when each peak was last raised and are the base for the
    /// hold and decay timing.
    /// </summary>
    private double _leftPeakDb = double.MinValue;
    private double _rightPeakDb = double.MinValue;
    private DateTime _leftTimeStamp = DateTime.MinValue;
    private DateTime _rightTimeStamp = DateTime.MinValue;

    /// <summary>
    /// Is scratch storage reused by OnTimerTick for several elapsed-time calculations within one
    /// tick.
    /// </summary>
    private TimeSpan _timeDelta = TimeSpan.MinValue;

    /// <summary>
    /// Holds the segment index of each visual level. -1 means no level yet, and RenderBars skips
    /// the channel. OnTimerTick writes int.MinValue for stale data, and RenderSingleBar draws
    /// nothing for any negative index.
    /// </summary>
    private int _leftVisualSegmentIndex = -1;
    private int _rightVisualSegmentIndex = -1;

    private int _hold = -1;
    private int _decay = -1;

    /// <summary>
    /// Start as true so the first Render after loading paints both bars.
    /// </summary>
    private bool _isLeftBarDirty = true;
    private bool _isRightBarDirty = true;

    /// <summary>
    /// Sets the rate, in dB per second, at which the visual level falls when HasReturnTime is set.
    /// For a 50 ms tick, the fall is 0.05 × ~11.76 ≈ 0.59 dB.
    /// </summary>
    public double ReturnSpeed { get; set; } = 11.764705882352942;

    public PeakProgrammeMeter()
    {
        // Starts with a 53-segment digital logic, matching the default LogicType of Digital, until
        // LogicType or Segments replace or adjust it.
        _ppmLogic = new DigitalPpmLogic(53);

        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }

    public double LeftVisualDb
    {
        get => (double)GetValue(LeftVisualDbProperty);
        set => SetValue(LeftVisualDbProperty, value);
    }

    /// <summary>
    /// Maps the new visual dB to a segment through the current logic and marks the left bar dirty.
    /// While smoothing, this runs for every animation frame.
    /// </summary>
    private static void LeftVisualDbPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
        var ppm = (PeakProgrammeMeter)obj;
        var index = ppm._ppmLogic.SegmentFromDb((double)e.NewValue);
        ppm._isLeftBarDirty = true;
        ppm._leftVisualSegmentIndex = index;
    }

    public double RightVisualDb
    {
        get => (double)GetValue(RightVisualDbProperty);
        set => SetValue(RightVisualDbProperty, value);
    }

    private static void RightVisualDbPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
        var ppm = (PeakProgrammeMeter)obj;
        var index = ppm._ppmLogic.SegmentFromDb((double)e.NewValue);
        ppm._isRightBarDirty = true;
        ppm._rightVisualSegmentIndex = index;
    }

    public ulong LeftPpmGadgetRsn
    {
        get => (ulong)GetValue(LeftPpmGadgetRsnProperty);
        set => SetValue(LeftPpmGadgetRsnProperty, value);
    }

    public ulong RightPpmGadgetRsn
    {
        get => (ulong)GetValue(RightPpmGadgetRsnProperty);
        set => SetValue(RightPpmGadgetRsnProperty, value);
    }

    public ulong LeftAlarmGadgetRsn
    {
        get => (ulong)GetValue(LeftAlarmGadgetRsnProperty);
        set => SetValue(LeftAlarmGadgetRsnProperty, value);
    }

    /// <summary>
    /// Redraws both the header and the footer, because the left alarm gadget shows in both. It then
    /// moves the Refresh handler so only the current gadget triggers redraws.
    /// </summary>
    private void OnLeftAlarmGadgetChanged(Gadget? oldGadget, Gadget? newGadget)
    {
        RenderHeader();
        RenderFooter();

        if (oldGadget != null)
        {
            oldGadget.Refresh -= AlarmGadget_Refresh;
        }

        if (newGadget != null)
        {
            newGadget.Refresh += AlarmGadget_Refresh;
        }
    }

    public ulong RightAlarmGadgetRsn
    {
        get => (ulong)GetValue(RightAlarmGadgetRsnProperty);
        set => SetValue(RightAlarmGadgetRsnProperty, value);
    }

    /// <summary>
    /// Mirrors OnLeftAlarmGadgetChanged for the right alarm gadget.
    /// </summary>
    private void OnRightAlarmGadgetChanged(Gadget? oldGadget, Gadget? newGadget)
    {
        RenderHeader();
        RenderFooter();

        if (oldGadget != null)
        {
            oldGadget.Refresh -= AlarmGadget_Refresh;
        }

        if (newGadget != null)
        {
            newGadget.Refresh += AlarmGadget_Refresh;
        }
    }

    public ulong CorrelationGadgetRsn
    {
        get => (ulong)GetValue(CorrelationGadgetRsnProperty);
        set => SetValue(CorrelationGadgetRsnProperty, value);
    }

    public ulong CorrelationAlarmGadgetRsn
    {
        get => (ulong)GetValue(CorrelationAlarmGadgetRsnProperty);
        set => SetValue(CorrelationAlarmGadgetRsnProperty, value);
    }

    /// <summary>
    /// Redraws only the header, where the correlation bar is the only place that uses this gadget.
    /// </summary>
    private void OnCorrelationAlarmGadgetChanged(Gadget? oldGadget, Gadget? newGadget)
    {
        RenderHeader();

        if (oldGadget != null)
        {
            oldGadget.Refresh -= AlarmGadget_Refresh;
        }

        if (newGadget != null)
        {
            newGadget.Refresh += AlarmGadget_Refresh;
        }
    }

    public bool IsSmoothing
    {
        get => (bool)GetValue(IsSmoothingProperty);
        set => SetValue(IsSmoothingProperty, value);
    }

    /// <summary>
    /// Does nothing when smoothing is turned on; the next level change starts an animation. Turning
    /// it off snaps both bars to the actual levels.
    /// </summary>
    private static void IsSmoothingPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
        var ppm = (PeakProgrammeMeter)obj;
        if ((bool)e.NewValue)
        {
            return;
        }

        // Passing null to BeginAnimation removes any running animation, so the local values set
        // next become visible at once.
        ppm.BeginAnimation(LeftVisualDbProperty, null);
        ppm.BeginAnimation(RightVisualDbProperty, null);

        ppm.LeftVisualDb = ppm.LeftDb;
        ppm.RightVisualDb = ppm.RightDb;
    }

    public int OuterMargin
    {
        get => (int)GetValue(OuterMarginProperty);
        set => SetValue(OuterMarginProperty, value);
    }

    private static void OuterMarginPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
        var ppm = (PeakProgrammeMeter)obj;
        if (!ppm.IsLoaded)
        {
            return;
        }

        ppm._isRenderScaleRequired = true;
        ppm.Render();
    }

    private static object CoerceOuterMarginProperty(DependencyObject obj, object value)
    {
        // Clamps to 0..100; see OuterMarginProperty.
        return Math.Min(Math.Max((int)value, 0), 100);
    }

    public int DefaultBarWidth
    {
        get => (int)GetValue(DefaultBarWidthProperty);
        set => SetValue(DefaultBarWidthProperty, value);
    }

    private static void DefaultBarWidthPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
        var ppm = (PeakProgrammeMeter)obj;
        if (!ppm.IsLoaded)
        {
            return;
        }

        ppm._isRenderScaleRequired = true;
        ppm.Render();
    }

    private static object CoerceDefaultBarWidthProperty(DependencyObject obj, object value)
    {
        // Clamps to 2..100, so a bar always has a visible width.
        return Math.Max(Math.Min((int)value, 100), 2);
    }

    public bool IsCorrelationMeterVisible
    {
        get => (bool)GetValue(IsCorrelationMeterVisibleProperty);
        set => SetValue(IsCorrelationMeterVisibleProperty, value);
    }

    private static void IsCorrelationMeterVisiblePropertyChanged(DependencyObject obj,
                                                                 DependencyPropertyChangedEventArgs e)
    {
        ((PeakProgrammeMeter)obj).RenderHeader();
    }

    public bool IsOverrangeVisible
    {
        get => (bool)GetValue(IsOverrangeVisibleProperty);
        set => SetValue(IsOverrangeVisibleProperty, value);
    }

    private static void IsOverrangeVisiblePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
        ((PeakProgrammeMeter)obj).RenderHeader();
    }

    public bool IsSilenceVisible
    {
        get => (bool)GetValue(IsSilenceVisibleProperty);
        set => SetValue(IsSilenceVisibleProperty, value);
    }

    private static void IsSilenceVisiblePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
        ((PeakProgrammeMeter)obj).RenderFooter();
    }

    public int MaximumScaleWidth
    {
        get => (int)GetValue(MaximumScaleWidthProperty);
        set => SetValue(MaximumScaleWidthProperty, value);
    }

    private static void MaximumScaleWidthPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
        var ppm = (PeakProgrammeMeter)obj;
        if (!ppm.IsLoaded)
        {
            return;
        }

        ppm._isRenderScaleRequired = true;
        ppm.Render();
    }

    public Brush TopBarBrush
    {
        get => (Brush)GetValue(TopBarBrushProperty);
        set => SetValue(TopBarBrushProperty, value);
    }

    private static void TopBarBrushPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
        var ppm = (PeakProgrammeMeter)obj;
        ppm._isLeftBarDirty = true;
        ppm._isRightBarDirty = true;
    }

    public Brush MiddleBarBrush
    {
        get => (Brush)GetValue(MiddleBarBrushProperty);
        set => SetValue(MiddleBarBrushProperty, value);
    }

    private static void MiddleBarBrushPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
        var ppm = (PeakProgrammeMeter)obj;
        ppm._isLeftBarDirty = true;
        ppm._isRightBarDirty = true;
    }

    public Brush BottomBarBrush
    {
        get => (Brush)GetValue(BottomBarBrushProperty);
        set => SetValue(BottomBarBrushProperty, value);
    }

    private static void BottomBarBrushPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
        var ppm = (PeakProgrammeMeter)obj;
        ppm._isLeftBarDirty = true;
        ppm._isRightBarDirty = true;
    }

    public Brush PeakBrush
    {
        get => (Brush)GetValue(PeakBrushProperty);
        set => SetValue(PeakBrushProperty, value);
    }

    private static void PeakBrushPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
        var ppm = (PeakProgrammeMeter)obj;
        ppm._isLeftBarDirty = true;
        ppm._isRightBarDirty = true;
    }

    public int? UpperColorThreshold
    {
        get => (int?)GetValue(UpperColorThresholdProperty);
        set => SetValue(UpperColorThresholdProperty, value);
    }

    public int? LowerColorThreshold
    {
        get => (int?)GetValue(LowerColorThresholdProperty);
        set => SetValue(LowerColorThresholdProperty, value);
    }

    public int DbOffset
    {
        get => (int)GetValue(DbOffsetProperty);
        set => SetValue(DbOffsetProperty, value);
    }

    public LogicType LogicType
    {
        get => (LogicType)GetValue(LogicTypeProperty);
        set => SetValue(LogicTypeProperty, value);
    }

    public LogicSegments Segments
    {
        get => (LogicSegments)GetValue(SegmentsProperty);
        set => SetValue(SegmentsProperty, value);
    }

    public LogicStereoType Stereo
    {
        get => (LogicStereoType)GetValue(StereoProperty);
        set => SetValue(StereoProperty, value);
    }

    public int Hold
    {
        get => (int)GetValue(HoldProperty);
        set => SetValue(HoldProperty, value);
    }

    public int Decay
    {
        get => (int)GetValue(DecayProperty);
        set => SetValue(DecayProperty, value);
    }

    public bool HasReturnTime { get; set; }

    /// <summary>
    /// Is null when DataContext is not a PpmPageItemProxy. RenderScale, RenderHeader and
    /// RenderFooter then draw nothing, since the tickmark, label and header sizes come from it.
    /// </summary>
    private PpmPageItemProxy? ProxyObject => DataContext as PpmPageItemProxy;

    /// <summary>
    /// Stores the actual left level and drives the displayed level. The peak is raised only when
    /// the value is at least both the current peak and the previous level, and the raise restarts
    /// the hold timer.
    /// </summary>
    private double LeftDb
    {
        get => _leftDb;
        set
        {
            if (value >= _leftPeakDb && value >= _leftDb)
            {
                _leftPeakDb = value;
                _leftTimeStamp = DateTime.Now;
            }

            _leftDb = value;
            if (IsSmoothing)
            {
                // Clamps the start into the logic's MinDb..MaxDb range, so the initial
                // double.MinValue does not produce an enormous distance and duration.
                var start = ClampDb(LeftVisualDb);
                // Derives the animation duration from the dB distance: four units per dB when
                // rising and 64 when falling. A 10 dB rise therefore gets Duration(40) and a 10 dB
                // fall gets Duration(640), so falls run 16 times slower.
                var duration = value > start ? PresentationUtility.Duration((value - start) * 4) : PresentationUtility.Duration((start - value) * 64);
                var animation = new DoubleAnimation(start, value, duration);
                // Freezes the animation, since it is never modified after creation.
                animation.Freeze();
                BeginAnimation(LeftVisualDbProperty, animation);
            }
            else if (!HasReturnTime || value >= LeftVisualDb)
            {
                LeftVisualDb = value;
                _holdLeftDb = true;
            }
        }
    }

    /// <summary>
    /// Mirrors LeftDb for the right channel; the non-short-circuit &amp; gives the same result as
    /// &amp;&amp;, since both operands are plain comparisons.
    /// </summary>
    private double RightDb
    {
        get => _rightDb;
        set
        {
            if (value >= _rightPeakDb & value >= _rightDb)
            {
                _rightPeakDb = value;
                _rightTimeStamp = DateTime.Now;
            }

            _rightDb = value;
            if (IsSmoothing)
            {
                var start = ClampDb(RightVisualDb);
                var duration = value > start ? PresentationUtility.Duration((value - start) * 4) : PresentationUtility.Duration((start - value) * 64);
                var animation = new DoubleAnimation(start, value, duration);
                animation.Freeze();
                BeginAnimation(RightVisualDbProperty, animation);
            }
            else if (!HasReturnTime || value >= RightVisualDb)
            {
                RightVisualDb = value;
                _holdRightDb = true;
            }
        }
    }

    /// <summary>
    /// Uses UpperColorThreshold only when it is set, non-zero and not below LowerColorThreshold. It
    /// is clamped into the logic's visual range and mapped to a segment; otherwise the logic's
    /// default Item1 applies. A null lower threshold makes the comparison false, so upper -5 with
    /// lower null uses -5, while upper -30 with lower -20 falls back.
    /// </summary>
    private int UpperColorThresholdSegment => UpperColorThreshold.HasValue && UpperColorThreshold != 0 &&
                                              !(UpperColorThreshold < LowerColorThreshold) ? _ppmLogic.SegmentFromVisualValue(Math.Min(Math.Max(_ppmLogic.VisualMinDb, UpperColorThreshold.Value), _ppmLogic.VisualMaxDb)) :
           _ppmLogic.ColorThresholds.Item1;

    /// <summary>
    /// Applies the same rules to the lower threshold, falling back to Item2 when it is unset, 0, or
    /// above the upper threshold.
    /// </summary>
    private int LowerColorThresholdSegment => LowerColorThreshold.HasValue && LowerColorThreshold != 0 &&
                                              !(LowerColorThreshold > UpperColorThreshold) ?  _ppmLogic.SegmentFromVisualValue(Math.Min(Math.Max(_ppmLogic.VisualMinDb, LowerColorThreshold.Value), _ppmLogic.VisualMaxDb)) :
           _ppmLogic.ColorThresholds.Item2;

    /// <summary>
    /// Gives the staleness window used by GetPpmValue and GetCorrelationValue: the data context's
    /// TimeoutAfter when it is a PpmPageItem, otherwise PpmPageItem.DefaultTimeoutAfter.
    /// </summary>
    private TimeSpan GetPpmValueDuration()
    {
        PpmPageItem? ppmPageItem = DataContext as PpmPageItem;
        return ppmPageItem?.TimeoutAfter ?? PpmPageItem.DefaultTimeoutAfter;
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        // Detaches from the previous host before the lookup, so a reapplied template does not
        // leave a SizeChanged handler on an old host.
        if (_ppmVisualHost != null)
        {
            _ppmVisualHost.SizeChanged -= OnPpmVisualHostSizeChanged;
        }

        _ppmVisualHost = GetTemplateChild(PpmTemplateName) as DrawingVisualHost;
        _headerVisualHost = GetTemplateChild(HeaderTemplateName) as DrawingVisualHost;
        _footerVisualHost = GetTemplateChild(FooterTemplateName) as DrawingVisualHost;

        if (_ppmVisualHost != null)
        {
            // Builds fresh visuals on each template application; the bars are children of the
            // scale visual, so all three share one host.
            _ppmVisual = new DrawingVisual();

            _leftBarVisual = new DrawingVisual();
            _rightBarVisual = new DrawingVisual();

            // Adds the bars as children, which WPF renders on top of the parent's own content, so
            // the bars cover the scale lines.
            _ppmVisual.Children.Add(_leftBarVisual);
            _ppmVisual.Children.Add(_rightBarVisual);

            _ppmVisualHost.VisualChild = _ppmVisual;

            _ppmVisualHost.SizeChanged += OnPpmVisualHostSizeChanged;
        }

        if (_headerVisualHost != null)
        {
            _headerVisual = new DrawingVisual();
            _headerVisualHost.VisualChild = _headerVisual;
        }

        if (_footerVisualHost != null)
        {
            _footerVisual = new DrawingVisual();
            _footerVisualHost.VisualChild = _footerVisual;
        }
    }

    /// <summary>
    /// Treats any host resize as a scale change, because segment height and label positions depend
    /// on the host size.
    /// </summary>
    private void OnPpmVisualHostSizeChanged(object sender, SizeChangedEventArgs e)
    {
        if (!IsLoaded)
        {
            return;
        }

        _isRenderScaleRequired = true;
        Render();
    }

    /// <summary>
    /// Forces a full redraw, scale included, for Foreground changes (pens and text use it) and for
    /// the three gadget RSNs (tickmarks and the correlation bar depend on them). Everything else
    /// returns here, and nothing redraws while unloaded.
    /// </summary>
    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);

        if (e.Property != ForegroundProperty && e.Property != LeftPpmGadgetRsnProperty &&
            e.Property != RightPpmGadgetRsnProperty && e.Property != CorrelationGadgetRsnProperty ||
            !IsLoaded)
        {
            return;
        }

        _isRenderScaleRequired = true;
        Render();
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Resets the return-time clock before the timer starts, so the first tick's delta covers
        // only time since loading.
        _lastTick = DateTime.Now;

        PpmTimer.Tick += OnTimerTick;

        _isRenderScaleRequired = true;
        Render();

        // Is attached on every load and detached on unload, so it never accumulates across
        // reloads.
        DataContextChanged += OnDataContextChanged;
        HookProperties();

        // Detaches before attaching, so a handler already added by an alarm RSN callback before
        // loading is not added twice.
        SetAlarmGadgetHandlers(false);
        SetAlarmGadgetHandlers(true);
    }

    /// <summary>
    /// Moves the PropertyChanged subscription from the old proxy to the new one. A data context
    /// that is not a proxy leaves nothing subscribed.
    /// </summary>
    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (e.OldValue is PpmPageItemProxy itemProxy)
        {
            itemProxy.PropertyChanged -= ProxyObject_PropertyChanged;
        }

        HookProperties();
    }

    private void HookProperties()
    {
        if (ProxyObject != null)
        {
            ProxyObject.PropertyChanged += ProxyObject_PropertyChanged;
        }
    }

    /// <summary>
    /// Only flags the scale; the redraw happens on the next timer tick, when Render sees
    /// _isRenderScaleRequired.
    /// </summary>
    private void ProxyObject_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case "ThinTickmarkSize":
            case "ThickTickmarkSize":
            case "LabelSize":
                _isRenderScaleRequired = true;
                break;
            default:
                return;
        }
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        DataContextChanged -= OnDataContextChanged;
        PpmTimer.Tick -= OnTimerTick;
        SetAlarmGadgetHandlers(false);
    }

    /// <summary>
    /// Attaches or detaches AlarmGadget_Refresh on each of the three alarm gadgets and skips RSNs
    /// with no gadget. If two RSNs name the same gadget, it gets the handler twice.
    /// </summary>
    private void SetAlarmGadgetHandlers(bool attach)
    {
        foreach (var rsn in new[] { LeftAlarmGadgetRsn, RightAlarmGadgetRsn, CorrelationAlarmGadgetRsn })
        {
            Gadget? gadget = Kernel.Instance.Gadgets[rsn];
            if (gadget == null)
            {
                continue;
            }

            if (attach)
            {
                gadget.Refresh += AlarmGadget_Refresh;
            }
            else
            {
                gadget.Refresh -= AlarmGadget_Refresh;
            }
        }
    }

    /// <summary>
    /// Clamps to the logic's signal range; ClampVisualDb below uses its visual range, which the
    /// continuous bar maths works in.
    /// </summary>
    private double ClampDb(double db) => Math.Max(_ppmLogic.MinDb, Math.Min(_ppmLogic.MaxDb, db));
    private double ClampVisualDb(double db) => Math.Max(_ppmLogic.VisualMinDb, Math.Min(_ppmLogic.VisualMaxDb, db));

    /// <summary>
    /// Continuous and Automatic map to 0 here, and the logic's own default count applies.
    /// </summary>
    private static int GetSegmentCount(PeakProgrammeMeter ppm) => ppm.Segments switch
    {
        LogicSegments.Continuous => 0,
        LogicSegments.Segments53 => 53,
        LogicSegments.Segments26 => 26,
        LogicSegments.Automatic => 0,
        _ => 0
    };

    /// <summary>
    /// Runs on every timer tick. The scale is redrawn only on request, the bars only when dirty,
    /// and the header and footer every time. Without a scale visual and host nothing is drawn.
    /// </summary>
    private void Render()
    {
        if (_ppmVisual == null || _ppmVisualHost == null)
        {
            return;
        }

        if (_isRenderScaleRequired)
        {
            RenderScale();
        }

        RenderBars();
        RenderHeader();
        RenderFooter();
    }

    private void RenderScale()
    {
        // Clears the flag before any early return, so a skipped scale stays skipped until
        // something sets the flag again.
        _isRenderScaleRequired = false;

        if (ProxyObject == null || _ppmVisualHost == null)
        {
            return;
        }

        var segmentCount = _ppmLogic.SegmentCount;
        var renderSize = _ppmVisualHost.RenderSize;

        if (renderSize.Width <= 0 || renderSize.Height <= 0)
        {
            return;
        }

        // Splits the host height evenly, so segment 0 is at the top; 530 px with 53 segments gives
        // 10 px per segment.
        var segmentHeight = renderSize.Height / segmentCount;
        var totalHeight = segmentHeight * segmentCount;

        // Places the scale between the two bars and their margins: with width 100, margin 10 and
        // bar 16, it starts at x 27 and is 100 − 32 − 20 − 2 = 46 px wide. Its height is one
        // segment, and the loop moves it down.
        var drawRect = new Rect(OuterMargin + DefaultBarWidth + 1, (renderSize.Height - totalHeight) / 2, Math.Max(0, renderSize.Width - (DefaultBarWidth * 2) - (OuterMargin * 2) - 2), segmentHeight);

        if (MaximumScaleWidth < drawRect.Width)
        {
            // Shrinks both sides by half the excess: width 46 with a maximum of 30 inflates by −8,
            // so x becomes 35 and width 30.
            drawRect.Inflate(-(drawRect.Width - MaximumScaleWidth) / 2, 0);
        }

        // Leaves the previous scale drawing in place when the rectangle is 5 px or narrower,
        // because RenderOpen has not been called yet.
        if (drawRect.Width <= 5)
        {
            return;
        }

        using (DrawingContext dc = _ppmVisual.RenderOpen())
        {
            var proxy = ProxyObject;
            var labels = _ppmLogic.GetLabels();
            // Builds pens from Foreground and the proxy's sizes, so changes to either require a
            // scale redraw.
            var thinTickmarkPen = new Pen(Foreground, proxy.ThinTickmarkSize);
            var thickTickmarkPen = new Pen(Foreground, proxy.ThickTickmarkSize);
            var fontSize = proxy.LabelSize;
            // Sets default tick and label geometry; the fallback below lowers them to 2 and 3.
            var tickmarkLength = 5.0;
            var labelOffset = 9.0;

            var typeface = GetTypeface();
            FormattedText GetFormattedTextLocal(string str) =>
                GetFormattedText(str, typeface, fontSize);

            var lastLabelRect = Rect.Empty;

            var leftPpmGadgetRsn = LeftPpmGadgetRsn;
            var rightPpmGadgetRsn = RightPpmGadgetRsn;

            //A very special place for a very special label.
            var hasSpaceForNegativeLabel = GetFormattedTextLocal("-00").Width < drawRect.Width - labelOffset * 2;
            // Retries at an 8-point font with smaller offsets when "-00" does not fit. If that
            // also fails, no labels are drawn and labelled segments get plain lines instead. The
            // smaller offsets stay in effect either way.
            if (!hasSpaceForNegativeLabel)
            {
                var formattedText = GetFormattedText("-00", typeface, 8);
                labelOffset = 3;
                tickmarkLength = 2;
                hasSpaceForNegativeLabel = formattedText.Width < drawRect.Width - labelOffset * 2;
                if (hasSpaceForNegativeLabel)
                {
                    fontSize = 8;
                }
            }

            // Refills the snapping guidelines on each redraw with the Y of every drawn line, so
            // the lines land on device pixels.
            if (_ppmVisual.YSnappingGuidelines == null)
            {
                _ppmVisual.YSnappingGuidelines = new DoubleCollection(segmentCount);
            }
            else
            {
                _ppmVisual.YSnappingGuidelines.Clear();
            }

            // Walks the segments from the top; drawRect.Y is the top of segment i because it
            // advances by segmentHeight at the end of each pass.
            for (var i = 0; i < segmentCount; i++)
            {
                var label = labels[i];
                if (label != null)
                {
                    // Strips the sign when the logic's labels are not meant to be negative.
                    // Otherwise a bare "0" gets a leading space.
                    if (!_ppmLogic.IsLabelNegative)
                    {
                        label = label.TrimStart('-');
                    }
                    else
                    {
                        if (label == "0")
                        {
                            label = $" {label}";
                        }
                    }

                    // Moves the first labelled line down and the last one up by half the thick
                    // pen, so the line stays inside the visual instead of being cut at its edge.
                    var offset = 0.0;
                    if (i == 0)
                    {
                        offset = proxy.ThickTickmarkSize / 2;
                    }
                    else if (i == segmentCount - 1)
                    {
                        offset = -proxy.ThickTickmarkSize / 2;
                    }

                    if (hasSpaceForNegativeLabel)
                    {
                        var formattedText = GetFormattedTextLocal(label);

                        // Shifts the label box up half a segment, so text centred in it sits on
                        // the tickmark at drawRect.Y.
                        var labelRect = Rect.Offset(drawRect, 0, -drawRect.Height / 2);

                        // In stereo, tick stubs are drawn only on the side of a channel that has a
                        // gadget, and the label is centred between them.
                        if (_stereo == LogicStereoType.Stereo)
                        {
                            if (leftPpmGadgetRsn != 0)
                            {
                                dc.DrawLine(thickTickmarkPen, new Point(drawRect.X, drawRect.Y + offset),
                                            new Point(drawRect.X + labelOffset, drawRect.Y + offset));
                            }

                            if (rightPpmGadgetRsn != 0)
                            {
                                dc.DrawLine(thickTickmarkPen, new Point(drawRect.Right - labelOffset, drawRect.Y + offset),
                                            new Point(drawRect.Right, drawRect.Y + offset));
                            }

                            var pt = new Point(labelRect.X + (labelRect.Width - formattedText.Width) / 2, labelRect.Y + (labelRect.Height - formattedText.Height) / 2);
                            // Trims 5 px from the label height so neighbouring labels may touch
                            // slightly. A label whose box still overlaps the previous drawn label
                            // is skipped.
                            labelRect = new Rect(pt.X, pt.Y, formattedText.Width, Math.Max(formattedText.Height - 5, 0));
                            if (!labelRect.IntersectsWith(lastLabelRect))
                            {
                                dc.DrawText(formattedText, pt);
                                lastLabelRect = labelRect;
                            }
                        }
                        else
                        {
                            // In mono, both stubs appear when either channel has a gadget, and
                            // each label is drawn twice, left and right of the scale. Only the
                            // left box is used for the overlap test.
                            if (leftPpmGadgetRsn != 0 || rightPpmGadgetRsn != 0)
                            {
                                dc.DrawLine(thickTickmarkPen, new Point(drawRect.X - 1, drawRect.Y + offset), new Point(drawRect.X + labelOffset - 1, drawRect.Y + offset));

                                dc.DrawLine(thickTickmarkPen, new Point(drawRect.Right - labelOffset, drawRect.Y + offset),
                                            new Point(drawRect.Right, drawRect.Y + offset));
                            }

                            var point = new Point(labelRect.X - 20, labelRect.Y + (labelRect.Height - formattedText.Height) / 2);
                            var rightLabelPosition = new Point(labelRect.Right + 5, labelRect.Y + (labelRect.Height - formattedText.Height) / 2);

                            labelRect = new Rect(point.X, point.Y, formattedText.Width, Math.Max(formattedText.Height - 5, 0));
                            if (!labelRect.IntersectsWith(lastLabelRect))
                            {
                                dc.DrawText(formattedText, point);
                                dc.DrawText(formattedText, rightLabelPosition);
                                lastLabelRect = labelRect;
                            }
                        }

                        // Adds a guideline at each edge of the thick line.
                        _ppmVisual.YSnappingGuidelines.Add(drawRect.Y - thickTickmarkPen.Thickness / 2);
                        _ppmVisual.YSnappingGuidelines.Add(drawRect.Y + thickTickmarkPen.Thickness / 2);
                    }
                    else
                    {
                        // With no room for labels, the stereo line spans the scale. The mono line
                        // reaches AlarmButtonDiameter beyond each side and leaves a 20 px gap
                        // around the centre.
                        if (_stereo == LogicStereoType.Stereo)
                        {
                            dc.DrawLine(thickTickmarkPen, new Point(drawRect.X, drawRect.Y), new Point(drawRect.Right, drawRect.Y));
                        }
                        else
                        {
                            dc.DrawLine(thickTickmarkPen, new Point(drawRect.X - AlarmButtonDiameter, drawRect.Y), new Point(drawRect.X + drawRect.Width / 2 - 10, drawRect.Y));
                            dc.DrawLine(thickTickmarkPen, new Point(drawRect.Right - drawRect.Width / 2 + 10, drawRect.Y), new Point(drawRect.Right + AlarmButtonDiameter, drawRect.Y));
                        }

                        _ppmVisual.YSnappingGuidelines.Add(drawRect.Y - thickTickmarkPen.Thickness / 2);
                        _ppmVisual.YSnappingGuidelines.Add(drawRect.Y + thickTickmarkPen.Thickness / 2);
                    }
                }
                else if (_ppmLogic.DrawMarkers)
                {
                    if (hasSpaceForNegativeLabel)
                    {
                        if (_stereo == LogicStereoType.Stereo)
                        {
                            if (leftPpmGadgetRsn != 0)
                            {
                                dc.DrawLine(thinTickmarkPen, new Point(drawRect.X, drawRect.Y), new Point(drawRect.X + tickmarkLength, drawRect.Y));
                            }

                            if (rightPpmGadgetRsn != 0)
                            {
                                dc.DrawLine(thinTickmarkPen, new Point(drawRect.Right - tickmarkLength, drawRect.Y), new Point(drawRect.Right, drawRect.Y));
                            }

                            // Adds a single guideline half a pixel below each thin tick.
                            _ppmVisual.YSnappingGuidelines.Add(drawRect.Y + 0.5);
                        }
                        else
                        {
                            if (leftPpmGadgetRsn != 0 || rightPpmGadgetRsn != 0)
                            {
                                dc.DrawLine(thinTickmarkPen, new Point(drawRect.X + labelOffset - tickmarkLength - 1, drawRect.Y),
                                            new Point(drawRect.X + labelOffset - 1, drawRect.Y));

                                dc.DrawLine(thinTickmarkPen, new Point(drawRect.Right - labelOffset, drawRect.Y), new Point(drawRect.Right - labelOffset + tickmarkLength, drawRect.Y));
                            }

                            _ppmVisual.YSnappingGuidelines.Add(drawRect.Y + 0.5);
                        }
                    }
                    else
                    {
                        if (_stereo == LogicStereoType.Stereo)
                        {
                            dc.DrawLine(thinTickmarkPen, new Point(drawRect.X, drawRect.Y), new Point(drawRect.Right, drawRect.Y));
                            _ppmVisual.YSnappingGuidelines.Add(drawRect.Y + 0.5);
                        }
                        else
                        {
                            // Mirrors the thick-line mono layout, but extends 10 px beyond the
                            // scale instead of AlarmButtonDiameter.
                            dc.DrawLine(thinTickmarkPen, new Point(drawRect.X - 10, drawRect.Y), new Point(drawRect.X + drawRect.Width / 2 - 10, drawRect.Y));
                            dc.DrawLine(thinTickmarkPen, new Point(drawRect.Right - drawRect.Width / 2 + 10, drawRect.Y), new Point(drawRect.Right + 10, drawRect.Y));
                            _ppmVisual.YSnappingGuidelines.Add(drawRect.Y + 0.5);
                        }
                    }
                }

                drawRect.Y += segmentHeight;
            }
        }
    }

    /// <summary>
    /// Draws a discrete bar from visualSegment down to segmentCount − 2 plus one peak block. With
    /// 53 segments and visualSegment 40, it fills segments 40..51, which is 12 blocks. Each block
    /// is one pixel shorter than a segment, leaving a gap between blocks.
    /// </summary>
    private void RenderSingleBar(DrawingVisual drawingVisual, Rect meterRect, double peakDbValue, int visualSegment, int segmentCount, double xPos)
    {
        using (DrawingContext drawingContext = drawingVisual.RenderOpen())
        {
            // Returns after RenderOpen, so a negative index or one at the last segment leaves the
            // visual empty, which clears the bar.
            if (visualSegment < 0 || visualSegment >= segmentCount - 1)
            {
                return;
            }
            double segmentHeight = meterRect.Height / segmentCount;
            var colorIndex = 0;
            for (var i = visualSegment; i < segmentCount - 1; i++)
            {
                // Advances the colour index as i crosses each threshold. Because i only increases,
                // the index never needs resetting within the loop.
                while (colorIndex < _colorThresholdSegments.Length && i >= _colorThresholdSegments[colorIndex])
                {
                    colorIndex++;
                }

                drawingContext.DrawRectangle(_colors[colorIndex], null, new Rect(xPos, meterRect.Y + i * segmentHeight, DefaultBarWidth, segmentHeight - 1));
            }

            var peakSegment = _ppmLogic.SegmentFromDb(peakDbValue);
            // Draws the peak only when it sits above the bar's top (a smaller index) and maps to a
            // valid segment.
            if (peakSegment >= visualSegment || peakSegment < 0)
            {
                return;
            }

            var index = 0;
            while (index < _colorThresholdSegments.Length && peakSegment >= _colorThresholdSegments[index])
            {
                index++;
            }

            drawingContext.DrawRectangle(_colors[index], null, new Rect(xPos, meterRect.Y + peakSegment * segmentHeight, DefaultBarWidth, segmentHeight - 1));
        }
    }

    /// <summary>
    /// Draws a continuous bar section by section between the logic's ScaleValues (dB, descending)
    /// and LabelIndices (segment positions). The section containing the level is drawn partly, and
    /// each section below it is drawn in full. A one-segment peak marker goes in the section
    /// containing the peak.
    /// </summary>
    private void RenderSingleBarContinuous(DrawingVisual drawingVisual, double xPos, double visualDb, double peakDb)
    {
        // The dB scale starts above the actual signal, so we need to introduce an offset
        visualDb += _ppmLogic.OffsetDb;
        peakDb += _ppmLogic.OffsetDb;

        // Keeps both values inside the visual range so the section search always finds a section
        // and the pixel maths stays on the scale.
        visualDb = ClampVisualDb(visualDb);
        peakDb = ClampVisualDb(peakDb);

        // Relies on RenderBars having already returned when the host is missing.
        var segmentHeight = _ppmVisualHost.RenderSize.Height / _ppmLogic.SegmentCount;
        // Converts the colour threshold segments to pixel Y positions for GetColorByPosY.
        var highDragThresholdYPos = segmentHeight * UpperColorThresholdSegment;
        var lowDragThresholdYPos = segmentHeight * LowerColorThresholdSegment;

        using (DrawingContext dc = drawingVisual.RenderOpen())
        {
            var hasBeenDrawn = false;
            int? draggedInSectionIndex = null;
            for (int i = 1; i < _ppmLogic.ScaleValues.Length; i++)
            {
                // Records the peak's section only up to and including the bar's top section, so a
                // peak below the bar's top gets no marker.
                if (!draggedInSectionIndex.HasValue && (peakDb > _ppmLogic.ScaleValues[i] && !hasBeenDrawn))
                {
                    draggedInSectionIndex = i;
                }

                if (visualDb > _ppmLogic.ScaleValues[i] && !hasBeenDrawn)
                {
                    DrawSection(segmentHeight, visualDb, highDragThresholdYPos, lowDragThresholdYPos, dc, i, xPos, DefaultBarWidth);
                    hasBeenDrawn = true;
                }
                else if (hasBeenDrawn)
                {
                    // Passes the section's upper bound, so GetPixelsInBetween yields the full
                    // section height.
                    DrawSection(segmentHeight, _ppmLogic.ScaleValues[i - 1], highDragThresholdYPos, lowDragThresholdYPos, dc, i, xPos, DefaultBarWidth);
                }
            }

            if (!draggedInSectionIndex.HasValue)
            {
                return;
            }

            var pixelsInBetween = GetPixelsInBetween(segmentHeight, peakDb, draggedInSectionIndex.Value);
            var posY = GetPosY(segmentHeight, draggedInSectionIndex.Value, pixelsInBetween);
            var color = GetColorByPosY(highDragThresholdYPos, lowDragThresholdYPos, posY);
            dc.DrawRectangle(color, null, new Rect(xPos, posY, DefaultBarWidth, segmentHeight));
        }
    }

    /// <summary>
    /// Fills one section from posY down by pixelsInBetween. When the colours at the top and bottom
    /// differ, it splits at the high threshold if the top is TopBarBrush and at the low threshold
    /// otherwise.
    /// </summary>
    private void DrawSection(double segmentHeight, double db, double highThreshold, double lowThreshold, DrawingContext dc, int sectionIndex, double posX, double barWidth)
    {
        var pixelsInBetween = GetPixelsInBetween(segmentHeight, db, sectionIndex);
        var posY = GetPosY(segmentHeight, sectionIndex, pixelsInBetween);
        var colorStart = GetColorByPosY(highThreshold, lowThreshold, posY);
        var colorEnd = GetColorByPosY(highThreshold, lowThreshold, posY + pixelsInBetween);

        if (colorStart == colorEnd)
        {
            var colorDrawRectangle = new Rect(posX, posY, barWidth, pixelsInBetween);
            dc.DrawRectangle(colorStart, null, colorDrawRectangle);
        }
        else
        {
            var thresholdComparison = colorStart == TopBarBrush ? highThreshold : lowThreshold;
            var colorStartRectangle = new Rect(posX, posY, barWidth, thresholdComparison - posY);
            Rect colorEndRectangle = new Rect(posX, thresholdComparison, barWidth, posY + pixelsInBetween - thresholdComparison);
            dc.DrawRectangle(colorStart, null, colorStartRectangle);
            dc.DrawRectangle(colorEnd, null, colorEndRectangle);
        }
    }

    private double GetPosY(double segmentHeight, int sectionIndex, double pixelsInBetween)
    {
        // Places the top of the fill above the section's bottom edge, which is
        // LabelIndices[sectionIndex] × segmentHeight. In the GetPixelsInBetween example, 15 × 10 −
        // 60 = 90.
        return _ppmLogic.LabelIndices[sectionIndex] * segmentHeight - pixelsInBetween;
    }

    /// <summary>
    /// Converts a dB value to the filled height of its section. With bounds 0 and −10 dB, indices 5
    /// and 15 and 10 px segments, −4 dB gives (−4 + 10) / 10 = 0.6 of 100 px, which is 60 px.
    /// </summary>
    private double GetPixelsInBetween(double segmentHeight, double db, int sectionIndex)
    {
        double range = _ppmLogic.ScaleValues[sectionIndex - 1] - _ppmLogic.ScaleValues[sectionIndex]; //maxDb - minDb
        var percentage = (db - _ppmLogic.ScaleValues[sectionIndex]) / range;
        var maxPercentageRange = (_ppmLogic.LabelIndices[sectionIndex] - _ppmLogic.LabelIndices[sectionIndex - 1]) * segmentHeight;
        return percentage * maxPercentageRange;
    }

    /// <summary>
    /// Y grows downward, so a position above the high threshold's Y is in the loudest zone. A
    /// position at or below the low threshold's Y gets the bottom colour.
    /// </summary>
    private Brush GetColorByPosY(double highThreshold, double lowThreshold, double posY)
    {
        if (posY < highThreshold)
        {
            return TopBarBrush;
        }
        else if (posY >= lowThreshold)
        {
            return BottomBarBrush;
        }
        else
        {
            return MiddleBarBrush;
        }
    }

    private void RenderBars()
    {
        // Takes the dirty flags and clears them up front, so they are consumed even when the
        // method returns early.
        var leftBarDirty = _isLeftBarDirty;
        var rightBarDirty = _isRightBarDirty;
        _isLeftBarDirty = false;
        _isRightBarDirty = false;

        if (_leftBarVisual == null || _rightBarVisual == null || _ppmVisualHost == null)
        {
            return;
        }

        var segmentCount = _ppmLogic.SegmentCount;
        var renderSize = _ppmVisualHost.RenderSize;

        BorderThickness = new Thickness(4.0);
        _ppmVisualHost.Margin = new Thickness(0.0);

        // Spans the host less OuterMargin on each side, with a width of at least 2. Its Y is 0,
        // matching the scale's segment grid.
        var meterRect = new Rect(OuterMargin, 0, Math.Max(2.0, renderSize.Width - OuterMargin * 2), renderSize.Height);

        _colorThresholdSegments[0] = UpperColorThresholdSegment;
        _colorThresholdSegments[1] = LowerColorThresholdSegment;

        // Skips all bar drawing when the upper threshold segment lies below the lower one, leaving
        // the previous bar drawings in place.
        if (UpperColorThresholdSegment > LowerColorThresholdSegment)
        {
            return;
        }

        _colors[0] = TopBarBrush;
        _colors[1] = MiddleBarBrush;
        _colors[2] = BottomBarBrush;

        // Treats a host narrower than two bars plus 15 px as having room for one bar; with 16 px
        // bars, that is below 47 px. Stereo then shows only the left bar, centred.
        var singleMeter = renderSize.Width < 2 * DefaultBarWidth + 15;

        if (leftBarDirty && _leftVisualSegmentIndex != -1)
        {
            // Draws the left bar for Stereo, Left, or Right without a right gadget. && binds
            // tighter than ||, so the last clause is the whole Right case.
            if (_stereo == LogicStereoType.Stereo || _stereo == LogicStereoType.Left || _stereo == LogicStereoType.Right && RightPpmGadgetRsn == 0)
            {
                // In wide stereo, the left bar sits at the meter's left edge. Otherwise it is
                // placed at half the meter width.
                var xPos = _stereo == LogicStereoType.Stereo && !singleMeter ? meterRect.X : meterRect.Width / 2;
                if (_segments != LogicSegments.Continuous)
                {
                    RenderSingleBar(_leftBarVisual, meterRect, _leftPeakDb, _leftVisualSegmentIndex, segmentCount, xPos);
                }
                else
                {
                    RenderSingleBarContinuous(_leftBarVisual, xPos, LeftVisualDb, _leftPeakDb);
                }

                // Clears the right visual when only the left is shown or the right has no level
                // yet, because RenderOpen replaces the content with an empty drawing.
                if (_stereo == LogicStereoType.Left || _rightVisualSegmentIndex == -1)
                {
                    using (DrawingContext drawingContext = _rightBarVisual.RenderOpen())
                    {
                        drawingContext.PushOpacity(0.0);
                    }
                }
            }
        }

        if (rightBarDirty && _rightVisualSegmentIndex != -1)
        {
            // Mirrors the left test. In addition, wide stereo is required for the right bar in
            // stereo mode.
            if (_stereo == LogicStereoType.Stereo && !singleMeter || _stereo == LogicStereoType.Right || _stereo == LogicStereoType.Left && LeftPpmGadgetRsn == 0)
            {
                // In stereo, the right bar ends at meterRect.Right + 1.
                var xPos = _stereo == LogicStereoType.Stereo ? meterRect.Right - DefaultBarWidth + 1 : meterRect.Width / 2;
                if (_segments != LogicSegments.Continuous)
                {
                    RenderSingleBar(_rightBarVisual, meterRect, _rightPeakDb, _rightVisualSegmentIndex, segmentCount, xPos);
                }
                else
                {
                    RenderSingleBarContinuous(_rightBarVisual, xPos, RightVisualDb, _rightPeakDb);
                }

                if (_stereo == LogicStereoType.Right || _leftVisualSegmentIndex == -1)
                {
                    using (DrawingContext drawingContext = _leftBarVisual.RenderOpen())
                    {
                        drawingContext.PushOpacity(0.0);
                    }
                }
            }
        }

        // Clears the right bar whenever stereo is squeezed to one meter, even if it was not dirty
        // this pass.
        if (_stereo == LogicStereoType.Stereo & singleMeter)
        {
            using (DrawingContext drawingContext = _rightBarVisual.RenderOpen())
            {
                drawingContext.PushOpacity(0.0);
            }
        }
    }


    /// <summary>
    /// Gives a segment's top Y. Discrete mode adds one pixel per preceding segment and subtracts
    /// one: segment 3 at height 10 with offset 0 gives 32, while continuous mode gives 30.
    /// </summary>
    private double GetSegmentY(int segment, double height, double offset)
    {
        if (_segments != LogicSegments.Continuous)
        {
            return segment * height + segment + offset - 1;
        }
        else
        {
            return segment * height + offset;
        }
    }

    private void RenderHeader()
    {
        if (ProxyObject == null || _headerVisualHost == null || _headerVisual == null)
        {
            return;
        }

        // Closing an empty RenderOpen clears the header when neither of its features is shown.
        if (!IsCorrelationMeterVisible && !IsOverrangeVisible)
        {
            _headerVisual.RenderOpen().Close();
            return;
        }

        Gadget? leftAlarmGadget = Kernel.Instance.Gadgets[LeftAlarmGadgetRsn];
        Gadget? rightAlarmGadget = Kernel.Instance.Gadgets[RightAlarmGadgetRsn];
        Gadget? correlationAlarmGadget = Kernel.Instance.Gadgets[CorrelationAlarmGadgetRsn];

        var renderSize = _headerVisualHost.RenderSize;
        var diameter = AlarmButtonDiameter;
        // Limits the dot radius to 5 px, or to half the host height when that is smaller.
        var radius = Math.Min(renderSize.Height / 2, diameter / 3);

        var fontSize = ProxyObject.HeaderFooterSize;
        var typeface = GetTypeface();
        FormattedText GetFormattedTextLocal(string str) =>
            GetFormattedText(str, typeface, fontSize);

        //Foreground.Opacity need to be adjusted in case foreground is bound.
        var backgroundBrush = Foreground.Clone();
        // Dims the cloned brush for unlit dots and the correlation track; freezing it is possible
        // because it is never changed again.
        backgroundBrush.Opacity = 0.3;
        backgroundBrush.Freeze();

        // Centres the two dots half a diameter in from the top-left and top-right corners; the
        // footer uses the same layout.
        var pointOne = new Point(diameter / 2, diameter / 2);
        var pointTwo = new Point(renderSize.Width - diameter / 2, diameter / 2);

        using (DrawingContext dc = _headerVisual.RenderOpen())
        {
            if (IsOverrangeVisible && leftAlarmGadget != null)
            {
                // Lights the overrange dot red only for alarm value 3.
                var brush = leftAlarmGadget.Value == 3 ? Brushes.Red : backgroundBrush;
                dc.DrawEllipse(brush, null, pointOne, radius, radius);
            }

            if (IsOverrangeVisible && rightAlarmGadget != null)
            {
                var brush = rightAlarmGadget.Value == 3 ? Brushes.Red : backgroundBrush;
                dc.DrawEllipse(brush, null, pointTwo, radius, radius);
            }

            // Shows the label whenever at least one overrange gadget exists, even if neither is
            // alarming.
            if (IsOverrangeVisible && (leftAlarmGadget != null || rightAlarmGadget != null))
            {
                var formattedText = GetFormattedTextLocal(Properties.Resources.PeakMeterOverrideLabel);
                dc.DrawText(formattedText, new Point((renderSize.Width - formattedText.Width) / 2, 0));
            }

            if (IsCorrelationMeterVisible && CorrelationGadgetRsn != 0)
            {
                var dbAreaWidth = renderSize.Width - 4;
                // Maps a correlation of −100..100 to 0..1: −100 is the left end, 0 the centre and
                // 100 the right end. The 7 px marker is centred on 2 + t × width.
                var transformedCorrelationValue = (100 + _correlationValue) / 200;
                var scaleBrush = Foreground;
                var backgroundScaleBrush = backgroundBrush;

                // Turns the marker and track red for any non-zero correlation alarm value.
                if (correlationAlarmGadget != null && correlationAlarmGadget.Value != 0)
                {
                    scaleBrush = Brushes.Red;
                    var redScaleBrush = new SolidColorBrush(Colors.Red);
                    redScaleBrush.Opacity = 0.4;
                    backgroundScaleBrush = redScaleBrush;
                    backgroundScaleBrush.Freeze();
                }

                // Draws a 5 px track below the dots with a centre tick marking zero correlation,
                // then the 8 px marker over it.
                dc.DrawRectangle(backgroundScaleBrush, null, new Rect(2, diameter + 4, dbAreaWidth, 5));
                dc.DrawLine(new Pen(backgroundScaleBrush, 1), new Point(2 + dbAreaWidth / 2, diameter + 4),
                            new Point(2 + dbAreaWidth / 2, diameter + 9));
                dc.DrawRectangle(scaleBrush, null,
                                 new Rect(2 + transformedCorrelationValue * dbAreaWidth - 3, diameter + 2, 7, 8));
            }
        }
    }

    /// <summary>
    /// Draws the silence dots and label at the bottom, using the same alarm gadgets as the header's
    /// overrange dots.
    /// </summary>
    private void RenderFooter()
    {
        if (ProxyObject == null || _footerVisualHost == null || _footerVisual == null)
        {
            return;
        }

        if (!IsSilenceVisible)
        {
            _footerVisual.RenderOpen().Close();
            return;
        }

        Gadget? leftAlarmGadget = Kernel.Instance.Gadgets[LeftAlarmGadgetRsn];
        Gadget? rightAlarmGadget = Kernel.Instance.Gadgets[RightAlarmGadgetRsn];

        var typeface = GetTypeface();
        var renderSize = _footerVisualHost.RenderSize;
        var diameter = AlarmButtonDiameter;
        var radius = Math.Min(renderSize.Height / 2, diameter / 3);

        var fontSize = ProxyObject.HeaderFooterSize;
        FormattedText GetFormattedTextLocal(string str) =>
            GetFormattedText(str, typeface, fontSize);

        //Foreground.Opacity need to be adjusted in case foreground is bound.
        var backgroundBrush = Foreground.Clone();
        backgroundBrush.Opacity = 0.3;
        backgroundBrush.Freeze();

        var pointOne = new Point(diameter / 2, diameter / 2);
        var pointTwo = new Point(renderSize.Width - diameter / 2, diameter / 2);

        using (DrawingContext dc = _footerVisual.RenderOpen())
        {
            if (leftAlarmGadget != null)
            {
                // Lights the silence dot red for value 1 and gold for value 2; other values show
                // the dimmed brush.
                Brush brush = leftAlarmGadget.Value switch
                {
                    1 => Brushes.Red,
                    2 => Brushes.Gold,
                    _ => backgroundBrush
                };
                dc.DrawEllipse(brush, null, pointOne, radius, radius);
            }

            if (rightAlarmGadget != null)
            {
                Brush brush = rightAlarmGadget.Value switch
                {
                    1 => Brushes.Red,
                    2 => Brushes.Gold,
                    _ => backgroundBrush
                };
                dc.DrawEllipse(brush, null, pointTwo, radius, radius);
            }

            if (leftAlarmGadget != null || rightAlarmGadget != null)
            {
                // Aligns the label's bottom with the footer's bottom edge.
                var formattedText = GetFormattedTextLocal(Properties.Resources.PeakMeterSilenceUnderrangeLabel);
                dc.DrawText(formattedText,
                            new Point((renderSize.Width - formattedText.Width) / 2,
                                      renderSize.Height - formattedText.Height));
            }
        }
    }

    /// <summary>
    /// Keeps the font size at 1 or more, so a zero or negative size from the proxy still gives a
    /// usable size. It uses the control's DPI so text is measured and drawn at the right scale.
    /// </summary>
    private FormattedText GetFormattedText(string str, Typeface typeface, double fontSize) =>
        new FormattedText(str, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, Math.Max(fontSize, 1),
                          Foreground,
                          VisualTreeHelper.GetDpi(this).PixelsPerDip);

    /// <summary>
    /// Builds the typeface from the inherited TextElement font properties, so labels follow the
    /// font set on the control or its ancestors.
    /// </summary>
    private Typeface GetTypeface() =>
        new Typeface(TextElement.GetFontFamily(this), TextElement.GetFontStyle(this), TextElement.GetFontWeight(this),
                     TextElement.GetFontStretch(this));

    /// <summary>
    /// Runs once per shared tick. It reads both levels and the correlation, decays the peaks after
    /// their hold time, applies the return-time fall, and finally calls Render.
    /// </summary>
    private void OnTimerTick(object? sender, PpmTimer.PpmTimerTickEventArgs e)
    {
        var duration = GetPpmValueDuration();

        if (LeftPpmGadgetRsn != 0)
        {
            var db = e.GetPpmValue(LeftPpmGadgetRsn, duration);
            if (double.IsNaN(db))
            {
                // Marks the channel as having no data before clearing the level. If the visual
                // level then changes, its callback replaces this index.
                _leftVisualSegmentIndex = int.MinValue;
                LeftDb = double.MinValue;
            }
            else
            {
                // Adds DbOffset only to real readings, never to the double.MinValue used for no
                // data.
                LeftDb = db + DbOffset;
            }
        }

        if (RightPpmGadgetRsn != 0)
        {
            var db = e.GetPpmValue(RightPpmGadgetRsn, duration);
            if (double.IsNaN(db))
            {
                _rightVisualSegmentIndex = int.MinValue;
                RightDb = double.MinValue;
            }
            else
            {
                RightDb = db + DbOffset;
            }
        }

        if (CorrelationGadgetRsn != 0)
        {
            var correlationValue = e.GetCorrelationValue(CorrelationGadgetRsn, duration);
            _correlationValue = correlationValue;
        }

        _timeDelta = DateTime.Now - _leftTimeStamp;
        // With the default hold of −1, every positive delta exceeds it, so decay runs from the
        // first tick with delta + 1 ms.
        if (_timeDelta > TimeSpan.FromMilliseconds(_hold))
        {
            // Passes the time past the hold, measured from when the peak was last raised rather
            // than from the previous tick. The result is stored back as the new peak each tick.
            _leftPeakDb = _ppmLogic.CalculateFallRate(_leftPeakDb, (long)(_timeDelta.TotalMilliseconds - _hold), _decay);
            // While smoothing, marks the bar dirty only once the animated level has caught up.
            // Because this is an assignment, it can also clear a flag set earlier in the tick.
            _isLeftBarDirty = !IsSmoothing || Utility.AreClose(_leftDb, LeftVisualDb);
        }

        _timeDelta = DateTime.Now - _rightTimeStamp;
        if (_timeDelta > TimeSpan.FromMilliseconds(_hold))
        {
            _rightPeakDb = _ppmLogic.CalculateFallRate(_rightPeakDb, (long)(_timeDelta.TotalMilliseconds - _hold), _decay);
            _isRightBarDirty = !IsSmoothing || Utility.AreClose(_rightDb, RightVisualDb);
        }

        if (HasReturnTime)
        {
            var time = DateTime.Now;
            _timeDelta = time - _lastTick;
            _lastTick = time;

            // Lowers each visual level by seconds × ReturnSpeed; a 0.1 s gap drops it by about
            // 1.18 dB. The result is floored at the logic's MinDb.
            var rightTick = RightVisualDb - _timeDelta.TotalSeconds * ReturnSpeed;
            var leftTick = LeftVisualDb - _timeDelta.TotalSeconds * ReturnSpeed;

            if (rightTick < _ppmLogic.MinDb)
            {
                rightTick = _ppmLogic.MinDb;
            }

            if (leftTick < _ppmLogic.MinDb)
            {
                leftTick = _ppmLogic.MinDb;
            }

            // Skips the fall on a tick where the level was just set, or when nothing would change.
            // The else branch also clears the hold flag in the no-change case.
            if (rightTick != RightVisualDb && !_holdRightDb)
            {
                RightVisualDb = rightTick;
            }
            else
            {
                _holdRightDb = false;
            }

            if (leftTick != LeftVisualDb && !_holdLeftDb)
            {
                LeftVisualDb = leftTick;
            }
            else
            {
                _holdLeftDb = false;
            }
        }

        Render();
    }

    /// <summary>
    /// Redraws the header and footer whenever any subscribed alarm gadget refreshes, whichever
    /// gadget it is.
    /// </summary>
    private void AlarmGadget_Refresh(object? sender, EventArgs e)
    {
        RenderHeader();
        RenderFooter();
    }
}
