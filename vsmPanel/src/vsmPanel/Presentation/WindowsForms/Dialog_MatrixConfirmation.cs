using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace vsmPanel.Presentation.WindowsForms
{
    /// <summary>
    /// Lists the crosspoint changes a connect would make (target, its current source, the new
    /// source, whether the target is locked) and lets the operator confirm with OK or drop them
    /// with Cancel.
    /// </summary>
    public class Dialog_MatrixConfirmation : Form
    {
        /// <summary>
        /// items is read once here. The list keeps its own strings, so later changes to the items
        /// do not show.
        /// </summary>
        public Dialog_MatrixConfirmation(IEnumerable<ChangeConfirmationItem> items)
        {
            Text = "Confirmation";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(480, 260);

            var label = new Label { Text = "Do you want to connect?", Location = new Point(12, 12), AutoSize = true };
            var listView = new ListView
            {
                View = View.Details,
                FullRowSelect = true,
                HeaderStyle = ColumnHeaderStyle.Nonclickable,
                Location = new Point(12, 36),
                Size = new Size(456, 176),
            };
            listView.Columns.Add("Target", 130);
            listView.Columns.Add("Current source", 130);
            listView.Columns.Add("New source", 130);
            listView.Columns.Add("Locked", 60);
            foreach (var item in items)
            {
                // The cell order must match the four columns added above.
                listView.Items.Add(new ListViewItem(new[]
                {
                    item.TargentName, item.CurrentSourceName, item.NewSourceName, item.IsTargetLocked ? "Yes" : string.Empty,
                }));
            }

            var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(312, 224), Size = new Size(75, 24) };
            var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(393, 224), Size = new Size(75, 24) };

            Controls.AddRange(new Control[] { label, listView, okButton, cancelButton });
            AcceptButton = okButton;
            CancelButton = cancelButton;
            // OK has the initial focus, so Enter or Space confirms at once and Escape cancels.
            ActiveControl = okButton;
        }
    }
}
