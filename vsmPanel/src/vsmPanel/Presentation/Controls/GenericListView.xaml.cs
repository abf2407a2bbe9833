/*
 * Hosts the generic list table, keeps its size and scroll position in step with the
 * GenericListViewModel, and overlays a TextBox for editing a cell. Scrollbars, mouse drag and
 * wheel input move the bars, and the resulting values are pushed to the view model as scroll
 * offsets. When the view model raises BeginEditCell, the cell is kept and its viewport position
 * watched: the edit box sits over the cell, is removed when the cell scrolls out and is put back
 * when it returns. Enter sends the text back through the cell and Escape drops it; both end the
 * edit and release the box.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using vsmPanel.Presentation.State;
using vsmPanel.Presentation.Controls.GenericList.ViewModel;

namespace vsmPanel.Presentation.Controls
{
    public partial class GenericListView : UserControl
    {
        public const double DEFAULT_HOR_STEP = 60;
        public const double DEFAULT_VER_STEP = 30;

        /// <summary>
        /// The last GenericListViewModel seen as DataContext; event handlers attach to it, and
        /// every scroll and size action is routed through it.
        /// </summary>
        private GenericListViewModel _dataContext;
        private Style _isReadOnlyCellEdit;
        private ScrollerMouseCapture _scrollerMouse;
        private ScrollerMouseWheel _scrollMouseWheel;
        private TextBox _textBox;
        private ICellViewModel _selectedCell;

        #region init

        public GenericListView()
        {
            InitializeComponent();
        }

        private void _self_Loaded(object sender, RoutedEventArgs e)
        {   
            // Read-only cells get a silver-background style so their edit box looks different from
            // an editable one.
            _isReadOnlyCellEdit = new Style(typeof(TextBox));
            _isReadOnlyCellEdit.Setters.Add(new Setter(Control.BackgroundProperty, System.Windows.Media.Brushes.Silver));
            // Both scroll helpers drive the same two scrollbars; drag steps start at 60
            // horizontally and 30 vertically.
            _scrollerMouse = new ScrollerMouseCapture(sbHorizontalTable, sbVericalTable);
            _scrollerMouse.HorizontalStep = DEFAULT_HOR_STEP;
            _scrollerMouse.VerticalStep = DEFAULT_VER_STEP;
            _scrollMouseWheel = new ScrollerMouseWheel(sbHorizontalTable, sbVericalTable);

            // List actions go through the panel's context, as every view's messages.
            if (DataContext is GenericListViewModel { ProxyServer: RemoteServerGenericList server })
            {
                // Only a GenericListViewModel whose ProxyServer is a RemoteServerGenericList
                // receives a panel context, requested from PanelEvents with this view as the
                // source.
                server.PanelContext = PanelEvents.RaiseRequestPanelContextEvent(this);
            }
        }

        private void _self_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is GenericListViewModel && _dataContext != null)
            {
                _dataContext.PropertyChanged -= _dataContext_PropertyChanged;
                _dataContext.BeginEditCell -= _dataContext_BeginEditCell;
                _dataContext.EndEditCell -= _dataContext_EndEditCell;
            }

            if (e.NewValue is GenericListViewModel newDataContext)
            {
                _dataContext = newDataContext;
                _dataContext.PropertyChanged += _dataContext_PropertyChanged;
                _dataContext.BeginEditCell += _dataContext_BeginEditCell;
                _dataContext.EndEditCell += _dataContext_EndEditCell;
            }
        }

        private void _dataContext_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only changes to the maximum model sizes trigger a re-measure; other properties are
            // ignored here.
            switch(e.PropertyName)
            {
                case nameof(GenericListViewModel.MaxModelHeight):
                case nameof(GenericListViewModel.MaxModelWidth):
                    MeasureTableSize();
                    break;
            }
        }

        #endregion init

        #region event manager

        private void _dataContext_BeginEditCell(object sender, CellSelectedEventArgs e)
        {
            _selectedCell = e.CellViewModel;
            // This subscription lets the edit box follow the cell as the grid updates its
            // rectangle while scrolling; EndEditCell removes it.
            _selectedCell.SelectedOnViewport.PropertyChanged += _selectedCellView_PropertyChanged;
            SetTextBoxEditCell();
        }

        private void _dataContext_EndEditCell(object sender, CellSelectedEventArgs e)
        {
            EndEditCell();
        }

        private void _selectedCellView_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A null position means the cell has left the viewport, so the box is taken off the
            // canvas but kept. When a position returns and the box has no parent, the box is added
            // again; otherwise it is only moved.
            if (e.PropertyName == nameof(_selectedCell.SelectedOnViewport.PositionOnViewport))
            {
                if (!_selectedCell.SelectedOnViewport.PositionOnViewport.HasValue)
                {
                    RemoveTextBoxFromCanvas();
                    return;
                }
                if (_textBox != null && _textBox.Parent == null)
                {
                    AddTextBoxToCanvas();
                    return;
                }
                SetTextBoxPosition(_selectedCell.SelectedOnViewport.PositionOnViewport.Value);
            }
        }
        #endregion event manager

        #region scroll events

        private void table_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _scrollerMouse.MouseLeftButtonDown(e, table);
        }

        private void table_MouseMove(object sender, MouseEventArgs e)
        {
            // MouseMove reports whether the drag scrolled anything, and only then are the bar
            // values pushed to the view model.
            if(_scrollerMouse.MouseMove(e, table))
            {
                SetScrollPositionAtBars();
            }
        }

        private void table_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _scrollerMouse.Reset();
        }

        private void table_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            // The wheel helper returns which bar it moved, and only that dimension is sent to the
            // view model.
            var dim = _scrollMouseWheel.MouseWheel(e);
            switch(dim)
            {
                case ScrollDimension.Horizontal:
                    HorizontalScrollAction((int)sbHorizontalTable.Value);
                    break;
                case ScrollDimension.Vertical:
                    VerticalScrollAction((int)sbVericalTable.Value);
                    break;
            }
        }

        private void table_ManipulationDelta(object sender, System.Windows.Input.ManipulationDeltaEventArgs e)
        {
            _scrollerMouse.ManipulationDelta(e);
            SetScrollPositionAtBars();
        }

        /// <summary>
        /// Pushes both bar values to the view model, truncated to integers, then sets the
        /// horizontal drag step to the width of the first visible column, or 60 when none is
        /// visible.
        /// </summary>
        private void SetScrollPositionAtBars()
        {
            if(_dataContext != null)
            {
                _dataContext.SetVerticalScroll((int)sbVericalTable.Value);
                if(_dataContext != null)
                {
                    _dataContext.SetHorizontalScroll((int)sbHorizontalTable.Value);
                    var firstColumn = _dataContext.TitlesViewport.FirstOrDefault();
                    _scrollerMouse.HorizontalStep = firstColumn == null ? DEFAULT_HOR_STEP : firstColumn.Width;
                }
            }
        }
        #endregion scroll events

        #region textbox

        private void _textBox_KeyDown(object sender, KeyEventArgs e)
        {
            switch(e.Key)
            {
                case Key.Enter:
                    // Enter hands the typed text to the cell before ending the edit; Escape ends
                    // it without sending anything.
                    _selectedCell.RequestEditValue(_textBox.Text);
                    EndEditCell();
                    break;
                case Key.Escape:
                    EndEditCell();
                    break;
            }
        }
        #endregion textbox

        private void gridGenericList_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            MeasureTableSize();
        }

        private void sbVericalTable_Scroll(object sender, ScrollEventArgs e)
        {
            VerticalScrollAction((int)e.NewValue);
        }

        private void sbHorizontalTable_Scroll(object sender, ScrollEventArgs e)
        {
            HorizontalScrollAction((int)e.NewValue);
        }
        #region text box

        /// <summary>
        /// Removes the box from the canvas and drops it, so the next edit creates a fresh one.
        /// </summary>
        private void ResetTextBoxEditCell()
        {
            RemoveTextBoxFromCanvas();
            _textBox = null;
        }

        /// <summary>
        /// KeyDown is detached whenever the box leaves the canvas and attached again in
        /// AddTextBoxToCanvas, so the handler is attached once while the box is shown.
        /// </summary>
        private void RemoveTextBoxFromCanvas()
        {
            if (_textBox != null)
            {
                _textBox.KeyDown -= _textBox_KeyDown;
                canvas.Children.Remove(_textBox);
            }
        }

        /// <summary>
        /// Builds the edit box from the selected cell's value and current rectangle;
        /// PositionOnViewport must have a value here, because reading Value of an empty nullable
        /// throws InvalidOperationException.
        /// </summary>
        private void SetTextBoxEditCell()
        {
            _textBox = new TextBox();
            if (_selectedCell.IsReadOnly)
            {
                _textBox.IsReadOnly = true;
                _textBox.Style = _isReadOnlyCellEdit;
            }
            _textBox.Text = _selectedCell.Value;
            _textBox.Width = _selectedCell.SelectedOnViewport.PositionOnViewport.Value.Width;
            _textBox.Height = _selectedCell.SelectedOnViewport.PositionOnViewport.Value.Height;
            AddTextBoxToCanvas();
        }

        private void AddTextBoxToCanvas()
        {
            SetTextBoxPosition(_selectedCell.SelectedOnViewport.PositionOnViewport.Value);
            _textBox.KeyDown += _textBox_KeyDown;
            canvas.Children.Add(_textBox);
            // Focus goes to the box so that typing, Enter and Escape reach it at once.
            _textBox.Focus();
        }

        /// <summary>
        /// Works with or without a selected cell: if there is one, it detaches from the cell's
        /// position changes, and then it always discards the edit box.
        /// </summary>
        private void EndEditCell()
        {            
            if (_selectedCell != null)
            {
                _selectedCell.SelectedOnViewport.PropertyChanged -= _selectedCellView_PropertyChanged;
                _selectedCell = null;
            }
            ResetTextBoxEditCell();
        }

        private void SetTextBoxPosition(Rect rect)
        {
            Canvas.SetTop(_textBox, rect.Y);
            Canvas.SetLeft(_textBox, rect.X);
        }
        #endregion text box

        private void VerticalScrollAction(int nextValue)
        {
            if (_dataContext != null)
            {
                _dataContext.SetVerticalScroll(nextValue);
            }
        }

        private void HorizontalScrollAction(int nextValue)
        {
            if (_dataContext != null)
            {
                _dataContext.SetHorizontalScroll(nextValue);
            }
        }

        /// <summary>
        /// Sizes the table cell of the layout grid to the smaller of the model's full render extent
        /// and the space left within the maximum model size after the other rows and column. For
        /// example, MaxModelWidth 800, a column_1 20 wide and an extent width of 500 give a table
        /// width of 500; an extent of 900 would give 780. The chosen size is also reported to the
        /// view model.
        /// </summary>
        private void MeasureTableSize()
        {
            if(_dataContext != null)
            {
                double maxWidth = _dataContext.MaxModelWidth - column_1.ActualWidth;
                double tableWidth = Math.Min(_dataContext.ExtentRenderWidth, maxWidth);
                double maxHeight = _dataContext.MaxModelHeight - row_0.ActualHeight - row_2.ActualHeight - row_3.ActualHeight;
                double tableHeight = Math.Min(_dataContext.ExtentRenderHeight, maxHeight);
                column_0.Width = new GridLength(tableWidth);
                row_1.Height = new GridLength(tableHeight);
                _dataContext.SetActualSizeTable(new Size(tableWidth, tableHeight));
            }
        }
    }
}
