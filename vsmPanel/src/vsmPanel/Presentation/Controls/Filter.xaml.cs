/*
 * Filters the page items associated with the current page item by the text typed into the box, and
 * keeps a saved list of terms for each page item. Text changes restart a short timer, and its tick
 * applies or removes the filter on every associated IFilterable. The saved terms live in
 * UserSettings.Instance.FilterExpressions under the page item's Rsn. They are loaded on Loaded and
 * written back on add, remove and Unloaded. Both the term list and the favourites start with a
 * NullFilterTermItem filler, and the text box, combo box and favourites tab control each update
 * the other two when their selection or text changes.
 */
namespace vsmPanel.Presentation.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Threading;
    using CommunityToolkit.Mvvm.ComponentModel;
    using Data;
    using Dom;
    using Lib.Controls.Wpf;
    using Lib.Extensions;
    using PresentationBinding;
    using vsmPanel.Services;

    /// <summary>
    /// A <see cref="UserControl"/> allowing text filtering of a panel.
    /// </summary>
    public partial class Filter : UserControl
    {
        /// <summary>
        /// Max number of favorite filter terms.
        /// </summary>
        private const int MaxFilterTermFavorites = 6;

        private readonly bool caseSensitiveFiltering;
        /// <summary>
        /// Saved terms for the current page item; after LoadFilterTerms index 0 is a
        /// NullFilterTermItem, so selecting index 0 in the combo box means no term.
        /// </summary>
        private readonly ObservableCollectionEx<FilterTermItem> filterTermItems = new ObservableCollectionEx<FilterTermItem>();
        /// <summary>
        /// Favourite terms shown by the tab control; this also begins with its own
        /// NullFilterTermItem filler, which counts toward MaxFilterTermFavorites.
        /// </summary>
        private readonly ObservableCollectionEx<FilterTermItem> filterTermFavorites = new ObservableCollectionEx<FilterTermItem>();
        /// <summary>
        /// Fires 100 ms after the last QueueFilter call and stops itself in its tick, so a burst of
        /// keystrokes filters once.
        /// </summary>
        private readonly DispatcherTimerTick filterTimer;
        private readonly List<IFilterable> associatedPageItems = new List<IFilterable>();
        private FilterPageItemProxy pageItem;
        /// <summary>
        /// Key into UserSettings.Instance.FilterExpressions; stays 0 when the data context is not a
        /// FilterPageItemProxy.
        /// </summary>
        private ulong pageItemRsn;

        /// <summary>
        /// Initializes a new instance of the <see cref="Filter"/> class.
        /// </summary>
        public Filter()
        {
            this.InitializeComponent();
            this.filterTimer = new DispatcherTimerTick(this, TimeSpan.FromMilliseconds(100), this.FilterTimer_Tick, DispatcherPriority.Normal, false);

            // Loaded rebuilds the associated items and reloads the terms, and Unloaded saves them;
            // a data context change alone does not reload terms.
            this.Loaded += this.OnLoaded;
            this.Unloaded += this.Filter_Unloaded;
            this.DataContextChanged += this.OnDataContextChanged;
            this.filterTermItems.CollectionChanged += this.FilterTerms_CollectionChanged;
        }

        /// <summary>
        /// Gets the list of filter terms.
        /// </summary>
        public IEnumerable<FilterTermItem> FilterTerms => this.filterTermItems;

        /// <summary>
        /// Gets the list of favorite terms.
        /// </summary>
        public IEnumerable<FilterTermItem> FilterTermFavorites => this.filterTermFavorites;

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.UpdateAssociatedPageItems();
            this.LoadFilterTerms();
            // Selecting the fillers makes the selection handlers clear the text box when it is not
            // already empty, which in turn queues removal of any filter.
            this.filterTermsComboBox.SelectedIndex = 0;
            this.filterTermsTabControl.SelectedIndex = 0;
        }

        private void Filter_Unloaded(object sender, RoutedEventArgs e)
        {
            this.StoreFilterTerms();
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Reset first so that a non-proxy data context does not keep the previous page item's
            // settings key.
            this.pageItemRsn = 0;
            this.pageItem = e.NewValue as FilterPageItemProxy;
            if (this.pageItem != null)
            {
                this.pageItemRsn = this.pageItem.Rsn;
                this.UpdateAssociatedPageItems();
            }
        }

        private void FilterTimer_Tick(object sender, EventArgs e)
        {
            this.FilterItems();
            this.filterTimer.Stop();
        }

        /// <summary>
        /// Keeps the combo box on a sensible item as the list changes. A changed list that carries
        /// neither new nor old items leaves the selection alone.
        /// </summary>
        private void FilterTerms_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null && e.NewItems.Count > 0)
            {
                this.filterTermsComboBox.SelectedItem = e.NewItems[0];
            }
            else if (e.OldItems != null && e.OldItems.Count > 0)
            {
                // Picks the previous neighbour, or the next one when the first entry was removed,
                // clamped to the new end. Example: removing b at index 2 from [filler, a, b, c]
                // leaves count 3 and selects index 1, which is a.
                var index = e.OldStartingIndex;
                var count = this.filterTermItems.Count;
                var selectedIndex = (index > 0) ? index - 1 : index + 1;
                if (selectedIndex >= count)
                {
                    selectedIndex = count - 1;
                }

                this.filterTermsComboBox.SelectedIndex = selectedIndex;
            }
        }

        private void FilterTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // In case-insensitive mode the text is lower-cased for comparison, and text that fails
            // IsVisible becomes empty.
            var filterTerm = this.caseSensitiveFiltering
                ? this.filterTextBox.Text
                : this.filterTextBox.Text.IsVisible() ? this.filterTextBox.Text.ToLowerInvariant() : string.Empty;

            if (filterTerm.IsVisible())
            {
                // Matches the typed text against saved terms and favourites so both selectors
                // follow the text box. The selection handlers only write the text back when it
                // differs ignoring case, so this does not loop.
                var shortcut = (FilterTermItem item) =>
                {
                    return this.caseSensitiveFiltering ? item.FilterTerm == filterTerm : item.FilterTerm.ToLowerInvariant() == filterTerm;
                };

                var match = this.filterTermItems.FirstOrDefault(shortcut);
                if (match != null)
                {
                    this.filterTermsComboBox.SelectedItem = match;
                }

                match = this.filterTermFavorites.FirstOrDefault(shortcut);
                if (match != null)
                {
                    this.filterTermsTabControl.SelectedItem = match;
                }
            }
            else
            {
                // Empty text selects the fillers. The tab control is only reset when it holds a
                // real favourite besides its filler.
                this.filterTermsComboBox.SelectedIndex = 0;

                if (this.filterTermFavorites.Count > 1)
                {
                    this.filterTermsTabControl.SelectedIndex = 0;
                }
            }

            // Runs for every text change, including text set by the selection handlers.
            this.QueueFilter();
        }

        private void AddFilterButton_Click(object sender, RoutedEventArgs e)
        {
            var filterTerm = this.filterTextBox.Text;
            var filterTerms = this.filterTermItems;

            // A term that already exists, ignoring case, is not added. The Add raises
            // CollectionChanged, which selects the new item in the combo box.
            if (filterTerm.IsVisible() && !filterTerms.Any(filterItem => filterTerm.ToLower() == filterItem.FilterTerm.ToLower()))
            {
                var newFilterItem = new FilterTermItem(filterTerm);
                filterTerms.Add(newFilterItem);

                this.StoreFilterTerms();
            }
        }

        private void RemoveFilterButton_Click(object sender, RoutedEventArgs e)
        {
            var filterTerms = this.filterTermItems;
            var filterFavorites = this.filterTermFavorites;

            if (filterTerms.Any())
            {
                // The filler is never removed, so index 0 keeps meaning no term. Removing an item
                // moves the combo selection to a neighbour through FilterTerms_CollectionChanged.
                if (this.filterTermsComboBox.SelectedItem is FilterTermItem targetFilterTerm && targetFilterTerm is not NullFilterTermItem)
                {
                    filterTerms.Remove(targetFilterTerm);

                    if (targetFilterTerm.IsFavorite && filterFavorites.Contains(targetFilterTerm))
                    {
                        filterFavorites.Remove(targetFilterTerm);
                    }

                    this.StoreFilterTerms();
                }
            }
        }

        private void FilterTermsComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.filterTermsComboBox.SelectedItem is FilterTermItem filterTerm)
            {
                // Skips the write when only letter case differs, so the user's own casing is kept.
                if (!this.filterTextBox.Text.ToLower().Equals(filterTerm.FilterTerm.ToLower()))
                {
                    this.filterTextBox.Text = filterTerm.FilterTerm;
                }

                // A count above 1 means at least one real favourite exists besides the filler.
                if (this.filterTermFavorites.Count > 1)
                {
                    if (filterTerm is NullFilterTermItem)
                    {
                        this.filterTermsTabControl.SelectedIndex = 0;
                    }
                    else
                    {
                        this.filterTermsTabControl.SelectedItem = filterTerm;
                    }
                }
            }
        }

        private void FavoriteButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.filterTermsComboBox.SelectedItem is FilterTermItem filterTerm && filterTerm is not NullFilterTermItem)
            {
                var filterFavorites = this.filterTermFavorites;
                if (filterTerm.IsFavorite)
                {
                    filterTerm.IsFavorite = false;

                    filterFavorites.Remove(filterTerm);

                    if (filterFavorites.Any())
                    {
                        // After unfavouriting, the combo box follows whatever the tab control now
                        // shows.
                        this.filterTermsComboBox.SelectedItem = this.filterTermsTabControl.SelectedItem;
                    }
                }
                else
                {
                    filterTerm.IsFavorite = true;

                    // The count includes the filler, so at most five real favourites are kept.
                    // When full, the last one added is dropped. Example: [filler, a, b, c, d, e]
                    // plus f gives [filler, a, b, c, d, f]. Favourite changes are saved only on
                    // the next store.
                    if (filterFavorites.Count == MaxFilterTermFavorites)
                    {
                        var oldFavoriteItem = filterFavorites.Last();
                        oldFavoriteItem.IsFavorite = false;

                        filterFavorites.Remove(oldFavoriteItem);
                    }

                    filterFavorites.Add(filterTerm);
                    this.filterTermsTabControl.SelectedItem = filterTerm;
                    this.filterTermsComboBox.SelectedItem = filterTerm;
                }
            }
        }

        private void FilterTermsTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.filterTermsTabControl.SelectedItem is FilterTermItem filterTerm)
            {
                if (!this.filterTextBox.Text.ToLower().Equals(filterTerm.FilterTerm.ToLower()))
                {
                    this.filterTextBox.Text = filterTerm.FilterTerm;
                }

                // The filler tab maps to the combo box's filler at index 0.
                if (filterTerm is NullFilterTermItem)
                {
                    this.filterTermsComboBox.SelectedIndex = 0;
                }
                else
                {
                    this.filterTermsComboBox.SelectedItem = filterTerm;
                }
            }
        }

        private void FilterTermTabHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A count of 1 means only the filler exists, so clicking a tab header clears the text.
            if (this.filterTermItems.Count == 1)
            {
                this.filterTextBox.Text = this.filterTermItems[0].FilterTerm;
            }
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            // Clears the text and puts both selectors back on their fillers.
            this.filterTextBox.Text = null;
            this.filterTermsComboBox.SelectedIndex = 0;
            this.filterTermsTabControl.SelectedIndex = 0;
        }

        private void LoadFilterTerms()
        {
            // Each collection is cleared and given its filler first; adding the filler selects it
            // through FilterTerms_CollectionChanged.
            this.filterTermItems.Clear();
            this.filterTermItems.Add(new NullFilterTermItem());

            this.filterTermFavorites.Clear();
            this.filterTermFavorites.Add(new NullFilterTermItem());

            if (UserSettings.Instance.FilterExpressions.TryGetValue(this.pageItemRsn, out var filterTermsString))
            {
                // The stored format is "term",flag entries joined by ';'. The quotes are stripped
                // by cutting the first and last character. A term holding ';' will not round-trip
                // and its pieces are skipped.
                var filterTerms = filterTermsString.Split(';')
                    .Where(item => item.IsVisible());
                foreach (var filterTerm in filterTerms)
                {
                    // The last comma splits term from flag, so a comma inside the quoted term
                    // stays in the term. Example: "a,b",1 gives the term "a,b" and the flag 1. An
                    // entry with no comma keeps IsFavorite false.
                    var separator = filterTerm.LastIndexOf(',');
                    var termAndIsFavorite = separator >= 0
                        ? new[] { filterTerm.Substring(0, separator), filterTerm.Substring(separator + 1) }
                        : new[] { filterTerm };

                    var term = termAndIsFavorite[0];
                    if (term.Length < 2 || term[0] != '"' || term[term.Length - 1] != '"')
                    {
                        continue;
                    }

                    // Example: "pump" becomes pump. A stored pair of empty quotes gives an empty
                    // term.
                    var termItem = new FilterTermItem(term.Substring(1, term.Length - 2));
                    this.filterTermItems.Add(termItem);

                    if (termAndIsFavorite.Length > 1)
                    {
                        var isFavorite = termAndIsFavorite[1];
                        // A flag that is not a number is not a favourite. Any value above
                        // zero marks a favourite.
                        termItem.IsFavorite = int.TryParse(isFavorite, out var favoriteFlag) && favoriteFlag > 0;
                        if (termItem.IsFavorite)
                        {
                            this.filterTermFavorites.Add(termItem);
                        }
                    }
                }
            }
        }

        private void StoreFilterTerms()
        {
            var filterTerms = this.filterTermItems;
            // Writes every term except the filler in the format LoadFilterTerms reads. Example:
            // [filler, pump favourite, valve] gives "pump",1;"valve",0. With no terms, an empty
            // string is stored for this key.
            var filterTermsString = string.Join(";",
                filterTerms.Where(item => item is not NullFilterTermItem)
                .Select(item => new { item, stringItem = $"\"{item.FilterTerm}\",{(item.IsFavorite ? 1 : 0)}" })
                .Select(a => a.stringItem));

            UserSettings.Instance.FilterExpressions[this.pageItemRsn] = filterTermsString;
        }

        private void UpdateAssociatedPageItems()
        {
            this.associatedPageItems.Clear();

            if (this.pageItem != null)
            {
                // Keeps only the panel's children whose Rsn is listed in AssociatedPageItems and
                // that implement IFilterable; other children are skipped.
                IList<ulong> associatedPageItemRsns = this.pageItem.AssociatedPageItems;
                var associatedPageItems = this.pageItem.Panel.EnumerateChildren()
                    .Where(pageItem => pageItem != null && associatedPageItemRsns.Contains(pageItem.Rsn))
                    .Select(pageItem => new { pageItem, filtering = pageItem as IFilterable })
                    .Where(a => a.filtering != null)
                    .Select(a => a.filtering);

                this.associatedPageItems.AddRange(associatedPageItems);
            }
        }

        private void QueueFilter()
        {
            // NOTE: Trigger an update to the text filter
            this.filterTimer.Stop();
            this.filterTimer.Start();
        }

        private void FilterItems()
        {
            var filterTerm = this.filterTextBox.Text;
            var associatedPageItems = this.associatedPageItems;

            // Empty text removes the filter from each associated item rather than applying an
            // empty term.
            if (filterTerm.IsVisible())
            {
                var context = new FilterContext(filterTerm, this.caseSensitiveFiltering);

                foreach (var pageItem in associatedPageItems)
                {
                    pageItem.ApplyFilter(context);
                }
            }
            else
            {
                foreach (var pageItem in associatedPageItems)
                {
                    pageItem.RemoveFilter();
                }
            }
        }

        /// <summary>
        /// Filterable named item.
        /// </summary>
        public partial class FilterTermItem : ObservableObject
        {
            /// <summary>
            /// The CommunityToolkit generator turns this field into an IsFavorite property that
            /// raises change notification.
            /// </summary>
            [ObservableProperty]
            private bool _isFavorite;

            /// <summary>
            /// Initializes a new instance of the <see cref="FilterTermItem"/> class.
            /// </summary>
            /// <param name="filterTerm">Filter item term.</param>
            public FilterTermItem(string filterTerm)
            {
                // The term is fixed at construction; two items with equal terms are still
                // different objects to Contains and Remove.
                this.FilterTerm = filterTerm;
            }

            /// <summary>
            /// Gets the term used for filtering.
            /// </summary>
            public string FilterTerm { get; }
        }

        /// <summary>
        /// Filler term item.
        /// </summary>
        public class NullFilterTermItem : FilterTermItem
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="NullFilterTermItem"/> class.
            /// </summary>
            public NullFilterTermItem()
                : base(string.Empty)
            {
            }
        }
    }
}
