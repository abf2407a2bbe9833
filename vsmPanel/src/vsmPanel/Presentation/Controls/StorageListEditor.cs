using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using vsmPanel.Data;
using vsmPanel.Dom;
using vsmPanel.Lib.Controls.Wpf;
using vsmPanel.Lib.Controls.Wpf.Extensions;
using vsmPanel.Lib.Extensions;
using vsmPanel.Presentation.Dialogs;
using vsmPanel.Presentation.State;
using vsmPanel.Remote.Messages;

namespace vsmPanel.Presentation.Controls;

/// <summary>
/// Lets the user manage the JavaHost storages.
/// </summary>
public partial class StorageListEditor
{
    #region Private Fields

    /// <summary>
    /// Holds the actions of the current disc. The same instance is always given to actionListview
    /// as its ItemsSource and refilled in place, so sorting set on its default view survives
    /// refreshes.
    /// </summary>
    private readonly ObservableCollection<ScheduledAction> _actions = new();
    private PanelContext? _panelContext;
    /// <summary>
    /// Delay timer that separates a second single click on a selected label (start rename) from a
    /// double click. Only one timer exists at a time; any new mouse-down stops it.
    /// </summary>
    private DispatcherTimerTick? _labelClickTimer;
    private TreeViewItem? _selectedTreeItem;
    private StorageDisc? _currentStorageDisc;
    private GridViewColumnHeader? _lastHeaderClicked;
    private ListSortDirection _lastDirection;
    /// <summary>
    /// Key for the per-page splitter position in UserSettings. It is 0 when the DataContext is not
    /// a PageItem, so every such editor shares one saved width.
    /// </summary>
    private ulong _pageItemRsn;
    /// <summary>
    /// Node last selected by the user. BuildNodeTree creates new node objects, so this is used to
    /// find the matching node again by Source and reselect it after a rebuild.
    /// </summary>
    private StorageListNode? _stickyItem;

    #endregion Private Fields

    #region Constructors

    /// <summary>
    /// Initializes the control.
    /// </summary>
    public StorageListEditor()
    {
        this.InitializeComponent();

        // All menu items start disabled until a selection exists.
        this.EnableContextMenu(false);

        this.Loaded += this.OnLoaded;
        this.DataContextChanged += this.OnDataContextChanged;
    }

    #endregion Constructors

    #region Public Properties

    /// <summary>
    /// Root of tree contents.
    /// </summary>
    public static readonly DependencyProperty StorageRootProperty = DependencyProperty.Register(
        nameof(StorageRoot),
        typeof(StorageFolder),
        typeof(StorageListEditor),
        new(null, (obj, _) => (obj as StorageListEditor)?.BuildNodeTree()));

    /// <summary>
    /// Root of tree contents.
    /// </summary>
    public StorageFolder StorageRoot
    {
        get => (StorageFolder)this.GetValue(StorageRootProperty);
        set => this.SetValue(StorageRootProperty, value);
    }

    /// <summary>
    /// Indicates whether <see cref="DiscBase"/> may be stored inside the tree.
    /// Defaults to <c>true</c>.
    /// </summary>
    public bool IsDiscCreationAllowed
    {
        get => (bool)this.GetValue(IsDiscCreationAllowedProperty);
        set => this.SetValue(IsDiscCreationAllowedProperty, value);
    }

    /// <summary>
    /// Indicates whether <see cref="DiscBase"/> may be removed from the tree.
    /// Defaults to <c>true</c>.
    /// </summary>
    public bool IsDiscRemovalAllowed
    {
        get => (bool)this.GetValue(IsDiscRemovalAllowedProperty);
        set => this.SetValue(IsDiscRemovalAllowedProperty, value);
    }

    /// <summary>
    /// Indicates whether <see cref="DiscBase"/> may be renamed.
    /// Defaults to <c>true</c>.
    /// </summary>
    public bool IsDiscRenamingAllowed
    {
        get => (bool)this.GetValue(IsDiscRenamingAllowedProperty);
        set => this.SetValue(IsDiscRenamingAllowedProperty, value);
    }

    /// <summary>
    /// Indicates whether folders may be stored inside the tree.
    /// Defaults to <c>true</c>.
    /// </summary>
    public bool IsFolderCreationAllowed
    {
        get => (bool)this.GetValue(IsFolderCreationAllowedProperty);
        set => this.SetValue(IsFolderCreationAllowedProperty, value);
    }

    /// <summary>
    /// Indicates whether folders may be removed from the tree.
    /// Defaults to <c>true</c>.
    /// </summary>
    public bool IsFolderRemovalAllowed
    {
        get => (bool)this.GetValue(IsFolderRemovalAllowedProperty);
        set => this.SetValue(IsFolderRemovalAllowedProperty, value);
    }

    /// <summary>
    /// Indicates whether folders may be renamed.
    /// Defaults to <c>true</c>.
    /// </summary>
    public bool IsFolderRenamingAllowed
    {
        get => (bool)this.GetValue(IsFolderRenamingAllowedProperty);
        set => this.SetValue(IsFolderRenamingAllowedProperty, value);
    }

    /// <summary>
    /// Controls whether load operation is allowed.<br/>
    /// Load allows to supply a storage with contents, that can be, in turn, used by JavaHost.<br/>
    /// Defaults to <c>true</c>.
    /// </summary>
    public bool IsLoadAllowed
    {
        get => (bool)this.GetValue(IsLoadAllowedProperty);
        set => this.SetValue(IsLoadAllowedProperty, value);
    }

    /// <summary>
    /// Controls whether store operation is allowed.
    /// Store allows saving JavaHost's execution results onto the storage.<br/>
    /// Defaults to <c>true</c>.
    /// </summary>
    public bool IsStoreAllowed
    {
        get => (bool)this.GetValue(IsStoreAllowedProperty);
        set => this.SetValue(IsStoreAllowedProperty, value);
    }

    /// <summary>
    /// If <c>true</c> any potentially destructive operation invokes additional confirmation dialog box.<br/>
    /// Defaults to <c>false</c>.
    /// </summary>
    public bool IsConfirmationRequired
    {
        get => (bool)this.GetValue(IsConfirmationRequiredProperty);
        set => this.SetValue(IsConfirmationRequiredProperty, value);
    }

    #endregion Public Properties

    #region Public Fields

    /// <summary>
    /// Backing dependency property. <br/>
    /// See there.
    /// </summary>
    public static readonly DependencyProperty IsDiscCreationAllowedProperty = DependencyProperty.Register(
        nameof(IsDiscCreationAllowed),
        typeof(bool),
        typeof(StorageListEditor),
        new(true, (sender, _) => (sender as StorageListEditor)?.UpdateEnabledState()));

    /// <summary>
    /// Backing dependency property. <br/>
    /// See there.
    /// </summary>
    public static readonly DependencyProperty IsDiscRemovalAllowedProperty = DependencyProperty.Register(
        nameof(IsDiscRemovalAllowed),
        typeof(bool),
        typeof(StorageListEditor),
        new(true, (sender, _) => (sender as StorageListEditor)?.UpdateEnabledState()));

    /// <summary>
    /// Backing dependency property. <br/>
    /// See there.
    /// </summary>
    public static readonly DependencyProperty IsDiscRenamingAllowedProperty = DependencyProperty.Register(
        nameof(IsDiscRenamingAllowed),
        typeof(bool),
        typeof(StorageListEditor),
        new(true, (sender, _) => (sender as StorageListEditor)?.UpdateEnabledState()));

    /// <summary>
    /// Backing dependency property. <br/>
    /// See there.
    /// </summary>
    public static readonly DependencyProperty IsFolderCreationAllowedProperty = DependencyProperty.Register(
        nameof(IsFolderCreationAllowed),
        typeof(bool),
        typeof(StorageListEditor),
        new(true, (sender, _) => (sender as StorageListEditor)?.UpdateEnabledState()));

    /// <summary>
    /// Backing dependency property. <br/>
    /// See there.
    /// </summary>
    public static readonly DependencyProperty IsFolderRemovalAllowedProperty = DependencyProperty.Register(
        nameof(IsFolderRemovalAllowed),
        typeof(bool),
        typeof(StorageListEditor),
        new(true, (sender, _) => (sender as StorageListEditor)?.UpdateEnabledState()));

    /// <summary>
    /// Backing dependency property. <br/>
    /// See there.
    /// </summary>
    public static readonly DependencyProperty IsFolderRenamingAllowedProperty = DependencyProperty.Register(
        nameof(IsFolderRenamingAllowed),
        typeof(bool),
        typeof(StorageListEditor),
        new(true, (sender, _) => (sender as StorageListEditor)?.UpdateEnabledState()));

    /// <summary>
    /// Backing dependency property. <br/>
    /// See there.
    /// </summary>
    public static readonly DependencyProperty IsLoadAllowedProperty = DependencyProperty.Register(
        nameof(IsLoadAllowed),
        typeof(bool),
        typeof(StorageListEditor),
        new(true, (sender, _) => (sender as StorageListEditor)?.UpdateEnabledState()));

    /// <summary>
    /// Backing dependency property. <br/>
    /// See there.
    /// </summary>
    public static readonly DependencyProperty IsStoreAllowedProperty = DependencyProperty.Register(
        nameof(IsStoreAllowed),
        typeof(bool),
        typeof(StorageListEditor),
        new(true, (sender, _) => (sender as StorageListEditor)?.UpdateEnabledState()));

    /// <summary>
    /// Backing dependency property. <br/>
    /// See there.
    /// </summary>
    public static readonly DependencyProperty IsConfirmationRequiredProperty = DependencyProperty.Register(
        nameof(IsConfirmationRequired),
        typeof(bool),
        typeof(StorageListEditor));

    #endregion Public Fields

    #region Internal Properties

    /// <summary>
    /// Root node. <br/>
    /// Can be one of <see cref="StorageRoot"/>'s descendants, or it might be the root node.<br/>
    /// If it's the latter, the returned node is a hidden node(see <see cref="StorageListNode.IsVisible"/>), and it can be used only as an ancestor.
    /// </summary>
    internal StorageListNode? StorageRootNode { get; private set; }

    #endregion Internal Properties

    #region Private Methods

    /// <summary>
    /// Invoked when the control has been loaded and available.
    /// </summary>
    /// <param name="sender">Event Source.</param>
    /// <param name="e">Event params.</param>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        this._panelContext = PanelEvents.RaiseRequestPanelContextEvent(this);
        // Runs after the panel context is fetched. _pageItemRsn must already be set by
        // DataContextChanged for the right width to load.
        this.LoadSavedSettings();
    }

    /// <summary>
    /// Sets <see cref="_pageItemRsn" /> value.
    /// </summary>
    /// <param name="sender">Event Source.</param>
    /// <param name="e">Event params.</param>
    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // A DataContext that is not a PageItem gives 0, the shared settings key.
        this._pageItemRsn = this.DataContext is PageItem pageItem ? pageItem.Rsn : 0;
    }

    /// <summary>
    /// Used to reset mouse cursor.
    /// </summary>
    /// <param name="sender">Event Source.</param>
    /// <param name="e">Event params.</param>
    private void GridSplitter_MouseEnter(object sender, MouseEventArgs e)
    {
        // Setting OverrideCursor affects the whole application. MouseLeave clears it to null.
        Mouse.OverrideCursor = Cursors.SizeWE;
    }

    /// <summary>
    /// Used to reset mouse cursor.
    /// </summary>
    /// <param name="sender">Event Source.</param>
    /// <param name="e">Event params.</param>
    private void GridSplitter_MouseLeave(object sender, MouseEventArgs e)
    {
        Mouse.OverrideCursor = null;
    }

    /// <summary>
    /// Does a simple saving of split grid's position.
    /// </summary>
    /// <param name="sender">Event Source.</param>
    /// <param name="e">Event params.</param>
    private void GridSplitter_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
    {
        this.SaveSettings();
    }

    /// <summary>
    /// Sorts an <see cref="actionListview"/> by clicking any title.
    /// </summary>
    /// <param name="sender">Event Source.</param>
    /// <param name="e">Event params.</param>
    private void ActionListviewColumnHeader_Click(object sender, RoutedEventArgs e)
    {
        if (e.OriginalSource is not GridViewColumnHeader headerClicked ||
            headerClicked.Role == GridViewColumnHeaderRole.Padding)
        {
            return;
        }

        // A new header always starts ascending. Clicking the same header again flips the
        // direction.
        var direction = !ReferenceEquals(headerClicked, this._lastHeaderClicked) ? ListSortDirection.Ascending :
            this._lastDirection == ListSortDirection.Ascending                   ? ListSortDirection.Descending : ListSortDirection.Ascending;

        // Headers are matched against the resource strings that the XAML uses as column headers.
        // Any other header leaves sortBy empty.
        var sortBy = string.Empty;
        if (Equals(headerClicked.Column!.Header, Properties.Resources.StorageObjectIndexLabel))
        {
            sortBy = nameof(ScheduledAction.Number);
        }
        else if (Equals(headerClicked.Column.Header, Properties.Resources.StorageObjectLabel))
        {
            sortBy = nameof(ScheduledAction.Text);
        }

        this.Sort(sortBy, direction);

        if (direction == ListSortDirection.Ascending)
        {
            headerClicked.Column.HeaderTemplate = this.Resources["sortedAscendingColumnHeader"] as DataTemplate;
        }
        else
        {
            headerClicked.Column.HeaderTemplate = this.Resources["sortedDescendingColumnHeader"] as DataTemplate;
        }

        // Only one column shows a sort arrow at a time; the previous column's template is reset.
        if (this._lastHeaderClicked is not null && this._lastHeaderClicked != headerClicked)
        {
            this._lastHeaderClicked.Column.HeaderTemplate = null;
        }

        this._lastHeaderClicked = headerClicked;
        this._lastDirection = direction;
    }

    /// <summary>
    /// Creates a new folder at the selected location, and adds it into the tree.
    /// </summary>
    /// <param name="sender">Event Source.</param>
    /// <param name="e">Event params.</param>
    private void AddFolderMenuItem_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new StorageEntryDialog
        {
            Owner = this.GetParentWindow(),
            EntryName = Properties.Resources.StorageNewFolderName
        };

        if (dialog.ShowDialog() is true)
        {
            this.DispatchCommandMessage((node, _) => new StorageCommandMessage(this._pageItemRsn, node.Source.Rsn)
            {
                Action = StorageCommandMessage.Command.NewFolder,
                Name = dialog.EntryName
            });
        }
    }

    /// <summary>
    /// Creates a new disc at the selected location, and adds it into the tree.
    /// </summary>
    /// <param name="sender">Event Source.</param>
    /// <param name="e">Event params.</param>
    private void AddEntryMenuItem_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new StorageEntryDialog
        {
            Owner = this.GetParentWindow(),
            EntryName = Properties.Resources.StorageNewDiscName
        };

        if (dialog.ShowDialog() is true)
        {
            this.DispatchCommandMessage((node, _) => new StorageCommandMessage(this._pageItemRsn, node.Source.Rsn)
            {
                Action = StorageCommandMessage.Command.NewDisc,
                Name = dialog.EntryName
            });
        }
    }

    /// <summary>
    /// Removes the selected folder(it must be empty)/disc from the tree.
    /// </summary>
    /// <param name="sender">Event Source.</param>
    /// <param name="e">Event params.</param>
    private void RemoveMenuItem_Click(object sender, RoutedEventArgs e)
    {
        if (VsmMessageBox.Show(this.GetParentWindow(), Properties.Resources.ConfirmRemoveStorageObject,
                               Properties.Resources.Confirmation, MessageBoxButton.YesNo, MessageBoxImage.Question,
                               MessageBoxResult.None, WindowStartupLocation.CenterOwner) ==
            MessageBoxResult.Yes)
        {
            this.DispatchCommandMessage((node, parentRsn) => new StorageCommandMessage(this._pageItemRsn, parentRsn)
            {
                Action = StorageCommandMessage.Command.Remove,
                EntryRsn = node.Source.Rsn
            });
        }
    }

    /// <summary>
    /// Renames the selected folder/disc.
    /// </summary>
    /// <param name="sender">Event Source.</param>
    /// <param name="e">Event params.</param>
    private void RenameMenuItem_Click(object sender, RoutedEventArgs e)
    {
        if (this._selectedTreeItem is not null)
        {
            this.InlineEdit(this._selectedTreeItem);
        }
    }


    /// <summary>
    /// Sends load request for a selected disc/contents of a selected folder.
    /// </summary>
    /// <param name="sender">Event Source.</param>
    /// <param name="e">Event params.</param>
    private void LoadMenuItem_Click(object sender, RoutedEventArgs e)
    {
        var proceed = true;
        if (this.IsConfirmationRequired)
        {
            proceed = VsmMessageBox.Show(this.GetParentWindow(), Properties.Resources.GenericConfirmation,
                                         Properties.Resources.Confirmation, MessageBoxButton.YesNo, MessageBoxImage.Question,
                                         MessageBoxResult.None, WindowStartupLocation.CenterOwner) ==
                       MessageBoxResult.Yes;
        }

        if (proceed)
        {
            this.DispatchCommandMessage((node, parentRsn) => new StorageCommandMessage(this._pageItemRsn, parentRsn)
            {
                Action = StorageCommandMessage.Command.Load,
                EntryRsn = node.Source.Rsn
            });
        }
    }

    /// <summary>
    /// Sends store request for disc/contents of a folder at the selected location.
    /// </summary>
    /// <param name="sender">Event Source.</param>
    /// <param name="e">Event params.</param>
    private void StoreMenuItem_Click(object sender, RoutedEventArgs e)
    {
        var proceed = true;
        if (this.IsConfirmationRequired)
        {
            proceed = VsmMessageBox.Show(this.GetParentWindow(), Properties.Resources.GenericConfirmation,
                                         Properties.Resources.Confirmation, MessageBoxButton.YesNo, MessageBoxImage.Question,
                                         MessageBoxResult.None, WindowStartupLocation.CenterOwner) ==
                       MessageBoxResult.Yes;
        }

        if (proceed)
        {
            this.DispatchCommandMessage((node, parentRsn) => new StorageCommandMessage(this._pageItemRsn, parentRsn)
            {
                Action = StorageCommandMessage.Command.Store,
                EntryRsn = node.Source.Rsn
            });
        }
    }

    /// <summary>
    /// Invoked when a tree selection is changed.
    /// </summary>
    /// <param name="sender">Event Source.</param>
    /// <param name="e">Event params.</param>
    private void DiskTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
        this.UpdateEnabledState();
    }

    /// <summary>
    /// Initiates a disc/folder renaming if F2 key is pressed.
    /// </summary>
    /// <param name="sender">Event Source.</param>
    /// <param name="e">Event params.</param>
    private void DiskTree_KeyUp(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.F2 &&
            this._selectedTreeItem is not null &&
            this.IsRenamingAllowed())
        {
            this.InlineEdit(this._selectedTreeItem);
        }
    }

    /// <summary>
    /// Invoked when user selects a storage disc.
    /// </summary>
    /// <param name="sender">Event Source.</param>
    /// <param name="e">Event params.</param>
    private void DiskTree_TreeItemSelected(object sender, RoutedEventArgs e)
    {
        this._selectedTreeItem = e.OriginalSource as TreeViewItem;

        var storageListNode = this.diskTree.SelectedItem as StorageListNode;
        this._stickyItem = storageListNode;

        // Assumes that a disc node's Source is a StorageDisc. The PropertyChanged subscription
        // keeps the actions list in step with the disc.
        if (storageListNode.Kind == StorageObjectKind.Disc)
        {
            this._currentStorageDisc = storageListNode.Source as StorageDisc;
            this._currentStorageDisc.PropertyChanged += this.CurrentStorageDisc_PropertyChanged;

            // The wait cursor is shown only while the actions are not yet loaded. WaitCursor is
            // presumed to clear itself on this dispatcher.
            if (!this._currentStorageDisc.ActionsLoaded)
            {
                WaitCursor.Show(this.Dispatcher);
            }

            this.UpdateActions();
            // Reassigning the same collection each time keeps a single default view, so the sort
            // order stays.
            this.actionListview.ItemsSource = this._actions;
        }
        else
        {
            // A folder selection unsubscribes from the last disc but keeps _currentStorageDisc.
            // UpdateActions may still run for it if Unselected did not fire.
            if (this._currentStorageDisc is not null)
            {
                this._currentStorageDisc.PropertyChanged -= this.CurrentStorageDisc_PropertyChanged;
            }

            this.actionListview.ItemsSource = null;
        }
    }

    /// <summary>
    /// Invoked when user deselects a storage disc.
    /// </summary>
    /// <param name="sender">Event Source.</param>
    /// <param name="e">Event params.</param>
    private void DiskTree_TreeItemUnselected(object sender, RoutedEventArgs e)
    {
        // Clearing the sticky item here means a rebuild after deselection selects nothing.
        this._selectedTreeItem = null;
        this._stickyItem = null;

        if (this._currentStorageDisc is not null)
        {
            this._currentStorageDisc.PropertyChanged -= this.CurrentStorageDisc_PropertyChanged;
        }

        this._currentStorageDisc = null;
    }

    /// <summary>
    /// Sets the item selected as the result of the right button click.
    /// </summary>
    /// <param name="sender">Event Source.</param>
    /// <param name="e">Event params.</param>
    private void DiskTree_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
    {
        // A right click selects the item under the pointer first, so the context menu acts on it
        // and not on the old selection.
        var treeViewItem = (e.OriginalSource as DependencyObject).FindVisualParent<TreeViewItem>();
        if (treeViewItem is not null)
        {
            treeViewItem.IsSelected = true;
        }
    }

    /// <summary>
    /// Initiates a <see cref="diskTree"/> item's label editing if label was clicked twice.
    /// </summary>
    /// <param name="sender">Event Source.</param>
    /// <param name="e">Event params.</param>
    private void DiskTree_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // This handler is wired to PreviewMouseLeftButtonDown, so it runs before the TreeViewItem
        // handles the click itself.
        var fe = e.OriginalSource as FrameworkElement;

        // Any new press cancels a pending rename. A second click within 400 ms (a double click)
        // therefore never starts editing.
        if (this._labelClickTimer is not null)
        {
            this._labelClickTimer.Stop();
            this._labelClickTimer = null;
        }

        // Only a single click on the label TextBlock named "text" counts. Clicks on the expander
        // or blank space do nothing.
        if (fe!.Name != "text" ||
            e.ClickCount is not 1)
        {
            return;
        }

        var treeViewItem = fe.FindVisualParent<TreeViewItem>();
        // The item must already be selected. The first click only selects it; a later click on the
        // selected label starts the rename.
        if (treeViewItem is null ||
            !treeViewItem.IsSelected)
        {
            return;
        }

        // will start editing of a TVI's label
        this._labelClickTimer = new(this, TimeSpan.FromMilliseconds(400), this.LabelClickTimer_Tick)
        {
            Tag = treeViewItem
        };

        // Marking the event handled stops the TreeViewItem from also processing this press.
        e.Handled = true;
    }

    /// <summary>
    /// Initiates a <see cref="diskTree"/> item's label editing.
    /// </summary>
    /// <param name="sender">Event Source.</param>
    /// <param name="e">Event params.</param>
    private void LabelClickTimer_Tick(object? sender, EventArgs e)
    {
        // The rename permission is checked again when the timer fires, because the selection or
        // the flags may have changed during the 400 ms delay.
        if (this._labelClickTimer!.Tag is TreeViewItem treeItem &&
            this.IsRenamingAllowed())
        {
            this.InlineEdit(treeItem);
        }

        this._labelClickTimer.Stop();
        this._labelClickTimer = null;
    }

    /// <summary>
    /// Makes an update of <see cref="actionListview"/> contents when an associated storage disc is changed.
    /// </summary>
    /// <param name="sender">Event Source.</param>
    /// <param name="e">Event params.</param>
    private void CurrentStorageDisc_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // check property's name intentionally
        if (e.PropertyName == nameof(StorageDisc.Actions))
        {
            this.UpdateActions();
        }
    }

    /// <summary>
    /// Saves <see cref="_pageItemRsn"/>-controls associations.
    /// </summary>
    private void SaveSettings()
    {
        // Stores the actual pixel width of the left column. It is called on every drag step, so
        // the last value wins.
        UserSettings.Instance.GridSplitterPosition[this._pageItemRsn] = this.viewGrid.ColumnDefinitions[0].ActualWidth;
    }

    /// <summary>
    /// If <see cref="_pageItemRsn" /> is known, sets up the grid splitter accordingly.
    /// </summary>
    private void LoadSavedSettings()
    {
        if (UserSettings.Instance.GridSplitterPosition.TryGetValue(this._pageItemRsn, out var value))
        {
            // The saved value is applied as a fixed pixel width, which replaces the star size from
            // the XAML.
            this.viewGrid.ColumnDefinitions[0].Width = new(value);
        }
    }

    /// <summary>
    /// Sorts the contents of the <see cref="actionListview"/>.<br/>
    /// Used by <see cref="ActionListviewColumnHeader_Click"/>.
    /// </summary>
    /// <param name="sortBy">Column to sort by.</param>
    /// <param name="direction">Sorting direction.</param>
    private void Sort(string sortBy, ListSortDirection direction)
    {
        if (this.actionListview.ItemsSource is null)
        {
            return;
        }

        var dataView = CollectionViewSource.GetDefaultView(this.actionListview.ItemsSource);
        // Only one sort key is kept; the previous sort is cleared first.
        dataView.SortDescriptions.Clear();
        var sortDescr = new SortDescription(sortBy, direction);
        dataView.SortDescriptions.Add(sortDescr);
        dataView.Refresh();
    }

    /// <summary>
    /// Invoked by algorithm when building of internal structure is required.
    /// </summary>
    private void BuildNodeTree()
    {
        // Read the expansion map from the old root before it is replaced; after the rebuild the
        // old nodes are gone.
        var storageObjectsExpanded = this.StorageRootNode?.StorageObjectsVisibility ?? new();
        // On the first build there is no state to restore, so the top level is expanded by
        // default. Later builds restore the previous expansion instead.
        var isFirstPush = this.StorageRootNode is null;

        // The root node is built with a fresh expansion map. Each rebuild copies only the nodes
        // that were expanded, keyed by their Source object.
        this.StorageRootNode = new(this.StorageRoot, null, new());
        this.diskTree.ItemsSource = this.StorageRootNode.Children;

        if (isFirstPush)
        {
            foreach (var node in this.StorageRootNode.Children)
            {
                node.IsExpanded = true;
            }
        }
        else
        {
            foreach (var node in this.StorageRootNode.WalkDescendants())
            {
                // Expansion is restored only for sources that are still the same object. A source
                // that was replaced in the rebuilt model comes back collapsed.
                if (storageObjectsExpanded.TryGetValue(node.Source, out var prevValue) && prevValue)
                {
                    node.ExpandPath();
                }
            }
        }

        // restore selection on a 'sticky object'
        if (this._stickyItem is not null)
        {
            // Matched by Source reference, not by Rsn. If the model replaced the object, the
            // selection is not restored.
            var node = this.StorageRootNode.WalkDescendants()?.FirstOrDefault(n => n.Source == this._stickyItem.Source);
            if (node is not null)
            {
                node.IsSelected = true;
            }
        }
    }

    /// <summary>
    /// Common method for building a message of a different kind and dispatching it to the backend.<br/>
    /// Presumed to be invoked as the result of local(one of the context menu items) action, therefore does not fire if those items are disabled(which makes sense).
    /// </summary>
    /// <param name="messageCreator">Invoked with the parameters - selected node and its parent's RSN.<br/>
    /// Must return a constructed message.</param>
    private void DispatchCommandMessage(Func<StorageListNode, ulong, Message?> messageCreator)
    {
        // Does nothing until OnLoaded has obtained a panel context, or when nothing is selected.
        // So any command fired before Loaded is silently dropped.
        if (this._panelContext is null ||
            this.diskTree.SelectedItem is not StorageListNode node)
        {
            return;
        }

        // A top-level node has no parent, so parentRsn is 0. Remove, Load, Store and Rename send
        // it as the container, while Add uses the selected node itself as the parent.
        var parentRsn = node.Parent?.Source.Rsn ?? 0;

        // The creator may return null to cancel. Only a non-null message is dispatched.
        var msg = messageCreator(node, parentRsn);
        if (msg is not null)
        {
            this._panelContext.RaiseDispatchRemoteMessage(this, msg);
        }
    }

    /// <summary>
    /// Inline editing was requested.
    /// </summary>
    /// <param name="treeItem">Associated tree item.</param>
    private void InlineEdit(TreeViewItem treeItem)
    {
        if (treeItem.FindVisualChild<InlineTextBox>("inlineEdit") is not { } inlineEdit ||
            treeItem.DataContext is not StorageListNode node)
        {
            return;
        }

        inlineEdit.EditableText = node.Name;
        inlineEdit.Visibility = Visibility.Visible;
        inlineEdit.Tag = node;
        inlineEdit.Focus();
        inlineEdit.SelectAll();

        // A new Leave handler is attached on every edit and never removed. Later edits of the same
        // item container can therefore fire earlier handlers again.
        inlineEdit.Leave += (_, e) =>
        {
            var text = inlineEdit.Text;
            // Empty or cancelled input hides the box and sends no message. The rename applies to
            // the node selected at the time Leave fires, not to the Tag.
            if (!e.IsCanceled && text.IsVisible())
            {
                // The name changes only when the backend replies and the tree is rebuilt; nothing
                // is renamed locally.
                this.DispatchCommandMessage((localNode, parentRsn) => new StorageCommandMessage(this._pageItemRsn, parentRsn)
                {
                    Action = StorageCommandMessage.Command.Rename,
                    EntryRsn = localNode.Source.Rsn,
                    Name = text
                });
            }

            inlineEdit.Visibility = Visibility.Collapsed;
        };
    }


    /// <summary>
    /// Helper method that simplifies context menu management/
    /// </summary>
    /// <param name="isEnabled">The logic state to apply.</param>
    private void EnableContextMenu(bool isEnabled)
    {
        foreach (var item in this.diskTreeContextMenu.Items.OfType<MenuItem>())
        {
            item.IsEnabled = isEnabled;
        }
    }

    /// <summary>
    /// Updates enabled states of context menu and toolbar items.
    /// </summary>
    private void UpdateEnabledState()
    {
        // With no node selected, all menu items are off. The toolbar keeps its last visibility.
        if (this.diskTree.SelectedItem is not StorageListNode node)
        {
            this.EnableContextMenu(false);

            return;
        }

        var isStoreable = node.IsStorable() && this.IsStoreAllowed;
        var isLoadable = node.IsLoadable && this.IsLoadAllowed;
        var isFolder = node.IsFolder;

        this.EnableContextMenu(true);

        // enable proper state at toolbar
        this.toolBarContainer.Visibility = isStoreable || isLoadable ? Visibility.Visible : Visibility.Collapsed;
        this.storeMenuItem.IsEnabled = isStoreable;
        this.loadMenuItem.IsEnabled = isLoadable;

        this.addFolderMenuItem.IsEnabled = isFolder && this.IsFolderCreationAllowed;
        this.addEntryMenuItem.IsEnabled = isFolder && this.IsDiscCreationAllowed;
        // The removal flag is chosen by node kind: folders use the folder flag, discs use the disc
        // flag.
        this.removeMenuItem.IsEnabled = (isFolder && this.IsFolderRemovalAllowed) || (!isFolder && this.IsDiscRemovalAllowed);
        this.renameMenuItem.IsEnabled = this.IsRenamingAllowed();

        // The store column is given its Auto width back when store is possible; otherwise it is
        // set to Auto and the button is collapsed, so the column takes no space.
        if (isStoreable)
        {
            // set default autosize again
            this.storeButtonColumn.ClearValue(ColumnDefinition.WidthProperty);
            this.storeButton.ClearValue(VisibilityProperty);
        }
        else
        {
            // collapse otherwise
            this.storeButtonColumn.Width = GridLength.Auto;
            this.storeButton.Visibility = Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Updates the list of actions of the current storage disc.
    /// </summary>
    private void UpdateActions()
    {
        if (this._currentStorageDisc is null)
        {
            return;
        }

        // preserve the current selection, if any
        var selectedIndex = this.actionListview.SelectedIndex;

        // The shared collection is refilled in place rather than replaced, which keeps the bound
        // view and its sort.
        this._actions.Clear();
        foreach (var action in this._currentStorageDisc.Actions)
        {
            this._actions.Add(action);
        }

        if (selectedIndex != -1 &&
            selectedIndex < this._actions.Count)
        {
            this.actionListview.SelectedIndex = selectedIndex;
        }
    }

    /// <summary>
    /// Simply identifies if renaming is permitted for selected item.
    /// </summary>
    /// <returns>Renaming state.</returns>
    private bool IsRenamingAllowed()
    {
        // The null check is needed because the dependency property callbacks can run through
        // UpdateEnabledState before InitializeComponent has set diskTree.
        if (this.diskTree?.SelectedItem is StorageListNode node)
        {
            var isFolder = node.IsFolder;

            return !isFolder          && this.IsDiscRenamingAllowed ||
                   isFolder && this.IsFolderRenamingAllowed;
        }

        return false;
    }
    #endregion Private Methods
}
