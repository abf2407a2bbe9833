/*
 * Holds the settings of a meter page item as read from express attributes. These cover gadget
 * references for the left and right meters, the correlation meter and their alarms, bar colors and
 * thresholds, peak behaviour, font sizes and a timeout. ReadExpressAttribute maps each known
 * attribute id onto one property and passes the rest to the base class. Layout values such as
 * margins, bar width and border are fixed get-only defaults that no attribute changes, and ZIndex
 * comes from GetSmartPageItemZIndex instead of the read order.
 */
using vsmPanel.Lib.Base;
using vsmPanel.Lib.Drawing;
using vsmPanel.Transport;

namespace vsmPanel.Dom;

public class PpmPageItem : PageItem
{
	protected internal PpmPageItem(DomObjectFactory factory, Panel panel) : base(factory, panel) { }

	/// <summary>
	/// These layout values are set only by their initializers, so every instance shares the same
	/// margins, bar width, visibility flags, border and a scale width limit of int.MaxValue.
	/// </summary>
	public int OuterMargin { get; } = 8;

	public int BarWidth { get; } = 16;

	public bool IsCorrelationMeterVisible { get; } = true;

	public bool IsOverrangeVisible { get; } = true;

	public bool IsSilenceVisible { get; } = true;

	public int MaximumScaleWidth { get; } = int.MaxValue;

	public int BorderThickness { get; } = 4;
	public ColorArgb BorderColor { get; } = ColorArgb.Black;

	/// <summary>
	/// Replaces the ExpressOrder-based ZIndex inherited from PanelElement.
	/// </summary>
	public override int ZIndex => GetSmartPageItemZIndex(this);

	/// <summary>
	/// Gadget references are stored as ulong rsn values and stay zero until their attribute is
	/// read.
	/// </summary>
	private ulong _leftAlarmGadgetRsn;
	public ulong LeftAlarmGadgetRsn { get => _leftAlarmGadgetRsn; private set => SetProperty(ref _leftAlarmGadgetRsn, value); }

	private ulong _rightAlarmGadgetRsn;
	public ulong RightAlarmGadgetRsn { get => _rightAlarmGadgetRsn; private set => SetProperty(ref _rightAlarmGadgetRsn, value); }

	private ulong _leftPpmGadgetRsn;
	public ulong LeftPpmGadgetRsn { get => _leftPpmGadgetRsn; private set => SetProperty(ref _leftPpmGadgetRsn, value); }

	private ulong _rightPpmGadgetRsn;
	public ulong RightPpmGadgetRsn { get => _rightPpmGadgetRsn; private set => SetProperty(ref _rightPpmGadgetRsn, value); }

	private ulong _correlationGadgetRsn;
	public ulong CorrelationGadgetRsn { get => _correlationGadgetRsn; private set => SetProperty(ref _correlationGadgetRsn, value); }

	private ulong _correlationAlarmGadgetRsn;
	public ulong CorrelationAlarmGadgetRsn { get => _correlationAlarmGadgetRsn; private set => SetProperty(ref _correlationAlarmGadgetRsn, value); }

	/// <summary>
	/// The three bar colors start with fixed RGB defaults, which stay in place unless the matching
	/// attribute is read.
	/// </summary>
	private ColorArgb _topBarColor = ColorArgb.FromRgb(255, 0, 0);
	public ColorArgb TopBarColor { get => _topBarColor; private set => SetProperty(ref _topBarColor, value); }

	private ColorArgb _middleBarColor = ColorArgb.FromRgb(154, 204, 0);
	public ColorArgb MiddleBarColor { get => _middleBarColor; private set => SetProperty(ref _middleBarColor, value); }

	private ColorArgb _bottomBarColor = ColorArgb.FromRgb(255, 224, 0);
	public ColorArgb BottomBarColor { get => _bottomBarColor; private set => SetProperty(ref _bottomBarColor, value); }

	/// <summary>
	/// PeakColor has no initializer, so it keeps the default ColorArgb value until the peak LED
	/// attribute is read.
	/// </summary>
	private ColorArgb _peakColor;
	public ColorArgb PeakColor { get => _peakColor; private set => SetProperty(ref _peakColor, value); }

	/// <summary>
	/// Null until the matching attribute is read, so an absent threshold can be told apart from a
	/// zero one.
	/// </summary>
	private int? _upperColorThreshold;
	public int? UpperColorThreshold { get => _upperColorThreshold; private set => SetProperty(ref _upperColorThreshold, value); }

	private int? _lowerColorThreshold;
	public int? LowerColorThreshold { get => _lowerColorThreshold; private set => SetProperty(ref _lowerColorThreshold, value); }

	private int _dbOffset;
	public int DbOffset { get => _dbOffset; private set => SetProperty(ref _dbOffset, value); }

	private string? _peakMeterType;
	/// <summary>
	/// Meter type, segments and stereo settings are kept as the raw strings from the attributes,
	/// and nothing here parses them.
	/// </summary>
	public string? PeakMeterType { get => _peakMeterType; private set => SetProperty(ref _peakMeterType, value); }

	private int _peakMeterHold;
	public int PeakMeterHold { get => _peakMeterHold; private set => SetProperty(ref _peakMeterHold, value); }

	private int _peakMeterDecay;
	public int PeakMeterDecay { get => _peakMeterDecay; private set => SetProperty(ref _peakMeterDecay, value); }

	private string? _peakMeterSegments;
	public string? PeakMeterSegments { get => _peakMeterSegments; private set => SetProperty(ref _peakMeterSegments, value); }

	private string? _peakMeterStereo;
	public string? PeakMeterStereo { get => _peakMeterStereo; private set => SetProperty(ref _peakMeterStereo, value); }

	private double _captionSize = 13;
	public double CaptionSize { get => _captionSize; private set => SetProperty(ref _captionSize, value); }

	private double _thinTickmarkSize = 1;
	public double ThinTickmarkSize { get => _thinTickmarkSize; private set => SetProperty(ref _thinTickmarkSize, value); }

	private double _thickTickmarkSize = 3;
	public double ThickTickmarkSize { get => _thickTickmarkSize; private set => SetProperty(ref _thickTickmarkSize, value); }

	private double _labelSize = 10;
	public double LabelSize { get => _labelSize; private set => SetProperty(ref _labelSize, value); }

	private double _headerFooterSize = 10;
	public double HeaderFooterSize { get => _headerFooterSize; private set => SetProperty(ref _headerFooterSize, value); }

	/// <summary>
	/// Static and public; each instance starts with this 15 second value until the timeout
	/// attribute is read.
	/// </summary>
	public static readonly TimeSpan DefaultTimeoutAfter = TimeSpan.FromSeconds(15);

	private TimeSpan _timeoutAfter = DefaultTimeoutAfter;
	public TimeSpan TimeoutAfter { get => _timeoutAfter; private set => SetProperty(ref _timeoutAfter, value); }

	/// <summary>
	/// Returns true for each id handled here; any other id is handed to the base class, which
	/// decides the result.
	/// </summary>
	protected override bool ReadExpressAttribute(ExpressNode node, DomReadingContext context)
	{
		switch (node.Id)
		{
			case EExpress.SPINPPMLeftGadget:
				LeftPpmGadgetRsn = node.GetValue<ulong>();
				break;

			case EExpress.SPINPPMRightGadget:
				RightPpmGadgetRsn = node.GetValue<ulong>();
				break;

			case EExpress.SPINPPMLeftAlarmGadget:
				LeftAlarmGadgetRsn = node.GetValue<ulong>();
				break;

			case EExpress.SPINPPMRightAlarmGadget:
				RightAlarmGadgetRsn = node.GetValue<ulong>();
				break;

			case EExpress.SPINPPMCorrelationGadget:
				CorrelationGadgetRsn = node.GetValue<ulong>();
				break;

			case EExpress.SPINPPMCorrelationAlarmGadget:
				CorrelationAlarmGadgetRsn = node.GetValue<ulong>();
				break;

			case EExpress.SPINDBOffset:
				DbOffset = node.GetValue<int>();
				break;

			case EExpress.SPINPanelGFXType:
				PeakMeterType = node.GetValue<string>();
				break;

			// Hold and fall rate are stored as the raw integers the attributes carry, with no unit
			// conversion.
			case EExpress.SPinPPMHoldTime:
				PeakMeterHold = node.GetValue<int>();
				break;

			case EExpress.SPinPPMFallRate:
				PeakMeterDecay = node.GetValue<int>();
				break;

			case EExpress.SPinPPMColorThresholdLower:
				LowerColorThreshold = node.GetValue<int>();
				break;

			case EExpress.SPinPPMColorThresholdUpper:
				UpperColorThreshold = node.GetValue<int>();
				break;

			// The attribute ids and properties do not line up by name: ColorTop sets the top bar,
			// ColorBottom sets MiddleBarColor and ColorPPMBar sets BottomBarColor.
			case EExpress.SPINPPMColorTop:
				TopBarColor = node.GetValue<ColorArgb>();
				break;

			case EExpress.SPINPPMColorBottom:
				MiddleBarColor = node.GetValue<ColorArgb>();
				break;

			case EExpress.SPINPPMColorPPMBar:
				BottomBarColor = node.GetValue<ColorArgb>();
				break;

			case EExpress.SPINPPMColorPeakLED:
				PeakColor = node.GetValue<ColorArgb>();
				break;

			case EExpress.SPINPanelPeakScale:
				PeakMeterSegments = node.GetValue<string>();
				break;

			case EExpress.SPINPanelStereoScale:
				PeakMeterStereo = node.GetValue<string>();
				break;

			// Font sizes arrive as integers and are widened to double. The defaults 13, 1, 3, 10
			// and 10 stay if an attribute is absent.
			case EExpress.SPINFontSizeCaption:
				CaptionSize = node.GetValue<int>();
				break;

			case EExpress.SPINFontSizeThinTick:
				ThinTickmarkSize = node.GetValue<int>();
				break;

			case EExpress.SPINFontSizeThickTick:
				ThickTickmarkSize = node.GetValue<int>();
				break;

			case EExpress.SPINFontSizeScaleLabel:
				LabelSize = node.GetValue<int>();
				break;

			case EExpress.SPINFontSizeHeaderFooter:
				HeaderFooterSize = node.GetValue<int>();
				break;

			case EExpress.SPINTimeoutAfter:
				// The attribute is in milliseconds, so for example 5000 becomes a five second
				// TimeoutAfter.
				TimeoutAfter = TimeSpan.FromMilliseconds(node.GetValue<int>());
				break;

			default:
				return base.ReadExpressAttribute(node, context);
		}
		return true;
	}
}
