/*
 * Holds the settings of a scheduler page item read from express nodes. These are view state and
 * type strings, row layout, header visibility, a read-only flag and a list of channel rsn values
 * taken from a container node. After the base reading step, Bar and List views whose background is
 * still ColorArgb.Empty get a grey one. ZIndex comes from GetSmartPageItemZIndex instead of the
 * read order.
 */
using vsmPanel.Lib.Collections;
using vsmPanel.Lib.Drawing;
using vsmPanel.Transport;

namespace vsmPanel.Dom;

public class SchedulerPageItem : PageItem
{
	protected internal SchedulerPageItem(DomObjectFactory factory, Panel panel) : base(factory, panel) { }

	public override int ZIndex => GetSmartPageItemZIndex(this);

	private string? _viewStateString;
	public string? ViewStateString { get => _viewStateString; private set => SetProperty(ref _viewStateString, value); }

	private int _rowCount;
	public int RowCount { get => _rowCount; private set => SetProperty(ref _rowCount, value); }

	private int _rowOffset;
	public int RowOffset { get => _rowOffset; private set => SetProperty(ref _rowOffset, value); }

	private bool _isHeaderVisible;
	public bool IsHeaderVisible { get => _isHeaderVisible; private set => SetProperty(ref _isHeaderVisible, value); }

	private uint _rowHeight;
	public uint RowHeight { get => _rowHeight; private set => SetProperty(ref _rowHeight, value); }

	private string? _viewTypeString;
	public string? ViewTypeString { get => _viewTypeString; private set => SetProperty(ref _viewTypeString, value); }

	private IEnumerable<ulong>? _channelRsns;
	public IEnumerable<ulong>? ChannelRsns { get => _channelRsns; private set => SetProperty(ref _channelRsns, value); }

	private bool _isReadOnly;
	public bool IsReadOnly { get => _isReadOnly; private set => SetProperty(ref _isReadOnly, value); }

	/// <summary>
	/// The check runs after the base call returns, so a background color set during reading is
	/// kept. Only an Empty color is replaced, with RGB 105,105,105, and the view type match is an
	/// exact, case-sensitive string comparison.
	/// </summary>
	protected override void ReadExpressOverride(ExpressNode node, ulong oldRsn, int oldIndex, DomReadingContext context)
	{
		base.ReadExpressOverride(node, oldRsn, oldIndex, context);

		// If scheduler view is set with view type "Bar" or "List", ensure a non-black Background-Color.
		if (ViewTypeString is "Bar" or "List")
			if (BackgroundColor == ColorArgb.Empty)
				BackgroundColor = ColorArgb.FromRgb(105, 105, 105);
	}

	protected override bool ReadExpressContainer(ExpressNode node, DomReadingContext context)
	{
		switch (node.Id)
		{
			case EExpress.SchedulerChannels:
				ReadChannels(node);
				break;

			default:
				return base.ReadExpressContainer(node, context);
		}
		return true;
	}

	protected override bool ReadExpressAttribute(ExpressNode node, DomReadingContext context)
	{
		switch (node.Id)
		{
			case EExpress.SPINViewstateString:
				ViewStateString = node.GetValue<string>();
				break;

			case EExpress.SPINSchedulerRowOffset:
				// Row offset and count arrive as uint and are cast to int for their properties,
				// while RowHeight keeps the uint.
				RowOffset = (int)node.GetValue<uint>();
				break;

			case EExpress.SPINSchedulerNumRows:
				RowCount = (int)node.GetValue<uint>();
				break;

			case EExpress.SPINShowHeader:
				IsHeaderVisible = node.GetValue<bool>();
				break;

			case EExpress.SPINSchedulerRowHeight:
				RowHeight = node.GetValue<uint>();
				break;

			case EExpress.SPINViewType:
				ViewTypeString = node.GetValue<string>();
				break;

			case EExpress.SPINIsReadOnly:
				IsReadOnly = node.GetValue<bool>();
				break;

			default:
				return base.ReadExpressAttribute(node, context);
		}
		return true;
	}

	/// <summary>
	/// Keeps only children with the channel rsn id, in their order, and replaces ChannelRsns with a
	/// new CloneableValueList on every read rather than appending.
	/// </summary>
	private void ReadChannels(ExpressNode node)
	{
		var rsns = node
			.Where(childNode => childNode.Id == EExpress.SPINChannelRsn)
			.Select(childNode => childNode.GetValue<ulong>());
		ChannelRsns = new CloneableValueList<ulong>(rsns);
	}
}
