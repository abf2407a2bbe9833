/*
 * A WPF control that turns pointer and value-control input on a panel's elements into remote
 * messages, and runs a periodic tick for the panel's timer sinks and blink phase. The bound panel
 * proxy becomes the DataContext. A PanelContext owned by the control is handed to descendants that
 * request it, and the handler subscribed to its DispatchRemoteMessage event writes messages to the
 * kernel connector. Rapid value changes are coalesced per button RSN: the latest value is stored
 * in a ParameterUpdateInfo, and a per-button dispatcher timer sends it and then retires after a
 * few idle ticks. Press and release are tracked so that a release is still sent when the pressed
 * visual is hidden before the mouse goes up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using vsmPanel.Core;
using vsmPanel.Dom;
using vsmPanel.Lib.Collections;
using vsmPanel.Lib.Controls.Wpf;
using vsmPanel.Lib.Controls.Wpf.Extensions;
using vsmPanel.Lib.Extensions;
using vsmPanel.Presentation.State;
using vsmPanel.PresentationBinding;
using vsmPanel.Remote.Messages;

namespace vsmPanel.Presentation.Controls;

public partial class PanelVisual : UserControl
{
    /// <summary>
    /// Typed as object so any value can be bound; the change callback copies it into DataContext so
    /// XAML bindings resolve against it, and InternalPanelProxy casts it back when a real
    /// PanelProxy is needed.
    /// </summary>
    public static readonly DependencyProperty PanelProxyProperty
        = DependencyProperty.Register(
            "PanelProxy",
            typeof (object),
            typeof (PanelVisual),
            new FrameworkPropertyMetadata(null, PanelProxyPropertyChanged));

    /// <summary>
    /// Attached marker, false by default, that IsWithinPanelElement looks for on an element or its
    /// visual ancestors to decide whether input belongs to the panel.
    /// </summary>
    public static readonly DependencyProperty IsPanelElementProperty
        = DependencyProperty.RegisterAttached(
            "IsPanelElement",
            typeof (bool),
            typeof (PanelVisual),
            new UIPropertyMetadata(false));

    /// <summary>
    /// Number of timer ticks between blink phase flips. For example, with blinking active,
    /// _isBlinkOff flips on the 25th tick and the counter restarts at zero.
    /// </summary>
    private const int BlinkHoldoffTicks = 25;

    /// <summary>
    /// Pending coalescing timer per button RSN. Lookups compare the indexer result with null rather
    /// than using TryGetValue, so an absent RSN is expected to read as null.
    /// </summary>
    private readonly IDictionary<ulong, DispatcherTimerTick> _buttonParameterUpdateTimers
        = new ReferenceHash<ulong, DispatcherTimerTick>();

    /// <summary>
    /// Set by ButtonVisual_Press and cleared on a matching release or in
    /// OnPreviewMouseLeftButtonUp; used to send a release for a button whose visual vanished while
    /// held.
    /// </summary>
    private PanelButtonProxy _pressedButtonProxy;
    private RecordingContext _recordingContext;

    private ButtonVisual _pressedButtonVisual;

    private PanelContext _panelContext;
    private PrecisionTimerTick _timer;
    private bool _isBlinkOff;
    /// <summary>
    /// Ticks counted since the last blink flip; it only advances while the panel reports blinking
    /// elements.
    /// </summary>
    private int _blinkHoldoff;

    public PanelVisual()
    {
        InitializeComponent();

        _panelContext = new PanelContext();

        _panelContext.BeginRecord += panelContext_BeginRecord;
        _panelContext.DispatchRemoteMessage += panelContext_DispatchRemoteMessage;

        _timer = new PrecisionTimerTick(this, timer_Tick);
    }

    public object PanelProxy
    {
        get => GetValue(PanelProxyProperty);
        set => SetValue(PanelProxyProperty, value);
    }

    private static void PanelProxyPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
        var panelVisual = (PanelVisual) obj;
        panelVisual.DataContext = e.NewValue;
    }

    public static bool GetIsPanelElement(DependencyObject obj)
        => (bool) obj.GetValue(IsPanelElementProperty);

    public static void SetIsPanelElement(DependencyObject obj, bool value)
        => obj.SetValue(IsPanelElementProperty, value);

    /// <summary>
    /// Walks up the visual tree starting with the element itself and returns true at the first node
    /// that carries the marker. The flag is checked before the ButtonBase test, so a flagged button
    /// still counts, but an unflagged button ends the walk with false. Null input returns false.
    /// </summary>
    public static bool IsWithinPanelElement(DependencyObject element)
    {
        while (element != null)
        {
            if (GetIsPanelElement(element)) return true;
            if (element is ButtonBase) break;
            element = VisualTreeHelper.GetParent(element);
        }

        return false;
    }

    /// <summary>
    /// The first change for a button RSN creates the update info and a 50 ms timer. Later changes
    /// only overwrite Message.Value, so each tick sends just the most recent value. The value is
    /// passed through MapValuePackedToSparse before it is stored.
    /// </summary>
    public void HandleSliderValueChanged(FrameworkElement sourceElement, int value)
    {
        PanelButtonProxy panelButton = sourceElement.DataContext as PanelButtonProxy;

        if (panelButton != null)
        {
            DispatcherTimerTick updateTimer = _buttonParameterUpdateTimers[panelButton.ButtonRsn];
            ParameterUpdateInfo updateInfo;

            if (updateTimer == null)
            {
                updateInfo = new ParameterUpdateInfo
                {
                    PanelButton = panelButton,
                    Message = new GadgetValueMessage {ButtonRsn = panelButton.ButtonRsn}
                };

                updateTimer = new DispatcherTimerTick(this, TimeSpan.FromMilliseconds(50), parameterUpdateTimer_Tick)
                {
                    Tag = updateInfo
                };

                _buttonParameterUpdateTimers[panelButton.ButtonRsn] = updateTimer;
            }
            else
            {
                updateInfo = (ParameterUpdateInfo) updateTimer.Tag;
            }

            // Resetting IdleCount to 0 makes the next tick send this value and keeps the timer
            // alive for another idle stretch.
            updateInfo.Message.Value = panelButton.MapValuePackedToSparse(value);
            updateInfo.IdleCount = 0;
        }
    }

    protected override void OnInitialized(EventArgs e)
    {
        base.OnInitialized(e);

        PanelEvents.AddRequestPanelContextHandler(this, panelEvents_RequestPanelContext);
    }

    /// <summary>
    /// Runs in the preview phase, ahead of element handlers. If the element recorded at press time
    /// is no longer visible, a Release message is sent from here, the pressed state is cleared, and
    /// the event is marked handled.
    /// </summary>
    protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
    {
        base.OnPreviewMouseLeftButtonUp(e);

        if (_pressedButtonVisual != null && !_pressedButtonVisual.IsVisible)
        {
            if (_pressedButtonProxy != null)
            {
                PanelButtonMessage message = new PanelButtonMessage(RemoteMessageHint.Release)
                {
                    ButtonIndex = _pressedButtonProxy.ButtonIndex
                };

                _panelContext.RaiseDispatchRemoteMessage(this, message);
            }

            _pressedButtonVisual = null;
            _pressedButtonProxy = null;

            e.Handled = true;
        }
    }

    private PanelProxy InternalPanelProxy => PanelProxy as PanelProxy;

    /// <summary>
    /// Messages are written only when a panel proxy is bound, addressed by the panel's
    /// S101Identifier.
    /// </summary>
    private void panelContext_DispatchRemoteMessage(object sender, PanelContext.RemoteMessagesEventArgs e)
    {
        if (InternalPanelProxy != null)
        {
            vsmPanel.Dom.Panel panel = InternalPanelProxy;

            if (panel != null) Kernel.Instance.Connector.WriteMessage(panel.S101Identifier, e.Messages);
        }
    }

    private void panelContext_BeginRecord(object sender, PanelContext.BeginRecordEventArgs e)
    {
        _recordingContext = e.Context;
    }

    /// <summary>
    /// Answers the routed request and stops it here. The context's PanelProxy is refreshed on every
    /// request, so requesters always get the currently bound panel.
    /// </summary>
    private void panelEvents_RequestPanelContext(object sender, PanelEvents.RequestPanelContextRoutedEventArgs e)
    {
        _panelContext.PanelProxy = InternalPanelProxy;
        e.Context = _panelContext;

        e.Handled = true;
    }

    /// <summary>
    /// Runs only for a bound panel that has contents. Every ITimerSink child gets OnTimer. Blinking
    /// buttons receive the new phase only on flip ticks.
    /// </summary>
    private void timer_Tick(object sender, EventArgs e)
    {
        PanelProxy panel = InternalPanelProxy;

        if (panel != null && panel.HasContents)
        {
            bool updateBlink = false;

            if (panel.HasBlinkingElements)
            {
                _blinkHoldoff++;

                if (_blinkHoldoff >= BlinkHoldoffTicks)
                {
                    _isBlinkOff = !_isBlinkOff;
                    updateBlink = true;
                    _blinkHoldoff = 0;
                }
            }

            bool hasBlinkingElements = false;

            foreach (var sink in panel.Children.OfType<ITimerSink>())
            {
                sink.OnTimer();

                PanelButtonProxy panelButton = sink as PanelButtonProxy;

                if (panelButton != null && panelButton.IsBlinking)
                {
                    if (updateBlink) panelButton.IsBlinkOff = _isBlinkOff;

                    hasBlinkingElements = true;
                }
            }

            // When no child is blinking anymore, the flag is cleared and the phase reset to
            // visible, so a later blink starts from on with a fresh 25-tick count.
            if (!hasBlinkingElements)
            {
                panel.HasBlinkingElements = false;

                _blinkHoldoff = 0;
                _isBlinkOff = false;
            }
        }
    }

    /// <summary>
    /// Hides the box and detaches this handler; ButtonVisual_Release attaches it again for each
    /// edit. Cancelled edits send nothing. A gadget parameter gets the trimmed text as its value;
    /// otherwise a button with a modifiable label gets a label message; if neither applies, nothing
    /// is sent.
    /// </summary>
    private void inlineEdit_Leave(object sender, InlineTextBox.LeaveRoutedEventArgs e)
    {
        InlineTextBox textBox = (InlineTextBox) sender;
        string newName = textBox.Text.Trim();
        PanelButton panelButton = textBox.Tag as PanelButton;

        textBox.Visibility = Visibility.Collapsed;
        textBox.Leave -= inlineEdit_Leave;

        if (panelButton != null && !e.IsCanceled)
        {
            Message message = null;

            if (panelButton.GadgetRsn != 0
                && panelButton.ParameterType == (int) ParameterType.Gadget)
            {
                message = new GadgetValueMessage
                {
                    ButtonRsn = panelButton.ButtonRsn,
                    Value = newName
                };
            }
            else if (panelButton.ModifiableLabel != null)
            {
                message = new ButtonLabelMessage(panelButton.ButtonRsn, newName);
            }

            if (message != null) _panelContext.RaiseDispatchRemoteMessage(this, message);
        }
    }

    /// <summary>
    /// Sends only when IdleCount is 0, meaning a value arrived since the last send, and then counts
    /// idle ticks. Trace: tick 1 sends and sets 1, ticks 2 to 4 count up, and tick 5 stops the
    /// timer and removes the entry. At 50 ms that is about 250 ms after the last change. A later
    /// change creates a new timer.
    /// </summary>
    private void parameterUpdateTimer_Tick(object sender, EventArgs e)
    {
        DispatcherTimer timer = (DispatcherTimer) sender;
        ParameterUpdateInfo updateInfo = (ParameterUpdateInfo) timer.Tag;

        if (updateInfo.IdleCount == 0)
            _panelContext.RaiseDispatchRemoteMessage(this, updateInfo.Message);

        updateInfo.IdleCount++;

        if (updateInfo.IdleCount == 5)
        {
            timer.Stop();
            _buttonParameterUpdateTimers.Remove(updateInfo.PanelButton.ButtonRsn);
        }
    }

    /// <summary>
    /// Only changes from sliders inside a panel element whose source reports IsUserActive are
    /// forwarded. A slider that does not implement IUserActiveProvider fails the check because the
    /// cast yields null.
    /// </summary>
    private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        if (e.OriginalSource is Slider sourceElement
            && IsWithinPanelElement(sourceElement)
            && AllowValueChanging(e.OriginalSource as IUserActiveProvider))
        {
            int value = (int) e.NewValue;
            HandleSliderValueChanged(sourceElement, value);

            e.Handled = true;
        }
    }

    /// <summary>
    /// A null NewValue, such as a cleared selection, is ignored before any other check.
    /// </summary>
    private void EnumValueSelector_ValueChanged(object sender, RoutedPropertyChangedEventArgs<int?> e)
    {
        if (e.OriginalSource is EnumValueSelector sourceElement && e.NewValue.HasValue)
        {
            int value = e.NewValue.Value;

            if (IsWithinPanelElement(sourceElement)
                && AllowValueChanging(e.OriginalSource as IUserActiveProvider))
            {
                HandleSliderValueChanged(sourceElement, value);

                e.Handled = true;
            }
        }
    }

    /// <summary>
    /// Coalesces like HandleSliderValueChanged, but with an 80 ms interval and without the
    /// user-active check. The double is scaled by ParameterFactor and rounded with Math.Round's
    /// default to-even mode. For example, 0.37 with factor 100 gives 37, and 2.5 with factor 0
    /// gives 2. The event is marked handled even when the DataContext is not a button proxy.
    /// </summary>
    private void FlatSlider_ValueChanged(object sender, FlatSlider.ValueChangedRoutedEventArgs e)
    {
        FlatSlider sourceElement = e.OriginalSource as FlatSlider;
        double value = e.NewValue;

        if (sourceElement != null && IsWithinPanelElement(sourceElement))
        {
            PanelButtonProxy panelButton = sourceElement.DataContext as PanelButtonProxy;

            if (panelButton != null)
            {
                DispatcherTimerTick updateTimer = _buttonParameterUpdateTimers[panelButton.ButtonRsn];
                ParameterUpdateInfo updateInfo;

                if (updateTimer == null)
                {
                    updateInfo = new ParameterUpdateInfo
                    {
                        PanelButton = panelButton,
                        Message = new GadgetValueMessage {ButtonRsn = panelButton.ButtonRsn}
                    };

                    updateTimer = new DispatcherTimerTick(this, TimeSpan.FromMilliseconds(80), parameterUpdateTimer_Tick)
                    {
                        Tag = updateInfo
                    };

                    _buttonParameterUpdateTimers[panelButton.ButtonRsn] = updateTimer;
                }
                else
                {
                    updateInfo = (ParameterUpdateInfo) updateTimer.Tag;
                }

                int factor = panelButton.ParameterFactor;
                int result = 0;

                if (factor != 0) result = (int) Math.Round(value*factor);
                else result = (int) Math.Round(value);

                updateInfo.Message.Value = result;
                updateInfo.IdleCount = 0;
            }

            e.Handled = true;
        }
    }

    /// <summary>
    /// Only pending changes are acted on, and each one is sent at once instead of being coalesced
    /// through a timer. With factor 0 the value is just rounded, with no nudge.
    /// </summary>
    private void ValueClickerEx_ValueChanged(object sender, ValueClickerEx.ValueChangedRoutedEventArgs e)
    {
        ValueClickerEx sourceElement = e.OriginalSource as ValueClickerEx;

        if (e.IsPending && sourceElement != null && IsWithinPanelElement(sourceElement))
        {
            PanelButtonProxy panel = sourceElement.DataContext as PanelButtonProxy;

            if (panel != null)
            {
                int result;
                int factor = panel.ParameterFactor;

                if (factor != 0)
                {
                    result = (int) Math.Round(e.Value*factor);

                    // The rounded integer can equal the original value's units even though the
                    // value changed. In that case it is nudged one unit toward the direction of the
                    // change, so a small step is not lost to rounding. For example, with factor 10,
                    // original 1.00 and value 1.04, the rounded result is 10, which is bumped to 11.
                    if (result == (int) Math.Round(e.OriginalValue*factor))
                    {
                        if (e.Value != e.OriginalValue)
                        {
                            if (e.Value > e.OriginalValue) result++;
                            else result--;
                        }
                    }
                }
                else
                {
                    result = (int) Math.Round(e.Value);
                }

                GadgetValueMessage message = new GadgetValueMessage
                {
                    ButtonRsn = panel.ButtonRsn,
                    Value = result
                };

                _panelContext.RaiseDispatchRemoteMessage(this, message);
            }

            e.Handled = true;
        }
    }

    /// <summary>
    /// Sends Press and records the pressed element and proxy. _pressedButtonVisual stays null when
    /// the original source is not itself a ButtonVisual, so the hidden-visual fallback in
    /// OnPreviewMouseLeftButtonUp only covers that case.
    /// </summary>
    private void ButtonVisual_Press(object sender, MouseButtonEventArgs e)
    {
        FrameworkElement sourceElement = e.OriginalSource as FrameworkElement;

        if (sourceElement != null && IsWithinPanelElement(sourceElement))
        {
            PanelButtonProxy panelButton = sourceElement.DataContext as PanelButtonProxy;

            if (panelButton != null)
            {
                PanelButtonMessage message = new PanelButtonMessage(RemoteMessageHint.Press)
                {
                    ButtonIndex = panelButton.ButtonIndex
                };

                _panelContext.RaiseDispatchRemoteMessage(this, message);
            }

            _pressedButtonVisual = sourceElement as ButtonVisual;
            _pressedButtonProxy = panelButton;

            e.Handled = true;
        }
    }

    /// <summary>
    /// Always sends Release for a button proxy. For inline-editable buttons it first opens the
    /// named InlineTextBox with the modifiable label if it is visible, otherwise with the
    /// parameter's display value.
    /// </summary>
    private void ButtonVisual_Release(object sender, MouseButtonEventArgs e)
    {
        FrameworkElement sourceElement = e.OriginalSource as FrameworkElement;

        if (sourceElement != null && IsWithinPanelElement(sourceElement))
        {
            PanelButtonProxy panelButton = sourceElement.DataContext as PanelButtonProxy;

            if (panelButton != null)
            {
                if (panelButton.IsInlineEditable)
                {
                    InlineTextBox inlineEdit = sourceElement.FindVisualChild<InlineTextBox>("inlineEdit");

                    if (inlineEdit != null)
                    {
                        inlineEdit.EditableText = panelButton.ModifiableLabel.IsVisible()
                            ? panelButton.ModifiableLabel
                            : panelButton.ParameterValueDv;

                        inlineEdit.Visibility = Visibility.Visible;
                        inlineEdit.Tag = panelButton;

                        inlineEdit.Focus();
                        inlineEdit.SelectAll();
                        inlineEdit.Leave += inlineEdit_Leave;
                    }
                }

                PanelButtonMessage message = new PanelButtonMessage(RemoteMessageHint.Release)
                {
                    ButtonIndex = panelButton.ButtonIndex
                };

                // Pressed state is cleared only when the released button matches the pressed one
                // by index, so a release over a different button leaves the earlier press pending.
                if (_pressedButtonProxy != null && panelButton.ButtonIndex == _pressedButtonProxy.ButtonIndex)
                {
                    _pressedButtonProxy = null;
                    _pressedButtonVisual = null;
                }

                _panelContext.RaiseDispatchRemoteMessage(this, message);
            }

            e.Handled = true;
        }
    }

    /// <summary>
    /// When the recording binding updates and the panel has stopped recording, the context received
    /// in panelContext_BeginRecord is disposed and dropped.
    /// </summary>
    private void RecordingBinding_TargetUpdated(object sender, DataTransferEventArgs args)
    {
        PanelProxy panel = InternalPanelProxy;

        if (panel != null && !panel.IsRecording && _recordingContext != null)
        {
            _recordingContext.Dispose();
            _recordingContext = null;
        }
    }

    private bool AllowValueChanging(IUserActiveProvider provider)
    {
        return provider != null && provider.IsUserActive;
    }

    /// <summary>
    /// Per-button state shared between the value-change handlers and parameterUpdateTimer_Tick
    /// through the timer's Tag. It holds the reusable outgoing message and the idle tick count.
    /// </summary>
    private sealed class ParameterUpdateInfo
    {
        public GadgetValueMessage Message { get; set; }

        public PanelButton PanelButton { get; set; }

        public int IdleCount { get; set; }
    }
}
