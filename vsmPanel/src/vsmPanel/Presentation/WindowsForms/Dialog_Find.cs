using System;
using System.Drawing;
using System.Windows.Forms;

namespace vsmPanel.Presentation.WindowsForms
{
    /// <summary>
    /// Asks for the text to search for in the matrix labels. It opens with the previous search
    /// text; FindString holds the entered text once the dialog closes with OK.
    /// </summary>
    public class Dialog_Find : Form
    {
        private readonly TextBox _findTextBox;

        public Dialog_Find(string findString)
        {
            Text = "Find";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(300, 84);

            var label = new Label { Text = "Find what:", Location = new Point(12, 14), AutoSize = true };
            _findTextBox = new TextBox { Text = findString ?? string.Empty, Location = new Point(84, 11), Width = 204 };
            var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(132, 48), Size = new Size(75, 24) };
            var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(213, 48), Size = new Size(75, 24) };

            Controls.AddRange(new Control[] { label, _findTextBox, okButton, cancelButton });
            AcceptButton = okButton;
            CancelButton = cancelButton;
            ActiveControl = _findTextBox;
            _findTextBox.SelectAll();
        }

        public string FindString => _findTextBox.Text;
    }
}
