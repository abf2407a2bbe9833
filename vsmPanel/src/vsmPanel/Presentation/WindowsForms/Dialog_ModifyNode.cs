/*
 * Lets the user change one occurrence (node) of a scheduled event: move its begin and end, or
 * disable it. OnLoad asks the event for the allowed begin and end ranges, limits the pickers to
 * them, and fills them from the node's current modification if it has one, otherwise from its
 * original times. The OK and Reset handlers write their result to both the node and its event
 * before the dialog closes. Edit Event writes nothing; it only confirms that unsaved picker
 * changes may be lost and closes with Abort. Every handler works on the node passed to the
 * constructor and that node's event.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using vsmPanel.Data;
using vsmPanel.Lib;
using vsmPanel.Properties;

namespace vsmPanel.Presentation.WindowsForms
{
   internal class Dialog_ModifyNode : Form
   {
      /// <summary>
      /// The event is taken from the node itself, so the node and the event that every handler
      /// updates always belong together.
      /// </summary>
      internal Dialog_ModifyNode(ScheduledEvent.Node oDataInstance)
      {
         this.InitializeComponent();
         this._node = oDataInstance;
         this._scheduledEvent = this._node.Event;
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
         buttonOK = new System.Windows.Forms.Button();
         buttonCancel = new System.Windows.Forms.Button();
         label1 = new System.Windows.Forms.Label();
         labelOriginalBegin = new System.Windows.Forms.Label();
         labelOriginalEnd = new System.Windows.Forms.Label();
         label6 = new System.Windows.Forms.Label();
         label7 = new System.Windows.Forms.Label();
         label3 = new System.Windows.Forms.Label();
         label2 = new System.Windows.Forms.Label();
         dateTimePickerEndDate = new System.Windows.Forms.DateTimePicker();
         dateTimePickerBeginDate = new System.Windows.Forms.DateTimePicker();
         dateTimePickerEndTime = new System.Windows.Forms.DateTimePicker();
         dateTimePickerBeginTime = new System.Windows.Forms.DateTimePicker();
         checkBoxDisable = new System.Windows.Forms.CheckBox();
         buttonRemoveModified = new System.Windows.Forms.Button();
         buttonEditEvent = new System.Windows.Forms.Button();
         label4 = new System.Windows.Forms.Label();
         SuspendLayout();
         buttonOK.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
         buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
         buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
         buttonOK.Location = new System.Drawing.Point(183, 225);
         buttonOK.Name = "buttonOK";
         buttonOK.Size = new System.Drawing.Size(64, 24);
         buttonOK.TabIndex = 2;
         buttonOK.Text = "OK";
         buttonOK.Click += new System.EventHandler(buttonOK_Click);
         buttonCancel.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
         buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
         buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
         buttonCancel.Location = new System.Drawing.Point(253, 225);
         buttonCancel.Name = "buttonCancel";
         buttonCancel.Size = new System.Drawing.Size(64, 24);
         buttonCancel.TabIndex = 3;
         buttonCancel.Text = "Cancel";
         label1.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
         label1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
         label1.Location = new System.Drawing.Point(8, 209);
         label1.Name = "label1";
         label1.Size = new System.Drawing.Size(309, 2);
         label1.TabIndex = 4;
         labelOriginalBegin.Location = new System.Drawing.Point(125, 104);
         labelOriginalBegin.Name = "labelOriginalBegin";
         labelOriginalBegin.Size = new System.Drawing.Size(168, 18);
         labelOriginalBegin.TabIndex = 11;
         labelOriginalBegin.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
         labelOriginalEnd.Location = new System.Drawing.Point(125, 126);
         labelOriginalEnd.Name = "labelOriginalEnd";
         labelOriginalEnd.Size = new System.Drawing.Size(168, 18);
         labelOriginalEnd.TabIndex = 12;
         labelOriginalEnd.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
         label6.Location = new System.Drawing.Point(11, 104);
         label6.Name = "label6";
         label6.Size = new System.Drawing.Size(108, 18);
         label6.TabIndex = 13;
         label6.Text = "Original Begin:";
         label6.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
         label7.Location = new System.Drawing.Point(11, 126);
         label7.Name = "label7";
         label7.Size = new System.Drawing.Size(108, 18);
         label7.TabIndex = 14;
         label7.Text = "Original End:";
         label7.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
         label3.Location = new System.Drawing.Point(59, 73);
         label3.Name = "label3";
         label3.Size = new System.Drawing.Size(60, 16);
         label3.TabIndex = 22;
         label3.Text = "End *:";
         label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
         label2.Location = new System.Drawing.Point(59, 47);
         label2.Name = "label2";
         label2.Size = new System.Drawing.Size(60, 16);
         label2.TabIndex = 21;
         label2.Text = "Begin *:";
         label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
         dateTimePickerEndDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
         dateTimePickerEndDate.Location = new System.Drawing.Point(206, 71);
         dateTimePickerEndDate.Name = "dateTimePickerEndDate";
         dateTimePickerEndDate.Size = new System.Drawing.Size(87, 20);
         dateTimePickerEndDate.TabIndex = 20;
         dateTimePickerBeginDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
         dateTimePickerBeginDate.Location = new System.Drawing.Point(206, 45);
         dateTimePickerBeginDate.Name = "dateTimePickerBeginDate";
         dateTimePickerBeginDate.Size = new System.Drawing.Size(87, 20);
         dateTimePickerBeginDate.TabIndex = 19;
         dateTimePickerEndTime.Format = System.Windows.Forms.DateTimePickerFormat.Time;
         dateTimePickerEndTime.Location = new System.Drawing.Point(125, 71);
         dateTimePickerEndTime.Name = "dateTimePickerEndTime";
         dateTimePickerEndTime.ShowUpDown = true;
         dateTimePickerEndTime.Size = new System.Drawing.Size(75, 20);
         dateTimePickerEndTime.TabIndex = 18;
         dateTimePickerBeginTime.Format = System.Windows.Forms.DateTimePickerFormat.Time;
         dateTimePickerBeginTime.Location = new System.Drawing.Point(125, 45);
         dateTimePickerBeginTime.Name = "dateTimePickerBeginTime";
         dateTimePickerBeginTime.ShowUpDown = true;
         dateTimePickerBeginTime.Size = new System.Drawing.Size(75, 20);
         dateTimePickerBeginTime.TabIndex = 17;
         checkBoxDisable.AutoSize = true;
         checkBoxDisable.Location = new System.Drawing.Point(125, 22);
         checkBoxDisable.Name = "checkBoxDisable";
         checkBoxDisable.Size = new System.Drawing.Size(120, 17);
         checkBoxDisable.TabIndex = 23;
         checkBoxDisable.Text = "Disable Occurrence";
         checkBoxDisable.UseVisualStyleBackColor = true;
         buttonRemoveModified.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
         buttonRemoveModified.DialogResult = System.Windows.Forms.DialogResult.OK;
         buttonRemoveModified.FlatStyle = System.Windows.Forms.FlatStyle.System;
         buttonRemoveModified.Location = new System.Drawing.Point(8, 225);
         buttonRemoveModified.Name = "buttonRemoveModified";
         buttonRemoveModified.Size = new System.Drawing.Size(56, 24);
         buttonRemoveModified.TabIndex = 24;
         buttonRemoveModified.Text = "Reset";
         buttonRemoveModified.Click += new System.EventHandler(buttonRemoveModified_Click);
         buttonEditEvent.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
         buttonEditEvent.DialogResult = System.Windows.Forms.DialogResult.Abort;
         buttonEditEvent.Location = new System.Drawing.Point(70, 225);
         buttonEditEvent.Name = "buttonEditEvent";
         buttonEditEvent.Size = new System.Drawing.Size(74, 24);
         buttonEditEvent.TabIndex = 25;
         buttonEditEvent.Text = "Edit Event";
         buttonEditEvent.Click += new System.EventHandler(buttonEditEvent_Click);
         label4.BackColor = System.Drawing.SystemColors.Info;
         label4.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
         label4.Location = new System.Drawing.Point(33, 157);
         label4.Name = "label4";
         label4.Size = new System.Drawing.Size(260, 37);
         label4.TabIndex = 26;
         label4.Text = "* NOTE: Occurrences can only be moved within the event's interval time frame!";
         label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
         base.AcceptButton = buttonOK;
         base.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
         base.CancelButton = buttonCancel;
         base.ClientSize = new System.Drawing.Size(327, 256);
         base.Controls.Add(label4);
         base.Controls.Add(buttonEditEvent);
         base.Controls.Add(buttonRemoveModified);
         base.Controls.Add(checkBoxDisable);
         base.Controls.Add(label3);
         base.Controls.Add(label2);
         base.Controls.Add(dateTimePickerEndDate);
         base.Controls.Add(dateTimePickerBeginDate);
         base.Controls.Add(dateTimePickerEndTime);
         base.Controls.Add(dateTimePickerBeginTime);
         base.Controls.Add(label7);
         base.Controls.Add(label6);
         base.Controls.Add(labelOriginalEnd);
         base.Controls.Add(labelOriginalBegin);
         base.Controls.Add(label1);
         base.Controls.Add(buttonCancel);
         base.Controls.Add(buttonOK);
         base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
         base.MaximizeBox = false;
         base.MinimizeBox = false;
         base.Name = "Dialog_ModifyNode";
         base.ShowInTaskbar = false;
         base.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
         Text = "Modify Occurrence";
         ResumeLayout(false);
         PerformLayout();
      }

      protected override void OnLoad(EventArgs e)
      {
         base.OnLoad(e);
         // Called twice with the same occurrence and original Begin: the true call gives the
         // allowed range for the begin, the false call the allowed range for the end.
         this._scheduledEvent.GetNodeModificationTimeFrame(this._node.Occurrence, this._node.Begin, true, out var timeFrameBegin_min, out var timeFrameBegin_max);
         this._scheduledEvent.GetNodeModificationTimeFrame(this._node.Occurrence, this._node.Begin, false, out var timeFrameEnd_min, out var timeFrameEnd_max);
         string timeFormat = UserSettings.Instance.TimeFormat;
         string dateFormat = UserSettings.Instance.DateFormat;
         string dateTimeFormat = UserSettings.Instance.DateTimeFormat;
         // The time picker and the date picker for one endpoint get the same min/max, because each
         // holds a full DateTime and both are later passed to Tools.CombineDateAndTime.
         this.dateTimePickerBeginTime.Format = DateTimePickerFormat.Custom;
         this.dateTimePickerBeginTime.CustomFormat = timeFormat;
         this.dateTimePickerBeginTime.MinDate = timeFrameBegin_min;
         this.dateTimePickerBeginTime.MaxDate = timeFrameBegin_max;
         this.dateTimePickerBeginDate.Format = DateTimePickerFormat.Custom;
         this.dateTimePickerBeginDate.CustomFormat = dateFormat;
         this.dateTimePickerBeginDate.MinDate = timeFrameBegin_min;
         this.dateTimePickerBeginDate.MaxDate = timeFrameBegin_max;
         this.dateTimePickerEndTime.Format = DateTimePickerFormat.Custom;
         this.dateTimePickerEndTime.CustomFormat = timeFormat;
         this.dateTimePickerEndTime.MinDate = timeFrameEnd_min;
         this.dateTimePickerEndTime.MaxDate = timeFrameEnd_max;
         this.dateTimePickerEndDate.Format = DateTimePickerFormat.Custom;
         this.dateTimePickerEndDate.CustomFormat = dateFormat;
         this.dateTimePickerEndDate.MinDate = timeFrameEnd_min;
         this.dateTimePickerEndDate.MaxDate = timeFrameEnd_max;
         // ScheduledModifiedNode is a value type, so the cast unboxes a copy. Reset is enabled
         // only when there is a modification to remove.
         if (this._node.Modified != null)
         {
            ScheduledModifiedNode modified = (ScheduledModifiedNode)this._node.Modified;
            this.checkBoxDisable.Checked = modified.IsDisabled;
            // The return value is ignored: a stored time outside the current allowed range leaves
            // the picker at whatever value it already had.
            this.TrySetDateTimePickerValue(this.dateTimePickerBeginTime, modified.Begin);
            this.TrySetDateTimePickerValue(this.dateTimePickerBeginDate, modified.Begin);
            this.TrySetDateTimePickerValue(this.dateTimePickerEndTime, modified.End);
            this.TrySetDateTimePickerValue(this.dateTimePickerEndDate, modified.End);
            this.buttonRemoveModified.Enabled = true;
         }
         else
         {
            this.TrySetDateTimePickerValue(this.dateTimePickerBeginTime, this._node.Begin);
            this.TrySetDateTimePickerValue(this.dateTimePickerBeginDate, this._node.Begin);
            this.TrySetDateTimePickerValue(this.dateTimePickerEndTime, this._node.End);
            this.TrySetDateTimePickerValue(this.dateTimePickerEndDate, this._node.End);
            this.checkBoxDisable.Checked = false;
            this.buttonRemoveModified.Enabled = false;
         }
         // The first node of an event can never be disabled from this dialog.
         this.checkBoxDisable.Enabled = !this._node.IsFirstNode;
         this.labelOriginalBegin.Text = this._node.Begin.ToString(dateTimeFormat);
         this.labelOriginalEnd.Text = this._node.End.ToString(dateTimeFormat);
      }

      /// <summary>
      /// Returns false instead of throwing when dtValue lies outside the picker's MinDate/MaxDate.
      /// </summary>
      private bool TrySetDateTimePickerValue(DateTimePicker cPicker, DateTime dtValue)
      {
         try
         {
            cPicker.Value = dtValue;
         }
         catch (ArgumentOutOfRangeException)
         {
            return false;
         }
         return true;
      }

      /// <summary>
      /// buttonOK already has DialogResult OK. This handler runs before the form closes, so setting
      /// None keeps the dialog open, and setting Cancel closes it as if nothing changed. The
      /// branches are checked in order: invalid range, no change, back to the original, allowed
      /// move, refused move.
      /// </summary>
      private void buttonOK_Click(object sender, EventArgs e)
      {
         ScheduledModifiedNode modified = default(ScheduledModifiedNode);
         modified.Begin = Tools.CombineDateAndTime(this.dateTimePickerBeginDate.Value, this.dateTimePickerBeginTime.Value);
         modified.End = Tools.CombineDateAndTime(this.dateTimePickerEndDate.Value, this.dateTimePickerEndTime.Value);
         modified.IsDisabled = this.checkBoxDisable.Checked;
         // For example, begin 10:00 and end 09:00 on the same day shows an error and keeps the
         // dialog open.
         if (modified.Begin > modified.End)
         {
            MessageBox.Show(this, Resources.InvalidTimeFrame, Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            base.DialogResult = DialogResult.None;
         }
         else if (modified.Begin == this._node.ModifiedBegin && modified.End == this._node.ModifiedEnd && modified.IsDisabled == this._node.IsDisabled)
         {
            base.DialogResult = DialogResult.Cancel;
         }
         else if (modified.Begin == this._node.Begin && modified.End == this._node.End && !modified.IsDisabled)
         {
            this._node.Modified = null;
            this._scheduledEvent.RemoveModifiedNode(this._node.Begin);
         }
         else if (this._scheduledEvent.CanModifyNode(this._node.Occurrence, this._node.Begin, modified.Begin, modified.End))
         {
            this._node.Modified = modified;
            this._scheduledEvent.SetModifiedNode(this._node.Begin, modified);
         }
         else
         {
            MessageBox.Show(this, Resources.CantModifyNode, Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            base.DialogResult = DialogResult.None;
         }
      }

      /// <summary>
      /// The Reset button has DialogResult OK, so after clearing the modification on the node and
      /// the event the dialog closes with OK.
      /// </summary>
      private void buttonRemoveModified_Click(object sender, EventArgs e)
      {
         this._node.Modified = null;
         this._scheduledEvent.RemoveModifiedNode(this._node.Begin);
      }

      /// <summary>
      /// The button closes with Abort. The picker values are compared with the original Begin, End
      /// and IsDisabled; if any differ, answering No sets None and keeps the dialog open. No picker
      /// value is saved on this path.
      /// </summary>
      private void buttonEditEvent_Click(object sender, EventArgs e)
      {
         DateTime timeBegin = Tools.CombineDateAndTime(this.dateTimePickerBeginDate.Value, this.dateTimePickerBeginTime.Value);
         DateTime timeEnd = Tools.CombineDateAndTime(this.dateTimePickerEndDate.Value, this.dateTimePickerEndTime.Value);
         bool isDisabled = this.checkBoxDisable.Checked;
         bool result = true;
         if (timeBegin != this._node.Begin || timeEnd != this._node.End || isDisabled != this._node.IsDisabled)
         {
            result = (MessageBox.Show(this, Resources.LoseModificationsAndEditEvent, Resources.Warning, MessageBoxButtons.YesNo) == DialogResult.Yes);
         }
         if (!result)
         {
            base.DialogResult = DialogResult.None;
         }
      }

      private ScheduledEvent.Node _node;

      private ScheduledEvent _scheduledEvent;

      private Button buttonOK;

      private Label label1;

      private Button buttonCancel;

      private Label labelOriginalBegin;

      private Label labelOriginalEnd;

      private Label label6;

      private Label label7;

      private Label label3;

      private Label label2;

      private DateTimePicker dateTimePickerEndDate;

      private DateTimePicker dateTimePickerBeginDate;

      private DateTimePicker dateTimePickerEndTime;

      private DateTimePicker dateTimePickerBeginTime;

      private CheckBox checkBoxDisable;

      private Button buttonRemoveModified;

      private Button buttonEditEvent;

      private Label label4;

      private Container components = null;
   }
}
