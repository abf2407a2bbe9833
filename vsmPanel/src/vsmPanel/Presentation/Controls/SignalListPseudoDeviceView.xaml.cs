/*
 * Shows the signals of one view as a grid. Each row is a view target or source that has bound
 * signals, each column is a layer slot, and each cell holds a bound signal with one editable text
 * per selected label category. Events from the view, the signal store and the panel scope restart
 * one of two short timers: the refresh tick rebuilds the rows through FillList and CreateItems,
 * and the update tick recomputes selection kinds, connections, label texts and column widths in
 * place through UpdateList. Clicks, drops, inline edits and label drags become remote messages
 * dispatched through the panel context. The nested NavigationModel keeps a keyboard cursor over
 * row, cell position and label row, and LabelDragState turns a drag across labels of one category
 * into copied or numbered label texts.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Lanrotor.Common.Validation;
using vsmPanel.Core;
using vsmPanel.Data;
using vsmPanel.Dom;
using vsmPanel.Lib.Controls.Wpf;
using vsmPanel.Lib.Controls.Wpf.Extensions;
using vsmPanel.Lib.Extensions;
using vsmPanel.PresentationBinding;
using vsmPanel.Presentation.State;
using vsmPanel.Remote.Messages;
using vsmPanel.Presentation.XamlHelpers;
using Keyboard = System.Windows.Input.Keyboard;

namespace vsmPanel.Presentation.Controls
{
    public partial class SignalListPseudoDeviceView : UserControl
    {
        #region PseudoDevice Dependency Properties
        /// <summary>
        /// Shares the ViewRsn property with SignalList. Every new value is looked up in the
        /// kernel's view table and passed to SetView, which moves the Refresh subscription to that
        /// view and queues a rebuild.
        /// </summary>
        public static readonly DependencyProperty ViewRsnProperty
            = SignalList.ViewRsnProperty.AddOwner(typeof(SignalListPseudoDeviceView), new FrameworkPropertyMetadata(0UL, (obj, e) => {
                ((SignalListPseudoDeviceView)obj).SetView(Core.Kernel.Instance.Views[(UInt64)e.NewValue]);
            }));

        /// <summary>
        /// Only CreateColumns writes this, through the private setter, and it always assigns a new
        /// list. UpdateList and CreateItems change the Width and MaxWidth of the column objects
        /// already in that list.
        /// </summary>
        private static readonly DependencyPropertyKey PseudoDeviceColumnsPropertyKey
            = DependencyProperty.RegisterReadOnly("PseudoDeviceColumns", typeof(IList<PseudoDeviceSignalListColumn>), typeof(SignalListPseudoDeviceView), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty PseudoDeviceColumnsProperty = PseudoDeviceColumnsPropertyKey.DependencyProperty;

        /// <summary>
        /// Defaults to DragAndDrop. Any change only queues an update, because selection kinds and
        /// mixed mode depend on the mode and are recomputed by UpdateList on the next update tick.
        /// </summary>
        public static readonly DependencyProperty UseModeProperty = DependencyProperty.Register("UseMode", typeof(SignalListPseudoDeviceUseMode),
                                                                                                typeof(SignalListPseudoDeviceView), new FrameworkPropertyMetadata(SignalListPseudoDeviceUseMode.DragAndDrop,
                                                                                                    (obj, e) => {
                                                                                                        ((SignalListPseudoDeviceView)obj).QueueUpdate();
                                                                                                    })
                                                                                                );
        #endregion

        #region PseudoDevice Properties
        public ulong ViewRsn {
            get => (ulong)GetValue(ViewRsnProperty);
            set => SetValue(ViewRsnProperty, value);
        }

        public IList<PseudoDeviceSignalListColumn> PseudoDeviceColumns {
            get => (IList<PseudoDeviceSignalListColumn>)GetValue(PseudoDeviceColumnsProperty);
            private set => SetValue(PseudoDeviceColumnsPropertyKey, value);
        }

        public SignalListPseudoDeviceUseMode UseMode {
            get => (SignalListPseudoDeviceUseMode)GetValue(UseModeProperty);
            set => SetValue(UseModeProperty, value);
        }
        #endregion

        #region PseudoDevice Constants
        /// <summary>
        /// When the page item has layer entries, CreateColumns makes exactly this many columns, one
        /// per layer index 0 to 63. A bound signal with a layer index of 64 or more finds no column
        /// through ElementAtOrDefault and never affects any width.
        /// </summary>
        private const Int32 BoundColumnsCount = 64;
        /// <summary>
        /// Starting width of a column that has a layer entry. NavigationModel_SignalColumnChanged
        /// also uses it as the fixed step to estimate column positions and scroll distances.
        /// </summary>
        private const Int32 MinColumnWidth = 100;
        /// <summary>
        /// Extra room added to the widest measured text when a column is sized. For example, a 115
        /// wide label in a 100 wide column makes the column 125 wide.
        /// </summary>
        private const Int32 ColumnRightMargin = 10;
        #endregion

        /// <summary>
        /// Rows of the list. NavigationModel holds the same instance and resets its cursor whenever
        /// the collection changes while non-empty, so a rebuild moves the keyboard cursor back to
        /// the first cell.
        /// </summary>
        private readonly ObservableCollectionEx<PseudoDeviceSignalListItem> _items = new ObservableCollectionEx<PseudoDeviceSignalListItem>();
        /// <summary>
        /// Categories listed in the label categories menu. CollectLabels only produces labels whose
        /// category item here is selected.
        /// </summary>
        private readonly ObservableCollectionEx<LabelCategoryItem> _labelCategoryItems = new ObservableCollectionEx<LabelCategoryItem>();

        /// <summary>
        /// Both timers are started only through QueueRefresh and QueueUpdate, and each tick handler
        /// stops its own timer again. A burst of events therefore leads to one FillList or
        /// UpdateList run per tick rather than one per event.
        /// </summary>
        private readonly DispatcherTimerTick _refreshTimer;
        private readonly DispatcherTimerTick _updateTimer;

        private readonly NavigationModel _navigationModel;
        private readonly LabelDragState _labelDrag;

        /// <summary>
        /// True while keys move the cursor. OpenTextBox sets it false so that PreviewKeyDown leaves
        /// keys to the inline editor, and CloseTextBox sets it back.
        /// </summary>
        private Boolean _cellNavigationMode = true;
        /// <summary>
        /// Layer index of the column reached by the previous horizontal move. It turns the next
        /// move into a scroll distance and is -1 before the first move.
        /// </summary>
        private Int32 _lastColumnIndex = -1;

        /// <summary>
        /// Draws the label drag rectangle. It is created and added to the adorner layer in
        /// OnLoaded, so it stays null until the control is loaded.
        /// </summary>
        private SignalListSelectionAdorner _adorner;

        private View _view;
        private PanelContext _panelContext;
        private SignalListPageItemProxy _pageItem;

        public SignalListPseudoDeviceView()
        {
            InitializeComponent();

            _refreshTimer = new DispatcherTimerTick(this, TimeSpan.FromMilliseconds(100), RefreshTimer_Tick, System.Windows.Threading.DispatcherPriority.Normal, false);
            _updateTimer = new DispatcherTimerTick(this, TimeSpan.FromMilliseconds(100), UpdateTimer_Tick, System.Windows.Threading.DispatcherPriority.Normal, false);

            // The model shares _items with the list, so its row indices are list indices and it
            // sees the same rebuilds.
            _navigationModel = new NavigationModel(_items);
            _navigationModel.SignalRowChanged += NavigationModel_SignalRowChanged;
            _navigationModel.SignalColumnChanged += NavigationModel_SignalColumnChanged;
            _labelDrag = new LabelDragState(this);

            // OnLoaded repeats these subscriptions, removing each one before adding it. A control
            // that is unloaded and loaded again therefore ends up with exactly one of each.
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            DataContextChanged += OnDataContextChanged;
            PreviewKeyDown += SignalListPseudoDeviceView_PreviewKeyDown;

            // The row generator is kept for GetButton and the scroll helpers, which map cursor
            // indices to generated containers.
            list.ItemsSource = _items;
            _rowGenerator = list.ItemContainerGenerator;

            // Tab and Ctrl+Tab cycle inside this control rather than leaving it; PreviewKeyDown
            // also uses Tab to move between columns.
            KeyboardNavigation.SetTabNavigation(this, KeyboardNavigationMode.Cycle);
            KeyboardNavigation.SetControlTabNavigation(this, KeyboardNavigationMode.Cycle);
        }

        #region Methods

        /// <summary>
        /// Reads the selected targets of the scope named by the page item, or of scope 0 when there
        /// is no page item, and copies them into a new set. Any missing link (context, proxy or
        /// scope) gives an empty set, so callers never receive null.
        /// </summary>
        private System.Collections.Generic.HashSet<UInt64> GetSelectedTargetRsns()
        {
            if (_panelContext != null)
            {
                var panelProxy = _panelContext.PanelProxy;
                if (panelProxy != null)
                {
                    var scope = panelProxy.Scopes[_pageItem != null ? _pageItem.Scope : 0];
                    if (scope != null)
                    {
                        return new System.Collections.Generic.HashSet<UInt64>(scope.SelectedTargets);
                    }
                }
            }

            return new System.Collections.Generic.HashSet<UInt64>();
        }

        /// <summary>
        /// Only nonzero numbers count: a selection of {0} gives false, and {0, 7} gives true.
        /// IsInMixedMode depends on this flag.
        /// </summary>
        private bool HasPanelSelectedTarget()
        {
            System.Collections.Generic.HashSet<UInt64> targets = GetSelectedTargetRsns();
            if (targets != null)
            {
                return targets.Where(target => target != 0).Any();
            }

            return false;
        }

        /// <summary>
        /// Same scope lookup as GetSelectedTargetRsns. It returns 0 when the context, proxy or
        /// scope is missing.
        /// </summary>
        private UInt64 GetSelectedSourceRsn()
        {
            if (_panelContext != null)
            {
                var panelProxy = _panelContext.PanelProxy;
                if (panelProxy != null)
                {
                    var scope = panelProxy.Scopes[_pageItem != null ? _pageItem.Scope : 0];
                    if (scope != null)
                    {
                        return scope.SelectedSource;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Same lookup again for the connected source, also 0 when any link is missing.
        /// </summary>
        private UInt64 GetConnectedSourceRsn()
        {
            if (_panelContext != null)
            {
                var panelProxy = _panelContext.PanelProxy;
                if (panelProxy != null)
                {
                    var scope = panelProxy.Scopes[_pageItem != null ? _pageItem.Scope : 0];
                    if (scope != null)
                    {
                        return scope.ConnectedSource;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Unhooks the previous view first so its Refresh events stop queueing rebuilds here. A
        /// null view leaves the current rows as they are; only a non-null view queues a refresh.
        /// </summary>
        private void SetView(View newView)
        {
            if (_view != null)
            {
                _view.Refresh -= View_Refresh;
            }

            _view = newView;

            if (_view != null)
            {
                _view.Refresh += View_Refresh;
                QueueRefresh();
            }
        }

        /// <summary>
        /// Builds one column per layer index 0 to 63, taking the first layer entry with that index.
        /// A slot with an entry starts at MinColumnWidth; an empty slot gets width 0 and no layer.
        /// With entries for layers 1 and 3, columns 1 and 3 are 100 wide and the other 62 are 0,
        /// and all width code skips 0 wide columns. Without a page item or layer entries the list
        /// is empty, so no width is ever adjusted.
        /// </summary>
        private void CreateColumns()
        {
            var columns = new List<PseudoDeviceSignalListColumn>();

            if (_pageItem != null && _pageItem.LayerEntries != null)
            {
                var layerEntryCount = _pageItem.LayerEntries.Length;
                var layerDistEntries = Enumerable.Range(0, BoundColumnsCount).Select(index => new
                {
                    index = index,
                    layer = _pageItem.LayerEntries.FirstOrDefault(layer => layer.LayerIndex == index)
                })
                .Select(a => a.layer != null ? new PseudoDeviceSignalListColumn(MinColumnWidth, a.layer) : new PseudoDeviceSignalListColumn(0, null));

                columns.AddRange(layerDistEntries);
            }

            // A new list is assigned each time, so the read-only property changes and bindings
            // pick up the new columns.
            this.PseudoDeviceColumns = columns;
        }

        /// <summary>
        /// Does nothing without a view. CreateItems is an iterator, so the rows and their cells are
        /// built, and the columns widened, while AddRange enumerates it. Both the Clear and the
        /// additions reach NavigationModel through CollectionChanged.
        /// </summary>
        private void FillList()
        {
            if (_view != null)
            {
                _items.Clear();

                _items.AddRange(CreateItems());
            }
        }

        /// <summary>
        /// Recomputes everything that can change without rebuilding rows: row and cell selection
        /// kinds from the current scope, each cell's connected signal and mixed mode, label texts
        /// and column widths. It then lets UpdateCellFocus react to a selection caused by a click
        /// here. The scope values are read once at the start, so every row is judged against the
        /// same selection.
        /// </summary>
        private void UpdateList()
        {
            var items = _items;
            var typeface = GetTypeface();
            var columns = this.PseudoDeviceColumns;
            var signalHolder = Kernel.Instance.Signals;
            var hasPanelSelectedTarget = HasPanelSelectedTarget();

            var selectedTargets = GetSelectedTargetRsns();
            var selectedSource = GetSelectedSourceRsn();
            var connectedSource = GetConnectedSourceRsn();

            if (UseMode != SignalListPseudoDeviceUseMode.None)
            {
                foreach (var containerItem in items)
                {
                    var targetRsn = containerItem.Primary.Rsn;
                    // For a row the order is selected target, then selected source, then connected
                    // source. A row that is both selected target and selected source shows
                    // SelectedTarget. With UseMode None the kinds are left untouched.
                    var isSelectedTarget = selectedTargets.Contains(targetRsn);

                    var isConnectedSource = targetRsn == connectedSource;
                    var isSelectedSource = targetRsn == selectedSource;

                    if (isSelectedTarget)
                    {
                        containerItem.SelectionKind = SignalListItemSelectionKind.SelectedTarget;
                    }
                    else if (isSelectedSource)
                    {
                        containerItem.SelectionKind = SignalListItemSelectionKind.SelectedSource;
                    }
                    else if (isConnectedSource)
                    {
                        containerItem.SelectionKind = SignalListItemSelectionKind.ConnectedSource;
                    }
                    else
                    {
                        containerItem.SelectionKind = SignalListItemSelectionKind.None;
                    }
                }
            }

            // Schrittweises Anpassen der Spaltenbreite an den Inhalt
            // Kleinster Wert
            foreach (var column in columns)
            {
                // Widths are rebuilt from scratch on each update. Starting every MaxWidth at
                // Double.MinValue makes the first measured label of a column its maximum, so
                // columns may end up narrower than MinColumnWidth.
                column.MaxWidth = Double.MinValue;
            }
            foreach (var containerItem in items)
            {
                containerItem.UpdateTriggerItemLabel();
            }
            //Größte Spalten aller Bilder
            var boundItems = items.Where(containerItem => containerItem.BoundItems != null).SelectMany(containerItem => containerItem.BoundItems, (containerItem, boundItem) => boundItem);
            // boundItems is a lazy query over rows whose BoundItems is not null. It is enumerated
            // here and again inside UpdateCellFocus.
            foreach (var item in boundItems)
            {
                var signal = item.Primary;

                // A SourcePrimary of 0 means not connected and gives null. Otherwise the
                // connection is looked up again, so a changed connection shows up without a
                // rebuild.
                item.Connected = signal.SourcePrimary != 0 ? signalHolder[signal.SourcePrimary] : null;

                if (UseMode != SignalListPseudoDeviceUseMode.None)
                {
                    var targetRsn = signal.Rsn;
                    var isSelectedTarget = selectedTargets.Contains(targetRsn);

                    if (isSelectedTarget)
                    {
                        // For cells the order differs from rows: selected target first, then a
                        // connection to the connected source, then a connection to the selected
                        // source.
                        item.SelectionKind = SignalListItemSelectionKind.SelectedTarget;
                    }
                    else if (item.IsConnected && item.Connected.Rsn == connectedSource)
                    {
                        item.SelectionKind = SignalListItemSelectionKind.ConnectedSource;
                    }
                    else if (item.IsConnected && item.Connected.Rsn == selectedSource)
                    {
                        item.SelectionKind = SignalListItemSelectionKind.SelectedSource;
                    }
                    else
                    {
                        item.SelectionKind = SignalListItemSelectionKind.None;
                    }
                }

                if (UseMode == SignalListPseudoDeviceUseMode.DragAndDropTargetSourceSelection)
                {
                    // Mixed mode only applies in DragAndDropTargetSourceSelection. A cell that
                    // qualifies is Activated when it has any selection kind and Deactivated when
                    // its kind is None. In every other mode, and for cells that do not qualify, it
                    // is None.
                    item.MixedMode = IsInMixedMode(item, hasPanelSelectedTarget)
                              ? (item.SelectionKind == SignalListItemSelectionKind.None
                                     ? MixedMode.Deactivated
                                     : MixedMode.Activated)
                              : MixedMode.None;
                }
                else
                {
                    item.MixedMode = MixedMode.None;
                }

                // Labels are collected again so renamed labels or a changed category selection
                // show up. When the text sequences are equal, nothing is touched.
                var editableLabels = this.CollectLabels(item.Primary);

                if (!this.LabelStrings(item.EditableLabels).SequenceEqual(this.LabelStrings(editableLabels)))
                {
                    // A different count replaces the array. An equal count copies the texts into
                    // the existing label objects, which keeps their IsFocused and IsHighlighted
                    // state and the controls bound to them.
                    if (editableLabels.Length != item.EditableLabels.Length)
                    {
                        item.EditableLabels = editableLabels;
                    }
                    else
                    {
                        for (Int32 i = 0; i < editableLabels.Length; i++)
                        {
                            item.EditableLabels[i].Label = editableLabels[i].Label;
                        }
                    }
                }

                // Maximale Breite von Bildernamen nachpflegen
                var signalItemLabel = item.Label;
                if (signalItemLabel != null)
                {
                    // The column comes from the cell's layer index. Only columns wider than 0,
                    // which are those with a layer entry, are sized.
                    var column = columns.ElementAtOrDefault(item.ColumnIndex);
                    if (column != null && column.Width > 0)
                    {
                        var maxLabelListLabelWidth = 0d;
                        // Any guards Max, which throws on an empty sequence. With no visible
                        // labels, the label part counts as 0.
                        if (item.EditableLabels.Any(l => l.Label.IsVisible()))
                        {
                            maxLabelListLabelWidth = item.EditableLabels.Where(el => el.Label.IsVisible()).Select(el => new
                            {
                                elText = GetFormattedText(el.Label, typeface)
                            }).Max(a => a.elText.Width);
                        }

                        // Including column.MaxWidth makes the result the widest text seen in this
                        // column so far. Example: MaxWidth 80 and a 120 wide label give 120, so
                        // MaxWidth becomes 120 and Width 130. A later 60 wide label gives 120
                        // again, and since 130 minus 10 equals 120 the width stays.
                        var labelWidth = Math.Max(Math.Max(GetFormattedText(signalItemLabel, typeface).Width, maxLabelListLabelWidth), column.MaxWidth);

                        if (labelWidth > column.MaxWidth)
                        {
                            column.MaxWidth = labelWidth;
                        }

                        if ((column.Width - ColumnRightMargin) != column.MaxWidth)
                        {
                            column.Width = labelWidth + ColumnRightMargin;
                        }
                    }
                }
            }

            // Captures the scope values used above so UpdateCellFocus can compare them with the
            // last recorded selection.
            var currentSelection = new SelectionState {
                SelectedTargets = selectedTargets,
                ConnectedSource = connectedSource,
                SelectedSource = selectedSource
            };

            UpdateCellFocus(currentSelection, boundItems);
        }

        /// <summary>
        /// Treats a missing label array as no labels, so the comparison in UpdateList works when a
        /// cell has none yet.
        /// </summary>
        private IEnumerable<String> LabelStrings(IEnumerable<PseudoDeviceSignalListLabel> labels)
        {
            if (labels == null)
                return Enumerable.Empty<String>();

            return labels.Select(l => l.Label);
        }

        /// <summary>
        /// Returns one row item per view target, then one per view source, for each signal that has
        /// bound targets or bound sources; null entries are skipped. For each row it creates cell
        /// items for the bound signals, passing the row as their parent, and widens columns that
        /// are too narrow for their labels.
        /// </summary>
        private IEnumerable<PseudoDeviceSignalListItem> CreateItems()
        {
            var signalHolder = Kernel.Instance.Signals;

            var containerItems = Enumerable.Range(0, _view.TargetCount).Select(index => new { index, signal = _view.GetTarget(index) })
                                           .Where(a => a.signal != null && (a.signal.BoundTargets != null || a.signal.BoundSources != null))
                                           .Select(a => new PseudoDeviceSignalListItem(a.signal, true, null, null, true))
                                           .Concat(Enumerable.Range(0, _view.SourceCount).Select(index => new { index, signal = _view.GetSource(index) })
                                                             .Where(a => a.signal != null && (a.signal.BoundTargets != null || a.signal.BoundSources != null))
                                                             .Select(a => new PseudoDeviceSignalListItem(a.signal, false, null, null, true)))
                                           .ToArray();

            var typeface = GetTypeface();
            var columns = this.PseudoDeviceColumns;

            var hasPanelSelectedTarget = this.HasPanelSelectedTarget();

            // Nachgelagerte Signale füllen
            foreach (var containerItem in containerItems)
            {
                var containerSignal = containerItem.Primary;

                var editableLabels = this.CollectLabels(containerSignal);

                // This connected signal is used only for the fallback cell created below.
                var connected = signalHolder[containerSignal.SourcePrimary];

                containerItem.EditableLabels = editableLabels;

                // Bound targets are used when present; bound sources are used only when the signal
                // has no bound targets.
                var boundSignals = containerItem.Primary.BoundTargets ?? containerItem.Primary.BoundSources;

                var dependendSignalFound = false;

                // Entries whose signal is not in the signal store are skipped, so a row can end up
                // with fewer cells than entries.
                foreach (var boundSignalEntry in boundSignals)
                {
                    var signal = signalHolder[boundSignalEntry.SignalRsn];

                    if (signal == null)
                        continue;

                    var signalConnectedTo = signalHolder[signal.SourcePrimary];

                    var columnIndex = boundSignalEntry.LayerIndex;
                    var item = new PseudoDeviceSignalListItem(signal, boundSignalEntry.SignalType == BoundSignalType.Target, signalConnectedTo, containerItem, false) {
                        ColumnIndex = columnIndex,
                        EditableLabels = this.CollectLabels(signal)
                    };

                    // Records whether any bound signal sits in layer 1; the fallback below depends
                    // on it.
                    if (columnIndex == 1)
                        dependendSignalFound = true;

                    // Column auf Stringbreite anpassen.
                    var label = item.Label;
                    if (label != null)
                    {
                        var column = columns.ElementAtOrDefault(columnIndex);
                        if (column != null)
                        {
                            var formattedText = GetFormattedText(label, typeface);
                            // Creation only widens a column, and only when the text is wider than
                            // the column width plus the margin. Column 100 and text 115: 115 >
                            // 110, so the width becomes 125. Text 105 leaves it at 100. Columns of
                            // width 0 stay at 0.
                            if (column.Width > 0 && formattedText.Width > (column.Width + ColumnRightMargin))
                            {
                                column.Width = formattedText.Width + ColumnRightMargin;
                            }
                        }
                    }
                    // At creation a qualifying cell is only Deactivated or None. UpdateList sets
                    // Activated later, once selection kinds are known.
                    item.MixedMode = UseMode == SignalListPseudoDeviceUseMode.DragAndDropTargetSourceSelection
                                         ? IsInMixedMode(item, hasPanelSelectedTarget) ? MixedMode.Deactivated : MixedMode.None
                                         : MixedMode.None;
                }

                // Source ohne abhängiges Signal verwerfen
                if (!dependendSignalFound)
                {
                    // When no bound signal is in layer 1, the row's own signal is added as a cell
                    // in column 1 with the row's connected signal. It receives the same label
                    // array instance as the row, so both share label objects.
                    var item = new PseudoDeviceSignalListItem(containerSignal, containerItem.IsPrimaryTarget, connected, containerItem, false) {
                        ColumnIndex = 1,
                        EditableLabels = editableLabels
                    };

                    item.MixedMode = UseMode == SignalListPseudoDeviceUseMode.DragAndDropTargetSourceSelection
                                         ? IsInMixedMode(item, hasPanelSelectedTarget) ? MixedMode.Deactivated : MixedMode.None
                                         : MixedMode.None;
                }

                // The row is yielded only after all its cells exist, so AddRange never adds a
                // half-built row.
                yield return containerItem;
            }
        }

        /// <summary>
        /// Built from the inherited text properties of this control, so measured widths match the
        /// font the list uses.
        /// </summary>
        private Typeface GetTypeface()
        {
            return new Typeface(TextElement.GetFontFamily(this),
                                TextElement.GetFontStyle(this),
                                TextElement.GetFontWeight(this),
                                TextElement.GetFontStretch(this));
        }

        /// <summary>
        /// Measures with the current culture, left to right, using this control's font size, brush
        /// and visual DPI. Callers only read Width.
        /// </summary>
        private FormattedText GetFormattedText(String str, Typeface typeface)
        {
            return new FormattedText(str,
                                     System.Globalization.CultureInfo.CurrentCulture,
                                     FlowDirection.LeftToRight,
                                     typeface,
                                     TextElement.GetFontSize(this),
                                     this.Foreground,
                                     VisualTreeHelper.GetDpi(this).PixelsPerDip);
        }

        /// <summary>
        /// For each label entry of the page item, in entry order, finds a category with the same
        /// label index that is selected in the menu, and reads the signal's user label for that
        /// index. Entries without such a category are dropped. Example: entries 0, 1 and 2 with
        /// category 1 deselected give two labels, for 0 and 2. The count depends only on entries
        /// and selection, not on the signal, which NavigationModel relies on when it takes row 0's
        /// label count for all rows. Without a page item, signal or entries, the result is empty.
        /// </summary>
        private PseudoDeviceSignalListLabel[] CollectLabels(Signal signal)
        {
            if (_pageItem != null && signal != null)
            {
                var labelHolder = Kernel.Instance.Labels;
                var labelCategoryItems = _labelCategoryItems;

                var labelEntries = _pageItem.LabelEntries;
                if (labelEntries != null)
                {
                    var allLabels = labelEntries.Select(entry => new {
                        entry,
                        category = labelHolder.LabelCategories.Where(cat => cat.LabelIndex == entry.LabelIndex)
                                                              .Where(cat => labelCategoryItems.Any(item => item.LabelIndex == cat.LabelIndex && item.IsSelected))
                                                              .Select(cat => cat.Text).FirstOrDefault()
                    })
                                                                   .Where(a => a.category != null)
                                                                   .Select(a => new { a.entry, a.category, label = signal.GetUserLabel(a.entry.LabelIndex) })
                                                                   .Select(a => new PseudoDeviceSignalListLabel(a.entry.LabelIndex, a.category, a.label));

                    return allLabels.ToArray();
                }
            }

            return [];
        }

        /// <summary>
        /// Stopping before starting restarts the wait on every call. RefreshTimer_Tick stops the
        /// timer after one FillList.
        /// </summary>
        private void QueueRefresh()
        {
            _refreshTimer.Stop();
            _refreshTimer.Start();
        }

        /// <summary>
        /// Same pattern for UpdateList, driven by scope changes, signal refreshes and UseMode
        /// changes.
        /// </summary>
        private void QueueUpdate()
        {
            _updateTimer.Stop();
            _updateTimer.Start();
        }

        /// <summary>
        /// Accepts any drop whose data carries a non-empty SignalListItem array, and hands that
        /// array back for pairing with cells.
        /// </summary>
        private Boolean CanDrop(PseudoDeviceSignalListItem dropTargetItem, IDataObject dragData, out SignalListItem[] draggedItems)
        {
            draggedItems = dragData.GetData(typeof(SignalListItem[])) as SignalListItem[];

            return draggedItems != null && draggedItems.Length > 0;
        }

        /// <summary>
        /// Rebuilds the menu items from the kernel's label categories that have a matching label
        /// entry on the page item, in category order, passing the inverse of the entry's IsFixed
        /// flag. Clearing drops any earlier selection state; OnLoaded restores it with
        /// LoadUnselectedLabelCategories.
        /// </summary>
        private void FillLabelCategories()
        {
            _labelCategoryItems.Clear();

            if (_pageItem != null)
            {
                var labelHolder = Kernel.Instance.Labels;

                var allLabels = labelHolder.Select(category => new {
                    category,
                    labelEntry = _pageItem.LabelEntries.FirstOrDefault(entry => entry.LabelIndex == category.LabelIndex)
                })
                                                           .Where(a => a.labelEntry != null)
                                                           .Select(a => new LabelCategoryItem(a.category.Text, a.category.LabelIndex, !a.labelEntry.IsFixed));

                this._labelCategoryItems.AddRange(allLabels);
            }
        }

        /// <summary>
        /// Stores the deselected label indexes, comma separated, under this view's number.
        /// Deselecting 2 and 5 stores "2,5"; with all categories selected, an empty string is
        /// stored.
        /// </summary>
        private void PersistUnselectedLabelCategories()
        {
            var categoryItems = _labelCategoryItems;
            var unselectedLabels = categoryItems.Where(category => category.IsSelected == false).Select(category => category.LabelIndex);

            var persistValue = String.Join(",", unselectedLabels);

            UserSettings.Instance.PseudoDeviceViewUnselectedLabels[this.ViewRsn] = persistValue;
        }

        /// <summary>
        /// Reads the stored list for this view and deselects each category whose index is listed.
        /// Empty parts are dropped by the split, and each remaining part must parse as Int32. It
        /// only ever sets IsSelected to false.
        /// </summary>
        private void LoadUnselectedLabelCategories()
        {
            String unselectedLabelsString = null;
            if (UserSettings.Instance.PseudoDeviceViewUnselectedLabels.TryGetValue(this.ViewRsn, out unselectedLabelsString))
            {
                var unselectedLabels = unselectedLabelsString.Split([','], StringSplitOptions.RemoveEmptyEntries).Select(i => Int32.Parse(i)).ToArray();
                foreach (var category in _labelCategoryItems)
                {
                    if (unselectedLabels.Contains(category.LabelIndex))
                    {
                        category.IsSelected = false;
                    }
                }
            }
        }

        /// <summary>
        /// Acts only after a click in this control raised a SignalClickMessage. If the selection
        /// differs from the one recorded last time and at least one given cell now has a selection
        /// kind, the keyboard focus mark is removed; the selection is then recorded and the flag
        /// cleared. A default SelectionState equals nothing, so the first check after a click
        /// always counts as a change.
        /// </summary>
        private void UpdateCellFocus(SelectionState currentSelection, IEnumerable<PseudoDeviceSignalListItem> items)
        {
            if (_hasUserConnected)
            {
                if (!currentSelection.Equals(_lastSelection))
                {
                    // The flag is true when some cell has a kind other than None.
                    var allTargetsNone = items.Any(item => item.SelectionKind != SignalListItemSelectionKind.None);
                    if (allTargetsNone)
                    {
                        _navigationModel.RemoveCellFocus();
                    }
                }
                _lastSelection = currentSelection;
                _hasUserConnected = false;
            }
        }

        /// <summary>
        /// Walks three nested generators: the list row, then the ItemsControl named rowItemsControl
        /// for the cell, then the ItemsControl named columnItemsControl for the label, and finally
        /// the Button named labelButton. It returns null when the row or cell generator has not
        /// generated its containers yet, or when the row has no rowItemsControl.
        /// </summary>
        private Button GetButton(Int32 signalRow, Int32 signalColumn, Int32 labeLRow)
        {
            if (_rowGenerator.Status == GeneratorStatus.ContainersGenerated)
            {
                var rowPresenter = _rowGenerator.ContainerFromIndex(signalRow) as ListBoxItem;
                var rowItemsControl = rowPresenter?.FindVisualChild<ItemsControl>("rowItemsControl");
                if (rowItemsControl == null)
                {
                    return null;
                }
                var columnGenerator = rowItemsControl.ItemContainerGenerator;
                if (columnGenerator.Status == GeneratorStatus.ContainersGenerated)
                {
                    var columnPresenter = columnGenerator.ContainerFromIndex(signalColumn) as ContentPresenter;
                    var columnItemsControl = columnPresenter.FindVisualChild<ItemsControl>("columnItemsControl");
                    var labelGenerator = columnItemsControl.ItemContainerGenerator;
                    if (labelGenerator.Status == GeneratorStatus.ContainersGenerated)
                    {
                        var contentPresenter = labelGenerator.ContainerFromIndex(labeLRow) as ContentPresenter;
                        return contentPresenter.FindVisualChild<Button>("labelButton");
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Shows the InlineTextBox named inlineEdit next to the button, tagged with the button's
        /// label. A box opened by a click closes on its Leave event; a box opened by keyboard
        /// instead takes focus and selects all each time it becomes visible. With initialText, such
        /// as a typed character or an empty string for Backspace, the text is replaced and the
        /// caret is put at its end. Without it, the current label is shown fully selected.
        /// </summary>
        private void OpenTextBox(Button button, Boolean elementFromClick, String initialText = null)
        {
            if (button != null)
            {
                var labelInlineTextBox = button.Parent.FindVisualChild<InlineTextBox>("inlineEdit");
                var labelData = button.DataContext as PseudoDeviceSignalListLabel;

                if (labelInlineTextBox != null && labelData != null)
                {
                    if (elementFromClick)
                    {
                        labelInlineTextBox.Leave += InlineEdit_Leave;
                    }
                    else
                    {
                        labelInlineTextBox.IsVisibleChanged += InlineEdit_IsVisibleChanged;
                    }

                    labelInlineTextBox.Visibility = Visibility.Visible;
                    labelInlineTextBox.Tag = labelData;
                    labelInlineTextBox.Focus();
                    if (initialText != null)
                    {
                        labelInlineTextBox.EditableText = initialText;
                        labelInlineTextBox.CaretIndex = initialText.Length;
                    }
                    else
                    {
                        labelInlineTextBox.EditableText = labelData.Label;
                        labelInlineTextBox.SelectAll();
                    }
                    // From here on, keys go to the editor. PreviewKeyDown only handles the editing
                    // keys until CloseTextBox restores navigation mode.
                    _cellNavigationMode = false;
                }
            }
        }

        /// <summary>
        /// Hides the box and removes both possible handlers, whichever one OpenTextBox attached.
        /// Unless cancelled, a SignalLabelMessage is sent when the text differs from the old label,
        /// with a null label counting as empty. The target is the cell found as data context of the
        /// nearest ItemsControl above the box, and the sent text is trimmed. The comparison uses
        /// the untrimmed text, so editing "A" to "A " still sends "A". The label object itself is
        /// not changed here.
        /// </summary>
        private void CloseTextBox(InlineTextBox inlineEdit, Boolean cancelTextBox)
        {
            var editText = inlineEdit.Text;
            var labelData = inlineEdit.Tag as PseudoDeviceSignalListLabel;

            inlineEdit.Visibility = Visibility.Hidden;
            inlineEdit.Leave -= InlineEdit_Leave;
            inlineEdit.IsVisibleChanged -= InlineEdit_IsVisibleChanged;

            if (labelData != null && cancelTextBox == false)
            {
                var oldLabel = labelData.Label ?? String.Empty;
                if (editText != null && editText != oldLabel)
                {
                    var itemsControl = inlineEdit.FindVisualParent<ItemsControl>();
                    if (itemsControl != null)
                    {
                        var containerItem = itemsControl.DataContext as PseudoDeviceSignalListItem;
                        if (containerItem != null)
                        {
                            var message = new SignalLabelMessage(containerItem.Primary.Rsn, editText.Trim(), labelData.LabelIndex, _pageItem.Rsn, _view.Rsn);
                            _panelContext.RaiseDispatchRemoteMessage(this, message);
                        }
                    }
                }
            }
            // Navigation mode is restored even when nothing is sent or the box was cancelled.
            _cellNavigationMode = true;
        }

        /// <summary>
        /// Finds where a clicked label button sits and returns it in the argument order of
        /// SetCursorTo: list row, cell position, label row. The index the label's own ItemsControl
        /// reports for its container is the label position. The cell's parent row is looked up in
        /// _items for the list row. The cell position is the number of the parent's cells before
        /// the first one with the same layer index; for example, a parent with cells in layers 1, 3
        /// and 4, clicked in layer 4, gives 2.
        /// </summary>
        private Int32[] GetPositionOf(Button button)
        {
            var signalRow = -1;
            var signalColumn = -1;
            var labelRow = -1;

            var signalRows = _items;

            var contentPresenter = button.FindVisualParent<ContentPresenter>();
            if (contentPresenter != null)
            {
                var itemsControl = contentPresenter.FindVisualParent<ItemsControl>();
                if (itemsControl != null)
                {
                    signalRow = itemsControl.ItemContainerGenerator.IndexFromContainer(contentPresenter);
                    var containerItem = itemsControl.DataContext as PseudoDeviceSignalListItem;
                    if (containerItem != null)
                    {
                        var item = containerItem.Parent;
                        var i = 0;
                        foreach (var labelAndNumber in item.BoundItems)
                        {
                            if (labelAndNumber.ColumnIndex == containerItem.ColumnIndex)
                            {
                                break;
                            }
                            i++;
                        }
                        signalColumn = i;
                        labelRow = signalRows.IndexOf(item);
                    }
                }
            }
            return [labelRow, signalColumn, signalRow];
        }

        /// <summary>
        /// A cell or row matches through its own label first. Otherwise it matches through the
        /// first of its editable labels that passes both IsVisible and the comparer.
        /// </summary>
        private Boolean Filter(PseudoDeviceSignalListItem item, Func<String, Boolean> stringComparer)
        {
            bool matched = false;
            if (item.Label != null && stringComparer(item.Label))
            {
                matched = true;
            }
            else
            {
                foreach (var label in item.EditableLabels)
                {
                    if (label.Label.IsVisible())
                    {
                        if (stringComparer(label.Label))
                        {
                            matched = true;
                            break;
                        }
                    }
                }
            }

            return matched;
        }

        /// <summary>
        /// isPrimarySignal picks the item's own signal or its connected signal, which must then be
        /// set. An explicit isTarget overrides the item's IsPrimaryTarget.
        /// </summary>
        private void HandleSignalClick(FrameworkElement sender, Boolean isPrimarySignal, Boolean? isTarget = null)
        {
            var containerItem = sender.DataContext as PseudoDeviceSignalListItem;
            if (containerItem != null)
            {
                var signalRsn = isPrimarySignal ? containerItem.Primary.Rsn : containerItem.Connected.Rsn;

                if (isTarget.HasValue)
                {
                    RaiseSignalClickMessage(signalRsn, isTarget.Value);
                }
                else
                {
                    RaiseSignalClickMessage(signalRsn, containerItem.IsPrimaryTarget);
                }
            }
        }

        /// <summary>
        /// Sends nothing without a panel context or with UseMode None; a missing page item or view
        /// is sent as 0. Setting _hasUserConnected makes the next UpdateList check whether the
        /// resulting selection should clear the keyboard focus.
        /// </summary>
        private void RaiseSignalClickMessage(UInt64 signalRsn, Boolean isTarget)
        {
            if (_panelContext != null)
            {
                if (UseMode != SignalListPseudoDeviceUseMode.None)
                {
                    var pageItemRsn = _pageItem != null ? _pageItem.Rsn : 0;
                    var viewRsn = _view != null ? _view.Rsn : 0;
                    var message = new SignalClickMessage(signalRsn, pageItemRsn, viewRsn, isTarget);

                    _panelContext.RaiseDispatchRemoteMessage(this, message);

                    _hasUserConnected = true;
                }
            }
        }

        /// <summary>
        /// A cell qualifies when it is connected, its signal has a nonzero target layer, and the
        /// panel has a nonzero selected target.
        /// </summary>
        private Boolean IsInMixedMode(PseudoDeviceSignalListItem item, Boolean hasPanelSelectedTarget)
        {
            return item.IsConnected && item.Primary != null && item.Primary.TargetLayer != 0 && hasPanelSelectedTarget;
        }

        /// <summary>
        /// Source 1 and Target 2 add up to SourceAndTarget 3. GetType returns each value from
        /// separate checks rather than by combining bits.
        /// </summary>
        private enum SignalType
        {
            None = 0, Source = 1, Target = 2, SourceAndTarget = 3
        }

        /// <summary>
        /// A nonzero layer counts as present: SourceLayer 2 with TargetLayer 0 gives Source, and
        /// both nonzero give SourceAndTarget.
        /// </summary>
        private SignalType GetType(Signal signal)
        {
            var hasSource = signal.SourceLayer != 0;
            var hasTarget = signal.TargetLayer != 0;

            if (hasSource && hasTarget)
                return SignalType.SourceAndTarget;
            if (hasSource)
                return SignalType.Source;
            if (hasTarget)
                return SignalType.Target;

            return SignalType.None;
        }

        /// <summary>
        /// Both adorner helpers do nothing until OnLoaded has created the adorner.
        /// </summary>
        private void ClearAdorner()
        {
            if (_adorner != null)
            {
                _adorner.Clear();
            }
        }

        private void DrawAdornerRectangle(Rect rectangle)
        {
            if (_adorner != null)
            {
                _adorner.DrawRect(rectangle);
            }
        }
        #endregion

        #region Events

        #region panel events

        #region Events - UI

        /// <summary>
        /// Reattaches every subscription that OnUnloaded removes, most of them with a remove first
        /// so none is doubled. The panel context is requested again on each load through a routed
        /// event. The scope it provides is watched for changes, and an update is queued at once.
        /// The categories menu is found in the list template and filled with the stored deselection
        /// applied, and a new selection adorner is added when an adorner layer exists.
        /// </summary>
        private void OnLoaded(Object sender, RoutedEventArgs e)
        {
            _navigationModel.SignalColumnChanged -= NavigationModel_SignalColumnChanged;
            _navigationModel.SignalColumnChanged += NavigationModel_SignalColumnChanged;
            _navigationModel.SignalRowChanged -= NavigationModel_SignalRowChanged;
            _navigationModel.SignalRowChanged += NavigationModel_SignalRowChanged;
            this.DataContextChanged -= OnDataContextChanged;
            this.DataContextChanged += OnDataContextChanged;
            this.PreviewKeyDown -= SignalListPseudoDeviceView_PreviewKeyDown;
            this.PreviewKeyDown += SignalListPseudoDeviceView_PreviewKeyDown;
            if (_view != null)
            {
                _view.Refresh -= View_Refresh;
                _view.Refresh += View_Refresh;
            }
            if (_pageItem != null)
            {
                _pageItem.PropertyChanged -= PageItem_PropertyChanged;
                _pageItem.PropertyChanged += PageItem_PropertyChanged;
            }

            _panelContext = PanelEvents.RaiseRequestPanelContextEvent(this);
            if (_panelContext != null)
            {
                var panelProxy = _panelContext.PanelProxy;
                if (panelProxy != null)
                {
                    var scope = panelProxy.Scopes[_pageItem?.Scope ?? 0];
                    if (scope != null)
                    {
                        scope.Changed += OutsideScope_Changed;
                        QueueUpdate();
                    }
                }
            }

            // Signal store updates go to Signals_EntriesUpdate, which chooses between a rebuild
            // and an in-place update.
            Kernel.Instance.Signals.EntriesUpdate += Signals_EntriesUpdate;

            // The menu lives in the list template, so it can only be found here. While the
            // category list stays empty, CollectLabels finds no selected category and produces no
            // labels.
            _labelCategoriesContextMenu = this.list.Template.FindName("labelCategoriesContextMenu", this.list) as ContextMenu;
            if (_labelCategoriesContextMenu != null)
            {
                FillLabelCategories();
                LoadUnselectedLabelCategories();
                _labelCategoriesContextMenu.ItemsSource = _labelCategoryItems;
            }

            // Hit testing is off so the drag rectangle does not take the mouse events the label
            // drag relies on.
            _adorner = new SignalListSelectionAdorner(this) {
                IsHitTestVisible = false
            };
            AdornerLayer.GetAdornerLayer(this)?.Add(_adorner);
        }

        private void OnUnloaded(Object sender, RoutedEventArgs e)
        {
            // Detaches from the signal store, the view, the page item's property changes and the
            // scope, and takes the adorner off its layer. OnLoaded restores all of these.
            Kernel.Instance.Signals.EntriesUpdate -= Signals_EntriesUpdate;

            if (_view != null)
            {
                _view.Refresh -= View_Refresh;
            }

            if (_pageItem != null)
            {
                _pageItem.PropertyChanged -= PageItem_PropertyChanged;
            }

            if (_adorner != null)
            {
                var layer = AdornerLayer.GetAdornerLayer(this);
                if (layer != null)
                {
                    layer.Remove(_adorner);
                }
            }

            // Unsubscribing uses scope 0 when there is no page item, matching the lookups above.
            // OnLoaded indexes the scope with the same fallback.
            var scope = _panelContext?.PanelProxy?.Scopes[_pageItem?.Scope ?? 0];
            if (scope != null)
            {
                scope.Changed -= OutsideScope_Changed;
            }

            // OnLoaded reattaches these when the control is loaded again.
            _navigationModel.SignalColumnChanged -= NavigationModel_SignalColumnChanged;
            _navigationModel.SignalRowChanged -= NavigationModel_SignalRowChanged;

            Kernel.Instance.Signals.EntriesUpdate -= Signals_EntriesUpdate;
            this.DataContextChanged -= OnDataContextChanged;
            this.PreviewKeyDown -= SignalListPseudoDeviceView_PreviewKeyDown;
            if (_view != null)
            {
                _view.Refresh -= View_Refresh;
            }
        }

        /// <summary>
        /// Detaches from the old page item, takes the new one (null when the data context is not a
        /// page item proxy) and rebuilds. Columns must be created before the rows, because
        /// CreateItems widens the current column objects while it runs.
        /// </summary>
        private void OnDataContextChanged(Object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_pageItem != null)
            {
                _pageItem.PropertyChanged -= PageItem_PropertyChanged;
                _pageItem.ItemFilter -= PageItem_ItemFilter;
                _pageItem.ClearFilter -= PageItem_ClearFilter;
            }

            _pageItem = DataContext as SignalListPageItemProxy;

            CreateColumns();
            FillList();

            if (_pageItem != null)
            {
                _pageItem.PropertyChanged += PageItem_PropertyChanged;
                _pageItem.ItemFilter += PageItem_ItemFilter;
                _pageItem.ClearFilter += PageItem_ClearFilter;
            }
        }

        /// <summary>
        /// Builds a comparer from the filter term: case-sensitive uses string.Contains, which is
        /// ordinal; otherwise it uses a current-culture, case-ignoring IndexOf. A row is marked
        /// matched when it or any of its cells matches. For example, the term "cam" ignoring case
        /// finds a cell labelled "Camera 2".
        /// </summary>
        private void PageItem_ItemFilter(Object sender, SignalListPageItemProxy.ItemFilterEventArgs e)
        {
            var filter = e.Context.FilterTerm;
            Func<String, Boolean> stringFilter;
            if (e.Context.CaseSensitive)
            {
                stringFilter = @string => @string.Contains(filter);
            }
            else
            {
                stringFilter = @string => @string.IndexOf(filter, 0, StringComparison.CurrentCultureIgnoreCase) >= 0;
            }
            var items = _items;
            foreach (var item in items)
            {
                var matched = Filter(item, stringFilter);
                if (!matched && item.BoundItemsCount > 0)
                {
                    foreach (var boundItem in item.BoundItems)
                    {
                        if (Filter(boundItem, stringFilter))
                        {
                            matched = true;
                            break;
                        }
                    }
                }
                item.FilterMatched = matched;
            }
        }

        /// <summary>
        /// Marks every row matched again.
        /// </summary>
        private void PageItem_ClearFilter(Object sender, EventArgs e)
        {
            foreach (var item in _items)
            {
                item.FilterMatched = true;
            }
        }
        #endregion

        private void View_Refresh(Object sender, EventArgs e)
        {
            QueueRefresh();
        }

        private void OutsideScope_Changed(Object sender, NotifyChangedEventArgs e)
        {
            QueueUpdate();
        }

        /// <summary>
        /// New or removed signals can change which rows exist, so they queue a rebuild. Refreshed
        /// signals only change values, so an in-place update is enough. When both kinds arrive
        /// together, only the rebuild is queued.
        /// </summary>
        private void Signals_EntriesUpdate(Object sender, EntriesUpdateEventArgs<Signal> e)
        {
            if (e.NewEntries != null || e.RemovedEntries != null)
            {
                QueueRefresh();
            }
            else if (e.RefreshedEntries != null)
            {
                QueueUpdate();
            }
        }

        /// <summary>
        /// New layer entries need new columns, and UpdateList then sizes those columns for the
        /// existing rows. New label entries change which labels every cell has, so categories and
        /// rows are rebuilt.
        /// </summary>
        private void PageItem_PropertyChanged(Object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(SignalListPageItemProxy.LayerEntries):
                    CreateColumns();
                    UpdateList();
                    break;
                case nameof(SignalListPageItemProxy.LabelEntries):
                    FillLabelCategories();
                    FillList();
                    break;
                default:
                    break;
            }
        }

        private void RefreshTimer_Tick(Object sender, EventArgs e)
        {
            FillList();
            // Stopping after one rebuild turns each QueueRefresh into a single run.
            _refreshTimer.Stop();
        }

        private void UpdateTimer_Tick(Object sender, EventArgs e)
        {
            // Bei Kachelansichten mit mehreren SignalList Tiles kann es dazu kommen dass
            // die erste nach dem clearing noch aus dem Kasch liest.
            // In diesem Fall holen wir die Referenz nochmal nach.
            if (_view == null)
            {
                SetView(Kernel.Instance.Views[this.ViewRsn]);
            }

            UpdateList();
            // The active filter is applied again because UpdateList may have changed the label
            // texts it matches on.
            if (_pageItem?.CurrentFilter != null)
            {
                PageItem_ItemFilter(this, new SignalListPageItemProxy.ItemFilterEventArgs(_pageItem.CurrentFilter));
            }
            // Stopping after one update turns each QueueUpdate into a single run.
            _updateTimer.Stop();
        }

        #region Drag & Drop
        /// <summary>
        /// Highlights a cell while a drag with usable data is over it; DragLeave and Drop clear the
        /// highlight.
        /// </summary>
        private void BoundItem_DragEnter(Object sender, DragEventArgs e)
        {
            var frameworkElement = sender as FrameworkElement;
            if (frameworkElement != null)
            {
                var item = frameworkElement.DataContext as PseudoDeviceSignalListItem;

                if (item != null)
                {
                    SignalListItem[] draggedItems;
                    item.IsDraggingOver = CanDrop(item, e.Data, out draggedItems);
                }
            }
        }

        /// <summary>
        /// Sets the Copy effect for usable data and None otherwise, and marks the event handled.
        /// </summary>
        private void BoundItem_DragOver(Object sender, DragEventArgs e)
        {
            var frameworkElement = sender as FrameworkElement;
            if (frameworkElement != null)
            {
                var item = frameworkElement.DataContext as PseudoDeviceSignalListItem;
                SignalListItem[] draggedItems;

                if (item != null && CanDrop(item, e.Data, out draggedItems))
                {
                    e.Effects = DragDropEffects.Copy;
                }
                else
                {
                    e.Effects = DragDropEffects.None;
                }
                e.Handled = true;
            }
        }

        private void BoundItem_DragLeave(Object sender, DragEventArgs e)
        {
            var frameworkElement = sender as FrameworkElement;
            if (frameworkElement != null)
            {
                var item = frameworkElement.DataContext as PseudoDeviceSignalListItem;
                if (item != null)
                {
                    item.IsDraggingOver = false;
                }
            }
        }

        /// <summary>
        /// Pairs the dragged items one to one with the drop cell and the cells after it in its row,
        /// stopping at the shorter list. Example: with cells A, B, C and D and a drop on B, three
        /// dragged items pair with B, C and D, and five dragged items still give only three pairs.
        /// When a dragged item is a target, its number is the first argument of
        /// XpointConnectMessage and the cell's the second; otherwise the order is swapped. A drop
        /// on an item without a parent sends nothing.
        /// </summary>
        private void BoundItem_Drop(Object sender, DragEventArgs e)
        {
            var frameworkElement = sender as FrameworkElement;
            if (frameworkElement != null)
            {
                var dropTargetItem = frameworkElement.DataContext as PseudoDeviceSignalListItem;
                SignalListItem[] draggedItems;
                if (CanDrop(dropTargetItem, e.Data, out draggedItems))
                {
                    if (dropTargetItem.Parent != null)
                    {
                        var messages = dropTargetItem.Parent.BoundItems.SkipWhile(item => item != dropTargetItem)
                                                                       .Zip(draggedItems, (dropItem, dragItem) => Tuple.Create(dropItem, dragItem))
                                                                       .Select(tuple => new {
                                                                           tuple,
                                                                           targetItem = tuple.Item1
                                                                       })
                                                                       .Select(a => new {
                                                                           a.tuple,
                                                                           targetItem = a.targetItem,
                                                                           sourceItem = a.tuple.Item2
                                                                       })
                                                                       .Select(a => a.sourceItem.IsPrimaryTarget
                                                                                        ? new XpointConnectMessage(a.sourceItem.Primary.Rsn, a.targetItem.Primary.Rsn, _view.Rsn)
                                                                                        : new XpointConnectMessage(a.targetItem.Primary.Rsn, a.sourceItem.Primary.Rsn, _view.Rsn))
                                                                       .ToArray();
                        if (_panelContext != null)
                        {
                            // All connect messages go out together in one dispatch.
                            _panelContext.RaiseDispatchRemoteMessage(this, messages);
                        }
                    }
                    dropTargetItem.IsDraggingOver = false;
                }
            }
        }
        #endregion

        /// <summary>
        /// ScrollChanged bubbles from every inner ScrollViewer, so only the one named
        /// itemsScrollViewer is followed. Its horizontal offset is copied to the header, and its
        /// vertical offset to the label categories column.
        /// </summary>
        private void ItemsScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            var scrollViewer = e.OriginalSource as ScrollViewer;
            if (scrollViewer != null)
            {
                if (scrollViewer.Name == "itemsScrollViewer")
                {
                    if (e.HorizontalChange != 0)
                    {
                        var headerScrollViewer = this.list.FindVisualChild<ScrollViewer>("headerScrollViewer");
                        if (headerScrollViewer != null)
                        {
                            headerScrollViewer.ScrollToHorizontalOffset(e.HorizontalOffset);
                        }
                    }

                    if (e.VerticalChange != 0)
                    {
                        var labelCategoriesScrollViewer = this.list.FindVisualChild<ScrollViewer>("labelCategoriesScrollViewer");
                        if (labelCategoriesScrollViewer != null)
                        {
                            labelCategoriesScrollViewer.ScrollToVerticalOffset(e.VerticalOffset);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies vertical scrolling back to the item area. The two handlers feed each other, but
        /// the second copy sets an offset that is already current, so no further vertical change is
        /// reported.
        /// </summary>
        private void LabelCategoriesScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            var scrollViewer = e.OriginalSource as ScrollViewer;
            if (scrollViewer != null)
            {
                if (e.VerticalChange != 0)
                {
                    var itemsScrollViewer = this.list.FindVisualChild<ScrollViewer>("itemsScrollViewer");
                    if (itemsScrollViewer != null)
                    {
                        itemsScrollViewer.ScrollToVerticalOffset(e.VerticalOffset);
                    }
                }
            }
        }

        /// <summary>
        /// Before the cursor moves, any editor open at the old cursor cell is closed: committed, or
        /// cancelled when the last key was Backspace. The clicked button's position then becomes
        /// the new cursor, and its editor opens in click mode, which closes on Leave.
        /// </summary>
        private void LabelButton_Click(Object sender, RoutedEventArgs e)
        {
            var previousRow = _navigationModel.SignalRow;
            var previousColumn = _navigationModel.SignalColumn;
            var previousLabel = _navigationModel.LabelRow;

            var previousButton = this.GetButton(previousRow, previousColumn, previousLabel);
            if (previousButton != null)
            {
                var previousInlineTextBox = previousButton.Parent.FindVisualChild<InlineTextBox>("inlineEdit");
                if (previousInlineTextBox != null)
                {
                    this.CloseTextBox(previousInlineTextBox, _lastPressedKey == Key.Back);
                }
            }

            _navigationModel.RemoveCellFocus();
            _lastPressedKey = Key.None;

            var button = sender as Button;
            var labelRow = this.GetPositionOf(button);

            _navigationModel.SetCursorTo(labelRow[0], labelRow[1], labelRow[2]);
            _currentCellButton = button;

            this.OpenTextBox(button, true);
        }

        /// <summary>
        /// Attached only for boxes opened from the keyboard, so such a box takes focus with its
        /// text selected once it becomes visible.
        /// </summary>
        private void InlineEdit_IsVisibleChanged(Object sender, DependencyPropertyChangedEventArgs e)
        {
            var inlineEdit = (InlineTextBox)sender;
            if (inlineEdit.IsVisible)
            {
                inlineEdit.Focus();
                inlineEdit.SelectAll();
            }
        }

        /// <summary>
        /// Leaving a click-opened box commits its text.
        /// </summary>
        private void InlineEdit_Leave(Object sender, InlineTextBox.LeaveRoutedEventArgs e)
        {
            this.CloseTextBox((InlineTextBox)sender, false);
        }

        /// <summary>
        /// Works in two stages. First, with an editor open, Escape cancels it, while Return, Tab,
        /// Up, Down, and Left or Right at either end of the text commit it and place the cursor
        /// again; with no editor, F2 and Backspace open one. Then, while in navigation mode, the
        /// key moves the cursor and is marked handled. Because committing restores navigation mode,
        /// one key press can both close the editor and move: Return commits and goes one row down,
        /// and Tab commits and goes one column right.
        /// </summary>
        private void SignalListPseudoDeviceView_PreviewKeyDown(Object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                if (_currentCellButton != null)
                {
                    var inlineTextBox = _currentCellButton.Parent.FindVisualChild<InlineTextBox>("inlineEdit");

                    this.CloseTextBox(inlineTextBox, true);

                    _currentCellButton = null;
                }
                // Escape also ends any label drag in progress.
                _labelDrag.AbortDrag();
            }
            else if (e.Key == Key.Return)
            {
                if (_currentCellButton != null)
                {
                    var inlineTextBox = _currentCellButton.Parent.FindVisualChild<InlineTextBox>("inlineEdit");

                    this.CloseTextBox(inlineTextBox, false);

                    _currentCellButton = null;

                    _navigationModel.SetCursorTo(_navigationModel.SignalRow, _navigationModel.SignalColumn, _navigationModel.LabelRow);

                    e.Handled = true;
                }
                else
                {
                    // With no editor open, Return only restores navigation mode. Stage two then
                    // treats it as Enter, which is the same key value, and moves one row down.
                    _cellNavigationMode = true;
                }
            }
            else if (e.Key == Key.F2)
            {
                // F2 opens the editor at the cursor cell with the current text selected.
                // OpenTextBox switches off navigation mode, so stage two leaves the key alone.
                if (_currentCellButton == null)
                {
                    _currentCellButton = this.GetButton(_navigationModel.SignalRow, _navigationModel.SignalColumn, _navigationModel.LabelRow);
                    this.OpenTextBox(_currentCellButton, false);

                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Back)
            {
                // Backspace opens the editor at the cursor cell with empty text.
                if (_currentCellButton == null)
                {
                    _currentCellButton = this.GetButton(_navigationModel.SignalRow, _navigationModel.SignalColumn, _navigationModel.LabelRow);
                    this.OpenTextBox(_currentCellButton, false, String.Empty);

                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Tab || (!_cellNavigationMode && (e.Key == Key.Down || e.Key == Key.Up)))
            {
                // Tab commits an open editor here, and stage two then moves the column. Up and
                // Down only reach this branch while editing, because in navigation mode stage two
                // moves the cursor directly.
                if (_currentCellButton != null)
                {
                    var inlineTextBox = _currentCellButton.Parent.FindVisualChild<InlineTextBox>("inlineEdit");

                    this.CloseTextBox(inlineTextBox, false);

                    _currentCellButton = null;

                    _navigationModel.SetCursorTo(_navigationModel.SignalRow, _navigationModel.SignalColumn, _navigationModel.LabelRow);

                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Left || e.Key == Key.Right)
            {
                if (_currentCellButton != null)
                {
                    var inlineTextBox = _currentCellButton.Parent.FindVisualChild<InlineTextBox>("inlineEdit");
                    var caretIndex = inlineTextBox.CaretIndex;
                    // Left or Right only leave the editor when the caret is already at the start
                    // or end of the text; inside the text they still move the caret.
                    if ((e.Key == Key.Left && caretIndex == 0) || (e.Key == Key.Right && caretIndex == inlineTextBox.Text.Length))
                    {
                        this.CloseTextBox(inlineTextBox, false);

                        _currentCellButton = null;

                        _navigationModel.SetCursorTo(_navigationModel.SignalRow, _navigationModel.SignalColumn, _navigationModel.LabelRow);

                        e.Handled = true;
                    }
                }
            }

            // Shift with Tab moves to the previous column instead of the next.
            var isShiftPressed = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);

            if (_cellNavigationMode)
            {
                switch (e.Key)
                {
                    case Key.Left:
                        _navigationModel.ColumnLeft();
                        break;
                    case Key.Right:
                        _navigationModel.ColumnRight();
                        break;
                    case Key.Up:
                        _navigationModel.RowUp();
                        break;
                    case Key.Down:
                        _navigationModel.RowDown();
                        break;
                    case Key.Tab:
                        if (isShiftPressed)
                        {
                            _navigationModel.ColumnLeft();
                        }
                        else
                        {
                            _navigationModel.ColumnRight();
                        }
                        break;
                    case Key.Enter:
                        _navigationModel.RowDown();
                        break;
                    default:
                        // Any other key that produces a character opens the editor at the cursor
                        // cell with that character as its text.
                        if (e.Key.IsCharacterKey())
                        {
                            var keyChar = e.Key.GetCharFromKey();

                            _currentCellButton = this.GetButton(_navigationModel.SignalRow, _navigationModel.SignalColumn, _navigationModel.LabelRow);
                            this.OpenTextBox(_currentCellButton, false, keyChar.ToString());
                        }
                        break;
                }
                // While in navigation mode every key is marked handled, including keys that do
                // nothing here.
                e.Handled = true;
            }

            // LabelButton_Click reads this to decide whether to cancel the open editor.
            _lastPressedKey = e.Key;
        }

        /// <summary>
        /// Opens the categories menu below the clicked button.
        /// </summary>
        private void LabelCategoriesButton_Click(Object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button != null && _labelCategoriesContextMenu != null)
            {
                _labelCategoriesContextMenu.PlacementTarget = button;
                _labelCategoriesContextMenu.Placement = PlacementMode.Bottom;
                _labelCategoriesContextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// Toggles a category, stores the deselected set for this view and rebuilds the rows,
        /// because every cell's label set depends on the selection.
        /// </summary>
        private void LabelCategoryMenuItem_Clicked(Object sender, RoutedEventArgs e)
        {
            var menuItem = sender as FrameworkElement;
            if (menuItem != null)
            {
                var category = menuItem.DataContext as LabelCategoryItem;
                if (category != null)
                {
                    category.IsSelected = !category.IsSelected;
                    PersistUnselectedLabelCategories();
                    FillList();
                }
            }
        }

        /// <summary>
        /// Scrolls the items area so the cursor cell stays visible, estimating positions as if
        /// every column were MinColumnWidth wide. The left-edge estimate is (layer + 1) × 100 minus
        /// the offset. Layer 5 at offset 200 gives 400, which exceeds a 350 wide viewport, so the
        /// view moves right by 100 times the layer distance from the previous move. Layer 3 at
        /// offset 250 gives 150, which is below 200, so the view moves left the same way. Layer 1,
        /// or layer 0 while scrolled, returns to the left end.
        /// </summary>
        private void NavigationModel_SignalColumnChanged(Object sender, EventArgs e)
        {
            var itemsScrollViewer = this.list.FindVisualChild<ScrollViewer>("itemsScrollViewer");

            if (itemsScrollViewer == null)
            {
                return;
            }

            // List-Row from Index
            var signalRow = _navigationModel.SignalRow;
            var listBoxItem = _rowGenerator.ContainerFromIndex(signalRow) as ListBoxItem;
            if (listBoxItem == null)
            {
                return;
            }

            var parentItem = listBoxItem.DataContext as PseudoDeviceSignalListItem;

            // SignalList-Cell from Index
            var signalCollumn = _navigationModel.SignalColumn;
            // The cursor column is a position among the row's cells, while the scroll math below
            // uses the cell's layer index.
            var childItem = parentItem.BoundItems.ElementAtOrDefault(signalCollumn);

            if (childItem == null)
            {
                return;
            }

            var column = childItem.ColumnIndex;

            var lastColumnLeft = (column + 1) * MinColumnWidth - itemsScrollViewer.HorizontalOffset;

            //Sonderbehandlung: Spalte 0  - gehe zum Anfang der Sichtbaren Elemente
            if (column == 1 || (column == 0 && itemsScrollViewer.HorizontalOffset != 0))
            {
                itemsScrollViewer.ScrollToLeftEnd();
                _lastColumnIndex = column;
                return;
            }

            // Fall 1: Spalte ist nicht im sichtbarem Bereich -> rechts scrollen
            if (lastColumnLeft > itemsScrollViewer.ViewportWidth)
            {
                var columnDistance = Math.Abs(column - _lastColumnIndex);
                itemsScrollViewer.ScrollToHorizontalOffset(itemsScrollViewer.HorizontalOffset + (MinColumnWidth * columnDistance));
                _lastColumnIndex = column;
                return;
            }

            //Fall 2: Spalte hat weniger als 2 Sichtbare Spalten links
            if (lastColumnLeft - MinColumnWidth < MinColumnWidth)
            {
                var columnDistance = Math.Abs(column - _lastColumnIndex);
                itemsScrollViewer.ScrollToHorizontalOffset(itemsScrollViewer.HorizontalOffset - (MinColumnWidth * columnDistance));
                _lastColumnIndex = column;
                return;
            }

            _lastColumnIndex = column;
        }

        /// <summary>
        /// Keeps the cursor row inside the visible area. The first row scrolls to the top, and the
        /// last row scrolls to the end while the offset is at most one row height. A row reaching
        /// below the list scrolls down by one row height, and a row whose top is above the list
        /// scrolls up by one row height.
        /// </summary>
        private void NavigationModel_SignalRowChanged(Object sender, EventArgs e)
        {
            var itemsScrollViewer = this.list.FindVisualChild<ScrollViewer>("itemsScrollViewer");

            if (itemsScrollViewer == null)
            {
                return;
            }

            var signalRow = _navigationModel.SignalRow;
            var listBoxItem = _rowGenerator.ContainerFromIndex(signalRow) as ListBoxItem;
            if (listBoxItem == null)
            {
                return;
            }

            var listBoxItemHeight = listBoxItem.ActualHeight;
            var listBoxViewPortHeight = list.ActualHeight;
            var listBoxItemTopOffset = listBoxItem.TranslatePoint(new Point(0, 0), list);
            var listBoxItemTop = listBoxItemTopOffset.Y - 24;

            // first element must be visible in the top
            if (signalRow == 0 && itemsScrollViewer.VerticalOffset != 0)
            {
                itemsScrollViewer.ScrollToTop();
                return;
            }

            // last element must be visible in the bottom
            if (signalRow == _items.Count - 1 && itemsScrollViewer.VerticalOffset <= listBoxItemHeight)
            {
                itemsScrollViewer.ScrollToEnd();
                return;
            }

            // checking for the bottom
            if (listBoxItemTop + listBoxItemHeight > listBoxViewPortHeight)
            {
                itemsScrollViewer.ScrollToVerticalOffset(itemsScrollViewer.VerticalOffset + listBoxItemHeight);
                return;
            }

            // checking for the top
            if (listBoxItemTop - listBoxItemHeight < -(listBoxItemHeight))
            {
                // Subtracting the row height on both sides reduces this check to a top above 0.
                itemsScrollViewer.ScrollToVerticalOffset(itemsScrollViewer.VerticalOffset - listBoxItemHeight);
                return;
            }
        }

        /// <summary>
        /// A press on an inline editor starts label drag tracking; whether a drag can begin depends
        /// on where the press landed.
        /// </summary>
        private void InlineEdit_MouseLeftButtonDown(Object sender, MouseButtonEventArgs e)
        {
            _labelDrag.MouseDown((InlineTextBox)sender, e);
        }

        /// <summary>
        /// Turning the mouse wheel ends any label drag without writing labels.
        /// </summary>
        private void InlineEdit_MouseWheel(Object sender, MouseWheelEventArgs e)
        {
            _labelDrag.AbortDrag();
        }

        /// <summary>
        /// Tracks one mouse drag that starts on the thumb of a label editor. The press records a
        /// small start area; leaving that area begins a drag whose direction is fixed at that
        /// moment. Each move then redraws the rectangle, marks the covered labels of the same
        /// category and, for vertical drags, highlights labels beyond it. Releasing the left button
        /// writes labels through UpdateLabels; the right button, app deactivation, Escape and the
        /// mouse wheel abort without writing.
        /// </summary>
        private sealed class LabelDragState
        {
            private readonly SignalListPseudoDeviceView _owner;

            public LabelDragState(SignalListPseudoDeviceView view)
            {
                _owner = view;
            }

            /// <summary>
            /// The editor that received the press, kept so its handlers and mouse capture can be
            /// removed later.
            /// </summary>
            private InlineTextBox _sender;

            /// <summary>
            /// Null when the press missed the thumb, which keeps mouse moves from ever starting a
            /// drag.
            /// </summary>
            private Rect? _dragBeginRect = null;
            /// <summary>
            /// The origin editor's area in this control's coordinates, taken when the drag begins.
            /// </summary>
            private Rect _originLabelRect;
            private Rect _dragRect;

            private Boolean _isDragging;
            private Boolean _isHorizontal;
            /// <summary>
            /// Set only by vertical drags: true when the pointer is below the origin label.
            /// </summary>
            private Boolean _isDown;

            private PseudoDeviceSignalListLabel _originLabel;

            /// <summary>
            /// Labels currently marked as covered, with their cell and area; UpdateLabels orders
            /// them by these areas.
            /// </summary>
            private Tuple<PseudoDeviceSignalListLabel, PseudoDeviceSignalListItem, Rect>[] _labelsInDragRect;
            private Tuple<PseudoDeviceSignalListLabel, PseudoDeviceSignalListItem>[] _highlightLabels;
            /// <summary>
            /// Snapshot of all inline editors taken when the drag begins; later moves test only
            /// these.
            /// </summary>
            private InlineTextBox[] _allVisibleInlineTextBoxes;

            /// <summary>
            /// Attaches the move and release handlers and captures the mouse on every press, even
            /// one outside the thumb. The release therefore always reaches
            /// Sender_PreviewMouseLeftButtonUp, whose AbortDrag undoes this.
            /// </summary>
            public void MouseDown(InlineTextBox sender, MouseButtonEventArgs e)
            {
                _sender = sender;

                var horzMinDist = SystemParameters.MinimumHorizontalDragDistance;
                var vertMinDist = SystemParameters.MinimumVerticalDragDistance;
                var position = e.GetPosition(sender);
                var positionOnPage = e.GetPosition(_owner);

                var dragBeginThumb = sender.FindVisualChild<FrameworkElement>("dragBeginThumb");
                var dragBeginThumbSize = VisualTreeHelper.GetDescendantBounds(dragBeginThumb);
                var dragThumbOffset = dragBeginThumb.TransformToAncestor(sender);
                var dragBeginRect = dragThumbOffset.TransformBounds(dragBeginThumbSize);

                if (dragBeginRect.Contains(position))
                {
                    // The start area is the system minimum drag distance centred on the press, in
                    // this control's coordinates. With distances of 4 by 4 and a press at (100,
                    // 50), it is (98, 48, 4, 4).
                    _dragBeginRect = new Rect(positionOnPage.X - horzMinDist / 2, positionOnPage.Y - vertMinDist / 2, horzMinDist, vertMinDist);
                }

                sender.PreviewMouseLeftButtonUp += Sender_PreviewMouseLeftButtonUp;
                sender.PreviewMouseMove += Sender_PreviewMouseMove;

                sender.CaptureMouse();
            }

            /// <summary>
            /// Undoes whatever stage was reached: the drag-only handlers when a drag began, then
            /// the marks on covered and highlighted labels, the start area, the mouse capture and
            /// the press handlers. When nothing was started, only the shared cleanup has an effect.
            /// </summary>
            public void AbortDrag()
            {
                if (_isDragging)
                {
                    _owner.ClearAdorner();

                    _sender.PreviewMouseRightButtonUp -= Sender_PreviewMouseRightButtonUp;

                    Application.Current.Deactivated -= Application_Deactivated;
                }
                
                UnfocusLabelsInDragRect();
                UnhighlightLabels();

                _dragBeginRect = null;
                _isDragging = false;

                if (_sender != null)
                {
                    _sender.ReleaseMouseCapture();

                    _sender.PreviewMouseLeftButtonUp -= Sender_PreviewMouseLeftButtonUp;
                    _sender.PreviewMouseMove -= Sender_PreviewMouseMove;
                }
            }

            private void BeginDrag(Point position)
            {
                // The centre of the start area is the press point. The drag is horizontal when the
                // pointer has moved further sideways than up or down, so moving from (100, 50) to
                // (106, 52) is horizontal. The direction is kept for the rest of the drag.
                var fromBeginRectCenterToCurrentPosition = new Point(_dragBeginRect.Value.Left + _dragBeginRect.Value.Width / 2.0,
                                                                     _dragBeginRect.Value.Top + _dragBeginRect.Value.Height / 2.0);
                var isHorizontal = Math.Abs(position.X - fromBeginRectCenterToCurrentPosition.X) >
                                   Math.Abs(position.Y - fromBeginRectCenterToCurrentPosition.Y);

                var layoutSlot = LayoutInformation.GetLayoutSlot(_sender);
                // The editor's layout slot is relative to its parent, so it is translated from the
                // parent to this control to get the origin area.
                var originLabelPoint = ((FrameworkElement)_sender.Parent).TranslatePoint(layoutSlot.TopLeft, _owner);

                _isHorizontal = isHorizontal;
                _originLabelRect = new Rect(originLabelPoint, layoutSlot.Size);
                _originLabel = (PseudoDeviceSignalListLabel)_sender.DataContext;

                DrawDragRect(position);

                _isDragging = true;

                _sender.PreviewMouseRightButtonUp += Sender_PreviewMouseRightButtonUp;
                Application.Current.Deactivated += Application_Deactivated;

                // Taken once, so only editors present when the drag began are considered.
                _allVisibleInlineTextBoxes = _owner.EnumerateVisualDescendants<InlineTextBox>("inlineEdit").ToArray();
            }

            /// <summary>
            /// Stretches the rectangle from the origin's far edge to the pointer along the drag
            /// direction, keeping the origin's height or width across. Horizontal example with the
            /// origin spanning X 200 to 300: a pointer at 120 gives X 120 with width 180, and a
            /// pointer at 350 gives X 200 with width 150. Both branches keep width and height
            /// non-negative.
            /// </summary>
            private void DrawDragRect(Point position)
            {
                if (_isHorizontal)
                {
                    if (position.X < _originLabelRect.X)
                    {
                        _dragRect = new Rect(position.X, _originLabelRect.Y, _originLabelRect.Right - position.X, _originLabelRect.Height);
                    }
                    else
                    {
                        _dragRect = new Rect(_originLabelRect.X, _originLabelRect.Y, position.X - _originLabelRect.X, _originLabelRect.Height);
                    }
                }
                else
                {
                    if (position.Y < _originLabelRect.Y)
                    {
                        _dragRect = new Rect(_originLabelRect.X, position.Y, _originLabelRect.Width, _originLabelRect.Bottom - position.Y);
                        _isDown = false;
                    }
                    else
                    {
                        _dragRect = new Rect(_originLabelRect.X, _originLabelRect.Y, _originLabelRect.Width, position.Y - _originLabelRect.Y);
                        _isDown = true;
                    }
                }
                _owner.DrawAdornerRectangle(_dragRect);
            }

            /// <summary>
            /// Marks the labels to be written. Each snapshot editor's slot is translated into this
            /// control's coordinates, and those that intersect the rectangle and share the origin
            /// label's index, and so its category, get IsFocused. Earlier marks are removed first,
            /// except the origin's.
            /// </summary>
            private void FocusLabelsInDragRect(Rect dragRect)
            {
                var labelsInDragRect =
                    _allVisibleInlineTextBoxes.Select(inlineTextBox => new
                                              {
                                                  inlineTextBox,
                                                  rect = LayoutInformation.GetLayoutSlot(inlineTextBox)
                                              })
                                              .Select(a => new
                                              {
                                                  a.inlineTextBox,
                                                  a.rect,
                                                  parent = (UIElement)a.inlineTextBox.Parent
                                              })
                                              .Select(a => new
                                              {
                                                  a.inlineTextBox,
                                                  a.rect,
                                                  a.parent,
                                                  itemsControl = a.parent.FindVisualParent<ItemsControl>()
                                              })
                                              .Select(a => new
                                              {
                                                  a.inlineTextBox,
                                                  a.rect,
                                                  a.parent,
                                                  a.itemsControl,
                                                  item = (PseudoDeviceSignalListItem)a.itemsControl.DataContext
                                              })
                                              .Select(a => new
                                              {
                                                  a.inlineTextBox,
                                                  a.rect,
                                                  a.parent,
                                                  a.itemsControl,
                                                  a.item,
                                                  origin = a.parent.TranslatePoint(a.rect.TopLeft, _owner)
                                              })
                                              .Select(a => new
                                              {
                                                  a.inlineTextBox,
                                                  a.rect,
                                                  a.parent,
                                                  a.itemsControl,
                                                  a.item,
                                                  a.origin,
                                                  originRect = new Rect(a.origin, a.rect.Size)
                                              })
                                              .Select(a => new
                                              {
                                                  a.inlineTextBox,
                                                  a.rect,
                                                  a.parent,
                                                  a.itemsControl,
                                                  a.item,
                                                  a.origin,
                                                  a.originRect,
                                                  label = (PseudoDeviceSignalListLabel)a.inlineTextBox.DataContext
                                              })
                                              .Where(a => dragRect.IntersectsWith(a.originRect) &&
                                                          a.label.LabelIndex == _originLabel.LabelIndex)
                                              .Select(a => Tuple.Create<PseudoDeviceSignalListLabel, PseudoDeviceSignalListItem, Rect>(a.label, a.item, a.originRect));

                // The query is lazy, so removing the old marks here happens before ToArray
                // evaluates the new set.
                this.UnfocusLabelsInDragRect();

                _labelsInDragRect = labelsInDragRect.ToArray();

                foreach (var labelInDragRect in _labelsInDragRect)
                {
                    labelInDragRect.Item1.IsFocused = true;
                }
            }

            /// <summary>
            /// The origin label keeps its mark while the others are unmarked.
            /// </summary>
            private void UnfocusLabelsInDragRect()
            {
                if (_labelsInDragRect != null)
                {
                    foreach (var labelInDragRect in _labelsInDragRect)
                    {
                        if (labelInDragRect.Item1 != _originLabel)
                        {
                            labelInDragRect.Item1.IsFocused = false;
                        }
                    }
                    _labelsInDragRect = null;
                }
            }

            /// <summary>
            /// Marks labels of the origin's category that lie beyond the rectangle in the drag
            /// direction and whose horizontal span fits inside it, with 4 pixels of tolerance on
            /// each side; a label from 102 to 198 fits a rectangle from 100 to 200. Dragging down,
            /// a label must start below the rectangle's bottom; dragging up, it must end above the
            /// origin label's top.
            /// </summary>
            private void HighlightLabels(Rect dragRect)
            {
                // Highlight only in vertical direction
                if (_isHorizontal)
                {
                    return;
                }

                var xTolerance = 4;
                var highlightLabels = new List<Tuple<PseudoDeviceSignalListLabel, PseudoDeviceSignalListItem>>();

                foreach (var inlineTextBox in _allVisibleInlineTextBoxes)
                {
                    var label = (PseudoDeviceSignalListLabel)inlineTextBox.DataContext;
                    if (label.LabelIndex == _originLabel.LabelIndex)
                    {
                        var layoutSlot = LayoutInformation.GetLayoutSlot(inlineTextBox);
                        var parent = (UIElement)inlineTextBox.Parent;
                        var itemsControl = parent.FindVisualParent<ItemsControl>();
                        var item = (PseudoDeviceSignalListItem)itemsControl.DataContext;
                        var origin = parent.TranslatePoint(layoutSlot.TopLeft, _owner);
                        var rect = new Rect(origin, layoutSlot.Size);

                        if (rect.Left + xTolerance >= dragRect.Left && rect.Right - xTolerance <= dragRect.Right)
                        {
                            if ((_isDown && rect.Top > dragRect.Bottom) ||
                                (!_isDown && rect.Bottom < _originLabelRect.Top))
                            {
                                highlightLabels.Add(Tuple.Create(label, item));
                            }
                        }
                    }
                }

                this.UnhighlightLabels();
                _highlightLabels = highlightLabels.ToArray();
                foreach (var highlightLabel in _highlightLabels)
                {
                    highlightLabel.Item1.IsHighlighted = true;
                }
            }

            private void UnhighlightLabels()
            {
                if (_highlightLabels != null)
                {
                    foreach (var labelInDragRect in _highlightLabels)
                    {
                        if (labelInDragRect.Item1 != _originLabel)
                        {
                            labelInDragRect.Item1.IsHighlighted = false;
                        }
                    }
                    _highlightLabels = null;
                }
            }

            /// <summary>
            /// Writes the covered labels, ordered outward from the origin by Left or Top,
            /// descending when the drag went left or up, so the origin label normally comes first
            /// with index 0. The base text is the origin editor's current text, and each label's
            /// position in that order is added to or subtracted from a number in it.
            /// </summary>
            private void UpdateLabels(Boolean handlePrefix)
            {
                if (_labelsInDragRect != null)
                {
                    Boolean countToNegative = false;
                    IEnumerable<Tuple<PseudoDeviceSignalListLabel, PseudoDeviceSignalListItem, Rect>> sortedLabelsInDragRect;

                    if (_isHorizontal)
                    {
                        countToNegative = _dragRect.Left < _originLabelRect.Left;
                        if (countToNegative)
                        {
                            sortedLabelsInDragRect = _labelsInDragRect.OrderByDescending(l => l.Item3.Left);
                        }
                        else
                        {
                            sortedLabelsInDragRect = _labelsInDragRect.OrderBy(l => l.Item3.Left);
                        }
                    }
                    else
                    {
                        countToNegative = _dragRect.Top < _originLabelRect.Top;
                        if (countToNegative)
                        {
                            sortedLabelsInDragRect = _labelsInDragRect.OrderByDescending(l => l.Item3.Top);
                        }
                        else
                        {
                            sortedLabelsInDragRect = _labelsInDragRect.OrderBy(l => l.Item3.Top);
                        }
                    }

                    var baseLabel = _sender.Text;
                    SignalLabelMessage[] messages = null;

                    var labelsAndNumbers = sortedLabelsInDragRect.Select((item, index) => Tuple.Create(item.Item1, item.Item2, index));

                    if (handlePrefix)
                    {
                        // Digits at the end are tried first, so "7 to 9" counts on 9. "Cam 7"
                        // dragged down over three labels gives "Cam 7", "Cam 8" and "Cam 9";
                        // dragged up, it gives "Cam 7", "Cam 6" and "Cam 5". "Ch-3" reads -3 and
                        // counts on to "Ch-2" and "Ch-1".
                        baseLabel = baseLabel.Trim();

                        var matchNumberBack = Regex.Match(baseLabel, @"(-?\d+)$");
                        if (matchNumberBack.Success)
                        {
                            var numberBlock = matchNumberBack.Groups[1].Value;
                            var baseNumber = 0;
                            var overflow = String.Empty;
                            if (!Int32.TryParse(numberBlock, out baseNumber))
                            {
                                // A digit run too long for Int32 counts on its last digit and
                                // keeps the rest as fixed text. "X12345678901" gives
                                // "X12345678902" for the next label, and the tenth label gets
                                // "X123456789010".
                                baseNumber = Int32.Parse(numberBlock.Last().ToString());
                                overflow = numberBlock.Substring(0, numberBlock.Length - 1);
                            }

                            var prefix = baseLabel.Substring(0, baseLabel.Length - numberBlock.Length);

                            messages = labelsAndNumbers
                                                .Select(labelAndNumber => new { labelAndNumber, sign = countToNegative ? -1 : +1 })
                                                .Select(a => new { a.labelAndNumber, a.sign, labelText = $"{prefix}{overflow}{baseNumber + a.sign * a.labelAndNumber.Item3}" })
                                                .Select(a => new SignalLabelMessage(a.labelAndNumber.Item2.Primary.Rsn, a.labelText, a.labelAndNumber.Item1.LabelIndex, _owner._pageItem.Rsn, _owner._view.Rsn))
                                                .ToArray();
                        }
                        else
                        {
                            // A leading number counts the same way, with the rest of the text as
                            // suffix: "12 Studio" gives "13 Studio" for the next label.
                            var matchNumberFront = Regex.Match(baseLabel, @"^(-?\d+)");
                            if (matchNumberFront.Success)
                            {
                                var numberBlock = matchNumberFront.Groups[1].Value;
                                var baseNumber = 0;
                                var overflow = String.Empty;
                                if (!Int32.TryParse(numberBlock, out baseNumber))
                                {
                                    // A leading run too long for Int32 counts on its first digit,
                                    // including the minus sign when present: "98765432101 A" gives
                                    // "108765432101 A" for the next label.
                                    var firstDigitLength = numberBlock.StartsWith("-") ? 2 : 1;
                                    baseNumber = Int32.Parse(numberBlock.Substring(0, firstDigitLength));
                                    overflow = numberBlock.Substring(firstDigitLength);
                                }

                                var suffix = baseLabel.Substring(numberBlock.Length);

                                messages = labelsAndNumbers
                                                    .Select(labelAndNumber => new { labelAndNumber, sign = countToNegative ? -1 : +1 })
                                                    .Select(a => new { a.labelAndNumber, a.sign, labelText = $"{baseNumber + a.sign * a.labelAndNumber.Item3}{overflow}{suffix}" })
                                                    .Select(a => new SignalLabelMessage(a.labelAndNumber.Item2.Primary.Rsn, a.labelText, a.labelAndNumber.Item1.LabelIndex, _owner._pageItem.Rsn, _owner._view.Rsn))
                                                    .ToArray();
                            }
                        }
                    }

                    // Without numbering (Ctrl held), or without a number at either end, every
                    // covered label gets the base text unchanged; the text is untrimmed when Ctrl
                    // is held.
                    if (messages == null)
                    {
                        messages = labelsAndNumbers
                                            .Select(labelAndNumber => new SignalLabelMessage(labelAndNumber.Item2.Primary.Rsn, baseLabel, labelAndNumber.Item1.LabelIndex, _owner._pageItem.Rsn, _owner._view.Rsn))
                                            .ToArray();
                    }

                    // All label messages go out in one dispatch; nothing is sent without a panel
                    // context.
                    _owner._panelContext?.RaiseDispatchRemoteMessage(this, messages);
                }
            }

            /// <summary>
            /// Before a drag starts, a move outside the start area begins it. Once dragging, every
            /// move redraws the rectangle and re-marks the labels, and the move is marked handled.
            /// </summary>
            private void Sender_PreviewMouseMove(Object sender, MouseEventArgs e)
            {
                if (_dragBeginRect != null)
                {
                    var position = e.GetPosition(_owner);

                    if (_isDragging)
                    {
                        DrawDragRect(position);

                        var innerDragRect = _dragRect;
                        // Shrinking the rectangle by 2 on each side keeps labels that only touch
                        // its edge from counting as covered.
                        innerDragRect.Inflate(-2.0, -2.0);
                        FocusLabelsInDragRect(innerDragRect);
                        HighlightLabels(innerDragRect);

                        e.Handled = true;
                    }
                    else if (_dragBeginRect.Value.Contains(position) == false)
                    {
                        BeginDrag(position);
                    }
                }
            }

            private void Application_Deactivated(Object sender, EventArgs e)
            {
                AbortDrag();
            }

            private void Sender_PreviewMouseRightButtonUp(Object sender, MouseButtonEventArgs e)
            {
                AbortDrag();
            }

            private void Sender_PreviewMouseLeftButtonUp(Object sender, MouseButtonEventArgs e)
            {
                // Holding Ctrl copies the text unchanged; otherwise numbers are counted on. A
                // plain click without a drag reaches here too, but then no labels are covered and
                // nothing is sent.
                var handlePrefix = !(Keyboard.Modifiers == ModifierKeys.Control);
                this.UpdateLabels(handlePrefix);

                AbortDrag();
            }
        }

        /// <summary>
        /// Only signals with exactly one of the two layers raise a click; signals with both layers
        /// or neither do nothing.
        /// </summary>
        private void Signal_MouseLeftButtonDown(Object sender, MouseButtonEventArgs e)
        {
            var frameworkElement = sender as FrameworkElement;
            if (frameworkElement != null)
            {
                var item = frameworkElement.DataContext as PseudoDeviceSignalListItem;

                if (item != null)
                {
                    var signal = item.Primary;
                    var type = GetType(signal);
                    if (type == SignalType.Source)
                    {
                        this.RaiseSignalClickMessage(signal.Rsn, false);
                    }
                    else if (type == SignalType.Target)
                    {
                        this.RaiseSignalClickMessage(signal.Rsn, true);
                    }
                }
            }
        }

        /// <summary>
        /// Only rows whose own signal is a target react, and they send that signal with isTarget
        /// false.
        /// </summary>
        private void TriggerItem_MouseLeftButtonDown(Object sender, MouseButtonEventArgs e)
        {
            var frameworkElement = sender as FrameworkElement;
            if (frameworkElement != null)
            {
                var containerItem = frameworkElement.DataContext as PseudoDeviceSignalListItem;
                if (containerItem != null && containerItem.IsPrimaryTarget)
                {
                    this.RaiseSignalClickMessage(containerItem.Primary.Rsn, false);
                }
            }
        }

        /// <summary>
        /// Always sends the cell's own signal as a target.
        /// </summary>
        private void TargetSignal_MouseLeftButtonDown(Object sender, MouseButtonEventArgs e)
        {
            this.HandleSignalClick(sender as FrameworkElement, true, true);
        }

        /// <summary>
        /// On an image, the click position decides. Inside MixedModeButtonGeometry, the click sends
        /// the cell's connected signal as a source; outside it, the click behaves like a target
        /// click on the cell's own signal. Senders that are not images always take the connected
        /// signal path.
        /// </summary>
        private void SourceSignal_MouseLeftButtonDown(Object sender, MouseButtonEventArgs e)
        {
            var image = sender as Image;
            if (image != null)
            {
                var position = e.GetPosition(image);
                var mixedModeHit = MixedModeButtonGeometry.FillContains(position);

                if (mixedModeHit == false)
                {
                    TargetSignal_MouseLeftButtonDown(image, e);
                    return;
                }
            }

            this.HandleSignalClick(sender as FrameworkElement, false, false);
        }

        private StreamGeometry _mixedModeButtonGeometry;

        /// <summary>
        /// A filled, closed shape with corners (0,0), (0,17), (65,17) and (85,0) in the image's
        /// coordinates, built once and then frozen. Its right edge slants: at y 5 it lies near x
        /// 79, so (70, 5) is inside, while at y 10 it lies near x 73, so (84, 10) is outside.
        /// </summary>
        private StreamGeometry MixedModeButtonGeometry
        {
            get
            {
                if (_mixedModeButtonGeometry == null)
                {
                    _mixedModeButtonGeometry = new StreamGeometry();
                    using (var context = _mixedModeButtonGeometry.Open())
                    {
                        context.BeginFigure(new Point(0, 0), true /* is filled */, true /* is closed */);

                        context.LineTo(new Point(0, 17), false /* is stroked */, false /* is smooth join */);
                        context.LineTo(new Point(65, 17), false /* is stroked */, false /* is smooth join */);
                        context.LineTo(new Point(85, 0), false /* is stroked */, false /* is smooth join */);
                    }
                    _mixedModeButtonGeometry.Freeze();
                }

                return _mixedModeButtonGeometry;
            }
        }

        /// <summary>
        /// Sends a SignalRemoveAssignmentMessage for the item's own signal and the view number,
        /// using 0 when there is no view.
        /// </summary>
        private void RemoveAssignmentButton_Click(Object sender, RoutedEventArgs e)
        {
            var frameworkElement = sender as FrameworkElement;
            var containerItem = frameworkElement?.DataContext as PseudoDeviceSignalListItem;
            if (containerItem != null && _panelContext != null)
            {
                var viewRsn = (_view != null) ? _view.Rsn : 0;
                var message = new SignalRemoveAssignmentMessage(containerItem.Primary.Rsn, viewRsn);

                _panelContext.RaiseDispatchRemoteMessage(this, message);
            }
        }

    #endregion

        #region nested

        /// <summary>
        /// Snapshot of the scope values UpdateList used. Equality needs both target sets to be
        /// non-null, so a default instance, like _lastSelection before the first click, equals
        /// nothing. Otherwise the targets are compared element by element with SequenceEqual, and
        /// both source numbers must match.
        /// </summary>
        private struct SelectionState : IEquatable<SelectionState>
        {
            public HashSet<UInt64> SelectedTargets;
            public UInt64 SelectedSource;
            public UInt64 ConnectedSource;

            public Boolean Equals(SelectionState other)
            {
                return this.SelectedTargets != null
                       && other.SelectedTargets != null
                       && this.SelectedTargets.SequenceEqual(other.SelectedTargets)
                       && this.SelectedSource == other.SelectedSource
                       && this.ConnectedSource == other.ConnectedSource;
            }
        }
        #endregion
        #endregion

        private System.Windows.Controls.ContextMenu _labelCategoriesContextMenu;
        private ItemContainerGenerator _rowGenerator;
        /// <summary>
        /// Button whose editor was opened by a click or a key; the editing keys in PreviewKeyDown
        /// clear it when they close that editor.
        /// </summary>
        private Button _currentCellButton;
        private Key _lastPressedKey = Key.None;
        /// <summary>
        /// Set by RaiseSignalClickMessage and cleared by the next UpdateCellFocus.
        /// </summary>
        private Boolean _hasUserConnected = false;
        /// <summary>
        /// Selection recorded by the last UpdateCellFocus that followed a click.
        /// </summary>
        private SelectionState _lastSelection;

        /// <summary>
        /// Keyboard cursor made of list row, position among that row's cells, and label row. Each
        /// move removes the focus mark from the old label, changes the indices inside ShiftCursor,
        /// and marks the label at the new position. Column moves wrap within the row; row moves
        /// skip rows that have no cell at the current column position.
        /// </summary>
        private sealed class NavigationModel
        {
            private readonly ObservableCollectionEx<PseudoDeviceSignalListItem> _items;

            private Int32 _signalRow;
            private Int32 _signalColumn;
            private Int32 _labelRow;

            public NavigationModel(ObservableCollectionEx<PseudoDeviceSignalListItem> items)
            {
                _items = items;
                // This subscription ties the cursor to rebuilds of the shared rows.
                _items.CollectionChanged += Items_CollectionChanged;

                _signalRow = 0;
                _signalColumn = 0;
                _labelRow = 0;
            }

            public event EventHandler SignalRowChanged;
            public event EventHandler SignalColumnChanged;

            public Int32 SignalRow => _signalRow;
            public Int32 SignalColumn => _signalColumn;
            public Int32 LabelRow => _labelRow;

            /// <summary>
            /// At the first cell it wraps to the row's last cell, so a row with 4 cells goes from 0
            /// to 3. The column event is raised even when the position did not change, as with a
            /// single cell. With no rows, the column becomes -1 and no label is marked.
            /// </summary>
            public void ColumnLeft()
            {
                this.RemoveCellFocus();

                if (_signalColumn == 0)
                {
                    ShiftCursor(() => _signalColumn = this.GetSignalColumns() - 1);
                }
                else
                {
                    ShiftCursor(() => _signalColumn--);
                }
                SignalColumnChanged?.Invoke(this, EventArgs.Empty);
            }

            /// <summary>
            /// At the last cell it wraps back to 0, and the column event is raised in either case.
            /// </summary>
            public void ColumnRight()
            {
                this.RemoveCellFocus();

                if (_signalColumn == this.GetSignalColumns() - 1)
                {
                    ShiftCursor(() => _signalColumn = 0);
                }
                else
                {
                    ShiftCursor(() => _signalColumn++);
                }
                SignalColumnChanged?.Invoke(this, EventArgs.Empty);
            }

            /// <summary>
            /// Moves within the label rows of the current cell. From the first label it goes to the
            /// nearest suitable row above and lands on its last label. Only a real change of row
            /// raises SignalRowChanged, and no column event is raised.
            /// </summary>
            public void RowUp()
            {
                this.RemoveCellFocus();

                if (_labelRow == 0)
                {
                    var currentRow = _signalRow;
                    var newRow = this.MoveSignalRowUp();
                    ShiftCursor(() => {
                        _signalRow = newRow;
                        _labelRow = this.GetLabelRows() - 1;
                    });

                    if (currentRow != newRow)
                    {
                        SignalRowChanged?.Invoke(this, EventArgs.Empty);
                    }
                }
                else
                {
                    ShiftCursor(() => _labelRow--);
                }
            }

            /// <summary>
            /// Mirror of RowUp: from the last label it goes to the next suitable row below and
            /// lands on its first label.
            /// </summary>
            public void RowDown()
            {
                this.RemoveCellFocus();

                if (_labelRow == this.GetLabelRows() - 1)
                {
                    var currentRow = _signalRow;
                    var newRow = this.MoveSignalRowDown();
                    ShiftCursor(() => {
                        _signalRow = newRow;
                        _labelRow = 0;
                    });

                    if (currentRow != newRow)
                    {
                        SignalRowChanged?.Invoke(this, EventArgs.Empty);
                    }
                }
                else
                {
                    ShiftCursor(() => _labelRow++);
                }
            }

            /// <summary>
            /// Checks each index against the row count, the given row's cell count and the label
            /// count before moving.
            /// </summary>
            public void SetCursorTo(Int32 signalRow, Int32 signalColumn, Int32 labelRow)
            {
                this.RemoveCellFocus();

                Contract.ArgumentWithinRange(signalRow, 0, GetSignalRows() - 1, "signalRow");
                Contract.ArgumentWithinRange(signalColumn, 0, this.GetSignalColumns(signalRow) - 1, "signalColumn");
                Contract.ArgumentWithinRange(labelRow, 0, this.GetLabelRows() - 1, "labelRow");

                ShiftCursor(() => {
                    _signalRow = signalRow;
                    _signalColumn = signalColumn;
                    _labelRow = labelRow;
                });
            }

            public override String ToString()
            {
                return $"[{_signalRow}, {_signalColumn}, {_labelRow}]";
            }

            private void ShiftCursor(Action shiftAction)
            {
                shiftAction();
                this.SetCellFocus();
            }

            private Int32 GetSignalRows()
            {
                return _items.Count;
            }

            /// <summary>
            /// All rows have the same label count (see CollectLabels), so row 0 answers for every
            /// row; the result is 0 when there are no rows.
            /// </summary>
            private Int32 GetLabelRows()
            {
                if (_items.Count > 0 && _items[0].EditableLabels != null)
                {
                    return _items[0].EditableLabels.Length;
                }

                return 0;
            }

            /// <summary>
            /// Uses the current row. SetCursorTo needs the row it is about to move to, so it uses
            /// the overload below.
            /// </summary>
            private Int32 GetSignalColumns()
            {
                if (_items.Count > 0)
                {
                    return _items[_signalRow].BoundItemsCount;
                }

                return 0;
            }

            private Int32 GetSignalColumns(Int32 signalRow)
            {
                if (_items.Count > 0)
                {
                    return _items[signalRow].BoundItemsCount;
                }

                return 0;
            }

            /// <summary>
            /// Searches upward from the row above the cursor for a row with a cell at the current
            /// position. When none is found, or the cursor is on row 0, it wraps and searches from
            /// the last row down to just above the cursor; if that also fails, the cursor stays.
            /// Example: five rows, cursor on row 1 at position 2, and only row 3 has three cells.
            /// Row 0 fails, so the wrap checks 4, then 3, and returns 3. A single row always gives
            /// 0.
            /// </summary>
            private Int32 MoveSignalRowUp()
            {
                var lastRow = this.GetSignalRows();
                if (lastRow == 1)
                {
                    return 0;
                }

                var nextRow = _signalRow;
                var columnIndex = _signalColumn;

                Func<Int32, Int32, Int32> findDependendSignal = (right, left) => {
                    for (var index = right; index > left; index--)
                    {
                        if (this.HasDependentSignal(index, columnIndex))
                        {
                            return index;
                        }
                    }
                    return left;
                };

                if (nextRow == 0)
                {
                    nextRow = findDependendSignal(lastRow - 1, nextRow);
                }
                else
                {
                    var @return = findDependendSignal(nextRow - 1, -1);
                    if (@return != -1)
                    {
                        nextRow = @return;
                    }
                    else
                    {
                        nextRow = findDependendSignal(lastRow - 1, nextRow);
                    }
                }
                return nextRow;
            }

            /// <summary>
            /// Searches downward from the row below the cursor, then wraps from row 0 up to just
            /// before the cursor, and stays when nothing qualifies. Example: four rows, cursor on
            /// row 2 at position 1, and rows 0 and 2 have two cells. Row 3 fails and the search
            /// returns 4, so the wrap runs and finds row 0.
            /// </summary>
            private Int32 MoveSignalRowDown()
            {
                var lastRow = this.GetSignalRows();
                if (lastRow == 1)
                {
                    return 0;
                }

                var nextRow = _signalRow;
                var columnIndex = _signalColumn;

                Func<Int32, Int32, Int32> findDependendSignal = (left, right) => {
                    for (var index = left; index < right; index++)
                    {
                        if (this.HasDependentSignal(index, columnIndex))
                        {
                            return index;
                        }
                    }
                    return right;
                };

                var @return = findDependendSignal(nextRow + 1, lastRow);
                if (@return != lastRow)
                {
                    return @return;
                }

                return findDependendSignal(0, nextRow);
            }

            /// <summary>
            /// True when the row has more cells than the position, so position 1 needs at least two
            /// cells.
            /// </summary>
            private Boolean HasDependentSignal(Int32 signalIndex, Int32 columnIndex)
            {
                return _items.Count > 0 && _items[signalIndex].BoundItemsCount > columnIndex;
            }

            /// <summary>
            /// Marks a label only when all three indices fit the current rows and the chosen cell
            /// has enough labels.
            /// </summary>
            private void SetCellFocus()
            {
                if (_signalRow >= 0 && _signalRow <= this.GetSignalRows() - 1 && _signalColumn >= 0 && _signalColumn <= this.GetSignalColumns(_signalRow) - 1 && _labelRow >= 0 &&
                    _labelRow <= this.GetLabelRows() - 1)
                {
                    var labels = _items[_signalRow].BoundItems.ElementAt(_signalColumn).EditableLabels;
                    if (labels.Length > _labelRow)
                    {
                        labels[_labelRow].IsFocused = true;
                    }
                }
            }

            /// <summary>
            /// Only row and column are range-checked here; the label index is checked against the
            /// cell's own label array.
            /// </summary>
            public void RemoveCellFocus()
            {
                if (_signalRow < 0 || _signalRow > this.GetSignalRows() - 1 || _signalColumn < 0 || _signalColumn > this.GetSignalColumns(_signalRow) - 1)
                {
                    return;
                }

                var labels = _items[_signalRow].BoundItems.ElementAt(_signalColumn).EditableLabels;
                if (labels.Length > _labelRow)
                {
                    labels[_labelRow].IsFocused = false;
                }
            }

            /// <summary>
            /// In FillList, the Clear leaves an empty list and the indices untouched; the additions
            /// after it move the cursor to [0, 0, 0] and mark that label. No row or column event is
            /// raised, so the scroll handlers do not run.
            /// </summary>
            private void Items_CollectionChanged(Object sender, NotifyCollectionChangedEventArgs e)
            {
                if (_items.Any())
                {
                    ShiftCursor(() => {
                        _signalRow = 0;
                        _signalColumn = 0;
                        _labelRow = 0;
                    });
                    // The cursor is reset on every non-empty change, so its indices always fit
                    // the current rows.
                }
            }
        }
    }
}
