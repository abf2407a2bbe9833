/*
 * Shows a topmost tool window that lists scheduled actions while a recording runs, with Finish and
 * Cancel buttons and a tool strip for choosing the record mode. Each record-mode button carries
 * its mode code in its Tag. A click passes that code to the RecordingContext, while the check
 * marks change only when RecordMode is assigned. If the window is closed any other way while
 * recording is still active, the recording is aborted.
 */
using Lanrotor.Common.Validation;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using vsmPanel.Data;
using vsmPanel.Lib.Controls.Forms;
using vsmPanel.Presentation.State;

namespace vsmPanel.Presentation.WindowsForms
{
    public class Form_ActionList : System.Windows.Forms.Form
    {
        /// <summary>
        /// Set by the Finish and Cancel handlers so that Form_Closing does not abort a recording
        /// they have already ended. It is never cleared.
        /// </summary>
        private bool _closingByCustomButtons;
        private System.ComponentModel.IContainer components;
        private ActionListView listViewActions;
        private Button buttonStop;
        private Button buttonAbort;
        private ColumnHeader columnHeaderText;
        private ToolStripButton toolStripButtonBeginToEnd;
        private ToolStripButton toolStripButtonPrerollToRelease;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton toolStripButtonPreroll;
        private ToolStripButton toolStripButtonBegin;
        private ToolStripButton toolStripButtonEnd;
        private ToolStripButton toolStripButtonRelease;
        private ToolStripLabel toolStripLabel1;
        private OneClickToolStrip toolStrip1;
        private string _recordMode = "PB";
        public Form_ActionList(RecordingContext recordingContext, Screen screen)
        {
            // Both arguments are stored before InitializeComponent, so OnLoad and the handlers can
            // rely on them.
            Contract.ArgumentNotNull(recordingContext, "recordingContext");
            Contract.ArgumentNotNull(screen, "screen");
            this.RecordingContext = recordingContext;
            this.Screen = screen;
            this.InitializeComponent();
        }

        public RecordingContext RecordingContext { get; private set; }
        public Screen Screen { get; private set; }

        public string RecordMode
        {
            get { return this._recordMode; }
            set
            {
                // After the stored code changes, every button whose string Tag equals it is
                // checked and the others are unchecked. A code that matches no Tag leaves every
                // button unchecked.
                this._recordMode = value;
                this.UpdateToolStrip();
            }
        }

        public IEnumerable<ScheduledAction> Actions
        {
            get { return this.listViewActions.GetActions(); }
            set
            {
                // The list is replaced and then scrolled, so the newest action stays visible.
                this.listViewActions.SetActions(value);
                this.listViewActions.ScrollToEnd();
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Position Form in bottom right corner
            var wa = this.Screen.WorkingArea;
            // Anchors the window to the working area, so with Right 1920 and Width 523 the left
            // edge is at x 1397.
            this.Location = new System.Drawing.Point(wa.Right - this.Width, wa.Bottom - this.Height);

            // Swaps the designer images of the two combined-mode buttons for event-stage bitmaps.
            var bitmap = ActionListView.GetEventStageBitmap(EventStage.PlayToEnd, false);
            this.toolStripButtonBeginToEnd.Image = bitmap;
            bitmap = ActionListView.GetEventStageBitmap(EventStage.PrerollToRelease, false);
            this.toolStripButtonPrerollToRelease.Image = bitmap;
        }

        private void UpdateToolStrip()
        {
            foreach (ToolStripItem item in this.toolStrip1.Items)
            {
                // The label and the separator are skipped.
                if (item is ToolStripButton toolStripButton)
                {
                    if (item.Tag is string recordMode)
                    {
                        toolStripButton.Checked = recordMode == this.RecordMode;
                    }
                }
            }
        }

        private void buttonStop_Click(object sender, EventArgs e)
        {
            _closingByCustomButtons = true;
            RecordingContext.FinishRecording();
        }

        private void buttonAbort_Click(object sender, EventArgs e)
        {
            _closingByCustomButtons = true;
            RecordingContext.AbortRecording();
        }

        private void Form_Closing(object sender, FormClosingEventArgs e)
        {
            // Closing from the title bar during a recording aborts it, unless Finish or Cancel
            // already ran.
            if (!_closingByCustomButtons && this.RecordingContext.IsRecording)
            {
                this.RecordingContext.AbortRecording();
            }
        }

        private void toolStripButtonRecordMode_Click(object sender, EventArgs e)
        {
            if (sender is ToolStripItem toolStripItem)
            {
                if (toolStripItem.Tag is string recordMode)
                {
                    // The checked button is not changed here; it updates only when RecordMode is
                    // set.
                    this.RecordingContext.SetRecordingMode(recordMode);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(Form_ActionList));
            this.buttonStop = new Button();
            this.buttonAbort = new Button();
            this.columnHeaderText = new ColumnHeader();
            this.toolStrip1 = new OneClickToolStrip();
            this.toolStripLabel1 = new ToolStripLabel();
            this.toolStripButtonBeginToEnd = new ToolStripButton();
            this.toolStripButtonPrerollToRelease = new ToolStripButton();
            this.toolStripSeparator1 = new ToolStripSeparator();
            this.toolStripButtonPreroll = new ToolStripButton();
            this.toolStripButtonBegin = new ToolStripButton();
            this.toolStripButtonEnd = new ToolStripButton();
            this.toolStripButtonRelease = new ToolStripButton();
            this.listViewActions = new ActionListView();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonStop
            // 
            this.buttonStop.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonStop.Location = new System.Drawing.Point(355, 214);
            this.buttonStop.Name = "buttonStop";
            this.buttonStop.Size = new System.Drawing.Size(75, 21);
            this.buttonStop.TabIndex = 1;
            this.buttonStop.Text = "Finish";
            this.buttonStop.UseVisualStyleBackColor = true;
            this.buttonStop.Click += new EventHandler(this.buttonStop_Click);
            // 
            // buttonAbort
            // 
            this.buttonAbort.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonAbort.Location = new System.Drawing.Point(436, 214);
            this.buttonAbort.Name = "buttonAbort";
            this.buttonAbort.Size = new System.Drawing.Size(75, 21);
            this.buttonAbort.TabIndex = 2;
            this.buttonAbort.Text = "Cancel";
            this.buttonAbort.UseVisualStyleBackColor = true;
            this.buttonAbort.Click += new EventHandler(this.buttonAbort_Click);
            // 
            // columnHeaderText
            // 
            this.columnHeaderText.Text = "Action";
            this.columnHeaderText.Width = 454;
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new ToolStripItem[]
            {
                this.toolStripLabel1,
                this.toolStripButtonBeginToEnd,
                this.toolStripButtonPrerollToRelease,
                this.toolStripSeparator1,
                this.toolStripButtonPreroll,
                this.toolStripButtonBegin,
                this.toolStripButtonEnd,
                this.toolStripButtonRelease
            });
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(523, 25);
            this.toolStrip1.TabIndex = 3;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Size = new System.Drawing.Size(81, 22);
            this.toolStripLabel1.Text = "Record Mode:";
            // 
            // toolStripButtonBeginToEnd
            // 
            this.toolStripButtonBeginToEnd.Checked = true;
            this.toolStripButtonBeginToEnd.CheckState = CheckState.Checked;
            this.toolStripButtonBeginToEnd.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolStripButtonBeginToEnd.Image = Images.Begin;
            this.toolStripButtonBeginToEnd.ImageScaling = ToolStripItemImageScaling.None;
            this.toolStripButtonBeginToEnd.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonBeginToEnd.Name = "toolStripButtonBeginToEnd";
            this.toolStripButtonBeginToEnd.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonBeginToEnd.Tag = "BE";
            this.toolStripButtonBeginToEnd.Text = "Begin to End";
            this.toolStripButtonBeginToEnd.Click += new EventHandler(this.toolStripButtonRecordMode_Click);
            // 
            // toolStripButtonPrerollToRelease
            // 
            this.toolStripButtonPrerollToRelease.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolStripButtonPrerollToRelease.Image = Images.Preroll;
            this.toolStripButtonPrerollToRelease.ImageScaling = ToolStripItemImageScaling.None;
            this.toolStripButtonPrerollToRelease.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonPrerollToRelease.Name = "toolStripButtonPrerollToRelease";
            this.toolStripButtonPrerollToRelease.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonPrerollToRelease.Tag = "PR";
            this.toolStripButtonPrerollToRelease.Text = "Preroll to Release";
            this.toolStripButtonPrerollToRelease.Click += new EventHandler(this.toolStripButtonRecordMode_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripButtonPreroll
            // 
            this.toolStripButtonPreroll.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolStripButtonPreroll.Image = Images.Preroll;
            this.toolStripButtonPreroll.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonPreroll.Name = "toolStripButtonPreroll";
            this.toolStripButtonPreroll.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonPreroll.Tag = "P";
            this.toolStripButtonPreroll.Text = "Preroll";
            this.toolStripButtonPreroll.Click += new EventHandler(this.toolStripButtonRecordMode_Click);
            // 
            // toolStripButtonBegin
            // 
            this.toolStripButtonBegin.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolStripButtonBegin.Image = Images.Begin;
            this.toolStripButtonBegin.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonBegin.Name = "toolStripButtonBegin";
            this.toolStripButtonBegin.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonBegin.Tag = "B";
            this.toolStripButtonBegin.Text = "Begin";
            this.toolStripButtonBegin.Click += new EventHandler(this.toolStripButtonRecordMode_Click);
            // 
            // toolStripButtonEnd
            // 
            this.toolStripButtonEnd.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolStripButtonEnd.Image = Images.End;
            this.toolStripButtonEnd.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonEnd.Name = "toolStripButtonEnd";
            this.toolStripButtonEnd.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonEnd.Tag = "E";
            this.toolStripButtonEnd.Text = "End";
            this.toolStripButtonEnd.Click += new EventHandler(this.toolStripButtonRecordMode_Click);
            // 
            // toolStripButtonRelease
            // 
            this.toolStripButtonRelease.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolStripButtonRelease.Image = Images.Release;
            this.toolStripButtonRelease.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonRelease.Name = "toolStripButtonRelease";
            this.toolStripButtonRelease.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonRelease.Tag = "R";
            this.toolStripButtonRelease.Text = "Release";
            this.toolStripButtonRelease.Click += new EventHandler(this.toolStripButtonRecordMode_Click);
            // 
            // listViewActions
            // 
            this.listViewActions.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.listViewActions.Location = new System.Drawing.Point(12, 28);
            this.listViewActions.Name = "listViewActions";
            this.listViewActions.Size = new System.Drawing.Size(499, 180);
            this.listViewActions.TabIndex = 0;
            // 
            // Form_ActionList
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(523, 243);
            this.Controls.Add(this.buttonAbort);
            this.Controls.Add(this.buttonStop);
            this.Controls.Add(this.listViewActions);
            this.Controls.Add(this.toolStrip1);
            this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
            this.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            this.Name = "Form_ActionList";
            this.Text = "Actions";
            this.TopMost = true;
            this.FormClosing += new FormClosingEventHandler(this.Form_Closing);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
