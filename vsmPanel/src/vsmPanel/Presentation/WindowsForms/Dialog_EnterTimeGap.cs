using System;
using System.Drawing;
using System.Windows.Forms;

namespace vsmPanel.Presentation.WindowsForms
{
	/// <summary>
	/// Asks for the minimum length of a gap between events that the next-gap search looks for.
	/// </summary>
	public class Dialog_EnterTimeGap : Form
	{
		private readonly DateTimePicker _gapPicker;

		public Dialog_EnterTimeGap(TimeSpan gap)
		{
			var label = new Label { Text = "Minimum gap:", AutoSize = true, Location = new Point(8, 12) };
			_gapPicker = new DateTimePicker
			{
				Format = DateTimePickerFormat.Custom,
				CustomFormat = "HH:mm:ss",
				ShowUpDown = true,
				Location = new Point(100, 8),
				Size = new Size(90, 20),
				Value = WinFormsTools.TimeSpanToTime(gap)
			};
			var buttonOK = new Button { Text = "OK", DialogResult = DialogResult.OK, FlatStyle = FlatStyle.System, Location = new Point(56, 44), Size = new Size(64, 24) };
			var buttonCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, FlatStyle = FlatStyle.System, Location = new Point(126, 44), Size = new Size(64, 24) };

			Controls.AddRange(new Control[] { label, _gapPicker, buttonOK, buttonCancel });
			AcceptButton = buttonOK;
			CancelButton = buttonCancel;
			ClientSize = new Size(200, 76);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowIcon = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Time Gap";
		}

		/// <summary>
		/// The gap as entered; read it after an OK result.
		/// </summary>
		public TimeSpan GapValue => _gapPicker.Value.TimeOfDay;
	}
}
