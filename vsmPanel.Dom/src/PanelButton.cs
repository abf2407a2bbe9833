/*
 * Holds one button on a panel and fills its state from express nodes. ReadExpressAttribute maps
 * scalar attribute nodes onto change-notifying properties. ReadExpressContainer handles the nested
 * gadget, image-file and layout nodes. An optional gadget kept in _gadget supplies every
 * Parameter* property through SelectGadgetAttribute, and each of these falls back to a default
 * when no gadget is attached. When the gadget is replaced or removed, every public property whose
 * name starts with "Parameter" is re-announced; while a gadget is attached, its own change events
 * are forwarded as the matching Parameter* notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using vsmPanel.Data;
using vsmPanel.Lib;
using vsmPanel.Lib.Drawing;
using vsmPanel.Lib.Extensions;
using vsmPanel.Transport;

namespace vsmPanel.Dom;
public partial class PanelButton : PanelElement
{
    /// <summary>
    /// Scope is fixed here and has no setter, so a button never moves to another scope; factory and
    /// panel go to the base element.
    /// </summary>
    protected internal PanelButton(DomObjectFactory factory, Panel panel, PanelScope scope) : base(factory, panel)
    {
        Scope = scope;
    }

    /// <summary>
    /// The toolkit source generator turns this field into a HasOptions property that raises change
    /// notification.
    /// </summary>
    [ObservableProperty()]
    private bool _hasOptions;

    /// <summary>
    /// Because ZIndex is computed from ButtonIndex, this attribute makes every ButtonIndex change
    /// also raise ZIndex, so bound views restack.
    /// </summary>
    [ObservableProperty()]
    [NotifyPropertyChangedFor(nameof(ZIndex))]
    private int _buttonIndex;
    /// <summary>
    /// Stacking order is the button index, which comes from the EX_BUTTON_INDEX attribute.
    /// </summary>
    public override int ZIndex => ButtonIndex;

    public override int ExpressOrder
    {
        get => base.ExpressOrder;
        // Sets the express order with notify set to false for buttons.
        protected set => SetExpressOrder(value, notify: false);
    }

    [ObservableProperty()]
    private bool _hidden;

    /// <summary>
    /// Target stays null while no gadget is attached; only ReadExpressContainer replaces it, and it
    /// rewires the PropertyChanged subscription each time.
    /// </summary>
    private Ref<Gadget> _gadget = new();

    public PanelScope Scope { get; }

    private ulong _attached = 0;
    public ulong Attached
    {
        get => _attached;
        private set => SetProperty(ref _attached, value);
    }

    private ButtonFunction _function;
    public ButtonFunction Function
    {
        get => _function;
        private set => SetProperty(ref _function, value);
    }

    /// <summary>
    /// Default border color, used until an EX_BORDER_COLOR attribute is read.
    /// </summary>
    private ColorArgb _borderColor = ColorArgb.FromArgb(0x80, 0);
    public ColorArgb BorderColor
    {
        get => _borderColor;
        private set => SetProperty(ref _borderColor, value);
    }

    private ColorArgb _foregroundColorActive;
    public ColorArgb ForegroundColorActive
    {
        get => _foregroundColorActive;
        private set => SetProperty(ref _foregroundColorActive, value);
    }

    private ColorArgb _backgroundColorActive;
    public ColorArgb BackgroundColorActive
    {
        get => _backgroundColorActive;
        private set => SetProperty(ref _backgroundColorActive, value);
    }

    private string? _styleString;
    public string? StyleString
    {
        get => _styleString;
        private set => SetProperty(ref _styleString, value);
    }

    private int _picture = 0;
    public int Picture
    {
        get => _picture;
        private set => SetProperty(ref _picture, value);
    }

    private bool _isOverlayAssigned = false;
    public bool IsOverlayAssigned
    {
        get => _isOverlayAssigned;
        private set => SetProperty(ref _isOverlayAssigned, value);
    }

    private string? _viewStateString;
    public string? ViewStateString
    {
        get => _viewStateString;
        private set => SetProperty(ref _viewStateString, value);
    }

    private string? _value;
    public string? Value
    {
        get => _value;
        private set => SetProperty(ref _value, value);
    }

    private string? _valueDv;
    public string? ValueDv
    {
        get => _valueDv;
        private set => SetProperty(ref _valueDv, value);
    }

    private string? _label;
    public string? Label
    {
        get => _label;
        private set => SetProperty(ref _label, value);
    }

    private string? _sourceLabel;
    public string? SourceLabel
    {
        get => _sourceLabel;
        private set => SetProperty(ref _sourceLabel, value);
    }

    private string? _tielineState;
    public string? TielineState
    {
        get => _tielineState;
        private set => SetProperty(ref _tielineState, value);
    }

    private ulong _pictureRsn = 0;
    public ulong PictureRsn
    {
        get => _pictureRsn;
        private set => SetProperty(ref _pictureRsn, value);
    }

    private bool _colorBlink = false;
    public bool ColorBlink
    {
        get => _colorBlink;
        private set => SetProperty(ref _colorBlink, value);
    }

    private bool _activeColorBlink = false;
    public bool ActiveColorBlink
    {
        get => _activeColorBlink;
        private set => SetProperty(ref _activeColorBlink, value);
    }

    private string? _imageFile;
    public string? ImageFile
    {
        get => _imageFile;
        private set => SetProperty(ref _imageFile, value);
    }

    private string? _modifiableLabel;
    public string? ModifiableLabel
    {
        get => _modifiableLabel;
        private set => SetProperty(ref _modifiableLabel, value);
    }

    private string? _referenceLabel;
    public string? ReferenceLabel
    {
        get => _referenceLabel;
        private set => SetProperty(ref _referenceLabel, value);
    }

    private bool _isInline = false;
    public bool IsInline
    {
        get => _isInline;
        private set => SetProperty(ref _isInline, value);
    }

    /// <summary>
    /// Starts equal to Rsn on every read and is replaced only by a nonzero EX_HIDE_RSN value.
    /// </summary>
    private ulong _buttonRsn = 0;
    public ulong ButtonRsn
    {
        get => _buttonRsn;
        private set => SetProperty(ref _buttonRsn, value);
    }

    /// <summary>
    /// Fully opaque by default; values read from nodes are percentages scaled to fractions with a
    /// lower floor.
    /// </summary>
    private double _opacity = 1d;
    public double Opacity
    {
        get => _opacity;
        private set => SetProperty(ref _opacity, value);
    }

    private double _opacityActive = 1d;
    public double OpacityActive
    {
        get => _opacityActive;
        private set => SetProperty(ref _opacityActive, value);
    }

    private RawResource? _normalImage;
    public RawResource? NormalImage
    {
        get => _normalImage;
        private set => SetProperty(ref _normalImage, value);
    }

    private string? _annotations;
    public string? Annotations
    {
        get => _annotations;
        private set => SetProperty(ref _annotations, value);
    }

    /// <summary>
    /// Stretch mode used until EX_STRETCH_MODE is read.
    /// </summary>
    private int _stretchMode = 1;
    public int StretchMode
    {
        get => _stretchMode;
        private set => SetProperty(ref _stretchMode, value);
    }

    private string? _layoutString;
    public string? LayoutString
    {
        get => _layoutString;
        private set => SetProperty(ref _layoutString, value);
    }

    private string? _layoutContent;
    public string? LayoutContent
    {
        get => _layoutContent;
        private set => SetProperty(ref _layoutContent, value);
    }

    private int _layoutRef = 0;
    public int LayoutRef
    {
        get => _layoutRef;
        private set => SetProperty(ref _layoutRef, value);
    }

    private ColorArgb _lowColor;
    public ColorArgb LowColor
    {
        get => _lowColor;
        private set => SetProperty(ref _lowColor, value);
    }

    private ColorArgb _highColor;
    public ColorArgb HighColor
    {
        get => _highColor;
        private set => SetProperty(ref _highColor, value);
    }

    /// <summary>
    /// Starts as an empty string rather than null, so readers need no null check.
    /// </summary>
    private string _timeZoneId = "";
    public string TimeZoneId
    {
        get => _timeZoneId;
        private set => SetProperty(ref _timeZoneId, value);
    }

    /// <summary>
    /// Filled by splitting the EX_LOCK_OWNERS string on newlines; null until that attribute
    /// arrives.
    /// </summary>
    private string[]? _lockOwners;
    public string[]? LockOwners
    {
        get => _lockOwners;
        private set => SetProperty(ref _lockOwners, value);
    }

    private uint _visualStyle = 0;
    public uint VisualStyle
    {
        get => _visualStyle;
        private set => SetProperty(ref _visualStyle, value);
    }

    /// <summary>
    /// Reads 0 when no gadget is attached.
    /// </summary>
    public ulong GadgetRsn => SelectGadgetAttribute<ulong>(gadget => gadget.Rsn);

    public string? ParameterTitle => SelectGadgetAttribute<string?>(gadget => gadget.Title, null);

    public int ParameterValue => SelectGadgetAttribute(gadget => gadget.Value, 0);

    public string? ParameterValues => SelectGadgetAttribute<string?>(gadget => gadget.Values, null);

    /// <summary>
    /// Empty entries are dropped, so positions can shift: "Off\n\nHigh" gives [Off, High]. Do not
    /// index this array by ParameterValue.
    /// </summary>
    public string[]? ParameterValueLabels => ParameterValues?.Split('\n', StringSplitOptions.RemoveEmptyEntries);

    /// <summary>
    /// Empty entries are kept, so position matches the value: "Off\n\nHigh" gives [Off, "", High].
    /// ParameterValueDv depends on this alignment.
    /// </summary>
    public string[]? ParameterValueLabelsSparse => ParameterValues?.Split('\n', StringSplitOptions.None);

    public Dictionary<int, string>? ParameterValueLabelsMap => SelectGadgetAttribute<Dictionary<int, string>?>(gadget => gadget.EnumMap);

    /// <summary>
    /// Uses the gadget's own display value when it passes IsVisible. Otherwise, for parameter type
    /// 1 only, it looks the numeric value up in the enum map, or in the sparse label list when
    /// there is no map. Example: value 2 with Values "Off\nLow\nHigh" and no map yields "High".
    /// </summary>
    public string? ParameterValueDv
    {
        get
        {
            var result = SelectGadgetAttribute<string?>(gadget => gadget.ValueDv);

            if (!result.IsVisible() && ParameterType == 1)
            {
                // When a map exists it wins outright: a value missing from the map leaves the
                // result unchanged, and the label list is not consulted.
                if (ParameterValueLabelsMap is { } map)
                {
                    if (map.ContainsKey(ParameterValue))
                    {
                        result = map[ParameterValue];
                    }
                }
                else if (ParameterValueLabelsSparse is { } arr)
                {
                    // Negative or out-of-range values keep the unresolved result; with three
                    // labels, value 3 falls through.
                    if (ParameterValue >= 0 && ParameterValue < arr.Length)
                    {
                        result = arr[ParameterValue];
                    }
                }
            }

            return result;
        }
    }

    public int ParameterType => SelectGadgetAttribute(gadget => gadget.Type, 0);

    public string? ParameterFormat => SelectGadgetAttribute<string?>(gadget => gadget.Format, null);

    public string? ParameterMinDv => SelectGadgetAttribute<string?>(gadget => gadget.MinDv, null);

    public string? ParameterMaxDv => SelectGadgetAttribute<string?>(gadget => gadget.MaxDv, null);

    /// <summary>
    /// With no gadget the parameter reads as not writable, not a command and without a default.
    /// </summary>
    public bool ParameterIsWrite => SelectGadgetAttribute(gadget => gadget.IsWrite, false);

    public bool ParameterIsCommand => SelectGadgetAttribute(gadget => gadget.IsCommand, false);

    public bool ParameterHasDefault => SelectGadgetAttribute(gadget => gadget.HasDefault, false);

    /// <summary>
    /// Min, Max and Factor have no explicit fallback, so each reads 0 when no gadget is attached.
    /// </summary>
    public int ParameterMin => SelectGadgetAttribute(gadget => gadget.Min);

    public int ParameterMax => SelectGadgetAttribute(gadget => gadget.Max);

    public int ParameterFactor => SelectGadgetAttribute(gadget => gadget.Factor);

    /// <summary>
    /// Unlike the other flags, this one defaults to true, so a button with no gadget counts as
    /// online.
    /// </summary>
    public bool ParameterIsOnline => SelectGadgetAttribute(gadget => gadget.IsOnline, true);

    /// <summary>
    /// Returns -1 when the node has no EX_BUTTON_INDEX child, letting callers tell a missing index
    /// apart from index 0.
    /// </summary>
    public static int ReadButtonIndex(ExpressNode node) => node[EExpress.EX_BUTTON_INDEX]?.GetValue<int>() ?? -1;

    /// <summary>
    /// ButtonRsn is reset to the current Rsn before delegating, so an earlier EX_HIDE_RSN override
    /// does not linger unless a nonzero one is read again.
    /// </summary>
    protected override void ReadExpressOverride(ExpressNode node, ulong oldRsn, int oldIndex, DomReadingContext context)
    {
        ButtonRsn = Rsn;
        base.ReadExpressOverride(node, oldRsn, oldIndex, context);
    }

    /// <summary>
    /// Returns true for the three container ids handled here; any other id goes to the base reader.
    /// </summary>
    protected override bool ReadExpressContainer(ExpressNode node, DomReadingContext context)
    {
        if (node.Id == EExpress.EX_GADGET)
        {
            var oldGadget = _gadget.Target;
            // A nonzero Rsn on the gadget node attaches or refreshes a gadget; zero detaches any
            // current one.
            if (node.Rsn is not 0)
            {
                // Without a gadget reader in the context, the current gadget and its subscription
                // are left untouched.
                if (context.Gadgets is not null)
                {
                    var newGadget = context.Gadgets.ReadGadget(node, context.RefreshableCollector);
                    // Rewiring happens only for a different instance, so an unchanged gadget is
                    // never subscribed twice and its Parameter* values are not re-announced.
                    if (newGadget != oldGadget)
                    {
                        if (oldGadget is not null)
                        {
                            // Unsubscribing keeps the old gadget from raising notifications on
                            // this button after it is replaced.
                            oldGadget.PropertyChanged -= Gadget_PropertyChanged;
                        }

                        _gadget.Target = newGadget;
                        newGadget.PropertyChanged += Gadget_PropertyChanged;

                        // Collected by name through reflection, so any property later given the
                        // "Parameter" prefix is re-announced automatically, and renaming one away
                        // drops it from this list.
                        var gadgetProperties = this.GetType().GetProperties().Where(property => property.Name.StartsWith("Parameter")).Select(property => property.Name);
                        foreach (var propertyName in gadgetProperties)
                        {
                            OnPropertyChanged(propertyName);
                        }
                    }
                }
            }
            else
            {
                if (oldGadget is not null)
                {
                    oldGadget.PropertyChanged -= Gadget_PropertyChanged;
                }

                _gadget.Target = null;

                // Notifications are raised only if a gadget was really removed; detaching when
                // none is attached is silent.
                if (oldGadget is not null)
                {
                    var gadgetProperties = this.GetType().GetProperties().Where(property => property.Name.StartsWith("Parameter")).Select(property => property.Name);
                    foreach (var propertyName in gadgetProperties)
                    {
                        OnPropertyChanged(propertyName);
                    }
                }
            }

            // GadgetRsn lacks the "Parameter" prefix, so it is raised separately on every gadget
            // node, even when nothing changed.
            OnPropertyChanged(nameof(GadgetRsn));

            return true;
        }
        else if (node.Id == EExpress.EX_IMAGE_FILE)
        {
            // The same id is also read as an attribute into ImageFile. As a container it always
            // builds a fresh resource that replaces NormalImage.
            RawResource buffer = new();
            buffer.ReadExpress(node, context.RefreshableCollector);
            NormalImage = buffer;
            return true;
        }
        else if (node.Id == EExpress.EX_L_SYNOPTIC)
        {
            // The node index acts as the layout reference. The string is registered on the panel
            // only for a positive index with a string child, yet the node counts as handled either
            // way.
            var layoutRef = node.Index;
            var layoutStringNode = node[EExpress.EX_L_SYNOPTIC_STRING];
            if (layoutRef > 0 && layoutStringNode is not null)
            {
                Panel.AddButtonLayoutString(layoutRef, layoutStringNode.GetValue<string>());
            }

            return true;
        }

        return base.ReadExpressContainer(node, context);
    }

    /// <summary>
    /// Maps gadget property names to the Parameter* property that exposes them; gadget properties
    /// not listed here raise nothing on the button.
    /// </summary>
    private void Gadget_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case nameof(Gadget.Title):
                OnPropertyChanged(nameof(ParameterTitle));
                break;
            case nameof(Gadget.IsCommand):
                OnPropertyChanged(nameof(ParameterIsCommand));
                break;
            case nameof(Gadget.Value):
                OnPropertyChanged(nameof(ParameterValue));
                break;
            case nameof(Gadget.Values):
                OnPropertyChanged(nameof(ParameterValues));
                break;
            case nameof(Gadget.ValueDv):
                OnPropertyChanged(nameof(ParameterValueDv));
                break;
            case nameof(Gadget.Type):
                OnPropertyChanged(nameof(ParameterType));
                break;
            case nameof(Gadget.Format):
                OnPropertyChanged(nameof(ParameterFormat));
                break;
            case nameof(Gadget.MinDv):
                OnPropertyChanged(nameof(ParameterMinDv));
                break;
            case nameof(Gadget.MaxDv):
                OnPropertyChanged(nameof(ParameterMaxDv));
                break;
            case nameof(Gadget.IsWrite):
                OnPropertyChanged(nameof(ParameterIsWrite));
                break;
            case nameof(Gadget.HasDefault):
                OnPropertyChanged(nameof(ParameterHasDefault));
                break;
            case nameof(Gadget.Min):
                OnPropertyChanged(nameof(ParameterMin));
                break;
            case nameof(Gadget.Max):
                OnPropertyChanged(nameof(ParameterMax));
                break;
            case nameof(Gadget.Factor):
                OnPropertyChanged(nameof(ParameterFactor));
                break;
            case nameof(Gadget.IsOnline):
                OnPropertyChanged(nameof(ParameterIsOnline));
                break;
        }
    }

    /// <summary>
    /// Returns true for every id matched here; unmatched ids fall to the base reader, whose result
    /// is returned instead.
    /// </summary>
    protected override bool ReadExpressAttribute(ExpressNode node, DomReadingContext context)
    {
        switch (node.Id)
        {
            case EExpress.EX_ATTACHED:
                Attached = node.GetValue<ulong>();
                break;
            case EExpress.EX_BUTTON_FUNCTION:
                // The integer is cast straight to ButtonFunction, so an unnamed number is kept as
                // is.
                Function = (ButtonFunction)node.GetValue<int>();
                break;
            case EExpress.EX_LABEL:
                Label = node.GetValue<string>();
                break;
            case EExpress.EX_STYLE_STRING:
                StyleString = node.GetValue<string>();
                break;
            case EExpress.EX_PICTURE_TYPE:
                Picture = node.GetValue<int>();
                break;
            case EExpress.EX_VIEW_STATE_STRING:
                ViewStateString = node.GetValue<string>();
                break;
            case EExpress.EX_VALUE:
                Value = node.GetValue<string>();
                break;
            case EExpress.EX_SOURCELABEL:
                SourceLabel = node.GetValue<string>();
                break;
            case EExpress.EX_TIELINESTATE:
                TielineState = node.GetValue<string>();
                break;
            case EExpress.EX_PICTURE_RSN:
                PictureRsn = node.GetValue<ulong>();
                break;
            case EExpress.EX_OVERLAY_ASSIGNED:
                IsOverlayAssigned = node.GetValue<bool>();
                break;
            case EExpress.EX_BUTTON_INDEX:
                ButtonIndex = node.GetValue<int>();
                break;
            case EExpress.EX_VALUE_DV:
                ValueDv = node.GetValue<string>();
                break;
            case EExpress.EX_VISUAL_STYLE:
                VisualStyle = node.GetValue<uint>();
                break;
            case EExpress.EX_COLOR_BLINK:
                ColorBlink = node.GetValue<bool>();
                break;
            case EExpress.EX_ACTIVE_COLOR_BLINK:
                ActiveColorBlink = node.GetValue<bool>();
                break;
            case EExpress.EX_IMAGE_FILE:
                ImageFile = node.GetValue<string>();
                break;
            case EExpress.EX_MODIFIABLE_LABEL:
                ModifiableLabel = node.GetValue<string>();
                break;
            case EExpress.EX_REFERENCE_LABEL:
                ReferenceLabel = node.GetValue<string>();
                break;
            case EExpress.EX_INLINE:
                IsInline = node.GetValue<bool>();
                break;
            case EExpress.EX_LOCK_OWNERS:
                var lockOwnersString = node.GetValue<string>();
                // Empty entries are kept: "a\n\nb" becomes [a, "", b].
                LockOwners = lockOwnersString.Split('\n');
                break;
            case EExpress.EX_HIDE_RSN:
                var domRsn = node.GetValue<ulong>();
                // A zero value is ignored, so ButtonRsn keeps the Rsn copied in
                // ReadExpressOverride.
                if (domRsn is not 0)
                {
                    ButtonRsn = domRsn;
                }
                break;
            case EExpress.EX_BORDER_COLOR:
                BorderColor = node.GetValue<ColorArgb>();
                break;
            case EExpress.EX_OPACITY:
                // Converts a percentage to a fraction with a floor of 0.004: 50 gives 0.5, while 0
                // or negative gives 0.004. There is no upper clamp, so 150 gives 1.5.
                Opacity = Math.Max(0.004, (double)node.GetValue<int>() / 100);
                break;
            case EExpress.EX_OPACITY_ACTIVE:
                OpacityActive = Math.Max(0.004, (double)node.GetValue<int>() / 100);
                break;
            case EExpress.EX_ANNO_INFO_LIST:
                Annotations = node.GetValue<string>();
                break;
            case EExpress.EX_STRETCH_MODE:
                StretchMode = node.GetValue<int>();
                break;
            case EExpress.EX_L_SYNOPTIC_STRING:
                LayoutString = node.GetValue<string>();
                break;
            case EExpress.EX_L_SYNOPTIC_CONTENT:
                LayoutContent = node.GetValue<string>();
                break;
            case EExpress.EX_L_SYNOPTIC_REF:
                LayoutRef = node.GetValue<int>();
                break;
            case EExpress.EX_L_LOW_COLOR:
                LowColor = node.GetValue<ColorArgb>();
                break;
            case EExpress.EX_L_HIGH_COLOR:
                HighColor = node.GetValue<ColorArgb>();
                break;
            case EExpress.EX_L_TIME_ZONE_ID:
                TimeZoneId = node.GetValue<string>();
                break;
            case EExpress.EX_ACTIVE_FGCOLOR:
                ForegroundColorActive = node.GetValue<ColorArgb>();
                break;
            case EExpress.EX_ACTIVE_BGCOLOR:
                BackgroundColorActive = node.GetValue<ColorArgb>();
                break;
            default:
                return base.ReadExpressAttribute(node, context);
        }

        return true;
    }

    /// <summary>
    /// Applies the selector to the attached gadget, or returns defaultValue when none is attached.
    /// When no default is passed, value types come back as 0 or false and references as null; the
    /// null-forgiving operator only silences the compiler.
    /// </summary>
    private T SelectGadgetAttribute<T>(Func<Gadget, T> selector, T? defaultValue = default)
    {
        var gadget = _gadget.Target;
        if (gadget is not null)
        {
            return selector(gadget);
        }

        return defaultValue!;
    }
}
