/*
 * A test window that hosts either a shuffle view or a generic list view inside canvasHost and lets
 * buttons feed mock data into it. Window_Loaded reads Choose once and builds the view, view model
 * and mock server for that mode. The other handlers use the fields it sets, so they rely on Loaded
 * having run and on Model holding the page item type that mode needs. Most shuffle buttons go
 * through StopInitAction: it stops periodic generation, binds a fresh mock server and the page
 * item, and then runs a generator. Generic-list buttons change _mockGenericList and push it again
 * through UpdateGenericList, while Print queues a diagnostic dump into tbInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using vsmPanel.Dom;
using vsmPanel.Lib.Base;
using vsmPanel.Lib.Drawing;
using vsmPanel.Presentation.Controls;
using vsmPanel.Presentation.Controls.GenericList.Mock;
using vsmPanel.Presentation.Controls.GenericList.ViewModel;
using vsmPanel.Presentation.Controls.Shuffle;


namespace vsmPanel.Presentation
{
    /// <summary>
    /// Логика взаимодействия для TestWindow.xaml
    /// </summary>
    public partial class TestWindow : Window
    {
        /// <summary>
        /// Created in Window_Loaded as a ShuffleView or a GenericListView, depending on Choose, and
        /// added to canvasHost.
        /// </summary>
        FrameworkElement _pageItemView;
        /// <summary>
        /// Refers to whichever view model is active, so the brush handlers and the print dump work
        /// the same way in both modes.
        /// </summary>
        PageItemViewModel _itemViewModel;
        private ShuffleViewModel _shuffleViewModel;
        private GenericListViewModel _genericListViewModel;

        /// <summary>
        /// Stays null until the first StopInitAction call and is replaced on every later call;
        /// cbStateForTake_SelectionChanged updates its ResponseState in place.
        /// </summary>
        MockServerShuffle _server;
        /// <summary>
        /// The first server proxy of the shuffle view model; StopInitAction swaps it out for
        /// _server.
        /// </summary>
        MockServerShuffleMessage _serverMessage;
        private MockGenericList _mockGenericList;

        public TestWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only Window_Loaded reads this to build a view. Changing it later makes the handlers
        /// branch into a mode whose fields were never created.
        /// </summary>
        public ChooseView Choose { get; set; } = ChooseView.Shuffle;

        /// <summary>
        /// Shuffle mode reads this through ShuffleModel. Generic-list mode hands it to
        /// GenericListPageItem, and btnChangeSize_Click writes its Position.
        /// </summary>
        public PageItem? Model { get; set; }

        /// <summary>
        /// This is null when Model is not a ShuffleViewPageItem, and the shuffle handlers
        /// dereference it directly, so shuffle mode needs Model to be of that type.
        /// </summary>
        public ShuffleViewPageItem? ShuffleModel => Model as ShuffleViewPageItem;


        /// <summary>
        /// Maps names to brushes and is filled in Window_Loaded. Its keys are the items of the
        /// three brush combo boxes, so each selection handler can index it with the selected
        /// string.
        /// </summary>
        Dictionary<string, Brush> _brushes;

        /// <summary>
        /// Counts calls to uu so that each printed block is numbered.
        /// </summary>
        int _countPrint = 0;

        /// <summary>
        /// Acts in shuffle mode only, stopping periodic generation before clearing the view model's
        /// page item. Window_Loaded disables this button in generic-list mode.
        /// </summary>
        private void btnPageItemNull_Click(object sender, RoutedEventArgs e)
        {
            switch (Choose)
            {
                case ChooseView.Shuffle:
                    ShuffleModel.StopPeriodic();
                    if (_shuffleViewModel != null)
                    {
                        _shuffleViewModel.PageItem = null;
                    }
                    break;
                case ChooseView.GenericList:
                    break;
                default: 
                    break; 
            }

            return;


        }

        /// <summary>
        /// Clears the existing ShuffleModel instance in place and binds it again, rather than
        /// creating a new page item.
        /// </summary>
        private void btnCreateEmptyPageItem_Click(object sender, RoutedEventArgs e)
        {
            switch (Choose)
            {
                case ChooseView.Shuffle:
                    {
                        ShuffleModel.StopPeriodic();
                        ShuffleModel.Clear();
                        if (_shuffleViewModel != null)
                        {
                            _shuffleViewModel.PageItem = ShuffleModel;
                        }
                    }
                    break;
                case ChooseView.GenericList:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Passes allExpanded false to the view model before the generator fills the page item.
        /// </summary>
        private void btnCreate64x64_Click(object sender, RoutedEventArgs e)
        {
            StopInitAction(ShuffleModel.GenerateDebugData_64, false);
        }

        /// <summary>
        /// Falls back to a 1000 ms period when tbPeriodMs does not parse: "250" gives 250 and "abc"
        /// gives 1000. allExpanded keeps its default of null.
        /// </summary>
        private void btnCreatePeriod_Click(object sender, RoutedEventArgs e)
        {
            StopInitAction(
                    () =>
                {
                    if (int.TryParse(tbPeriodMs.Text, out int ms))
                    {
                        ShuffleModel.GenerateDebugData_period(ms);
                    }
                    else
                    {
                        ShuffleModel.GenerateDebugData_period(1000);
                    }
                });

        }

        /// <summary>
        /// Uses the same fallback to 1000 ms as btnCreatePeriod_Click.
        /// </summary>
        private void btnChangeStatePeriodic_Click(object sender, RoutedEventArgs e)
        {

            StopInitAction(() =>
            {
                if (int.TryParse(tbPeriodMs.Text, out int ms))
                {
                    ShuffleModel.GenerateDebugData_PeriodicChangeCrossItemState(ms);
                } else
                {
                    ShuffleModel.GenerateDebugData_PeriodicChangeCrossItemState(1000);
                }
            });
        }

        /// <summary>
        /// The mode's controls, view, view model and server are created first, and the view is
        /// added to canvasHost after its DataContext is set. The brush map comes last.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            
            switch (Choose)
            {
                case ChooseView.Shuffle:
                    {
                        btnPageItemNull.IsEnabled = true;
                        btnCreateEmptyPageItem.IsEnabled = true;

                        panelGenericList.Visibility = Visibility.Hidden;
                        panelShuffleView.Visibility = Visibility.Visible;

                        _pageItemView = new ShuffleView();

                        _serverMessage = new MockServerShuffleMessage();

                        // The message mock server serves as the proxy until StopInitAction
                        // installs a MockServerShuffle.
                        _shuffleViewModel = new ShuffleViewModel();
                        _shuffleViewModel.ServerProxy = _serverMessage;
                        _pageItemView.DataContext = _shuffleViewModel;

                        _itemViewModel = _shuffleViewModel;

                        // Lists every SignalState value. Index 2 picks the third value as the
                        // default response state, which StopInitAction later casts from
                        // SelectedItem.
                        cbStateForTake.ItemsSource = Enum.GetValues(typeof(ShuffleViewPageItem.SignalState));
                        cbStateForTake.SelectedIndex = 2;
                    }
                    break;
                case ChooseView.GenericList:
                    {
                        panelShuffleView.Visibility = Visibility.Hidden;
                        panelGenericList.Visibility = Visibility.Visible;

                        btnPageItemNull.IsEnabled = false;
                        btnCreateEmptyPageItem.IsEnabled = false;

                        _pageItemView = new GenericListView();


                        _mockGenericList = new MockGenericList();
                        // Fills the mock list before the view model reads it in UpdateGenericList
                        // below.
                        _mockGenericList.GenerateDebug(false);

                        // This mock server gets tbMsgToServer as its Out target.
                        var server = new MockServerGenericList
                        {
                            Out = this.tbMsgToServer,
                        };

                        _genericListViewModel = new GenericListViewModel();
                        _genericListViewModel.GenericListPageItem = Model;

                        _genericListViewModel.UpdateGenericList(_mockGenericList);
                        _genericListViewModel.ProxyServer = server;

                        _pageItemView.DataContext = _genericListViewModel;

                        _itemViewModel = _genericListViewModel;

                        // The positions of these strings match GetColor: 0 None gives null, then 1
                        // Red, 2 Green and 3 Blue. The defaults below therefore set list Red and
                        // Green, column Green and Blue, and cell Blue and Red.
                        var cbItems = new string[] { "None", "Red", "Green", "Blue" };
                        cbxBackgroundList.ItemsSource = cbItems;
                        cbxBackgroundList.SelectedIndex = 1;

                        cbxForegroundList.ItemsSource = cbItems;
                        cbxForegroundList.SelectedIndex = 2;

                        cbxBackgroundColumn.ItemsSource = cbItems;
                        cbxBackgroundColumn.SelectedIndex = 2;

                        cbxForegroundColumn.ItemsSource = cbItems;
                        cbxForegroundColumn.SelectedIndex = 3;

                        cbxBackgroundCell.ItemsSource = cbItems;
                        cbxBackgroundCell.SelectedIndex = 3;

                        cbxForegroundCell.ItemsSource = cbItems;
                        cbxForegroundCell.SelectedIndex = 1;

                    }
                    break;
                default:
                    break;
            }
            canvasHost.Children.Add(_pageItemView); ;

            // The map must exist before any brush combo gets items or a selection, because the
            // selection handlers index into it.
            _brushes = new Dictionary<string, Brush>
            {
                { "Gray", Brushes.Gray},
                { "White", Brushes.White },
                { "Black", Brushes.Black},
                { "Fuchsia", Brushes.Fuchsia },
                {"AliceBlue",Brushes.AliceBlue },
                {"Aquamarine", Brushes.Aquamarine},
                {"Bisque", Brushes.Bisque},
                {"BurlyWood", Brushes.BurlyWood},
                {"Navy", Brushes.Navy },
                {"Cornsilk", Brushes.Cornsilk },
            };

            cbBackGround.ItemsSource = _brushes.Select(kvp => kvp.Key);
            cbBackGround.SelectedIndex = 0;

            // These two combos get no initial selection, so their handlers only take effect once a
            // user picks an entry.
            cbForeGround.ItemsSource = _brushes.Select(kvp => kvp.Key);
            cbGridBrush.ItemsSource = _brushes.Select(kvp => kvp.Key);
        }

        /// <summary>
        /// In shuffle mode the order is: stop periodic generation, create a server for the current
        /// page item with the chosen response state, and give the view model AllExpanded, the
        /// server and the page item. The generator action runs last. In generic-list mode nothing
        /// happens and the action is never invoked.
        /// </summary>
        private void StopInitAction(Action action, bool? allExpanded = null)
        {

            switch (Choose)
            {
                case ChooseView.Shuffle:
                    ShuffleModel.StopPeriodic();

                    // Casting SelectedItem to SignalState needs a selection, which Window_Loaded
                    // provides by setting index 2.
                    _server = new ()
                    {
                        PageItem = ShuffleModel,
                        ResponseState = (ShuffleViewPageItem.SignalState)cbStateForTake.SelectedItem
                    };

                    if (_shuffleViewModel != null)
                    {
                        _shuffleViewModel.AllExpanded = allExpanded;
                        _shuffleViewModel.ServerProxy = _server;
                        _shuffleViewModel.PageItem = ShuffleModel;
                    }

                    action?.Invoke();
                    break;
                case ChooseView.GenericList:
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// Queues uu on the dispatcher, so the dump runs asynchronously after the click handler has
        /// returned.
        /// </summary>
        private void Print()
        {
            Dispatcher.BeginInvoke(uu);
        }

        /// <summary>
        /// Each call adds a leading newline, so every entry starts on its own line, including the
        /// first one after "empty".
        /// </summary>
        private void AppendText(string info)
        {
            tbInfo!.Text += $"\n{info}";
        }

        private void btnClearInfo_Click(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(() => 
            {
                tbInfo!.Text = "empty";
            }
            );
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            Print();
        }

        /// <summary>
        /// Only changes a server that already exists. Before the first StopInitAction, the current
        /// selection is read when the server is created.
        /// </summary>
        private void cbStateForTake_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_server != null)
            {
                _server.ResponseState = (ShuffleViewPageItem.SignalState)cbStateForTake.SelectedItem;
            }
        }

        /// <summary>
        /// Appends a numbered block with the view model's size data and the view's actual size, and
        /// stops early when no page item model is bound. In shuffle mode it then reports the target
        /// signal count and the count for each source group. For example, three groups with 4, null
        /// and 2 signals give "3: 4 signals are null 2".
        /// </summary>
        private void uu()
        {
            _countPrint++;

            // The extra "\n" here, added after the newline from AppendText, leaves a blank line
            // between printed blocks.
            AppendText($"\nPRINT: {_countPrint}");
            AppendText($"Default position: {_itemViewModel?.IsDefaultPosition}");
            AppendText($"Max Model Width: {_itemViewModel?.MaxModelWidth}");
            AppendText($"Max Model Height: {_itemViewModel?.MaxModelHeight}");

            AppendText($"Actual Width: {_pageItemView.ActualWidth}");
            AppendText($"Actual Height: {_pageItemView.ActualHeight}");
            if (_itemViewModel?.PageItemModel == null)
            {
                AppendText("PageItem is null");
                return;
            }

            switch (Choose)
            {
                case ChooseView.Shuffle:
                    {
                        // These checks look at the page item's own collections, and the blocks
                        // below look at the view model's Targets and Sources.
                        if (_shuffleViewModel?.PageItem.Targets == null)
                        {
                            AppendText("PageItem.Targets is null");
                            return;
                        }

                        if (_shuffleViewModel?.PageItem.Sources == null)
                        {
                            AppendText("PageItem.Sources is null");
                            return;
                        }

                        string infoTarget = "targets is null";
                        if (_shuffleViewModel?.Targets != null)
                        {
                            infoTarget = _shuffleViewModel?.Targets.Signals == null
                                ? "targets signals is null"
                                : _shuffleViewModel?.Targets.Signals?.Count.ToString();
                        }

                        AppendText($"PageItem.Targets '{infoTarget}'");

                        string infoSources = "null";
                        if (_shuffleViewModel?.Sources != null)
                        {
                            infoSources = $"{_shuffleViewModel?.Sources.Count}:";
                            // Each group adds its own piece after the "count:" prefix, with a
                            // space before it.
                            foreach (var sourceGroup in _shuffleViewModel?.Sources)
                            {
                                infoSources += sourceGroup.Signals == null
                                                ? " signals are null"
                                                : $" {sourceGroup.Signals.Count.ToString()}";
                            }
                        }

                        AppendText($"PageItem.Sources '{infoSources}'");
                    }
                    break;
                case ChooseView.GenericList:
                    break;
                default:
                    break;
            }

        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // Uses "?." because Model can be null or of another type when the window closes.
            ShuffleModel?.StopPeriodic();
        }

        private void cbBackGround_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_itemViewModel != null)
            {
                // The selected item is always one of the map's keys, because the combo's items
                // come from _brushes.
                _itemViewModel.Background = _brushes[(string)cbBackGround.SelectedItem];
            }
        }

        private void cbForeGround_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_itemViewModel != null)
            {
                _itemViewModel.Foreground = _brushes[(string)cbForeGround.SelectedItem];
            }
        }

        private void cbGridBrush_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_itemViewModel != null)
            {
                _itemViewModel.GridBrush = _brushes[(string)cbGridBrush.SelectedItem];
            }
        }

        /// <summary>
        /// The origin is fixed at 0,0. If the text does not parse, TryParse sets cx or cy to 0.
        /// </summary>
        private void btnChangeSize_Click(object sender, RoutedEventArgs e)
        {
            int x = 0;
            int y = 0;
            int cx = 0; int.TryParse(tbWidthPosition.Text, out cx);
            int cy = 0; int.TryParse(tbHeightPosition.Text, out cy);

            switch (Choose)
            {
                case ChooseView.Shuffle:
                    ShuffleModel.Position = new IntegerRect(x, y, cx, cy);
                    break;
                case ChooseView.GenericList:
                    // Generic-list mode writes the position straight to Model, which the view
                    // model received as GenericListPageItem.
                    Model.Position = new IntegerRect(x, y, cx, cy);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The header demos start with allExpanded false, while the empty-target and empty-source
        /// demos below pass true.
        /// </summary>
        private void btnCreateDemoHeader_1_Click(object sender, RoutedEventArgs e)
        {
            StopInitAction(ShuffleModel.GenerateDebugData_TargetLabel_1, false);
        }

        private void btnCreateDemoHeader_2_Click(object sender, RoutedEventArgs e)
        {
            StopInitAction(ShuffleModel.GenerateDebugData_TargetLabel_2, false);
        }

        private void btnCreateTargetEmpty_Click(object sender, RoutedEventArgs e)
        {
            StopInitAction(ShuffleModel.GenerateDebugData_TargetEmpty, true);
        }

        private void btnCreateSourceEmpty_Click(object sender, RoutedEventArgs e)
        {
            StopInitAction(ShuffleModel.GenerateDebugData_Source_Empty, true);
        }

        /// <summary>
        /// Assigns the DataContext again after the update, unlike the remove, insert and update
        /// buttons, which only call UpdateGenericList.
        /// </summary>
        private void btnCreateFirstLastEmpty_Click(object sender, RoutedEventArgs e)
        {
            _mockGenericList.GenericDebug_Sparse_FistLastEmpty(30,100, 5);
            _genericListViewModel.UpdateGenericList(_mockGenericList);
            _pageItemView.DataContext = _genericListViewModel;
        }

        private void btnCreateDiagonal_Click(object sender, RoutedEventArgs e)
        {
            _mockGenericList.GenerateDebug_ReverseColumns_SparseRows_Diagonal(30, 5, 5);
            _genericListViewModel.UpdateGenericList(_mockGenericList);
            _pageItemView.DataContext = _genericListViewModel;
        }

        /// <summary>
        /// Each of these list buttons changes the mock in place and then pushes the whole list to
        /// the view model again.
        /// </summary>
        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            _mockGenericList.GenerateDebug_Remove();
            this._genericListViewModel.UpdateGenericList(_mockGenericList);
        }

        private void btnInsert_Click(object sender, RoutedEventArgs e)
        {
            _mockGenericList.GenerateDebug_Insert();
            _genericListViewModel.UpdateGenericList(_mockGenericList);
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            _mockGenericList.GenerateDebug_Update();
            _genericListViewModel.UpdateGenericList(_mockGenericList);
        }

        private void btnAbsolute_Click(object sender, RoutedEventArgs e)
        {
            _mockGenericList.GenerateDebug_Absolute();
            _genericListViewModel.UpdateGenericList(_mockGenericList);
        }

        private void btnCreateMax_Click(object sender, RoutedEventArgs e)
        {
            _mockGenericList.GenerateDebug_Max();
            _genericListViewModel.UpdateGenericList(_mockGenericList);
        }

        private void btnCreateWithImages_Click(object sender, RoutedEventArgs e)
        {
            _mockGenericList.GenerateDebug_Image();
            _genericListViewModel.UpdateGenericList(_mockGenericList);
        }

        /// <summary>
        /// Sets list colors first, then the column whose Index matches tbxColumnOrderIdColumn, then
        /// the cell with matching ColumnId and RowId. Text that is not a number makes
        /// Convert.ToInt32 throw a FormatException. A missing match, or one that is not a
        /// MockColumn or MockCell, stays unchanged, and the list is pushed to the view model once
        /// at the end.
        /// </summary>
        private void btnSetColor_Click(object sender, RoutedEventArgs e)
        {
            _mockGenericList.Background = GetColor(cbxBackgroundList.SelectedIndex);
            _mockGenericList.Foreground = GetColor(cbxForegroundList.SelectedIndex);

            var columnFind = _mockGenericList.Columns.FirstOrDefault(c => c.Index == Convert.ToInt32(tbxColumnOrderIdColumn.Text)) as MockColumn;
            if(columnFind != null) 
            {
                columnFind.Background = GetColor(cbxBackgroundColumn.SelectedIndex);
                columnFind.Foreground = GetColor(cbxForegroundColumn.SelectedIndex);
            }

            var cellFind = _mockGenericList.Content.Cells.FirstOrDefault(c => c.ColumnId == Convert.ToInt32(tbxColumnOrderIdCell.Text) && c.RowId == Convert.ToInt32(tbxRowIdCell.Text)) as MockCell;
            if(cellFind != null)
            {
                cellFind.Background = GetColor(cbxBackgroundCell.SelectedIndex);
                cellFind.Foreground = GetColor(cbxForegroundCell.SelectedIndex);
            }

            _genericListViewModel.UpdateGenericList(_mockGenericList);

        }

        /// <summary>
        /// Turns a combo index into a mock color: 1 gives Red, 2 gives Green and 3 gives Blue.
        /// Index 0 ("None"), -1 with no selection, or any other value gives null.
        /// </summary>
        ColorArgb? GetColor(int idx)
        {
            switch (idx)
            {
                case 1: return MockGenericList.Red;
                case 2: return MockGenericList.Green;
                case 3: return MockGenericList.Blue;
                default: return null;
            }
        }
    }
}
