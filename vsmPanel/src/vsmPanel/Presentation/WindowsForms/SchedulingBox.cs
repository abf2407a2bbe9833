/*
 * Draws and drives an interactive scheduling timeline with one horizontal band per channel, time
 * running left to right at a pixels-per-minute zoom, each event occurrence drawn as a node, and a
 * live "now" line with start countdowns. BuildVisualNodeList turns the schedule's events into
 * VisualNode objects for a window six hours wider than the visible time frame on each side. It
 * stacks overlapping nodes into sub-rows and sizes each channel band, and OnPaint then renders
 * time bar, bands, nodes, headers and now line from that list. TimerTick, called from outside,
 * moves the clock, animates and re-frames the view. Mouse input, buttons and the context menu
 * select nodes, navigate and create or change events, which are sent out as remote messages
 * through the panel context; the schedule's Refresh and EventRemoved events trigger a rebuild, and
 * Load must run once after construction to get that context, restore the zoom and jump to now.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using vsmPanel.Data.Export;
using vsmPanel.Discovery;
using vsmPanel.Data;
using vsmPanel.Remote.Messages;
using vsmPanel.Lib.Controls.Forms;
using vsmPanel.Lib.Controls.Forms.Drawing;
using vsmPanel.Lib.Controls.Wpf.Extensions;
using vsmPanel.Lib.Drawing;
using vsmPanel.Lib.Extensions;
using vsmPanel.Presentation.State;
using vsmPanel.PresentationBinding;
using vsmPanel.Lib;
using vsmPanel.Presentation.WindowsForms.Extensions;
using Win32Window = vsmPanel.Lib.Win32Window;
using vsmPanel.Services;
using vsmPanel.Properties;
using vsmPanel.Presentation.Dialogs;

namespace vsmPanel.Presentation.WindowsForms
{
	public class SchedulingBox : Control, IDocumentView
	{
		private const int MARGIN_ChannelsTop = 5;

		/// <summary>
		/// Band and sub-row height in pixels outside view-only mode; it becomes m_nChannelHeight,
		/// which is also the vertical step CalculateNodeOffsets uses when it pushes an overlapping
		/// node into the next sub-row.
		/// </summary>
		private const int RowHeight_Normal = 50;

		/// <summary>
		/// Height of the time-bar strip above the channels in editable mode; GetChannelsRect places
		/// the first band this many pixels plus 5 below the canvas top.
		/// </summary>
		private const int TimeBarWidth_Normal = 20;

		/// <summary>
		/// Time-bar height in view-only mode; the same value of 30 is also reused as the
		/// arrow-button width, as a minute divisor in DrawTimeBar, as a description cut length and
		/// as the 30-minute default duration in NewEvent.
		/// </summary>
		private const int TimeBarWidth_Large = 30;

		/// <summary>
		/// Width of the left header strip; clicks whose x is below it act on the channel (collapse,
		/// select) rather than on nodes.
		/// </summary>
		private const int ChannelHeaderWidth = 24;

		/// <summary>
		/// Counts every occurrence BuildVisualNodeList visits for one event in one channel, whether
		/// or not it is added, so a long series stops after this many.
		/// </summary>
		private const int MaxNodes = 5000;

		private const int MinReportingNodeWidth = 50;

		/// <summary>
		/// Fill for bands whose ChannelType is Reporting, and the colour that decides black or
		/// white outline pens for their nodes.
		/// </summary>
		private static readonly Color ReportingChannelBackColor = Color.Orange;

		/// <summary>
		/// The pin button alternates between this and PinPositionColor_Signaled on every changed
		/// second while the position is pinned, so it visibly blinks.
		/// </summary>
		private static readonly Color PinPositionColor_Unsignaled = Color.FromArgb(224, Color.White);

		private static readonly Color PinPositionColor_Signaled = Color.FromArgb(224, Color.Gold);

		/// <summary>
		/// Initial ExportFileName; HasUserExportFileName is true only once the name differs from
		/// this value.
		/// </summary>
		private readonly string _defaultExportFileName = "SchedulerExport";

		/// <summary>
		/// Nodes whose preroll begins less than this long after now get a "m:ss" countdown label
		/// beside the now line in DrawNowLine.
		/// </summary>
		private static readonly TimeSpan CountdownTime = new(0, 2, 0);

		/// <summary>
		/// Length in days of the default export range; zero makes ExportButton_Click fall back to
		/// seven days.
		/// </summary>
		private int _duration;

		/// <summary>
		/// Start day of the default export range; the default DateTime value is replaced by today
		/// when the export dialog opens.
		/// </summary>
		private DateTime _begin;

		/// <summary>
		/// Position of one labelled time-bar tick, recorded by DrawTimeBar and read by DrawChannel
		/// to draw the matching vertical grid line across every band.
		/// </summary>
		private struct TimeLine
		{
			public TimeLine(int x, DateTime time, bool isThreshold)
			{
				// A struct constructor must fully assign the struct before auto-property setters
				// can be called, so the instance is zeroed first; without it the compiler rejects
				// the assignments below.
				this = default;
				X = x;
				Time = time;
				IsThreshold = isThreshold;
			}

			/// <summary>
			/// Document x in pixels, measured from m_dtBegin at the current zoom.
			/// </summary>
			public int X { get; set; }

			/// <summary>
			/// True when the tick falls on midnight (hour and minute both zero).
			/// </summary>
			public bool IsThreshold { get; set; }

			public DateTime Time { get; set; }
		}

		/// <summary>
		/// Snapshot taken when the context menu opens on right-click, so each menu handler acts on
		/// the event, node and mouse position that were under the cursor then rather than on the
		/// current selection.
		/// </summary>
		private class ContextMenuTag
		{
			public ContextMenuTag(ScheduledEvent scheduledEvent, VisualNode node, MouseEventArgs args)
			{
				Event = scheduledEvent;
				Node = node;
				Args = args;
			}

			public ScheduledEvent Event { get; private set; }

			public VisualNode Node { get; private set; }

			public MouseEventArgs Args { get; private set; }
		}

		/// <summary>
		/// One occurrence of an event as drawn in one particular channel; an event assigned to two
		/// channels yields two VisualNodes. Sorting and binary search over m_aVisualNodes rely on
		/// CompareTo, which orders by ModifiedPrerollBegin only.
		/// </summary>
		internal sealed class VisualNode : ScheduledEvent.Node, IComparable<VisualNode>
		{
			/// <summary>
			/// Copies every field of the schedule's node into the base, then binds it to the owning
			/// box (for the offset table) and the channel it is drawn in.
			/// </summary>
			public VisualNode(SchedulingBox owner, ScheduledEvent.Node node, SchedulingChannel channel)
				: base(node.Event, node.Begin, node.End, node.Modified, node.HasConflict, node.Occurrence)
			{
				Owner = owner;
				Channel = channel;
				// A node with an event must be drawn in one of that event's own channels; any
				// other channel raises ArgumentException, while an event-less node skips the
				// check.
				if (node.Event != null && !node.Event.Channels.Contains(channel))
					throw new ArgumentException("channel");
			}

			/// <summary>
			/// Probe node carrying only a begin time, used by FindNextNode and FindPreviousNode as
			/// the search key for List.BinarySearch; it has no event, channel or owner.
			/// </summary>
			internal VisualNode(DateTime begin)
				: base(null, begin, DateTime.MinValue, null, false, null)
			{
			}

			public SchedulingBox Owner { get; private set; }

			public SchedulingChannel Channel { get; private set; }

			/// <summary>
			/// The vertical sub-row offset in pixels inside the channel band. It lives in the
			/// owner's m_dicOffsets keyed by event and then channel, so every occurrence of one
			/// event in one channel shares the same value; reading returns -1 when none is stored,
			/// and writing is ignored for a node without event or channel.
			/// </summary>
			public int Offset
			{
				get
				{
					IDictionary<SchedulingChannel, int> offsets;
					int result;
					if (Event != null && Channel != null && Owner.m_dicOffsets.TryGetValue(Event, out offsets) && offsets.TryGetValue(Channel, out result))
						return result;
					return -1;
				}
				set
				{
					if (Event != null && Channel != null)
					{
						IDictionary<SchedulingChannel, int> offsets;
						if (!Owner.m_dicOffsets.TryGetValue(Event, out offsets))
						{
							offsets = new Dictionary<SchedulingChannel, int>();
							Owner.m_dicOffsets[Event] = offsets;
						}
						offsets[Channel] = value;
					}
				}
			}

			/// <summary>
			/// Packs the channel index of the event's primary channel into the upper 32 bits and
			/// the offset into the lower 32, giving one key per drawn row. Example: index 2 and
			/// offset 100 give (2 &lt;&lt; 32) | 100 = 8589934692. DrawNowLine uses it to show at
			/// most one countdown per row.
			/// </summary>
			public long GetRowIdentifier(SchedulingChannel[] channels)
			{
				int channelIndex = 0;
				if (Event != null)
					channelIndex = Array.IndexOf(channels, Event.PrimaryChannel);

				return ((long)channelIndex << 32) | (uint)Offset;
			}

			/// <summary>
			/// End of the occurrence plus the event's postroll; a node without event adds nothing.
			/// </summary>
			public DateTime EndActionTime
			{
				get { return End + (Event != null ? Event.Postroll : TimeSpan.Zero); }
			}

			/// <summary>
			/// Reads the clock directly instead of the box's m_dtNow, so it can differ from what
			/// was last painted by up to one timer cycle.
			/// </summary>
			public bool IsCurrentlyActive
			{
				get
				{
					var now = Base.Time.Instance.Now;
					return now >= ModifiedPrerollBegin && now < ModifiedPostrollEnd;
				}
			}

			/// <summary>
			/// Only an occurrence definition marked infinite counts; a node without occurrence is
			/// finite.
			/// </summary>
			public bool IsInfinite
			{
				get { return Occurrence != null && Occurrence.IsInfinite; }
			}

			/// <summary>
			/// Full visual length from preroll start to postroll end, the span GetNodeRect draws.
			/// </summary>
			public TimeSpan ModifiedPrerollToPostrollDuration
			{
				get { return ModifiedPostrollEnd - ModifiedPrerollBegin; }
			}

			public override string ToString()
			{
				return $"{(Event != null ? Event.Name : String.Empty)}: {ModifiedPrerollBegin.ToShortTimeString()}-{ModifiedPostrollEnd.ToShortTimeString()}";
			}

			/// <summary>
			/// Tooltip text shown by timerMouseHover_Tick. The long form with begin, end and
			/// duration is used when the event has no channel RSNs or is a scheduling node; any
			/// other event that has channels gets only the begin time and no action list.
			/// </summary>
			public string Description
			{
				get
				{
					var description = new StringBuilder();
					var simpleMsg = true;
					var scheduledEvent = Event;
					var occurrence = Occurrence;
					var dttmFrmt = UserSettings.Instance.DateTimeFormat;

					// A weekly repetition puts the warning text and a blank line first.
					if (occurrence != null && occurrence.RepeatMode == RepeatMode.Weekly) {
						description.AppendLine(Properties.Resources.WeeklyEventWarning);
						description.AppendLine();
					}

					if (scheduledEvent != null && scheduledEvent.ChannelRsns.Any())
					{
						// Only scheduling-node events list their system nick and all assigned
						// channels.
						simpleMsg = scheduledEvent.IsSchedulingNode;
						if (simpleMsg) {
							description.AppendLine($"{Properties.Resources.SystemNick}: {scheduledEvent.SystemNick}");
							description.Append($"{Properties.Resources.ChannelAssignment}: ");
							foreach (var channel in scheduledEvent.Channels)
								description.Append($"{channel.ToString()}, ");
							// Drops the ", " left behind after the last channel name before ending
							// the line.
							description.Remove(description.Length - 2, 2);
							description.Append(Environment.NewLine);
						}
					}

					if (simpleMsg) {
						description.AppendLine($"{Properties.Resources.BeginTime}:\t {ModifiedPrerollBegin.ToString(dttmFrmt)}");
						description.AppendLine($"{Properties.Resources.EndTime}:\t {ModifiedPostrollEnd.ToString(dttmFrmt)}");
						description.AppendLine($"{Properties.Resources.Duration}: {ModifiedPrerollToPostrollDuration.ToString()}");
					}
					else {
						description.AppendLine($"{Properties.Resources.BeginTime}: {ModifiedPrerollBegin.ToString(dttmFrmt)}");
					}

					// Comment, annotation and action texts pass through ReplaceeControlCharacters
					// so line breaks and tabs inside them do not break the tooltip layout.
					if (scheduledEvent != null) {
						description.AppendLine($"{Properties.Resources.Comment}:");
						description.AppendLine($"  {scheduledEvent.Comment.ReplaceeControlCharacters("\\ ", true, true)}");

						description.AppendLine($"{Properties.Resources.Annotations}:");
						// Collects the annotation indexes of every event channel whose name equals
						// this node's channel, so only annotations defined for the channel being
						// hovered are listed.
						var channelAnnotationIndexes = scheduledEvent.Channels.Where(channel => channel.Name == Channel.Name).SelectMany(ch => ch.Annotations.Select(anno => anno.Index)).ToList();
						foreach (var annotation in scheduledEvent.Annotations)
						{
							if (channelAnnotationIndexes.Any(x => x == annotation.Key))
							{
								var strValue = annotation.Value.ToString().ReplaceeControlCharacters("\\ ", true, true);
								if (strValue.Length > 80)
									strValue = strValue.Substring(0, Math.Min(strValue.Length, TimeBarWidth_Large)) + "...";
								// Single requires exactly one annotation of this node's channel
								// with the key and throws otherwise.
								description.AppendLine($" {(Channel.Annotations.Single(anno => anno.Index == annotation.Key).Title + " : " + strValue)}");
							}
						}

						if (simpleMsg && scheduledEvent.Actions.Any())
						{
							description.AppendLine($"{Properties.Resources.Actions}:");
							foreach (var action in scheduledEvent.Actions)
								description.AppendLine($"  {action.ToString().ReplaceeControlCharacters("\\ ", true, true)}");
						}
					}

					return description.ToString();
				}
			}

			/// <summary>
			/// Orders by ModifiedPrerollBegin alone; two nodes starting at the same moment compare
			/// equal whatever their channel or event.
			/// </summary>
			public int CompareTo(VisualNode other)
			{
				if (ModifiedPrerollBegin > other.ModifiedPrerollBegin) return 1;
				if (ModifiedPrerollBegin < other.ModifiedPrerollBegin) return -1;
				return 0;
			}
		}

		/// <summary>
		/// Pairs a channel with its own node list during BuildVisualNodeList, so offsets can be
		/// laid out per channel while m_aVisualNodes holds all nodes of all channels.
		/// </summary>
		private struct ChannelNodeList
		{
			public List<VisualNode> list;

			public SchedulingChannel channel;
		}

		/// <summary>
		/// Horizontal scroll slider; its Value is the document x at the left edge of the canvas,
		/// and its Max is set by UpdateScrollBars from document and canvas width.
		/// </summary>
		private Slider m_cScrollX;

		/// <summary>
		/// Vertical scroll slider with inverted sense: Value equal to Max shows the top of the
		/// channels, and ViewScrollPosition offsets by Max minus CurrentValue.
		/// </summary>
		private Slider m_cScrollY;

		private TouchButton m_cZoomInButton;

		private TouchButton m_cZoomOutButton;

		private TouchButton m_cNewEventButton;

		private TouchButton m_cNextEventButton;

		private TouchButton m_cPrevEventButton;

		private ToolTip m_cToolTip;

		private TouchButton m_cGotoButton;

		private TouchButton m_cExportButton;

		private TouchButton m_cNowButton;

		private TouchButton m_cNextGapButton;

		private TouchButton m_cPinPositionButton;

		/// <summary>
		/// X is the left margin and Y the height of the button header strip above the time bar; the
		/// header buttons are sized from this Y.
		/// </summary>
		private readonly Point MARGIN = new(0, 30);

		/// <summary>
		/// Converts between control coordinates and scrolled document coordinates; every hit test
		/// and paint transform goes through it.
		/// </summary>
		private CoordinateConverter m_oCC;

		/// <summary>
		/// Pixels per minute for each zoom level; the zoom buttons move one index at a time, and
		/// the saved per-panel setting stores the pixel value rather than the index.
		/// </summary>
		private static readonly int[] ZoomSteps = new int[9] { 1, 2, 5, 10, 15, 20, 30, 60, 180 };

		private Color m_clrButtonBackground = Color.FromArgb(224, Color.White);

		private int m_nScrollBarWidth = 25;

		/// <summary>
		/// Index into ZoomSteps; 1 gives 2 px per minute until Load restores the saved value.
		/// </summary>
		private int m_nZoomStep = 1;

		/// <summary>
		/// Current pixels per minute, always ZoomSteps[m_nZoomStep]. Example: at 5 a one-hour event
		/// is 300 px wide.
		/// </summary>
		private int m_nTimeZoom = ZoomSteps[1];

		private int m_nTimeBarWidth;

		/// <summary>
		/// Height of one sub-row in the current mode: RowHeight_Normal when editable,
		/// RowHeight_Large in view-only mode.
		/// </summary>
		private int m_nChannelHeight;

		/// <summary>
		/// Band height used for a collapsed channel in place of its computed height.
		/// </summary>
		private int m_nChannelHeight_Collapsed = 10;

		/// <summary>
		/// When true, m_dtBegin is cut to a whole minute and time-bar ticks start at x 0; when
		/// false the first tick is shifted to the next full minute.
		/// </summary>
		private bool m_bUpdateOnFullMinute = true;

		/// <summary>
		/// Left edge of the document in time: document x 0 maps to this instant. Set by
		/// UpdateTimeFrame as the reference time minus the past-range setting.
		/// </summary>
		private DateTime m_dtBegin = DateTime.MaxValue;

		/// <summary>
		/// Refilled on every DrawTimeBar call; only ticks inside that call's clip rectangle are
		/// stored.
		/// </summary>
		private readonly List<TimeLine> m_aTimeLine = new List<TimeLine>();

		/// <summary>
		/// All nodes of all shown channels, sorted by ModifiedPrerollBegin so the FindNextNode and
		/// FindPreviousNode binary searches work; rebuilt from scratch by BuildVisualNodeList.
		/// </summary>
		private readonly List<VisualNode> m_aVisualNodes = new List<VisualNode>();

		/// <summary>
		/// Sub-row offsets per event and channel, filled by CalculateNodeOffsets through
		/// VisualNode.Offset and emptied on every rebuild.
		/// </summary>
		private readonly IDictionary<ScheduledEvent, IDictionary<SchedulingChannel, int>> m_dicOffsets = new Dictionary<ScheduledEvent, IDictionary<SchedulingChannel, int>>();

		/// <summary>
		/// Node drawn with marching ants; zoom and navigation work around it, and the right-click
		/// menu and channel assignment act on it.
		/// </summary>
		private VisualNode m_oSelectedNode;

		/// <summary>
		/// Index in m_aVisualNodes of the first node starting at or after now, or -1; DrawNowLine
		/// starts its countdown scan there.
		/// </summary>
		private int m_nNextVisualNode = -1;

		/// <summary>
		/// Start of the time range m_aVisualNodes covers, six hours before m_dtBegin at build time;
		/// UpdateTimeFrame compares against it to decide on a rebuild.
		/// </summary>
		private DateTime m_dtBeginNodes = DateTime.MinValue;

		/// <summary>
		/// End of the range m_aVisualNodes covers, six hours after m_dtEnd at build time.
		/// </summary>
		private DateTime m_dtEndNodes = DateTime.MaxValue;

		/// <summary>
		/// Toggled on every refresh of the now state; blinking events that are current are drawn
		/// faded while it is false.
		/// </summary>
		private bool m_bBlinkOn = true;

		/// <summary>
		/// Begin time of a selection that must survive a rebuild; BuildVisualNodeList reselects the
		/// first node of m_oSelectEvent at or after it, then clears both.
		/// </summary>
		private DateTime m_dtSelectNode = DateTime.MinValue;

		private bool m_bShowHeader = true;

		/// <summary>
		/// Animated dashed outline for the selected node; m_nAnimationTicks drives its phase.
		/// </summary>
		private readonly MarchingAnts m_oAnts = new MarchingAnts(Color.Black);

		/// <summary>
		/// View-only band height, settable through RowHeight_Large.
		/// </summary>
		private int m_nRowHeight_Large = 87;

		/// <summary>
		/// Right edge of the document in time, the reference time plus the future-range setting.
		/// </summary>
		private DateTime m_dtEnd;

		/// <summary>
		/// Clock value from the last SetNow; colour choices, countdowns and "next node" are
		/// computed against it.
		/// </summary>
		private DateTime m_dtNow;

		/// <summary>
		/// True while the view follows the current time; the now line and its labels are red then
		/// and blue after jumping elsewhere.
		/// </summary>
		private bool m_bNow = false;

		/// <summary>
		/// Clock value captured at the last change of the seconds digit; the now line is drawn
		/// there.
		/// </summary>
		private DateTime m_dtNowRounded;

		/// <summary>
		/// RSNs of the channels shown, in display order; Channels resolves them against the
		/// schedule and skips any no longer present.
		/// </summary>
		private ulong[] m_aChannelRsns;

		private SchedulingChannel m_oSelectedChannel;

		/// <summary>
		/// Band height per channel index, as returned by the offset layout; index matches Channels.
		/// </summary>
		private int[] m_aChannelHeights;

		/// <summary>
		/// Collapse flag per channel index; BuildVisualNodeList keeps existing flags by index when
		/// the channel count changes.
		/// </summary>
		private bool[] m_aChannelsCollapsed;

		/// <summary>
		/// Set once the mouse leaves m_rcDragTest with the button held; from then on moves draw the
		/// new-event frame.
		/// </summary>
		private bool m_bDragging;

		/// <summary>
		/// Screen point where the drag frame starts: the mouse x and the top of the sub-row under
		/// the press.
		/// </summary>
		private Point m_ptDragOrigin;

		/// <summary>
		/// Screen rectangle around the press point; leaving it starts a drag. Empty when no drag
		/// can start.
		/// </summary>
		private Rectangle m_rcDragTest;

		/// <summary>
		/// Screen rectangle of the reversible frame currently drawn, needed to erase it on the next
		/// move.
		/// </summary>
		private Rectangle m_rcDrag;

		/// <summary>
		/// Time of the last mouse move; the tooltip only appears after the pointer has rested 500
		/// units of Base.Time.TickCount.
		/// </summary>
		private int m_nHoverTicks;

		/// <summary>
		/// Per-paint cache of GDI objects by colour, filled by the Create* helpers and disposed at
		/// the end of OnPaint, so objects taken from it must not be kept past one paint.
		/// </summary>
		private readonly Dictionary<Color, Brush> m_dicSolidBrushes = new Dictionary<Color, Brush>();

		private readonly Dictionary<Color, Pen> m_dicSolidPens = new Dictionary<Color, Pen>();

		private readonly Dictionary<Color, Pen> m_dicDottedPens = new Dictionary<Color, Pen>();

		private readonly Dictionary<Color, Pen> m_dicDashedPens = new Dictionary<Color, Pen>();

		/// <summary>
		/// Event of the pending selection; see m_dtSelectNode.
		/// </summary>
		private ScheduledEvent m_oSelectEvent;

		private bool m_bViewOnly;

		private bool m_bReadOnly;

		/// <summary>
		/// First row to show in view-only mode; ViewScrollPosition shifts the view up by this many
		/// rows.
		/// </summary>
		private int m_nRowOffset;

		/// <summary>
		/// Number of rows CalculateDrawHeight sizes the view-only control for.
		/// </summary>
		private int m_nRows;

		private int m_nAnimationTicks;

		/// <summary>
		/// Byte counter incremented on every TimerTick; it wraps at 256, a multiple of 8, so the
		/// every-2nd and every-8th tick cadence holds across the wrap.
		/// </summary>
		private byte m_uPaintCycle;

		/// <summary>
		/// Node whose tooltip is showing, so the same tooltip is not reopened on every hover tick.
		/// </summary>
		private VisualNode m_oTooltipNode;

		/// <summary>
		/// Images loaded at the start of each OnPaint and disposed at its end; they are only valid
		/// during painting.
		/// </summary>
		private Image m_bmModifiedNode;

		private Image m_bmInfiniteNode;

		/// <summary>
		/// Defaults here are replaced by InitDstFixing when the DST option is on; after that
		/// Threshold2 is always one hour after Threshold1, and TimerTick adjusts events once now
		/// lies between them.
		/// </summary>
		private DateTime DaylightSavingTimeThreshold1 = new DateTime(2013, 3, 29, 3, 1, 0);

		private DateTime DaylightSavingTimeThreshold2 = new DateTime(2013, 3, 29, 4, 0, 0);

		/// <summary>
		/// Set when an edit dialog was requested remotely; CommandDialogOpen_Refresh consumes it,
		/// and TimerTick drops it after 10000 units of Base.Time.TickCount.
		/// </summary>
		private bool m_bExpectEditEvent;

		private int m_nExpectEditEventTicks;

		/// <summary>
		/// While pinned, timerResetNow no longer jumps the view back to now.
		/// </summary>
		private bool m_bPositionPinned;

		private Schedule _schedule;

		/// <summary>
		/// Obtained in Load; null before that, in which case remote messages are silently not sent.
		/// </summary>
		private PanelContext _panelContext;

		/// <summary>
		/// Set once the DST adjustment has run, so it runs at most once per control instance.
		/// </summary>
		private bool m_bDaylightSavingTimeOffsetsFixed;

		/// <summary>
		/// True when InitDstFixing found the nearest DST change more than a day ahead; the menu
		/// entry may then be used at any time and targets the previous change.
		/// </summary>
		private bool m_bDoFixingDaylightSavingTimeOffsetsManuel;

		private IContainer components;

		private ContextMenuStrip contextMenuStripEvent;

		private ToolStripMenuItem toolStripMenuItemNewEvent;

		private ToolStripMenuItem toolStripMenuItemEditEvent;

		private ToolStripMenuItem toolStripMenuItemRemoveEvent;

		private ToolStripMenuItem toolStripMenuItemDisableOccurrence;

		private System.Windows.Forms.Timer timerResetNow;

		private System.Windows.Forms.Timer timerMouseHover;

		private ToolStripMenuItem toolStripMenuItemModifyNode;

		private ToolStripSeparator toolStripSeparator1;

		private ToolStripSeparator toolStripSeparator2;

		private ToolStripSeparator toolStripSeparator3;

		private ToolStripMenuItem toolStripMenuItemPurgeChannel;

		private ToolStripMenuItem toolStripMenuItemEditChannels;

		private ToolStripMenuItem toolStripMenuItemChannelActionList;

		private ToolStripMenuItem toolStripMenuItemCloneEvent;

		private ToolStripMenuItem toolStripMenuItemCloneOccurrence;

		private ToolStripMenuItem toolStripMenuItemFixDstEvents;

		private ToolStripMenuItem toolStripMenuItemChannelAssignment;

		private ToolStripMenuItem toolStripMenuItemAcknowledgeEvent;

		/// <summary>
		/// Occurrences collected by NumberOfOcurrances and written out by ExportButton_Click.
		/// </summary>
		private readonly List<ScheduledEvent.Node> _nodesWithingSelection = new List<ScheduledEvent.Node>();

		/// <summary>
		/// Order matters: InternalConstruct creates controls and the schedule link, SetNow sets the
		/// clock that UpdateTimeFrame derives the frame from, and no channels exist yet so the
		/// first node build is empty.
		/// </summary>
		public SchedulingBox(SchedulingBoxWrapper wrapper)
		{
			Wrapper = wrapper;

			InternalConstruct();
			SetNow(Base.Time.Instance.Now);
			UpdateTimeFrame();
			ExportFileName = _defaultExportFileName;

			base.MouseWheel += SchedulingBox_MouseWheel;
		}

		/// <summary>
		/// The wheel delta is added straight to the slider value; with either Shift key down it
		/// scrolls horizontally instead, where wheel-up moves toward earlier times. Without Shift,
		/// wheel-up raises the inverted vertical value and so moves toward the top.
		/// </summary>
		private void SchedulingBox_MouseWheel(object sender, MouseEventArgs e)
		{
			if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) ||
					System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift)) {
				m_cScrollX.Value -= e.Delta;
				return;
			}

			m_cScrollY.Value += e.Delta;
		}

		/// <summary>
		/// Node outline: a rectangle whose bottom-right corner is cut off diagonally by 8 px, or by
		/// the full width for nodes 8 px wide or less.
		/// </summary>
		public static GraphicsPath GetNodePath(Rectangle rcNode)
		{
			GraphicsPath graphicsPath = new GraphicsPath();
			int cornerSize = ((rcNode.Width <= 8) ? rcNode.Width : 8);
			graphicsPath.AddLine(rcNode.Left, rcNode.Top, rcNode.Right, rcNode.Top);
			graphicsPath.AddLine(rcNode.Right, rcNode.Top, rcNode.Right, rcNode.Bottom - cornerSize);
			graphicsPath.AddLine(rcNode.Right, rcNode.Bottom - cornerSize, rcNode.Right - cornerSize, rcNode.Bottom);
			graphicsPath.AddLine(rcNode.Right - cornerSize, rcNode.Bottom, rcNode.Left, rcNode.Bottom);
			graphicsPath.CloseFigure();
			return graphicsPath;
		}

		/// <summary>
		/// Small right-angle triangle at the top-right corner with 8-px legs (or the width if
		/// narrower), filled by DrawVisualNode as the early and late action markers.
		/// </summary>
		public static GraphicsPath GetCornerPath(Rectangle rcNode)
		{
			GraphicsPath graphicsPath = new GraphicsPath();
			int cornerSize = ((rcNode.Width <= 8) ? rcNode.Width : 8);
			graphicsPath.AddLine(rcNode.Right - cornerSize, rcNode.Top, rcNode.Right, rcNode.Top);
			graphicsPath.AddLine(rcNode.Right, rcNode.Top, rcNode.Right, rcNode.Top + cornerSize);
			graphicsPath.CloseFigure();
			return graphicsPath;
		}

		public SchedulingBoxWrapper Wrapper { get; private set; }

		/// <summary>
		/// Resolves each RSN through the schedule on every enumeration, so channels removed from
		/// the schedule disappear without changing m_aChannelRsns; indexes used elsewhere refer to
		/// this filtered sequence.
		/// </summary>
		public IEnumerable<SchedulingChannel> Channels
		{
			get
			{
				if (m_aChannelRsns != null) {
					foreach (var rsn in m_aChannelRsns) {
						var channel = _schedule.Channels[rsn];
						if (channel != null) {
							yield return channel;
						}
					}
				}
			}
		}

		/// <summary>
		/// A channel order saved for this page item takes precedence over the incoming order; any
		/// set rebuilds all nodes and band heights.
		/// </summary>
		public ulong[] ChannelRsns
		{
			get { return m_aChannelRsns; }
			set
			{
				ulong[] channelOrder;
				UserSettings.Instance.ChannelOrder.TryGetValue(PageItemRsn, out channelOrder);
				if (channelOrder != null) {
					m_aChannelRsns = OrderChannels(value, channelOrder);
				}
				else {
					m_aChannelRsns = value;
				}
				BuildVisualNodeList();
			}
		}

		/// <summary>
		/// RSN of the page item bound to the wrapper; 0 when the data context is not a
		/// SchedulerPageItemProxy, which then also becomes the key for the saved channel order.
		/// </summary>
		public ulong PageItemRsn
		{
			get
			{
				var data = Wrapper.DataContext as SchedulerPageItemProxy;
				return data != null ? data.Rsn : 0;
			}
		}

		/// <summary>
		/// The value is clamped to plus or minus one billion; in view-only mode it becomes the band
		/// height at once and the nodes are re-laid out.
		/// </summary>
		public int RowHeight_Large
		{
			get { return m_nRowHeight_Large; }
			set
			{
				int height = Math.Max(Math.Min(value, 1000000000), -1000000000);
				m_nRowHeight_Large = height;
				if (m_bViewOnly)
				{
					m_nChannelHeight = height;
					BuildVisualNodeList();
				}
			}
		}

		/// <summary>
		/// Hiding the header also removes the time-bar strip from GetCanvasRect, GetChannelsRect
		/// and the coordinate helpers.
		/// </summary>
		public bool IsHeaderVisible {
			get { return m_bShowHeader; }
			set
			{
				m_bShowHeader = value;
				Invalidate(false);
			}
		}

		/// <summary>
		/// View-only mode forces zoom index 2 (5 px per minute), the large row and time-bar sizes,
		/// and hides every child control; leaving it restores normal sizes but keeps the zoom.
		/// </summary>
		public bool IsViewOnly
		{
			get { return m_bViewOnly; }
			set
			{
				m_bViewOnly = value;
				if (m_bViewOnly)
				{
					m_nZoomStep = 2;
					m_nTimeZoom = ZoomSteps[m_nZoomStep];
					m_nChannelHeight = RowHeight_Large;
					m_nTimeBarWidth = TimeBarWidth_Large;
				}
				else {
					m_nChannelHeight = RowHeight_Normal;
					m_nTimeBarWidth = TimeBarWidth_Normal;
				}
				foreach (Control control in Controls) {
					control.Visible = !m_bViewOnly;
				}

				BuildVisualNodeList();
			}
		}

		/// <summary>
		/// The new-event button is only restyled once it exists, since the setter may run before
		/// CreateChildControls. Menu items are handled separately in OnMouseUp.
		/// </summary>
		public bool IsReadOnly
		{
			get { return m_bReadOnly; }
			set
			{
				m_bReadOnly = value;
				if (m_cNewEventButton != null) {
					m_cNewEventButton.BackColor = m_bReadOnly ? Color.LightGray : m_clrButtonBackground;
					m_cNewEventButton.ForeColor = m_bReadOnly ? Color.DarkGray : Color.Black;
					m_cNewEventButton.Enabled = !m_bReadOnly;
				}
			}
		}

		/// <summary>
		/// Must be called after the control is placed in its panel: it gets the panel context,
		/// listens for dialog-open refreshes, restores the saved zoom, sizes the scroll bars, fills
		/// the channel-assignment menu and jumps to now.
		/// </summary>
		public void Load()
		{
			_panelContext = PanelEvents.RaiseRequestPanelContextEvent(Wrapper);

			if (_panelContext != null)
				_panelContext.PanelProxy.Commands.DialogOpen.Refresh += CommandDialogOpen_Refresh;

			var panelNr = _panelContext != null ? _panelContext.PanelProxy.Number : default;
			var zoomStepIndex = 1;
			// The saved value is pixels per minute, so it is looked up in ZoomSteps; a value not
			// in the table maps to the next larger step, capped at the last. Example: 25 gives ~6,
			// so step 6 (30 px); 400 gives ~9, capped to 8 (180 px).
			if (_panelContext != null && UserSettings.Instance.SchedulerZoomStep.ContainsKey(panelNr)) {
				zoomStepIndex = Array.BinarySearch(ZoomSteps, UserSettings.Instance.SchedulerZoomStep[panelNr]);
				if (zoomStepIndex >= 0) {
					m_nZoomStep = zoomStepIndex;
				}
				else {
					m_nZoomStep = Math.Min(~zoomStepIndex, ZoomSteps.Length - 1);
				}
			}
			m_nTimeZoom = ZoomSteps[m_nZoomStep];
			UpdateScrollBars(true);
			UpdateChannelAssignmentMenu();
			JumpTo(m_dtNow, true);

			if (RuntimeSettings.Instance.FixDaylightSavingsTimeOffset) {
				InitDstFixing();

				if (m_bDoFixingDaylightSavingTimeOffsetsManuel) {
					toolStripMenuItemFixDstEvents.Text = "Fix Post-TimeChange Events";
				}
			}
		}

		/// <summary>
		/// Selects which view-only rows this control shows; CalculateDrawHeight and
		/// ViewScrollPosition use the range.
		/// </summary>
		public void SetRowRange(int nOffset, int nCount)
		{
			m_nRowOffset = nOffset;
			m_nRows = nCount;
			Invalidate(false);
		}

		public int CalculateDrawHeight()
		{
			// Example in view-only mode with header: 4 rows at the default 87 px give 348 + 30 +
			// 30 + 5 = 413 px.
			if (m_bViewOnly) {
				if (!m_bShowHeader) {
					return m_nRows * RowHeight_Large;
				}
				// Height for the rows plus header margin, time bar and 5 px padding.
				return (m_nRows * RowHeight_Large) + MARGIN.Y + TimeBarWidth_Large + 5;
			}
			return (m_nRows * RowHeight_Normal) + MARGIN.Y + TimeBarWidth_Normal + 5;
		}

		/// <summary>
		/// Saved order first, keeping only RSNs that are present, then any remaining RSNs in their
		/// given order, duplicates removed. Example: present [3, 1, 2], order [2, 5, 3] gives [2,
		/// 3, 1].
		/// </summary>
		public ulong[] OrderChannels(ulong[] channelRsns, ulong[] channelOrder)
		{
			return channelOrder.Where(channelRsn => channelRsns.Contains(channelRsn))
							.Concat(channelRsns).Distinct().ToArray();
		}

		#region IDocumentView Members

		public string ExportFileName { get; set; }

		/// <summary>
		/// Compares with the default name, so a user who picks a file literally named
		/// "SchedulerExport" counts as not having chosen one.
		/// </summary>
		public bool HasUserExportFileName { get { return ExportFileName != _defaultExportFileName; } }

		#endregion

		/// <summary>
		/// Setup order: IsViewOnly fixes band and time-bar sizes before any layout;
		/// InitializeComponent must precede CreateChildControls because that wires the menu items
		/// and puts the tooltip in the components container; the size is set before the children
		/// exist, which is why OnSizeChanged checks them for null.
		/// </summary>
		private void InternalConstruct()
		{
			SetStyle(ControlStyles.SupportsTransparentBackColor, true);
			SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.UserPaint, true);
			m_oCC = new CoordinateConverter(this);
			IsViewOnly = false;
			DoubleBuffered = true;
			InitializeComponent();
			Size = new Size(100, 100);
			CreateChildControls();
			PositionChildControls();
			SuspendLayout();
			// Sliders and buttons become children here, so IsViewOnly's loop over Controls hides
			// exactly these twelve.
			Controls.AddRange(new Control[12] { m_cScrollX, m_cScrollY, m_cZoomInButton, m_cZoomOutButton, m_cNewEventButton, m_cGotoButton, m_cExportButton, m_cNowButton, m_cNextEventButton, m_cPrevEventButton, m_cNextGapButton, m_cPinPositionButton });
			ResumeLayout(false);
			m_nTimeZoom = ZoomSteps[m_nZoomStep];
			var kernel = Core.Kernel.Instance;
			// The box reads events and channels from the kernel's shared schedule and rebuilds
			// when that schedule reports a refresh or a removed event.
			_schedule = kernel.Schedule;
			_schedule.EventRemoved += Scheduling_EventRemoved;
			_schedule.Refresh += Scheduling_Refresh;
		}

		/// <summary>
		/// Builds the sliders and header and navigation buttons, and hooks the context-menu items;
		/// every child's MouseDown hides the tooltip and restarts the return-to-now countdown.
		/// </summary>
		private void CreateChildControls()
		{
			m_cScrollX = new Slider();
			m_cScrollX.BackColor = Color.FromArgb(32, Color.Gray);
			m_cScrollX.BarColor = Color.FromArgb(128, Color.White);
			m_cScrollX.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			m_cScrollX.HideLegend = true;
			m_cScrollX.Min = 0;
			// Placeholder range; UpdateScrollBars replaces Max with the real scrollable width.
			m_cScrollX.Max = 5000;
			m_cScrollX.ShowIncDec = false;
			m_cScrollX.IncDecStep = 10;
			m_cScrollX.ValueChanged += ScrollX_ValueChanged;
			m_cScrollX.MouseDown += Child_MouseDown;
			
			m_cScrollY = new Slider();
			m_cScrollY.Vertical = true;
			m_cScrollY.BackColor = Color.FromArgb(32, Color.Gray);
			m_cScrollY.BarColor = Color.FromArgb(128, Color.White);
			m_cScrollY.Anchor = AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Bottom;
			m_cScrollY.HideLegend = true;
			m_cScrollY.Min = 0;
			m_cScrollY.Max = 100;
			// Value at Max means scrolled to the top under this slider's inverted use.
			m_cScrollY.Value = 100;
			m_cScrollY.ShowIncDec = false;
			m_cScrollY.ValueChanged += ScrollY_ValueChanged;
			m_cScrollY.MouseDown += Child_MouseDown;

			m_cZoomInButton = new TouchButton();
			m_cZoomInButton.Size = new Size(35, (MARGIN.Y - 7));
			m_cZoomInButton.Location = new Point(2, 2);
			m_cZoomInButton.BackColor = m_clrButtonBackground;
			m_cZoomInButton.Image = Images.ZoomIn;
			m_cZoomInButton.Click += ZoomInButton_Click;
			m_cZoomInButton.MouseDown += Child_MouseDown;
			m_cZoomInButton.ForeColor = Color.Black;
			m_cZoomInButton.UseDesign = true;
			
			m_cZoomOutButton = new TouchButton();
			m_cZoomOutButton.Size = new Size(35, (MARGIN.Y - 7));
			m_cZoomOutButton.Location = new Point(40, 2);
			m_cZoomOutButton.BackColor = m_clrButtonBackground;
			m_cZoomOutButton.Image = Images.ZoomOut;
			m_cZoomOutButton.Click += ZoomOutButton_Click;
			m_cZoomOutButton.MouseDown += Child_MouseDown;
			m_cZoomOutButton.ForeColor = Color.Black;
			m_cZoomOutButton.UseDesign = true;

			m_cNewEventButton = new TouchButton();
			m_cNewEventButton.Size = new Size(80, (MARGIN.Y - 7));
			m_cNewEventButton.Location = new Point(80, 2);
			m_cNewEventButton.Text = Properties.Resources.NewEventButtonLabel;
			m_cNewEventButton.BackColor = m_clrButtonBackground;
			m_cNewEventButton.Click += NewEventButton_Click;
			m_cNewEventButton.MouseDown += Child_MouseDown;
			m_cNewEventButton.ForeColor = Color.Black;
			m_cNewEventButton.UseDesign = true;

			m_cNowButton = new TouchButton();
			m_cNowButton.Size = new Size(50, (MARGIN.Y - 7));
			m_cNowButton.Location = new Point(m_cNewEventButton.Right + 10, 2);
			m_cNowButton.Text = Properties.Resources.NowButtonLabel;
			m_cNowButton.BackColor = Color.White;
			m_cNowButton.Click += NowButton_Click;
			m_cNowButton.MouseDown += Child_MouseDown;
			m_cNowButton.ForeColor = Color.Black;
			m_cNowButton.UseDesign = true;

			m_cNextEventButton = new TouchButton();
			m_cNextEventButton.Size = new Size(TimeBarWidth_Large, m_nScrollBarWidth);
			m_cNextEventButton.BackColor = m_clrButtonBackground;
			m_cNextEventButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			m_cNextEventButton.Image = Images.Mini_Arrow_Right;
			m_cNextEventButton.Click += NextEventButton_Click;
			m_cNextEventButton.MouseDown += Child_MouseDown;
			m_cNextEventButton.ForeColor = Color.Black;
			m_cNextEventButton.UseDesign = true;

			m_cGotoButton = new TouchButton();
			m_cGotoButton.Size = new Size(50, (MARGIN.Y - 7));
			m_cGotoButton.Text = Properties.Resources.GotoButtonLabel;
			m_cGotoButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			m_cGotoButton.BackColor = m_clrButtonBackground;
			m_cGotoButton.Click += GotoButton_Click;
			m_cGotoButton.MouseDown += Child_MouseDown;
			m_cGotoButton.ForeColor = Color.Black;
			m_cGotoButton.UseDesign = true;

			m_cExportButton = new TouchButton();
			m_cExportButton.Size = new Size(50, (MARGIN.Y - 7));
			m_cExportButton.Text = Properties.Resources.ExportButtonLabel;
			m_cExportButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			m_cExportButton.BackColor = m_clrButtonBackground;
			m_cExportButton.Click += ExportButton_Click;
			m_cExportButton.MouseDown += Child_MouseDown;
			m_cExportButton.ForeColor = Color.Black;
			m_cExportButton.UseDesign = true;

			m_cPrevEventButton = new TouchButton();
			m_cPrevEventButton.Size = new Size(TimeBarWidth_Large, m_nScrollBarWidth);
			m_cPrevEventButton.BackColor = m_clrButtonBackground;
			m_cPrevEventButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			m_cPrevEventButton.Image = Images.Mini_Arrow_Left;
			m_cPrevEventButton.Click += PrevEventButton_Click;
			m_cPrevEventButton.MouseDown += Child_MouseDown;
			m_cPrevEventButton.ForeColor = Color.Black;
			m_cPrevEventButton.UseDesign = true;

			m_cNextGapButton = new TouchButton();
			m_cNextGapButton.Size = new Size(TimeBarWidth_Large, m_nScrollBarWidth);
			m_cNextGapButton.BackColor = m_clrButtonBackground;
			m_cNextGapButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			m_cNextGapButton.Image = Images.Gap_Arrow_Right;
			m_cNextGapButton.MouseClick += NextGapButton_MouseClick;
			m_cNextGapButton.MouseDown += Child_MouseDown;
			m_cNextGapButton.ForeColor = Color.Black;
			m_cNextGapButton.UseDesign = true;

			m_cPinPositionButton = new TouchButton();
			m_cPinPositionButton.Size = new Size(21, 19);
			m_cPinPositionButton.UseDesign = true;
			m_cPinPositionButton.Image = Images.Pin;
			m_cPinPositionButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			m_cPinPositionButton.BackColor = PinPositionColor_Unsignaled;
			m_cPinPositionButton.MouseClick += PinPositionButton_MouseClick;

			// Created with the components container so it is disposed together with the timers and
			// menu in Dispose.
			m_cToolTip = new ToolTip(components);
			m_cToolTip.ToolTipIcon = ToolTipIcon.Info;
			toolStripMenuItemNewEvent.Click += toolStripMenuItemNewEvent_Click;
			toolStripMenuItemEditEvent.Click += toolStripMenuItemEditEvent_Click;
			toolStripMenuItemCloneEvent.Click += toolStripMenuItemCloneEvent_Click;
			toolStripMenuItemCloneOccurrence.Click += toolStripMenuItemCloneOccurrence_Click;
			toolStripMenuItemRemoveEvent.Click += toolStripMenuItemRemoveEvent_Click;
			toolStripMenuItemDisableOccurrence.Click += toolStripMenuItemDisableOccurrence_Click;
			toolStripMenuItemModifyNode.Click += toolStripMenuItemModifyNode_Click;
			toolStripMenuItemPurgeChannel.Click += toolStripMenuItemPurgeChannel_Click;
			toolStripMenuItemEditChannels.Click += toolStripMenuItemEditChannels_Click;
			toolStripMenuItemChannelActionList.Click += toolStripMenuItemChannelActionList_Click;
			// The DST entry is shown only while the runtime DST option is set.
			toolStripMenuItemFixDstEvents.Visible = RuntimeSettings.Instance.FixDaylightSavingsTimeOffset;
			toolStripMenuItemFixDstEvents.Click += toolStripMenuItemFixDstEvents_Click;
			toolStripMenuItemAcknowledgeEvent.Click += toolStripMenuItemAcknowledgeEvent_Click;
		}

		/// <summary>
		/// Placement runs once at construction; afterwards the anchors move the controls. The 110
		/// px left of the horizontal slider holds the three 30-px navigation buttons with 5-px
		/// gaps.
		/// </summary>
		private void PositionChildControls()
		{
			Rectangle rectangle = ClientRectangle;
			m_cScrollX.Size = new Size(rectangle.Width - 110, m_nScrollBarWidth);
			m_cScrollX.Location = new Point(0, rectangle.Bottom - m_nScrollBarWidth);
			// The vertical slider spans from below the header and time bar down to the horizontal
			// slider, with 5 px spacing at both ends.
			m_cScrollY.Size = new Size(m_nScrollBarWidth, (rectangle.Height - m_nScrollBarWidth - 5) - MARGIN.Y - m_nTimeBarWidth - 5);
			m_cScrollY.Location = new Point(rectangle.Right - m_nScrollBarWidth, MARGIN.Y + m_nTimeBarWidth + 5);
			m_cPrevEventButton.Location = new Point(m_cScrollX.Right + 5, m_cScrollX.Top);
			m_cNextEventButton.Location = new Point(m_cPrevEventButton.Right + 5, m_cScrollX.Top);
			m_cNextGapButton.Location = new Point(m_cNextEventButton.Right + 5, m_cScrollX.Top);
			// Export sits at the right edge, Goto 50 px left of it, and the pin button just left
			// of Goto; DrawCurrentTime measures its free space against these positions.
			m_cExportButton.Location = new Point(rectangle.Right - (m_cGotoButton.Width + 3), 2);
			m_cGotoButton.Location = new Point(m_cExportButton.Location.X - 50, 2);
			m_cPinPositionButton.Location = new Point(m_cGotoButton.Left - m_cPinPositionButton.Width - 3, m_cGotoButton.Top + 2);
		}

		/// <summary>
		/// Meant to be called repeatedly by an outside timer. Even ticks update the animation and,
		/// every eighth tick, the clock; invalidation is then limited to the selected node, nodes
		/// near now, the now line and the clock text.
		/// </summary>
		internal void TimerTick()
		{
			DateTime Now = Base.Time.Instance.Now;

			bool nowChanged = false;
			bool minuteChanged = false;
			Rectangle? invalidateRect = new Rectangle?();

			// Odd ticks only advance the counter.
			if ((m_uPaintCycle & 1) == 0) {
				if ((m_uPaintCycle & 7) == 0) // refresh "now"-related stuff every 8th tick
				{
					// Re-framing is needed when following now and the minute has changed, or on
					// every refresh when frames are not kept on full minutes.
					minuteChanged = (m_bNow && (Now.Minute != m_dtNow.Minute || !m_bUpdateOnFullMinute));
					nowChanged = SetNow(Now);
					m_bBlinkOn = !m_bBlinkOn;

					if (minuteChanged) {
						UpdateTimeFrame();
					}
					// Keeps m_nNextVisualNode pointing at the first node starting at or after now
					// for DrawNowLine.
					FindNextNode(m_dtNow, out m_nNextVisualNode, null, null);
				}

				// check if selected node needs updating
				if (m_oSelectedNode != null) {
					Rectangle nodeRect = GetNodeRect(m_oSelectedNode);
					// The node rectangle grown by 4 px for the ants outline, mapped to control
					// coordinates and limited to the channel area.
					Rectangle visibleRect = ChannelsToView(Rectangle.Inflate(nodeRect, 4, 4)); // margin of 4 px
					Rectangle channelsRect = GetChannelsRect();

					invalidateRect = new Rectangle?(Rectangle.Intersect(channelsRect, visibleRect));
				}

				m_nAnimationTicks++;
			}
			m_uPaintCycle++;

			// Nothing is invalidated piecemeal while a scroll bar is being dragged, during a drag,
			// or after a re-frame, which already triggered a full redraw through UpdateTimeFrame.
			if (!minuteChanged && !m_cScrollX.IsTracking && !m_cScrollY.IsTracking && !m_bDragging) {
				// redraw node with marching ants
				if (invalidateRect != null && invalidateRect.Value != Rectangle.Empty) {
					Invalidate(invalidateRect.Value);
				}

				if (nowChanged) {
					int nowPosition = ChannelsToViewX(GetPositionFromTime(m_dtNow));
					Rectangle channelsRect = GetChannelsRect();
					int nIndex;
					// Walks back from the next node, repainting nodes that end within one second
					// before now or later, since their colour depends on now; it stops at the
					// first node that ended more than 15 minutes before that. Nodes are ordered by
					// start, so an earlier long node can lie past that stop.
					DateTime maxBefore = m_dtNow.AddSeconds(-1);
					TimeSpan maxDelta = new TimeSpan(0, 15, 0);
					FindNextNode(m_dtNow, out nIndex, null, null);

					for (; nIndex >= 0 && nIndex < m_aVisualNodes.Count; nIndex--) {
						VisualNode visualNode = m_aVisualNodes[nIndex];
						if (visualNode.ModifiedPostrollEnd >= maxBefore) {
							Invalidate(ChannelsToView(GetNodeRect(visualNode)));
						}
						else {
							if (maxBefore - visualNode.ModifiedPostrollEnd > maxDelta) {
								break;
							}
						}
					}

					// Repaints a strip ending 10 px right of the now line and at least 50 px wide
					// (or one minute wide at higher zoom) to move the line and its countdown
					// labels.
					int nowWidth = Math.Max(m_nTimeZoom, 50);
					Invalidate(new Rectangle(nowPosition - nowWidth, MARGIN.Y, nowWidth + 10,channelsRect.Bottom));

					if (m_bViewOnly) {
						if (m_bShowHeader) {
							Invalidate(new Rectangle(0, 0, channelsRect.Width, channelsRect.Top));
						}
					}
					else {
						// Editable mode shows the clock right of the Now button; this 100-px strip
						// covers it.
						Invalidate(new Rectangle(m_cNowButton.Right, 0, 100, channelsRect.Top));
					}

					// Runs the automatic DST adjustment once, during the minute after the first
					// threshold minute and up to one hour after the threshold.
					if (RuntimeSettings.Instance.FixDaylightSavingsTimeOffset) {
						if (m_dtNow >= DaylightSavingTimeThreshold1.AddMinutes(1) && m_dtNow < DaylightSavingTimeThreshold2
								&& !m_bDaylightSavingTimeOffsetsFixed) {
							FixDaylightSavingTimeOffsets();
							m_bDaylightSavingTimeOffsetsFixed = true;
						}
					}

					if (m_bExpectEditEvent && m_nExpectEditEventTicks > 0 && (Base.Time.TickCount - m_nExpectEditEventTicks) >= 10000) {
						m_bExpectEditEvent = false;
					}
				}
			}

			// Toggles the pin button colour on each changed second, making a pinned position
			// blink.
			if (nowChanged && m_bPositionPinned) {
				if (m_cPinPositionButton.BackColor == PinPositionColor_Unsignaled) {
					m_cPinPositionButton.BackColor = PinPositionColor_Signaled;
				}
				else {
					m_cPinPositionButton.BackColor = PinPositionColor_Unsignaled;
				}
			}
		}

		/// <summary>
		/// The slider check is needed because the size is set in InternalConstruct before the
		/// sliders are created.
		/// </summary>
		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);

			if (m_cScrollX != null && m_cScrollY != null) {
				UpdateScrollBars(true);
			}
		}

		/// <summary>
		/// Paint order matters: DrawTimeBar fills m_aTimeLine before DrawChannels draws grid lines
		/// from it. The time bar and now line scroll horizontally only, the bands and nodes in both
		/// directions, and the channel headers vertically only so they stay at the left.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics graphics = e.Graphics;
			Rectangle clipRectangle = e.ClipRectangle;

			Size size = GetDocumentSize();
			Rectangle clientRect = ClientRectangle;
			Rectangle canvasRect = GetCanvasRect();
			Rectangle channelsRect = GetChannelsRect();
			Rectangle margin = channelsRect;
			margin.X = canvasRect.X;
			margin.Width = margin.Width + channelsRect.X;
			// The band from the control top down to the first channel, i.e. header strip plus time
			// bar, filled in a lightened back colour.
			Rectangle bottomRc = new Rectangle(0, 0, clientRect.Width, canvasRect.Y + channelsRect.Y);

			Point viewScrollPosition = ViewScrollPosition;
			m_bmModifiedNode = Images.ModifiedEvent;
			m_bmInfiniteNode = Images.SmallRightArrowBlack;

			if (bottomRc.IntersectsWith(clipRectangle)) {
				var bkgnd = CreateSolidBrush(UiTools.LightenColor(BackColor, 20));
				graphics.FillRectangle(bkgnd, bottomRc);
			}

			// draw current time
			if (!m_bViewOnly) {
				GraphicsContainer graphicsContainer = graphics.BeginContainer();
				graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

				DrawCurrentTime(graphics, canvasRect);

				graphics.EndContainer(graphicsContainer);
			}

			// draw time bar
			GraphicsContainer topContainer = graphics.BeginContainer();
			// The time bar is drawn in canvas coordinates shifted by the horizontal scroll, and
			// its clip is converted to document x so only visible ticks are drawn.
			graphics.TranslateTransform(canvasRect.X, canvasRect.Y);
			GraphicsContainer gcScrollTime = graphics.BeginContainer();
			graphics.TranslateTransform(viewScrollPosition.X, 0);
			if (m_bViewOnly) {
				graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
			}

			DrawTimeBar(graphics, new Rectangle(m_oCC.ViewToDocumentX(clipRectangle.X), clipRectangle.Y, clipRectangle.Width, clipRectangle.Height));
			graphics.EndContainer(gcScrollTime);

			// draw channels and nodes
			Rectangle channelsClipRect = ViewToChannels(clipRectangle);

			// draw channels
			GraphicsContainer channelContainer = graphics.BeginContainer();
			// Nodes are clipped to the channels area and translated by both scroll offsets, so
			// drawing code works in channel coordinates.
			graphics.SetClip(channelsRect);
			graphics.TranslateTransform(margin.X + viewScrollPosition.X, channelsRect.Y + viewScrollPosition.Y);
			DrawChannels(graphics, size, channelsClipRect);
			DrawVisualNodes(graphics, channelsClipRect);
			graphics.EndContainer(channelContainer);

			channelContainer = graphics.BeginContainer();
			// Headers use the margin rectangle, which starts at the canvas left and includes the
			// header strip, and are translated vertically only.
			graphics.SetClip(margin);
			graphics.TranslateTransform(margin.X, channelsRect.Y + viewScrollPosition.Y);
			DrawChannelHeaders(graphics, new Rectangle(clipRectangle.X, m_oCC.ViewToDocumentY(clipRectangle.Y), clipRectangle.Width, clipRectangle.Height));
			graphics.EndContainer(channelContainer);

			GraphicsContainer gcScrollNow = graphics.BeginContainer();
			// The now line is clipped to the channel width but spans the full canvas height, so it
			// crosses the time bar too.
			graphics.SetClip(new Rectangle(channelsRect.X, 0, channelsRect.Width, canvasRect.Bottom));
			graphics.TranslateTransform(viewScrollPosition.X, 0);
			if (m_bViewOnly) {
				graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
			}
			DrawNowLine(graphics, new Rectangle(m_oCC.ViewToDocumentX(clipRectangle.X), clipRectangle.Y, clipRectangle.Width, clipRectangle.Height));
			graphics.EndContainer(gcScrollNow);
			
			graphics.EndContainer(topContainer);

			// draw free floating NOW
			if (m_bViewOnly && m_bShowHeader) {
				var graphicsContainer = graphics.BeginContainer();
				graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

				var dttmString = Base.Time.Instance.Now.ToString(UserSettings.Instance.TimeFormat);
				var dttmStringSize = Size.Ceiling(graphics.MeasureString(dttmString, Fonts.AllLarge[0]));
				// The floating clock label is centred over the now line's document position; it is
				// red while following now and blue otherwise.
				var xpos = m_oCC.DocumentToViewX(GetPositionFromTime(m_dtNowRounded));
				var dttmStringRc = new Rectangle(xpos - dttmStringSize.Width / 2, 0, dttmStringSize.Width, dttmStringSize.Height);
				graphics.DrawString(dttmString, Fonts.AllLarge[0], m_bNow ? Brushes.Red : Brushes.Blue, dttmStringRc);

				graphics.EndContainer(graphicsContainer);
			}

			// draw DST threshold warning
			if (RuntimeSettings.Instance.FixDaylightSavingsTimeOffset) {
				var dstThresholdString = "DST fixing threshold: " + DaylightSavingTimeThreshold1.ToString();
				var dstThresholdStringSize = Size.Ceiling(graphics.MeasureString(dstThresholdString, Font));
				Rectangle dstThresholdStringRc = new Rectangle(m_cScrollY.Left - dstThresholdStringSize.Width - 3,
						m_cScrollX.Top - dstThresholdStringSize.Height - 3, dstThresholdStringSize.Width, dstThresholdStringSize.Height);
				graphics.FillRectangle(CreateSolidBrush(Color.FromArgb(200, Color.White)), dstThresholdStringRc);
				graphics.DrawString(dstThresholdString, Font, Brushes.Red, dstThresholdStringRc.Location);
			}

			// MaxNodes is the per-event occurrence cap from BuildVisualNodeList, compared here
			// against the total node count.
			if (m_aVisualNodes.Count >= MaxNodes) {
				var limitString = "Maximum number of events has been reached";
				var limitStringSize = Size.Ceiling(graphics.MeasureString(limitString, Font));
				int ypos = RuntimeSettings.Instance.FixDaylightSavingsTimeOffset ? m_cScrollX.Top - (2 * limitStringSize.Height) - 3
						: m_cScrollX.Top - limitStringSize.Height - 3;
				Rectangle limitStringRc = new Rectangle(m_cScrollY.Left - limitStringSize.Width - 3, ypos,
						limitStringSize.Width, limitStringSize.Height);
				graphics.FillRectangle(CreateSolidBrush(Color.FromArgb(200, Color.White)), limitStringRc);
				graphics.DrawString(limitString, Font, Brushes.Red, limitStringRc.Location);
			}

			// Disposes and empties every cached brush and pen after each paint, so the next paint
			// starts with a fresh cache.
			foreach (var brush in m_dicSolidBrushes.Values)
				brush.Dispose();
			foreach (var pen in m_dicSolidPens.Values)
				pen.Dispose();
			foreach (var pen in m_dicDottedPens.Values)
				pen.Dispose();
			foreach (var pen in m_dicDashedPens.Values)
				pen.Dispose();
			m_dicSolidBrushes.Clear();
			m_dicSolidPens.Clear();
			m_dicDottedPens.Clear();
			m_dicDashedPens.Clear();

			m_bmModifiedNode.Dispose(); m_bmModifiedNode = null;
			m_bmInfiniteNode.Dispose(); m_bmInfiniteNode = null;
			base.OnPaint(e);
		}

		/// <summary>
		/// Returns a cached brush for the colour, creating it on first use in this paint; OnPaint
		/// disposes it, so callers must not dispose or keep it.
		/// </summary>
		private Brush CreateSolidBrush(Color clrColor)
		{
			Brush brush;
			if (!m_dicSolidBrushes.TryGetValue(clrColor, out brush)) {
				brush = new SolidBrush(clrColor);
				m_dicSolidBrushes[clrColor] = brush;
			}
			return brush;
		}

		/// <summary>
		/// Same per-paint caching as CreateSolidBrush, for 1-px solid pens.
		/// </summary>
		private Pen CreateSolidPen(Color clrColor)
		{
			Pen pen;
			if (!m_dicSolidPens.TryGetValue(clrColor, out pen)) {
				pen = new Pen(clrColor);
				m_dicSolidPens[clrColor] = pen;
			}
			return pen;
		}

		/// <summary>
		/// Same caching for dotted pens, used for sub-row separators and preroll and postroll
		/// boundaries.
		/// </summary>
		private Pen CreateDottedPen(Color clrColor)
		{
			Pen pen;
			if (!m_dicDottedPens.TryGetValue(clrColor, out pen)) {
				pen = new Pen(clrColor);
				pen.DashStyle = DashStyle.Dot;
				m_dicDottedPens[clrColor] = pen;
			}
			return pen;
		}

		/// <summary>
		/// Same caching for dashed pens, used to outline nodes drawn in a channel that is not the
		/// event's primary channel.
		/// </summary>
		private Pen CreateDashedPen(Color clrColor)
		{
			Pen pen;
			if (!m_dicDashedPens.TryGetValue(clrColor, out pen)) {
				pen = new Pen(clrColor);
				pen.DashStyle = DashStyle.Dash;
				m_dicDashedPens[clrColor] = pen;
			}
			return pen;
		}

		/// <summary>
		/// The clock box is drawn only when it fits between the Now and Goto buttons. The visible
		/// date range then goes right-aligned before the pin button, with an eye icon if there is
		/// room, without it if only the text fits, and not at all otherwise.
		/// </summary>
		private void DrawCurrentTime(Graphics g, Rectangle rcCanvas)
		{
			int clockTextLeft = m_cNowButton.Right;
			string dttmString = m_dtNow.ToString(UserSettings.Instance.TimeFormat);
			Size dttmStringSize = Size.Ceiling(g.MeasureString(dttmString, Fonts.All[6]));

			Brush fillGradient = CreateSolidBrush(ForeColor);
			Brush textBrush = Brushes.Black;

			if (clockTextLeft + dttmStringSize.Width <= m_cGotoButton.Left) {
				Rectangle dttmRc = new Rectangle(m_cNowButton.Left - 2, m_cNowButton.Top - 2,
						m_cNowButton.Width + 10 + dttmStringSize.Width, m_cNowButton.Height + 3);
				g.FillRectangle(textBrush, dttmRc);

				using (StringFormat format = new StringFormat(StringFormat.GenericDefault)) {
					Rectangle clockTextRect = new Rectangle(m_cNowButton.Right + 1, m_cNowButton.Top, dttmRc.Width - m_cNowButton.Width, dttmRc.Height);
					format.Alignment = StringAlignment.Center;
					g.DrawString(dttmString, Fonts.All[6], Brushes.White, clockTextRect, format);
				}

				g.DrawRectangle(Pens.White, dttmRc);
				g.DrawLine(Pens.White, m_cNowButton.Right + 1, dttmRc.Top, m_cNowButton.Right + 1, dttmRc.Bottom);

				Image img = Images.Eye24;
				using (Font italicFont = new Font(Fonts.All[2], FontStyle.Italic)) {
					// The range shown is the time at the canvas left and right edges, converted
					// from view to document x.
					DateTime beginTime = GetTimeFromPosition(ViewToChannelsX(rcCanvas.Left));
					DateTime endTime = GetTimeFromPosition(ViewToChannelsX(rcCanvas.Right));
					string beginString = beginTime.ToString(UserSettings.Instance.DateTimeFormat);
					string endString = endTime.ToString(UserSettings.Instance.DateTimeFormat);

					dttmString = beginString + " - " + endString;
					dttmStringSize = Size.Ceiling(g.MeasureString(dttmString, italicFont));
					int xpos = m_cPinPositionButton.Left - dttmStringSize.Width - img.Width;
					var drawPin = true;

					if (xpos <= dttmRc.Right) {
						xpos += img.Width;
						drawPin = false;
					}

					if (xpos > dttmRc.Right) {
						if (drawPin) {
							g.DrawImageUnscaled(img, xpos, 0);
							xpos += img.Width;
						}

						Font beginFont = Fonts.All[2];
						Font endFont = Fonts.All[2];

						// Dates falling on today's date are set in italics so today's range stands
						// out.
						if (beginTime.Date == m_dtNow.Date)
							beginFont = italicFont;

						if (endTime.Date == m_dtNow.Date)
							endFont = italicFont;

						g.DrawString(beginString, beginFont, fillGradient, xpos, 5);
						xpos += Size.Ceiling(g.MeasureString(beginString, beginFont)).Width - 10;
						g.DrawString(" - ", Fonts.All[2], fillGradient, xpos, 5);
						xpos += Size.Ceiling(g.MeasureString(" - ", beginFont)).Width;
						g.DrawString(endString, endFont, fillGradient, xpos, 5);
					}
				}
			}
		}

		/// <summary>
		/// Draws each channel's coloured header cell in the left strip: a thin cell with the nick
		/// (or name) when collapsed, otherwise a full-height cell with the name rotated, plus the
		/// selection mark for the selected channel.
		/// </summary>
		private void DrawChannelHeaders(Graphics g, Rectangle rcClip)
		{
			Rectangle rect = default;
			int ch = 0;
			var prevChannelColor = Color.Empty;
			Color textColor;
			Font fBlack;
			var borderDrawCol = Pens.Black;
			var stringFormat = new StringFormat(StringFormat.GenericDefault);

			try {
				stringFormat.LineAlignment = StringAlignment.Center;
				stringFormat.FormatFlags |= StringFormatFlags.NoWrap;
				foreach (var c in Channels) {
					var channelColor = c.BackgroundColor == ColorArgb.Empty ? Color.White : c.BackgroundColor.ToDrawingColor();
					if (channelColor == prevChannelColor) // if current channel has identical color to previous, change its brightness to create contrast
						channelColor = UiTools.ShiftColor(channelColor);

					textColor = c.ForegroundColor.ToDrawingColor();
					var txtColor = CreateSolidBrush(textColor);
					var bkgndColor = CreateSolidBrush(channelColor);

					// Collapsed cells sit at the channel's y but with the collapsed height,
					// matching GetChannelHeight.
					if (IsChannelCollapsed(c)) {
						rect.Height = m_nChannelHeight_Collapsed;
						rect.Y = GetChannelY(c);
						rect.Width = ChannelHeaderWidth;
						fBlack = Fonts.All[0];

						if (rect.IntersectsWith(rcClip)) {
							g.FillRectangle(bkgndColor, rect);
							g.DrawString(c.Nick.IsVisible() ? c.Nick : c.Name, fBlack, txtColor, rect);
						}
					}
					else {
						int y = GetChannelY(c);
						int nChannelHeight = GetChannelHeight(ch);
						rect.Y = y;
						rect.Height = nChannelHeight;
						rect.Width = ChannelHeaderWidth;
						if (rect.IntersectsWith(rcClip)) {
							g.FillRectangle(bkgndColor, rect);

							var adjustment = 0;
							// Picks a font size that fits the name into the unrotated cell size.
							fBlack = Fonts.FindFittingFont(g, c.Name, rect.Size);
							if (c == m_oSelectedChannel) {
								Image bmSel = Images.Selected;
								g.DrawImage(bmSel, rect.Left + (rect.Width - bmSel.Width) / 2, rect.Bottom - bmSel.Height - 1, bmSel.Width, bmSel.Height);
								adjustment = bmSel.Height + 2;
							}

							// After RotateTransform(270) a world point (x, y) lands at (y, -x), so
							// this rectangle maps back onto the header cell with the text running
							// bottom to top, minus the bottom area left free for the selection
							// image.
							var rotatedRect = new Rectangle(-rect.Bottom + adjustment, rect.X, rect.Height - adjustment, rect.Width);
							var gcRotate = g.BeginContainer();
							g.RotateTransform(270.0f);
							g.DrawString(c.Name, fBlack, txtColor, rotatedRect, stringFormat);
							g.EndContainer(gcRotate);
							// DrawRectangle draws one pixel beyond the width, so the width is
							// reduced first to keep the border inside the strip.
							rect.Width--;
							g.DrawRectangle(borderDrawCol, rect);
						}
					}

					ch++;
					prevChannelColor = channelColor;
				}
				return;
			}
			finally {
				if (stringFormat != null) stringFormat.Dispose();
			}
		}

		/// <summary>
		/// Width is the frame length in minutes times the zoom, rounded; height is the sum of all
		/// band heights. Example: a 6-hour frame at 2 px per minute is 720 px wide.
		/// </summary>
		private Size GetDocumentSize()
		{
			return new Size
			{
				Width = (int)((m_dtEnd - m_dtBegin).TotalMinutes * m_nTimeZoom + 0.5),
				Height = GetChannelY(null)
			};
		}

		/// <summary>
		/// Returns 0 for an index outside the layout or before any layout exists, and the collapsed
		/// height for collapsed channels regardless of content.
		/// </summary>
		private int GetChannelHeight(int nChannel)
		{
			if (m_aChannelHeights != null && m_aChannelsCollapsed != null && nChannel >= 0 && nChannel < m_aChannelHeights.Length) {
				if (m_aChannelsCollapsed[nChannel]) {
					return m_nChannelHeight_Collapsed;
				}
				return m_aChannelHeights[nChannel];
			}
			return 0;
		}

		/// <summary>
		/// Uses the lighter shade, or a barely darker one when the lighter shade equals the back
		/// colour and would be invisible.
		/// </summary>
		private Color GetLineColor(Color clrBackground)
		{
			Color result = ControlPaint.Light(clrBackground);
			if (result.ToArgb() == BackColor.ToArgb()) {
				result = ControlPaint.Dark(clrBackground, 0.01f);
			}
			return result;
		}

		/// <summary>
		/// Bands are stacked from y 0 with each band's current height; only bands meeting the clip
		/// are drawn, each with a line along its top, and a final line closes the bottom of the
		/// last band.
		/// </summary>
		private void DrawChannels(Graphics g, Size sizeDocument, Rectangle rcClip)
		{
			Rectangle clipRect = new Rectangle(Point.Empty, sizeDocument);
			int n = 0;
			Color lineColor = GetLineColor(BackColor);
			Pen linePen = CreateSolidPen(lineColor);
			foreach (var currentChannel in Channels) {
				clipRect.Height = GetChannelHeight(n);
				if (clipRect.IntersectsWith(rcClip)) {
					DrawChannel(g, currentChannel, clipRect, n, rcClip);
					g.DrawLine(linePen, clipRect.Left, clipRect.Top, clipRect.Right, clipRect.Top);
				}
				clipRect.Y += clipRect.Height;
				n++;
			}
			g.DrawLine(linePen, clipRect.Left, clipRect.Top, clipRect.Right, clipRect.Top);
		}

		/// <summary>
		/// Fills one band: orange for reporting channels, darkened for odd indexes to alternate,
		/// then tints the time before today's midnight and after tomorrow's midnight, so only today
		/// stays unshaded. Dotted lines divide the sub-rows and solid lines mark the time-bar
		/// ticks.
		/// </summary>
		private void DrawChannel(Graphics g, SchedulingChannel oChannel, Rectangle rcChannel, int nChannelIndex, Rectangle rcClip)
		{
			Pen linePen;
			Rectangle documentRect = GetCanvasRect();
			// Despite the name, nowPosition is today's midnight, the start of today's unshaded
			// area.
			DateTime time = Base.Time.Instance.Now.Date;
			int nowPosition = GetPositionFromTime(time);
			int reportingPosition = GetPositionFromTime(time + new TimeSpan(24, 0, 0));
			int documentLeft = ViewToChannelsX(documentRect.Left);
			int documentRight = ViewToChannelsX(documentRect.Right);
			Color backgroundColor;
			Color lineColor;
			if (oChannel.ChannelType == ChannelType.Reporting) {
				backgroundColor = ReportingChannelBackColor;
				lineColor = ControlPaint.Dark(ReportingChannelBackColor, 0.01f);
				Brush reportingBrush = CreateSolidBrush(backgroundColor);
				g.FillRectangle(reportingBrush, new Rectangle(documentLeft, rcChannel.Top, documentRight - documentLeft, rcChannel.Height));
			}
			else if ((nChannelIndex & 1) == 1) {
				Color clrRc = UiTools.DarkenColor(BackColor, 25); // 25 === 10%
				if (clrRc == BackColor) {
					backgroundColor = ControlPaint.Light(BackColor);
				}
				else {
					backgroundColor = clrRc;
				}
				lineColor = BackColor;
				Brush rcBrush = CreateSolidBrush(backgroundColor);
				g.FillRectangle(rcBrush, new Rectangle(documentLeft, rcChannel.Top, documentRight - documentLeft, rcChannel.Height));
			}
			else {
				backgroundColor = BackColor;
				lineColor = ControlPaint.Dark(BackColor, 0.01f);
			}

			// timebar
			Brush futureBrush = CreateSolidBrush(Color.FromArgb(48, Color.CadetBlue));
			Brush pastBrush = CreateSolidBrush(Color.FromArgb(48, Color.Olive));
			// Both shade edges are clamped to the document: past shading starts no earlier than x
			// 0, future shading no later than the band's right edge.
			nowPosition = Math.Max(nowPosition, 0);
			reportingPosition = Math.Min(reportingPosition, rcChannel.Right);

			if (documentLeft < nowPosition) {
				g.FillRectangle(pastBrush, new Rectangle(documentLeft, rcChannel.Top, nowPosition - documentLeft, rcChannel.Height));
			}

			if (documentRight > reportingPosition) {
				g.FillRectangle(futureBrush, new Rectangle(reportingPosition, rcChannel.Top, documentRight - reportingPosition, rcChannel.Height));
			}

			linePen = CreateDottedPen(lineColor);
			// One dotted line per sub-row boundary. Example: a band 150 px high at 50 px per row
			// gets lines at 50 and 100.
			for (int i = m_nChannelHeight; i < rcChannel.Height; i += m_nChannelHeight) {
				g.DrawLine(linePen, documentLeft, rcChannel.Top + i, documentRight, rcChannel.Top + i);
			}

			linePen = CreateSolidPen(lineColor);
			// Relies on DrawTimeBar having run earlier in this paint; the stored x values are
			// document coordinates, like this clip.
			foreach (var timeLine in m_aTimeLine) {
				// draw time-zone line
				if (timeLine.X >= rcClip.Left && timeLine.X <= rcClip.Right) {
					g.DrawLine(linePen, timeLine.X, rcChannel.Top, timeLine.X, rcChannel.Bottom);
				}
			}
		}

		/// <summary>
		/// Draws only nodes that meet the clip and overlap the current time frame; nodes kept from
		/// the six-hour build margin are skipped.
		/// </summary>
		private void DrawVisualNodes(Graphics g, Rectangle rcClip)
		{
			var channelsRect = GetChannelsRect();
			foreach (VisualNode visualNode in m_aVisualNodes) {
				Rectangle nodeRect = GetNodeRect(visualNode);
				if (nodeRect.IntersectsWith(rcClip) && visualNode.ModifiedPrerollBegin <= m_dtEnd && visualNode.ModifiedPostrollEnd >= m_dtBegin) {
					// Reporting nodes are inset (at least 1 px wide) and cut at the visible right
					// edge so the rounded or zigzag end stays in view.
					if (visualNode.Channel.ChannelType == ChannelType.Reporting) {
						if (nodeRect.Width > 5)
							nodeRect.Inflate(-1, -2);
						else {
							if (nodeRect.Width <= 1) nodeRect.Width = 1;
							nodeRect.Inflate(0, -2);
						}

						var clippedRightPosition = ViewToChannelsX(channelsRect.Right);
						if (nodeRect.Right > clippedRightPosition)
							nodeRect.Width = clippedRightPosition - nodeRect.Left;

						DrawReportingNode(g, visualNode, nodeRect);
					}
					else
						DrawVisualNode(g, visualNode, nodeRect);
				}
			}
		}

		/// <summary>
		/// Draws a reporting node as a rounded box (zigzag right end when infinite) with its name
		/// in the upper half; collapsed bands get a plain filled bar without text.
		/// </summary>
		private void DrawReportingNode(Graphics g, VisualNode visualNode, Rectangle nodeRect)
		{
			var borderColor = Color.FromArgb(224, Color.White);
			var scheduledEvent = visualNode.Event;
			var channelsRect = GetChannelsRect();
			var brush = Brushes.Black;
			var pen = UiTools.IsLightColor(ReportingChannelBackColor) ? Pens.Black : Pens.White;
			var isCollapsed = IsChannelCollapsed(visualNode.Channel);
			var infinite = visualNode.IsInfinite;
			var borderBrush = CreateSolidBrush(borderColor);

			GraphicsPath graphicsPath = null;
			GraphicsContainer gc = g.BeginContainer();
			g.SmoothingMode = SmoothingMode.AntiAlias;
			if (m_bViewOnly) {
				g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
			}
			if (isCollapsed)
				g.FillRectangle(borderBrush, nodeRect);
			else {
				Rectangle testRc;
				Rectangle textRc = nodeRect;
				graphicsPath = GetReportingNodePath(textRc, infinite);
				if (textRc != nodeRect)
					testRc = new Rectangle(textRc.Right + 1, textRc.Y, nodeRect.Width - textRc.Width - 1, textRc.Height / 2);
				else
					testRc = new Rectangle(nodeRect.X, nodeRect.Y, nodeRect.Width, nodeRect.Height / 2);

				// View-only mode picks the largest font fitting the upper half; editable mode fits
				// the name to the whole node.
				Font nodeFont = m_bViewOnly ? Fonts.FindFittingLargeFont(g, scheduledEvent.Name, testRc.Size) :
						Fonts.FindFittingFont(g, scheduledEvent.Name, nodeRect.Size);
				Size nodeStrSize = Size.Ceiling(g.MeasureString(scheduledEvent.Name, nodeFont));
				testRc.Height = nodeStrSize.Height;

				g.FillPath(borderBrush, graphicsPath);
				g.DrawPath(pen, graphicsPath);

				int channelsRectLeft = ViewToChannelsX(channelsRect.Left);
				// When the node starts left of the visible area, its label is moved to the visible
				// left edge if the name still fits before the node's end, otherwise right-aligned
				// to the node's end. Example: visible left 500, node 400–700, name 120 px wide:
				// the label starts at 500.
				if (testRc.Left < channelsRectLeft) {
					if (channelsRectLeft + nodeStrSize.Width <= testRc.Right) {
						testRc.Width -= channelsRectLeft - testRc.X;
						testRc.X = channelsRectLeft;
					}
					else {
						testRc.X = testRc.Right - nodeStrSize.Width;
						testRc.Width = nodeStrSize.Width;
					}
				}
				g.DrawString(scheduledEvent.Name, nodeFont, brush, testRc);

				if (infinite) {
					g.DrawImageUnscaled(m_bmInfiniteNode, nodeRect.Right - m_bmInfiniteNode.Width - 7, nodeRect.Top);
				}
				// The selection outline follows the node's own shape, cut 50 px left of the
				// visible area.
				if (visualNode == m_oSelectedNode) {
					Rectangle rcMarch = Rectangle.Inflate(nodeRect, 2, 2);
					rcMarch.Width += 1;
					rcMarch.Height += 1;

					int channelsCenter = ViewToChannelsX(channelsRect.Left) - 50; // - 50 for full ants view

					if (rcMarch.Left < channelsCenter) {
						rcMarch.Width = rcMarch.Right - channelsCenter;
						rcMarch.X = channelsCenter;
					}

					using (GraphicsPath graphicsPathSel = GetReportingNodePath(rcMarch, infinite)) {
						m_oAnts.Draw(g, graphicsPathSel, m_nAnimationTicks);
					}
				}
			}
			g.EndContainer(gc);
		}

		/// <summary>
		/// Draws a normal node: a fill colour chosen by state, the node outline (a diamond for
		/// one-shot events), the active span from begin to end in stronger colour, texts,
		/// modification and action markers, a hatch for weekly events, and marching ants when
		/// selected.
		/// </summary>
		private void DrawVisualNode(Graphics g, VisualNode visualNode, Rectangle nodeRect)
		{
			Color brushColor = Color.Blue;
			Rectangle rcChannels = GetChannelsRect();
			ScheduledEvent scheduledEvent = visualNode.Event;
			Brush brush = Brushes.White;
			Pen penThinLine = UiTools.IsLightColor(BackColor) ? Pens.Black : Pens.White;
			bool collapsedChannel = IsChannelCollapsed(visualNode.Channel);
			bool isCurrent = false;
			// A node counts as current when it is the event's next occurrence from now or when now
			// lies inside its preroll-to-postroll span.
			var nextOccurrenceBegin = scheduledEvent.GetNextOccurrenceBegin(m_dtNow);

			if (nextOccurrenceBegin != null) {
				isCurrent = visualNode.ModifiedBegin == nextOccurrenceBegin.Value;
			}

			isCurrent = isCurrent || visualNode.ModifiedPrerollBegin <= m_dtNow && visualNode.ModifiedPostrollEnd >= m_dtNow;

			// Colour choice in order of priority: faded for the blink-off phase of a current
			// blinking event; grey for no actions, disabled, or masked first node; red for a
			// current event with an error, or a DST-critical event before adjustment; otherwise
			// navy, green or olive for future, running and past.
			if (scheduledEvent.Blink && !m_bBlinkOn && isCurrent) {
				brushColor = Color.FromArgb(64, Color.Black);
			}
			else if (!scheduledEvent.Actions.Any() || visualNode.IsDisabled
					|| (visualNode.IsFirstNode && visualNode.IsMasked)) {
				brushColor = Color.FromArgb(64, Color.Gray);
			}
			else if (scheduledEvent.HasError && isCurrent || (RuntimeSettings.Instance.FixDaylightSavingsTimeOffset
					&& IsDstCritical(scheduledEvent) && !m_bDaylightSavingTimeOffsetsFixed)) {
				brushColor = Color.FromArgb(64, Color.Red);
			}
			else {
				DateTime prerollBegin = visualNode.ModifiedPrerollBegin;
				if (prerollBegin > m_dtNow) {
					brushColor = Color.FromArgb(64, Color.Navy);
				}
				else if (prerollBegin <= m_dtNow && visualNode.ModifiedPostrollEnd >= m_dtNow) {
					brushColor = Color.FromArgb(64, Color.DarkGreen);
				}
				else if (prerollBegin < m_dtNow) {
					brushColor = Color.FromArgb(64, Color.Olive);
				}
			}

			Brush borderColor = CreateSolidBrush(brushColor);
			GraphicsPath gp = null;
			GraphicsContainer gc = g.BeginContainer();
			if (m_bViewOnly) {
				g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
			}

			// One-shot events are filled diamonds without text; nodes in a collapsed band are
			// plain bars.
			if (visualNode.IsOneShot) {
				gp = UiTools.GetRombus(nodeRect);
				g.FillPath(borderColor, gp);
			}
			else if (collapsedChannel) {
				g.FillRectangle(borderColor, nodeRect);
			}
			else {
				gp = GetNodePath(nodeRect);

				// barRect covers the active part from ModifiedBegin to ModifiedEnd, while nodeRect
				// also includes preroll and postroll; dotted lines mark the edges only when the
				// two differ.
				Rectangle barRect = new Rectangle(GetPositionFromTime(visualNode.ModifiedBegin), nodeRect.Y, 0, nodeRect.Height);
				barRect.Width = GetPositionFromTime(visualNode.ModifiedEnd) - barRect.X;
				Rectangle nodeInfoRect = new Rectangle(barRect.X, barRect.Y, barRect.Width, barRect.Height);

				Font nodeFont = m_bViewOnly ? Fonts.FindFittingLargeFont(g, scheduledEvent.Name, nodeInfoRect.Size) : Fonts.All[7];
				Font tinyFont = Fonts.All[0];
				g.FillPath(borderColor, gp);

				GraphicsContainer gcClip = g.BeginContainer();
				// All inner drawing is clipped to the node outline, mapped through the current
				// transform, so texts and markers never spill out of the cut-corner shape.
				GraphicsPath gpClip = (GraphicsPath)gp.Clone();
				gpClip.Transform(g.Transform);
				g.SetClip(gpClip);
				Brush borderActivityColor = CreateSolidBrush(Color.FromArgb(224, brushColor));
				g.FillRectangle(borderActivityColor, barRect);

				Pen borderDottedLinecolor = CreateDottedPen(penThinLine.Color);
				if (visualNode.ModifiedBegin != visualNode.ModifiedPrerollBegin) {
					g.DrawLine(borderDottedLinecolor, barRect.Left, barRect.Top, barRect.Left, barRect.Bottom);
				}

				if (visualNode.ModifiedEnd != visualNode.ModifiedPostrollEnd) {
					g.DrawLine(borderDottedLinecolor, barRect.Right, barRect.Top, barRect.Right, barRect.Bottom);
				}

				Size nodeStrSize = Size.Ceiling(g.MeasureString(scheduledEvent.Name, nodeFont));
				nodeInfoRect.Height = nodeStrSize.Height;
				int channelsRectLeft = ViewToChannelsX(rcChannels.Left);
				// Same label shifting as for reporting nodes: the name moves to the visible left
				// edge if it still fits, otherwise it is right-aligned to the active span.
				if (nodeInfoRect.Left < channelsRectLeft) {
					if (channelsRectLeft + nodeStrSize.Width <= nodeInfoRect.Right) {
						nodeInfoRect.Width -= channelsRectLeft - nodeInfoRect.X;
						nodeInfoRect.X = channelsRectLeft;
					}
					else {
						nodeInfoRect.X = nodeInfoRect.Right - nodeStrSize.Width;
						nodeInfoRect.Width = nodeStrSize.Width;
					}
				}

				// Names wider than the space are cut by the estimate from GetMaxChars with a
				// margin of 3 characters.
				if (nodeStrSize.Width > nodeInfoRect.Width) {
					var chars = GetMaxChars(scheduledEvent.Name, nodeStrSize.Width, nodeInfoRect.Width, 3);
					var fitString = scheduledEvent.Name.Truncate(chars);
					g.DrawString(fitString, nodeFont, brush, nodeInfoRect);
				}
				else {
					g.DrawString(scheduledEvent.Name, nodeFont, brush, nodeInfoRect);
				}

				// nickname
				nodeInfoRect.Y = barRect.Bottom - (tinyFont.Height * 2);
				if (scheduledEvent.SystemNick.IsVisible()) {
					Size nodeInfoStrSize = Size.Ceiling(g.MeasureString(scheduledEvent.SystemNick, tinyFont));
					int textWidth = nodeInfoRect.Width;
					// When the nick does not fit, its width is shortened by 4 px and a ▶ marker is
					// drawn at the cut.
					if (nodeInfoStrSize.Width >= textWidth) {
						textWidth -= 4;
						g.DrawString("▶", tinyFont, brush, nodeInfoRect.X + textWidth, nodeInfoRect.Y);
					}

					g.DrawString(scheduledEvent.SystemNick, tinyFont, brush, new Rectangle(nodeInfoRect.X, nodeInfoRect.Y, textWidth, nodeInfoStrSize.Height));
					nodeInfoRect.Y += nodeInfoStrSize.Height - 2;
				}

				if (!m_bViewOnly) {
					var actions = scheduledEvent.Actions;
					var tinierRect = nodeInfoRect;
					var format = new StringFormat(StringFormat.GenericDefault);
					format.FormatFlags |= StringFormatFlags.NoWrap;
					if (actions.Any()) {
						// action items
						for (var i = 0; i < actions.Count(); i++) {
							var actionString = actions.ElementAt(i).Text;
							var actionStrSize = Size.Ceiling(g.MeasureString(actionString, tinyFont));
							if (i > 0) {
								g.DrawString(" & ", tinyFont, brush, tinierRect, format);
								tinierRect.X += 10;
							}

							if (actionStrSize.Width + tinierRect.X > nodeInfoRect.Right) {
								var chars = GetMaxChars(actionString, actionStrSize.Width, nodeInfoRect.Right - tinierRect.X, 5);
								g.DrawString(actionString.Truncate(chars), tinyFont, brush, tinierRect, format);
								break;
							}
							else {
								g.DrawString(actionString, tinyFont, brush, tinierRect, format);
								tinierRect.X += actionStrSize.Width - 13;
							}
						}
					}
					else if (scheduledEvent.Comment.IsVisible()) {
						// comment
						var comment = scheduledEvent.Comment.RemoveControlCharacters();
						var commentStrSize = Size.Ceiling(g.MeasureString(comment, tinyFont));
						if (commentStrSize.Width + tinierRect.X > nodeInfoRect.Right) {
							var chars = GetMaxChars(comment, commentStrSize.Width, nodeInfoRect.Right - tinierRect.X, 5);
							g.DrawString(comment.Truncate(chars), tinyFont, brush, tinierRect, format);
						}
						else {
							g.DrawString(comment, tinyFont, brush, tinierRect, format);
							tinierRect.X += commentStrSize.Width - 13;
						}
					}
					format.Dispose();
				}

				// Node Alteration indicator
				if (visualNode.Modified != null) {
					g.DrawImage(m_bmModifiedNode, barRect.Right - 9, barRect.Top + 16);
				}

				// Control indicator
				var cornerBrush = GetCornerBrush(visualNode, EventStage.Early);
				if (cornerBrush != null) {
					using (var cornerPath = GetCornerPath(barRect)) {
						g.FillPath(cornerBrush, cornerPath);
						g.DrawPath(penThinLine, cornerPath);
					}
				}
				cornerBrush = GetCornerBrush(visualNode, EventStage.Late);
				if (cornerBrush != null) {
					using (var cornerPath = GetCornerPath(nodeRect)) {
						// With no postroll the late marker's corner is moved 8 px, one corner
						// size, down from the top-right so it does not sit on the same spot as the
						// early marker.
						if (visualNode.Event.Postroll == TimeSpan.Zero) {
							var mat = new Matrix();
							mat.Translate(0.0f, 8.0f);
							cornerPath.Transform(mat);
						}
						g.FillPath(cornerBrush, cornerPath);
						g.DrawPath(penThinLine, cornerPath);
					}
				}

				g.EndContainer(gcClip);
				gpClip.Dispose();
			}

			if (gp != null) {
				GraphicsContainer gcBorderPen = g.BeginContainer();
				if (visualNode.IsOneShot) {
					g.SmoothingMode = SmoothingMode.AntiAlias;
				}

				// Weekly events get a translucent red diagonal hatch over the whole outline.
				if (scheduledEvent.IsWeekly) {
					using (HatchBrush hBrush = new HatchBrush(HatchStyle.WideUpwardDiagonal, Color.FromArgb(96, Color.Red), Color.Transparent))
						g.FillPath(hBrush, gp);
				}

				// The border is solid in the event's primary channel and dashed in every other
				// channel the event appears in.
				var borderDashedColor = visualNode.Event.PrimaryChannel == visualNode.Channel ? penThinLine : CreateDashedPen(penThinLine.Color);
				g.DrawPath(borderDashedColor, gp);

				// The ants outline grows the node by 2 px and is cut 50 px beyond the visible area
				// on each side, so very long selected nodes still show moving ends near the view.
				if (visualNode == m_oSelectedNode) {
					Rectangle rc = Rectangle.Inflate(nodeRect, 2, 2);
					rc.Width++;
					rc.Height++;
					int channelLeft = ViewToChannelsX(rcChannels.Left) - 50; // - 50 for full ants view

					if (rc.Left < channelLeft) {
						rc.Width = rc.Right - channelLeft;
						rc.X = channelLeft;
					}

					int channelRight = ViewToChannelsX(rcChannels.Right) + 50;
					if (rc.Right > channelRight) {
						rc.Width = channelRight - rc.Left;
					}

					using (GraphicsPath gpSel = GetNodePath(rc)) {
						m_oAnts.Draw(g, gpSel, m_nAnimationTicks);
					}
				}
				gp.Dispose();

				g.EndContainer(gcBorderPen);
			}
			g.EndContainer(gc);
		}

		/// <summary>
		/// Estimates how many characters fit, from the average character width and a safety margin.
		/// Example: a 7-character name 70 px wide in 40 px with truncation 3: 10 px per char, 3 too
		/// many, so 7 - 3 - 3 = 1.
		/// </summary>
		private int GetMaxChars(string text, int textWidth, int availableWidth, int truncation = 2)
		{
			var charWidth = textWidth / text.Length;
			var diff = (textWidth - availableWidth) / charWidth;
			return text.Length - diff - truncation;
		}

		/// <summary>
		/// Rounded rectangle with a corner radius of up to 4 px, or half the smaller side when that
		/// is less; below 2 px in either direction it is a plain rectangle. An infinite node gets a
		/// zigzag right edge in place of the two right corners.
		/// </summary>
		private GraphicsPath GetReportingNodePath(Rectangle rcNode, bool bInfinite)
		{
			float x = rcNode.X;
			float y = rcNode.Y;
			float width = rcNode.Width;
			float height = rcNode.Height;
			// Integer halving: a 7-px-high node gets a 3-px radius and a 6-px arc.
			float max = Math.Min(4, Math.Min(rcNode.Width, rcNode.Height) / 2);
			GraphicsPath graphicsPath = new GraphicsPath();
			float arc_size = max * 2f;
			if (max <= 0f) {
				graphicsPath.AddRectangle(rcNode);
				return graphicsPath;
			}

			graphicsPath.AddLine(x + max, y, x + width - arc_size, y);
			if (bInfinite) {
				float ypos = y;
				float yInc = height / 4;
				graphicsPath.AddLine(x + width - arc_size - 0, ypos, x + width - arc_size + 4, ypos += yInc);
				graphicsPath.AddLine(x + width - arc_size + 4, ypos, x + width - arc_size - 2, ypos += yInc);
				graphicsPath.AddLine(x + width - arc_size - 2, ypos, x + width - arc_size + 3, ypos += yInc);
				graphicsPath.AddLine(x + width - arc_size + 3, ypos, x + width - arc_size, y + height);
			}
			else {
				graphicsPath.AddArc(x + width - arc_size, y, arc_size, arc_size, 270f, 90f);
				graphicsPath.AddLine(x + width, y + max, x + width, y + height - arc_size);
				graphicsPath.AddArc(x + width - arc_size, y + height - arc_size, arc_size, arc_size, 0f, 90f);
			}
			graphicsPath.AddLine(x + width - arc_size, y + height, x + max, y + height);
			graphicsPath.AddArc(x, y + height - arc_size, arc_size, arc_size, 90f, 90f);
			graphicsPath.AddLine(x, y + height - arc_size, x, y + max);
			graphicsPath.AddArc(x, y, arc_size, arc_size, 180f, 90f);
			graphicsPath.CloseFigure();
			return graphicsPath;
		}

		/// <summary>
		/// The early marker reflects the event's EndAction and the late marker its ReleaseAction:
		/// the leave-unchanged colour for LeaveUnchanged, the mute colour for anything else. A null
		/// colour setting means no marker.
		/// </summary>
		private Brush GetCornerBrush(VisualNode visualNode, EventStage eStage)
		{
			ScheduledEvent scheduledEvent = visualNode.Event;
			ColorArgb? colorArgb = default;

			if (eStage == EventStage.Early) {
				if (scheduledEvent.EndAction == EndAction.LeaveUnchanged) {
					colorArgb = UserSettings.Instance.SchedulerLeaveUnchangedMark;
				}
				else {
					colorArgb = UserSettings.Instance.SchedulerMuteMark;
				}
			}
			else if (eStage == EventStage.Late) {
				if (scheduledEvent.ReleaseAction == EndAction.LeaveUnchanged) {
					colorArgb = UserSettings.Instance.SchedulerLeaveUnchangedMark;
				}
				else {
					colorArgb = UserSettings.Instance.SchedulerMuteMark;
				}
			}

			if (colorArgb != null) {
				return CreateSolidBrush(colorArgb.Value.ToDrawingColor());
			}

			return null;
		}

		/// <summary>
		/// Draws the now line in document x with a small arrow at each end, then countdown labels
		/// left of the line for nodes about to start.
		/// </summary>
		private void DrawNowLine(Graphics g, Rectangle rcClip)
		{
			int nowPosition = GetPositionFromTime(m_dtNowRounded);
			Rectangle canvasRect = GetCanvasRect();
			Size sizeCanvasRect = canvasRect.Size;

			Pen penNow = (m_bNow ? Pens.Red : Pens.Blue);
			Brush brushNow = (m_bNow ? Brushes.Red : Brushes.Blue);

			int documentHeight = sizeCanvasRect.Height;
			// The top arrow sits below the time labels, 22 px down in view-only mode and 12 px
			// otherwise, or at the very top when the header is hidden.
			int headerOffset = m_bViewOnly ? 22 : 12;

			if (m_bViewOnly) penNow = new Pen(penNow.Color, 3.0f);
			if (!m_bShowHeader) headerOffset = 0;

			if (nowPosition >= rcClip.Left && nowPosition <= rcClip.Right) {
				g.DrawLine(penNow, nowPosition, headerOffset + 1, nowPosition, documentHeight);
				var downLeftArrow = new PointF[]
				{
					new Point(nowPosition - 4, headerOffset),
					new Point(nowPosition + 5, headerOffset),
					new Point(nowPosition + 0, headerOffset + 5)
				};

				g.FillPolygon(brushNow, downLeftArrow);

				var upLeftArrow = new PointF[]
				{
					new Point(nowPosition - 4, documentHeight - 1),
					new Point(nowPosition + 5, documentHeight),
					new Point(nowPosition + 0, documentHeight - 6)
				};
				g.FillPolygon(brushNow, upLeftArrow);

				// Scans forward from the next node while starts lie less than CountdownTime ahead,
				// stopping at any node already past. Example: a node starting 90 s from now shows
				// 90 + 1 = 91 s, printed as "1:31".
				if (m_nNextVisualNode >= 0) {

					int visualNode = m_nNextVisualNode;
					TimeSpan oneSecond = new TimeSpan(0, 0, 1);
					Dictionary<long, bool> dicList = new Dictionary<long, bool>();
					Brush bkgBrush = CreateSolidBrush(Color.FromArgb(212, Color.White));

					while (visualNode < m_aVisualNodes.Count && m_aVisualNodes[visualNode].ModifiedPrerollBegin - m_dtNow + oneSecond < CountdownTime) {
						VisualNode nextNode = m_aVisualNodes[visualNode];
						if (nextNode.ModifiedPrerollBegin - m_dtNow + oneSecond < TimeSpan.Zero)
							break;
						if (!nextNode.IsDisabled && nextNode.Channel.ChannelType == ChannelType.Normal) {
							// Only one label per row: enabled nodes in normal channels whose
							// primary band is expanded, recorded by row identifier.
							var rowIdentifier = nextNode.GetRowIdentifier(Channels.ToArray());
							var scheduledEvent = nextNode.Event;
							if (!IsChannelCollapsed(scheduledEvent.PrimaryChannel) && !dicList.ContainsKey(rowIdentifier)) {
								var countdownString = nextNode.ModifiedPrerollBegin - m_dtNow + oneSecond;
								var nextRc = GetNodeRect(nextNode);

								Font countDownFont = m_bViewOnly ? Fonts.All[7] : Fonts.All[6];
								// The label is vertically centred on the node and ends 4 px left
								// of the now line.
								var str = countdownString.ToString("m\\:ss");
								Size countdownSize = Size.Ceiling(g.MeasureString(str, countDownFont));
								Rectangle countdownStringRc = new Rectangle(nowPosition - (countdownSize.Width + 4),
										ChannelsToViewY(nextRc.Top + ((nextRc.Height - countdownSize.Height) / 2)) - canvasRect.Top,
										countdownSize.Width + 3, countdownSize.Height);

								g.FillRectangle(bkgBrush, countdownStringRc);
								g.DrawString(str, countDownFont, m_bNow ? Brushes.DarkRed : Brushes.DarkBlue, countdownStringRc);
								dicList[rowIdentifier] = true;
							}
						}
						visualNode++;
					}
				}
			}
			if (m_bViewOnly) {
				penNow.Dispose();
			}
		}

		/// <summary>
		/// Walks the document one minute at a time from m_dtBegin, drawing ticks and labels only
		/// inside the clip and recording each labelled tick for the grid lines. Today's ticks use a
		/// blue tint; other days black or white depending on background brightness.
		/// </summary>
		private void DrawTimeBar(Graphics g, Rectangle rcClip)
		{
			var size = GetDocumentSize();
			var docSizeWidth = size.Width;

			int nIndex = 0;
			DateTime barTimestamp = m_dtBegin;
			Font boldFont = m_bViewOnly ? Fonts.All[6] : Fonts.All[0];
			m_aTimeLine.Clear();
			m_aTimeLine.Capacity = 144;

			int position = 0;
			// When the frame does not start on a full minute, the first tick is moved to the next
			// full minute. Example: begin at :20 s at zoom 2 puts it at (60 - 20) × 2 / 60 ≈ 1 px.
			if (!m_bUpdateOnFullMinute) {
				position = (int)((60.0 - barTimestamp.Second) * m_nTimeZoom / 60.0 + .5);
			}

			while (position < docSizeWidth) {
				if (position >= rcClip.Left && position <= rcClip.Right) {
					var borderColor = Brushes.Black;
					var prevBorderColor = Pens.Black;
					if (barTimestamp.Date == m_dtNow.Date) {
						if (UiTools.IsLightColor(BackColor)) {
							borderColor = Brushes.RoyalBlue;
							prevBorderColor = Pens.RoyalBlue;
						}
						else {
							borderColor = Brushes.LightSkyBlue;
							prevBorderColor = Pens.LightSkyBlue;
						}
					}
					else {
						if (UiTools.IsLightColor(BackColor)) {
							borderColor = Brushes.Black;
							prevBorderColor = Pens.Black;
						}
						else {
							borderColor = Brushes.White;
							prevBorderColor = Pens.White;
						}
					}
					// A tick gets a label and a 6-px mark at every :00 and :30, every 15 minutes
					// at 5 px per minute, every 10 minutes above 6 px per minute and every 5
					// minutes from 30 px per minute; other minutes get a 3-px mark. Example: at 10
					// px per minute labels appear at :00, :10, :20 and so on.
					if ((m_nTimeZoom == 5 && (barTimestamp.Minute % 15) == 0) || (m_nTimeZoom > 6 && (barTimestamp.Minute % 10) == 0) ||
							(m_nTimeZoom >= TimeBarWidth_Large && (barTimestamp.Minute % 5) == 0) || ((barTimestamp.Minute % TimeBarWidth_Large) == 0)) {

						if (m_bShowHeader) {
							var txt = barTimestamp.ToShortTimeString();
							SizeF converted = g.MeasureString(txt, boldFont);
							
							g.DrawString(txt, boldFont, borderColor, position - converted.Width / 2, 0);
							g.DrawLine(prevBorderColor, position, m_nTimeBarWidth - 6, position, m_nTimeBarWidth);
						}

						// Labelled ticks are recorded even when the header is hidden, so the grid
						// lines remain.
						m_aTimeLine.Add(new TimeLine(position, barTimestamp, barTimestamp.Hour == 0 && barTimestamp.Minute == 0));
					}
					else {
						if (m_bShowHeader)
							g.DrawLine(prevBorderColor, position, m_nTimeBarWidth - 3, position, m_nTimeBarWidth);
					}
				}

				barTimestamp = barTimestamp.AddMinutes(1.0);
				nIndex++;
				position += m_nTimeZoom;
			}
		}

		/// <summary>
		/// Toggles the collapse flag; an index outside the layout only repaints.
		/// </summary>
		private void CollapseChannel(int nChannel)
		{
			if (m_aChannelsCollapsed != null && nChannel >= 0 && nChannel < m_aChannelsCollapsed.Length) {
				bool[] aChannelsCollapsed = m_aChannelsCollapsed;
				aChannelsCollapsed[nChannel] = !aChannelsCollapsed[nChannel];
			}
			Invalidate(false);
		}

		/// <summary>
		/// Looks the channel up by position in Channels on every call, so the flag belongs to an
		/// index rather than to the channel object.
		/// </summary>
		private bool IsChannelCollapsed(SchedulingChannel oChannel)
		{
			int nIndex = Array.IndexOf(Channels.ToArray(), oChannel);
			return m_aChannelsCollapsed != null && nIndex >= 0
			       && nIndex < m_aChannelsCollapsed.Length && m_aChannelsCollapsed[nIndex];
		}

		/// <summary>
		/// The drawing area inside the control: scroll bars removed in editable mode, and the
		/// header strip removed when shown.
		/// </summary>
		private Rectangle GetCanvasRect()
		{
			var rect = ClientRectangle;
			rect.X += MARGIN.X;
			rect.Width -= MARGIN.X;

			if (!m_bViewOnly) {
				rect.Width -= m_nScrollBarWidth;
				rect.Height -= m_nScrollBarWidth;
			}

			if (m_bShowHeader) {
				rect.Height -= MARGIN.Y;
				rect.Y += MARGIN.Y;
			}

			return rect;
		}

		/// <summary>
		/// Channel area relative to the canvas: x starts after the header strip and y after the
		/// time bar plus 5 px when the header is shown.
		/// </summary>
		private Rectangle GetChannelsRect()
		{
			var rect = GetCanvasRect();
			rect.X = ChannelHeaderWidth;
			rect.Width -= rect.X;

			if (m_bShowHeader) {
				rect.Y = m_nTimeBarWidth + 5;
				rect.Height -= m_nTimeBarWidth + 5;
			}
			else
				rect.Y = 0;

			return rect;
		}

		/// <summary>
		/// Sets the frame from the past and future range settings around the given time. The node
		/// list is rebuilt when less than 144000000000 ticks (four hours) of the build margin
		/// remain on either side, i.e. after the frame has moved about two hours; otherwise only
		/// the scroll bars and the view are refreshed.
		/// </summary>
		private void UpdateTimeFrame(DateTime dtTime)
		{
			m_dtBegin = dtTime - UserSettings.Instance.SchedulerPastRange;
			m_dtEnd = dtTime + UserSettings.Instance.SchedulerFutureRange;

			if (m_bUpdateOnFullMinute) {
				m_dtBegin = new DateTime(m_dtBegin.Year, m_dtBegin.Month, m_dtBegin.Day, m_dtBegin.Hour, m_dtBegin.Minute, 0);
			}

			if (m_dtBeginNodes == DateTime.MinValue || (m_dtBegin.Ticks - m_dtBeginNodes.Ticks) < 144000000000L
					|| m_dtEndNodes == DateTime.MinValue || (m_dtEndNodes.Ticks - m_dtEnd.Ticks) < 144000000000L) {
				BuildVisualNodeList();
			}
			else {
				UpdateScrollBars(false);
				Invalidate(false);
			}
		}

		private void UpdateTimeFrame()
		{
			UpdateTimeFrame(m_dtNow);
		}

		/// <summary>
		/// Sets the scroll ranges from document and canvas sizes. bSilent updates them without
		/// raising value-changed events.
		/// </summary>
		private void UpdateScrollBars(bool bSilent)
		{
			Size size = GetDocumentSize();
			Rectangle channelsRect = GetChannelsRect();
			Rectangle canvasRect = GetCanvasRect();

			// No horizontal scrolling when the whole document fits the canvas.
			int xMax = ((canvasRect.Width > size.Width) ? 0 : (size.Width - canvasRect.Width));

			if (bSilent) {
				m_cScrollX.SetMinMaxSilent(m_cScrollX.Min, xMax, false);
			}
			else {
				m_cScrollX.Max = xMax;
			}

			// Arrow step in pixels by zoom: 1 hour at 1 px/min (60 px), 15 minutes up to 5 (75 px
			// at 5), 5 minutes up to 20 (100 px at 20), 2 minutes up to 60 (120 px at 60), 30 s
			// above that (90 px at 180).
			if (m_nTimeZoom == 1) {
				m_cScrollX.IncDecStep = GetTimeSpanLength(new TimeSpan(1, 0, 0));
			}
			else if (m_nTimeZoom <= 5) {
				m_cScrollX.IncDecStep = GetTimeSpanLength(new TimeSpan(0, 15, 0));
			}
			else if (m_nTimeZoom <= 20) {
				m_cScrollX.IncDecStep = GetTimeSpanLength(new TimeSpan(0, 5, 0));
			}
			else if (m_nTimeZoom <= 60) {
				m_cScrollX.IncDecStep = GetTimeSpanLength(new TimeSpan(0, 2, 0));
			}
			else {
				m_cScrollX.IncDecStep = GetTimeSpanLength(new TimeSpan(0, 0, 30));
			}

			if (bSilent) {
				m_cScrollY.SuspendValueChanged();
			}

			// When scrolling becomes necessary after none was, the inverted slider is set to Max
			// so the view starts at the top band.
			if (channelsRect.Height > size.Height) {
				m_cScrollY.Max = 0;
			}
			else {
				int yMaxOld = m_cScrollY.Max;
				m_cScrollY.Max = size.Height - channelsRect.Height + 5;
				if (yMaxOld == 0) {
					m_cScrollY.Value = m_cScrollY.Max;
				}
			}

			if (bSilent) {
				m_cScrollY.ResumeValueChanged(false);
			}
		}

		/// <summary>
		/// Rebuilds every node from the schedule for the frame widened by six hours each side,
		/// clears selection and offsets, lays out sub-rows per channel to get band heights, keeps
		/// collapse flags by index, restores any pending selection and resizes the scroll bars.
		/// With no channels, only the node list is cleared.
		/// </summary>
		private void BuildVisualNodeList()
		{
			TimeSpan offset = new TimeSpan(6, 0, 0);
			m_dtBeginNodes = m_dtBegin - offset;
			m_dtEndNodes = m_dtEnd + offset;
			m_oSelectedNode = null;
			m_aVisualNodes.Clear();
			var channelsArray = Channels.ToArray();
			int nChannel = 0;
			int nChannelCount = channelsArray.Length;
			if (nChannelCount > 0) {
				ChannelNodeList[] nodeLists = new ChannelNodeList[nChannelCount];
				foreach (var channel in channelsArray) {
					if (channel == null) {
						continue;
					}

					nodeLists[nChannel].channel = channel;
					nodeLists[nChannel].list = new List<VisualNode>();
					foreach (var scheduledEvent in channel.Events) {
						DateTime dateTime = DateTime.MinValue;
						int count = 0;
						// The latest occurrence starting before the range is kept only if its
						// postroll still reaches into the range.
						ScheduledEvent.Node itemBefore = scheduledEvent.OccurrencesBefore(m_dtBeginNodes).FirstOrDefault();
						if (itemBefore != null && itemBefore.ModifiedPostrollEnd > m_dtBeginNodes) {
							VisualNode visualNode = new VisualNode(this, itemBefore, channel);
							m_aVisualNodes.Add(visualNode);
							nodeLists[nChannel].list.Add(visualNode);
							dateTime = itemBefore.End;
						}

						// Later occurrences are taken from one tick after the range start, so the
						// occurrence found above is not taken twice.
						foreach (ScheduledEvent.Node node in scheduledEvent.OccurrencesAfter(m_dtBeginNodes.AddTicks(1))) {
							if (node.ModifiedPrerollBegin >= m_dtEndNodes || node.ModifiedPostrollEnd <= m_dtBeginNodes
									|| count >= MaxNodes) {
								break;
							}
							// An occurrence starting before the previous included one has ended is
							// skipped unless the event shows collisions. Example: 10:00–11:00
							// included, next at 10:30 skipped, next at 11:00 included.
							if (dateTime <= node.Begin || scheduledEvent.ShowCollisions) {
								VisualNode occurrenceNode = new VisualNode(this, node, channel);
								m_aVisualNodes.Add(occurrenceNode);
								nodeLists[nChannel].list.Add(occurrenceNode);
								dateTime = node.End;
							}
							count++;
						}
					}
					nodeLists[nChannel].list.Sort();
					nChannel++;
				}

				// The combined list must be sorted by start for the binary searches; per-channel
				// lists are sorted for the layout.
				m_aVisualNodes.Sort();
				// Offsets are recomputed from zero, so the layout does not depend on the previous
				// one.
				ResetAllOffsets();
				m_aChannelHeights = new int[nChannelCount];
				var channelsCollapsed = new bool[nChannelCount];
				if (m_aChannelsCollapsed != null) {
					Array.Copy(m_aChannelsCollapsed, channelsCollapsed, Math.Min(m_aChannelsCollapsed.Length, channelsCollapsed.Length));
				}
				m_aChannelsCollapsed = channelsCollapsed;
				nChannel = 0;
				for (; nChannel < nChannelCount; nChannel++) {
					// Reporting bands stack by drawn pixel overlap, since their labels need room;
					// normal bands stack by time overlap.
					if (nodeLists[nChannel].channel.ChannelType == ChannelType.Reporting)
						m_aChannelHeights[nChannel] = CalculateNodeOffsetsGraphical(nodeLists[nChannel].list);
					else
						m_aChannelHeights[nChannel] = CalculateNodeOffsets(nodeLists[nChannel].list);
				}
				if (m_dtSelectNode != DateTime.MinValue && m_oSelectEvent != null) {
					int nIndex;
					// Searching from one tick earlier lets a node starting exactly at the stored
					// time be found.
					m_oSelectedNode = FindNextNode(m_dtSelectNode.AddTicks(-1), out nIndex, null, m_oSelectEvent);
					m_dtSelectNode = DateTime.MinValue;
					m_oSelectEvent = null;
				}
				UpdateScrollBars(false);
			}
			Invalidate(false);
		}

		/// <summary>
		/// Assigns sub-row offsets by repeated passes: in each pass, a node in the current row that
		/// overlaps the last kept node of a different event is pushed one row down. Returns the
		/// band height. Example at 50 px: A 10–11, B 10:30–11:30, C 11:15–12: B moves to 50, A and
		/// C stay at 0; height 100.
		/// </summary>
		private int CalculateNodeOffsets(List<VisualNode> aChannelNodes)
		{
			int rowOffset = 0;
			bool moved;
			do {
				VisualNode previousNode = null;
				moved = false;
				foreach (VisualNode current in aChannelNodes) {
					if (current.Offset < 0) {
						current.Offset = 0;
					}
					// Offsets are shared by all occurrences of one event in this channel, so
					// moving one moves them all; the event check keeps an event from pushing
					// itself, and the offset comparison skips nodes moved down behind it.
					if (current.Offset == rowOffset) {
						if (previousNode != null && previousNode.ModifiedPostrollEnd > current.ModifiedPrerollBegin && previousNode.Offset == current.Offset
								&& previousNode.Event != current.Event) {
							current.Offset = rowOffset + m_nChannelHeight;
							moved = true;
						}
						else {
							previousNode = current;
						}
					}
				}
				rowOffset += m_nChannelHeight;
			}
			while (moved);
			return rowOffset;
		}

		/// <summary>
		/// Same layering as CalculateNodeOffsets, but overlap means drawn rectangles touch
		/// horizontally, which also counts gaps shorter than the minimum drawn width.
		/// </summary>
		private int CalculateNodeOffsetsGraphical(List<VisualNode> aChannelNodes)
		{
			int rowOffset = 0;
			bool moved;
			do {
				VisualNode previousNode = null;
				Rectangle rect = Rectangle.Empty;
				moved = false;
				foreach (VisualNode current in aChannelNodes) {
					Rectangle nodeRect = GetNodeRect(current);
					if (current.Offset < 0) {
						current.Offset = 0;
					}
					if (current.Offset == rowOffset) {
						if (previousNode != null && rect.Right > nodeRect.Left && previousNode.Offset == current.Offset && previousNode.Event != current.Event) {
							current.Offset = rowOffset + m_nChannelHeight;
							moved = true;
						}
						else {
							previousNode = current;
							rect = nodeRect;
						}
					}
				}
				rowOffset += m_nChannelHeight;
			}
			while (moved);
			return rowOffset;
		}

		private void ResetAllOffsets()
		{
			m_dicOffsets.Clear();
		}

		/// <summary>
		/// Document x of a time. Example: 90 minutes after m_dtBegin at 2 px per minute is 180.
		/// </summary>
		private int GetPositionFromTime(DateTime dtTime)
		{
			return GetTimeSpanLength(dtTime - m_dtBegin);
		}

		/// <summary>
		/// Rounds the pixel length to the nearest integer for positive spans.
		/// </summary>
		private int GetTimeSpanLength(TimeSpan tsSpan)
		{
			return (int)(tsSpan.TotalMinutes * m_nTimeZoom + 0.5);
		}

		/// <summary>
		/// Inverse of GetPositionFromTime, rounded to the nearest minute with the remainder kept as
		/// seconds, which may be negative. Example at 5 px per minute: x 37 is 7.4 min, giving 7
		/// min + 24 s; x 38 is 7.6 min, giving 8 min − 24 s = 7 min 36 s.
		/// </summary>
		private DateTime GetTimeFromPosition(int nX)
		{
			double minutes = (double)nX / m_nTimeZoom;
			int wholeMinutes = (int)(minutes + 0.5);
			double fraction = minutes - wholeMinutes;
			TimeSpan timeSpan = new TimeSpan(wholeMinutes / 60, wholeMinutes % 60, (int)(fraction * 60.0 + 0.5));
			return m_dtBegin + timeSpan;
		}

		/// <summary>
		/// Sums the heights of the bands above the channel; a null channel gives the total height.
		/// A channel not in Channels gives -1 from IndexOf and so y 0.
		/// </summary>
		private int GetChannelY(SchedulingChannel oChannel)
		{
			int channelCount;
			int y = 0;
			var channelsArray = Channels.ToArray();
			if (oChannel == null) {
				channelCount = channelsArray.Length;
			}
			else {
				channelCount = Array.IndexOf(channelsArray, oChannel);
			}
			for (int i = 0; i < channelCount; i++) {
				y += GetChannelHeight(i);
			}
			return y;
		}

		/// <summary>
		/// Returns the band index containing channel y, or -1 above the first or below the last
		/// band.
		/// </summary>
		private int GetChannelIndexFromPosition(int nY)
		{
			int top = 0;
			var channelsArray = Channels.ToArray();
			for (int i = 0; i < channelsArray.Length; i++) {
				int bottom = top + GetChannelHeight(i);
				if (nY >= top && nY < bottom) {
					return i;
				}
				top = bottom;
			}
			return -1;
		}

		private SchedulingChannel GetChannelFromPosition(int nY)
		{
			int channelIndexFromPosition = GetChannelIndexFromPosition(nY);
			var channelsArray = Channels.ToArray();
			if (channelIndexFromPosition >= 0 && channelIndexFromPosition < channelsArray.Length) {
				return channelsArray[channelIndexFromPosition];
			}
			return null;
		}

		/// <summary>
		/// Searches from the end of the start-sorted list, so among overlapping nodes the
		/// later-starting one, drawn last and on top, wins; nodes outside the current frame are
		/// ignored like in painting.
		/// </summary>
		private VisualNode GetNodeFromPosition(Point ptPosition)
		{
			for (int i = m_aVisualNodes.Count - 1; i >= 0; i--) {
				VisualNode visualNode = m_aVisualNodes[i];
				if (GetNodeRect(visualNode).Contains(ptPosition) && visualNode.ModifiedPrerollBegin <= m_dtEnd && visualNode.ModifiedPostrollEnd >= m_dtBegin) {
					return visualNode;
				}
			}
			return null;
		}

		/// <summary>
		/// Removal is sent as the event with Replace disposition through the normal event message.
		/// </summary>
		private void SendRemoveEvent(ScheduledEvent scheduledEvent)
		{
			scheduledEvent.CreationDisposition = CreationDisposition.Replace;
			SendEvent(scheduledEvent);
		}

		private void SendEvent(ScheduledEvent scheduledEvent)
		{
			var remoteMsg = new ScheduledEventMessage(scheduledEvent);
			if (_panelContext != null) {
				_panelContext.RaiseDispatchRemoteMessage(Wrapper, remoteMsg);
			}
		}

		/// <summary>
		/// Nothing happens while the panel is recording. Read-only mode shows the event dialog
		/// locally in view mode; otherwise an "EventDialogOpen" command is sent and the box waits
		/// for the command to come back through CommandDialogOpen_Refresh.
		/// </summary>
		private void SendEventDialogOpen(ScheduledEvent scheduledEvent)
		{
			if (_panelContext != null && _panelContext.PanelProxy.IsRecording) {
				return;
			}

			if (IsReadOnly) {
				using (var dialog = new Dialog_ScheduleEvent(scheduledEvent, Channels.ToArray(), false, true)) {
					dialog.ShowDialog(this);
				}
			}
			else {
				var remoteMsg = new SchedulingCommandMessage(scheduledEvent);
				remoteMsg.Command = "EventDialogOpen";
				m_bExpectEditEvent = true;
				m_nExpectEditEventTicks = Base.Time.TickCount;

				if (_panelContext != null) {
					_panelContext.RaiseDispatchRemoteMessage(Wrapper, remoteMsg);
				}
			}
		}

		/// <summary>
		/// OK sends the occurrence change, and Abort opens the full event dialog instead.
		/// </summary>
		private void ShowModifyNodeDialog(VisualNode visualNode)
		{
			ScheduledEvent scheduledEvent = visualNode.Event;
			if (scheduledEvent != null) {
				using (Dialog_ModifyNode dialog = new Dialog_ModifyNode(visualNode)) {
					DialogResult dialogResult = dialog.ShowDialog(this);
					if (dialogResult == DialogResult.OK) {
						SendEvent(scheduledEvent);
					}
					else if (dialogResult == DialogResult.Abort) {
						SendEventDialogOpen(scheduledEvent);
					}
				}
			}
		}

		/// <summary>
		/// A missing end (DateTime.MinValue) gives a 30-minute event; the new event is assigned to
		/// the channel if one is given, then opened for editing.
		/// </summary>
		private void NewEvent(DateTime dtStart, DateTime dtEnd, SchedulingChannel oChannel)
		{
			TimeSpan tsDuration;

			if (dtEnd == DateTime.MinValue)
				tsDuration = new TimeSpan(0, TimeBarWidth_Large, 0);
			else
				tsDuration = dtEnd - dtStart;

			var scheduledEvent = new ScheduledEvent(_schedule, dtStart, tsDuration);

			if (oChannel != null) scheduledEvent.AddChannel(oChannel.Rsn);

			SendEventDialogOpen(scheduledEvent);
		}

		private void NewEvent(DateTime dtStart, SchedulingChannel oChannel)
		{
			NewEvent(dtStart, DateTime.MinValue, oChannel);
		}

		private void Scheduling_EventRemoved(object sender, Schedule.EventRemovedArgs e)
		{
			RemoveEvent(e.Event);
		}

		/// <summary>
		/// Drops any selection or next-node index that points at the removed event before
		/// rebuilding, so no stale node stays referenced.
		/// </summary>
		private void RemoveEvent(ScheduledEvent oEvent)
		{
			if (m_oSelectedNode != null && m_oSelectedNode.Event == oEvent) {
				m_oSelectedNode = null;
			}
			if (m_nNextVisualNode >= 0 && m_nNextVisualNode < m_aVisualNodes.Count && m_aVisualNodes[m_nNextVisualNode].Event == oEvent) {
				m_nNextVisualNode = -1;
			}
			BuildVisualNodeList();
		}

		/// <summary>
		/// Sets the follow-now state, re-frames around the target, asks the remote side for the
		/// events of the new range, and only then scrolls, because scroll positions depend on the
		/// new m_dtBegin and scroll range.
		/// </summary>
		private void JumpTo(DateTime dtTime, bool bNow)
		{
			m_bNow = bNow;
			Action actOnScrollChanged;
			if (bNow) {
				SetNow(dtTime);

				actOnScrollChanged = delegate {
					ScrollToNow();
				};
			}
			else {
				actOnScrollChanged = delegate {
					ScrollToTime(dtTime);
				};
			}

			// make sure we have a timeframe for the new jump-to time
			UpdateTimeFrame(dtTime);

			if (_panelContext != null) {
				var rangeMsg = new SchedulingEnquireRangeMessage(m_dtBegin, m_dtEnd);
				_panelContext.RaiseDispatchRemoteMessage(this, rangeMsg);
			}

			actOnScrollChanged();
		}

		/// <summary>
		/// Returns true and stores the time as m_dtNowRounded only when the seconds digit changed;
		/// the now line therefore moves in whole-second steps.
		/// </summary>
		private bool SetNow(DateTime dtNow)
		{
			bool changed = false;

			if (dtNow.Second != m_dtNow.Second) {
				m_dtNowRounded = dtNow;
				changed = true;
			}

			m_dtNow = dtNow;
			return changed;
		}

		/// <summary>
		/// Binary search for the first node starting at or after the time, then, if given, the
		/// first following node in that channel, then the first following node of that event.
		/// Returns null with index -1 when nothing matches.
		/// </summary>
		private VisualNode FindNextNode(DateTime dtTime, out int nIndex, SchedulingChannel oChannel, ScheduledEvent oEvent)
		{
			int nNext = m_aVisualNodes.BinarySearch(new VisualNode(dtTime));
			if (nNext < 0)
				nNext = ~nNext;

			if (oChannel != null) {
				for (; nNext < m_aVisualNodes.Count; nNext++) {
					if (m_aVisualNodes[nNext].Channel == oChannel)
						break;
				}
			}

			if (nNext < m_aVisualNodes.Count) {
				nIndex = nNext;
				if (oEvent != null) {
					while (m_aVisualNodes[nNext].Event != oEvent) {
						nNext++;
						if (nNext >= m_aVisualNodes.Count) {
							nIndex = -1;
							return null;
						}
					}
				}
				return m_aVisualNodes[nNext];
			}

			nIndex = -1;
			return null;
		}

		private VisualNode FindNextNode(DateTime dtTime)
		{
			int nIndex;
			return FindNextNode(dtTime, out nIndex, null, null);
		}

		private VisualNode FindNextNode(DateTime dtTime, SchedulingChannel oChannel)
		{
			int nIndex;
			return FindNextNode(dtTime, out nIndex, oChannel, null);
		}

		private VisualNode FindNextNode()
		{
			return FindNextNode(m_dtNow);
		}

		/// <summary>
		/// Takes the node just before the insertion point, i.e. the last one starting before the
		/// time, then moves back to the last node in the channel if one is given.
		/// </summary>
		private VisualNode FindPreviousNode(DateTime dtTime, SchedulingChannel oChannel)
		{
			int nIndex = m_aVisualNodes.BinarySearch(new VisualNode(dtTime));
			if (nIndex < 0)
				nIndex = ~nIndex;
			nIndex--;

			if (oChannel != null) {
				for (; nIndex >= 0; nIndex--) {
					if (m_aVisualNodes[nIndex].Channel == oChannel)
						break;
				}
			}

			if (nIndex < m_aVisualNodes.Count && nIndex >= 0)
				return m_aVisualNodes[nIndex];

			return null;
		}

		private VisualNode FindPreviousNode(DateTime dtTime)
		{
			return FindPreviousNode(dtTime, null);
		}

		/// <summary>
		/// Rectangle in channel coordinates: x from preroll start, y from band top plus 3 and the
		/// sub-row offset, height of one row minus 5. Example: band at 100, offset 50, rows of 50
		/// give y 153 and height 45. Collapsed bands give a thin bar; widths below 3 px are widened
		/// to 3.
		/// </summary>
		private Rectangle GetNodeRect(VisualNode visualNode)
		{
			Rectangle result = default;
			bool collapsedChannel = IsChannelCollapsed(visualNode.Channel);

			result.X = GetPositionFromTime(visualNode.ModifiedPrerollBegin);

			if (collapsedChannel) {
				result.Y = GetChannelY(visualNode.Channel) + 1;
				result.Height = m_nChannelHeight_Collapsed - 2;
			}
			else {
				result.Y = GetChannelY(visualNode.Channel) + 3 + visualNode.Offset;
				result.Height = m_nChannelHeight - 5;
			}

			// One-shot events become a diamond 21 px wide (31 in view-only mode) centred on the
			// start, 20 px shorter and 10 px lower.
			if (visualNode.IsOneShot && !collapsedChannel) {
				result.Width = m_bViewOnly ? 31 : 21;
				result.Height -= TimeBarWidth_Normal;
				result.Y += 10;
				result.X -= result.Width / 2;
			}
			else {
				result.Width = GetPositionFromTime(visualNode.ModifiedPostrollEnd) - result.X;
				if (result.Width < 3)
					result.Width = 3;
			}

			return result;
		}

		private void ScrollY_ValueChanged(object oSender, Slider.ValueChangedArgs oArgs)
		{
			Invalidate();
		}

		private void ScrollX_ValueChanged(object oSender, Slider.ValueChangedArgs oArgs)
		{
			Invalidate();
		}

		/// <summary>
		/// Keeps the centre of the selected node, or of the visible range, in the middle after
		/// zooming. Example: view 10:00–12:00 stays centred on 11:00.
		/// </summary>
		private void ZoomInButton_Click(object sender, EventArgs e)
		{
			if (m_nZoomStep < ZoomSteps.Length - 1) {
				DateTime dtBegin;
				DateTime dtEnd;
				TimeSpan tsCurr;

				if (m_oSelectedNode != null) {
					dtBegin = m_oSelectedNode.ModifiedPrerollBegin;
					dtEnd = m_oSelectedNode.ModifiedPostrollEnd;
				}
				else {
					Rectangle rc = GetCanvasRect();
					dtBegin = GetTimeFromPosition(ViewToChannelsX(rc.Left));
					dtEnd = GetTimeFromPosition(ViewToChannelsX(rc.Right));
				}

				tsCurr = dtEnd - dtBegin;
				m_nZoomStep++;
				m_nTimeZoom = ZoomSteps[m_nZoomStep];
				if (_panelContext != null) {
					var nPannelNr = _panelContext.PanelProxy.Number;
					// The saved setting stores the pixel value per panel number; Load maps it back
					// to a step.
					UserSettings.Instance.SchedulerZoomStep[nPannelNr] = m_nTimeZoom;
				}
				UpdateScrollBars(true);
				ScrollToTime(dtBegin + new TimeSpan(tsCurr.Ticks / 2));
			}
		}

		private void ZoomOutButton_Click(object sender, EventArgs e)
		{
			if (m_nZoomStep >= 1) {
				DateTime dtBegin;
				DateTime dtEnd;
				TimeSpan tsCurr;

				if (m_oSelectedNode != null) {
					dtBegin = m_oSelectedNode.ModifiedPrerollBegin;
					dtEnd = m_oSelectedNode.ModifiedPostrollEnd;
				}
				else {
					Rectangle rc = GetCanvasRect();
					dtBegin = GetTimeFromPosition(ViewToChannelsX(rc.Left));
					dtEnd = GetTimeFromPosition(ViewToChannelsX(rc.Right));
				}

				tsCurr = dtEnd - dtBegin;
				m_nZoomStep--;
				m_nTimeZoom = ZoomSteps[m_nZoomStep];
				if (_panelContext != null) {
					var panelNr = _panelContext.PanelProxy.Number;
					UserSettings.Instance.SchedulerZoomStep[panelNr] = m_nTimeZoom;
				}
				UpdateScrollBars(true);
				ScrollToTime(dtBegin + new TimeSpan(tsCurr.Ticks / 2));
			}
		}

		/// <summary>
		/// Places now a quarter of the channel width from the left edge, leaving more room for
		/// upcoming events.
		/// </summary>
		private void ScrollToNow()
		{
			Rectangle rectangle = GetChannelsRect();
			GetDocumentSize();
			int position = GetPositionFromTime(m_dtNow) - (rectangle.Width / 4);
			m_cScrollX.Value = position;

			DeselectIfInvisible();
		}

		/// <summary>
		/// Centres the time in the channel area; the slider limits the value to its range.
		/// </summary>
		private void ScrollToTime(DateTime scrollTo)
		{
			Rectangle rectangle = GetChannelsRect();
			GetDocumentSize();
			int position = GetPositionFromTime(scrollTo) - (rectangle.Width / 2);
			m_cScrollX.Value = position;
			DeselectIfInvisible();
		}

		/// <summary>
		/// Clears the selection when the selected occurrence lies completely outside the visible
		/// time range.
		/// </summary>
		private void DeselectIfInvisible()
		{
			Rectangle rectangle = GetCanvasRect();
			if (m_oSelectedNode != null) {
				DateTime minTime = GetTimeFromPosition(ViewToChannelsX(rectangle.Left));
				DateTime maxTime = GetTimeFromPosition(ViewToChannelsX(rectangle.Right));
				if (m_oSelectedNode.End < minTime || m_oSelectedNode.Begin > maxTime) {
					m_oSelectedNode = null;
				}
			}
		}

		/// <summary>
		/// Sets the DST threshold to this year's DST start or end, whichever is nearer to now. When
		/// that change is over a day away, manual mode is set and the preceding change is used
		/// instead; otherwise a start threshold is moved one hour later.
		/// </summary>
		private void InitDstFixing()
		{
			var currentTime = m_dtNow;
			var timeZone = TimeZone.CurrentTimeZone;
			var daylight = timeZone.GetDaylightChanges(currentTime.Year);
			var startDiff = Math.Abs((currentTime - daylight.Start).Ticks);
			var endDiff = Math.Abs((currentTime - daylight.End).Ticks);

			DaylightSavingTimeThreshold1 = startDiff <= endDiff ? daylight.Start : daylight.End;

			// The preceding change is the other change of this year when it comes earlier,
			// otherwise the later of the previous year's two changes.
			if (currentTime.AddDays(1) < DaylightSavingTimeThreshold1) {
				m_bDoFixingDaylightSavingTimeOffsetsManuel = true;
				var previousYearDaylight = timeZone.GetDaylightChanges(currentTime.Year - 1);

				if (DaylightSavingTimeThreshold1 == daylight.Start) {
					if (daylight.Start > daylight.End) {
						DaylightSavingTimeThreshold1 = daylight.End;
					} else if (daylight.Start < daylight.End) {
						DaylightSavingTimeThreshold1 = previousYearDaylight.Start > previousYearDaylight.End ? previousYearDaylight.Start : previousYearDaylight.End;
					}
				} else {
					if (daylight.End > daylight.Start) {
						DaylightSavingTimeThreshold1 = daylight.Start;
					} else if (daylight.End < daylight.Start) {
						DaylightSavingTimeThreshold1 = previousYearDaylight.Start > previousYearDaylight.End ? previousYearDaylight.Start : previousYearDaylight.End;
					}
				}
			} else {
				m_bDoFixingDaylightSavingTimeOffsetsManuel = false;

				if (DaylightSavingTimeThreshold1 == daylight.Start) {
					DaylightSavingTimeThreshold1 = DaylightSavingTimeThreshold1.AddHours(1);
				}
			}

			// The automatic adjustment window is one hour long from the threshold.
			DaylightSavingTimeThreshold2 = DaylightSavingTimeThreshold1.AddHours(1);
		}
		
		/// <summary>
		/// Critical means the event's first occurrence definition starts before the threshold and
		/// repeats daily or weekly.
		/// </summary>
		private bool IsDstCritical(ScheduledEvent oEvent)
		{
			var occurrence = oEvent.Occurrences.First();
			return occurrence.Begin < DaylightSavingTimeThreshold1
					&& (occurrence.RepeatMode == RepeatMode.Daily || occurrence.RepeatMode == RepeatMode.Weekly);
		}

		/// <summary>
		/// For each critical event: a series whose occurrence spans the threshold is ended one
		/// minute before it and a clone starting at the next occurrence is sent; otherwise the
		/// series is re-anchored to its next occurrence after the threshold. Each changed event is
		/// sent and logged.
		/// </summary>
		private void FixDaylightSavingTimeOffsets()
		{
			var dateTimeOfDSTChange = DaylightSavingTimeThreshold1;

			foreach (var scheduledEvent in _schedule.Events.Values) {
				if (IsDstCritical(scheduledEvent)) {
					var occurence = scheduledEvent.Occurrences.First();
					DateTime begin = dateTimeOfDSTChange;
					DateTime end = default;
					ScheduledModifiedNode? modifiedNode = null;
					var send = false;

					// Spanning series are only split outside manual mode; in manual mode they are
					// re-anchored like any other.
					if (scheduledEvent.CalculatePreviousOccurrence(dateTimeOfDSTChange, out begin, out end, out modifiedNode)) {
						if (end >= dateTimeOfDSTChange && !m_bDoFixingDaylightSavingTimeOffsetsManuel) {
							if (scheduledEvent.CalculateNextOccurrence(dateTimeOfDSTChange, out begin, out end, out modifiedNode)) {
								// The clone copies the repeat mode and day, month masks so it
								// continues the same pattern.
								var clone = scheduledEvent.CloneOccurrence(begin, end);
								clone.Occurrences.First().RepeatMode = occurence.RepeatMode;
								clone.Occurrences.First().DayOfWeekMask = occurence.DayOfWeekMask;
								clone.Occurrences.First().DayOfMonthMask = occurence.DayOfMonthMask;
								clone.Occurrences.First().MonthMask = occurence.MonthMask;
								SendEvent(clone);
							}

							occurence.FinalTime = dateTimeOfDSTChange.AddHours(0).AddMinutes(-1);
							send = true;
						}
						else if (scheduledEvent.CalculateNextOccurrence(dateTimeOfDSTChange, out begin, out end, out modifiedNode)) {
							occurence.Begin = begin;
							occurence.End = end;
							send = true;
						}
					}

					if (send) {
						SendEvent(scheduledEvent);
						Log.Write("Fixed Pre-DST Event: {0}", scheduledEvent);
					}
				}
			}
		}

		/// <summary>
		/// Any click on a child control hides the tooltip and restarts the 60-second return-to-now
		/// timer.
		/// </summary>
		private void Child_MouseDown(object sender, MouseEventArgs e)
		{
			m_cToolTip.Hide(this);
			SetResetNowCountdown();
		}

		private void NewEventButton_Click(object sender, EventArgs e)
		{
			// New events from the button start at the next full minute in the selected channel, or
			// unassigned when none is selected.
			NewEvent(Tools.RoundTimeToNextMinute(Base.Time.Instance.Now), m_oSelectedChannel);
		}

		private void NowButton_Click(object sender, EventArgs e)
		{
			JumpTo(Base.Time.Instance.Now, true);
		}

		/// <summary>
		/// A search token selects the first event whose system nick matches, looking channel by
		/// channel, and jumps to its first begin; otherwise the picked date is used. Choosing "now"
		/// jumps there and follows the clock.
		/// </summary>
		private void GotoButton_Click(object sender, EventArgs e)
		{
			DateTimePickerDialog dialog = new DateTimePickerDialog()
			{
				Owner = this.Wrapper.GetParentWindow()
			};
			
			if(dialog.ShowDialog() == true) {
				DateTime selectDateTime = DateTime.Now;
				var searchName = dialog.EventSearchToken;

				if (searchName.IsVisible()) {
					foreach (var channel in Channels) {
						var scheduledEvent = channel.Events.Where(se => se.SystemNick == searchName).FirstOrDefault();
						if (scheduledEvent != null) {
							selectDateTime = scheduledEvent.First.Begin;
							var node = FindNextNode(selectDateTime, channel);
							if (node == null) {
								break;
							}

							m_oSelectedNode = node;
							break;
						}
					}
				}
				else {
					selectDateTime = dialog.SelectedDateTime;
				}
				JumpTo(dialog.TimeIsNow ? DateTime.Now : selectDateTime, dialog.TimeIsNow);
			}
		}

		/// <summary>
		/// Pre-fills the export dialog with the stored start (today by default) and a range ending
		/// at the end of the day seven days later or after _duration days.
		/// </summary>
		private void ExportButton_Click(object sender, EventArgs e)
		{
			_begin = _begin == default(DateTime) ? DateTime.Today : _begin;
			var end = _duration == 0 ?
					_begin.AddDays(7).ToEndOfDay() :
					_begin.Add(TimeSpan.FromDays(_duration)).ToEndOfDay();

			var dialog = new ExportSchedulerDialog(this)
			{
				Owner = this.Wrapper.GetParentWindow(),
				WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner,
				beginCalendar = { SelectedDate = _begin },
				endCalendar = { SelectedDate = end },
				selectionDuration = { Text = end.Subtract(_begin).Days.ToString() },
			}.ShowDialog();

			// Only .csv and .xlsx extensions write a file; any other extension does nothing, and
			// export failures are shown in a message box.
			if (dialog == true) {
				try {
					var fileType = Path.GetExtension(ExportFileName);
					if (fileType.EqualsNoCase(".csv")) {
						ScheduledEventExporter.ExportToCsv(_nodesWithingSelection, ExportFileName, ",");
					}
					else if (fileType.EqualsNoCase(".xlsx"))
						ScheduledEventExporter.ExportToExcel(_nodesWithingSelection, ExportFileName);
				}
				catch (Exception ex) {
					MessageBox.Show(ex.Message);
				}
			}
		}

		/// <summary>
		/// Collects every occurrence of every schedule event that overlaps the range and returns
		/// the count; both bounds must be set, since their Value is read. Each pass looks up the
		/// next occurrence after the last found one, until none starts before the end.
		/// </summary>
		public int NumberOfOcurrances(DateTime? begin, DateTime? end)
		{
			_nodesWithingSelection.Clear();
			foreach (var scheduledEvent in _schedule.Events.Values) {
				DateTime? searchBegin = begin;
				DateTime? nextOct;
				ScheduledEvent.Node itemBefore;
				do {
					itemBefore = scheduledEvent.GetPreviousOccurrence(searchBegin.Value);
					var nextOccNode = scheduledEvent.GetNextOccurrence(searchBegin.Value, end.Value);
					// The preceding occurrence is only taken when it starts before the range and
					// ends inside it, so it is added once, on the first pass.
					if (itemBefore != null && itemBefore.End > begin && itemBefore.End < end && itemBefore.Begin < begin)
						_nodesWithingSelection.Add(itemBefore);

					if (nextOccNode != null && nextOccNode.Begin < end) {
						_nodesWithingSelection.Add(nextOccNode);
						searchBegin = nextOccNode.Begin.AddTicks(1);
					}

					nextOct = nextOccNode?.Begin;

				} while (nextOct < end);
			}

			return _nodesWithingSelection.Count();
		}

		/// <summary>
		/// Selects the next node after the selection (or now) in the selected channel. Within the
		/// last hour of the frame, or when the node list has none, the selection is made pending
		/// and the view jumps; BuildVisualNodeList restores it when it next runs.
		/// </summary>
		private void NextEventButton_Click(object sender, EventArgs e)
		{
			DateTime selectedTime;

			if (m_oSelectedNode != null)
				selectedTime = m_oSelectedNode.ModifiedBegin.AddTicks(1);
			else
				selectedTime = m_dtNow;

			VisualNode visualNode = FindNextNode(selectedTime, m_oSelectedChannel);
			DateTime selectTime = DateTime.MinValue;
			ScheduledEvent selectEvent = null;

			if (visualNode != null) {
				m_oSelectedNode = visualNode;
				if (visualNode.ModifiedPrerollBegin >= m_dtEnd - new TimeSpan(1, 0, 0)) {
					selectTime = visualNode.ModifiedPrerollBegin;
					selectEvent = visualNode.Event;
				}
				else {
					ScrollToTime(visualNode.ModifiedPrerollBegin);
				}
			}
			else {
				selectTime = _schedule.GetNextEventOccurrence(selectedTime, m_oSelectedChannel, out selectEvent);
			}

			if (selectTime != DateTime.MinValue) {
				m_oSelectEvent = selectEvent;
				m_dtSelectNode = selectTime;
				JumpTo(selectTime, false);
			}
		}

		/// <summary>
		/// Mirror of the next-event button, using the first hour of the frame and the schedule's
		/// previous occurrence.
		/// </summary>
		private void PrevEventButton_Click(object sender, EventArgs e)
		{
			DateTime selectedTime;

			if (m_oSelectedNode != null)
				selectedTime = m_oSelectedNode.ModifiedPrerollBegin.AddTicks(-1);
			else
				selectedTime = m_dtNow;

			VisualNode visualNode = FindPreviousNode(selectedTime, m_oSelectedChannel);
			DateTime selectTime = DateTime.MinValue;
			ScheduledEvent selectEvent = null;

			if (visualNode != null) {
				m_oSelectedNode = visualNode;

				if (visualNode.ModifiedPrerollBegin <= m_dtBegin + new TimeSpan(1, 0, 0)) {
					selectTime = visualNode.ModifiedPrerollBegin;
					selectEvent = visualNode.Event;
				}
				else {
					ScrollToTime(visualNode.ModifiedPrerollBegin);
				}
			}
			else {
				selectTime = _schedule.GetPreviousEventOccurrence(selectedTime, m_oSelectedChannel, out selectEvent);
			}

			if (selectTime != DateTime.MinValue) {
				m_dtSelectNode = selectTime;
				m_oSelectEvent = selectEvent;
				JumpTo(selectTime, false);
			}
		}

		/// <summary>
		/// Left click jumps to the next gap of at least the configured length in the selected
		/// channel; right click edits that minimum length.
		/// </summary>
		private void NextGapButton_MouseClick(object sender, MouseEventArgs e)
		{
			// left button
			if (e.Button == MouseButtons.Left) {
				DateTime nowTime;
				if (m_oSelectedNode != null) {
					nowTime = m_oSelectedNode.ModifiedPrerollBegin;
				}
				else {
					nowTime = m_dtNow;
				}
				DateTime dtGap;
				ScheduledEvent scheduledEvent;
				_schedule.GetNextOccurrenceGap(nowTime, m_oSelectedChannel, UserSettings.Instance.SchedulerMinimumGap, out dtGap, out scheduledEvent);

				if (scheduledEvent != null) {
					DateTime selectTime = DateTime.MinValue;
					int nIndex;
					VisualNode visualNode = FindNextNode((dtGap.AddTicks(-1)), out nIndex, m_oSelectedChannel, scheduledEvent);

					m_oSelectedNode = visualNode;
					// The gap is reached by jumping when no node of the event follows it in the
					// list or it lies in the last hour of the frame.
					if (visualNode == null || visualNode.ModifiedPrerollBegin >= m_dtEnd - new TimeSpan(1, 0, 0)) {
						selectTime = dtGap;
					}
					else {
						ScrollToTime(visualNode.ModifiedPrerollBegin);
					}

					if (selectTime != DateTime.MinValue) {
						m_dtSelectNode = selectTime;
						m_oSelectEvent = scheduledEvent;
						JumpTo(selectTime, false);
					}
				}
			}
			// right button
			else if (e.Button == MouseButtons.Right) {
				using (var dialog = new Dialog_EnterTimeGap(UserSettings.Instance.SchedulerMinimumGap)) {
					if (dialog.ShowDialog(this) == DialogResult.OK) {
						UserSettings.Instance.SchedulerMinimumGap = dialog.GapValue;
					}
				}
			}
		}

		/// <summary>
		/// Pinning stops timerResetNow from moving the view; the button image and colour show the
		/// state.
		/// </summary>
		private void PinPositionButton_MouseClick(object sender, MouseEventArgs e)
		{
			m_bPositionPinned = !m_bPositionPinned;
			if (m_bPositionPinned) {
				m_cPinPositionButton.Image = Images.PinStuck;
				m_cPinPositionButton.BackColor = PinPositionColor_Signaled;
			}
			else {
				m_cPinPositionButton.Image = Images.Pin;
				m_cPinPositionButton.BackColor = PinPositionColor_Unsignaled;
			}
		}

		private void toolStripMenuItemRemoveEvent_Click(object sender, EventArgs e)
		{
			DialogResult result = MessageBox.Show(this, Properties.Resources.ConfirmRemoveEvent, Properties.Resources.Confirmation, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);

			if (result == DialogResult.Yes) {
				ContextMenuTag tag = contextMenuStripEvent.Tag as ContextMenuTag;
				if (tag != null) {
					if (tag.Event != null) {
						SendRemoveEvent(tag.Event);
					}
				}
			}
		}

		private void toolStripMenuItemEditEvent_Click(object sender, EventArgs e)
		{
			ContextMenuTag tag = contextMenuStripEvent.Tag as ContextMenuTag;
			if (tag != null) {
				if (tag.Event != null) {
					SendEventDialogOpen(tag.Event);
				}
			}
		}

		private void toolStripMenuItemNewEvent_Click(object sender, EventArgs e)
		{
			ContextMenuTag tag = (ContextMenuTag)contextMenuStripEvent.Tag;
			// The new event starts at the clicked time rounded to the nearest minute, in the
			// channel under the click.
			DateTime timeFromPosition = Tools.RoundTimeToClosestMinute(GetTimeFromPosition(m_oCC.ViewToDocumentX(tag.Args.X)));
			SchedulingChannel schedulingChannel = GetChannelFromPosition(ViewToChannelsY(tag.Args.Y));
			NewEvent(timeFromPosition, schedulingChannel);
		}

		private void toolStripMenuItemCloneEvent_Click(object sender, EventArgs e)
		{
			ContextMenuTag tag = contextMenuStripEvent.Tag as ContextMenuTag;
			if (tag != null) {
				if (tag.Event != null) {
					// Cloning clears the name so the dialog opens with an empty title.
					ScheduledEvent clonedEvent = tag.Event.CloneNew();
					clonedEvent.Name = string.Empty;
					SendEventDialogOpen(clonedEvent);
				}
			}
		}

		private void toolStripMenuItemCloneOccurrence_Click(object sender, EventArgs e)
		{
			ContextMenuTag tag = contextMenuStripEvent.Tag as ContextMenuTag;
			if (tag != null) {
				if (tag.Event != null && tag.Node != null) {
					ScheduledEvent clonedEvent = tag.Event.CloneOccurrence(tag.Node.Begin, tag.Node.End);
					clonedEvent.Name = string.Empty;
					SendEventDialogOpen(clonedEvent);
				}
			}
		}

		/// <summary>
		/// Toggles the occurrence's disabled flag. ScheduledModifiedNode is a value type, so the
		/// changed copy is written back to both the node and the event; re-enabling an occurrence
		/// with unchanged times drops its modification entirely.
		/// </summary>
		private void toolStripMenuItemDisableOccurrence_Click(object sender, EventArgs e)
		{
			ContextMenuTag tag = contextMenuStripEvent.Tag as ContextMenuTag;
			if (tag != null && tag.Node != null) {
				VisualNode node = tag.Node;
				ScheduledModifiedNode? modified = node.Modified;
				ScheduledModifiedNode modifiedNode;
				ScheduledEvent scheduledEvent = node.Event;
				if (scheduledEvent != null) {
					if (modified.HasValue) {
						modifiedNode = modified.Value;
						modifiedNode.IsDisabled = !modifiedNode.IsDisabled;
						if (!modifiedNode.IsDisabled && modifiedNode.Begin == node.Begin && modifiedNode.End == node.End) {
							node.Modified = null;
							scheduledEvent.RemoveModifiedNode(node.Begin);
						}
						else {
							node.Modified = modifiedNode;
							scheduledEvent.SetModifiedNode(node.Begin, modifiedNode);
						}
					}
					else {
						// An occurrence without modification gets one with its current times and
						// disabled set.
						modifiedNode = new ScheduledModifiedNode(node.ModifiedBegin, node.ModifiedEnd);
						modifiedNode.IsDisabled = true;
						node.Modified = modifiedNode;
						scheduledEvent.SetModifiedNode(node.Begin, modifiedNode);
					}
					SendEvent(scheduledEvent);
				}
			}
		}

		private void toolStripMenuItemModifyNode_Click(object sender, EventArgs e)
		{
			ContextMenuTag tag = contextMenuStripEvent.Tag as ContextMenuTag;
			if (tag != null && tag.Event != null) {
				ShowModifyNodeDialog(tag.Node);
			}
		}

		/// <summary>
		/// After confirmation, every past event of the clicked channel is sent for removal as one
		/// batch of messages, with the names logged.
		/// </summary>
		private void toolStripMenuItemPurgeChannel_Click(object sender, EventArgs e)
		{
			ContextMenuTag tag = contextMenuStripEvent.Tag as ContextMenuTag;
			if (tag != null) {
				SchedulingChannel channel = GetChannelFromPosition(ViewToChannelsY(tag.Args.Y));
				if (channel != null) {
					if (MessageBox.Show(string.Format(Properties.Resources.ConfirmPurgeChannel, channel.Name), Properties.Resources.Confirmation, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) {
						StringBuilder deletedEvents = new StringBuilder();
						var pastEvents = channel.PastEvents(m_dtNow);
						var msgList = new List<Remote.Messages.Message>();
						foreach (var pastEvent in pastEvents) {
							pastEvent.CreationDisposition = CreationDisposition.Replace;
							msgList.Add(new Remote.Messages.ScheduledEventMessage(pastEvent));
							if (deletedEvents.Length > 0) {
								deletedEvents.Append(", ");
							}
							deletedEvents.Append(pastEvent.ToString());
						}
						if (msgList.Any()) {
							Log.Write("Purged channel {0}, deleted events: {1}", channel.Name, deletedEvents.ToString());
							_panelContext.RaiseDispatchRemoteMessage(this, msgList);
						}
					}
				}
			}
		}

		/// <summary>
		/// The new order is saved for this page item and applied through ChannelRsns, which
		/// rebuilds the nodes.
		/// </summary>
		private void toolStripMenuItemEditChannels_Click(object sender, EventArgs e)
		{
			var channels = Channels.ToArray();
			using (Dialog_ChannelEditor dialog = new Dialog_ChannelEditor(_schedule, channels)) {
				if (dialog.ShowDialog(this) == DialogResult.OK) {
					var channelOrder = dialog.ChannelOrder;
					UserSettings.Instance.ChannelOrder[PageItemRsn] = channelOrder;
					ChannelRsns = OrderChannels(m_aChannelRsns, channelOrder);
				}
			}
		}

		private void toolStripMenuItemChannelActionList_Click(object sender, EventArgs e)
		{
			ContextMenuTag tag = contextMenuStripEvent.Tag as ContextMenuTag;
			if (tag != null) {
				SchedulingChannel channel = GetChannelFromPosition(ViewToChannelsY(tag.Args.Y));
				// Shows the action list of the clicked channel, or of all channels when the click
				// was below the last band.
				using (var dialog = new Dialog_SchedulingListView((channel != null) ? channel.ToEnumerable().ToArray() : Channels.ToArray())) {
					dialog.ShowDialog(this);
				}
			}
		}

		private void toolStripMenuItemAcknowledgeEvent_Click(object sender, EventArgs e)
		{
			var tag = contextMenuStripEvent.Tag as ContextMenuTag;
			if (tag != null) {
				var scheduledEvent = tag.Event;
				if (scheduledEvent != null) {
					scheduledEvent.IsAutomationAcknowledged = !scheduledEvent.IsAutomationAcknowledged;
					SendEvent(scheduledEvent);
				}
			}
		}

		/// <summary>
		/// In manual mode the adjustment runs on demand; otherwise only once the minute after the
		/// threshold has begun.
		/// </summary>
		private void toolStripMenuItemFixDstEvents_Click(object sender, EventArgs e)
		{
			if (!m_bDaylightSavingTimeOffsetsFixed && m_bDoFixingDaylightSavingTimeOffsetsManuel) {
				FixDaylightSavingTimeOffsets();
				m_bDaylightSavingTimeOffsetsFixed = true;
			} else if (!m_bDaylightSavingTimeOffsetsFixed) {
				if (m_dtNow > DaylightSavingTimeThreshold1.AddMinutes(1)) {
					FixDaylightSavingTimeOffsets();
					m_bDaylightSavingTimeOffsetsFixed = true;
				}
				else
					MessageBox.Show($"This can only be done after {DaylightSavingTimeThreshold1.AddMinutes(1)}");
			}
		}

		/// <summary>
		/// Keeps the selection as a pending one, so the rebuild reselects the same event at the
		/// same time, then drops RSNs of channels no longer in the schedule and refreshes the
		/// assignment menu.
		/// </summary>
		private void Scheduling_Refresh(object sender, EventArgs e)
		{
			if (!IsDisposed) {
				if (m_oSelectedNode != null) {
					m_dtSelectNode = m_oSelectedNode.ModifiedPrerollBegin;
					m_oSelectEvent = m_oSelectedNode.Event;
				}
				BuildVisualNodeList();
				if (m_aChannelRsns != null && m_aChannelRsns.Length != 0) {
					m_aChannelRsns = m_aChannelRsns.Where((channelRsn) => _schedule.Channels.ContainsKey(channelRsn)).ToArray();
				}
				UpdateChannelAssignmentMenu();
			}
		}

		/// <summary>
		/// Handles the returned dialog-open command: if an edit was expected and the event exists,
		/// the expectation ends, and a scheduling-node event is edited through a WinForms recording
		/// context over the normal channels.
		/// </summary>
		private void CommandDialogOpen_Refresh(object sender, EventArgs e)
		{
			if (!IsDisposed) {
				var command = (DialogOpenCommand)sender;
				var scheduledEvent = _schedule.FindEvent(command.ObjectRsn);

				if (m_bExpectEditEvent && scheduledEvent != null) {
					m_bExpectEditEvent = false;

					if (scheduledEvent.IsSchedulingNode) {
						m_bExpectEditEvent = false;

						var channels = Channels.Where(channel => channel.ChannelType == ChannelType.Normal);

						if (channels.Any()) {
							var strategy = new WinFormsRecordingContext(scheduledEvent, channels.ToArray(), _panelContext, new Win32Window(GetWindowHandle()),
									System.Windows.Forms.Screen.FromControl(this));
							strategy.EditEvent();
						}
					}
				}
			}
		}

		/// <summary>
		/// The window handle comes from the WPF wrapper's presentation source, used as owner of the
		/// recording-context window.
		/// </summary>
		private IntPtr GetWindowHandle()
		{
			return ((System.Windows.Interop.HwndSource)System.Windows.PresentationSource.FromVisual(Wrapper)).Handle;
		}

		/// <summary>
		/// Restarting the timer moves its next tick 60 seconds into the future.
		/// </summary>
		private void SetResetNowCountdown()
		{
			timerResetNow.Stop();
			timerResetNow.Start();
		}

		/// <summary>
		/// After 60 seconds without interaction the view returns to now if it is not following now
		/// or now has left the visible range, unless pinned; the timer keeps repeating.
		/// </summary>
		private void timerResetNow_Tick(object sender, EventArgs e)
		{
			var channelsRect = GetChannelsRect();
			DateTime scrollBegin = GetTimeFromPosition(m_oCC.ViewToDocumentX(channelsRect.Left));
			DateTime scrollEnd = GetTimeFromPosition(m_oCC.ViewToDocumentX(channelsRect.Right));
			DateTime now = Base.Time.Instance.Now;

			if (!m_bNow || now < scrollBegin || now > scrollEnd) {
				if (!m_bPositionPinned)
					JumpTo(now, true);
			}
		}

		/// <summary>
		/// Rebuilds one menu entry per channel with the channel as its tag; OnMouseUp checks the
		/// entries of the event's channels.
		/// </summary>
		private void UpdateChannelAssignmentMenu()
		{
			var channelAssignmentMenuItems = Channels.Select(channel =>
			{
				var tag = channel;
				var menuItem = new ToolStripMenuItem(channel.Name, null, channelAssignmentMenuItem_Clicked) { Tag = channel };
				return new { tag, menuItem };
			}).Select(a => a.menuItem).ToArray();
			toolStripMenuItemChannelAssignment.DropDownItems.Clear();
			toolStripMenuItemChannelAssignment.DropDownItems.AddRange(channelAssignmentMenuItems);
		}

		/// <summary>
		/// Toggles the clicked channel for the selected node's event and sends it when something
		/// changed.
		/// </summary>
		private void channelAssignmentMenuItem_Clicked(object sender, EventArgs e)
		{
			var clickedMenuItem = sender as ToolStripMenuItem;
			if (clickedMenuItem != null && m_oSelectedNode != null) {
				var channel = clickedMenuItem.Tag as SchedulingChannel;
				if (channel != null) {
					var scheduledEvent = m_oSelectedNode.Event;
					var sendEvent = false;

					if (scheduledEvent != null) {
						if (scheduledEvent.ChannelRsns.Contains(channel.Rsn)) {
							sendEvent = scheduledEvent.RemoveChannel(channel.Rsn);
						}
						else {
							scheduledEvent.AddChannel(channel.Rsn);
							sendEvent = true;
						}

						if (sendEvent) {
							SendEvent(scheduledEvent);
						}
					}
				}
			}
		}

		/// <summary>
		/// Only the header strip is repainted, since only the selection mark moves.
		/// </summary>
		private void SelectChannel(SchedulingChannel oChannel)
		{
			m_oSelectedChannel = oChannel;
			var channelsRect = GetChannelsRect();
			Rectangle rect = new Rectangle(0, channelsRect.Y, ChannelHeaderWidth, channelsRect.Height);
			Invalidate(rect, false);
		}

		/// <summary>
		/// Selects by index in Channels; an index outside the list, including -1, leaves the
		/// selection unchanged.
		/// </summary>
		private void SelectChannel(int nChannel)
		{
			SchedulingChannel channel = Channels.Skip(nChannel).FirstOrDefault();

			if (channel != null) {
				SelectChannel(channel);
			}
		}

		/// <summary>
		/// Ignored in view-only mode and while recording. A left press in a normal channel's body
		/// prepares a possible drag to create an event.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (!IsViewOnly && !(_panelContext != null && _panelContext.PanelProxy.IsRecording)) {
				DoMouseDown(e.Location);
				int channelAtMousePos = ViewToChannelsY(e.Y);
				SchedulingChannel channel = GetChannelFromPosition(channelAtMousePos);
				SelectChannel(channel);
				if (channel != null && channel.ChannelType == ChannelType.Normal && e.Button == MouseButtons.Left) {
					if (e.Location.X > ChannelHeaderWidth) {
						// The drag test area is twice the system drag size centred on the press,
						// in screen coordinates.
						var dragSize = new Size(SystemInformation.DragSize.Width * 2, SystemInformation.DragSize.Height * 2);
						var screenLocation = PointToScreen(e.Location);
						m_rcDragTest = new Rectangle(screenLocation.X - dragSize.Width / 2, screenLocation.Y - dragSize.Height / 2, dragSize.Width, dragSize.Height);
						int channelY = GetChannelY(channel);
						// Snaps the drag origin to the top of the sub-row under the press.
						// Example: band at 100, press at 180, rows of 50: offset 1, origin at 150.
						int offset = (channelAtMousePos - channelY) / m_nChannelHeight;
						Point mouseAtPos = new Point(e.X, ChannelsToViewY(channelY + offset * m_nChannelHeight));
						m_ptDragOrigin = PointToScreen(mouseAtPos);
					}
				}
			}
		}

		/// <summary>
		/// While dragging, the previous reversible frame is drawn again to erase it, then the new
		/// one is drawn, from the origin to the cursor, 15 px inside the row on both top and
		/// bottom.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (!IsViewOnly) {
				Point pt = PointToScreen(e.Location);
				if (m_bDragging && !IsReadOnly) {
					ControlPaint.DrawReversibleFrame(m_rcDrag, Color.White, FrameStyle.Thick);
					m_rcDrag = new Rectangle(m_ptDragOrigin.X, m_ptDragOrigin.Y + 15, pt.X - m_ptDragOrigin.X, m_nChannelHeight - 30);
					ControlPaint.DrawReversibleFrame(m_rcDrag, Color.White, FrameStyle.Thick);
				}
				else if (!m_rcDragTest.IsEmpty && !m_rcDragTest.Contains(pt)) {
					m_bDragging = true;
					m_rcDragTest = Rectangle.Empty;
				}
				else {
					DoMouseMove(e.Location);
					m_nHoverTicks = Base.Time.TickCount;
				}
			}
		}

		/// <summary>
		/// Right release opens the context menu; release after a drag creates an event over the
		/// dragged span; any other release selects through DoMouseUp. All drag state is reset
		/// afterwards.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			if (!IsViewOnly) {
				if ((e.Button & MouseButtons.Right) != MouseButtons.None) {
					SetResetNowCountdown();
					m_cToolTip.Hide(this);
					VisualNode visualNode = null;
					var newPos = ViewToChannels(e.Location);
					SchedulingChannel channel = GetChannelFromPosition(newPos.Y);
					if (e.Location.X > ChannelHeaderWidth) {
						visualNode = GetNodeFromPosition(newPos);
						m_oSelectedNode = visualNode;
						Invalidate(false);
					}
					var eventClicked = visualNode != null;
					var channelClicked = channel != null ? channel.ChannelType == ChannelType.Normal : false;
					var eventChannelClicked = eventClicked && channelClicked;
					ScheduledEvent scheduledEvent = eventClicked ? visualNode.Event : null;
					// Enabling rules: new event only on an empty spot in a normal channel; event
					// items only on a node, some only in a normal channel; occurrence items not
					// for first nodes; channel items only off nodes.
					contextMenuStripEvent.Tag = new ContextMenuTag(eventClicked ? scheduledEvent : null, visualNode, e);
					toolStripMenuItemNewEvent.Enabled = !eventClicked && channelClicked;
					toolStripMenuItemEditChannels.Enabled = !eventClicked;
					toolStripMenuItemChannelActionList.Enabled = !eventClicked;
					toolStripMenuItemEditEvent.Enabled = eventClicked;
					toolStripMenuItemCloneEvent.Enabled = eventChannelClicked;
					toolStripMenuItemCloneOccurrence.Enabled = eventChannelClicked;
					// With the LogXml runtime option, purge and remove are allowed without
					// requiring a normal channel.
					if (RuntimeSettings.Instance.LogXml) {
						toolStripMenuItemPurgeChannel.Enabled = !eventClicked;
						toolStripMenuItemRemoveEvent.Enabled = eventClicked;
					}
					else {
						toolStripMenuItemPurgeChannel.Enabled = !eventClicked && channelClicked;
						toolStripMenuItemRemoveEvent.Enabled = eventChannelClicked;
					}
					toolStripMenuItemModifyNode.Enabled = eventChannelClicked && !visualNode.IsFirstNode;
					toolStripMenuItemDisableOccurrence.Enabled = eventChannelClicked && !visualNode.IsFirstNode;
					toolStripMenuItemDisableOccurrence.Text = (eventClicked && visualNode.IsDisabled) ? Properties.Resources.EnableOccurrence : Properties.Resources.DisableOccurrence;
					toolStripMenuItemChannelAssignment.Enabled = eventClicked;
					if (eventClicked) {
						foreach (ToolStripMenuItem oMenuItem in toolStripMenuItemChannelAssignment.DropDownItems.OfType<ToolStripMenuItem>()) {
							SchedulingChannel cTag = (oMenuItem.Tag as SchedulingChannel);
							oMenuItem.Checked = scheduledEvent.Channels.Contains(cTag);
						}
					}

					toolStripMenuItemAcknowledgeEvent.Visible = scheduledEvent != null ? scheduledEvent.IsAutomationEvent : false;
					if (scheduledEvent != null) {
						toolStripMenuItemAcknowledgeEvent.Checked = scheduledEvent.IsAutomationAcknowledged;
					}

					// Read-only mode disables every item and re-enables only the two that do not
					// change anything.
					if (IsReadOnly) {
						foreach (var item in contextMenuStripEvent.Items) {
							if (item is ToolStripMenuItem) {
								(item as ToolStripMenuItem).Enabled = false;
							}
						}
						toolStripMenuItemChannelActionList.Enabled = true;
						toolStripMenuItemEditChannels.Enabled = true;
					}

					contextMenuStripEvent.Show(this, e.Location);
				}
				else if (m_bDragging && !IsReadOnly) {
					// The frame is converted from screen to channel coordinates and normalized, so
					// dragging leftwards works too.
					m_rcDrag = ViewToChannels(RectangleToClient(m_rcDrag));
					m_rcDrag = UiTools.NormalizeRect(m_rcDrag);
					DateTime timeFromPositionFirst = GetTimeFromPosition(m_rcDrag.Left);
					DateTime timeFromPositionSecond = GetTimeFromPosition(m_rcDrag.Right);
					SchedulingChannel schedulingChannel = GetChannelFromPosition(m_rcDrag.Y);
					NewEvent(Tools.RoundTimeToClosestMinute(timeFromPositionFirst), Tools.RoundTimeToClosestMinute(timeFromPositionSecond), schedulingChannel);
				}
				else {
					DoMouseUp(e.Location);
				}
				m_bDragging = false;
				m_rcDragTest = Rectangle.Empty;
				m_ptDragOrigin = Point.Empty;
				m_rcDrag = Rectangle.Empty;
			}
		}

		/// <summary>
		/// Double-clicking the header strip toggles the channel's collapse; double-clicking a node
		/// in an expanded band opens the event dialog for its first occurrence and the occurrence
		/// dialog for any other.
		/// </summary>
		protected override void OnMouseDoubleClick(MouseEventArgs e)
		{
			base.OnMouseDoubleClick(e);

			if (m_bViewOnly)
				return;

			if ((e.Button & MouseButtons.Left) != MouseButtons.None) {
				SetResetNowCountdown();
				Point point = ViewToChannels(e.Location);
				int channelIndex = GetChannelIndexFromPosition(point.Y);
				m_cToolTip.Hide(this);
				if (channelIndex >= 0) {
					if (e.Location.X < ChannelHeaderWidth) {
						CollapseChannel(channelIndex);
					}
					else {
						VisualNode visualNode = GetNodeFromPosition(point);
						if (visualNode != null) {
							// The event is told which channel index it was opened from.
							visualNode.Event.CurrentChannel = channelIndex;
							if (visualNode != null && !m_aChannelsCollapsed[channelIndex]) {
								if (visualNode.IsFirstNode) {
									SendEventDialogOpen(visualNode.Event);
								}
								else {
									ShowModifyNodeDialog(visualNode);
								}
							}
						}
					}
				}
				SelectChannel(channelIndex);
			}
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			base.OnMouseEnter(e);
			timerMouseHover.Start();
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			timerMouseHover.Stop();
		}

		/// <summary>
		/// Shows a node's description as a 5-second tooltip once the pointer has rested 500 units
		/// of Base.Time.TickCount on it, once per node; leaving nodes or entering the header strip
		/// hides it.
		/// </summary>
		private void timerMouseHover_Tick(object sender, EventArgs e)
		{
			Point pos = PointToClient(Cursor.Position);
			if (pos.X > ChannelHeaderWidth) {
				Point documentPos = ViewToChannels(pos);
				VisualNode visualNode = GetNodeFromPosition(documentPos);
				if (visualNode != null) {
					if (Base.Time.TickCount - m_nHoverTicks >= 500 && visualNode != m_oTooltipNode) {
						ScheduledEvent scheduledEvent = visualNode.Event;
						m_cToolTip.ToolTipTitle = scheduledEvent.Name;
						m_cToolTip.Show(visualNode.Description, this, pos.X + 2, pos.Y, 5000);
						m_oTooltipNode = visualNode;
					}
				}
				else {
					m_cToolTip.Hide(this);
					m_oTooltipNode = null;
				}
			}
			else {
				m_cToolTip.Hide(this);
				m_oTooltipNode = null;
			}
		}

		private int ChannelsToViewX(int nX)
		{
			return m_oCC.DocumentToViewX(nX);
		}

		/// <summary>
		/// Channel y adds the time-bar strip and 5 px to the document y when the header is shown.
		/// </summary>
		private int ChannelsToViewY(int nY)
		{
			if (m_bShowHeader) {
				return m_oCC.DocumentToViewY(nY) + m_nTimeBarWidth + 5;
			}
			return m_oCC.DocumentToViewY(nY);
		}

		private Point ChannelsToView(Point pt)
		{
			return new Point(ChannelsToViewX(pt.X), ChannelsToViewY(pt.Y));
		}

		private Rectangle ChannelsToView(Rectangle rc)
		{
			// The size comes from the converter, the position from the channel helpers.
			Rectangle rcCC = m_oCC.DocumentToView(rc);
			return new Rectangle(ChannelsToViewX(rc.X), ChannelsToViewY(rc.Y), rcCC.Width, rcCC.Height);
		}

		private int ViewToChannelsX(int nX)
		{
			return m_oCC.ViewToDocumentX(nX);
		}

		private int ViewToChannelsY(int nY)
		{
			if (m_bShowHeader) {
				return m_oCC.ViewToDocumentY(nY) - m_nTimeBarWidth - 5;
			}
			return m_oCC.ViewToDocumentY(nY);
		}

		private Point ViewToChannels(Point pt)
		{
			return new Point(ViewToChannelsX(pt.X), ViewToChannelsY(pt.Y));
		}

		private Rectangle ViewToChannels(Rectangle rc)
		{
			Rectangle rcCC = m_oCC.ViewToDocument(rc);
			return new Rectangle(ViewToChannelsX(rc.X), ViewToChannelsY(rc.Y), rcCC.Width, rcCC.Height);
		}

		/// <summary>
		/// Raises the base MouseDown event with a left press at the point, then restarts the
		/// return-to-now timer unless view-only.
		/// </summary>
		public void DoMouseDown(Point ptPosition)
		{
			base.OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, ptPosition.X, ptPosition.Y, 0));

			if (m_bViewOnly)
				return;

			SetResetNowCountdown();
		}

		public void DoMouseMove(Point ptPosition)
		{
			base.OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, ptPosition.X, ptPosition.Y, 0));
		}

		/// <summary>
		/// Raises the base MouseUp event, then selects the node under the point or clears the
		/// selection when clicking empty space; the header strip leaves the selection unchanged.
		/// </summary>
		public void DoMouseUp(Point ptPosition)
		{
			base.OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, ptPosition.X, ptPosition.Y, 0));

			if (m_bViewOnly)
				return;

			Point newPos = ViewToChannels(ptPosition);
			if (ptPosition.X > ChannelHeaderWidth) {
				VisualNode visualNode = GetNodeFromPosition(newPos);
				if (visualNode != null) {
					m_oSelectedNode = visualNode;
					Invalidate(false);
				}
				else if (m_oSelectedNode != null) {
					m_oSelectedNode = null;
					Invalidate(false);
				}
				m_cToolTip.Hide(this);
			}
		}

		/// <summary>
		/// Scroll offset to apply to document drawing: negative horizontal slider value, and
		/// vertical distance from the top via the inverted slider.
		/// </summary>
		public Point ViewScrollPosition
		{
			get
			{
				GetChannelsRect();
				Size size = GetDocumentSize();
				Rectangle clientRect = GetCanvasRect();

				size.Height += clientRect.Top;

				Point result = new Point(-m_cScrollX.CurrentValue, -(m_cScrollY.Max - m_cScrollY.CurrentValue));

				// View-only mode shifts the view up by the first row's position set in
				// SetRowRange.
				if (m_bViewOnly) {
					result.Y -= m_nRowOffset * m_nChannelHeight;
				}

				return result;
			}
		}

		/// <summary>
		/// With the header hidden there is no top margin.
		/// </summary>
		public Point ViewMargin
		{
			get
			{
				if (!m_bShowHeader) {
					return new Point(MARGIN.X, 0);
				}
				return MARGIN;
			}
		}

		public PointF ViewScale
		{
			get
			{
				return WinFormsTools.IdentityScale;
			}
		}

		/// <summary>
		/// Stops listening to the panel's dialog-open refresh before the components container and
		/// base control are disposed.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (_panelContext != null) _panelContext.PanelProxy.Commands.DialogOpen.Refresh -= CommandDialogOpen_Refresh;
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the context menu in display order and the two timers; the return-to-now timer
		/// fires every 60000 ms.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.contextMenuStripEvent = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.toolStripMenuItemFixDstEvents = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItemNewEvent = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripMenuItemEditEvent = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItemRemoveEvent = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItemCloneEvent = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItemCloneOccurrence = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItemChannelAssignment = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItemAcknowledgeEvent = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripMenuItemDisableOccurrence = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItemModifyNode = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripMenuItemEditChannels = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItemChannelActionList = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItemPurgeChannel = new System.Windows.Forms.ToolStripMenuItem();
			this.timerResetNow = new System.Windows.Forms.Timer(this.components);
			this.timerMouseHover = new System.Windows.Forms.Timer(this.components);
			this.contextMenuStripEvent.SuspendLayout();
			this.SuspendLayout();
			// contextMenuStripEvent
			this.contextMenuStripEvent.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemFixDstEvents,
            this.toolStripMenuItemNewEvent,
            this.toolStripSeparator1,
            this.toolStripMenuItemEditEvent,
            this.toolStripMenuItemRemoveEvent,
            this.toolStripMenuItemCloneEvent,
            this.toolStripMenuItemCloneOccurrence,
            this.toolStripMenuItemChannelAssignment,
            this.toolStripMenuItemAcknowledgeEvent,
            this.toolStripSeparator2,
            this.toolStripMenuItemDisableOccurrence,
            this.toolStripMenuItemModifyNode,
            this.toolStripSeparator3,
            this.toolStripMenuItemEditChannels,
            this.toolStripMenuItemChannelActionList,
            this.toolStripMenuItemPurgeChannel});
			this.contextMenuStripEvent.Name = "contextMenuStripEvent";
			this.contextMenuStripEvent.Size = new System.Drawing.Size(229, 308);
			// toolStripMenuItemFixDstEvents
			this.toolStripMenuItemFixDstEvents.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
			this.toolStripMenuItemFixDstEvents.Name = "toolStripMenuItemFixDstEvents";
			this.toolStripMenuItemFixDstEvents.Size = new System.Drawing.Size(228, 22);
			this.toolStripMenuItemFixDstEvents.Text = "Fix Pre-TimeChange Events";
			// toolStripMenuItemNewEvent
			this.toolStripMenuItemNewEvent.Name = "toolStripMenuItemNewEvent";
			this.toolStripMenuItemNewEvent.Size = new System.Drawing.Size(228, 22);
			this.toolStripMenuItemNewEvent.Text = "New Event...";
			// toolStripSeparator1
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(225, 6);
			// toolStripMenuItemEditEvent
			this.toolStripMenuItemEditEvent.Name = "toolStripMenuItemEditEvent";
			this.toolStripMenuItemEditEvent.Size = new System.Drawing.Size(228, 22);
			this.toolStripMenuItemEditEvent.Text = "Edit Event...";
			// toolStripMenuItemRemoveEvent
			this.toolStripMenuItemRemoveEvent.Name = "toolStripMenuItemRemoveEvent";
			this.toolStripMenuItemRemoveEvent.Size = new System.Drawing.Size(228, 22);
			this.toolStripMenuItemRemoveEvent.Text = "Delete Event";
			// toolStripMenuItemCloneEvent
			this.toolStripMenuItemCloneEvent.Name = "toolStripMenuItemCloneEvent";
			this.toolStripMenuItemCloneEvent.Size = new System.Drawing.Size(228, 22);
			this.toolStripMenuItemCloneEvent.Text = "Clone Event...";
			// toolStripMenuItemCloneOccurrence
			this.toolStripMenuItemCloneOccurrence.Name = "toolStripMenuItemCloneOccurrence";
			this.toolStripMenuItemCloneOccurrence.Size = new System.Drawing.Size(228, 22);
			this.toolStripMenuItemCloneOccurrence.Text = "Clone Occurrence...";
			// toolStripMenuItemChannelAssignment
			this.toolStripMenuItemChannelAssignment.Name = "toolStripMenuItemChannelAssignment";
			this.toolStripMenuItemChannelAssignment.Size = new System.Drawing.Size(228, 22);
			this.toolStripMenuItemChannelAssignment.Text = "Channel Assignment";
			// toolStripMenuItemAcknowledgeEvent
			this.toolStripMenuItemAcknowledgeEvent.Name = "toolStripMenuItemAcknowledgeEvent";
			this.toolStripMenuItemAcknowledgeEvent.Size = new System.Drawing.Size(228, 22);
			this.toolStripMenuItemAcknowledgeEvent.Text = "Acknowledge";
			// toolStripSeparator2
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(225, 6);
			// toolStripMenuItemDisableOccurrence
			this.toolStripMenuItemDisableOccurrence.Name = "toolStripMenuItemDisableOccurrence";
			this.toolStripMenuItemDisableOccurrence.Size = new System.Drawing.Size(228, 22);
			this.toolStripMenuItemDisableOccurrence.Text = "Disable Occurrence";
			// toolStripMenuItemModifyNode
			this.toolStripMenuItemModifyNode.Name = "toolStripMenuItemModifyNode";
			this.toolStripMenuItemModifyNode.Size = new System.Drawing.Size(228, 22);
			this.toolStripMenuItemModifyNode.Text = "Modify Occurrence...";
			// toolStripSeparator3
			this.toolStripSeparator3.Name = "toolStripSeparator3";
			this.toolStripSeparator3.Size = new System.Drawing.Size(225, 6);
			// toolStripMenuItemEditChannels
			this.toolStripMenuItemEditChannels.Name = "toolStripMenuItemEditChannels";
			this.toolStripMenuItemEditChannels.Size = new System.Drawing.Size(228, 22);
			this.toolStripMenuItemEditChannels.Text = "Edit Channel Order...";
			// toolStripMenuItemChannelActionList
			this.toolStripMenuItemChannelActionList.Name = "toolStripMenuItemChannelActionList";
			this.toolStripMenuItemChannelActionList.Size = new System.Drawing.Size(228, 22);
			this.toolStripMenuItemChannelActionList.Text = "View Action List...";
			// toolStripMenuItemPurgeChannel
			this.toolStripMenuItemPurgeChannel.Name = "toolStripMenuItemPurgeChannel";
			this.toolStripMenuItemPurgeChannel.Size = new System.Drawing.Size(228, 22);
			this.toolStripMenuItemPurgeChannel.Text = "Purge Channel";
			// timerResetNow
			this.timerResetNow.Interval = 60000;
			this.timerResetNow.Tick += new System.EventHandler(this.timerResetNow_Tick);
			// timerMouseHover
			this.timerMouseHover.Tick += new System.EventHandler(this.timerMouseHover_Tick);
			this.AllowDrop = true;
			this.contextMenuStripEvent.ResumeLayout(false);
			this.ResumeLayout(false);

		}
	}
}
