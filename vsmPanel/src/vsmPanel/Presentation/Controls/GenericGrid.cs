/*
 * Draws the body of a generic list as a grid of fixed-height rows laid over the header's column
 * layout, and turns mouse clicks into a selected cell. Rendering walks the list view model's rows
 * in the viewport and the header context's visible columns. For each cell it draws the background,
 * then either text or an icon loaded from embedded resources. The selection in _selectedCell holds
 * model row and column indices; each render writes the cell's on-screen rectangle back into it, or
 * clears that rectangle once the cell is outside the viewport. Clicks build a new selection from
 * the pointer position and pass it to the list view model, while a drag detector stops left-button
 * drags from selecting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using vsmPanel.Presentation.Controls.GenericList.ViewModel;

namespace vsmPanel.Presentation.Controls
{
    public class GenericGrid : GenericHeader
    {
        /// <summary>
        /// Pen for the border drawn around the whole selected row; it defaults to a navy pen two
        /// units wide.
        /// </summary>
        public static readonly DependencyProperty SelectedRowBorderPenProperty = DependencyProperty.Register("SelectedRowBorderPen", typeof(Pen), typeof(GenericGrid), new FrameworkPropertyMetadata(new Pen(Brushes.Navy, 2)));
        
        public GenericGrid()
        {
            // The detector is fed by the left-button down and mouse-move handlers and read on
            // button up, so a press that turned into a drag does not select a cell.
            _detMouseLeftButtonDrag = new DetectorMouseDrag();
        }

        #region image

        /// <summary>
        /// Cache of decoded icons keyed by resource file name; a null entry records a resource that
        /// does not exist, so that lookup is not repeated.
        /// </summary>
        protected Dictionary<string, ImageSource> _images = new Dictionary<string, ImageSource>();

        /// <summary>
        /// Returns the icon for filename from the cache, or loads it from the assembly's embedded
        /// resources under the vsmPanel.Resources.Icons. prefix; returns null when the resource is
        /// missing or cannot be decoded.
        /// </summary>
        protected ImageSource ImageSourceFromEmbeddedResource(string filename)
        {
            if (_images.ContainsKey(filename))
            {
                return _images[filename];
            }

            using (var stream = typeof(GenericGrid).Assembly.GetManifestResourceStream("vsmPanel.Resources.Icons." + filename))
            {
                if (stream == null)
                {
                    _images[filename] = null;
                    return null;
                }
                BitmapFrame bitmapFrame;
                // A decoding failure returns null without adding a cache entry, so the same file
                // is tried again on the next lookup.
                try
                {
                    // OnLoad decodes the whole image during Create, so the bitmap stays usable
                    // after the using block disposes the stream.
                    bitmapFrame = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                }
                catch (Exception) // FileFormatException
                {
                    // bad image format
                    return null;
                }

                // A frozen bitmap cannot be changed and can be used across threads, so one cached
                // instance can be drawn in every cell that names it.
                bitmapFrame?.Freeze(); // thread safety
                _images[filename] = bitmapFrame;
                return bitmapFrame;
            }
        }

        #endregion image

        #region properties

        public Pen SelectedRowBorderPen
        {
            get { return (Pen)GetValue(SelectedRowBorderPenProperty); }
            set { SetValue(SelectedRowBorderPenProperty, value); }
        }
        /// <summary>
        /// The grid is as tall as the list view model's viewport render height, or 0 with no list
        /// context; this replaces the header's single-row height.
        /// </summary>
        protected override double RenderHeight
        {
            get { return _listContext?.RenderViewportHeight ?? 0; }
        }

        #endregion properties

        #region properties values changed

        /// <summary>
        /// Reacts to any dependency property change whose old or new value is a
        /// GenericListViewModel. The base call first does the same for the header context, which
        /// DrawRow needs for the column layout. Handlers move from the old model to the new one, so
        /// the old model no longer repaints this control.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.OldValue is GenericListViewModel oldGenericViewContext)
            {
                oldGenericViewContext.PropertyChanged -= GenericListContext_PropertyChanged;
                oldGenericViewContext.Reset -= GenericListContext_Reset;
                _listContext = null;
            }

            if (e.NewValue is GenericListViewModel newGenericViewContext)
            {
                _listContext = newGenericViewContext;
                _listContext.Reset += GenericListContext_Reset;
                _listContext.PropertyChanged += GenericListContext_PropertyChanged;
                InvalidateVisual();
            }
        }

        #endregion properties values changed

        #region rendering

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Setting the size here makes the control's layout follow the viewport dimensions that
            // the view models report each time it repaints.
            Width = RenderWidth;
            Height = RenderHeight;

            if (_listContext == null)
            {
                DrawBackground(drawingContext);
                return;
            }

            DrawBackground(drawingContext);
            var rowsViewport = _listContext.RowArrayByViewport;
            if (rowsViewport == null)
            {
                return;
            }
            // Rows are stacked from the top at RowHeight each, and viewport position idxRow is
            // mapped to its model row index, which is what the selection is compared against; with
            // RowHeight 20 the fourth viewport row starts at 60.
            double currentRowTop = 0;
            for (int idxRow = 0; idxRow < rowsViewport.Length; idxRow++)
            {
                DrawRow(drawingContext, currentRowTop, _listContext.RowIdxByViewport(idxRow), rowsViewport[idxRow].Cells);
                currentRowTop += RowHeight;
            }
            // Runs after the rows are drawn, so a selected cell lying beyond the current offsets
            // has the rectangle from an earlier render cleared.
            SelectedCellOutsideViewport();
        }

        /// <summary>
        /// Draws one row cell by cell across the visible columns, records the selected cell's
        /// current rectangle, then outlines the row if it holds the selection.
        /// </summary>
        private void DrawRow(DrawingContext drawingContext, double currentRowTop, int idxRow, ICellViewModel[] cells)
        {
            _headerContext.ForEachTitleViewport((left, column, idx) => 
            {
                // Cells are matched to columns by ColumnId, not by position; a column with no
                // matching cell yields null, and DrawCell then draws nothing there.
                var cellViewModel = cells.FirstOrDefault(c => c.ColumnId == column.Id);
                var cellRect = new Rect(new Point(left, currentRowTop), new Size(column.Width, RowHeight));
                DrawCell(drawingContext, column, cellViewModel, cellRect);
                // The callback index is a viewport column position, so it is converted to a model
                // column index before it is compared with the selection.
                if (IsSelectedCellAt(idxRow, _listContext.ColumnIdxByViewport(idx)))
                {
                    // Refreshing the rectangle on every render keeps it in step with scrolling, so
                    // readers of PositionOnViewport can follow the cell.
                    _selectedCell.PositionOnViewport = cellRect;
                }
            });

            if (IsSelectedCellAt(idxRow))
            {
                // The border runs from x 0 across the width of all visible titles, not just the
                // selected cell, and uses a transparent fill so the row's content stays visible.
                var entireRowRect = new Rect(new Point(0, currentRowTop), new Size(_headerContext.TitlesViewportWidth, RowHeight));
                drawingContext.DrawRectangle(Brushes.Transparent, SelectedRowBorderPen, entireRowRect);
                
            }
        }

        /// <summary>
        /// Draws one cell: background first, then the value, as an icon for image columns and as
        /// centred text otherwise; a null cell draws nothing, and an empty value leaves only the
        /// background.
        /// </summary>
        private void DrawCell(DrawingContext drawContext, IColumnViewModel column, ICellViewModel cell, Rect cellRect)
        {
            if (cell == null)
            {
                return;
            }
            if (cell.Background != null)
            {
                drawContext.DrawRectangle(cell.Background, null, cellRect);
            }
            if (!String.IsNullOrEmpty(cell.Value))
            {
                if (column.IsImage)
                {
                    // In image columns the cell value is the icon's resource file name; a missing
                    // or undecodable icon leaves just the background.
                    var imageSource = ImageSourceFromEmbeddedResource(cell.Value);
                    if (imageSource != null)
                    {
                        var imageRect = DetermineImageRect(cellRect, imageSource);
                        drawContext.DrawImage(imageSource, imageRect);
                    }
                }
                else
                {
                    DrawText(drawContext, cell.Value, column.Width, cell.Foreground, cellRect.TopLeft);
                }
            }
        }

        /// <summary>
        /// Fits the image into the cell, keeping its aspect ratio and never enlarging it past its
        /// own size, then centres it. Example: a 40x20 cell and a 32x32 image start at width 32 and
        /// height 20; the ratio height 32 exceeds 20, so width shrinks to 20, and the 20x20 rect
        /// sits 10 right of the cell's left edge, at its top.
        /// </summary>
        private Rect DetermineImageRect(Rect cellRect, ImageSource image)
        {
            double aspectRatio = image.Width / image.Height;
            double width = Math.Min(cellRect.Width, image.Width);
            double height = Math.Min(cellRect.Height, image.Height);
            double heightAdjustedByRatio = width / aspectRatio;
            if (heightAdjustedByRatio <= height)
            {
                height = heightAdjustedByRatio;
            }
            else
            {
                double widthAdjustedByRatio = height * aspectRatio;
                if (widthAdjustedByRatio < width)
                {
                    width = widthAdjustedByRatio;
                }
            }
            var imageOffset = new Point(AlignAtCenter(cellRect.Left, cellRect.Width, width), AlignAtCenter(cellRect.Top, cellRect.Height, height));
            return new Rect(imageOffset, new Size(width, height));
        }

        #endregion rendering

        #region Selected Cell

        /// <summary>
        /// The current selection, or null; it holds model row and column indices plus the cell's
        /// last known rectangle in the viewport.
        /// </summary>
        private SelectedCellOnViewport _selectedCell;

        private bool IsSelectedCellAt(int idxRow, int idxColumn)
        {
            return IsSelectedCellAt(idxRow) && _selectedCell.ColumnIndex == idxColumn;
        }

        private bool IsSelectedCellAt(int idxRow)
        {
            return _selectedCell != null && _selectedCell.RowIndex == idxRow;
        }
        #endregion  Selected Cell
        #region Context

        private GenericListViewModel _listContext;

        #endregion Context

        #region mouse up

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            _detMouseLeftButtonDrag.ButtonDown(e.GetPosition(this));
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);

            // A press that did not become a drag selects the cell under the pointer and reports
            // it; the selection is null when the click hit no cell. The detector is reset either
            // way, ready for the next press.
            if (!_detMouseLeftButtonDrag.IsDragging)
            {
                MouseDownBaseAction(e);
                _listContext?.OnCellMouseLeftButtonDown(_selectedCell);
            }
            _detMouseLeftButtonDrag.Reset();
        }

        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonDown(e);
            // The right button selects and reports as soon as it is pressed, with no drag check.
            MouseDownBaseAction(e);
            _listContext?.OnCellMouseRightButtonDown(_selectedCell);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                _detMouseLeftButtonDrag.Move(e.GetPosition(this)); 
            }
        }

        private DetectorMouseDrag _detMouseLeftButtonDrag;

        private void MouseDownBaseAction(MouseButtonEventArgs e)
        {
            var point = e.GetPosition(this);
            var selectedCell = CreateCellOnViewportAt(point);
            // The selection is replaced and the control repainted when the hit cell differs from
            // the current one or either is null, so a click outside the cells clears the
            // selection.
            if (_selectedCell == null || selectedCell == null || !_selectedCell.Equals(selectedCell))
            {
                _selectedCell = selectedCell;
                InvalidateVisual();
            }
        }

        /// <summary>
        /// Hit-tests a point against the viewport and returns a selection for the cell there; it
        /// returns null with no list context, below the last row, or outside the visible columns.
        /// </summary>
        private SelectedCellOnViewport CreateCellOnViewportAt(Point point)
        {
            if (_listContext == null)
            {
                return null;
            }
            // Truncation gives the viewport row under the pointer: with RowHeight 20, Y 45 gives
            // row 2, whose cell rectangle starts at 40.
            int idxViewport = (int)(point.Y / RowHeight);
            var idxRow = _listContext.RowIdxByViewport(idxViewport);
            if (idxRow >= _listContext.CountRow)
            {
                return null;
            }
            double startColumn = 0;
            IColumnViewModel column = null;
            // The callback hands back the left edge and the column under X; column stays null if
            // it never runs.
            bool isOutside = _listContext.PositionOutOfTitlesViewport(point.X, (startTitle, title) =>
            {
                startColumn = startTitle;
                column = title;
            });
            
            if (column == null || isOutside)
            {
                return null;
            }
            
            return new SelectedCellOnViewport(new Rect(new Point(startColumn, idxViewport * RowHeight), new Size(column.Width, RowHeight)), idxRow, column.Index);
        }

        #endregion mouse up

        #region event

        private void GenericListContext_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            InvalidateVisual();
        }

        /// <summary>
        /// A reset of the list drops the selection; the rectangle is cleared first, so anything
        /// watching the position sees it cleared before the reference is released.
        /// </summary>
        private void GenericListContext_Reset(object sender, EventArgs e)
        {
            ResetSelectedCellPositionOnViewport();
            _selectedCell = null;
        }

        private void SelectedCellOutsideViewport()
        {
            if (_selectedCell != null && IsCellOutsideViewport())
            {
                _selectedCell.PositionOnViewport = null;
            }
        }

        private void ResetSelectedCellPositionOnViewport()
        {
            if(_selectedCell != null)
            {
                _selectedCell.PositionOnViewport = null;
            }
        }

        /// <summary>
        /// Compares the selection's model indices with the first and last visible row and column,
        /// bounds inclusive; it needs a non-null _listContext, which OnRender checks before
        /// calling.
        /// </summary>
        private bool IsCellOutsideViewport()
        {
            if (_selectedCell.ColumnIndex < _listContext.OffsetHorizontal)
            {
                return true;
            }
            if (_selectedCell.RowIndex < _listContext.OffsetVertical)
            {
                return true;
            }
            if (_selectedCell.ColumnIndex > _listContext.RightViewportIndex)
            {
                return true;
            }
            if (_selectedCell.RowIndex > _listContext.BottomViewportIndex)
            {
                return true;
            }

            return false;
        }

        #endregion event
    }
}
