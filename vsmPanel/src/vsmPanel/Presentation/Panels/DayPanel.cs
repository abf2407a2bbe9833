/*
 * Lays out timed items on a vertical 24-hour axis, where the vertical position is the number of
 * hours since midnight of Date times DipsPerHour. Measure puts each child into a lane so that
 * overlapping items sit side by side. It then works out how many lanes each child may stretch
 * across. These results live in two dictionaries that ArrangeOverride reads, so arrange relies on
 * the measure pass before it. Begin and end times come from SchedulingPanel's attached values, and
 * OnRender draws hour and half-hour grid lines behind the children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using vsmPanel.Base;
using vsmPanel.Lib;

namespace vsmPanel.Presentation.Panels;

public class DayPanel : Panel
{
    /// <summary>
    /// The default of 60 per hour makes a full day 1440 units tall; a change re-runs measure and
    /// render.
    /// </summary>
    public static readonly DependencyProperty DipsPerHourProperty = DependencyProperty.Register(nameof(DipsPerHour), typeof(double), typeof(DayPanel), new FrameworkPropertyMetadata(60.0, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsMeasure));

    /// <summary>
    /// The coerce callback strips the time of day, so Date holds either a midnight value or null;
    /// the change callback does nothing.
    /// </summary>
    public static readonly DependencyProperty DateProperty = DependencyProperty.Register(nameof(Date), typeof(DateTime?), typeof(DayPanel), new FrameworkPropertyMetadata(null, (obj, e) =>
    {
    }, (obj, value) =>
    {
        var dateTime = value as DateTime?;

        return dateTime?.Date;
    }));

    /// <summary>
    /// Width kept free at the right edge, outside the lane area.
    /// </summary>
    private const int RightContainerMargin = 15;
    /// <summary>
    /// Lane index and lane span per child, rebuilt on each measure; a child missing from either map
    /// reads as 0.
    /// </summary>
    private Dictionary<DependencyObject, int> _laneIndices;
    private Dictionary<DependencyObject, int> _laneSpans;
    private int _laneCount;

    public double DipsPerHour
    {
        get
        {
            return (double)GetValue(DipsPerHourProperty);
        }
        set
        {
            SetValue(DipsPerHourProperty, value);
        }
    }

    public DateTime? Date
    {
        get
        {
            return (DateTime?)GetValue(DateProperty);
        }
        set
        {
            SetValue(DateProperty, value);
        }
    }

    /// <summary>
    /// The result is the offset from midnight of Date or, with no Date, from the time of day alone,
    /// clamped to [min, max]; e.g. 13:30 on Date at 60 per hour gives 810.
    /// </summary>
    public double TimeToPosition(DateTime time, double min = double.MinValue, double max = double.MaxValue)
    {
        DateTime? date = Date;
        double position = date != null
            ? TimeToLength(time - date.GetValueOrDefault())
            : TimeToLength(time.TimeOfDay);
        return Math.Min(max, Math.Max(min, position));
    }

    public double TimeToLength(TimeSpan timeSpan)
    {
        return timeSpan.TotalHours * DipsPerHour;
    }

    public DateTime PositionToTime(double position)
    {
        // With no Date, today's date from Time.Instance.Now is the base.
        var date = Date ?? Time.Instance.Now;

        return date.Date.AddHours(position / DipsPerHour);
    }

    protected override Size MeasureOverride(Size availableSize)
    {
        // An infinite width falls back to 400; the height is one full day, e.g. 24 × 60 = 1440.
        var size = new Size((double.IsInfinity(availableSize.Width) ? 400.0 : availableSize.Width), TimeToLength(TimeSpan.FromDays(1.0)));
        var lanesSize = new Size(Math.Max(0.0, size.Width - RightContainerMargin), size.Height);
        var i = 0;
        _laneIndices = [];
        _laneSpans = [];
        bool movedAny;
        // Pass i looks only at the children now in lane i, in child order, and pushes a child to
        // lane i+1 when it begins before the last kept child of that lane ends. Passing stops when
        // a pass moves nothing. For example, take A 9–11, B 10–12 and C 10:30–11:30: pass 0 moves
        // B and C, pass 1 moves C, and pass 2 moves nothing, so the panel has 3 lanes. Even with
        // no children there is 1 lane.
        do
        {
            UIElement lastKept = null;
            movedAny = false;
            foreach (UIElement item in Children)
            {
                var begin = GetBegin(item);
                var laneIndex = GetLaneIndex(item);

                if (laneIndex != i)
                {
                    continue;
                }

                if (lastKept != null && GetEnd(lastKept) > begin && GetLaneIndex(lastKept) == laneIndex)
                {
                    SetLaneIndex(item, i + 1);
                    movedAny = true;
                }
                else
                {
                    lastKept = item;
                }
            }

            i++;
        }
        while (movedAny);
        _laneCount = i;
        var laneWidth = lanesSize.Width / _laneCount;
        for (var j = 0; j < Children.Count; j++)
        {
            var child = Children[j];
            var begin = GetBegin(child);
            var end = GetEnd(child);
            var top = TimeToPosition(begin, 0.0, size.Height);
            // One extra unit of height is added, so a block ending where the next begins overlaps
            // it by one unit.
            var height = TimeToPosition(end, 0.0, size.Height) - top + 1.0;
            var laneIndex = GetLaneIndex(child);
            // The span starts out reaching the last lane and is narrowed by any overlapping child
            // in a higher lane.
            var laneSpan = _laneCount - laneIndex;
            // This forward scan stops at the first later child that begins at or after this child
            // ends.
            for (var k = j + 1; k < Children.Count; k++)
            {
                var later = Children[k];
                var laterLaneIndex = GetLaneIndex(later);
                if (GetBegin(later) < end)
                {
                    if (laterLaneIndex > laneIndex)
                    {
                        laneSpan = Math.Min(laterLaneIndex - laneIndex, laneSpan);
                    }

                    continue;
                }

                break;
            }

            // This backward scan checks every earlier child that is still running when this child
            // begins; in the A/B/C example, A ends up with span 1 because B sits in lane 1.
            for (var l = j - 1; l >= 0; l--)
            {
                var earlier = Children[l];
                var earlierLaneIndex = GetLaneIndex(earlier);
                if (GetEnd(earlier) > begin && earlierLaneIndex > laneIndex)
                {
                    laneSpan = Math.Min(earlierLaneIndex - laneIndex, laneSpan);
                }
            }

            SetLaneSpan(child, laneSpan);

            child.Measure(new Size(laneWidth * laneSpan, height));
        }

        return size;
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        var source = Children.Cast<UIElement>();
        // This reuses the lane count from the last measure.
        var laneWidth = Math.Max(0.0, (finalSize.Width - RightContainerMargin) / _laneCount);
        foreach (var item in source)
        {
            var begin = GetBegin(item);
            var end = GetEnd(item);
            var top = TimeToPosition(begin, 0.0, finalSize.Height);
            var height = TimeToPosition(end, 0.0, finalSize.Height) - top + 1.0;
            var laneIndex = GetLaneIndex(item);
            var laneSpan = GetLaneSpan(item);
            // The left edge is the lane index times the lane width, and the width covers laneSpan
            // lanes.
            item.Arrange(new Rect(laneIndex * laneWidth, top, laneWidth * laneSpan,
                height));
        }

        return finalSize;
    }

    protected override void OnRender(DrawingContext dc)
    {
        base.OnRender(dc);
        if (SnapsToDevicePixels)
        {
            // Aliased edges keep the one-unit grid lines crisp when device-pixel snapping is on.
            RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);
        }

        var hourPen = new Pen(new SolidColorBrush(Color.FromArgb(192, 0, 0, 0)), 1.0);
        var halfHourPen = new Pen(new SolidColorBrush(Color.FromArgb(96, 0, 0, 0)), 1.0);
        var actualWidth = ActualWidth;
        var dipsPerHour = DipsPerHour;
        var halfHour = dipsPerHour / 2.0;
        // One line is drawn per hour for 24 hours, starting one unit down; half-hour lines appear
        // only above 40 units per hour.
        var y = 1.0;
        for (var i = 0; i < 24; i++)
        {
            dc.DrawLine(hourPen, new Point(0.0, y), new Point(actualWidth, y));
            if (dipsPerHour > 40.0)
            {
                dc.DrawLine(halfHourPen, new Point(0.0, y + halfHour), new Point(actualWidth, y + halfHour));
            }

            y += dipsPerHour;
        }
    }

    private DateTime GetBegin(DependencyObject element)
    {
        return SchedulingPanel.GetBegin(element);
    }

    private DateTime GetEnd(DependencyObject element)
    {
        return SchedulingPanel.GetEnd(element);
    }

    private void SetLaneIndex(DependencyObject obj, int index)
    {
        _laneIndices[obj] = index;
    }

    private int GetLaneIndex(DependencyObject obj)
    {
        // A child with no recorded lane counts as lane 0.
        var laneIndex = Unit.TryGetValue(_laneIndices, obj);
        return !laneIndex.HasValue ? 0 : laneIndex.Value;
    }

    private void SetLaneSpan(DependencyObject obj, int laneSpan)
    {
        _laneSpans[obj] = laneSpan;
    }

    private int GetLaneSpan(DependencyObject obj)
    {
        var laneSpan = Unit.TryGetValue(_laneSpans, obj);
        return !laneSpan.HasValue ? 0 : laneSpan.Value;
    }
}
