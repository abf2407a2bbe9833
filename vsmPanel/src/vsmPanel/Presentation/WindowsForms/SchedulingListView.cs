/*
 * Draws a scrollable vertical timeline of the scheduled actions of a set of channels, covering 6
 * hours before to 12 hours after the current second. The sorted ActionNode list is rebuilt when
 * ChannelRsns is set, when the schedule raises Refresh, and when TimerTick sees the minute change.
 * Each event occurrence contributes action rows plus one header row per stage, with the headers
 * linked in time order, and one time-marker row stands for now. OnPaint walks that list top to
 * bottom, giving each occurrence one of up to 8 lanes and one of 10 colours, and takes the
 * vertical offset from the slider. Load places the slider and now button and chooses who drives
 * TimerTick, which moves the marker each second and scrolls back to it once the user has stopped
 * scrolling.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using Drawing = System.Drawing;
using CollectionsGeneric = System.Collections.Generic;

using vsmPanel.Data;
using vsmPanel.Lib;
using vsmPanel.Lib.Controls.Forms;
using vsmPanel.Lib.Extensions;
using vsmPanel.Lib.Controls.Forms.Drawing;
using vsmPanel.Remote.Messages;
using vsmPanel.Presentation.State;
using vsmPanel.Services;
using vsmPanel.Base;
using FormsDrawing = vsmPanel.Lib.Controls.Forms.Drawing;
using vsmPanel.Core;

namespace vsmPanel.Presentation.WindowsForms;

public class SchedulingListView : Control, IDocumentView
{
    /// <summary>
    /// Width of the slider and also the side of the square now button placed under it;
    /// GetCanvasRect subtracts it from the drawable width.
    /// </summary>
    private const Int32 ScrollBarWidth = 25;
    
    /// <summary>
    /// Insets the canvas from the client edges; the first row is drawn at MARGIN.Y.
    /// </summary>
    private readonly Point MARGIN = new(3, 3);
    
    /// <summary>
    /// All rows in display order as defined by ActionNode.CompareTo. _nowNodeIndex and each
    /// EndNodeIndex are positions in this list, so any reordering must be followed by
    /// UpdateEndNodeIndices.
    /// </summary>
    private CollectionsGeneric.List<ActionNode> _nodes = [];
    
    private Slider _scrollY;
    private TouchButton _nowButton;
    private Int32 _nodeHeight = 32;
    private CoordinateConverter _cc;
    private UInt64[] _channelRsns;
    /// <summary>
    /// Current time truncated to whole seconds. It anchors RangeBegin and RangeEnd, gives the
    /// time-marker row its time, and rows whose rounded time equals it get highlighted.
    /// </summary>
    private DateTime _now;
    private Boolean _clearScroll = true;
    /// <summary>
    /// Position of the time-marker row in _nodes; stays -1 until BuildNodeList has run, and
    /// TimerTick and ScrollToNow do nothing with it until then.
    /// </summary>
    private Int32 _nowNodeIndex = -1;
    private Boolean _isTracking;
    /// <summary>
    /// Time.TickCount value when the user last scrolled with the wheel or let go of the slider.
    /// TimerTick suppresses automatic scrolling to now until 30000 of these units have passed, and
    /// ScrollToNow resets it to 0.
    /// </summary>
    private Int32 _trackerReleasedTicks;
    
    /// <summary>
    /// Ten colours that are handed out to occurrences in turn; EventPens holds a 2-pixel pen for
    /// each brush at the same index.
    /// </summary>
    private readonly Drawing.Brush[] EventBrushes;
    private readonly Drawing.Pen[] EventPens;
    
    private readonly Drawing.Brush TimeMarkerBrush;
    
    private PanelContext _panelContext;
    private System.Windows.Forms.Timer _localTimer;
    private System.ComponentModel.IContainer components;
    
    public SchedulingListView(SchedulingListViewWrapper wrapper)
    {
        Wrapper = wrapper;
        
        // The brushes are the shared stock brushes, so Dispose releases only the pens built from
        // them.
        EventBrushes = new Drawing.Brush[10];
        EventBrushes[0] = Drawing.Brushes.Blue;
        EventBrushes[1] = Drawing.Brushes.ForestGreen;
        EventBrushes[2] = Drawing.Brushes.DarkOrange;
        EventBrushes[3] = Drawing.Brushes.SaddleBrown;
        EventBrushes[4] = Drawing.Brushes.SteelBlue;
        EventBrushes[5] = Drawing.Brushes.DarkMagenta;
        EventBrushes[6] = Drawing.Brushes.Teal;
        EventBrushes[7] = Drawing.Brushes.Tomato;
        EventBrushes[8] = Drawing.Brushes.Peru;
        EventBrushes[9] = Drawing.Brushes.Olive;
        
        EventPens = new Drawing.Pen[EventBrushes.Length];
        EventPens[0] = new Drawing.Pen(EventBrushes[0], 2);
        EventPens[1] = new Drawing.Pen(EventBrushes[1], 2);
        EventPens[2] = new Drawing.Pen(EventBrushes[2], 2);
        EventPens[3] = new Drawing.Pen(EventBrushes[3], 2);
        EventPens[4] = new Drawing.Pen(EventBrushes[4], 2);
        EventPens[5] = new Drawing.Pen(EventBrushes[5], 2);
        EventPens[6] = new Drawing.Pen(EventBrushes[6], 2);
        EventPens[7] = new Drawing.Pen(EventBrushes[7], 2);
        EventPens[8] = new Drawing.Pen(EventBrushes[8], 2);
        EventPens[9] = new Drawing.Pen(EventBrushes[9], 2);

        // Half-transparent black, used both for the time-marker row and for highlighting rows at
        // the current second.
        TimeMarkerBrush = new Drawing.SolidBrush(Drawing.Color.FromArgb(128, Drawing.Color.Black));

        // Together these styles make OnPaint do all drawing into an off-screen buffer, which
        // avoids flicker because the control repaints at least once a second.
        SetStyle(ControlStyles.SupportsTransparentBackColor, true);
        SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
        SetStyle(ControlStyles.AllPaintingInWmPaint, true);
        SetStyle(ControlStyles.UserPaint, true);
        
        _cc = new CoordinateConverter(this);
        
        // components must exist before Load, because Load hands it to the local timer so the timer
        // is disposed with it.
        InitializeComponent();
        CreateChildControls();
        _now = Time.Instance.Now.RoundTimeToSecond();
        
        // Any schedule refresh rebuilds the rows. Dispose removes this handler so that the shared
        // Kernel instance does not keep the control alive.
        Kernel.Instance.Schedule.Refresh += Schedule_Refresh;
    }
    
    public SchedulingListViewWrapper Wrapper { get; private set; }
    
    /// <summary>
    /// Setting a new array rebuilds the rows at once. A null or empty array yields only the
    /// time-marker row, because Channels then yields nothing.
    /// </summary>
    public UInt64[] ChannelRsns
    {
        get => _channelRsns;
        set 
        {
            _channelRsns = value;
            
            BuildNodeList();
            
            Invalidate();
        }
    }

    /// <summary>
    /// Adds and places the child controls and sets up the clock source. A panel context, when one
    /// is returned, is used to send range enquiries; otherwise a local timer drives TimerTick.
    /// </summary>
    public void Load()
    {
        _now = Time.Instance.Now.RoundTimeToSecond();
        
        if (Wrapper is not null)
        {
            _panelContext = PanelEvents.RaiseRequestPanelContextEvent(Wrapper);
        }
        
        // The 30 ms interval only sets how quickly a new second is noticed, because TimerTick
        // returns early unless the second has changed.
        if (_panelContext is null)
        {
            _localTimer = new System.Windows.Forms.Timer(components);
            _localTimer.Interval = 30;
            _localTimer.Tick += (sender, e) => TimerTick();
            _localTimer.Start();
        }
        
        SuspendLayout();
        Controls.AddRange([_scrollY, _nowButton]);
        
        var rc = ClientRectangle;
        // The slider runs down the right edge, stopping 2 pixels above the square now button in
        // the bottom-right corner.
        _scrollY.Size = new Size(ScrollBarWidth, rc.Height - ScrollBarWidth - 2);
        _scrollY.Location = new Point(rc.Width - ScrollBarWidth, 0);
        
        _nowButton.Location = new Point(_scrollY.Left, _scrollY.Bottom + 2);
        _nowButton.Size = new Size(ScrollBarWidth, ScrollBarWidth);
        _nowButton.UseDesign = true;
        ResumeLayout(false);
        
        // This sends nothing when no panel context was obtained.
        EnquireEvents();
    }

    /// <summary>
    /// Paints every row in _nodes in list order. Event lanes and bars, connection lines, stage
    /// markers and row text are drawn in content coordinates, shifted by the slider offset, and
    /// anything outside the clip is skipped.
    /// </summary>
    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        
        // currY advances one row height for every node, visible or not, so a row's top is always
        // MARGIN.Y + index * _nodeHeight. The bar height calculation below depends on this.
        Int32 currY = MARGIN.Y;
        
        var canvasRect = GetCanvasRect();
        var clipRect = Rectangle.Intersect(e.ClipRectangle, canvasRect);
        
        // Eight lanes. A bit is set while an occurrence's bar occupies that lane, from its first
        // header to its last.
        var columnFlags = new System.Collections.BitArray(8);
        // Maps an occurrence's index to its colour index. It is filled as each occurrence's first
        // header is reached.
        var occurrenceIndex = new CollectionsGeneric.Dictionary<Int32, Int32>();

        var g = e.Graphics;
        var gc = g.BeginContainer();

        // Graphics state
        g.SetClip(clipRect);
        g.TextRenderingHint = Drawing.Text.TextRenderingHint.ClearTypeGridFit;
        g.SmoothingMode = Drawing.Drawing2D.SmoothingMode.AntiAlias;

        // First draw relative to scroll position
        var scrollPos = ViewScrollPosition;
        // Example: with Max 15, CurrentValue 10 and 32-pixel rows, the offset is -160, so row 5 is
        // drawn at the top of the canvas.
        g.TranslateTransform(scrollPos.X, scrollPos.Y);
        // The clip is moved into content coordinates so that IntersectsWith can be tested against
        // unshifted row rectangles.
        clipRect.Offset(-scrollPos.X, -scrollPos.Y);
        
        // The visible canvas in content coordinates; IsInClip uses it to reject rows that are only
        // partly visible.
        var clipViewRect = canvasRect;
        clipViewRect.Offset(-scrollPos.X, -scrollPos.Y);

        // Objects
        var whiteBrush = Drawing.Brushes.White;
        using var timeStringFormat = new Drawing.StringFormat(Drawing.StringFormat.GenericDefault);
        using var textBrush = new Drawing.SolidBrush(ForeColor);

        timeStringFormat.LineAlignment = StringAlignment.Center;
        timeStringFormat.FormatFlags |= Drawing.StringFormatFlags.NoWrap;

        // Iteration state
        ScheduledEvent prevEvent = null;
        // prevDateTime suppresses repeated time labels, and nextColorIndex carries the colour of
        // the last header row down to the action rows that follow it.
        var prevDateTime = DateTime.MinValue;
        var prevOccurrenceIndex = 0;
        Int32 nextColorIndex = -1;
        Int32 firstFreeColumn = -1;

        foreach (var node in _nodes)
        {
            var time = node.Time.RoundTimeToClosestSecond();

            var nodeRect = new Rectangle(canvasRect.X, currY, canvasRect.Width, _nodeHeight);

            // Only the first header of an occurrence takes a colour and a lane. Colours cycle 0 to
            // 9. When all 8 lanes are taken, ColumnIndex stays -1 and that occurrence gets no bar
            // or connection lines.
            if (node.IsFirstEventNode)
            {
                occurrenceIndex[node.OccurrenceIndex] = prevOccurrenceIndex;
                prevOccurrenceIndex++;
                if (prevOccurrenceIndex >= EventBrushes.Length)
                {
                    prevOccurrenceIndex = 0;
                }

                firstFreeColumn = FirstFreeColumn(columnFlags);
                if (firstFreeColumn >= 0 && firstFreeColumn < columnFlags.Count)
                {
                    columnFlags[firstFreeColumn] = true;
                    node.ColumnIndex = firstFreeColumn;
                }
            }

            // The first header got its lane just above, and each later header inherits it through
            // the EndNode.ColumnIndex assignment below. Action rows keep -1 and skip this block.
            firstFreeColumn = node.ColumnIndex;
            if (firstFreeColumn >= 0 && firstFreeColumn < columnFlags.Count)
            {
                nextColorIndex = occurrenceIndex.GetValueOrDefault(node.OccurrenceIndex, 0);
                // Column eventRect
                if (node.EndNodeIndex >= 0)
                {
                    // The bar runs from 3 pixels above this row's middle to 3 pixels below the
                    // middle of the linked header's row. Example with 32-pixel rows, this row at
                    // index 2 (currY 67) and the end at index 5: Y is 80 and the height is 192 -
                    // 80 - 16 + 6 = 102, so the bar ends at 182, which is the middle of row 5
                    // (179) plus 3.
                    node.EndNode.ColumnIndex = firstFreeColumn;
                    nodeRect.X = 120 + firstFreeColumn * 8;
                    nodeRect.Y = (currY + _nodeHeight / 2) - 3;
                    nodeRect.Width = 5;
                    nodeRect.Height = ((node.EndNodeIndex + 1) * _nodeHeight) - nodeRect.Y - (_nodeHeight / 2) + 6;
                    if (clipRect.IntersectsWith(nodeRect))
                    {
                        g.FillRectangle(EventBrushes[nextColorIndex], nodeRect);
                    }
                }
                else
                {
                    // The last header of an occurrence has no EndNode, so its lane is freed for
                    // later occurrences.
                    columnFlags[firstFreeColumn] = false;
                }
                
                // Connection lines
                nodeRect.X = 120 + firstFreeColumn * 8;
                // A horizontal line runs from the lane to x = 195, beside the marker; for lane 0
                // it is 75 pixels long.
                nodeRect.Y = currY + (_nodeHeight / 2);
                nodeRect.Width = 200 - nodeRect.X - 5;
                nodeRect.Height = 1;
                if (clipRect.IntersectsWith(nodeRect))
                {
                    g.DrawLine(EventPens[nextColorIndex], nodeRect.X, nodeRect.Y, nodeRect.X + nodeRect.Width, nodeRect.Y);
                }
                
                // Clearing prevEvent makes header rows draw a filled circle instead of an arrow,
                // and stops a join line from being drawn up to them.
                prevEvent = null;
            }
            
            // Big marker
            if (node.Event is not null)
            {
                // An action row draws a triangle with a short stem when the row above belongs to
                // an event. A header row, or an action row directly under the time marker (whose
                // Event is null), draws a circle. The colour is the last one chosen by a header.
                nodeRect.X = 190;
                nodeRect.Y = currY + (_nodeHeight / 2) - 7;
                nodeRect.Width = 14;
                nodeRect.Height = 14;
                if (IsInClip(clipViewRect, clipRect, nodeRect))
                {
                    if (prevEvent is not null)
                    {
                        using var gp = new GraphicsPath();
                        gp.AddLine(nodeRect.X + 5, nodeRect.Y, nodeRect.X + 12, nodeRect.Y + 7);
                        gp.AddLine(nodeRect.X + 12, nodeRect.Y + 7, nodeRect.X + 5, nodeRect.Y + 14);
                        gp.CloseFigure();
                        g.FillPath(EventBrushes[nextColorIndex], gp);
                        g.DrawLine(EventPens[nextColorIndex], nodeRect.X - 5, nodeRect.Y + 7, nodeRect.X + 5, nodeRect.Y + 7);
                    }
                    else
                    {
                        nodeRect.Inflate(-3, -3);

                        g.FillEllipse(EventBrushes[nextColorIndex], nodeRect);
                    }
                }
                
                // Join to the previous node of the same event
                if (prevEvent == node.Event)
                {
                    // A 1-pixel-wide line at x = 185 joins this row's middle to the middle of the
                    // previous row when both rows belong to the same event.
                    nodeRect.X = 185;
                    nodeRect.Y = currY - (_nodeHeight / 2);
                    nodeRect.Width = 2;
                    nodeRect.Height = _nodeHeight + 1;
                    if (clipRect.IntersectsWith(nodeRect))
                    {
                        g.DrawLine(EventPens[nextColorIndex], nodeRect.X, nodeRect.Y, nodeRect.X, nodeRect.Y + nodeRect.Height);
                    }
                }
            }

            // nodeRect was reused for the lane and marker geometry, so it is reset to the full row
            // before the text is drawn.
            nodeRect = new Rectangle(canvasRect.X, currY, canvasRect.Width, _nodeHeight);
            if (IsInClip(clipViewRect, clipRect, nodeRect))
            {
                Drawing.Brush brush;

                // The time-marker row is shaded over its full width, shows the clock image, and
                // uses white text.
                if (node.IsTimeMarker)
                {
                    g.FillRectangle(TimeMarkerBrush, nodeRect);
                    var image = Images.ClockBig;
                    g.DrawImageUnscaled(image, nodeRect.X + 1, nodeRect.Y + (_nodeHeight - image.Height) / 2);
                    brush = whiteBrush;
                }
                else
                {
                    brush = textBrush;
                }
                
                
                
                // Time
                nodeRect.X += 30;
                // The time column is 90 pixels wide and starts 30 pixels in, leaving the left
                // strip for the clock image.
                nodeRect.Width = 90;
                
                // Equal times are labelled only once. For a header at 10:00:00 and its actions at
                // the same second, only the header shows the time, because headers sort first.
                if ((time != prevDateTime) && node.HasTimeLabel)
                {
                    var timeText = time.ToString(UserSettings.Instance.TimeFormat);
                    var timeFont = Fonts.FindFittingLargeFont(g, timeText, nodeRect.Size);
                    g.DrawString(timeText, timeFont, brush, nodeRect, timeStringFormat);
                }
                
                // These 80 pixels are left for the lanes and markers; the text column starts at
                // canvas X + 200 and runs to the right edge.
                nodeRect.X += nodeRect.Width;
                nodeRect.Width = 80;
                
                nodeRect.X += nodeRect.Width;
                nodeRect.Width = canvasRect.Right - nodeRect.X;
                
                // Rows at the current second are highlighted. The marker row is skipped because it
                // is already shaded.
                if (((time == _now)) && (!node.IsTimeMarker && !node.IsDisabled))
                {
                    g.FillRectangle(TimeMarkerBrush, nodeRect);
                    brush = whiteBrush;
                }

                // Header rows get a background tinted with their occurrence colour at alpha 64
                // and, when one exists, the stage bitmap, with the text moved to the right of it.
                if (node.IsHeader && (!node.IsTimeMarker))
                {
                    using (var colorBrush = new Drawing.SolidBrush(Drawing.Color.FromArgb(64, EventPens[nextColorIndex].Color)))
                    {
                        g.FillRectangle(colorBrush, nodeRect);
                    }
                    
                    var eventStageBmp = ActionListView.GetEventStageResourceBitmap(node.Stage, true);
                    
                    if (eventStageBmp is not null)
                    {
                        if (node.IsDisabled)
                        {
                            ControlPaint.DrawImageDisabled(g, eventStageBmp, nodeRect.X + 3, nodeRect.Y + ((_nodeHeight - eventStageBmp.Height) / 2), BackColor);
                        }
                        else
                        {
                            g.DrawImage(eventStageBmp, nodeRect.X + 3, nodeRect.Y + (_nodeHeight - eventStageBmp.Height) / 2, eventStageBmp.Width, eventStageBmp.Height);
                        }
                        
                        nodeRect.X += eventStageBmp.Width + 3;
                    }
                }
                
                // Tabs in the display text are shown as a colon separator.
                var text = node.DisplayText.Replace("\t", ": ");

                var font = FormsDrawing.Fonts.FindFittingLargeFont(g, text, nodeRect.Size);
                g.DrawString(text, font, brush, nodeRect, timeStringFormat);
            }

            // prevDateTime changes only on labelled rows, so an unlabelled row, such as a preroll
            // without preroll time, does not disturb the label comparison.
            prevEvent = node.Event;
            
            if (node.HasTimeLabel)
            {
                prevDateTime = time;
            }
            currY += _nodeHeight;
        }
        
        // Cleanup graphics state
        g.EndContainer(gc);
    }

    /// <summary>
    /// Row height in pixels. Values outside 20 to 64 are ignored. The slider Max is recomputed only
    /// in OnSizeChanged and ScrollToNow, not here.
    /// </summary>
    public Int32 NodeHeight
    {
        get => _nodeHeight;
        set
        {
            if (value >= 20 && value <= 64) // Sanity check
            {
                _nodeHeight = value;
                Invalidate();
            }
        }
    }
    
    /// <summary>
    /// An 18-hour window that moves with _now. The rows reflect the window as it stood at the last
    /// BuildNodeList, which runs at most once a minute through TimerTick.
    /// </summary>
    public DateTime RangeBegin => _now - TimeSpan.FromHours(6);
    public DateTime RangeEnd => _now + TimeSpan.FromHours(12);

    /// <summary>
    /// When true, IsInClip draws only rows that fit wholly inside the canvas.
    /// </summary>
    public Boolean ClearScroll
    {
        get => _clearScroll;
        set
        {
            _clearScroll = value;
            Invalidate();
        }
    }

    /// <summary>
    /// The scroll range is the number of rows beyond one screenful. Example: a 320-pixel canvas
    /// with 32-pixel rows shows 10 rows, so 25 rows give a Max of 15, and 8 rows give 0.
    /// </summary>
    protected override void OnSizeChanged(EventArgs e)
    {
        base.OnSizeChanged(e);

        var seenNodeCount = GetCanvasRect().Height / _nodeHeight;

        if (_nodes.Count <= seenNodeCount)
        {
            _scrollY.Max = 0;
        }
        else
        {
            _scrollY.Max = _nodes.Count - seenNodeCount;
        }
    }

    /// <summary>
    /// Looks up each RSN in the kernel schedule lazily on each enumeration, and skips any RSN whose
    /// lookup gives null.
    /// </summary>
    public IEnumerable<SchedulingChannel> Channels
    {
        get
        {
            if (_channelRsns is not null)
            {
                var channels = from channelRsn in _channelRsns
                               select new { rsn = channelRsn, channel = Kernel.Instance.Schedule.Channels[channelRsn] } into a
                               where (a.channel is not null)
                               select a.channel;
                foreach (var channel in channels)
                {
                    yield return channel;
                }
            }
        }
    }
    
    public Boolean HasChannels => ((_channelRsns is not null) && (_channelRsns.Length != 0));

    /// <summary>
    /// Runs often but acts only when the wall-clock second changes. On a new minute the range is
    /// enquired again and the rows are rebuilt. Otherwise only the marker row is moved to the new
    /// second.
    /// </summary>
    internal void TimerTick()
    {
        var now = Time.Instance.Now;

        if (now.Second != _now.Second)
        {
            // The comparison uses the previous _now, so it must be taken before _now is
            // overwritten.
            var invalidateNodesList = !(now.Minute == _now.Minute);
            _now = now.RoundTimeToSecond();
            
            if (invalidateNodesList)
            {
                if (HasChannels)
                {
                    EnquireEvents();
                    BuildNodeList();
                    Invalidate(false);
                }
            }
            else
            {
                // The marker is not moved while the user is dragging the slider, so rows do not
                // shift under the pointer.
                if (((_nowNodeIndex >= 0) && (_nowNodeIndex < _nodes.Count)) && (!_scrollY.IsTracking))
                {
                    var nowNode = _nodes[_nowNodeIndex];
                    nowNode.Time = _now;
                    _nodes.RemoveAt(_nowNodeIndex);
                    // The marker compares below any other row at the same time, so the search
                    // normally returns a negative value whose complement is the insertion point
                    // directly above rows at that second.
                    var newIndex = _nodes.BinarySearch(nowNode);
                    if (newIndex < 0)
                    {
                        newIndex = ~newIndex;
                    }
                    _nowNodeIndex = newIndex;
                    _nodes.Insert(_nowNodeIndex, nowNode);
                    // Removing and inserting shifts the indices of later rows, so the cached end
                    // indices have to be refreshed before the next paint.
                    UpdateEndNodeIndices();
                    // The view jumps back to now only once 30000 TickCount units have passed since
                    // the user last scrolled; until then it just repaints.
                    if (((Time.TickCount - _trackerReleasedTicks) > 30000))
                    {
                        ScrollToNow();
                    }
                    else
                    {
                        Invalidate();
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// The controls are built here, but Load adds them to Controls and positions them.
    /// </summary>
    private void CreateChildControls()
    {
        _scrollY = new Slider();
        _scrollY.Vertical = true;
        _scrollY.BackColor = Drawing.Color.FromArgb(32, Drawing.Color.Gray);
        _scrollY.BarColor = Drawing.Color.FromArgb(128, Drawing.Color.White);
        _scrollY.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
        _scrollY.HideLegend = true;
        // Max is set by OnSizeChanged and ScrollToNow. Value equal to Max shows the first row, and
        // lower values scroll down.
        _scrollY.Min = 0;
        _scrollY.ShowIncDec = false;
        _scrollY.ValueChanged += ScrollY_ValueChanged;

        _nowButton = new TouchButton();
        _nowButton.Image = Images.Clock;
        _nowButton.BackColor = BackColor;
        _nowButton.ForeColor = ForeColor;
        _nowButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        _nowButton.StretchImage = true;
        _nowButton.Click += NowButton_Click;
    }

    /// <summary>
    /// Repaints on each change. When a drag ends, the release time is stored so TimerTick waits
    /// before scrolling back to now.
    /// </summary>
    private void ScrollY_ValueChanged(object oSender, Slider.ValueChangedArgs oArgs)
    {
        Invalidate(false);
        
        if (oArgs.IsTracking)
        {
            _isTracking = true;
        }
        else
        {
            if (_isTracking)
            {
                _trackerReleasedTicks = Time.TickCount;
            }
            _isTracking = false;
        }
    }

    // Returns the first free column
    private Int32 FirstFreeColumn(System.Collections.BitArray fColumns)
    {
        // Returns -1 when all bits are set, which leaves the header without a lane.
        for (var i = 0; i < fColumns.Count; ++i)
        {
            if (!fColumns[i])
            {
                return i;
            }
        }

        return -1;
    }

    private Boolean IsInClip(Rectangle rcView, Rectangle rcClip, Rectangle rcObject)
    {
        // We only want to render what can currently be seen
        if (_clearScroll)
        {
            // In ClearScroll mode a row must both touch the clip and lie wholly between the top
            // and bottom of the visible canvas, so partly visible rows at the edges are left
            // blank.
            if ((rcClip.IntersectsWith(rcObject) && ((rcObject.Top >= rcView.Top) && (rcObject.Bottom <= rcView.Bottom))))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        return rcClip.IntersectsWith(rcObject);
    }

    /// <summary>
    /// Enquires the scheduling channels for events within the viewable range.
    /// </summary>
    private void EnquireEvents()
    {
        // Requests the events for the current display range through the panel context and returns
        // without waiting for a reply. The rows are rebuilt separately through Schedule_Refresh or
        // TimerTick.
        if (_panelContext is not null)
        {
            var rangeBegin = RangeBegin;
            var rangeEnd = RangeEnd;
            var remoteMsg = new SchedulingEnquireRangeMessage(rangeBegin, rangeEnd);
            _panelContext.RaiseDispatchRemoteMessage(this, remoteMsg);
        }
    }

    /// <summary>
    /// Scrolls the view so that the node representing the current time is shown
    /// together with the nodes shortly before it, as far as the view allows.
    /// </summary>
    private void ScrollToNow()
    {
        // The loop walks upward from the marker while rows are at most one minute older than it,
        // and stops once more than half a screen lies above. Example: 10 visible rows, marker at
        // index 20, all nearby rows within a minute. The walk breaks at 14, is stepped back to 15,
        // and Value = Max - 15 puts row 15 at the top with the marker 5 rows below.
        Int32 seenNodeCount = GetCanvasRect().Height / _nodeHeight;

        _trackerReleasedTicks = 0;

        if ((_nowNodeIndex >= 0) && (_nowNodeIndex < _nodes.Count))
        {
            if (_nodes.Count <= seenNodeCount)
            {
                _scrollY.Max = 0;
                _scrollY.Value = 0;
            }
            else
            {
                Int32 startNodeIndex = _nowNodeIndex;

                DateTime startTime = _nodes[startNodeIndex].Time;

                TimeSpan age = new(0, 1, 0);

                for (startNodeIndex = _nowNodeIndex; startNodeIndex >= 0 && (startTime - _nodes[startNodeIndex].Time) <= age; startNodeIndex--)
                {
                    if ((_nowNodeIndex - startNodeIndex) > seenNodeCount / 2)
                    {
                        break;
                    }
                }
                // The loop leaves startNodeIndex one step past the last row that met its
                // conditions, so this undoes that step.
                if (startNodeIndex != _nowNodeIndex)
                {
                    startNodeIndex++;
                }

                _scrollY.Max = _nodes.Count - seenNodeCount;
                _scrollY.Value = _scrollY.Max - startNodeIndex;
            }
        }
    }

    private void NowButton_Click(Object sender, EventArgs e)
    {
        ScrollToNow();
    }

    /// <summary>
    /// One timeline row: an action at a stage, a header for a stage of an occurrence (Action null),
    /// or the time marker (Event null). The list position and lane fields are filled in by
    /// BuildNodeList and OnPaint.
    /// </summary>
    private class ActionNode : IComparable<ActionNode>
    {
        public ActionNode(ScheduledEvent scheduledEvent)
        {
            // -1 marks "no linked header" and "no lane" until BuildNodeList and OnPaint assign
            // them.
            EndNodeIndex = -1;
            ColumnIndex = -1;
            Event = scheduledEvent;

            // Contents aren't relevant here
            Time = DateTime.MinValue;
        }
        
        /// <summary>
        /// Header and marker constructor. A null action gives ActionIndex -1, so headers sort above
        /// the actions of the same occurrence at the same time.
        /// </summary>
        public ActionNode(DateTime time, ScheduledEvent scheduledEvent, ScheduledAction action, EventStage stage)
            : this(scheduledEvent)
        {
            Time = time;
            Event = scheduledEvent;
            Action = action;
            Stage = stage;

            if (Action is null)
            {
                // Header rows come first
                ActionIndex = -1;
            }
        }

        public DateTime Time { get; set; }
        public ScheduledEvent Event { get; private set; }
        public ScheduledAction Action { get; set; }
        public EventStage Stage { get; set; }
        public ActionNode EndNode { get; set; }
        public Int32 EndNodeIndex { get; set; }
        public Int32 ActionIndex { get; set; }
        public Int32 ColumnIndex { get; set; }
        public Boolean IsFirstEventNode { get; set; }
        public Boolean IsLastEventNode { get; set; }
        public Boolean IsDisabled { get; set; }
        public Boolean IsEndAction { get; set; }
        public Int32 OccurrenceIndex { get; set; }

        public Boolean IsHeader => Action is null;
        public Boolean IsTimeMarker => Event is null; // Not the best way of doing it though..

        private Boolean _hasTimeLabel = true;

        /// <summary>
        /// The marker shows the live time in the full date-time format, and a header shows the
        /// event name. An end action is prefixed with the event's EndAction.
        /// </summary>
        public String DisplayText
        {
            get
            {
                if (IsTimeMarker)
                {
                    // This reads the clock at paint time, not _now, so the text can run ahead of
                    // the rounded marker time.
                    return vsmPanel.Base.Time.Instance.Now.ToString(UserSettings.Instance.DateTimeFormat);
                }
                if (Action is null)
                {
                    return Event.Name;
                }
                else if (IsEndAction)
                {
                    return Event.EndAction + ": " + Action.Text;
                }
                else
                {
                    return Action.Text;
                }
            }
        }

        /// <summary>
        /// A stored false, or IsDisabled, hides the time column for this row.
        /// </summary>
        public Boolean HasTimeLabel
        {
            get
            {
                return _hasTimeLabel && !IsDisabled;
            }
            set => _hasTimeLabel = value;
        }

        /// <summary>
        /// Orders rows by time, then the marker before anything else at that time, then by
        /// occurrence, then by action index. Example: two rows of occurrence 3 at 10:00, a header
        /// (-1) and action 2, sort as header then action. A row of occurrence 1 at the same time
        /// sorts above both.
        /// </summary>
        public Int32 CompareTo(ActionNode other)
        {
            if (other is null)
            {
                return -1;
            }
            else if (other == this)
            {
                return 0;
            }

            var result = DateTime.Compare(Time, other.Time);
            if (result == 0)
            {
                if (IsTimeMarker)
                {
                    // We want the time marker to be at the top if present at the same time as a node
                    result = -1;
                }
                else if (other.IsTimeMarker)
                {
                    result = 1;
                }
            }
            if (result == 0)
            {
                result = OccurrenceIndex - other.OccurrenceIndex;
            }
            if (result == 0)
            {
                result = ActionIndex - other.ActionIndex;
            }

            return result;
        }
    }

    /// <summary>
    /// Takes focus on click so that mouse wheel input reaches this control.
    /// </summary>
    protected override void OnMouseDown(MouseEventArgs e)
    {
        base.OnMouseDown(e);
        Select();
    }

    protected override void OnMouseWheel(MouseEventArgs e)
    {
        base.OnMouseWheel(e);
        // One standard wheel notch (120) moves one row. Rolling up raises Value, which scrolls
        // toward earlier rows. It also counts as user scrolling and delays the automatic return to
        // now.
        _scrollY.Value += e.Delta / 100;
        _trackerReleasedTicks = Time.TickCount;
    }

    /// <summary>
    /// Rebuilds _nodes from the channels' events. For each occurrence up to four headers (preroll,
    /// start, stop, postroll) are made, one node for each stage bit of each action, all sorted
    /// within the occurrence and linked before being merged with the marker and sorted as a whole.
    /// </summary>
    private void BuildNodeList()
    {
        // We only want schedules in the display range
        var displayBegin = RangeBegin;
        var displayEnd = RangeEnd;

        var nodeGroup = new CollectionsGeneric.List<ActionNode>();
        _nodes.Clear();

        var occurrenceIndex = 0;
        foreach (var channel in Channels)
        {
            foreach (var scheduledEvent in channel.Events)
            {
                var scheduleConflictTime = displayBegin;

                // Passes one tick past the range start, and stops at the first occurrence that
                // begins after the range end.
                foreach (var occurrence in scheduledEvent.OccurrencesAfter(scheduleConflictTime.AddTicks(1)))
                {
                    if (occurrence.Begin > displayEnd)
                    {
                        break;
                    }
                    
                    var begin = occurrence.ModifiedBegin;
                    var end = occurrence.ModifiedEnd;

                    if (occurrence.IsDisabled)
                    {
                        // Disabled occurrences are not shown
                        continue;
                    }

                    var hasPrerollTime = scheduledEvent.Preroll != TimeSpan.Zero;
                    var hasPostrollTime = scheduledEvent.Postroll != TimeSpan.Zero;

                    // Without preroll or postroll, those rows sit one tick before the start or one
                    // tick after the end, so they sort right next to the start and stop rows.
                    var prerollBeginTime = hasPrerollTime ? occurrence.ModifiedPrerollBegin : begin.AddTicks(-1);
                    var postrollEndTime = hasPostrollTime ? occurrence.ModifiedPostrollEnd : end.AddTicks(1);

                    // Subtract 40 ms so end actions show up just before the end
                    end = end.AddMilliseconds(-40);
                    postrollEndTime = postrollEndTime.AddMilliseconds(-40);

                    nodeGroup.Clear();

                    // Copy over the rows not in the event, and group the rows in the event, adding the
                    //  new 'header' rows at the right order
                    var actionIndex = 0;
                    // Slots 0 to 3 hold the preroll, start, stop and postroll headers; each is
                    // created by the first action that uses that stage.
                    var actionList = new ActionNode[4];

                    foreach (var act in scheduledEvent.Actions)
                    {
                        // Each bit of the action's stage yields its own node. After bit 128 the
                        // byte shift wraps to 0, so exactly eight bits are tested.
                        for (Byte flag = 1; (flag > 0); flag <<= 1)
                        {
                            var stageFlag = (EventStage)((Byte)act.EventStage & flag);
                            if (stageFlag == EventStage.None)
                            {
                                continue;
                            }

                            // occurrenceIndex runs across all channels and events, so every
                            // occurrence in the build gets a distinct value for sorting and
                            // colouring.
                            var node = new ActionNode(scheduledEvent) { Stage = stageFlag, ActionIndex = actionIndex, Action = act, OccurrenceIndex = occurrenceIndex };

                            switch (stageFlag)
                            {
                                case EventStage.Preroll:
                                    if (actionList[0] is null)
                                    {
                                        actionList[0] = new ActionNode(prerollBeginTime, scheduledEvent, null, stageFlag);
                                    }
                                    node.Time = prerollBeginTime;
                                    node.HasTimeLabel = hasPrerollTime;
                                    actionList[0].HasTimeLabel = hasPrerollTime;
                                    break;
                                case EventStage.Start:
                                    if (actionList[1] is null)
                                    {
                                        actionList[1] = new ActionNode(begin, scheduledEvent, null, stageFlag);
                                    }
                                    node.Time = begin;
                                    break;
                                case EventStage.Stop:
                                    // One-shot occurrences have no stop row and no stop header.
                                    if (occurrence.IsOneShot)
                                    {
                                        node = null;
                                    }
                                    else
                                    {
                                        if (actionList[2] is null)
                                        {
                                            // When this is the first such instance, create a pseudo action
                                            actionList[2] = new ActionNode(end, scheduledEvent, null, stageFlag);
                                        }
                                        node.Time = end;
                                        // Some 'special' actions have been changed to an
                                        // End Action, display the name of that action instead
                                        if (act.EventStage != stageFlag)
                                        {
                                            node.IsEndAction = true;
                                        }
                                    }
                                    break;
                                case EventStage.Postroll:
                                    if (actionList[3] is null)
                                    {
                                        actionList[3] = new ActionNode(postrollEndTime, scheduledEvent, null, stageFlag);
                                    }
                                    node.Time = postrollEndTime;
                                    node.HasTimeLabel = hasPostrollTime;
                                    actionList[3].HasTimeLabel = hasPostrollTime;
                                    // Some 'special' actions have been changed to an
                                    //  End Action, display the name of that action instead
                                    if (act.EventStage != stageFlag)
                                    {
                                        node.IsEndAction = true;
                                    }
                                    break;
                                case EventStage.None:
                                default:
                                    break;
                            }

                            if (node is not null)
                            {
                                // No 'end' actions if we end immediately
                                if (!((node.IsEndAction) && (scheduledEvent.EndAction == EndAction.Immediate)))
                                {
                                    // With an immediate end, end actions are left out, but their
                                    // header stays.
                                    nodeGroup.Add(node);
                                }
                            }
                        }
                        actionIndex++;
                    }

                    foreach (var node in actionList)
                    {
                        // The headers are created without an occurrence index, so one is assigned
                        // here so they sort with their own occurrence.
                        if (node == null) continue;
                        node.OccurrenceIndex = occurrenceIndex;
                        nodeGroup.Add(node);
                    }

                    // At this point we can sort the group so that it's ordered by time

                    nodeGroup.Sort();

                    // Group is ordered by time, now mark the first event, find its end and so on

                    var prevIndex = -1;
                    // Headers are linked in time order through EndNode: the first is flagged, and
                    // each points to the next. OnPaint uses the chain to carry the lane down and
                    // draw the bars.
                    for (Int32 i = 0; i < nodeGroup.Count; i++)
                    {
                        if (nodeGroup[i].IsHeader)
                        {
                            if (prevIndex >= 0)
                            {
                                nodeGroup[prevIndex].EndNode = nodeGroup[i];
                            }
                            else
                            {
                                nodeGroup[i].IsFirstEventNode = true;
                            }
                            prevIndex = i;
                        }
                    }
                    if (prevIndex >= 0)
                    {
                        nodeGroup[prevIndex].IsLastEventNode = true;
                    }

                    // Now that all rows are ordered, store in the list
                    _nodes.AddRange(nodeGroup);
                    // Advanced once per shown occurrence; disabled occurrences are skipped before
                    // this point and do not use up an index.
                    occurrenceIndex++;
                }
            }
        }

        // The marker has no event and no action, which makes it both IsTimeMarker and IsHeader;
        // OnPaint excludes it from header styling.
        var currTime = new ActionNode(_now, null, null, EventStage.None);
        _nodes.Add(currTime);

        _nodes.Sort();

        _nowNodeIndex = _nodes.IndexOf(currTime);

        // Update our EndRow index, since needed for drawing
        UpdateEndNodeIndices();

        // Every rebuild scrolls to now, resetting the user's scroll position.
        ScrollToNow();
    }

    /// <summary>
    /// Refreshes each cached EndNodeIndex by searching the list for each linked node. It must run
    /// after any change in row order, because OnPaint sizes the bars from these indices.
    /// </summary>
    private void UpdateEndNodeIndices()
    {
        foreach (var node in _nodes)
        {
            if (node.EndNode is not null)
            {
                node.EndNodeIndex = _nodes.IndexOf(node.EndNode);
            }
        }
    }

    /// <summary>
    /// Offset applied by OnPaint: zero horizontally, and vertically minus the number of rows
    /// scrolled past, times the row height.
    /// </summary>
    public Point ViewScrollPosition
    {
        get
        {
            Point p = new Point();

            Size s = GetCanvasRect().Size;

            p.X = 0;
            p.Y = -((_scrollY.Max - _scrollY.CurrentValue) * NodeHeight);

            return p;
        }
    }

    public Point ViewMargin => MARGIN;
    public PointF ViewScale => WinFormsTools.IdentityScale;

    /// <summary>
    /// Client area inset by the margin with the slider width removed. Example: a 400x300 client
    /// with the 25-pixel slider gives (3, 3, 369, 294).
    /// </summary>
    private Rectangle GetCanvasRect()
    {
        Rectangle canvasRect = ClientRectangle;
        canvasRect.X += MARGIN.X;
        canvasRect.Y += MARGIN.Y;
        canvasRect.Width -= (MARGIN.Y * 2) + _scrollY.Width;
        canvasRect.Height -= MARGIN.X * 2;
        return canvasRect;
    }

    /// <summary>
    /// Rebuilding also scrolls back to now, through ScrollToNow at the end of BuildNodeList.
    /// </summary>
    private void Schedule_Refresh(Object sender, EventArgs e)
    {
        BuildNodeList();
    }

    /// <summary>
    /// Disposes the pens, the marker brush, the local timer and the container, and unhooks from the
    /// schedule. The stock brushes in EventBrushes are shared and are left alone.
    /// </summary>
    protected override void Dispose(Boolean disposing)
    {
        if (disposing)
        {
            foreach (var pen in EventPens)
            {
                if (pen is not null)
                {
                    pen.Dispose();
                }
            }

            if (TimeMarkerBrush is not null)
            {
                TimeMarkerBrush.Dispose();
            }
            
            if (_localTimer is not null)
            {
                _localTimer.Dispose();
            }
            if (components is not null)
            {
                components.Dispose();
            }

            Kernel.Instance.Schedule.Refresh -= Schedule_Refresh;
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Creates the container that later owns the local timer created in Load.
    /// </summary>
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        SuspendLayout();
        ResumeLayout(false);
    }

}
