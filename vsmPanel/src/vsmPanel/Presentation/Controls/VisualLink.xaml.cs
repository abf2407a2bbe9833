/*
 * Draws one visual link as a WPF canvas of signal node buttons joined by arrows, and turns clicks
 * on them into remote messages for the panel. The link data comes from the VisualLinkData property
 * or, on load, from the panel proxy's VisualLinks entry for ReferenceTargetRsn. Data, signal, size
 * and property changes all lead into BuildVisualTree, which clears the canvas, rebuilds the graph
 * and re-renders node buttons and arrows. Link list updates and link refreshes first pass through
 * short restartable timers, so a burst of events causes one rebuild. Activating an arrow's insert
 * widget arms a selection with an insertion marker; while it is armed, the next press and release
 * of a panel button with an attached value is swallowed and turned into an insert message, and any
 * rebuild or empty-canvas click disarms it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using vsmPanel.Core;
using vsmPanel.Data;
using vsmPanel.Dom;
using vsmPanel.Lib.Controls.Wpf;
using vsmPanel.Lib.Drawing;
using vsmPanel.Lib.Extensions;
using vsmPanel.PresentationBinding;
using vsmPanel.Presentation.State;
using vsmPanel.Remote.Messages;
using Point = System.Windows.Point;
using VisualLinkData = vsmPanel.Data.VisualLink;

namespace vsmPanel.Presentation.Controls
{
    /// <summary>
    /// Interaction logic for VisualLink.xaml
    /// </summary>
    public partial class VisualLink : UserControl
    {
        /// <summary>
        /// Used on load to look up the link in the panel proxy's VisualLinks and compared against
        /// incoming link entries; unlike the other properties, changing it does not rebuild the
        /// tree by itself.
        /// </summary>
        public static readonly DependencyProperty ReferenceTargetRsnProperty = DependencyProperty.Register("ReferenceTargetRsn", typeof(ulong), typeof(VisualLink), new FrameworkPropertyMetadata((ulong)0));
        /// <summary>
        /// Read-only mode switches the node style, disables node buttons and makes every arrow
        /// non-interactive; like the callbacks below, this one rebuilds only once the control is
        /// loaded, because OnLoaded handles the first draw.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(VisualLink), new FrameworkPropertyMetadata(false, (obj, e) => {
            var control = (VisualLink)obj;
            if (control.IsLoaded)
                control.BuildVisualTree();
        }));
        /// <summary>
        /// When enabled, a signal family's non-empty colors override the signal-type brushes on
        /// node buttons.
        /// </summary>
        public static readonly DependencyProperty IsFamilyColorsEnabledProperty = DependencyProperty.Register("IsFamilyColorsEnabled", typeof(bool), typeof(VisualLink), new FrameworkPropertyMetadata(true, (obj, e) => {
            var control = (VisualLink)obj;
            if (control.IsLoaded)
                control.BuildVisualTree();
        }));
        /// <summary>
        /// Zero shows the signal name; any other value asks the signal for that visual label,
        /// falling back to the name.
        /// </summary>
        public static readonly DependencyProperty LabelIndexProperty = DependencyProperty.Register("LabelIndex", typeof(int), typeof(VisualLink), new FrameworkPropertyMetadata(0, (obj, e) => {
            var control = (VisualLink)obj;
            if (control.IsLoaded)
                control.BuildVisualTree();
        }));
        /// <summary>
        /// Passed to BuildGraph to include pooling in the graph; the coerce callback returns the
        /// value unchanged.
        /// </summary>
        public static readonly DependencyProperty IsPoolingVisibleProperty = DependencyProperty.Register("IsPoolingVisible", typeof(bool), typeof(VisualLink), new FrameworkPropertyMetadata(false, (obj, e) => {
            var control = (VisualLink)obj;
            if (control.IsLoaded)
                control.BuildVisualTree();
        }, (obj, value) => (bool)value));

        /// <summary>
        /// Node buttons are this tall; arrows sit at layer Y + 10, which centers a 30-high arrow in
        /// a 50-high node row: (50 - 30) / 2 = 10.
        /// </summary>
        private const double NodeHeight = 50;
        private const double NormalArrowHeight = 30;
        /// <summary>
        /// Height an arrow grows to while hovered or clicked; ZoomArrow shifts its top so the
        /// growth stays centered.
        /// </summary>
        private const double EnlargedArrowHeight = 75;
        /// <summary>
        /// Used to center the insertion marker horizontally over the arrow it belongs to.
        /// </summary>
        private const double InsertionMarkerWidth = 60;
        private const double InsertionMarkerHeight = 50;

        /// <summary>
        /// Shared by the arrow height zoom and the matching top-position animation so both finish
        /// together.
        /// </summary>
        private readonly Duration _arrowAnimationDuration = new Duration(TimeSpan.FromMilliseconds(200));

        /// <summary>
        /// Target Rsn of the arrow whose insert widget was activated; non-null means an insertion
        /// is armed and panel button presses are intercepted.
        /// </summary>
        private ulong? _selectedSignalRsn;

        /// <summary>
        /// Current link data; the setter keeps the Refresh subscription pointing at whichever
        /// instance is held.
        /// </summary>
        private VisualLinkData _visualLink;
        /// <summary>
        /// Obtained on load through a routed request; supplies the panel proxy and the remote
        /// message channel.
        /// </summary>
        private PanelContext _panelContext;

        /// <summary>
        /// Created on the first link list update and restarted on each one, so only the last update
        /// within 120 ms is applied.
        /// </summary>
        private DispatcherTimerTick _visualLinkDataChangedTimer;
        /// <summary>
        /// Same debounce for the held link's Refresh event, with a 200 ms window.
        /// </summary>
        private DispatcherTimerTick _visualLinkDataRefreshedTimer;

        // we introduce this to disable the pooling logic calculation, but the VisualLinkData does not know what it is
        private bool _isPoolingLogicEnabled = true;

        #region Construction

        public VisualLink()
        {
            InitializeComponent();

            // Subscriptions to outside sources are made in OnLoaded and paired with removals in
            // OnUnloaded, so a control that is unloaded and reloaded does not stack handlers.
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        #endregion

        #region Public Properties

        public ulong ReferenceTargetRsn
        {
            get => (ulong)GetValue(ReferenceTargetRsnProperty);
            set => SetValue(ReferenceTargetRsnProperty, value);
        }

        public bool IsReadOnly
        {
            get => (bool)GetValue(IsReadOnlyProperty);
            set => SetValue(IsReadOnlyProperty, value);
        }

        public bool IsFamilyColorsEnabled
        {
            get => (bool)GetValue(IsFamilyColorsEnabledProperty);
            set => SetValue(IsFamilyColorsEnabledProperty, value);
        }

        public int LabelIndex
        {
            get => (int)GetValue(LabelIndexProperty);
            set => SetValue(LabelIndexProperty, value);
        }

        public bool IsPoolingVisible
        {
            get => (bool)GetValue(IsPoolingVisibleProperty);
            set => SetValue(IsPoolingVisibleProperty, value);
        }

        /// <summary>
        /// Assigning moves the Refresh subscription from the old instance to the new one, and
        /// redraws at once only when loaded and visible; otherwise the next load, resize or
        /// property change draws it.
        /// </summary>
        public VisualLinkData VisualLinkData
        {
            get => _visualLink;
            set
            {
                EventHandler<EventArgs> handler = VisualLink_Refresh;

                if (_visualLink != null)
                    _visualLink.Refresh -= handler;

                _visualLink = value;

                if (_visualLink != null)
                    _visualLink.Refresh += handler;

                if (IsLoaded && IsVisible)
                    BuildVisualTree();
            }
        }

        #endregion

        #region Public Events

        /// <summary>
        /// A size change alters the viewport, so the tree is rebuilt to recompute the centering
        /// offsets in BuildVisualTree.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            if (IsLoaded && IsVisible)
                BuildVisualTree();
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Wires the control to the link data, the panel context and the kernel's signal list, then
        /// makes sure a first tree is drawn.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            var haveBinding = false;

            if (_visualLink != null)
            {
                // Removing before adding keeps exactly one Refresh subscription even if the setter
                // already added it before load.
                _visualLink.Refresh -= VisualLink_Refresh;
                _visualLink.Refresh += VisualLink_Refresh;
            }

            _panelContext = PanelEvents.RaiseRequestPanelContextEvent(this);

            if (_panelContext != null)
            {
                _panelContext.PreviewRemoteMessage += panelContext_PreviewRemoteMessage;

                // Only when no data was assigned directly is the link taken from the proxy by
                // ReferenceTargetRsn; the setter then rebuilds, so haveBinding skips the second
                // build at the end.
                if (VisualLinkData == null && _panelContext.PanelProxy != null)
                {
                    VisualLinkData = _panelContext.PanelProxy.VisualLinks[ReferenceTargetRsn];
                    haveBinding = true;
                }

                if (_panelContext.PanelProxy != null)
                    _panelContext.PanelProxy.VisualLinks.EntriesUpdate += VisualLinks_EntriesUpdate;
            }

            Kernel kernel = Kernel.Instance;

            // Any change in the kernel's signal list rebuilds the tree, since node labels and
            // colors are read from those signals.
            kernel.Signals.EntriesUpdate += OnSignalsEntriesUpdate;

            if (!haveBinding)
                BuildVisualTree();
        }

        private void OnSignalsEntriesUpdate(object sender, EntriesUpdateEventArgs<Signal> e)
        {
            BuildVisualTree();
        }
        
        /// <summary>
        /// Mirrors OnLoaded, dropping the subscriptions it made so the unloaded control no longer
        /// reacts to those sources.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            Kernel kernel = Kernel.Instance;

            kernel.Signals.EntriesUpdate -= OnSignalsEntriesUpdate;

            if (_visualLink != null)
                _visualLink.Refresh -= VisualLink_Refresh;

            if (_panelContext != null)
            {
                if (_panelContext.PanelProxy != null)
                    _panelContext.PanelProxy.VisualLinks.EntriesUpdate -= VisualLinks_EntriesUpdate;
                _panelContext.PreviewRemoteMessage -= panelContext_PreviewRemoteMessage;
            }
        }

        /// <summary>
        /// Intercepts panel button messages while an insertion is armed. A button with a non-zero
        /// attached value has both its press and its release cancelled, so the panel does not act
        /// on it; on release, an InsertSignalMessage pairing the selected Rsn with the attached
        /// value is dispatched instead. Buttons with nothing attached pass through untouched.
        /// </summary>
        private void panelContext_PreviewRemoteMessage(object sender, PanelContext.RemoteMessageEventArgs e)
        {
            // In read-only mode messages are never intercepted.
            if (IsReadOnly) return;

            if (e.Message.Hint == RemoteMessageHint.ButtonDown)
            {
                var myMessage = e.Message as PanelButtonMessage;

                if (_selectedSignalRsn != null)
                {
                    // only cancel this message if a button is attached
                    ulong? buttonAttached = GetPanelButtonAttached(myMessage.ButtonIndex);

                    if (buttonAttached != null)
                    {
                        e.Cancel = true;
                    }
                }
            }
            else if (e.Message.Hint == RemoteMessageHint.ButtonUp)
            {
                var myMessage = e.Message as PanelButtonMessage;

                if (_selectedSignalRsn != null)
                {
                    ulong? buttonAttached = GetPanelButtonAttached(myMessage.ButtonIndex);

                    if (buttonAttached != null)
                    {
                        // send the custom message to insert the selected signal
                        var message = new InsertSignalMessage(_selectedSignalRsn.Value, buttonAttached.Value);
                        _panelContext?.RaiseDispatchRemoteMessage(this, message);

                        e.Cancel = true;
                    }
                }
            }
        }

        /// <summary>
        /// Restarting the timer on every update and overwriting Tag with the latest sender and
        /// arguments means only the last update in a 120 ms burst reaches visualLinkDataTimer_Tick.
        /// </summary>
        private void VisualLinks_EntriesUpdate(object sender, EntriesUpdateEventArgs<VisualLinkData> e)
        {
            if (_visualLinkDataChangedTimer == null)
                _visualLinkDataChangedTimer = new DispatcherTimerTick(this, TimeSpan.FromMilliseconds(120), visualLinkDataTimer_Tick, DispatcherPriority.Normal, false);
            else
                _visualLinkDataChangedTimer.Stop();

            _visualLinkDataChangedTimer.Tag = Tuple.Create(sender, (object)e);

            _visualLinkDataChangedTimer.Start();
        }

        /// <summary>
        /// Rebuilds the whole canvas from the link data: children are cleared, the armed selection
        /// is released, the graph is rebuilt with the current pooling flags, node buttons are drawn
        /// per edge and arrows per node, and the canvas is centered. With no link data the canvas
        /// stays empty.
        /// </summary>
        private void BuildVisualTree()
        {
            Kernel kernel = Kernel.Instance;

            canvas.Children.Clear();

            // Clearing the children already removes the marker; ReleaseSelection also drops the
            // selected Rsn, so panel buttons stop being intercepted after any redraw.
            ReleaseSelection();

            if (_visualLink != null)
            {
                _visualLink.BuildGraph(true, IsPoolingVisible, kernel.Signals, kernel.Pools, _isPoolingLogicEnabled);

                var width = _visualLink.CalcWidth();
                var height = _visualLink.CalcHeight();

                // A degenerate size collapses the height to zero and leaves the previous width in
                // place.
                if (width > 0 && height > 0)
                {
                    canvas.Width = width;
                    canvas.Height = height;
                }
                else
                {
                    canvas.Height = 0.0;
                }

                // ToArray renders from a snapshot of the edges.
                foreach (VisualLinkData.Edge edge in _visualLink.Edges.ToArray())
                    RenderEdge(edge);

                RenderArrows();

                double viewportWidth = scrollViewer1.ViewportWidth;
                double viewportHeight = scrollViewer1.ViewportHeight;

                // Content smaller than the viewport is centered, otherwise it gets a fixed 4-unit
                // margin; e.g. width 500 in an 800-wide viewport gives X = (800 - 500) / 2 = 150.
                canvasTranslateTransform.X = width < viewportWidth ? (viewportWidth - width) / 2 : 4;
                canvasTranslateTransform.Y = height < viewportHeight ? (viewportHeight - height) / 2 : 4;
            }
        }


        /// <summary>
        /// Draws the node of each layer for this edge; the button spans from the edge's position to
        /// the node's right edge, e.g. an edge at 100 with a right edge at 220 gives a 120-wide
        /// button at that layer's Y. Layers without a node or with a non-positive width are
        /// skipped.
        /// </summary>
        private void RenderEdge(VisualLinkData.Edge edge)
        {
            for (var layerIndex = 0; layerIndex < edge.Nodes.Length; layerIndex++)
            {
                VisualLinkData.SignalNode node = edge.Nodes[layerIndex];

                if (node != null)
                {
                    var x2 = node.RightEdge.Position;
                    var width = x2 - edge.Position;
                    if (width > 0)
                    {
                        var levelY = _visualLink.GetLayerY(layerIndex);
                        RenderNode(node, new Rect(edge.Position, levelY, width, NodeHeight));
                    }
                }
            }
        }
            
        /// <summary>
        /// Creates a button for one node and adds it to the canvas; the node is kept in Tag for
        /// node_Click and as DataContext for the templates.
        /// </summary>
        private void RenderNode(VisualLinkData.SignalNode node, Rect rect)
        {
            if (node == null || rect.Width == 0 || rect.Height == 0) return;

            var button = new Button
            {
                Width = rect.Width, Height = rect.Height,
                DataContext = node, Tag = node,
                Style = (Style) Resources[IsReadOnly ? "signalNodeReadOnlyButtonStyle" : "signalNodeButtonStyle"]
            };

            Canvas.SetLeft(button, rect.Left);
            Canvas.SetTop(button, rect.Top);

            bool brushDefined = false;

            // Nodes with a zero Rsn get the placeholder look in the else branch below.
            if (node.Rsn != 0)
            {
                Kernel kernel = Kernel.Instance;

                Signal signal = kernel.Signals[node.Rsn];

                if (signal != null)
                {
                    var label = LabelIndex != 0 ? signal.GetVisualLabel(LabelIndex) : signal.Name;

                    // A label that IsVisible rejects falls back to the signal's name.
                    if (!label.IsVisible())
                        label = signal.Name;

                    // get color coding
                    if (IsFamilyColorsEnabled)
                    {
                        SignalFamily family = signal.Family;

                        if (family != null)
                        {
                            // Empty family colors are ignored, leaving the type-based brush or the
                            // style's default.
                            if (family.BackgroundColor != ColorArgb.Empty)
                            {
                                var brush = new SolidColorBrush(vsmPanel.Lib.Drawing.BaseExtensions.ToColor(family.BackgroundColor));
                                brush.Freeze();

                                button.Background = brush;
                                brushDefined = true;
                            }

                            if (family.ForegroundColor != ColorArgb.Empty)
                                button.Foreground = new SolidColorBrush(vsmPanel.Lib.Drawing.BaseExtensions.ToColor(family.ForegroundColor));
                        }
                    }

                    // With pooling logic switched off by an Alt+Shift click, signals with a known
                    // internal type show their pool name on a second line.
                    if (!_isPoolingLogicEnabled)
                    {
                        if (signal.InternalSignalType != (int)EInternalSignalType.Unknown)
                        {
                            LayerInfoPoolHandle lpHandle = kernel.Pools[signal.PoolRsn];
                            
                            label += "\r\n" + lpHandle.SignalPoolName;
                        }
                    }

                    var textBlock = new FormattedTextElement
                    {
                        Text = label,
                        DataContext = node
                    };

                    TextElement.SetFontSize(textBlock, 16);
                    button.Content = textBlock;
                }

                // Without a family background, the color comes from the node's role; an
                // intermediate node uses the target side of its layer to choose between the two
                // directional brushes.
                if (!brushDefined)
                {
                    switch (node.SignalType)
                    {
                    case BoundSignalType.Target:
                        button.Background = (Brush)Resources["targetNodeBrush"];
                        break;

                    case BoundSignalType.Source:
                        button.Background = (Brush)Resources["sourceNodeBrush"];
                        break;

                    case BoundSignalType.Intermediate:
                        if (_visualLink.ConnectedTargetPositions[node.LayerIndex] == VisualLinkData.RelativePosition.Left)
                            button.Background = (Brush)Resources["targetToSourceNodeBrush"];
                        else
                            button.Background = (Brush)Resources["sourceToTargetNodeBrush"];
                        break;
                    }
                }
            }
            else
            {
                // Zero-Rsn nodes are drawn half-transparent black (alpha 0x80 of 0xFF) with an
                // empty element that carries the node as DataContext.
                button.Background = new SolidColorBrush(Color.FromArgb(0x80, 0x00, 0x00, 0x00));
                button.Content = new FrameworkElement { DataContext = node };
            }

            // Read-only buttons get no click handler and are also disabled.
            if (!IsReadOnly)
                button.Click += node_Click;
            else
                button.IsEnabled = false;

            canvas.Children.Add(button);
        }

        /// <summary>
        /// Clicking a node that has both a connected source and a connected target sends a
        /// RemoveInsertedSignalMessage with the target's Rsn and the node's own Rsn; clicks on
        /// other nodes do nothing.
        /// </summary>
        private void node_Click(object sender,RoutedEventArgs e)
        {
            if (IsReadOnly) return;

            var button = (Button)sender;

            VisualLinkData.SignalNode node = button.Tag as VisualLinkData.SignalNode;

            // click on signal with at least left and right arrows ?
            if (node != null && node.ConnectedSource != null && node.ConnectedTarget != null)
            {
                var message = new RemoveInsertedSignalMessage(node.ConnectedTarget.Rsn, node.Rsn);
                _panelContext?.RaiseDispatchRemoteMessage(this, message);
            }
        }
            
        /// <summary>
        /// Adds at most one arrow per node, and only for nodes with a connected source, placed on
        /// the node's layer. The arrow points toward the target side of the layer, or is
        /// double-headed when source and target are the same node, and spans between the two facing
        /// node edges with a 3-unit gap at each end.
        /// </summary>
        private void RenderArrows()
        {
            foreach (VisualLinkData.SignalNode node in _visualLink.Nodes)
            {
                // A node outside the valid layer range borrows the layer of its source, else its
                // target, and this assignment stays on the node; if it is still out of range, it
                // gets no arrow.
                if (node.LayerIndex < 0 || node.LayerIndex >= _visualLink.ConnectedTargetPositions.Length)
                {
                    if (node.ConnectedSource != null)
                        node.LayerIndex = node.ConnectedSource.LayerIndex;
                    else if (node.ConnectedTarget != null)
                        node.LayerIndex = node.ConnectedTarget.LayerIndex;
                }

                if (node.LayerIndex >= 0 && node.LayerIndex < _visualLink.ConnectedTargetPositions.Length)
                {
                    var connectedInTargetDirection = _visualLink.ConnectedTargetPositions[node.LayerIndex] == VisualLinkData.RelativePosition.Left;
                    VisualLinkArrow arrow = null;

                    if (node.ConnectedSource != null)
                    {
                        // Source and target being the same node gives a double arrow between that
                        // node and this one.
                        if (node.ConnectedSource == node.ConnectedTarget)
                        {
                            if (connectedInTargetDirection)
                            {
                                if (node.RightEdge != null && node.ConnectedSource.LeftEdge != null)
                                    arrow = RenderArrow(node.RightEdge.Position + 3, node.ConnectedSource.LeftEdge.Position - 3, VisualLinkArrow.EArrowDirection.Double);
                            }
                            else
                            {
                                if (node.LeftEdge != null && node.ConnectedSource.RightEdge != null)
                                    arrow = RenderArrow(node.ConnectedSource.RightEdge.Position + 3, node.LeftEdge.Position - 3, VisualLinkArrow.EArrowDirection.Double);
                            }
                        }
                        else
                        {
                            if (connectedInTargetDirection)
                            {
                                if (node.ConnectedSource.RightEdge != null && node.LeftEdge != null)
                                    arrow = RenderArrow(node.ConnectedSource.RightEdge.Position + 3, node.LeftEdge.Position - 3, VisualLinkArrow.EArrowDirection.Right);
                            }
                            else
                            {
                                if (node.ConnectedSource.LeftEdge != null && node.RightEdge != null)
                                    arrow = RenderArrow(node.RightEdge.Position + 3, node.ConnectedSource.LeftEdge.Position - 3, VisualLinkArrow.EArrowDirection.Left);
                            }
                        }
                    }

                    if (arrow != null)
                    {
                        var levelY = _visualLink.GetLayerY(node.LayerIndex);

                        Canvas.SetTop(arrow, levelY + 10);

                        canvas.Children.Add(arrow);

                        // Arrows of pooled nodes (non-null PoolName) are drawn strong and never
                        // react to the mouse or widgets.
                        bool isInteractive = !IsReadOnly && node.PoolName == null;

                        if (isInteractive)
                        {
                            // set event handlers only for arrows that are interactive
                            arrow.MouseLeftButtonUp += arrow_MouseLeftButtonUp;
                            arrow.MouseLeave += arrow_MouseLeave;
                            arrow.InsertWidgetActivated += arrow_InsertWidgetActivated;
                            arrow.DisconnectWidgetActivated += arrow_DisconnectWidgetActivated;
                            arrow.MouseHover += arrow_MouseHover;
                        }

                        arrow.IsInteractive = isInteractive;

                        arrow.IsStrong = node.PoolName != null;

                        // Read by the insert and disconnect widget handlers to know which signal
                        // the arrow belongs to.
                        arrow.Tag = node.Rsn; // this is the target Rsn
                    }
                }
            }
        }

        /// <summary>
        /// Returns an arrow spanning x1 to x2 at the normal height, or null when the span is empty
        /// or negative; e.g. facing edges 4 units apart give x2 - x1 = -2 after the 3-unit gaps.
        /// </summary>
        private VisualLinkArrow RenderArrow(double x1, double x2, VisualLinkArrow.EArrowDirection direction)
        {
            if (x2 > x1)
            {
                var arrow = new VisualLinkArrow
                {
                    ArrowDirection = direction,
                    Width = x2 - x1,
                    Height = NormalArrowHeight
                };

                Canvas.SetLeft(arrow, x1);

                return arrow;
            }
                
            return null;
        }

        private void arrow_MouseLeave(object sender, MouseEventArgs e)
        {
            var arrow = (VisualLinkArrow) sender;

            ZoomArrow(arrow, false);
        }

        private void arrow_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var arrow = (VisualLinkArrow) sender;

            ZoomArrow(arrow, true);
        }

        private void arrow_MouseHover(object sender, EventArgs e)
        {
            var arrow = (VisualLinkArrow) sender;

            ZoomArrow(arrow, true);
        }

        /// <summary>
        /// Grows or shrinks the arrow and animates its top so the center stays put: growing from 30
        /// to 75 moves the top up by (75 - 30) / 2 = 22.5, and shrinking moves it down by half of
        /// the current height minus 30. IsEnlarged stops a zoom from repeating in the same
        /// direction.
        /// </summary>
        private void ZoomArrow(VisualLinkArrow arrow, bool enlarge)
        {
            // GetTop returns the animated value if an earlier zoom animation is still holding Top.
            var arrowY = Canvas.GetTop(arrow);
            var arrowHeight = arrow.Height;

            if (enlarge)
            {
                if (arrow.IsEnlarged)
                    return;

                arrow.ZoomTo(EnlargedArrowHeight, true, _arrowAnimationDuration);
                arrow.BeginAnimation(Canvas.TopProperty, new DoubleAnimation(arrowY - ((EnlargedArrowHeight-arrowHeight) / 2), _arrowAnimationDuration));
            }
            else
            {
                if (!arrow.IsEnlarged)
                    return;

                arrow.ZoomTo(NormalArrowHeight, false, _arrowAnimationDuration);
                arrow.BeginAnimation(Canvas.TopProperty, new DoubleAnimation(arrowY + ((arrowHeight - NormalArrowHeight) / 2), _arrowAnimationDuration));
            }
        }

        /// <summary>
        /// Arms an insertion at this arrow. The shared insertionMarker shape is added once,
        /// centered over the arrow one node height above it and bounced 10 units up and down
        /// forever, and the arrow's Rsn becomes the selection that
        /// panelContext_PreviewRemoteMessage acts on. Example: an arrow at X 200 with width 100
        /// puts the 60-wide marker at 200 + (100 - 60) / 2 = 220.
        /// </summary>
        private void arrow_InsertWidgetActivated(object sender, EventArgs e)
        {
            var arrow = (VisualLinkArrow) sender;
            var arrowX = Canvas.GetLeft(arrow);
            var arrowY = Canvas.GetTop(arrow);
            var arrowWidth = arrow.Width;

            var markerPoly = (Shape) Resources["insertionMarker"];

            var markerX = arrowX;
            var markerY = arrowY - NodeHeight;
            var markerWidth = arrowWidth;

            if (!canvas.Children.Contains(markerPoly))
                canvas.Children.Add(markerPoly);
                
            Canvas.SetLeft(markerPoly, markerX + ((markerWidth - InsertionMarkerWidth) / 2));
            Canvas.SetTop(markerPoly, markerY);
                
            var ani = new DoubleAnimation(markerY,
                markerY - 10,
                new Duration(TimeSpan.FromMilliseconds(300)))
            {
                AutoReverse = true,
                RepeatBehavior = RepeatBehavior.Forever
            };

            markerPoly.BeginAnimation(Canvas.TopProperty, ani);

            if (arrow.Tag is ulong rsn)
                _selectedSignalRsn = rsn;

            ZoomArrow(arrow, false);
        }

        /// <summary>
        /// Sends an XpointDisconnectMessage for the arrow's Rsn, then shrinks the arrow back.
        /// </summary>
        private void arrow_DisconnectWidgetActivated(object sender,EventArgs e)
        {
            var arrow = (VisualLinkArrow) sender;

            if (arrow.Tag is ulong rsn)
            {
                // send the custom message to disconnect the crosspoint
                var message = new XpointDisconnectMessage(rsn);
                _panelContext?.RaiseDispatchRemoteMessage(this, message);
            }

            ZoomArrow(arrow, false);
        }

        /// <summary>
        /// Disarms an insertion: removes the marker if it is on the canvas and clears the selected
        /// Rsn.
        /// </summary>
        private void ReleaseSelection()
        {
            UIElement element = (UIElement) FindResource("insertionMarker");

            if (canvas.Children.Contains(element))
                canvas.Children.Remove(element);

            _selectedSignalRsn = null;
        }

        /// <summary>
        /// Debounces Refresh events of the held link, so a burst produces one rebuild 200 ms after
        /// the last event.
        /// </summary>
        private void VisualLink_Refresh(object oSender, EventArgs e)
        {
            // refresh graph after some delay
            if (_visualLinkDataRefreshedTimer == null)
                _visualLinkDataRefreshedTimer = new DispatcherTimerTick(this, TimeSpan.FromMilliseconds(200), visualLinkRefreshTimer_Tick, DispatcherPriority.Normal, false);
            else
                _visualLinkDataRefreshedTimer.Stop();

            _visualLinkDataRefreshedTimer.Start();
        }

        /// <summary>
        /// Returns the attached value of the panel button at buttonIndex, or null when that value
        /// is zero or there is no panel proxy. It is called only from the remote message handler,
        /// which is subscribed on the panel context.
        /// </summary>
        private ulong? GetPanelButtonAttached(int buttonIndex)
        {
            PanelProxy panel = _panelContext.PanelProxy;
            
            if (panel != null)
            {
                PanelButton panelButton = panel.LayoutButtons[buttonIndex];
                if (panelButton.Attached != 0)
                    return panelButton.Attached;
            }

            return null;
        }

        /// <summary>
        /// Clicking empty canvas, where the hit test finds nothing or the canvas itself, disarms
        /// the insertion; clicks that land on node buttons or arrows keep it.
        /// </summary>
        private void canvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var hitTestResult = VisualTreeHelper.HitTest(canvas, e.GetPosition(canvas));

            // get rid of insertion marker if we hit the grid
            if (hitTestResult == null || hitTestResult.VisualHit == canvas)
            {
                ReleaseSelection();
            }

            var modifiers = ModifierKeys.Alt | ModifierKeys.Shift;

            // Both Alt and Shift must be down; either one alone does not match the mask.
            var isModifierDown = (Keyboard.Modifiers & modifiers) == modifiers;

            if (isModifierDown)
            {
                // alt-shift-click toggles this property and re-initializes visual tree
                _isPoolingLogicEnabled = !_isPoolingLogicEnabled;
                BuildVisualTree();
            }
        }
            
        /// <summary>
        /// Applies the last debounced link list update. New entries take precedence over refreshed
        /// ones, and the held data is replaced only by an entry whose ReferenceTargetRsn matches,
        /// which also rebuilds through the setter. Stopping the timer makes each start fire once.
        /// </summary>
        private void visualLinkDataTimer_Tick(object sender, EventArgs e)
        {
            var timerData = ((DispatcherTimer)sender).Tag as Tuple<object, object>;

            var eventArgs = timerData.Item2 as EntriesUpdateEventArgs<VisualLinkData>;

            if (eventArgs.NewEntries != null && eventArgs.NewEntries.Any())
            {
                VisualLinkData visualLink = eventArgs.NewEntries.FirstOrDefault(vl => vl.ReferenceTargetRsn == ReferenceTargetRsn);

                if (visualLink != null)
                    VisualLinkData = visualLink;
            }
            else if (eventArgs.RefreshedEntries != null && eventArgs.RefreshedEntries.Any())
            {
                VisualLinkData visualLink = eventArgs.RefreshedEntries.FirstOrDefault(vl => vl.ReferenceTargetRsn == ReferenceTargetRsn);

                if (visualLink != null)
                    VisualLinkData = visualLink;
            }

            _visualLinkDataChangedTimer.Stop();
        }

        /// <summary>
        /// Rebuilds once after the refresh debounce, then stops so the timer fires once per burst.
        /// </summary>
        private void visualLinkRefreshTimer_Tick(object sender, EventArgs e)
        {
            BuildVisualTree();

            _visualLinkDataRefreshedTimer.Stop();
        }

        #endregion

    }
}
