/*
 * View model for a shuffle page item. Setting PageItem under a lock rewires event subscriptions
 * and rebuilds the state: one MatrixViewModel per source group against the shared target group, a
 * header view model for the targets, and a first-column width measured from text. All derived
 * properties are then re-announced. Each pending item marks a source/target crossing; Take turns
 * these into signal pairs for ServerProxy, and Undo clears them. Any change on a target signal
 * refreshes the items of every matrix.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using vsmPanel.Dom;
using vsmPanel.PresentationBinding;

namespace vsmPanel.Presentation.Controls;

/// <summary>
/// Shuffle ViewModel.
/// </summary>
public partial class ShuffleViewModel : PageItemViewModel, ITopLeftViewModel, INotifyPropertyChanged, IFooterViewModel
{
    /// <remarks>
    /// Indicator that defines the width of the first column. Since the values of this column size element are regulated. This leads to the need to create such a variable
    /// </remarks>
    [ObservableProperty]
    private double _firstColumnWidth;
    /// <summary>
    /// Take sends its pairs here; the view assigns a panel context when this is a
    /// RemoteServerShuffle.
    /// </summary>
    [ObservableProperty]
    private IServerShuffle<ShuffleViewPageItem.Signal, ShuffleViewPageItem.Signal> _serverProxy;
    /// <summary>
    /// When null, new matrices keep their own expansion state; true or false is applied to every
    /// matrix built in Update.
    /// </summary>
    [ObservableProperty]
    private bool? _allExpanded;

    /// <summary>
    /// Null when no page item is set, and briefly during Update, so members check it for null.
    /// </summary>
    private List<MatrixViewModel> _sourcesMatrix;
    private ShuffleViewPageItem _pageItem;
    private HeaderViewModel _headerViewModel;
    private readonly Typeface _typeface = new Typeface("Arial");
    /// <summary>
    /// Serialises page item replacement with the page item and target signal handlers that iterate
    /// _sourcesMatrix.
    /// </summary>
    private readonly object _lockPageItemChange = new object();

    public ShuffleViewModel()
    {
        _sourcesMatrix = [];
        AllExpanded = null;
    }

    public IReadOnlyList<ShuffleViewPageItem.SignalGroup> Sources => PageItem?.Sources;

    public ShuffleViewPageItem.SignalGroup Targets => PageItem?.Targets;

    /// <summary>
    /// Falls back to the default table while no page item is set.
    /// </summary>
    public ShuffleViewPageItem.SignalStateColorTable ColorTable => PageItem?.ColorTable ?? ShuffleViewPageItem.SignalStateColorTable.Default;

    public IShuffleHeaderViewModel HeaderContext => _headerViewModel;

    public IReadOnlyList<IMatrixViewModel> SourcesMatrix => _sourcesMatrix;

    public override PageItem PageItemModel => _pageItem;

    public ShuffleViewPageItem PageItem
    {
        get => _pageItem;
        set
        {
            lock (_lockPageItemChange)
            {
                // The old item's handlers are removed before replacing it, so it can no longer
                // rebuild this model.
                if (_pageItem is not null)
                {
                    _pageItem.PropertyChanged -= _pageItem_PropertyChanged;
                    DetachEventsForTargetSignals();
                }

                _pageItem = value;
                Update();

                if (_pageItem is not null)
                {
                    _pageItem.PropertyChanged += _pageItem_PropertyChanged;
                }
            }
        }
    }

    /// <summary>
    /// False when there are no matrices.
    /// </summary>
    public bool IsPendingChanges => _sourcesMatrix?.Any(m => m.PendingItemList.Count > 0) == true;

    public int TargetCount => Targets?.Signals?.Count ?? 0;

    public string TargetsName => Targets?.Name;

    private void Update()
    {
        // With a null page item the matrix list stays null and the header has no targets.
        _sourcesMatrix?.Clear();
        _sourcesMatrix = null;
        _headerViewModel = new HeaderViewModel();

        if (_pageItem is not null)
        {
            // Removing a handler that is not attached has no effect, so detaching again here keeps
            // repeated Updates from stacking subscriptions.
            DetachEventsForTargetSignals();

            _headerViewModel.Targets = _pageItem.Targets;
            _sourcesMatrix = [];

            foreach (var sourceSignalGroup in _pageItem.Sources)
            {
                var matrixViewModel = new MatrixViewModel();
                matrixViewModel.ParentShuffle = this;
                matrixViewModel.SetModel(sourceSignalGroup, _pageItem.Targets);
                _sourcesMatrix.Add(matrixViewModel);

                if (AllExpanded.HasValue)
                {
                    matrixViewModel.IsExpanded = AllExpanded.Value;
                }
            }

            DetermineFirstColumnWidth();
            AttachEventsForTargetSignals();
        }

        // Raised even with no page item, so bindings see the cleared values.
        Raise();
    }

    private void Raise()
    {
        OnPropertyChanged(nameof(HeaderContext));
        OnPropertyChanged(nameof(SourcesMatrix));
        OnPropertyChanged(nameof(MaxModelHeight));
        OnPropertyChanged(nameof(MaxModelWidth));
        OnPropertyChanged(nameof(Sources));
        OnPropertyChanged(nameof(Targets));
        OnPropertyChanged(nameof(TargetCount));
        OnPropertyChanged(nameof(TargetsName));
        OnPropertyChanged(nameof(ColorTable));
    }

    private void DetachEventsForTargetSignals()
    {
        foreach (var signal in _pageItem.Targets.Signals)
        {
            signal.PropertyChanged -= TargetSignal_PropertyChanged;
        }
    }

    private void AttachEventsForTargetSignals()
    {
        foreach (var signal in _pageItem.Targets.Signals)
        {
            signal.PropertyChanged += TargetSignal_PropertyChanged;
        }
    }

    private void TargetSignal_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        lock (_lockPageItemChange)
        {
            foreach (var m in _sourcesMatrix)
            {
                m.UpdateItems();
            }
        }
    }

    private void _pageItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        lock (_lockPageItemChange)
        {
            // A Position change only re-announces the maximum sizes, which the view turns into a
            // remeasure.
            if (e.PropertyName == nameof(PageItem.Position))
            {
                OnPropertyChanged(nameof(MaxModelHeight));
                OnPropertyChanged(nameof(MaxModelWidth));
            }

            // A change named PageItem rebuilds all matrices and subscriptions.
            if (e.PropertyName == nameof(PageItem))
            {
                Update();
            }
        }
    }

    public static ShuffleViewPageItem CreateDebugData()
    {
        var proxy = new ShufflePageItemProxy(null, null);

        proxy.GenerateDebugData();

        return proxy;
    }

    public void AddMatrix(MatrixViewModel matrix)
    {
        if (matrix is not null && !_sourcesMatrix.Contains(matrix))
        {
            _sourcesMatrix.Add(matrix);
        }
    }

    public void ChangePendingItemLocate(MatrixViewModel sender, MatrixItemViewModel next)
    {
        if (next is null)
        {
            return;
        }

        // A pending item in the same column is removed before the new one is added; only the first
        // matrix found with a match loses its item.
        RemoveColumnSimilarPendingItem(next);
        sender.AddPendingItem(next);

        OnPropertyChanged(nameof(IsPendingChanges));
    }

    public void RemoveColumnSimilarPendingItem(MatrixItemViewModel next)
    {
        foreach (var matrix in _sourcesMatrix)
        {
            var pendingItem = matrix.PendingItemList.FirstOrDefault(i => ComparerOnlyColumnMatrixItem.MatchColumns(i, next));

            if (pendingItem is not null)
            {
                matrix.RemovePendingItem(pendingItem as MatrixItemViewModel);
                OnPropertyChanged(nameof(IsPendingChanges));
                break;
            }
        }
    }

    /// <summary>
    /// Returns false only when there are no matrices; Collapse follows the same rule.
    /// </summary>
    public bool Expand()
    {
        if (SourcesMatrix is null)
        {
            return false;
        }

        foreach (var matrix in SourcesMatrix)
        {
            if (!matrix.IsExpanded)
            {
                matrix.IsExpanded = true;
            }
        }

        return true;
    }

    public bool Collapse()
    {
        if (SourcesMatrix is null)
        {
            return false;
        }

        foreach (var matrix in SourcesMatrix)
        {
            if (matrix.IsExpanded)
            {
                matrix.IsExpanded = false;
            }
        }

        return true;
    }

    public void Take()
    {
        if (_sourcesMatrix is null)
        {
            return;
        }

        var signals = new List<Tuple<ShuffleViewPageItem.Signal, ShuffleViewPageItem.Signal>>();

        // Matrix i is paired with Sources[i], which relies on Update having built the matrices in
        // source order.
        for (int i = 0; i < _sourcesMatrix.Count; i++)
        {
            var matrix = _sourcesMatrix[i];
            var signalGroup = Sources[i];

            foreach (var matrixItem in matrix.PendingItemList)
            {
                if (Sources is not null && Targets is not null)
                {
                    // X indexes the target signals and Y the group's signals: X=2, Y=0 gives
                    // (group.Signals[0], Targets.Signals[2]).
                    if (matrixItem.Y is not null && matrixItem.X is not null)
                    {
                        var target = Targets.Signals[matrixItem.X.Value];
                        var source = signalGroup.Signals[matrixItem.Y.Value];

                        signals.Add(new(source, target));
                    }
                }
            }
        }

        // The array is sent even when empty. Pending items are not cleared here.
        ServerProxy?.Take([.. signals]);
    }

    public void Undo()
    {
        if (_sourcesMatrix is null)
        {
            return;
        }

        foreach (var matrix in _sourcesMatrix)
        {
            matrix.ClearPendingItemList();
        }
    }

    /// <summary>
    /// Every header, group and signal label is measured in Arial at size 12. The widest width is
    /// truncated and 1 is added, so 87.6 becomes 88. That value then goes through
    /// HeaderViewModel.GetMinColumWidthOrValue.
    /// </summary>
    private void DetermineFirstColumnWidth()
    {
        var testList = new List<string> { Targets.Name };

        foreach (var source in Sources)
        {
            testList.Add(source.Name);

            foreach (var signal in source.Signals)
            {
                testList.Add(signal.Label);
            }
        }

        var max = (int)GetFormattedTextList([.. testList], 12).Max(ft => ft.Width) + 1;

        FirstColumnWidth = HeaderViewModel.GetMinColumWidthOrValue(max);
    }

    private List<FormattedText> GetFormattedTextList(string[] text, int size, TextAlignment alignment = TextAlignment.Right)
    {
        var formattedTextList = new List<FormattedText>();

        foreach (var line in text)
        {
            // A null label is replaced with placeholder text, because FormattedText rejects null.
            // Pixels per dip come from the application's main window, so a main window must exist.
            var formattedText = new FormattedText(
                line ?? "null_label",
                System.Globalization.CultureInfo.InvariantCulture,
                FlowDirection.LeftToRight,
                _typeface,
                size,
                Foreground,
                VisualTreeHelper.GetDpi(App.Current.MainWindow).PixelsPerDip)
            {
                TextAlignment = alignment
            };

            formattedTextList.Add(formattedText);
        }

        return formattedTextList;
    }
}

/// <summary>
/// Holds a title and its subtitles; the list starts empty rather than null.
/// </summary>
public class TitleWidth<T>
{
    public TitleWidth()
    {
        SubtitleList = new List<T>();
    }

    public T Title { get; set; }

    public List<T> SubtitleList { get; set; }
}
