/*
 * Models a matrix whose columns are the Targets signals and whose rows are the Sources signals.
 * Update rebuilds one confirmed item per target and places it on the row of the source that target
 * refers to. Pending items are cells added through AddPendingItem(int, int) in coordination with
 * ParentShuffle. When a confirmed item lands on a pending cell, ParentShuffle is asked to remove
 * the pending items of that column. ParentShuffle must be set before any path that dereferences
 * it, and cell brushes are cached by color.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using static vsmPanel.Dom.ShuffleViewPageItem;
using vsmPanel.Lib.Drawing;

namespace vsmPanel.Presentation.Controls
{
    public partial class MatrixViewModel : ObservableObject, IMatrixViewModel
    {
        /// <summary>
        /// The toolkit generates an IsExpanded property from this field; because the constructor
        /// assigns the field directly, no change is announced at startup.
        /// </summary>
        [ObservableProperty]
        private bool _isExpanded;

        private readonly List<MatrixItemViewModel> _pending;
        private readonly List<MatrixItemViewModel> _confirmed;

        /// <summary>
        /// Brush cache keyed by the color's Rgb value, so repeated lookups of one color reuse a
        /// single brush.
        /// </summary>
        private readonly Dictionary<long, System.Windows.Media.Brush> _brushes = new Dictionary<long, System.Windows.Media.Brush>();

        public MatrixViewModel()
        {
            _pending = new List<MatrixItemViewModel>();
            _confirmed = new List<MatrixItemViewModel>();

            _isExpanded = true;
        }

        public int SourceCount => Sources?.Signals?.Count ?? 0;

        public int CountColumn => Targets?.Signals?.Count ?? 0;

        public string? SourceName => Sources?.Name;

        public IEnumerable<string?>? SourceLabels => Sources?.Signals?.Select(s => s.Label);

        public IReadOnlyList<IMatrixItemViewModel> PendingItemList => _pending;

        public IReadOnlyList<IMatrixItemViewModel> ConfirmedItemList => _confirmed;

        public SignalGroup? Sources { get; private set; }

        public SignalGroup? Targets { get; private set; }

        public ShuffleViewModel? ParentShuffle { get; set; }

        /// <summary>
        /// The returned item reports IsValid only when a new pending cell was accepted. A cell that
        /// is already confirmed or already pending, or an x or y beyond the signal lists, returns
        /// an item that stays invalid.
        /// </summary>
        public IMatrixItemViewModel AddPendingItem(int x, int y)
        {
            var result = new MatrixItemViewModel
            {
                Parent = this
            };

            result.SetPosition(x, y);

            // A confirmed connection on this cell makes the request clear the pending items of
            // this column instead of adding one.
            if (_confirmed.Any(i => i.X == x && i.Y == y))
            {
                ParentShuffle!.RemoveColumnSimilarPendingItem(result);
                return result;
            }

            if (_pending.Any(i => i.X == x && i.Y == y))
            {
                return result;
            }

            Signal? targetSignal = null;
            if (Targets != null &&
                Targets.Signals != null &&
                Targets.Signals.Count > x)
            {
                targetSignal = Targets.Signals[x];
            }

            Signal? sourceSignal = null;
            if (Sources != null &&
                Sources.Signals != null &&
                Sources.Signals.Count > y)
            {
                sourceSignal = Sources.Signals[y];
            }

            if (targetSignal != null && sourceSignal != null)
            {
                // The item is handed to ParentShuffle before its state and validity are set.
                ParentShuffle!.ChangePendingItemLocate(this, result);
                result.State = SignalState.Pending;
                result.ConfirmValid();
            }

            return result;
        }

        public Tuple<IMatrixItemViewModel?, IMatrixItemViewModel?>? GetConfirmedPendingPair(int x)
        {
            // x is checked against list lengths, not against the column count. With 5 confirmed
            // items and 1 pending item, x = 4 passes and x = 5 returns null.
            if (x < 0 || (x >= _confirmed.Count && x >= _pending.Count))
            {
                return null;
            }

            // Either half of the pair can be null when its list has no item in column x.
            var confirmedItem = _confirmed.FirstOrDefault(ic => ComparerOnlyColumnMatrixItem.MatchColumns(ic, x));
            var pendingItem = _pending.FirstOrDefault(ip => ComparerOnlyColumnMatrixItem.MatchColumns(ip, x));

            return new Tuple<IMatrixItemViewModel?, IMatrixItemViewModel?>(confirmedItem, pendingItem);
        }

        /// <summary>
        /// Replacing the groups rebuilds the confirmed items at once; pending items are left as
        /// they are.
        /// </summary>
        public void SetModel(SignalGroup? sources, SignalGroup? targets)
        {
            Sources = sources;
            Targets = targets;
            Update();
        }

        public void Update()
        {
            // Confirmed items are discarded and recreated, so references to earlier ones no longer
            // reflect the list.
            _confirmed.Clear();

            if (Targets != null)
            {
                int? x = null;
                foreach (var currentSignal in Targets.Signals)
                {
                    // x counts up from 0 in target order, so it equals the target's index.
                    x = x == null ? 0 : x + 1;
                    var y = ToLocalSourceIndex(currentSignal?.Source);

                    var item = new MatrixItemViewModel
                    {
                        Parent = this
                    };
                    item.SetPosition(x, y);
                    // A target without a source has no state, so its item stays invalid.
                    item.State = currentSignal?.Source?.State;
                    item.ConfirmValid();
                    _confirmed.Add(item);

                    if (_pending.Any(i => i.X == item.X && i.Y == item.Y))
                    {
                        ParentShuffle!.RemoveColumnSimilarPendingItem(item);
                    }
                }
            }

            OnPropertyChanged(nameof(ConfirmedItemList));
        }

        /// <summary>
        /// Refreshes position and state on the existing confirmed items instead of replacing them.
        /// Indexing _confirmed[x] requires at least as many confirmed items as target signals, as
        /// Update leaves them for the same targets.
        /// </summary>
        public void UpdateItems()
        {
            if (Targets != null && Targets.Signals != null)
            {
                int? x = null;
                foreach (var currentSignal in Targets.Signals)
                {
                    x = x == null ? 0 : x + 1;
                    var y = ToLocalSourceIndex(currentSignal?.Source);

                    var item = _confirmed[x.Value];
                    item.SetPosition(x, y);
                    item.State = currentSignal?.Source?.State;
                    item.ConfirmValid();

                    if (_pending.Any(i => i.X == item.X && i.Y == item.Y))
                    {
                        ParentShuffle!.RemoveColumnSimilarPendingItem(item);
                    }
                }
            }

            OnPropertyChanged(nameof(ConfirmedItemList));
        }

        /// <summary>
        /// Adds the item with no duplicate check and without announcing PendingItemList.
        /// </summary>
        public void AddPendingItem(MatrixItemViewModel item)
        {
            _pending.Add(item);
        }

        public bool RemovePendingItem(MatrixItemViewModel item)
        {
            // Removal is by reference, since MatrixItemViewModel keeps default equality; the
            // change is announced even when nothing was removed.
            var result = _pending.Remove(item);

            OnPropertyChanged(nameof(PendingItemList));

            return result;
        }

        public void ClearPendingItemList()
        {
            _pending.Clear();

            OnPropertyChanged(nameof(PendingItemList));
        }

        private int? ToLocalSourceIndex(SignalSource? sourceRef)
        {
            if (Sources == null || sourceRef == null)
            {
                return null;
            }

            return ToLocalSourceIndex(sourceRef.Value.Group, sourceRef.Value.Identifier);
        }

        private int? ToLocalSourceIndex(Signal? sourceRef)
        {
            if (Sources == null || sourceRef == null)
            {
                return null;
            }

            return ToLocalSourceIndex(sourceRef.Parent.Rsn, sourceRef.Identifier);
        }

        /// <summary>
        /// Scans linearly for the first source whose identifier and parent Rsn both match. When
        /// none does it returns null, which leaves the confirmed item without a row.
        /// </summary>
        private int? ToLocalSourceIndex(ulong group, long identifier)
        {
            if (Sources == null)
            {
                return null;
            }

            for (var i = 0; i < Sources.Signals.Count; i++)
            {
                if (Sources.Signals[i].Identifier == identifier && Sources.Signals[i].Parent.Rsn == group)
                {
                    return i;
                }
            }

            return null;
        }

        private int? ToLocalTargetIndex(int? identifier)
        {
            if (Targets == null || identifier == null)
            {
                return null;
            }

            for (var i = 0; i < Targets.Signals.Count; i++)
            {
                if (Targets.Signals[i].Identifier == identifier.Value)
                {
                    return i;
                }
            }

            return null;
        }

        public System.Windows.Media.Brush GetBrushByState(SignalState state)
        {
            // Looks the state up in the parent shuffle's ColorTable, then takes the brush from the
            // cache.
            return GetOrAddBrush(ParentShuffle!.ColorTable[state]);
        }
        
        private System.Windows.Media.Brush GetOrAddBrush(ColorArgb color)
        {
            if (!_brushes.TryGetValue(color.Rgb, out System.Windows.Media.Brush? result))
            {
                result = _brushes[color.Rgb] = new System.Windows.Media.SolidColorBrush(color.ToColor());
            }

            return result;
        }
    }
}
