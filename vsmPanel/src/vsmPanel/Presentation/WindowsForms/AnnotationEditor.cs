/*
 * Edits an event's comment and its channel's permitted annotations in a three-column grid of
 * title, text and an edit icon. Row 0 is always the comment, and each further row is an annotation
 * linked to its channel index through _rowIndexToAnnotationIndexMap. Each text cell keeps the full
 * text in its Tag and a ReplaceMultiline form in its Value, and text with line breaks is edited in
 * Dialog_MultilineText rather than in the grid. Edits go into the Tag and into _annotationCache,
 * keyed by title, which outlives SetContext calls. CommitData copies the Tags back into the event,
 * so SetContext must run first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using vsmPanel.Data;
using vsmPanel.Lib.Extensions;

namespace vsmPanel.Presentation.WindowsForms;

public class AnnotationEditor : UserControl
{
    private const int EditColumnIndex = 2;
    private const int TitleColumnIndex = 0;
    private const int CommentColumnIndex = 1;
    /// <summary>
    /// Holds the last text entered for each row title across SetContext calls, so a new context
    /// shows earlier edits in place of stored values.
    /// </summary>
    private readonly Dictionary<string, string> _annotationCache = new();
    /// <summary>
    /// Maps a grid row index to a channel annotation index; row 0, the comment, is never in it.
    /// </summary>
    private readonly Dictionary<int, int> _rowIndexToAnnotationIndexMap = new();
    private const string Comment = "Comment";

    /// <summary>
    /// Set by arrow keys and when the multiline dialog opens; the next selection change consumes it
    /// through TryShiftCell.
    /// </summary>
    private bool _doChangeNextCell;

    private ScheduledEvent _event;

    private IContainer components;
    private DataGridView annotationDataGridView;
    private DataGridViewTextBoxColumn titleColumn;
    private DataGridViewTextBoxColumn textColumn;
    private DataGridViewImageColumn editColumn;

    public AnnotationEditor()
    {
        InitializeComponent();
        annotationDataGridView.Columns["titleColumn"].ReadOnly = true;

        annotationDataGridView.KeyDown += AnnotationDataGridView_KeyDown;
        annotationDataGridView.CellClick += AnnotationDataGridView_CellClick;
        annotationDataGridView.CellEndEdit += AnnotationDataGridView_CellEndEdit;
        annotationDataGridView.SelectionChanged += AnnotationDataGridView_SelectionChanged;
        annotationDataGridView.CurrentCellChanged += AnnotationDataGridView_CurrentCellChanged;
    }

    /// <summary>
    /// The comment row shows the event's comment when IsVisible holds for it, else a cached
    /// comment, else empty. Annotation rows follow the channel's order and skip indices it does not
    /// permit. A cached text for the same title overrides the event's stored text, and a null
    /// channel leaves only the comment row.
    /// </summary>
    public void SetContext(AnnotationEditorContext context)
    {
        _event = context.ScheduledEvent;

        string commentText = _event.Comment.IsVisible() ? _event.Comment : 
            _annotationCache.ContainsKey(Comment) ? _annotationCache[Comment] : string.Empty;

        _rowIndexToAnnotationIndexMap.Clear();

        annotationDataGridView.Rows.Clear();
        annotationDataGridView.Rows.Add(Comment, commentText.ReplaceMultiline("..."));
        annotationDataGridView.Rows[0].Cells[CommentColumnIndex].Tag = commentText;
        annotationDataGridView.Rows[0].Cells[TitleColumnIndex].ReadOnly = true;

        IDictionary<int, string> annotations = _event.Annotations ?? new Dictionary<int, string>();
        if (context.Channel != null)
        {
            SchedulingChannel channel = context.Channel;
            foreach (var item in channel.Annotations)
            {
                int index = item.Index;
                if (!channel.IsAnnotationPermitted(index))
                    continue;

                string annotationText = string.Empty;
                if (annotations.ContainsKey(index))
                    annotationText = annotations[index];
                if (_annotationCache.ContainsKey(item.Title))
                    annotationText = _annotationCache[item.Title];

                int row = annotationDataGridView.Rows.Add(item.Title, annotationText.ReplaceMultiline("..."));
                annotationDataGridView.Rows[row].Cells[CommentColumnIndex].Tag = annotationText;
                _rowIndexToAnnotationIndexMap.Add(row, index);
            }
        }
    }

    /// <summary>
    /// Sets row 0 and the cache without calling back into the parent dialog.
    /// </summary>
    public void SetDefaultComment(string comment)
    {
        SetComment(0, comment);
    }

    /// <summary>
    /// Writes row 0's full text to the event comment and each mapped row's full text to its
    /// annotation index, adding missing keys and overwriting existing ones.
    /// </summary>
    public void CommitData()
    {
        string comment = GetComment(0);
        if (comment != _event.Comment)
        {
            _event.Comment = comment;
        }

        foreach (KeyValuePair<int, int> kvp in _rowIndexToAnnotationIndexMap)
        {
            if (_event.Annotations.ContainsKey(kvp.Value))
            {
                _event.Annotations[kvp.Value] = GetComment(kvp.Key);
            }
            else
            {
                _event.Annotations.Add(kvp.Value, GetComment(kvp.Key));
            }
        }
    }

    /// <summary>
    /// Clicks on the text or edit column may open the multiline dialog; header clicks (row -1) and
    /// title-column clicks are ignored.
    /// </summary>
    private void AnnotationDataGridView_CellClick(object sender, DataGridViewCellEventArgs e)
    {
        int rowIndex = e.RowIndex;
        int colIndex = e.ColumnIndex;

        if (rowIndex >= 0 && colIndex > 0)
        {
            TryOpenMultilineEditor(rowIndex, colIndex);
        }
    }

    /// <summary>
    /// After editing in the grid, the typed value becomes the full text in both the Tag and the
    /// cache. Finishing the comment row moves focus to the OK button when the parent is
    /// Dialog_ScheduleEvent.
    /// </summary>
    private void AnnotationDataGridView_CellEndEdit(object sender, DataGridViewCellEventArgs e)
    {
        int rowIndex = e.RowIndex;
        int colIndex = e.ColumnIndex;

        string title = annotationDataGridView.Rows[rowIndex].Cells[TitleColumnIndex].Value as string;
        string comment = annotationDataGridView.Rows[rowIndex].Cells[colIndex].Value as string;

        annotationDataGridView.Rows[rowIndex].Cells[colIndex].Tag = comment;
        _annotationCache[title] = comment;

        if (rowIndex == 0 && Parent is Dialog_ScheduleEvent dialog)
            dialog.FocusOkButton();
    }

    /// <summary>
    /// Handles Tab here so it wraps across rows and columns. Tab advances one column and goes from
    /// the last column to column 0 of the next row; Shift+Tab goes back. With three columns, Tab
    /// from the last cell of the last row lands on row 0, column 0, and Shift+Tab from row 0,
    /// column 0 lands on the last row's edit column.
    /// </summary>
    private void AnnotationDataGridView_KeyDown(object sender, KeyEventArgs e)
    {
        DataGridViewCell currentCell = (sender as DataGridView)?.CurrentCell;
        if (currentCell != null && 
            e.KeyCode == Keys.Tab)
        {
            e.Handled = true;

            int currentRowIndex = currentCell.RowIndex;
            int currentColIndex = currentCell.ColumnIndex;

            int targetColIndex = e.Shift ? (currentColIndex > 0 ? currentColIndex - 1 : annotationDataGridView.ColumnCount - 1) : 
                (currentColIndex < annotationDataGridView.ColumnCount - 1 ? currentColIndex + 1 : 0);

            int targetRowIndex = e.Shift ? (currentColIndex > 0 ? currentRowIndex : currentRowIndex - 1) : 
                (currentColIndex < annotationDataGridView.ColumnCount - 1 ? currentRowIndex : currentRowIndex + 1);
            if (targetRowIndex < 0 || targetRowIndex >= annotationDataGridView.RowCount)
                targetRowIndex = targetRowIndex < 0 ? annotationDataGridView.RowCount - 1 : 0;
                
            annotationDataGridView.CurrentCell = annotationDataGridView.Rows[targetRowIndex].Cells[targetColIndex];

            TryShiftCell();
            return;
        }

        // Arrow keys only arm the flag; the grid moves the cell itself, and the SelectionChanged
        // that follows runs TryShiftCell.
        if ((e.KeyCode == Keys.Left) || (e.KeyCode == Keys.Right) || (e.KeyCode == Keys.Up) || (e.KeyCode == Keys.Down))
        {
            _doChangeNextCell = true;
        }
    }

    /// <summary>
    /// Acts only while the flag is armed and the current cell is in the text column. On the last
    /// row it clears the selection and gives focus to the parent's OK button, and it resets the
    /// flag in either case.
    /// </summary>
    private void TryShiftCell()
    {
        DataGridViewCell currentCell = annotationDataGridView.CurrentCell;
        if (_doChangeNextCell &&
            currentCell != null &&
            currentCell.ColumnIndex == CommentColumnIndex)
        {
            int rowIndex = currentCell.RowIndex;

            if (annotationDataGridView.Rows.Count > (rowIndex + 1))
            { 
                currentCell = (annotationDataGridView.Rows[rowIndex + 1].Cells[CommentColumnIndex].Tag as string)!.Contains('\r') ? 
                    annotationDataGridView.Rows[rowIndex + 1].Cells[TitleColumnIndex] : 
                    annotationDataGridView.Rows[rowIndex + 1].Cells[CommentColumnIndex];
            }
            else
            {
                annotationDataGridView.ClearSelection();
                ((Dialog_ScheduleEvent)Parent).FocusOkButton();
            }

            _doChangeNextCell = false;
        }
    }

    /// <summary>
    /// The flag is cleared after every selection change, so it covers at most one move.
    /// </summary>
    private void AnnotationDataGridView_SelectionChanged(object sender, EventArgs e)
    {
        if (_doChangeNextCell)
        {
            TryShiftCell();
        }
        _doChangeNextCell = false;
    }

    /// <summary>
    /// Entering the text column (index 1) opens the multiline dialog when that row's text has a
    /// carriage return; single-line text stays editable in the grid.
    /// </summary>
    private void AnnotationDataGridView_CurrentCellChanged(object sender, EventArgs e)
    {
        DataGridViewCell currentCell = (sender as DataGridView)?.CurrentCell;
        if (currentCell != null)
        {
            int rowIndex = currentCell.RowIndex;
            int colIndex = currentCell.ColumnIndex;
            
            if (colIndex > TitleColumnIndex && 
                colIndex < EditColumnIndex)
            {
                TryOpenMultilineEditor(rowIndex, colIndex);
            }
        }
    }

    /// <summary>
    /// Reads the full text from Tag rather than the shortened display Value.
    /// </summary>
    private string GetComment(int rowIndex)
    {
        return annotationDataGridView.Rows[rowIndex].Cells[CommentColumnIndex].Tag as string;
    }

    public string GetTitle(int rowIndex)
    {
        return annotationDataGridView.Rows[rowIndex].Cells[TitleColumnIndex].Value as string;
    }

    /// <summary>
    /// Stores value as the display Value, the full-text Tag and the cache entry. With updateParent
    /// set, a change to row 0 is also pushed to the parent dialog's comment.
    /// </summary>
    private void SetComment(int rowIndex,
                            string value,
                            bool updateParent = false)
    {
        annotationDataGridView.Rows[rowIndex].Cells[CommentColumnIndex].Value = value.ReplaceMultiline("...");
        annotationDataGridView.Rows[rowIndex].Cells[CommentColumnIndex].Tag = value;

        string title = annotationDataGridView.Rows[rowIndex].Cells[TitleColumnIndex].Value as string;
        _annotationCache[title] = value;

        if ((rowIndex == 0) &&
            updateParent &&
            Parent is Dialog_ScheduleEvent dialog)
        {
            dialog.SetComment(value);
        }
    }

    /// <summary>
    /// Opens the dialog when the edit column is hit, or when the cell's full text contains '\r'.
    /// Edit-column cells never get a Tag, so they depend on the column test. The dialog always
    /// receives the row's title and its text-column Tag, and the bounds are checked first because
    /// both clicks and cell changes call this method.
    /// </summary>
    private void TryOpenMultilineEditor(int rowIndex,
                                        int colIndex)
    {
        if ((annotationDataGridView.Rows.Count > rowIndex) &&
            (annotationDataGridView.Columns.Count > colIndex))
        {
            _doChangeNextCell = false;
            string cellText = annotationDataGridView.Rows[rowIndex].Cells[colIndex].Tag as string;

            if ((colIndex == EditColumnIndex &&
                 rowIndex > -1) || 
                (cellText != null && cellText.Contains('\r')))
            { 
                using (Dialog_MultilineText dialog = new Dialog_MultilineText(GetTitle(rowIndex), GetComment(rowIndex)))
                {
                    _doChangeNextCell = true;
                    dialog.StartPosition = FormStartPosition.CenterParent;
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                    {
                        // Only OK applies the text; passing true for updateParent lets a comment
                        // edit reach the parent dialog.
                        SetComment(rowIndex, dialog.UserText, true);
                    }
                }
            }
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// The grid allows no added or deleted rows, has single selection and no row headers, and has
    /// wrapping title and text columns plus a fixed 20-pixel column with the edit icon.
    /// </summary>
    private void InitializeComponent()
    {
            DataGridViewCellStyle dataGridViewCellStyle1 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle2 = new DataGridViewCellStyle();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(AnnotationEditor));
            annotationDataGridView = new DataGridView();
            titleColumn = new DataGridViewTextBoxColumn();
            textColumn = new DataGridViewTextBoxColumn();
            editColumn = new DataGridViewImageColumn();
            ((ISupportInitialize)annotationDataGridView).BeginInit();
            SuspendLayout();
            // 
            // annotationDataGridView
            // 
            annotationDataGridView.AllowUserToAddRows = false;
            annotationDataGridView.AllowUserToDeleteRows = false;
            annotationDataGridView.AllowUserToResizeRows = false;
            annotationDataGridView.BackgroundColor = System.Drawing.SystemColors.Window;
            annotationDataGridView.BorderStyle = BorderStyle.None;
            annotationDataGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            annotationDataGridView.Columns.AddRange(new DataGridViewColumn[] { titleColumn, textColumn, editColumn });
            annotationDataGridView.Dock = DockStyle.Fill;
            annotationDataGridView.Location = new System.Drawing.Point(0, 0);
            annotationDataGridView.MultiSelect = false;
            annotationDataGridView.Name = "annotationDataGridView";
            annotationDataGridView.RowHeadersVisible = false;
            annotationDataGridView.Size = new System.Drawing.Size(701, 384);
            annotationDataGridView.TabIndex = 0;
            // 
            // titleColumn
            // 
            dataGridViewCellStyle1.WrapMode = DataGridViewTriState.True;
            titleColumn.DefaultCellStyle = dataGridViewCellStyle1;
            titleColumn.FillWeight = 134.7716F;
            titleColumn.HeaderText = "Title";
            titleColumn.Name = "titleColumn";
            titleColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
            titleColumn.Width = 250;
            // 
            // textColumn
            // 
            dataGridViewCellStyle2.WrapMode = DataGridViewTriState.True;
            textColumn.DefaultCellStyle = dataGridViewCellStyle2;
            textColumn.FillWeight = 134.7716F;
            textColumn.HeaderText = "Text";
            textColumn.Name = "textColumn";
            textColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
            textColumn.Width = 425;
            // 
            // editColumn
            // 
            editColumn.HeaderText = "";
            editColumn.Image = (Image)resources.GetObject("editColumn.Image");
            editColumn.MinimumWidth = 20;
            editColumn.Name = "editColumn";
            editColumn.Resizable = DataGridViewTriState.False;
            editColumn.Width = 20;
            // 
            // AnnotationEditor
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(annotationDataGridView);
            Name = "AnnotationEditor";
            Size = new System.Drawing.Size(701, 384);
            ((ISupportInitialize)annotationDataGridView).EndInit();
            ResumeLayout(false);
    }
}

/// <summary>
/// Pairs the event being edited with the channel that supplies its annotation rows; Channel may be
/// null, which leaves only the comment row.
/// </summary>
public sealed class AnnotationEditorContext
{
    public AnnotationEditorContext(ScheduledEvent scheduledEvent,
                            SchedulingChannel channel)
    {
        ScheduledEvent = scheduledEvent;
        Channel = channel;

    }

    public ScheduledEvent ScheduledEvent { get; }
    public SchedulingChannel Channel { get; }
}
