using System;
using System.Windows.Forms;

namespace vsmPanel.Lib.Controls.Forms
{
	/// <summary>
	/// Tool strip whose items respond to the click that activates its window. A plain ToolStrip
	/// lets that first click only activate the window, so an item needs a second click.
	/// </summary>
	public class OneClickToolStrip : ToolStrip
	{
		const int WM_MOUSEACTIVATE = 0x21;
		const int MA_ACTIVATE = 1;
		const int MA_ACTIVATEANDEAT = 2;

		protected override void WndProc(ref Message m)
		{
			base.WndProc(ref m);

			// Activate the window, but pass the click on instead of discarding it.
			if (m.Msg == WM_MOUSEACTIVATE && m.Result == MA_ACTIVATEANDEAT)
				m.Result = MA_ACTIVATE;
		}
	}
}
