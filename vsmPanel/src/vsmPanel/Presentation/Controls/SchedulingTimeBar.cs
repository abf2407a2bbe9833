/*
 * Draws a horizontal time ruler for the scheduling view: one tick per minute across the visible
 * part of the timeline, with longer ticks and time labels at a step chosen from Resolution, plus a
 * band marking the zoomed range. Conversion between times and x-positions goes through
 * SchedulingPanel's static helpers, which are given this element; the dependency properties are
 * shared with SchedulingPanel through AddOwner. Ticks from today's midnight to the next midnight
 * are drawn in RoyalBlue. The measured width reaches the position of Maximum, and the height is
 * one text line plus 8.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using vsmPanel.Lib;
using vsmPanel.Presentation.Panels;

namespace vsmPanel.Presentation.Controls;

public class SchedulingTimeBar : FrameworkElement
{
    /// <summary>
    /// Changing Resolution both redraws and re-measures, since the tick spacing and the measured
    /// width come from the time-to-position conversion.
    /// </summary>
    public static readonly DependencyProperty ResolutionProperty =
        SchedulingPanel.ResolutionProperty.AddOwner(typeof(SchedulingTimeBar),
            new FrameworkPropertyMetadata(SchedulingPanel.ResolutionProperty.DefaultMetadata.DefaultValue, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsMeasure));

    /// <summary>
    /// Minimum and Maximum default to DateTime.MinValue here rather than taking SchedulingPanel's
    /// defaults.
    /// </summary>
    public static readonly DependencyProperty MinimumProperty =
        SchedulingPanel.MinimumProperty.AddOwner(typeof(SchedulingTimeBar), new FrameworkPropertyMetadata(DateTime.MinValue, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsMeasure));

    public static readonly DependencyProperty MaximumProperty =
        SchedulingPanel.MaximumProperty.AddOwner(typeof(SchedulingTimeBar), new FrameworkPropertyMetadata(DateTime.MinValue, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsMeasure));

    public static readonly DependencyProperty ForegroundProperty =
        Control.ForegroundProperty.AddOwner(typeof(SchedulingTimeBar));

    /// <summary>
    /// HorizontalOffset and ViewportWidth only choose which slice of time is drawn, so they affect
    /// rendering but not measuring.
    /// </summary>
    public static readonly DependencyProperty HorizontalOffsetProperty =
        SchedulingPanel.HorizontalOffsetProperty.AddOwner(typeof(SchedulingTimeBar), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty ViewportWidthProperty =
        SchedulingPanel.ViewportWidthProperty.AddOwner(typeof(SchedulingTimeBar), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty ZoomBrushProperty =
        SchedulingPanel.ZoomBrushProperty.AddOwner(typeof(SchedulingTimeBar), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

    public int Resolution
    {
        get => (int)GetValue(ResolutionProperty);
        set => SetValue(ResolutionProperty, value);
    }

    public DateTime Minimum
    {
        get => (DateTime)GetValue(MinimumProperty);
        set => SetValue(MinimumProperty, value);
    }

    public DateTime Maximum
    {
        get => (DateTime)GetValue(MaximumProperty);
        set => SetValue(MaximumProperty, value);
    }

    public Brush Foreground
    {
        get => (Brush)GetValue(ForegroundProperty);
        set => SetValue(ForegroundProperty, value);
    }

    public double HorizontalOffset
    {
        get => (double)GetValue(HorizontalOffsetProperty);
        set => SetValue(HorizontalOffsetProperty, value);
    }

    public double ViewportWidth
    {
        get => (double)GetValue(ViewportWidthProperty);
        set => SetValue(ViewportWidthProperty, value);
    }

    public Brush ZoomBrush
    {
        get => (Brush)GetValue(ZoomBrushProperty);
        set => SetValue(ZoomBrushProperty, value);
    }

    protected override void OnRender(DrawingContext dc)
    {
        // Aliased edges keep the one-pixel tick lines sharp when device-pixel snapping is
        // requested.
        if (SnapsToDevicePixels)
        {
            RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);
        }

        int intervalMinutes;

        // Label step by Resolution: 5 gives 15 minutes, 30 or more gives 5, 7 to 29 gives 10, and
        // anything else (including 6 and values below 5) gives 30; e.g. Resolution 10 labels every
        // 10 minutes.
        if (Resolution == 5)
        {
            intervalMinutes = 15;
        }
        else if (Resolution >= 30)
        {
            intervalMinutes = 5;
        }
        else if (Resolution > 6)
        {
            intervalMinutes = 10;
        }
        else
        {
            intervalMinutes = 30;
        }

        double positionOffset = HorizontalOffset;
        double positionWidth = ViewportWidth;

        // The first drawn time comes from the viewport's left edge, passed through
        // Tools.RoundTimeToNextMinute before the minute-by-minute loop.
        DateTime minimumTime = Tools.RoundTimeToNextMinute(SchedulingPanel.PositionToTime(positionOffset, this));
        // With a ViewportWidth of 0, drawing runs up to Maximum instead of to the viewport's right
        // edge.
        DateTime maximumTime = ViewportWidth == 0 ? Maximum : SchedulingPanel.PositionToTime(positionOffset + positionWidth, this);

        Pen highlightPen = new Pen(Brushes.RoyalBlue, 1);
        Pen normalPen = new Pen(Foreground, 1);

        Typeface typeface = GetTypeface();
        // A single "0" is formatted only to obtain the line height of label text.
        FormattedText formattedText = GetFormattedText("0", typeface);

        // Example: ActualHeight 30 and text height 14 give height 29, textHeight 15 and
        // smallHeight 7.5, so long ticks run from y 14 to 29 and short ones from 21.5 to 29, with
        // labels above at y 0.
        double fontSize = ActualHeight;
        double height = fontSize - 1;
        double textHeight = fontSize - formattedText.Height - 1;
        double smallHeight = textHeight * 0.5;

        int zoomMinutes = SchedulingPanel.GetZoomedMinutes(this);

        DateTime zoomMin = DateTime.MinValue;
        DateTime zoomMax = DateTime.MinValue;

        GuidelineSet guideLines = new GuidelineSet();

        // A zoomMinutes value of 0 means no zoom; otherwise the zoomed span is shaded in the
        // short-tick strip at the bottom.
        if (zoomMinutes != 0)
        {
            SchedulingPanel.GetZoomBorders(zoomMinutes, out zoomMin, out zoomMax);

            double zoomLeft = SchedulingPanel.TimeToPosition(zoomMin, this);
            double zoomRight = SchedulingPanel.TimeToPosition(zoomMax, this);

            dc.DrawRectangle(ZoomBrush, null, new Rect(zoomLeft, height - smallHeight, zoomRight - zoomLeft, smallHeight));
        }

        bool isSameMinute = false;

        // Steps one minute at a time and includes maximumTime itself.
        for (DateTime time = minimumTime; time <= maximumTime; time = time.AddMinutes(1))
        {
            Point point;

            double position = SchedulingPanel.TimeToPosition(time, this);
            bool drawLine = false;

            if (zoomMinutes != 0)
            {
                // Every minute strictly inside the zoomed span gets a label, even when it is not
                // on the label step; its tick stays short unless it is also on the step.
                if (time > zoomMin && time < zoomMax)
                {
                    drawLine = true;
                }
            }

            if (time.Minute % intervalMinutes == 0)
            {
                point = new Point(position, height - textHeight);
                drawLine = true;
            }
            else
            {
                point = new Point(position, height - smallHeight);
            }

            if (drawLine)
            {
                // When Resolution is 1, isSameMinute flips after each drawn line, so only the
                // first, third, fifth and so on of the drawn lines get a label.
                if (!isSameMinute)
                {
                    formattedText = GetFormattedText(time.ToShortTimeString(), typeface);

                    // Highlight the RoyalBlue time between yesterday and tomorrow
                    if (position >= YesterdayPosition && position <= TomorrowPosition)
                    {
                        formattedText.SetForegroundBrush(Brushes.RoyalBlue);
                    }

                    // Each label is centered horizontally on its tick position.
                    dc.DrawText(formattedText, new Point(position - formattedText.Width / 2, 0));
                }

                if (Resolution == 1)
                {
                    isSameMinute = !isSameMinute;
                }
            }

            // At Resolution 1 or 2 only labeled lines get a tick; above 2 every minute gets at
            // least a short tick.
            if (drawLine || Resolution > 2)
            {
                // prepare snap to devicePixel
                guideLines.GuidelinesX.Add(point.X + 0.5);
                // The guidelines sit at half-pixel offsets so the 1-pixel lines fall on whole
                // device pixels; the set is pushed for one line, popped, and cleared so it can be
                // reused on the next minute.
                guideLines.GuidelinesX.Add(position + 0.5);
                guideLines.GuidelinesY.Add(point.Y + 0.5);
                guideLines.GuidelinesY.Add(height + 0.5);
                dc.PushGuidelineSet(guideLines);

                // highlight yesterday - tomorrow region
                if (position >= YesterdayPosition && position <= TomorrowPosition)
                {
                    dc.DrawLine(highlightPen, point, new Point(position, height));
                }
                else
                {
                    dc.DrawLine(normalPen, point, new Point(position, height));
                }

                dc.Pop();

                // reset guideline sets
                guideLines.GuidelinesX.Clear();
                guideLines.GuidelinesY.Clear();
            }
        }
    }

    protected override Size MeasureOverride(Size availableSize)
    {
        // availableSize is ignored; the width covers the timeline up to Maximum whatever space is
        // offered.
        return new Size(
            SchedulingPanel.TimeToPosition(Maximum, this),
            GetFormattedText("0", GetTypeface()).Height + 8);
    }

    /// <summary>
    /// DateTime.Parse of a time-only string uses the current date, so this span runs from midnight
    /// at the start of today to midnight at the start of tomorrow.
    /// </summary>
    private double YesterdayPosition => SchedulingPanel.TimeToPosition(DateTime.Parse("00:00"), this);
    private double TomorrowPosition => SchedulingPanel.TimeToPosition(DateTime.Parse("00:00").AddDays(1), this);

    private Typeface GetTypeface()
    {
        return new Typeface(TextElement.GetFontFamily(this), TextElement.GetFontStyle(this), TextElement.GetFontWeight(this), TextElement.GetFontStretch(this));
    }

    private FormattedText GetFormattedText(string textToFormat, Typeface typeface)
    {
        // Labels use the element's inherited font size and Foreground brush; the time text itself
        // comes from ToShortTimeString, which follows the current culture.
        return new FormattedText(textToFormat, System.Globalization.CultureInfo.InvariantCulture, FlowDirection,
            typeface, TextElement.GetFontSize(this), Foreground, VisualTreeHelper.GetDpi(this).PixelsPerDip);
    }
}
