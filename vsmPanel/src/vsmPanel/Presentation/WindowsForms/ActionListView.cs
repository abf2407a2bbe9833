/*
 * Shows scheduled actions in a details list view, each row with a stage icon, a running number and
 * up to three text columns cut from the action's text. SetActions builds the rows and tags each
 * one with its ScheduledAction, so GetActions, GetItemStage and the sorter can read the action
 * back. ItemComparer orders rows by the bits of their EventStage. RemoveSelected and ShiftSelected
 * edit the rows in place, then UpdateNumbers rewrites the first column so the numbers follow
 * display order. Stage images are drawn once per stage value and cached in the image list under
 * the stage's string form.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using vsmPanel.Data;

namespace vsmPanel.Presentation.WindowsForms;

public class ActionListView : UserControl
{
    private IContainer components;
    private ListView listViewActions;
    private ColumnHeader columnHeaderNumber;
    private ColumnHeader columnHeaderAction;
    private ColumnHeader columnHeaderTarget;
    private ImageList imageListActions;
    private ColumnHeader columnHeaderSource;

    /// <summary>
    /// Raised with empty arguments for every SelectedIndexChanged of the inner list; HasSelection
    /// tells whether anything is selected.
    /// </summary>
    public event EventHandler SelectionChanged;

    protected virtual void OnSelectionChanged()
    {
        SelectionChanged?.Invoke(this, EventArgs.Empty);
    }

    public ActionListView()
    {
        InitializeComponent();
        // ShiftSelected only swaps neighbours of equal stage, so its moves never cross the stage
        // groups this comparer forms.
        listViewActions.ListViewItemSorter = 
            new ItemComparer();
    }

    /// <summary>
    /// Rebuilds all rows from actions. Items are built outside the list and added in one AddRange
    /// between BeginUpdate and EndUpdate, so the control repaints once. The numbers set here are
    /// provisional, because UpdateNumbers rewrites them from the final order.
    /// </summary>
    public void SetActions(IEnumerable<ScheduledAction> actions)
    {
        ListViewItem[] items = actions.Select(action => new ListViewItem
        {
            Tag = action
        }).ToArray();

        for (int i = 0; i < items.Length; i++)
        {
            ScheduledAction action = (ScheduledAction)items[i].Tag;
            items[i].Text = (i + 1).ToString();

            // The stage's string form is the image key, so each distinct stage value, including
            // combined flags, is drawn once and reused by later rows.
            string stage = action.EventStage.ToString();
            if (imageListActions.Images.ContainsKey(stage))
            {
                items[i].ImageKey = stage;
            }
            else
            {
                Bitmap bitmap = GetEventStageBitmap(action.EventStage, false);
                if (bitmap != null)
                {
                    items[i].ImageKey = stage;
                    imageListActions.Images.Add(stage, bitmap);
                }
            }

            // The text is cut at tabs and the other listed separators, and empty pieces are
            // dropped. The first three fields fill the Action, Target and Source columns, later
            // fields are ignored, and fewer fields leave the later columns blank.
            string[] fields = action.Text.Split(new[]
            {
                "\t",
                "«",
                "�"
            }, StringSplitOptions.RemoveEmptyEntries);
            if (fields.Length != 0)
                items[i].SubItems.Add(FormatElementString(fields[0]));

            if (fields.Length > 1)
                items[i].SubItems.Add(FormatElementString(fields[1]));

            if (fields.Length > 2)
                items[i].SubItems.Add(FormatElementString(fields[2]));
        }

        listViewActions.BeginUpdate();
        listViewActions.Items.Clear();
        listViewActions.Items.AddRange(items);
        listViewActions.EndUpdate();
        UpdateNumbers();
    }

    /// <summary>
    /// Draws the icon of each stage flag set in eStage side by side, starting at the lowest bit,
    /// with the stage-to-stage spacer between neighbours. The canvas is 40x16, or 80x32 when bLarge
    /// is set; images are drawn unscaled, so anything past the right edge is cut off.
    /// </summary>
    public static Bitmap GetEventStageBitmap(EventStage eStage, bool bLarge)
    {
        int width = bLarge ? 80 : 40, height = bLarge ? 32 : 16;
        Bitmap b = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
        int iCount = 0;
        Image imgStageSpacer = Images.StageToStage;

        using (Graphics g = Graphics.FromImage(b))
        {
            int offset = 0;
            // bMask walks 0x01, 0x02 up to 0x80; shifting 0x80 gives 0x100, which the byte
            // assignment truncates to 0, so the loop ends after eight bits.
            for (byte bMask = 0x01; bMask != 0; bMask <<= 1)
            {
                EventStage eStageSep = (EventStage)((byte)eStage & bMask);
                // Masking isolates one flag; for example, a stage of 0x05 yields 0x01 and then
                // 0x04, each drawn on its own. Bits with no resource image are skipped and leave
                // no gap.
                if (eStageSep == EventStage.None) continue;
                Bitmap iconStage = GetEventStageResourceBitmap(eStageSep, bLarge);
                if (iconStage == null) continue;
                if (iCount > 0)
                {
                    g.DrawImageUnscaled(imgStageSpacer, offset, 0);
                    offset += imgStageSpacer.Width;
                }
                g.DrawImageUnscaled(iconStage, offset, 0);
                offset += iconStage.Width;
                iCount++;
            }
        }

        return b;
    }

    /// <summary>
    /// Maps a single stage flag to its icon; combined or unknown values return null, which
    /// GetEventStageBitmap skips.
    /// </summary>
    public static Bitmap GetEventStageResourceBitmap(EventStage eStage, bool bLarge)
    {
        switch (eStage)
        {
            case EventStage.PrerollCommands:
                return bLarge ? Images.PrerollLarge : Images.Preroll;
            case EventStage.BeginCommands:
                return bLarge ? Images.BeginLarge : Images.Begin;
            case EventStage.EndCommands:
                return bLarge ? Images.EndLarge : Images.End;
            case EventStage.ReleaseCommands:
                return bLarge ? Images.ReleaseLarge : Images.Release;
        }
        return null;
    }

    /// <summary>
    /// Input of length two or less is only trimmed. Longer input is trimmed, loses one pair of
    /// enclosing double quotes, and is trimmed again, so ` "Play" ` becomes Play.
    /// </summary>
    private string FormatElementString(string sElement)
    {
        if (sElement != null && sElement.Length > 2)
        {
            sElement = sElement.Trim();
            if (sElement.Length > 1 && sElement[0] == '"' && sElement[sElement.Length - 1] == '"')
            {
                sElement = sElement.Substring(1, sElement.Length - 2);
            }
        }
        return sElement.Trim();
    }

    public void ScrollToEnd()
    {
        if (listViewActions.Items.Count > 0)
            listViewActions.EnsureVisible(listViewActions.Items.Count - 1);
    }

    /// <summary>
    /// Returns the actions in current display order and leaves out rows whose Tag is not a
    /// ScheduledAction.
    /// </summary>
    public IList<ScheduledAction> GetActions()
    {
        return listViewActions.Items.Cast<ListViewItem>()
            .Select(listViewItem => new { listViewItem, action = listViewItem.Tag as ScheduledAction })
            .Where(a => a.action != null)
            .Select(a => a.action)
            .ToArray();
    }

    /// <summary>
    /// Walks the indices forward without advancing after a removal, because the next row slides
    /// into the same index. Returns the count removed and renumbers only when that count is above
    /// zero.
    /// </summary>
    public int RemoveSelected()
    {
        int iRemoved = 0;
        listViewActions.BeginUpdate();
        for (int i = 0; i < listViewActions.Items.Count;)
        {
            if (listViewActions.Items[i].Selected)
            {
                listViewActions.Items.RemoveAt(i);
                iRemoved++;
                continue;
            }

            i++;
        }
        listViewActions.EndUpdate();
        if (iRemoved > 0)
            UpdateNumbers();
        return iRemoved;
    }

    /// <summary>
    /// Moves each selected row one place, but only past a neighbour with the same stage. Moving up,
    /// the i-th selected row must sit below index i, so a selected block already at the top stays
    /// put: with rows 0 and 3 selected, row 0 stays and row 3 moves to 2 if row 2 shares its stage.
    /// Moving down mirrors this: with five rows and rows 3 and 4 selected, neither moves.
    /// </summary>
    public void ShiftSelected(bool bUp)
    {
        listViewActions.BeginUpdate();

        // The selection is copied first because RemoveAt and Insert change the list during the
        // loop; for the same reason Index is read again for each item.
        ListViewItem[] selected =
            new ListViewItem[listViewActions.SelectedItems.Count];
        listViewActions.SelectedItems.CopyTo(selected, 0);

        int iMoved = 0;
        if (bUp)
        {
            for (int i = 0; i < selected.Length; i++)
            {
                int iItem = selected[i].Index;

                if (iItem > i
                    && GetItemStage(listViewActions.Items[iItem - 1]) == GetItemStage(selected[i]))
                {
                    listViewActions.Items.RemoveAt(iItem);
                    listViewActions.Items.Insert(iItem - 1, selected[i]);
                    iMoved++;
                }
            }
        }
        else
        {
            // The downward pass starts from the last selected row, so a lower row moves first and
            // frees the slot for the row above it.
            for (int i = selected.Length - 1; i >= 0; i--)
            {
                int iItem = selected[i].Index;

                if (iItem < (listViewActions.Items.Count - (selected.Length - i))
                    && GetItemStage(listViewActions.Items[iItem + 1]) == GetItemStage(selected[i]))
                {
                    listViewActions.Items.RemoveAt(iItem);
                    listViewActions.Items.Insert(iItem + 1, selected[i]);
                    iMoved++;
                }
            }
        }

        listViewActions.EndUpdate();

        if (iMoved > 0)
            UpdateNumbers();
    }

    /// <summary>
    /// Rows without a ScheduledAction tag count as EventStage.None.
    /// </summary>
    internal static EventStage GetItemStage(ListViewItem oItem)
    {
        if (oItem.Tag is ScheduledAction actionData)
        {
            return actionData.EventStage;
        }
        return EventStage.None;
    }

    /// <summary>
    /// A row whose stage has bit 1 set sorts before a row without it; ties go to bit 2, then bit 4,
    /// then bit 8. So stage 3 sorts before stage 2, and stage 3 before stage 1. Rows equal in these
    /// four bits compare as equal.
    /// </summary>
    class ItemComparer : IComparer<ListViewItem>, IComparer
    {
        public int Compare(ListViewItem x, ListViewItem y)
        {
            EventStage stageX = GetItemStage(x);
            EventStage stageY = GetItemStage(y);

            int iCompare = ((int)stageY & 1) - ((int)stageX & 1);
            if (iCompare == 0)
                iCompare = ((int)stageY & 2) - ((int)stageX & 2);
            if (iCompare == 0)
                iCompare = ((int)stageY & 4) - ((int)stageX & 4);
            if (iCompare == 0)
                iCompare = ((int)stageY & 8) - ((int)stageX & 8);

            return iCompare;
        }

        /// <summary>
        /// Non-generic overload, needed because ListViewItemSorter takes an IComparer.
        /// </summary>
        public int Compare(object x, object y)
        {
            return Compare((ListViewItem)x, (ListViewItem)y);
        }
    }

    /// <summary>
    /// Writes 1 to n into the first column in current display order.
    /// </summary>
    private void UpdateNumbers()
    {
        int iItem = 1;
        listViewActions.BeginUpdate();
        foreach (ListViewItem listViewItem in listViewActions.Items)
        {
            listViewItem.Text = iItem.ToString();
            iItem++;
        }
        listViewActions.EndUpdate();
    }

    public bool HasSelection => listViewActions.SelectedItems.Count > 0;

    private void listViewActions_SelectedIndexChanged(object sender, EventArgs e)
    {
        OnSelectionChanged();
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
    /// Sets up a details view with four columns and full-row selection that stays shown when focus
    /// leaves. The 32-bit image list is 40x16, matching the small stage bitmaps.
    /// </summary>
    private void InitializeComponent()
    {
            components = new Container();
            listViewActions = new ListView();
            columnHeaderNumber = new ColumnHeader();
            columnHeaderAction = new ColumnHeader();
            columnHeaderTarget = new ColumnHeader();
            columnHeaderSource = new ColumnHeader();
            imageListActions = new ImageList(components);
            SuspendLayout();
            // 
            // listViewActions
            // 
            listViewActions.Columns.AddRange(new ColumnHeader[] { columnHeaderNumber, columnHeaderAction, columnHeaderTarget, columnHeaderSource });
            listViewActions.Dock = DockStyle.Fill;
            listViewActions.FullRowSelect = true;
            listViewActions.HideSelection = false;
            listViewActions.Location = new System.Drawing.Point(0, 0);
            listViewActions.Name = "listViewActions";
            listViewActions.Size = new System.Drawing.Size(471, 258);
            listViewActions.SmallImageList = imageListActions;
            listViewActions.TabIndex = 0;
            listViewActions.UseCompatibleStateImageBehavior = false;
            listViewActions.View = System.Windows.Forms.View.Details;
            listViewActions.SelectedIndexChanged += listViewActions_SelectedIndexChanged;
            // 
            // columnHeaderNumber
            // 
            columnHeaderNumber.Text = "#";
            columnHeaderNumber.Width = 64;
            // 
            // columnHeaderAction
            // 
            columnHeaderAction.Text = "Action";
            columnHeaderAction.Width = 200;
            // 
            // columnHeaderTarget
            // 
            columnHeaderTarget.Text = "Target";
            columnHeaderTarget.Width = 109;
            // 
            // columnHeaderSource
            // 
            columnHeaderSource.Text = "Source";
            columnHeaderSource.Width = 116;
            // 
            // imageListActions
            // 
            imageListActions.ColorDepth = ColorDepth.Depth32Bit;
            imageListActions.ImageSize = new System.Drawing.Size(40, 16);
            imageListActions.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // ActionListView
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(listViewActions);
            Name = "ActionListView";
            Size = new System.Drawing.Size(471, 258);
            ResumeLayout(false);
    }
}
