/*
 * A Panel that paints with double buffering and adds three events for a drawing surface: MouseZoom
 * for Ctrl plus wheel, and BeforePaint and AfterPaint, which bracket the base handling of each
 * paint message.
 */
using System;
using System.Windows.Forms;


namespace vsmPanel.Lib.Controls.Forms
{
	public class CanvasPanel : Panel
	{
		public delegate void MouseZoomHandler(object oSender, MouseEventArgs oArgs);
		/// <summary>
		/// Called when a mouse zoom occurred.
		/// </summary>
		public event MouseZoomHandler MouseZoom;
		protected virtual void OnMouseZoom(MouseEventArgs oArgs)
		{
			if (MouseZoom != null) MouseZoom(this, oArgs);
		}

		public event EventHandler BeforePaint;
		protected virtual void OnBeforePaint()
		{
			if (BeforePaint != null) BeforePaint(this, EventArgs.Empty);
		}

		public event EventHandler AfterPaint;
		protected virtual void OnAfterPaint()
		{
			if (AfterPaint != null) AfterPaint(this, EventArgs.Empty);
		}

		private System.ComponentModel.IContainer components;

		public CanvasPanel()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint,	true);
			SetStyle(ControlStyles.UserPaint,				true);
			// OptimizedDoubleBuffer only takes effect together with UserPaint and
			// AllPaintingInWmPaint, so all three are set.
			SetStyle(ControlStyles.OptimizedDoubleBuffer,	true);

			DoubleBuffered = true;

			InitializeComponent();
		}

		protected override void WndProc(ref Message m)
		{
			// 0xF is the Win32 WM_PAINT message; raising the events around base.WndProc lets
			// handlers act before and after OnPaint draws.
			if (m.Msg == 0xF)
			{
				OnBeforePaint();
				base.WndProc(ref m);
				OnAfterPaint();
			}
			else
				base.WndProc(ref m);
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			// Without Ctrl the normal wheel handling runs and raises MouseWheel; with Ctrl it is
			// skipped and MouseZoom gets the same args, whose Delta sign gives the direction.
			if ((Control.ModifierKeys & Keys.Control) == 0)
			{
				base.OnMouseWheel(e);
				return;
			}

			OnMouseZoom(e);
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion
	}
}
