/*
 * Edits one scheduled occurrence as a horizontal timeline of preroll start, begin, end and release
 * times, with the spans between them in boxes of their own. Setting Occurrence copies its rolls
 * and end/release actions into fields and calls Reflect. Reflect fills every box from the
 * occurrence, syncs the roll checkboxes, recomputes the past/present/future position and repaints.
 * Each box's Validated handler writes its edited value back to the occurrence and calls Reflect,
 * so the derived boxes follow. The canvas Paint handler places its bands, arrows and markers from
 * the boxes' positions, so moving a box in the layout moves the drawing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using vsmPanel.Base;
using vsmPanel.Data;
using vsmPanel.Presentation.WindowsForms.Extensions;

using vsmPanel.Lib;
using vsmPanel.Lib.Controls.Forms;

namespace vsmPanel.Presentation.WindowsForms
{
	public class ScheduleEventDesigner: UserControl
	{
		/// <summary>
		/// While null, Paint draws nothing, but the checkbox and box handlers dereference it
		/// unchecked, so they rely on Occurrence having been set first.
		/// </summary>
		private ScheduledOccurrence _occurrence = null;

		public event EventHandler PrerollChanged;
		/// <summary>
		/// Raised only by the preroll checkbox handler; postroll toggles and box edits do not raise
		/// it.
		/// </summary>
		protected virtual void OnPrerollChanged()
		{
			if (PrerollChanged != null)
				PrerollChanged(this, EventArgs.Empty);
		}

		public event EventHandler Reflected;
		/// <summary>
		/// Raised at the end of every Reflect, so after Occurrence is set and after each box or
		/// checkbox edit.
		/// </summary>
		protected virtual void OnReflected()
		{
			if (Reflected != null)
				Reflected(this, EventArgs.Empty);
		}

		#region Private Types
		/// <summary>
		/// Chosen by UpdateTimePosition from where the whole window, rolls included, lies against
		/// Time.Instance.Now; Paint uses it only to pick the band colour.
		/// </summary>
		private enum TimePosition
		{
			Past = 0,
			Present,
			Future
		};
		#endregion

		#region Private Members
		private TimePosition m_eCurrentTimePosition = TimePosition.Past;

		/// <summary>
		/// Remembered roll lengths that a roll checkbox puts back into the event when ticked;
		/// unticking first saves the event's current roll here.
		/// </summary>
		private TimeSpan m_tsPreroll = TimeSpan.Zero;
		private TimeSpan m_tsPostroll = TimeSpan.Zero;

		/// <summary>
		/// These only choose the marker colour behind the End and Release images; nothing here
		/// writes them back to the event.
		/// </summary>
		private EndAction m_eEndAction = EndAction.Undefined;
		private EndAction m_eReleaseAction = EndAction.Undefined;
		private CheckBox checkBoxPreroll;
		private CheckBox checkBoxPostroll;
		private DateTimeBox dateTimeBoxR;
		private DateTimeBox dateTimeBoxSpanER;
		private DateTimeBox dateTimeBoxE;
		private DateTimeBox dateTimeBoxSpanSE;
		private DateTimeBox dateTimeBoxS;
		private DateTimeBox dateTimeBoxSpanPS;
		private DateTimeBox dateTimeBoxP;

		/// <summary>
		/// Reflect clears this while it sets the checkboxes, so their CheckedChanged handlers
		/// neither write to the event nor re-enter Reflect.
		/// </summary>
		private bool m_bHandleRolls = true;
		private bool m_bEnableRolls = true;
		#endregion

		#region	-	Class Construction	-

		public ScheduleEventDesigner()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			UserSettings us = UserSettings.Instance;
			this.dateTimeBoxP.TimeFormat = us.TimeFormat;
			this.dateTimeBoxP.DateFormat = us.DateFormat;
			this.dateTimeBoxS.TimeFormat = us.TimeFormat;
			this.dateTimeBoxS.DateFormat = us.DateFormat;
			this.dateTimeBoxE.TimeFormat = us.TimeFormat;
			this.dateTimeBoxE.DateFormat = us.DateFormat;
			this.dateTimeBoxR.TimeFormat = us.TimeFormat;
			this.dateTimeBoxR.DateFormat = us.DateFormat;
		}

 		#endregion	-	Class Construction	-

		#region	-	Public Interface	-

		/// <summary>
		/// Turning rolls off zeroes the remembered rolls and hides the roll checkboxes and the P, R
		/// and roll span boxes, but leaves the event's own rolls alone; turning them back on only
		/// shows the controls again.
		/// </summary>
		public bool EnableRolls
		{
			get { return m_bEnableRolls; }
			set
			{
				this.m_bEnableRolls = value;

				if (!m_bEnableRolls)
				{
					this.m_tsPreroll = TimeSpan.Zero;
					this.m_tsPostroll = TimeSpan.Zero;
				}

				this.checkBoxPostroll.Visible = m_bEnableRolls;
				this.checkBoxPreroll.Visible = m_bEnableRolls;

				this.dateTimeBoxP.Visible = m_bEnableRolls;
				this.dateTimeBoxR.Visible = m_bEnableRolls;

				this.dateTimeBoxSpanPS.Visible = m_bEnableRolls;
				this.dateTimeBoxSpanER.Visible = m_bEnableRolls;
			}
		}

		// Gets or sets the schedule object
		public ScheduledOccurrence Occurrence
		{
			get { return _occurrence; }

			set
			{
				_occurrence = value;

				// A null value clears the field but leaves the boxes showing the previous
				// occurrence.
				if (value != null)
				{
					// A zero roll is remembered as 10 minutes, so ticking an empty roll gives a
					// default. Example: event Preroll 00:00:00 gives m_tsPreroll 00:10:00, and
					// ticking Preroll sets the event to 00:10:00.
					this.m_tsPreroll = value.Event.Preroll;
					this.m_tsPostroll = value.Event.Postroll;
					if (this.m_tsPreroll == new TimeSpan(0, 0, 0))
					{
						this.m_tsPreroll = new TimeSpan(0, 10, 0);
					}
					if (this.m_tsPostroll == new TimeSpan(0, 0, 0))
					{
						this.m_tsPostroll = new TimeSpan(0, 10, 0);
					}
					m_eEndAction = value.Event.EndAction;
					m_eReleaseAction = value.Event.ReleaseAction;

					Reflect();
				}
			}
		}

		public EndAction ReleaseAction
		{
			get { return m_eReleaseAction; }
			set
			{
				m_eReleaseAction = value;
				// Only the canvas is repainted, not its child boxes, since only the markers depend
				// on this value.
				this.panelCanvas.Invalidate(false);
			}
		}

		public EndAction EndAction
		{
			get { return m_eEndAction; }
			set
			{
				m_eEndAction = value;
				this.panelCanvas.Invalidate(false);
			}
		}

		#endregion	-	Public Interface	-

		#region	-	Private Methods	-

		private void panelCanvas_Paint(object sender, PaintEventArgs e)
		{
			if (Occurrence == null)
			{
				return;
			}

			Graphics g = e.Graphics;
			Rectangle rc = this.panelCanvas.ClientRectangle;
			// Spans from 3 px left of box P to 2 px past the right edge of box R, one pixel short
			// of full height so the bottom outline stays inside. With the designer layout: X = 3 -
			// 3 = 0, Width = 597 + 78 - 0 + 2 = 677.
			Rectangle rect = new Rectangle
			{
				X = this.dateTimeBoxP.Left - 3,
				Y = rc.Top,
				Width = this.dateTimeBoxR.Left + this.dateTimeBoxR.Width - (this.dateTimeBoxP.Left - 3) + 2,
				Height = rc.Height - 1
			};

			// Middle band runs between the centres of boxes S and E: 171 + 42 = 213 to 422 + 42 =
			// 464, width 251. The left band then covers 0..213 and the right band 464..677.
			Rectangle rectYellow = new Rectangle
			{
				X = this.dateTimeBoxS.Left + this.dateTimeBoxS.Width / 2,
				Width = this.dateTimeBoxE.Left + this.dateTimeBoxE.Width / 2 - (this.dateTimeBoxS.Left + this.dateTimeBoxS.Width / 2),
				Y = rect.Y,
				Height = rect.Height
			};
			Rectangle rectRed = new Rectangle
			{
				X = rect.X,
				Y = rect.Y,
				Width = rectYellow.X - rect.X,
				Height = rect.Height
			};
			Rectangle rectGreen = new Rectangle
			{
				X = rectYellow.Right,
				Y = rect.Y,
				Width = rect.Right - rectYellow.Right,
				Height = rect.Height
			};

			bool bHasPreroll = Occurrence.Event.Preroll != TimeSpan.Zero;
			bool bHasPostroll = Occurrence.Event.Postroll != TimeSpan.Zero;

			// Choose the colors according to whether the event is in the past, spans
			// now or is a future event.
			Color color = System.Drawing.Color.Navy;
			if (m_eCurrentTimePosition == TimePosition.Past)
			{
				color = System.Drawing.Color.Olive;
			}
			else if (m_eCurrentTimePosition == TimePosition.Present)
			{
				color = System.Drawing.Color.DarkGreen;
			}

			// FromArgb(alpha, colour) replaces the alpha, and the brushes below set 128 again, so
			// both cases are half transparent; a roll changes only the hue, position colour versus
			// inactive-border grey.
			Color prerollColor = bHasPreroll ?
				System.Drawing.Color.FromArgb(128, color) :
				System.Drawing.Color.FromArgb(64, System.Drawing.SystemColors.InactiveBorder);
			Color postrollColor = bHasPostroll ?
				System.Drawing.Color.FromArgb(128, color) :
				System.Drawing.Color.FromArgb(64, System.Drawing.SystemColors.InactiveBorder);
			Pen borderPen = System.Drawing.Pens.Black;
			Pen textPen = System.Drawing.Pens.White;
			Brush spanArrowBrush = System.Drawing.Brushes.White;

			// One outline path is filled three times under three clips, so every band keeps the
			// node shape; the container restores the clip before the divider lines and outline are
			// drawn unclipped.
			using (System.Drawing.Drawing2D.GraphicsPath path = SchedulingBox.GetNodePath(rect))
			{
				using (Brush greenBrush = new SolidBrush(System.Drawing.Color.FromArgb(255, color)))
				{
					using (Brush redBrush = new SolidBrush(System.Drawing.Color.FromArgb(128, prerollColor)))
					{
						using (Brush yellowBrush = new SolidBrush(System.Drawing.Color.FromArgb(128, postrollColor)))
						{
							System.Drawing.Drawing2D.GraphicsContainer state = g.BeginContainer();
							g.SetClip(rectRed);
							g.FillPath(redBrush, path);
							// Each arrow sits 13 px above its span box, with its middle notch over
							// that box's centre.
							DrawSpanArrow(g, spanArrowBrush, textPen, rectRed.X + 9, this.dateTimeBoxSpanPS.Top - 13, rectRed.Width - 11, 7, this.dateTimeBoxSpanPS.Left + this.dateTimeBoxSpanPS.Width / 2);

							g.SetClip(rectYellow);
							g.FillPath(greenBrush, path);
							DrawSpanArrow(g, spanArrowBrush, textPen, rectYellow.X + 2, this.dateTimeBoxSpanSE.Top - 13, rectYellow.Width - 4, 7, this.dateTimeBoxSpanSE.Left + this.dateTimeBoxSpanSE.Width / 2);

							g.SetClip(rectGreen);
							g.FillPath(yellowBrush, path);
							DrawSpanArrow(g, spanArrowBrush, textPen, rectGreen.X + 2, this.dateTimeBoxSpanER.Top - 13, rectGreen.Width - 11, 7, this.dateTimeBoxSpanER.Left + this.dateTimeBoxSpanER.Width / 2);
							g.EndContainer(state);

							g.DrawLine(borderPen, rectYellow.Left, rectYellow.Top, rectYellow.Left, rectYellow.Bottom);
							g.DrawLine(borderPen, rectYellow.Right, rectYellow.Top, rectYellow.Right, rectYellow.Bottom);
							g.DrawPath(borderPen, path);
						}
					}
				}
			}

			// A second container keeps antialiasing to the images and markers only.
			System.Drawing.Drawing2D.GraphicsContainer gc = g.BeginContainer();

			g.SmoothingMode = SmoothingMode.AntiAlias;

			Image img = Images.Preroll;
			g.DrawImageUnscaled(img, rectRed.Left + 4, rectRed.Top + 4, img.Width, img.Height);

			// Paint the event start image
			img = Images.Begin;
			g.DrawImageUnscaled(img, rectYellow.Left - img.Width / 2, rectYellow.Top + 4, img.Width, img.Height);

			img = Images.End;
			Rectangle r = new Rectangle(rectYellow.Right - img.Width / 2, rectYellow.Top + 4, img.Width, img.Height);
			// Behind the End image goes an ellipse one pixel larger on each side (one shorter in
			// height), in the mute colour when the end action is not KeepUnchanged and in the
			// leave-unchanged colour otherwise; a null setting skips it.
			if (this.m_eEndAction != EndAction.KeepUnchanged)
			{
				if (UserSettings.Instance.SchedulerMuteMark != null)
				{
					Rectangle rInner = Rectangle.Inflate(r, 1, 1);

					rInner.Height--;

					using (Brush br = new SolidBrush(((ColorRef)UserSettings.Instance.SchedulerMuteMark).ToDrawingColor()))
					{
						g.FillEllipse(br, rInner);
					}
				}
			}
			else
			{
				if (UserSettings.Instance.SchedulerLeaveUnchangedMark != null)
				{
					Rectangle rInner = Rectangle.Inflate(r, 1, 1);

					rInner.Height--;

					using (Brush br = new SolidBrush(((ColorRef)UserSettings.Instance.SchedulerLeaveUnchangedMark).ToDrawingColor()))
					{
						g.FillEllipse(br, rInner);
					}
				}
			}
			g.DrawImageUnscaled(img, r);

			img = Images.Release;
			// Release image is right-aligned 4 px inside the right band, and gets the same marker
			// rule, driven by the release action.
			r = new Rectangle(rectGreen.Right - img.Width - 4, rectGreen.Top + 4, img.Width, img.Height);
			if (this.m_eReleaseAction != EndAction.KeepUnchanged)
			{
				if (UserSettings.Instance.SchedulerMuteMark != null)
				{
					Rectangle rInner = Rectangle.Inflate(r, 1, 1);

					rInner.Height--;

					using (Brush br = new SolidBrush(((ColorRef)UserSettings.Instance.SchedulerMuteMark).ToDrawingColor()))
					{
						g.FillEllipse(br, rInner);
					}
				}
			}
			else
			{
				if (UserSettings.Instance.SchedulerLeaveUnchangedMark != null)
				{
					Rectangle rInner = Rectangle.Inflate(r, 1, 1);

					rInner.Height--;

					using (Brush br = new SolidBrush(((ColorRef)UserSettings.Instance.SchedulerLeaveUnchangedMark).ToDrawingColor()))
					{
						g.FillEllipse(br, rInner);
					}
				}
			}
			g.DrawImageUnscaled(img, r);

			g.EndContainer(gc);
		}

		/// <summary>
		/// nHeight sets both the size of the three triangles and how far the line stops short of
		/// each end. Example: nX 9, nWidth 202, nHeight 7 draws the line from 16 to 204, corner
		/// triangles at 9 and 211, and a downward notch 14 px wide centred on nMiddleX.
		/// </summary>
		private void DrawSpanArrow(Graphics g, Brush brBrush, Pen pen, int nX, int nY, int nWidth, int nHeight, int nMiddleX)
		{
			GraphicsPath path;

			int nRight = nX + nWidth;

			g.DrawLine(pen, nX + nHeight, nY, nRight - nHeight, nY);


			using (path = new GraphicsPath())
			{
				path.AddLine(nX, nY, nX, nY + nHeight);
				path.AddLine(nX, nY + nHeight, nX + nHeight, nY);
				path.CloseFigure();

				g.FillPath(brBrush, path);
				g.DrawPath(pen, path);
			}

			using (path = new GraphicsPath())
			{
				path.AddLine(nRight, nY, nRight, nY + nHeight);
				path.AddLine(nRight, nY + nHeight, nRight - nHeight, nY);
				path.CloseFigure();

				g.FillPath(brBrush, path);
				g.DrawPath(pen, path);
			}

			int nMx = nMiddleX;

			using (path = new GraphicsPath())
			{
				path.AddLine(nMx - nHeight, nY, nMx, nY + nHeight);
				path.AddLine(nMx, nY + nHeight, nMx + nHeight, nY);
				path.CloseFigure();

				g.FillPath(brBrush, path);
				g.DrawPath(pen, path);
			}
		}

		/// <summary>
		/// Ticking restores the remembered preroll; unticking saves the event's current preroll and
		/// zeroes it, and Reflect then disables the preroll boxes.
		/// </summary>
		private void checkBoxPreroll_CheckedChanged(object sender, EventArgs e)
		{
			if (m_bHandleRolls)
			{
				if (this.checkBoxPreroll.Checked)
				{
					Occurrence.Event.Preroll = this.m_tsPreroll;
				}
				else
				{
					this.m_tsPreroll = Occurrence.Event.Preroll;
					Occurrence.Event.Preroll = TimeSpan.Zero;
				}
				Reflect();

				OnPrerollChanged();
			}
		}

		/// <summary>
		/// Same as the preroll handler but for the postroll boxes, and it raises no change event.
		/// </summary>
		private void checkBoxPostroll_CheckedChanged(object sender, EventArgs e)
		{
			if (m_bHandleRolls)
			{
				if (this.checkBoxPostroll.Checked)
				{
					Occurrence.Event.Postroll = this.m_tsPostroll;
				}
				else
				{
					this.m_tsPostroll = Occurrence.Event.Postroll;
					Occurrence.Event.Postroll = TimeSpan.Zero;
				}
				Reflect();
			}
		}

		/// <summary>
		/// Commit runs before the base call, so Validated subscribers already see the occurrence
		/// updated from the boxes.
		/// </summary>
		protected override void OnValidated(EventArgs e)
		{
			Commit();
			base.OnValidated(e);
		}

		/// <summary>
		/// Box P is capped at Begin, and boxes E and R start at Begin and End; each of these bounds
		/// is assigned before the value it limits. Every assignment goes through its own Tools.Try
		/// call.
		/// </summary>
		private void Reflect()
		{
			Tools.Try(() => dateTimeBoxP.DateTimeMax = Occurrence.Begin);
			Tools.Try(() => dateTimeBoxP.DateTimeValue = Occurrence.Begin - Occurrence.Event.Preroll);
			Tools.Try(() => dateTimeBoxS.DateTimeValue = Occurrence.Begin);

			Tools.Try(() => dateTimeBoxE.DateTimeMin = Occurrence.Begin);
			Tools.Try(() => dateTimeBoxE.DateTimeValue = Occurrence.End);
			Tools.Try(() => dateTimeBoxR.DateTimeMin = Occurrence.End);
			Tools.Try(() => dateTimeBoxR.DateTimeValue = Occurrence.End + Occurrence.Event.Postroll);

			Tools.Try(() => dateTimeBoxSpanPS.TimeSpanValue = Occurrence.Event.Preroll);
			Tools.Try(() => dateTimeBoxSpanSE.TimeSpanValue = Occurrence.End - Occurrence.Begin);
			Tools.Try(() => dateTimeBoxSpanER.TimeSpanValue = Occurrence.Event.Postroll);

			// Rolls are read from the event after any edit, so a zero roll disables both its time
			// box and its span box.
			bool bHasPreroll = Occurrence.Event.Preroll != TimeSpan.Zero;
			bool bHasPostroll = Occurrence.Event.Postroll != TimeSpan.Zero;

			this.dateTimeBoxP.Enabled = bHasPreroll;
			this.dateTimeBoxSpanPS.Enabled = bHasPreroll;
			this.dateTimeBoxR.Enabled = bHasPostroll;
			this.dateTimeBoxSpanER.Enabled = bHasPostroll;

			// Setting Checked here would otherwise fire the checkbox handlers, which would write
			// to the event and call Reflect again.
			m_bHandleRolls = false;

			checkBoxPreroll.Checked = bHasPreroll;
			checkBoxPostroll.Checked = bHasPostroll;

			m_bHandleRolls = true;

			UpdateTimePosition();

			this.panelCanvas.Invalidate(false);

			OnReflected();
		}
 
		/// <summary>
		/// Does nothing without an occurrence and event; otherwise writes the rolls from the span
		/// boxes, then Begin and End from boxes S and E.
		/// </summary>
		private void Commit()
		{
			if (Occurrence != null && Occurrence.Event != null)
			{
				if (Occurrence.Event != null)
				{
					Occurrence.Event.Preroll = this.dateTimeBoxSpanPS.TimeSpanValue;
					Occurrence.Event.Postroll = this.dateTimeBoxSpanER.TimeSpanValue;
				}

				Occurrence.Begin = this.dateTimeBoxS.DateTimeValue;
				Occurrence.End = this.dateTimeBoxE.DateTimeValue;
			}
		}

		/// <summary>
		/// Preroll is derived from the preroll start time. Example: Begin 12:00, box P 11:45 gives
		/// Preroll 00:15:00.
		/// </summary>
		private void dateTimeBoxP_Validated(object sender, EventArgs e)
		{
			Occurrence.Event.Preroll = Occurrence.Begin - this.dateTimeBoxP.DateTimeValue;
			Reflect();
		}

		private void dateTimeBoxSpanPS_Validated(object sender, EventArgs e)
		{
			Occurrence.Event.Preroll = this.dateTimeBoxSpanPS.TimeSpanValue;
			Reflect();
		}

		/// <summary>
		/// Moving Begin keeps the shown duration by moving End with it. Example: Begin 12:00 to
		/// 12:30 with span 01:00:00 gives End 13:30.
		/// </summary>
		private void dateTimeBoxS_Validated(object sender, EventArgs e)
		{
			Occurrence.Begin = this.dateTimeBoxS.DateTimeValue;
			Occurrence.End = Occurrence.Begin + this.dateTimeBoxSpanSE.TimeSpanValue;

			Reflect();
		}

		private void dateTimeBoxSpanSE_Validated(object sender, EventArgs e)
		{
			// Reflect then rereads Begin and End from the occurrence, so every box shows the
			// result of the new duration.
			Occurrence.Duration = this.dateTimeBoxSpanSE.TimeSpanValue;
			Reflect();
		}

		private void dateTimeBoxE_Validated(object sender, EventArgs e)
		{
			Occurrence.End = this.dateTimeBoxE.DateTimeValue;
			Reflect();
		}

		private void dateTimeBoxSpanER_Validated(object sender, EventArgs e)
		{
			Occurrence.Event.Postroll = this.dateTimeBoxSpanER.TimeSpanValue;
			Reflect();
		}

		/// <summary>
		/// Postroll is derived from the release time. Example: End 13:00, box R 13:20 gives
		/// Postroll 00:20:00.
		/// </summary>
		private void dateTimeBoxR_Validated(object sender, EventArgs e)
		{
			Occurrence.Event.Postroll = this.dateTimeBoxR.DateTimeValue - Occurrence.End;
			Reflect();
		}

		/// <summary>
		/// Past when end plus postroll is before now; Present when now lies strictly inside begin
		/// minus preroll to end plus postroll; Future otherwise. The field is stored before the
		/// paint that Reflect triggers.
		/// </summary>
		private bool UpdateTimePosition()
		{
			Time t = Time.Instance;
			DateTime dtNow = t.Now;
			TimePosition eTimePosition;

			if (Occurrence.End + Occurrence.Event.Postroll < dtNow)
			{
				eTimePosition = TimePosition.Past;
			}
			else if (Occurrence.Begin - Occurrence.Event.Preroll < dtNow && Occurrence.End + Occurrence.Event.Postroll > dtNow)
			{
				eTimePosition = TimePosition.Present;
			}
			else
			{
				eTimePosition = TimePosition.Future;
			}

			if (eTimePosition != m_eCurrentTimePosition)
			{
				m_eCurrentTimePosition = eTimePosition;
				return true;
			}
			return true;
		}
		#endregion	-	Private Methods	-

		#region	-	Component Designer Members	-

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// The designer's component container is disposed only on an explicit Dispose, not from
			// a finalizer.
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#endregion	-	Component Designer Members	-

		#region	-	Protected Methods	-
		#endregion	-	Protected Methods	-

		#region	-	Private Members	-
		private IContainer components;
		/// <summary>
		/// Hosts every box and checkbox; its Paint handler draws the bands behind them.
		/// </summary>
		private CanvasPanel panelCanvas;
		#endregion	-	Private Methods	-
		
		#region Init Code
		#region	-	Designer generated code	-

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.panelCanvas = new vsmPanel.Lib.Controls.Forms.CanvasPanel();
			this.checkBoxPreroll = new System.Windows.Forms.CheckBox();
			this.checkBoxPostroll = new System.Windows.Forms.CheckBox();
			this.dateTimeBoxR = new vsmPanel.Lib.Controls.Forms.DateTimeBox();
			this.dateTimeBoxSpanER = new vsmPanel.Lib.Controls.Forms.DateTimeBox();
			this.dateTimeBoxE = new vsmPanel.Lib.Controls.Forms.DateTimeBox();
			this.dateTimeBoxSpanSE = new vsmPanel.Lib.Controls.Forms.DateTimeBox();
			this.dateTimeBoxS = new vsmPanel.Lib.Controls.Forms.DateTimeBox();
			this.dateTimeBoxSpanPS = new vsmPanel.Lib.Controls.Forms.DateTimeBox();
			this.dateTimeBoxP = new vsmPanel.Lib.Controls.Forms.DateTimeBox();
			this.panelCanvas.SuspendLayout();
			this.SuspendLayout();
			// 
			// panelCanvas
			// 
			this.panelCanvas.Controls.Add(this.checkBoxPreroll);
			this.panelCanvas.Controls.Add(this.checkBoxPostroll);
			this.panelCanvas.Controls.Add(this.dateTimeBoxR);
			this.panelCanvas.Controls.Add(this.dateTimeBoxSpanER);
			this.panelCanvas.Controls.Add(this.dateTimeBoxE);
			this.panelCanvas.Controls.Add(this.dateTimeBoxSpanSE);
			this.panelCanvas.Controls.Add(this.dateTimeBoxS);
			this.panelCanvas.Controls.Add(this.dateTimeBoxSpanPS);
			this.panelCanvas.Controls.Add(this.dateTimeBoxP);
			this.panelCanvas.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelCanvas.Location = new System.Drawing.Point(0, 0);
			this.panelCanvas.Name = "panelCanvas";
			this.panelCanvas.Size = new System.Drawing.Size(699, 104);
			this.panelCanvas.TabIndex = 0;
			this.panelCanvas.Paint += new System.Windows.Forms.PaintEventHandler(this.panelCanvas_Paint);
			// 
			// checkBoxPreroll
			// 
			this.checkBoxPreroll.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.checkBoxPreroll.Location = new System.Drawing.Point(64, 3);
			this.checkBoxPreroll.Name = "checkBoxPreroll";
			this.checkBoxPreroll.Size = new System.Drawing.Size(70, 16);
			this.checkBoxPreroll.TabIndex = 0;
			this.checkBoxPreroll.Text = "Preroll";
			this.checkBoxPreroll.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.checkBoxPreroll.UseVisualStyleBackColor = true;
			this.checkBoxPreroll.CheckedChanged += new System.EventHandler(this.checkBoxPreroll_CheckedChanged);
			// 
			// checkBoxPostroll
			// 
			this.checkBoxPostroll.Location = new System.Drawing.Point(546, 3);
			this.checkBoxPostroll.Name = "checkBoxPostroll";
			this.checkBoxPostroll.Size = new System.Drawing.Size(70, 16);
			this.checkBoxPostroll.TabIndex = 6;
			this.checkBoxPostroll.Text = "Postroll";
			this.checkBoxPostroll.UseVisualStyleBackColor = true;
			this.checkBoxPostroll.CheckedChanged += new System.EventHandler(this.checkBoxPostroll_CheckedChanged);
			// 
			// dateTimeBoxR
			// 
			this.dateTimeBoxR.BackColor = System.Drawing.Color.Transparent;
			this.dateTimeBoxR.DateTimeMax = new System.DateTime(9998, 12, 31, 0, 0, 0, 0);
			this.dateTimeBoxR.DateTimeMin = new System.DateTime(1753, 1, 1, 0, 0, 0, 0);
			this.dateTimeBoxR.DateTimeValue = new System.DateTime(2007, 4, 3, 13, 0, 16, 0);
			this.dateTimeBoxR.Format = vsmPanel.Lib.Controls.Forms.DateTimeBox.EFormat.Time;
			this.dateTimeBoxR.Location = new System.Drawing.Point(597, 42);
			this.dateTimeBoxR.Name = "dateTimeBoxR";
			this.dateTimeBoxR.Size = new System.Drawing.Size(78, 22);
			this.dateTimeBoxR.TabIndex = 8;
			this.dateTimeBoxR.TimeSpanValue = System.TimeSpan.Parse("13:00:16.1366963");
			this.dateTimeBoxR.Validated += new System.EventHandler(this.dateTimeBoxR_Validated);
			// 
			// dateTimeBoxSpanER
			// 
			this.dateTimeBoxSpanER.BackColor = System.Drawing.Color.Transparent;
			this.dateTimeBoxSpanER.DateTimeMax = new System.DateTime(9998, 12, 31, 0, 0, 0, 0);
			this.dateTimeBoxSpanER.DateTimeMin = new System.DateTime(1753, 1, 1, 0, 0, 0, 0);
			this.dateTimeBoxSpanER.DateTimeValue = new System.DateTime(2007, 4, 3, 13, 0, 16, 0);
			this.dateTimeBoxSpanER.Format = vsmPanel.Lib.Controls.Forms.DateTimeBox.EFormat.TimeSpan;
			this.dateTimeBoxSpanER.Location = new System.Drawing.Point(513, 42);
			this.dateTimeBoxSpanER.Name = "dateTimeBoxSpanER";
			this.dateTimeBoxSpanER.Size = new System.Drawing.Size(78, 22);
			this.dateTimeBoxSpanER.TabIndex = 7;
			this.dateTimeBoxSpanER.TimeSpanValue = System.TimeSpan.Parse("13:00:16.1366963");
			this.dateTimeBoxSpanER.Validated += new System.EventHandler(this.dateTimeBoxSpanER_Validated);
			// 
			// dateTimeBoxE
			// 
			this.dateTimeBoxE.BackColor = System.Drawing.Color.Transparent;
			this.dateTimeBoxE.DateTimeMax = new System.DateTime(9998, 12, 31, 0, 0, 0, 0);
			this.dateTimeBoxE.DateTimeMin = new System.DateTime(1753, 1, 1, 0, 0, 0, 0);
			this.dateTimeBoxE.DateTimeValue = new System.DateTime(2007, 4, 3, 13, 0, 16, 0);
			this.dateTimeBoxE.Location = new System.Drawing.Point(422, 42);
			this.dateTimeBoxE.Name = "dateTimeBoxE";
			this.dateTimeBoxE.Size = new System.Drawing.Size(85, 43);
			this.dateTimeBoxE.TabIndex = 5;
			this.dateTimeBoxE.TimeSpanValue = System.TimeSpan.Parse("13:00:16.1366963");
			this.dateTimeBoxE.Validated += new System.EventHandler(this.dateTimeBoxE_Validated);
			// 
			// dateTimeBoxSpanSE
			// 
			this.dateTimeBoxSpanSE.BackColor = System.Drawing.Color.Transparent;
			this.dateTimeBoxSpanSE.DateTimeMax = new System.DateTime(9998, 12, 31, 0, 0, 0, 0);
			this.dateTimeBoxSpanSE.DateTimeMin = new System.DateTime(1753, 1, 1, 0, 0, 0, 0);
			this.dateTimeBoxSpanSE.DateTimeValue = new System.DateTime(2007, 4, 3, 13, 0, 16, 0);
			this.dateTimeBoxSpanSE.Format = vsmPanel.Lib.Controls.Forms.DateTimeBox.EFormat.TimeSpan;
			this.dateTimeBoxSpanSE.Location = new System.Drawing.Point(301, 42);
			this.dateTimeBoxSpanSE.Name = "dateTimeBoxSpanSE";
			this.dateTimeBoxSpanSE.Size = new System.Drawing.Size(80, 22);
			this.dateTimeBoxSpanSE.TabIndex = 4;
			this.dateTimeBoxSpanSE.TimeSpanValue = System.TimeSpan.Parse("13:00:16.1366963");
			this.dateTimeBoxSpanSE.Validated += new System.EventHandler(this.dateTimeBoxSpanSE_Validated);
			// 
			// dateTimeBoxS
			// 
			this.dateTimeBoxS.BackColor = System.Drawing.Color.Transparent;
			this.dateTimeBoxS.DateTimeMax = new System.DateTime(9998, 12, 31, 0, 0, 0, 0);
			this.dateTimeBoxS.DateTimeMin = new System.DateTime(1753, 1, 1, 0, 0, 0, 0);
			this.dateTimeBoxS.DateTimeValue = new System.DateTime(2007, 4, 3, 13, 0, 16, 0);
			this.dateTimeBoxS.Location = new System.Drawing.Point(171, 42);
			this.dateTimeBoxS.Name = "dateTimeBoxS";
			this.dateTimeBoxS.Size = new System.Drawing.Size(85, 43);
			this.dateTimeBoxS.TabIndex = 3;
			this.dateTimeBoxS.TimeSpanValue = System.TimeSpan.Parse("13:00:16.1366963");
			this.dateTimeBoxS.Validated += new System.EventHandler(this.dateTimeBoxS_Validated);
			// 
			// dateTimeBoxSpanPS
			// 
			this.dateTimeBoxSpanPS.BackColor = System.Drawing.Color.Transparent;
			this.dateTimeBoxSpanPS.DateTimeMax = new System.DateTime(9998, 12, 31, 0, 0, 0, 0);
			this.dateTimeBoxSpanPS.DateTimeMin = new System.DateTime(1753, 1, 1, 0, 0, 0, 0);
			this.dateTimeBoxSpanPS.DateTimeValue = new System.DateTime(2007, 4, 3, 13, 0, 16, 0);
			this.dateTimeBoxSpanPS.Format = vsmPanel.Lib.Controls.Forms.DateTimeBox.EFormat.TimeSpan;
			this.dateTimeBoxSpanPS.Location = new System.Drawing.Point(87, 42);
			this.dateTimeBoxSpanPS.Name = "dateTimeBoxSpanPS";
			this.dateTimeBoxSpanPS.Size = new System.Drawing.Size(78, 22);
			this.dateTimeBoxSpanPS.TabIndex = 2;
			this.dateTimeBoxSpanPS.TimeSpanValue = System.TimeSpan.Parse("13:00:16.1366963");
			this.dateTimeBoxSpanPS.Validated += new System.EventHandler(this.dateTimeBoxSpanPS_Validated);
			// 
			// dateTimeBoxP
			// 
			this.dateTimeBoxP.BackColor = System.Drawing.Color.Transparent;
			this.dateTimeBoxP.DateTimeMax = new System.DateTime(9998, 12, 31, 0, 0, 0, 0);
			this.dateTimeBoxP.DateTimeMin = new System.DateTime(1753, 1, 1, 0, 0, 0, 0);
			this.dateTimeBoxP.DateTimeValue = new System.DateTime(2007, 4, 3, 13, 0, 16, 0);
			this.dateTimeBoxP.Format = vsmPanel.Lib.Controls.Forms.DateTimeBox.EFormat.Time;
			this.dateTimeBoxP.Location = new System.Drawing.Point(3, 42);
			this.dateTimeBoxP.Name = "dateTimeBoxP";
			this.dateTimeBoxP.Size = new System.Drawing.Size(78, 22);
			this.dateTimeBoxP.TabIndex = 1;
			this.dateTimeBoxP.TimeSpanValue = System.TimeSpan.Parse("13:00:16.1366963");
			this.dateTimeBoxP.Validated += new System.EventHandler(this.dateTimeBoxP_Validated);
			// 
			// ScheduleEventDesigner
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.panelCanvas);
			this.Name = "ScheduleEventDesigner";
			this.Size = new System.Drawing.Size(699, 104);
			this.panelCanvas.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion	-	Designer generated code	-
		#endregion
	}
}
