/*
 * Draws overlays on top of the scheduling bar: an orange rectangle with an optional label while a
 * drag is in progress, the current time as text, the red now line with triangle ends, a
 * daylight-saving threshold label, text labels for each event, and countdown texts beside the now
 * line. Each adorner keeps its own fields, and most update methods and setters store new values
 * and call InvalidateVisual, so the drawing happens later in OnRender from the stored state. All
 * of them except the drag adorner turn off hit testing, so mouse input passes through to the
 * adorned element.
 */
using vsmPanel.Lib.Controls.Wpf;
using vsmPanel.Lib.Extensions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace vsmPanel.Presentation.Controls;

/// <summary>
/// Shows a horizontal drag selection: BeginDrag records the anchor and row height, DrawDragRect is
/// called on each move, and EndDrag hides the rectangle on the next render.
/// </summary>
internal sealed class EventBorderDraggingAdorner(SchedulingBar adornedElement) : Adorner(adornedElement)
{
    private bool _isDragging = false;
    private double _height;
    private Point _startPosition;
    private Point _currentPosition;
    private string? _infoLabel;

    /// <summary>
    /// Does not request a redraw itself, so the rectangle first appears after DrawDragRect
    /// invalidates the adorner.
    /// </summary>
    public void BeginDrag(Point startPosition, double height)
    {
        _isDragging = true;
        _startPosition = startPosition;
        _height = height;
    }

    public void DrawDragRect(Point currentPosition, string infoLabel)
    {
        // Y is pinned to the start Y plus the height, so vertical mouse movement is ignored and
        // the rectangle always spans one row; e.g. start (100, 40), height 20 and mouse at (180,
        // 75) give a rectangle from (100, 40) to (180, 60).
        _currentPosition = new Point { X = currentPosition.X, Y = _startPosition.Y + _height };
        _infoLabel = infoLabel;

        InvalidateVisual();
    }

    public void EndDrag()
    {
        _isDragging = false;
        InvalidateVisual();
    }

    protected override void OnRender(DrawingContext dc)
    {
        base.OnRender(dc);

        if (_isDragging)
        {
            #region Render dragging Rectangle.

            const double dragRectOpacity = 0.25;

            // Function for cloning a frozen brush.
            Func<Brush, double, Brush> CloneFrozenBrush = (frozenBrush, opacity) =>
            {
                Brush brush = frozenBrush.Clone();
                brush.Opacity = opacity;
                brush.Freeze();

                return brush;
            };

            #region NEW BEHAVIOR => Drag operation is perfomed just horrizontally.
            // Rect built from two points normalizes them, so dragging to the left of the start
            // still gives a positive width.
            var dragRect = new Rect(_startPosition, _currentPosition);
            // Brushes.Orange is frozen and shared, so the opacity is set on a clone.
            Brush dragRectBrush = CloneFrozenBrush(Brushes.Orange, dragRectOpacity);
            var dragRectPen = new Pen(Brushes.Orange, 1.0) { DashStyle = DashStyles.Solid };

            dc.DrawRectangle(dragRectBrush, dragRectPen, dragRect);
            #endregion

            #region Render dragging information label.
            if (_infoLabel.IsVisible())
            {
                // The label is limited to the rectangle's width and drawn 2 units in from its left
                // edge, at 8pt in the current culture.
                var formatedText = new FormattedText(
                    _infoLabel!,
                    CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    Typeface,
                    WpfUtility.GetFontSize("8pt"),
                    Brushes.Black,
                    VisualTreeHelper.GetDpi(this).PixelsPerDip
                )
                {
                    MaxTextWidth = dragRect.Width,
                };

                var labelPosition = dragRect.TopLeft;
                labelPosition.X += 2d;
                dc.DrawText(formatedText, labelPosition);
            }
            #endregion
            #endregion
        }
    }

    private Typeface Typeface
    {
        get
        {
            return new Typeface(
                TextElement.GetFontFamily(this),
                TextElement.GetFontStyle(this),
                TextElement.GetFontWeight(this),
                TextElement.GetFontStretch(this)
            );
        }
    }
}

/// <summary>
/// Draws the current time as large red text centred on the now position, clipping it where it would
/// spill past the adorned element's left or right edge.
/// </summary>
internal sealed class NowTimeAdorner : Adorner
{
    private double _position;
    private double _top;

    private FormattedText _fixText;
    private string _time;

    public NowTimeAdorner(System.Windows.UIElement adornedElement) : base(adornedElement)
    {
        _time = string.Empty;
        // A fixed sample string is measured once and used for centring and clipping instead of the
        // live time text, so the position does not shift as the digits change.
        _fixText = GetFormattedText("88:88:88");
        IsHitTestVisible = false;
    }

    public double Top
    {
        get => _top;
        set
        {
            _top = value;
            InvalidateVisual();
        }
    }

    public void UpdateNowTimeAdorner(double position, string time)
    {
        // A null time leaves the previous position and text in place.
        if (time == null)
            return;

        _position = position;
        _time = time;
        InvalidateVisual();
    }

    protected override void OnRender(DrawingContext dc)
    {
        double adornedWidth = AdornedElement.RenderSize.Width;
        double offset = _fixText.Width / 2d;          

        double rightX = _position + offset;

        // The offset is half the sample width; the text is skipped when its right edge would fall
        // left of 0 or beyond the element width plus one full sample width.
        if (rightX < 0 || rightX > adornedWidth + _fixText.Width)
            return;

        var ptStart = new Point(_position - offset, Top);
        var formatedText = GetFormattedText(_time);

        // "offset" filling with shape size for correct render.
        Point filledPtStart;
        Size filledSize;
        // Three clip cases: an element narrower than the text clips to the element's width; text
        // running off the left edge keeps only the part right of 0 (width 100, offset 50, position
        // 20 clips to 0..70); text running off the right edge is cut at the element's right edge.
        // Otherwise no clip is pushed.
        if (adornedWidth < _fixText.Width)
        {
            filledSize = new(adornedWidth, _fixText.Height);
            filledPtStart = new(0, Top);

            dc.PushClip(new RectangleGeometry(new Rect(filledPtStart, filledSize)));
        }
        else if (_position < offset)
        {
            double adjustedWidth = _fixText.Width - System.Math.Abs(_position - offset);
            filledSize = new(adjustedWidth, _fixText.Height);
            filledPtStart = new(0, Top);

            dc.PushClip(new RectangleGeometry(new Rect(filledPtStart, filledSize)));
        }
        else if (adornedWidth - _position < offset)
        {
            double adjustedWidth = offset + (adornedWidth - _position);
            filledSize = new(adjustedWidth, _fixText.Height);
            dc.PushClip(new RectangleGeometry(new Rect(ptStart, filledSize)));
        }

        dc.DrawText(formatedText, ptStart);
    }

    private Typeface Typeface
    {
        get
        {
            return new Typeface(
                TextElement.GetFontFamily(this),
                TextElement.GetFontStyle(this),
                FontWeights.Medium,
                TextElement.GetFontStretch(this)
            );
        }
    }

    /// <summary>
    /// Used both for the sample and for the live time, so both share the 30-unit size and medium
    /// weight, and the measured width matches the drawn text.
    /// </summary>
    private FormattedText GetFormattedText(string text)
    {
        return new FormattedText(
            text,
            CultureInfo.InvariantCulture,
            FlowDirection,
            Typeface,
            30d,
            Brushes.Red,
            VisualTreeHelper.GetDpi(this).PixelsPerDip
        )
        { Trimming = TextTrimming.CharacterEllipsis };
    }
}

/// <summary>
/// Draws a vertical red line at the now position, from a top margin down to the element height
/// minus BottomMargin, with a filled triangle at each end pointing along the line.
/// </summary>
internal sealed class NowBarAdorner : Adorner
{
    private double _topMargin;
    private double _position;
    private double _barHeight;
    private int _barThickness;

    public NowBarAdorner(UIElement adornedElement) : base(adornedElement)
    {
        IsHitTestVisible = false;
    }

    public double BottomMargin { get; set; }

    public void UpdateNowBarPosition(double position)
    {
        _position = position;
        InvalidateVisual();
    }

    /// <summary>
    /// View-only mode uses a 3-unit line starting 21 units down, with larger end triangles; normal
    /// mode uses a 1-unit line starting 13 units down.
    /// </summary>
    public void SetViewOnlyMode(bool isViewOnly)
    {
        if (isViewOnly == true)
        {
            _barThickness = 3;
            _topMargin = 21d;
        }
        else
        {
            _barThickness = 1;
            _topMargin = 13d;
        }

        InvalidateVisual();
    }

    protected override void OnRender(DrawingContext dc)
    {
        // Height is taken again on every render, so the line follows the element when it is
        // resized.
        _barHeight = AdornedElement.RenderSize.Height;
        _barHeight -= BottomMargin;

        #region [DO] Make it pixel-perfect!
        var pen = new Pen(new SolidColorBrush(Colors.Red), _barThickness);
        var ptStart = new Point(_position, _topMargin);
        // Don't need to add thickness because of the guidelines.

        if (_position >= 0 && _position <= AdornedElement.RenderSize.Width)
        {
            // Coordinates are truncated to whole units; e.g. position 120.7 draws at x 120.
            var ptStartCopy = new Point((int)ptStart.X, (int)ptStart.Y);
            var ptEnd = new Point((int)ptStart.X, (int)_barHeight);

            // Guideline to snap the rendered line to physical pixels.
            double offset = pen.Thickness / 0.5;
            // Guidelines are shifted by twice the pen thickness (thickness / 0.5), e.g. by 2 for a
            // 1-unit line.
            var guidelines = new GuidelineSet(
                new double[] { ptStartCopy.X + offset, ptEnd.X + offset },
                new double[] { ptStartCopy.Y + offset, ptEnd.Y + offset }
            );

            // Only the line is drawn under this guideline set; it is popped before the triangles.
            dc.PushGuidelineSet(guidelines);
            dc.DrawLine(pen, ptStartCopy, ptEnd);
            dc.Pop();

            // A thicker bar gets larger triangles: side 5 gives a 10-unit base and 5-unit depth,
            // side 3 gives 6 and 3.
            int side = _barThickness > 1 ? 5 : 3;
            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext sgc = geometry.Open())
            {
                var point1 = new Point(ptStartCopy.X - side, ptStartCopy.Y);
                var point2 = new Point(ptStartCopy.X + side, ptStartCopy.Y);
                var point3 = new Point(ptStartCopy.X, ptStartCopy.Y + side);

                // Each BeginFigure starts a separate closed, filled triangle in the same geometry,
                // so a single DrawGeometry call draws both.
                sgc.BeginFigure(point1, true, true);
                sgc.LineTo(point2, true, true);
                sgc.LineTo(point3, true, true);


                point1 = new Point(ptEnd.X - side, ptEnd.Y);
                point2 = new Point(ptEnd.X + side, ptEnd.Y);
                point3 = new Point(ptEnd.X, ptEnd.Y - side);

                sgc.BeginFigure(point1, true, true);
                sgc.LineTo(point2, true, true);
                sgc.LineTo(point3, true, true);
            }
            dc.DrawGeometry(Brushes.Red, null, geometry);
        }
        #endregion
    }
}

/// <summary>
/// Shows the daylight-saving fixing threshold as red text on a white box in the bottom right
/// corner, kept clear of the scroll bars.
/// </summary>
internal sealed class FixDstThresholdAdorner : Adorner
{
    private DateTime _daylightSavingTimeThreshold;

    public FixDstThresholdAdorner(UIElement adornedElement) : base(adornedElement)
    {
        IsHitTestVisible = false;
        _daylightSavingTimeThreshold = DateTime.MinValue;
    }

    public DateTime DaylightSavingTimeThreshold
    {
        get => _daylightSavingTimeThreshold;
        set
        {
            _daylightSavingTimeThreshold = value;
            InvalidateVisual();
        }
    }

    protected override void OnRender(DrawingContext dc)
    {
        // DateTime.MinValue, the constructor's default, means no threshold, and nothing is drawn.
        if (_daylightSavingTimeThreshold == DateTime.MinValue)
            return;

        // DateTime.ToString() formats with the current culture, while the text is shaped with the
        // invariant culture.
        var formatedText = GetFormattedText("DST fixing threshold: " + DaylightSavingTimeThreshold.ToString());
        // Measured from the bottom right, the box sits the scroll bar width plus 5 units in from
        // the right and the scroll bar height plus 3 units up from the bottom, sized exactly to
        // the text.
        Rect labelRect = new(
            AdornedElement.RenderSize.Width - SystemParameters.VerticalScrollBarWidth - formatedText.Width - 5,
            AdornedElement.RenderSize.Height - SystemParameters.HorizontalScrollBarHeight - formatedText.Height - 3,
            formatedText.Width,
            formatedText.Height
        );

        dc.DrawRectangle(Brushes.White, null, labelRect);
        dc.DrawText(formatedText, new Point(labelRect.Left, labelRect.Top));
    }

    private Typeface Typeface
    {
        get
        {
            return new Typeface(
                TextElement.GetFontFamily(this),
                TextElement.GetFontStyle(this),
                TextElement.GetFontWeight(this),
                TextElement.GetFontStretch(this)
            );
        }
    }

    private FormattedText GetFormattedText(string text)
    {
        return new FormattedText(
            text,
            CultureInfo.InvariantCulture,
            FlowDirection,
            Typeface,
            14d,
            Brushes.Red,
            VisualTreeHelper.GetDpi(this).PixelsPerDip
        )
        { Trimming = TextTrimming.CharacterEllipsis };
    }
}

/// <summary>
/// Draws up to three lines of white text (name, system nick, first action) for each event label,
/// clipping every label to its own position and space.
/// </summary>
internal sealed class EventLabelAdorner : Adorner
{
    private IEnumerable<EventLabel>? _labels;

    public EventLabelAdorner(UIElement adornedElement) : base(adornedElement)
    {
        SnapsToDevicePixels = true;
        IsHitTestVisible = false;
    }

    public IEnumerable<EventLabel> Labels
    {
        // Returns null until a value has been assigned.
        get => _labels!;
        set
        {
            _labels = value;
            InvalidateVisual();
        }
    }

    protected override void OnRender(DrawingContext dc)
    {
        // Unset or empty labels draw nothing.
        if (_labels is not null && _labels.Any())
        {
            // Function for shaping event's text.
            Func<string, int, FormattedText> formatText = (text, fontSize) =>
            {
                var formattedText = new FormattedText(
                    text,
                    CultureInfo.InvariantCulture,
                    FlowDirection,
                    Typeface,
                    fontSize,
                    Brushes.White,
                    VisualTreeHelper.GetDpi(this).PixelsPerDip
                )
                {
                    Trimming = TextTrimming.CharacterEllipsis,
                    MaxLineCount = 1,
                };

                return formattedText;
            };

            foreach (EventLabel label in Labels)
            {
                // The name uses size 18 and the two lower lines size 10; each is a single line
                // trimmed with an ellipsis at the label's width.
                FormattedText formattedName = formatText(label.Name, 18);
                FormattedText? formattedSystemNick = formatText(label.SystemNick, 10);
                FormattedText? formattedFirstAction = formatText(label.FirstAction, 10);

                formattedName.MaxTextWidth = label.Space.Width;
                formattedSystemNick.MaxTextWidth = label.Space.Width;
                formattedFirstAction.MaxTextWidth = label.Space.Width;

                // Lines are stacked by measured height with small nudges (-2, -4, -1) to tighten
                // spacing; e.g. a label at y 50 with a name height of 24 puts the nick at y 70.
                var ptFormattedName = new Point(label.Position.X, label.Position.Y - 2);
                var ptSystemNick = new Point(label.Position.X, label.Position.Y + formattedName.Height - 4);
                var ptFirstAction = new Point(label.Position.X, ptSystemNick.Y + formattedSystemNick.Height - 1);

                // Push clip to adorner for not underflow showing info and overlapping other scheduling bar event.
                dc.PushClip(new RectangleGeometry(new Rect(label.Position, label.Space)));

                dc.DrawText(formattedName, ptFormattedName);
                dc.DrawText(formattedSystemNick, ptSystemNick);
                dc.DrawText(formattedFirstAction, ptFirstAction);


                // Pops the clip so the next label is not limited to this label's rectangle.
                dc.Pop();
            }
        }
    }

    private Typeface Typeface
    {
        get
        {
            return new Typeface(
                TextElement.GetFontFamily(this),
                TextElement.GetFontStyle(this),
                TextElement.GetFontWeight(this),
                TextElement.GetFontStretch(this)
            );
        }
    }

    /// <summary>
    /// Plain data for one label: its three text lines, the top-left position and the size available
    /// to it.
    /// </summary>
    internal class EventLabel
    {
        public EventLabel(string name, string systemNick, string firstAction, Point position, Size space)
        {
            Name = name;
            SystemNick = systemNick;
            FirstAction = firstAction;
            Position = position;
            Space = space;
        }

        public string Name { get; private set; }

        public string SystemNick { get; private set; }

        public string FirstAction { get; private set; }

        public Point Position { get; private set; }

        public Size Space { get; private set; }
    }
}

/// <summary>
/// Draws countdown texts to the left of the now line, one for each dictionary entry, whose key
/// gives the text's vertical position.
/// </summary>
internal sealed class CountdownAdorner : Adorner
{
    // Gap between currentTimeLine and countdown.
    private const double GAP_TO_NOW_BAR = 10;

    private double _position;

    // For correct positioning we need fixed text with maxWidth of state text.
    private FormattedText _fixText;
    private Dictionary<double, string>? _countdowns;

    public CountdownAdorner(UIElement adornedElement) : base(adornedElement)
    {
        // All countdowns start at the same x, the position minus 10 minus this sample's width, so
        // a text wider than the sample reaches into the gap; e.g. position 300 and sample width 40
        // give x 250.
        _fixText = GetFormattedText("0:00");
        IsHitTestVisible = false;
        SnapsToDevicePixels = true;
    }

    public void RenderCountdowns(double position, Dictionary<double, string> countdowns)
    {
        // The dictionary is kept by reference, so changes made to it later show up on the next
        // render.
        _position = position;
        _countdowns = countdowns;
        InvalidateVisual();
    }

    protected override void OnRender(DrawingContext dc)
    {
        if (_countdowns is not null && _countdowns.Any())
        {
            foreach(var countdown in _countdowns)
            {
                // Y is the key plus a third of the sample height; e.g. key 60 and height 27 give y
                // 69.
                Point pt = new Point(_position - GAP_TO_NOW_BAR - _fixText.Width, countdown.Key + _fixText.Height / 3);
                // A guideline at the text origin snaps each countdown to device pixels, and it is
                // popped after every text.
                dc.PushGuidelineSet(new GuidelineSet(new double[] { pt.X }, new double[] { pt.Y }));
                dc.DrawText(GetFormattedText(countdown.Value), pt);
                dc.Pop();
            }
        }
    }

    private Typeface Typeface
    {
        get
        {
            return new Typeface(
                TextElement.GetFontFamily(this),
                TextElement.GetFontStyle(this),
                FontWeights.DemiBold,
                TextElement.GetFontStretch(this)
            );
        }
    }

    private FormattedText GetFormattedText(string text)
    {
        return new FormattedText(
            text,
            CultureInfo.InvariantCulture,
            FlowDirection,
            Typeface,
            20d,
            Brushes.DarkRed,
            VisualTreeHelper.GetDpi(this).PixelsPerDip
        )
        { Trimming = TextTrimming.CharacterEllipsis };
    }
}
