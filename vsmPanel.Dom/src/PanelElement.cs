/*
 * Models one element placed on a panel, whose position, colors and reading order are filled in
 * from express nodes. VisualPosition turns the raw Position into the on-screen rectangle. Each
 * ReadExpressAttribute claims the attribute ids it knows, passes any other id to the base, and
 * returns true when it handled the node. The VisualPosition result is cached, and the cache is
 * dropped only when Position raises its change notification through OnPropertyChanged.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using vsmPanel.Lib.Base;
using vsmPanel.Lib.Drawing;
using vsmPanel.Transport;

namespace vsmPanel.Dom;

public partial class PanelElement : DomObject
{
	protected internal PanelElement(DomObjectFactory factory, Panel panel) : base(factory)
	{
		Panel = panel;
	}

	public Panel Panel { get; }

	[ObservableProperty, NotifyPropertyChangedFor(nameof(VisualPosition))]
	private IntegerRect _position;

	[ObservableProperty, NotifyPropertyChangedFor(nameof(VisualPosition))]
	private IntegerRect _positionDefault;

	private IntegerRect? _visualPosition;

	private ColorArgb _foregroundColor;
	public ColorArgb ForegroundColor { get => _foregroundColor; protected set => SetProperty(ref _foregroundColor, value); }

	private ColorArgb _backgroundColor;
	public ColorArgb BackgroundColor { get => _backgroundColor; protected set => SetProperty(ref _backgroundColor, value); }

	/// <summary>
	/// False only for ShuffleViewPageItem instances; every other element type reports true.
	/// </summary>
	public bool SizeByContainer => this is not ShuffleViewPageItem;

	/// <summary>
	/// A zero Position falls back to PositionDefault without touching the cache. Otherwise the
	/// visual interface offset and margin are applied and the result is clipped to the panel. For
	/// example, Position (10,20,100,50) with offset (2,3) and margin (4,6) gives (12,23,96,44)
	/// before clipping, and a margin larger than the size clamps width or height to 0.
	/// </summary>
	public IntegerRect VisualPosition
	{
		get
		{
			if (Position == IntegerRect.Zero)
				return PositionDefault;

			if (_visualPosition is null)
			{
				var panelElementOffset = Factory.VisualInterface.PanelElementOffset;
				var panelElementMargin = Factory.VisualInterface.PanelElementMargin;

				var visualPosition = new IntegerRect(
					Position.X + panelElementOffset.X,
					Position.Y + panelElementOffset.Y,
					Math.Max(0, Position.Width - panelElementMargin.X),
					Math.Max(0, Position.Height - panelElementMargin.Y));

				// constrain to panel dimentions
				if (Panel is { } panel)
					visualPosition = IntegerRect.Intersect(new IntegerRect(IntegerPoint.Zero, panel.Size), visualPosition);

				_visualPosition = visualPosition;
			}
			return _visualPosition.Value;
		}
	}

	private int _expressOrder;
	public virtual int ExpressOrder { get => _expressOrder; protected set => SetExpressOrder(value, true); }

	public virtual int ZIndex => ExpressOrder;

	/// <summary>
	/// notify chooses whether ZIndex also raises a change, and nothing at all is raised when the
	/// stored value is unchanged.
	/// </summary>
	protected void SetExpressOrder(int value, bool notify)
	{
		if (SetProperty(ref _expressOrder, value, nameof(ExpressOrder)))
		{
			if (notify)
				OnPropertyChanged(nameof(ZIndex));
		}
	}

	protected override bool ReadExpressAttribute(ExpressNode node, DomReadingContext context)
	{
		switch (node.Id)
		{
			case EExpress.SPINPanel:
				Position = node.GetValue<IntegerRect>();
				break;

			case EExpress.SPINBkgrdColor:
				BackgroundColor = node.GetValue<ColorArgb>();
				break;

			case EExpress.SPINLEDOffColor:
				ForegroundColor = node.GetValue<ColorArgb>();
				break;

			default:
				return base.ReadExpressAttribute(node, context);
		}
		return true;
	}

	protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
	{
		base.OnPropertyChanged(e);
		if (e.PropertyName == nameof(Position))
			_visualPosition = null;
	}

	protected override void ReadExpressOverride(ExpressNode node, ulong oldRsn, int oldIndex, DomReadingContext context)
	{
		base.ReadExpressOverride(node, oldRsn, oldIndex, context);
		// The counter lives in the shared reading context, so elements get 1, 2, 3 and so on in
		// the order they are read, each assigned after its base reading step has finished.
		ExpressOrder = ++context.PageElementCounter;
	}
}
