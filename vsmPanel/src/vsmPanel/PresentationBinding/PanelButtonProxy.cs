/*
 * Adapts a panel button model for WPF display by adding bindable properties derived from the
 * button's data, some of them cached until the properties they depend on change. The
 * OnPropertyChanged override is the hub: when a base property changes, it clears the matching
 * cache and announces the derived properties, such as the picture bitmap, flow layout, colours,
 * blink state and editability. View state arrives as a '+'-separated string that is decoded into
 * flags and an optional background colour. The button also links itself to an alarm through a
 * ButtonAlarmNode and follows alarm and report updates. It polls a kernel timer through
 * ITimerSink.OnTimer, and gets image-button bitmaps either by reading a file in the background or
 * from the kernel through IResourceSink.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using vsmPanel.Core;
using vsmPanel.Data;
using vsmPanel.Data.AlarmBinding;
using vsmPanel.Dom;
using vsmPanel.Layout;
using vsmPanel.Lib;
using vsmPanel.Lib.Controls.Wpf.Extensions;
using vsmPanel.Lib.Drawing;
using vsmPanel.Lib.Extensions;
using vsmPanel.Presentation.Controls;
using vsmPanel.Services;
using ColorArgb = vsmPanel.Lib.Drawing.ColorArgb;
using Timer = vsmPanel.Data.Timer;

namespace vsmPanel.PresentationBinding
{
    public partial class PanelButtonProxy : PanelButton, ITimerSink, IResourceSink
    {
        /// <summary>
        /// Set only by DecodeViewStateString, from a colour token in the view-state string. While
        /// it is null, CurrentBackgroundColor returns the plain base colour.
        /// </summary>
        private ColorArgb? _backgroundColorOverride = null;
        private ImageSource _pictureImageSource = null;
        private ButtonViewState _viewState = ButtonViewState.Normal;
        /// <summary>
        /// Stored blink phase; it only takes effect through IsBlinkOff, which also requires
        /// IsBlinking.
        /// </summary>
        private bool _isBlinkOff = false;
        private FlowLayout _flowLayout = null;
        private string[] _flowLayoutContent = null;
        /// <summary>
        /// Raw size as delivered by the timer; the TimerFontSize getter doubles it.
        /// </summary>
        private int _timerFontSize = 0;
        private ImageSource _imageButtonImageSource = null;
        private bool _isAlarmButton = false;
        private string _timerLabel = null;
        private TimeSpan _timerValue = TimeSpan.Zero;
        private ButtonAlarmNode _alarmNode = null;
        private bool _hasTimer = false;
        private int _timerAlignment = 0;

        /// <summary>
        /// Passed by reference to Timer.Update on each tick, so the timer can compare against and
        /// advance it; it starts at long.MinValue before any tick.
        /// </summary>
        private long _lastDisplayedTime = long.MinValue;

        internal PanelButtonProxy(ProxyFactory factory, PanelProxy panel, PanelScope scope)
            : base(factory, panel, scope)
        {
            
        }

        public partial class ButtonAlarmNode : AlarmNode
        {
            /// <summary>
            /// The toolkit's source generator turns this field into an observable IsLabelVisible
            /// property, whose setter raises the change notification.
            /// </summary>
            [ObservableProperty]
            private bool _isLabelVisible;

            /// <summary>
            /// Subscribes to the owner's PropertyChanged and unsubscribes once the owner no longer
            /// holds this node as its AlarmNode.
            /// </summary>
            public ButtonAlarmNode(Alarm alarm, PanelButtonProxy owner)
                : base(alarm)
            {
                Owner = owner;
                // Assigned to the field, so construction raises no notification; later changes go
                // through the generated property in OwnerPropertyChanged.
                _isLabelVisible = owner.IsInline;
                owner.PropertyChanged += OwnerPropertyChanged;
            }

            public PanelButtonProxy Owner { get; }

            private void OwnerPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                // A node that is no longer the owner's AlarmNode unhooks itself on the owner's
                // next property change, and so stops following IsInline.
                if (!ReferenceEquals(Owner.AlarmNode, this))
                {
                    Owner.PropertyChanged -= OwnerPropertyChanged;
                    return;
                }
                if (e.PropertyName == nameof(Owner.IsInline))
                {
                    IsLabelVisible = Owner.IsInline;
                }
            }
        }

        public ColorArgb CurrentBackgroundColor
        {
            get
            {
                // An alarm button takes its base colour from its alarm node; any other button, or
                // an alarm button without a node, uses BackgroundColor.
                ColorArgb color = (IsAlarmButton && AlarmNode is not null) ? AlarmNode.BackgroundColor.ToArgb() : BackgroundColor;
                if (_backgroundColorOverride is null)
                {
                    return color;
                }
                ColorArgb overrideColor = _backgroundColorOverride.Value;
                // An opaque override replaces the base colour outright. A translucent one is
                // blended over it, so an override with alpha 128 tints the base instead of hiding
                // it.
                return (overrideColor.A == 255) ? overrideColor :
                    ColorArgb.AlphaComposite(color, overrideColor);
            }
        }

        public void RelayPreviewMouseLeftButtonUpEvent(object sender, MouseEventArgs e)
        {
            // Re-raises the same event args on the first PanelVisual found in the main window's
            // visual tree; if there is none, nothing happens.
            PanelVisual? pv = Application.Current.MainWindow.FindVisualChildren<PanelVisual>().FirstOrDefault();
            pv?.RaiseEvent(e);
        }


        public ColorArgb CurrentForegroundColor
        {
            get
            {
                return ForegroundColor;
            }
        }

        public ImageSource PictureImageSource
        {
            get 
            {
                // Picture 0 means no picture: the getter returns null and leaves the cache
                // untouched.
                if (Picture != 0)
                {
                    if (_pictureImageSource is null)
                    {
                        // The image is built lazily and cached; the cache is cleared when Picture,
                        // ForegroundColor or the Active view-state flag changes, because the
                        // bitmap bakes in the foreground colour, and when the server sends the
                        // picture again.
                        PanelPicture? pict = Panel.Pictures[Picture];
                        // When the panel has no picture under this number, nothing is cached, and
                        // the lookup runs again on the next read.
                        if (pict is not null)
                        {
                            // Create the image on-demand
                            _pictureImageSource = CreatePictureImageSource(pict, CurrentForegroundColor);
                        }
                    }
                    return _pictureImageSource;
                }
                else
                {
                    return null;
                }
            }
        }

        public FlowLayout? FlowLayout
        {
            get 
            {
                if (_flowLayout is null)
                {
                    // An inline LayoutString takes precedence over a LayoutRef. A referenced
                    // layout is fetched from the owning PanelProxy, and only when Panel is one.
                    if (LayoutString.IsVisible())
                    {
                        _flowLayout = new FlowLayout(LayoutString);
                    }
                    else if (LayoutRef != 0)
                    {
                        if (Panel is PanelProxy panelProxy)
                        {
                            _flowLayout = panelProxy.GetButtonFlowLayout(LayoutRef);
                        }
                    }
                }
                // Null when neither source yields a layout, in which case the next read tries
                // again. The cache is cleared when LayoutRef or LayoutString changes.
                return _flowLayout;
            }
        }


        public string[]? FlowLayoutContent
        {
            get
            {
                if (_flowLayoutContent is null)
                {
                    string? layoutContent = LayoutContent;
                    if (layoutContent is not null)
                    {
                        // One entry per line, so "A\nB" gives two entries; the array is kept until
                        // LayoutContent changes.
                        _flowLayoutContent = layoutContent.Split('\n');
                    }
                }
                return _flowLayoutContent;
            }
        }

        public bool IsBlinkOff
        {
            // Reads false whenever the button is not blinking, even if the stored phase is off.
            get { return IsBlinking && _isBlinkOff; }
            set
            {
                // BackgroundColor is announced only when the phase really changes, so bound views
                // redraw for each phase switch.
                if (SetProperty(ref _isBlinkOff, value))
                {
                    OnPropertyChanged(nameof(BackgroundColor));
                }
                if (IsAlarmButton && AlarmNode is not null)
                {
                    // Mirrored into the alarm node on every set, even when the value did not
                    // change.
                    AlarmNode.IsBlinkOn = !value;
                }
            }
        }

        public ButtonViewState ViewState
        {
 	        get { return _viewState; }
            private set
            {
                // LOOK: We have a few properties that are view-state driven but I don't currently have a good way
                // to deal with this other than to allow them to be refreshed independenly.
                bool wasBlinkOff = IsBlinkOff;
                bool selected = (_viewState & ButtonViewState.Active) != 0;
                _viewState = value;

                // If the Active flag of ViewState has change we must purge picture image cache
                if (selected != ((_viewState & ButtonViewState.Active) != 0))
                {
                    // The picture cache is dropped when the Active flag flips in either direction.
                    _pictureImageSource = null;
                }

                // If we were blinking OFF and we are no longer in any blink state we should restore ON-state
                if (wasBlinkOff && !IsBlinking)
                {
                    // Goes through the IsBlinkOff setter, so BackgroundColor and the alarm node's
                    // IsBlinkOn are updated as well.
                    IsBlinkOff = false;
                }
                OnPropertyChanged(nameof(ViewState));
                OnPropertyChanged(nameof(IsBlinking));
                OnPropertyChanged(nameof(RenderedAnnotations));
            }
        }

        public bool EnumValuesAreSparse
        {
            get 
            { 
                // True when splitting ParameterValues on newlines yields any empty entry. "A\n\nC"
                // is sparse, and so is "A\nB\n", because of the empty entry after the trailing
                // newline. Null ParameterValues is not sparse.
                return ParameterValues is not null ? 
                    Array.Exists(ParameterValues.Split(new[] { '\n' }), string.IsNullOrEmpty)
                    : false;
            }
        }

        public int MapValuePackedToSparse(int value)
        {
            // This happens from a packed EnumValue to a sparse version of the same
            if (!EnumValuesAreSparse)
            {
                return value;
            }
            var sparseLabels = ParameterValueLabelsSparse;
            var packedLabels = ParameterValueLabels;
            if (packedLabels is null || sparseLabels is null)
            {
                return value; // Fall back
            }

            // This returns the sparse index that is appropriate for the packed value
            int fromSparseValue = Array.IndexOf(sparseLabels, packedLabels[value]);
            if (fromSparseValue == -1)
            {
                return value; // Fall back
            }
            return fromSparseValue;
        }

        public int MapValueSparseToPacked(int value)
        {
            // This happens from a sparse EnumValue to a packed version of the same
            if (!EnumValuesAreSparse)
            {
                return value;
            }
            var sparseLabels = ParameterValueLabelsSparse; // Note: this one contains empty strings; this gets fixed up further down
            var packedLabels = ParameterValueLabels;
            if (packedLabels is null || sparseLabels is null)
            {
                return value; // Fall back
            }

            // This returns the packed index for the given sparse value
            int toPackedValue = Array.IndexOf(packedLabels, sparseLabels[value]);
            if (toPackedValue == -1)
            {
                return value; // Fall back
            }
            return toPackedValue;
        }

        public bool IsBlinking
        {
            // A button blinks in four cases: the Blink view-state flag is set, ColorBlink is set
            // while not Active, ActiveColorBlink is set while Active, or it is an alarm button
            // whose alarm node is blinking.
            get { return (ViewState & ButtonViewState.Blink) != 0
                || (ViewState & ButtonViewState.Active) == 0 && ColorBlink
                || ((ViewState & ButtonViewState.Active) != 0 && ActiveColorBlink)
                || (IsAlarmButton && AlarmNode is not null && AlarmNode.IsBlinking);}
        }

        // FYI: We seldom encode ParameterValues within proxy models... This is where it is done though.
        public IEnumerable<Tuple<string, int>>? ParameterValueTuples
        {
            get
            {
                if (ParameterValueLabelsMap is not null)
                {
                    // From the map, each pair is (label, key); from the plain array, a label's
                    // position is its value. Labels starting with '~' are dropped without
                    // renumbering, so [Off, ~Hidden, On] gives (Off, 0) and (On, 2).
                    return ParameterValueLabelsMap.Select(kvp => Tuple.Create(kvp.Value, kvp.Key))
                        .Where(tuple => !tuple.Item1.StartsWith('~'))
                        .ToArray();
                }
                else if (ParameterValueLabels is not null)
                {
                    return ParameterValueLabels.Select((str, index) => Tuple.Create(str, index))
                        .Where(tuple => !tuple.Item1.StartsWith('~'))
                        .ToArray();
                }
                else
                {
                    return null;
                }
            }
        }

        public int ParameterVisualValue
        {
            get
            {
                // Only for the enum-string parameter type is the displayed text ParameterValueDv
                // turned back into a number. Every other type, and text with no match, falls
                // through to ParameterValue.
                if (ParameterType == 1 /*EnumString*/)
                {
                    string? valdv = ParameterValueDv;
                    int valPacked = -1;
                    if (valdv.IsVisible())
                    {
                        if (ParameterValueLabelsMap is not null && ParameterValueLabelsMap.ContainsValue(valdv))
                        {
                            // If several keys carry the same label, the first in the map's
                            // enumeration order is used.
                            valPacked = ParameterValueLabelsMap.First(kvp => kvp.Value == valdv).Key;
                        }
                        else if (ParameterValueLabels is not null)
                        {
                            // Without a map, the index comes from the sparse label list, so gaps
                            // keep their positions.
                            valPacked = Array.IndexOf(ParameterValueLabelsSparse, valdv);
                        }
                    }
                    if (valPacked >= 0)
                    {
                        // We found a match, update the UI.
                        OnPropertyChanged(nameof(ParameterValueDv));
                        return valPacked;
                    }
                }
                return ParameterValue;
            }
        }

        public bool IsImageButton
        {
            // When NormalImage is missing, the comparison is null != 0, which is true, so a
            // visible ImageFile alone is enough; OnChanged then loads such a button from the file.
            get {  return ImageFile.IsVisible() && (NormalImage?.Identifier != 0); }
        }

        private Kernel Kernel
        {
            get {  return Kernel.Instance; }
        }

        public ImageSource ImageButtonImageSource
        {
            get
            {
                return _imageButtonImageSource;
            }
            private set
            {
                SetProperty(ref _imageButtonImageSource, value);
            }
        }
#region Property Changed Handling, etc.
        protected override void OnChanged(NotifyChangedEventArgs e)
        {
            base.OnChanged(e);
            // Loading starts only for an image button that has no image yet. Changes to ImageFile
            // or NormalImage set the image back to null, which lets a later call here load it
            // again.
            if (IsImageButton && ImageButtonImageSource is null) // DOT backgrounds are loaded during Resource subscription
            {
                if (NormalImage is null)
                {
                    // Started without awaiting; the result lands in ImageButtonImageSource once
                    // the background read finishes.
                    LoadImageButtonBitmapAsync();
                }
                else
                {
                    // A resource image is asked for from the kernel and arrives through
                    // IResourceSink.ConsumeResource.
                    Kernel.EnquireResource(NormalImage.Identifier, NormalImage.Timestamp, this);
                }
            }
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // Derived properties are announced here, before base.OnPropertyChanged raises the
            // original name at the end. Each nested OnPropertyChanged call for a derived name
            // re-enters this method, matches no case and passes straight to the base.
            switch (e.PropertyName)
            {
                case nameof(Picture):
                case nameof(ForegroundColor):
                    _pictureImageSource = null;
                    OnPropertyChanged(nameof(PictureImageSource));
                    OnPropertyChanged(nameof(CurrentForegroundColor));
                    break;

                case nameof(BackgroundColor):
                    OnPropertyChanged(nameof(CurrentBackgroundColor));
                    break;

                case nameof(Attached):
                    // The alarm link is rebuilt first, so the IsAlarmButton test below already
                    // reflects the new Attached value.
                    AlarmUpdate();
                    // An attached button that did not resolve to an alarm button subscribes to
                    // alarm list updates and re-runs AlarmUpdate on each one.
                    if (Attached != 0 && !IsAlarmButton)
                    {
                        // The handler is removed before it is added, so at most one stays
                        // subscribed.
                        Kernel.Alarms.EntriesUpdate -= Alarms_EntriesUpdate;
                        Kernel.Alarms.EntriesUpdate += Alarms_EntriesUpdate;
                    }
                    break;
                case nameof(Function):
                    AlarmUpdate();
                    break;

                case nameof(ViewStateString):
                    ColorArgb? previousBackgroundColorOverride = _backgroundColorOverride;
                    // The decoder writes the new override straight into the field through the out
                    // parameter. The ViewState setter raises its own notifications, and
                    // CurrentBackgroundColor is raised below only if the override differs from the
                    // previous one.
                    ViewState = DecodeViewStateString(ViewStateString, out _backgroundColorOverride);
                    if (previousBackgroundColorOverride != _backgroundColorOverride)
                    {
                        OnPropertyChanged(nameof(CurrentBackgroundColor));
                    }
                    break;

                case nameof(ImageFile):
                case nameof(NormalImage):
                    // Clearing the image lets OnChanged load it afresh for the new file or
                    // resource.
                    ImageButtonImageSource = null;
                    OnPropertyChanged(nameof(IsImageButton));
                    break;

                case nameof(LayoutRef):
                case nameof(LayoutString):
                    _flowLayout = null;
                    OnPropertyChanged(nameof(FlowLayout));
                    break;

                case nameof(LayoutContent):
                    _flowLayoutContent = null;
                    OnPropertyChanged(nameof(FlowLayoutContent));
                    break;

                case nameof(ColorBlink):
                case nameof(ActiveColorBlink):
                    OnPropertyChanged(nameof(IsBlinking));
                    break;

                case nameof(Annotations):
                case nameof(Label):
                    OnPropertyChanged(nameof(RenderedAnnotations));
                    break;

                case nameof(ModifiableLabel):
                case nameof(IsInline):
                case nameof(GadgetRsn):
                case nameof(ParameterType):
                case nameof(ParameterIsWrite):
                    // These are exactly the inputs of IsInlineEditable, a computed property that
                    // cannot raise its own notification.
                    OnPropertyChanged(nameof(IsInlineEditable));
                    break;
            }
            base.OnPropertyChanged(e);
        }

        /// <summary>
        /// A new bitmap for the same Picture number is handled as a change of Picture, which drops
        /// the cached image.
        /// </summary>
        internal void OnPictureChanged()
        {
            OnPropertyChanged(nameof(Picture));
        }
#endregion

        private ButtonViewState DecodeViewStateString(string viewStateString, out ColorArgb? backgroundColorOverride)
        {
            ButtonViewState state = ButtonViewState.Normal;
            // Flags are separated by '+', matched case-insensitively and accepted in any order.
            // "active+Blink+Red" gives Active | Blink with a red background override; an empty
            // string gives Normal with no override.
            var parser = new StringParser(viewStateString);
            backgroundColorOverride = null;
            for(;;)
            {
                string? flag = parser.ReadString('+', true);
                if (flag is null) {  break; }
                switch (flag.ToLower())
                {
                    case "selected": state |= ButtonViewState.Selected; break;
                    case "active": state |= ButtonViewState.Active; break;
                    case "hide": state |= ButtonViewState.Hide; break;
                    case "blink": state |= ButtonViewState.Blink; break;
                    case "mark": state |= ButtonViewState.Mark; break;
                    case "dim": state |= ButtonViewState.Dim; break;
                    case "disabled": state |= ButtonViewState.Disabled; break;
                    case "flat": state |= ButtonViewState.Flat; break;
                    case "error": state |= ButtonViewState.Error; break;
                    case "pending": state |= ButtonViewState.Pending; break;
                    case "connected": state |= ButtonViewState.Connected; break;
                    case "multi": state |= ButtonViewState.Multi; break;
                    case "locked": state |= ButtonViewState.Locked; break;
                    case "fuzzy": state |= ButtonViewState.Fuzzy; break;
                    // Both spellings set the same flag.
                    case "highlight": case "highlighted": state |= ButtonViewState.Highlight; break;
                    case "static": state |= ButtonViewState.Static; break;

                    default:
                        // Any other non-blank token is tried as a WPF colour, by name or in hex
                        // form. If several tokens parse, the last one wins.
                        if (flag.IsVisible())
                        {
                            // Let's encode color text as `RED+BLUE+GREEN+[some background color]', etc...
                            var colorConverter = TypeDescriptor.GetConverter(typeof(System.Windows.Media.Color));
                            try
                            {
                                System.Windows.Media.Color color = (System.Windows.Media.Color)colorConverter.ConvertFromInvariantString(flag)!;
                                backgroundColorOverride = color.ToArgb();
                            }
                            catch
                            {
                                // A token that is not a colour is skipped, and parsing continues
                                // with the next one.
                                continue;
                            }
                        }
                        break;
                }
            }
            return state;
        }

        // MARK: Rendering
        private ImageSource CreatePictureImageSource(PanelPicture picture, ColorArgb foregroundColor)
        {
            // The picture is drawn as a one-colour mask: set bits take the foreground colour and
            // clear bits are transparent.
            var rect = new Int32Rect(0, 0, picture.Width, picture.Height);
            var pixels = new int[rect.Width * rect.Height];
            var bits = picture.Bits;

            int foregroundArgb = foregroundColor.Argb, transparent = ColorArgb.Transparent.Argb;

            var index = 0;
            for (var y = 0; y < rect.Height; y++)
            {
                for (var x = 0; x < rect.Width; x++)
                {
                    // Shift binds more loosely than subtraction, so this is (63 - x) * 4. Each
                    // column owns four bytes, and columns are stored from the right: x = 0 reads
                    // bytes 252 to 255.
                    var column = 63 - x << 2;
                    // Picks one of the column's four bytes by y / 8, with XOR 2 swapping the
                    // pairs: rows 0-7 read byte 2, rows 8-15 byte 3, rows 16-23 byte 0 and rows
                    // 24-31 byte 1.
                    var row = (y >> 3) ^ 2;
                    // The bit within that byte is y mod 8. For example, x = 63, y = 10 reads bit
                    // value 4 of byte 3.
                    var rowOffset = 1 << (y & 7);
                    var pixel = (bits[column + row] & rowOffset) != 0;
                    pixels[index] = pixel ? foregroundArgb : transparent;

                    index++;
                }
            }

            // On a little-endian machine an ARGB int lies in memory as B, G, R, A, which matches
            // Bgra32; the stride is four bytes per pixel. Freezing lets WPF use the bitmap from
            // other threads.
            var bitmap = new WriteableBitmap(rect.Width, rect.Height, 96, 96, PixelFormats.Bgra32, null);
            bitmap.WritePixels(rect, pixels, rect.Width * 4, 0);
            bitmap.Freeze();
            return bitmap;
        }

        private async Task LoadImageButtonBitmapAsync()
        {
            // Load the image on a separate thread
            var imageData = await Task.Run(() =>
            {
                // When no resource folder is set, nothing is read and the image becomes null.
                string? basePath = Kernel.Connector.ActiveHostResourceFolder;
                if (basePath.IsVisible())
                {
                    // Any failure to fetch or copy is logged and also yields null, so a missing
                    // file clears the image instead of throwing.
                    string path = basePath + @"\" + ImageFile;
                    try
                    {
                        using (Stream fileData = FileCache.CacheFile(path))
                        {
                            MemoryStream memStream = new MemoryStream();
                            // Copied into memory so the file stream can be disposed when the using
                            // block ends, while the bytes stay readable for decoding.
                            fileData.CopyTo(memStream);
                            memStream.Seek(0, SeekOrigin.Begin);
                            return memStream;
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Write("Could not retrieve image '{0}': {1}", path, e.ToString());
                    }
                }
                return null;
            });

            // Back on the UI thread, so assign to the property now
            ImageSource? image = null;
            if (imageData is not null)
            {
                // OnLoad decodes the whole image now, so nothing reads from the stream afterwards.
                image = BitmapFrame.Create(imageData,
                    BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            }
            ImageButtonImageSource = image;
        }

        private void TimerUpdate()
        {
            // Each read of Timer scans the kernel's timer list and updates HasTimer as a side
            // effect.
            var buttonTimer = Timer;
            if (buttonTimer is null) { return; }
            // When Update returns false there is nothing new to show, and no property here
            // changes.
            if (buttonTimer.Update(ref _lastDisplayedTime, out var newLabel, out var newValue, out bool? blink, out var fontSize, out var alignment))
            {
                // A null blink leaves the Blink flag as it is. True or false sets or clears the
                // flag through the ViewState setter, which also restores the on-phase and raises
                // notifications.
                switch (blink)
                {
                    case true: ViewState |= ButtonViewState.Blink; break;
                    case false: ViewState &= ~ButtonViewState.Blink; break;
                }
                // Without a new value, the previous TimerValue stays.
                if (newValue.HasValue)
                {
                    TimerValue = newValue.Value;
                }
                TimerFontSize = fontSize;
                TimerAlignment = alignment;
                TimerLabel = newLabel;
            }
        }
#region Timer
        public string? TimerLabel
        {
            get
            {
                return _timerLabel;
            }
            private set
            {
                SetProperty(ref _timerLabel, value);
            }
        }

        public TimeSpan TimerValue
        {
            get
            {
                return _timerValue;
            }
            private set
            {
                SetProperty(ref _timerValue, value);
            }
        }

        public Timer? Timer
        {
            get
            {
                ulong thisRsn = ButtonRsn;
                // The first timer whose ButtonRsn matches this button is used. With no match,
                // HasTimer becomes false and null is returned.
                Timer? timer = Kernel.Timers.Where(
                    walkTimer => walkTimer.ButtonRsn == thisRsn).FirstOrDefault();
                HasTimer = timer is not null;
                return timer;
            }
        }
#endregion

#region Alarm

        private void AlarmUpdate()
        {
            // Fresh delegates for the same instance method compare equal, so the -= calls below
            // remove handlers added by an earlier call.
            EventHandler<EventArgs> alarmRefresh = new EventHandler<EventArgs>(OnAlarmRefresh);
            EventHandler<EntriesUpdateEventArgs<ReportingEntry>> reportsUpdated = new EventHandler<EntriesUpdateEventArgs<ReportingEntry>>(Reports_EntriesUpdate);
            // The old alarm link is torn down before the new one is built.
            if (IsAlarmButton)
            {
                if (AlarmNode is not null)
                {
                    AlarmNode.Alarm.Refresh -= alarmRefresh;
                }
                Kernel.Reports.EntriesUpdate -= reportsUpdated;
                AlarmNode = null;
            }
            var alarm = Kernel.Alarms[Attached];
            // A button is an alarm button only when Attached resolves to an alarm and its Function
            // is the alarm function, with both compared as ushort.
            IsAlarmButton = alarm is not null && (ushort)Function == (ushort)PanelButtonFunction.Alarm;
            if (IsAlarmButton)
            {
                alarm!.Refresh += alarmRefresh;
                Kernel.Reports.EntriesUpdate += reportsUpdated;
                // A new node is created on every call, so it picks up the alarm's current
                // properties. The previous node unhooks itself on this button's next property
                // change.
                AlarmNode = new ButtonAlarmNode(alarm, this);
                // Brings the new node's state and report up to date at once, without waiting for a
                // report update.
                AlarmTriggerUpdate();
            }
        }

        private void Alarms_EntriesUpdate(object? sender, EventArgs e)
        {
            AlarmUpdate();
        }

        private void Reports_EntriesUpdate(object? sender, EntriesUpdateEventArgs<ReportingEntry> e)
        {
            // When both NewEntries and RefreshedEntries are null, the trigger is not re-evaluated.
            if (e.NewEntries is not null || e.RefreshedEntries is not null)
            {
                AlarmTriggerUpdate();
            }
        }

        private void OnAlarmRefresh(object? sender, EventArgs e)
        {
            // Note: this is where tne Alarm DataObject is refreshed and requires a new AlarmNode in order for us
            // to inherit the updated properties of the associated Alarm DataObject.
            AlarmUpdate();
        }

        private void AlarmTriggerUpdate()
        {
            if (AlarmNode is null) { return; }
            Alarm alarm = AlarmNode.Alarm;
            // Blink state is captured before State changes, so IsBlinking is raised only when it
            // actually flips.
            bool blinking = AlarmNode.IsBlinking;
            AlarmState alarmState = alarm.IdentifyState(out ReportingEntry? highestPriority);
            if (alarm.ShowSignaledOnly)
            {
                // For a show-signaled-only alarm, the state is forced to DisabledClear |
                // IndependentClear unless the highest-priority report exists and is infinite.
                if (highestPriority is null || !highestPriority.IsInfinite)
                {
                    alarmState = (AlarmState)((int)AlarmState.DisabledClear | (int)AlarmState.IndependentClear);
                }
            }
            AlarmNode.Report = highestPriority;
            AlarmNode.State = alarmState;
            // BackgroundColor is raised on every trigger update, whether or not the colour
            // changed.
            OnPropertyChanged(nameof(BackgroundColor));
            if (AlarmNode.IsBlinking != blinking)
            {
                OnPropertyChanged(nameof(IsBlinking));
            }
        }
        public ButtonAlarmNode? AlarmNode
        {
            get { return _alarmNode; }
            // Both this setter and the IsAlarmButton setter re-announce CurrentBackgroundColor and
            // IsBlinking, which read the alarm node.
            private set { if (SetProperty(ref _alarmNode, value))
                {
                    OnPropertyChanged(nameof(CurrentBackgroundColor));
                    OnPropertyChanged(nameof(IsBlinking));
                } }
        }

        public bool IsAlarmButton
        {
            get { return _isAlarmButton; }
            private set { if (SetProperty(ref _isAlarmButton, value))
                {
                    OnPropertyChanged(nameof(CurrentBackgroundColor));
                    OnPropertyChanged(nameof(IsBlinking));
                } }
        }




#region Inline Parameter Editing
public bool IsInlineEditable
{
    // Editable either when an inline, writable type-3 parameter is bound to a non-zero gadget, or
    // when a modifiable label is set.
    get { return (IsInline && ParameterType == 3 && GadgetRsn != 0 && ParameterIsWrite) || ModifiableLabel.IsVisible(); }
}

public bool IsTextField
{
    // An editable button whose VisualPosition height is below 40 is treated as a text field.
    get {return IsInlineEditable && VisualPosition.Height < 40; }
}
#endregion
#endregion
        public string? RenderedAnnotations
        {
            get {
                // Annotations take precedence, with commas turned into spaces, so "A,B" renders as
                // "A B". Otherwise a locked button with a visible label shows "L", and any other
                // button shows nothing.
                if (Annotations is not null)
                {
                    return Annotations.Replace(",", " ");
                }
                return Label.IsVisible() && ((ViewState & ButtonViewState.Locked) != 0) ?
                    "L" :
                    null;
            }
        }

        public void OnTimer()
        {
            // Reading Timer here already rescans the timers and refreshes HasTimer; TimerUpdate
            // then repeats the lookup.
            if (Timer is not null)
            {
                TimerUpdate();
            }
        }

#region TIMER
        public bool HasTimer
        {
            get { return _hasTimer; }
            private set { SetProperty(ref _hasTimer, value); }
        }
#endregion

#region TimerWindow Timer Data
        public int TimerAlignment
        {
            get { return _timerAlignment; }
            private set { SetProperty(ref _timerAlignment, value); }
        }

        public int TimerFontSize
        {
            get
            {
                // Returns twice the stored size, so a timer size of 12 renders as 24. The setter
                // stores the raw value, so change detection compares raw sizes.
                const double fontScaler = 2;
                return (int)(_timerFontSize * fontScaler);
            }
            private set { SetProperty(ref _timerFontSize, value); }
        }
#endregion

#region Alarm Icons w/ Resource Subscriptions
        void IResourceSink.ConsumeResource(int resourceId, Stream rawDataStream)
        {
            // The incoming stream is copied before this method returns, and the dispatched work
            // reads only the copy.
            MemoryStream memStream = new MemoryStream();
            rawDataStream.CopyTo(memStream);
            // Kick this back on the UI thread
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                // Runs on the UI thread. The decode is handed as a factory to
                // Kernel.CacheImageResource under resourceId, and the returned image becomes
                // ImageButtonImageSource.
                return ImageButtonImageSource = Kernel.CacheImageResource(resourceId, () =>
                {
                    try
                    {
                        memStream.Seek(0, SeekOrigin.Begin);
                        BitmapFrame image = BitmapFrame.Create(memStream,
                            BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                        // Frozen so the bitmap can be used beyond the thread that created it.
                        image.Freeze();
                        return image;
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                });
            });
        }
#endregion
    }
}
