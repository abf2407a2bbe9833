namespace vsmPanel.Presentation.WindowsForms
{
    partial class OccurrenceEditor
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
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
            this.numericUpDownMaxRepeats = new System.Windows.Forms.NumericUpDown();
            this.label23 = new System.Windows.Forms.Label();
            this.dateTimePickerFinalTime = new System.Windows.Forms.DateTimePicker();
            this.dateTimePickerFinalDate = new System.Windows.Forms.DateTimePicker();
            this.label21 = new System.Windows.Forms.Label();
            this.label20 = new System.Windows.Forms.Label();
            this.label19 = new System.Windows.Forms.Label();
            this.label18 = new System.Windows.Forms.Label();
            this.label17 = new System.Windows.Forms.Label();
            this.label16 = new System.Windows.Forms.Label();
            this.label15 = new System.Windows.Forms.Label();
            this.label14 = new System.Windows.Forms.Label();
            this.dateTimePickerInterval = new System.Windows.Forms.DateTimePicker();
            this.radioButtonCalendar = new System.Windows.Forms.RadioButton();
            this.radioButtonWeekly = new System.Windows.Forms.RadioButton();
            this.radioButtonDaily = new System.Windows.Forms.RadioButton();
            this.radioButtonTimeInterval = new System.Windows.Forms.RadioButton();
            this.radioButtonOnce = new System.Windows.Forms.RadioButton();
            this.label12 = new System.Windows.Forms.Label();
            this.checkBoxFinalBegin = new System.Windows.Forms.CheckBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.label1 = new System.Windows.Forms.Label();
            this.linkLabelStartNow = new System.Windows.Forms.LinkLabel();
            this.contextMenuStripSetTo = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.nowToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.now1MinToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.now2MinToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.now5MinToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.now10MinToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.now15MinToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.monthPickerInterval = new vsmPanel.Lib.Controls.Forms.MonthPicker(this.components);
            this.daysOfTheMonthPickerInterval = new vsmPanel.Lib.Controls.Forms.DaysOfTheMonthPicker(this.components);
            this.daysOfTheWeekPickerInterval = new vsmPanel.Lib.Controls.Forms.DaysOfTheWeekPicker(this.components);
            this.labelTotalLength = new System.Windows.Forms.Label();
            this.scheduleEventDesigner1 = new vsmPanel.Presentation.WindowsForms.ScheduleEventDesigner();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownMaxRepeats)).BeginInit();
            this.contextMenuStripSetTo.SuspendLayout();
            this.SuspendLayout();
            // 
            // numericUpDownMaxRepeats
            // 
            this.numericUpDownMaxRepeats.Location = new System.Drawing.Point(101, 136);
            this.numericUpDownMaxRepeats.Name = "numericUpDownMaxRepeats";
            this.numericUpDownMaxRepeats.Size = new System.Drawing.Size(41, 20);
            this.numericUpDownMaxRepeats.TabIndex = 1;
            // 
            // label23
            // 
            this.label23.Location = new System.Drawing.Point(3, 129);
            this.label23.Name = "label23";
            this.label23.Size = new System.Drawing.Size(95, 35);
            this.label23.TabIndex = 86;
            this.label23.Text = "Total Occurrences (0 = unlimited):";
            this.label23.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // dateTimePickerFinalTime
            // 
            this.dateTimePickerFinalTime.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.dateTimePickerFinalTime.Location = new System.Drawing.Point(314, 136);
            this.dateTimePickerFinalTime.Name = "dateTimePickerFinalTime";
            this.dateTimePickerFinalTime.ShowUpDown = true;
            this.dateTimePickerFinalTime.Size = new System.Drawing.Size(68, 20);
            this.dateTimePickerFinalTime.TabIndex = 4;
            // 
            // dateTimePickerFinalDate
            // 
            this.dateTimePickerFinalDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dateTimePickerFinalDate.Location = new System.Drawing.Point(231, 136);
            this.dateTimePickerFinalDate.Name = "dateTimePickerFinalDate";
            this.dateTimePickerFinalDate.Size = new System.Drawing.Size(82, 20);
            this.dateTimePickerFinalDate.TabIndex = 3;
            // 
            // label21
            // 
            this.label21.Location = new System.Drawing.Point(624, 347);
            this.label21.Name = "label21";
            this.label21.Size = new System.Drawing.Size(63, 16);
            this.label21.TabIndex = 82;
            this.label21.Text = "Unselected";
            this.label21.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label20
            // 
            this.label20.Location = new System.Drawing.Point(536, 347);
            this.label20.Name = "label20";
            this.label20.Size = new System.Drawing.Size(63, 16);
            this.label20.TabIndex = 81;
            this.label20.Text = "Selected";
            this.label20.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label19
            // 
            this.label19.Location = new System.Drawing.Point(448, 347);
            this.label19.Name = "label19";
            this.label19.Size = new System.Drawing.Size(63, 16);
            this.label19.TabIndex = 80;
            this.label19.Text = "Legend:";
            this.label19.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label18
            // 
            this.label18.BackColor = System.Drawing.SystemColors.Highlight;
            this.label18.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.label18.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.label18.Location = new System.Drawing.Point(517, 347);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(16, 16);
            this.label18.TabIndex = 79;
            this.label18.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label17
            // 
            this.label17.BackColor = System.Drawing.SystemColors.Window;
            this.label17.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.label17.Location = new System.Drawing.Point(605, 347);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(16, 16);
            this.label17.TabIndex = 78;
            this.label17.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label16
            // 
            this.label16.Location = new System.Drawing.Point(394, 210);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(63, 20);
            this.label16.TabIndex = 77;
            this.label16.Text = "Months:";
            this.label16.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label15
            // 
            this.label15.Location = new System.Drawing.Point(217, 210);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(108, 20);
            this.label15.TabIndex = 75;
            this.label15.Text = "Days of the Month:";
            this.label15.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label14
            // 
            this.label14.Location = new System.Drawing.Point(8, 210);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(108, 20);
            this.label14.TabIndex = 68;
            this.label14.Text = "Days of the Week:";
            this.label14.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // dateTimePickerInterval
            // 
            this.dateTimePickerInterval.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.dateTimePickerInterval.Location = new System.Drawing.Point(151, 170);
            this.dateTimePickerInterval.Name = "dateTimePickerInterval";
            this.dateTimePickerInterval.ShowUpDown = true;
            this.dateTimePickerInterval.Size = new System.Drawing.Size(68, 20);
            this.dateTimePickerInterval.TabIndex = 7;
            // 
            // radioButtonCalendar
            // 
            this.radioButtonCalendar.Enabled = false;
            this.radioButtonCalendar.Location = new System.Drawing.Point(435, 172);
            this.radioButtonCalendar.Name = "radioButtonCalendar";
            this.radioButtonCalendar.Size = new System.Drawing.Size(75, 17);
            this.radioButtonCalendar.TabIndex = 10;
            this.radioButtonCalendar.TabStop = true;
            this.radioButtonCalendar.Text = "Calendar";
            this.radioButtonCalendar.UseVisualStyleBackColor = true;
            this.radioButtonCalendar.Visible = false;
            this.radioButtonCalendar.CheckedChanged += new System.EventHandler(this.radioButtonCalendar_CheckedChanged);
            // 
            // radioButtonWeekly
            // 
            this.radioButtonWeekly.BackColor = System.Drawing.Color.Red;
            this.radioButtonWeekly.Location = new System.Drawing.Point(354, 172);
            this.radioButtonWeekly.Name = "radioButtonWeekly";
            this.radioButtonWeekly.Size = new System.Drawing.Size(75, 17);
            this.radioButtonWeekly.TabIndex = 9;
            this.radioButtonWeekly.TabStop = true;
            this.radioButtonWeekly.Text = "Weekly";
            this.radioButtonWeekly.UseVisualStyleBackColor = false;
            this.radioButtonWeekly.CheckedChanged += new System.EventHandler(this.radioButtonWeekly_CheckedChanged);
            // 
            // radioButtonDaily
            // 
            this.radioButtonDaily.Location = new System.Drawing.Point(234, 172);
            this.radioButtonDaily.Name = "radioButtonDaily";
            this.radioButtonDaily.Size = new System.Drawing.Size(114, 17);
            this.radioButtonDaily.TabIndex = 8;
            this.radioButtonDaily.TabStop = true;
            this.radioButtonDaily.Text = "Daily";
            this.radioButtonDaily.UseVisualStyleBackColor = true;
            this.radioButtonDaily.CheckedChanged += new System.EventHandler(this.radioButtonDaily_CheckedChanged);
            // 
            // radioButtonTimeInterval
            // 
            this.radioButtonTimeInterval.Location = new System.Drawing.Point(85, 172);
            this.radioButtonTimeInterval.Name = "radioButtonTimeInterval";
            this.radioButtonTimeInterval.Size = new System.Drawing.Size(64, 17);
            this.radioButtonTimeInterval.TabIndex = 6;
            this.radioButtonTimeInterval.TabStop = true;
            this.radioButtonTimeInterval.Text = "Interval:";
            this.radioButtonTimeInterval.UseVisualStyleBackColor = true;
            this.radioButtonTimeInterval.CheckedChanged += new System.EventHandler(this.radioButtonTimeInterval_CheckedChanged);
            // 
            // radioButtonOnce
            // 
            this.radioButtonOnce.Location = new System.Drawing.Point(10, 172);
            this.radioButtonOnce.Name = "radioButtonOnce";
            this.radioButtonOnce.Size = new System.Drawing.Size(51, 16);
            this.radioButtonOnce.TabIndex = 5;
            this.radioButtonOnce.TabStop = true;
            this.radioButtonOnce.Text = "Once";
            this.radioButtonOnce.UseVisualStyleBackColor = true;
            this.radioButtonOnce.CheckedChanged += new System.EventHandler(this.radioButtonOnce_CheckedChanged);
            // 
            // label12
            // 
            this.label12.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.label12.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label12.Location = new System.Drawing.Point(5, 120);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(682, 2);
            this.label12.TabIndex = 73;
            // 
            // checkBoxFinalBegin
            // 
            this.checkBoxFinalBegin.AutoSize = true;
            this.checkBoxFinalBegin.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.checkBoxFinalBegin.Location = new System.Drawing.Point(145, 139);
            this.checkBoxFinalBegin.Name = "checkBoxFinalBegin";
            this.checkBoxFinalBegin.Size = new System.Drawing.Size(81, 17);
            this.checkBoxFinalBegin.TabIndex = 2;
            this.checkBoxFinalBegin.Text = "Final Begin:";
            this.checkBoxFinalBegin.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.checkBoxFinalBegin.UseVisualStyleBackColor = true;
            this.checkBoxFinalBegin.CheckedChanged += new System.EventHandler(this.checkBoxFinalBegin_CheckedChanged);
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.label1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label1.Location = new System.Drawing.Point(5, 199);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(682, 2);
            this.label1.TabIndex = 88;
            // 
            // linkLabelStartNow
            // 
            this.linkLabelStartNow.Image = global::vsmPanel.Presentation.WindowsForms.Images.SelectColumn;
            this.linkLabelStartNow.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.linkLabelStartNow.Location = new System.Drawing.Point(210, 6);
            this.linkLabelStartNow.Name = "linkLabelStartNow";
            this.linkLabelStartNow.Size = new System.Drawing.Size(53, 16);
            this.linkLabelStartNow.TabIndex = 89;
            this.linkLabelStartNow.TabStop = true;
            this.linkLabelStartNow.Text = "Set to:";
            this.linkLabelStartNow.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.linkLabelStartNow.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // contextMenuStripSetTo
            // 
            this.contextMenuStripSetTo.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.nowToolStripMenuItem,
            this.now1MinToolStripMenuItem,
            this.now2MinToolStripMenuItem,
            this.now5MinToolStripMenuItem,
            this.now10MinToolStripMenuItem,
            this.now15MinToolStripMenuItem});
            this.contextMenuStripSetTo.Name = "contextMenuStripSetTo";
            this.contextMenuStripSetTo.Size = new System.Drawing.Size(152, 136);
            // 
            // nowToolStripMenuItem
            // 
            this.nowToolStripMenuItem.Name = "nowToolStripMenuItem";
            this.nowToolStripMenuItem.Size = new System.Drawing.Size(151, 22);
            this.nowToolStripMenuItem.Tag = "0";
            this.nowToolStripMenuItem.Text = "Now";
            this.nowToolStripMenuItem.Click += new System.EventHandler(this.nowToolStripMenuItem_Click);
            // 
            // now1MinToolStripMenuItem
            // 
            this.now1MinToolStripMenuItem.Name = "now1MinToolStripMenuItem";
            this.now1MinToolStripMenuItem.Size = new System.Drawing.Size(151, 22);
            this.now1MinToolStripMenuItem.Tag = "1";
            this.now1MinToolStripMenuItem.Text = "Now + 1 min";
            this.now1MinToolStripMenuItem.Click += new System.EventHandler(this.nowToolStripMenuItem_Click);
            // 
            // now2MinToolStripMenuItem
            // 
            this.now2MinToolStripMenuItem.Name = "now2MinToolStripMenuItem";
            this.now2MinToolStripMenuItem.Size = new System.Drawing.Size(151, 22);
            this.now2MinToolStripMenuItem.Tag = "2";
            this.now2MinToolStripMenuItem.Text = "Now + 2 min";
            this.now2MinToolStripMenuItem.Click += new System.EventHandler(this.nowToolStripMenuItem_Click);
            // 
            // now5MinToolStripMenuItem
            // 
            this.now5MinToolStripMenuItem.Name = "now5MinToolStripMenuItem";
            this.now5MinToolStripMenuItem.Size = new System.Drawing.Size(151, 22);
            this.now5MinToolStripMenuItem.Tag = "5";
            this.now5MinToolStripMenuItem.Text = "Now + 5 min";
            this.now5MinToolStripMenuItem.Click += new System.EventHandler(this.nowToolStripMenuItem_Click);
            // 
            // now10MinToolStripMenuItem
            // 
            this.now10MinToolStripMenuItem.Name = "now10MinToolStripMenuItem";
            this.now10MinToolStripMenuItem.Size = new System.Drawing.Size(151, 22);
            this.now10MinToolStripMenuItem.Tag = "10";
            this.now10MinToolStripMenuItem.Text = "Now + 10 min";
            this.now10MinToolStripMenuItem.Click += new System.EventHandler(this.nowToolStripMenuItem_Click);
            // 
            // now15MinToolStripMenuItem
            // 
            this.now15MinToolStripMenuItem.Name = "now15MinToolStripMenuItem";
            this.now15MinToolStripMenuItem.Size = new System.Drawing.Size(151, 22);
            this.now15MinToolStripMenuItem.Tag = "15";
            this.now15MinToolStripMenuItem.Text = "Now + 15 min";
            this.now15MinToolStripMenuItem.Click += new System.EventHandler(this.nowToolStripMenuItem_Click);
            // 
            // monthPickerInterval
            // 
            this.monthPickerInterval.Location = new System.Drawing.Point(397, 244);
            this.monthPickerInterval.MonthColor = System.Drawing.SystemColors.Window;
            this.monthPickerInterval.Name = "monthPickerInterval";
            this.monthPickerInterval.RowCount = 1;
            this.monthPickerInterval.SelectedMonths = ((uint)(0u));
            this.monthPickerInterval.Size = new System.Drawing.Size(290, 19);
            this.monthPickerInterval.TabIndex = 13;
            // 
            // daysOfTheMonthPickerInterval
            // 
            this.daysOfTheMonthPickerInterval.DayColor = System.Drawing.SystemColors.Window;
            this.daysOfTheMonthPickerInterval.DaysPerRow = 7;
            this.daysOfTheMonthPickerInterval.Location = new System.Drawing.Point(215, 244);
            this.daysOfTheMonthPickerInterval.Name = "daysOfTheMonthPickerInterval";
            this.daysOfTheMonthPickerInterval.SelectedDays = ((ulong)(0ul));
            this.daysOfTheMonthPickerInterval.Size = new System.Drawing.Size(168, 119);
            this.daysOfTheMonthPickerInterval.TabIndex = 12;
            // 
            // daysOfTheWeekPickerInterval
            // 
            this.daysOfTheWeekPickerInterval.DayColor = System.Drawing.SystemColors.Window;
            this.daysOfTheWeekPickerInterval.Location = new System.Drawing.Point(11, 233);
            this.daysOfTheWeekPickerInterval.Name = "daysOfTheWeekPickerInterval";
            this.daysOfTheWeekPickerInterval.SelectedDaysLong = ((ulong)(0ul));
            this.daysOfTheWeekPickerInterval.Size = new System.Drawing.Size(198, 130);
            this.daysOfTheWeekPickerInterval.TabIndex = 11;
            // 
            // labelTotalLength
            // 
            this.labelTotalLength.Location = new System.Drawing.Point(504, 6);
            this.labelTotalLength.Name = "labelTotalLength";
            this.labelTotalLength.Size = new System.Drawing.Size(179, 16);
            this.labelTotalLength.TabIndex = 90;
            this.labelTotalLength.Text = "Length:";
            this.labelTotalLength.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // scheduleEventDesigner1
            // 
            this.scheduleEventDesigner1.EnableRolls = true;
            this.scheduleEventDesigner1.Location = new System.Drawing.Point(3, 25);
            this.scheduleEventDesigner1.Name = "scheduleEventDesigner1";
            this.scheduleEventDesigner1.Occurrence = null;
            this.scheduleEventDesigner1.Size = new System.Drawing.Size(684, 85);
            this.scheduleEventDesigner1.TabIndex = 0;
            this.scheduleEventDesigner1.PrerollChanged += new System.EventHandler(this.scheduleEventDesigner1_PrerollChanged);
            this.scheduleEventDesigner1.Reflected += new System.EventHandler(this.scheduleEventDesigner1_Reflected);
            // 
            // OccurrenceEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.Controls.Add(this.scheduleEventDesigner1);
            this.Controls.Add(this.labelTotalLength);
            this.Controls.Add(this.linkLabelStartNow);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.checkBoxFinalBegin);
            this.Controls.Add(this.numericUpDownMaxRepeats);
            this.Controls.Add(this.label23);
            this.Controls.Add(this.dateTimePickerFinalTime);
            this.Controls.Add(this.dateTimePickerFinalDate);
            this.Controls.Add(this.label21);
            this.Controls.Add(this.label20);
            this.Controls.Add(this.label19);
            this.Controls.Add(this.label18);
            this.Controls.Add(this.label17);
            this.Controls.Add(this.label16);
            this.Controls.Add(this.monthPickerInterval);
            this.Controls.Add(this.label15);
            this.Controls.Add(this.daysOfTheMonthPickerInterval);
            this.Controls.Add(this.label14);
            this.Controls.Add(this.dateTimePickerInterval);
            this.Controls.Add(this.radioButtonDaily);
            this.Controls.Add(this.radioButtonCalendar);
            this.Controls.Add(this.radioButtonWeekly);
            this.Controls.Add(this.radioButtonTimeInterval);
            this.Controls.Add(this.radioButtonOnce);
            this.Controls.Add(this.daysOfTheWeekPickerInterval);
            this.Controls.Add(this.label12);
            this.Name = "OccurrenceEditor";
            this.Size = new System.Drawing.Size(697, 375);
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownMaxRepeats)).EndInit();
            this.contextMenuStripSetTo.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.NumericUpDown numericUpDownMaxRepeats;
        private System.Windows.Forms.Label label23;
        private System.Windows.Forms.DateTimePicker dateTimePickerFinalTime;
        private System.Windows.Forms.DateTimePicker dateTimePickerFinalDate;
        private System.Windows.Forms.Label label21;
        private System.Windows.Forms.Label label20;
        private System.Windows.Forms.Label label19;
        private System.Windows.Forms.Label label18;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.Label label16;
        private Lib.Controls.Forms.MonthPicker monthPickerInterval;
        private System.Windows.Forms.Label label15;
        private Lib.Controls.Forms.DaysOfTheMonthPicker daysOfTheMonthPickerInterval;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.DateTimePicker dateTimePickerInterval;
        private System.Windows.Forms.RadioButton radioButtonCalendar;
        private System.Windows.Forms.RadioButton radioButtonWeekly;
        private System.Windows.Forms.RadioButton radioButtonDaily;
        private System.Windows.Forms.RadioButton radioButtonTimeInterval;
        private System.Windows.Forms.RadioButton radioButtonOnce;
        private Lib.Controls.Forms.DaysOfTheWeekPicker daysOfTheWeekPickerInterval;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.CheckBox checkBoxFinalBegin;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Label label1;
        private ScheduleEventDesigner scheduleEventDesigner1;
        private System.Windows.Forms.LinkLabel linkLabelStartNow;
        private System.Windows.Forms.ContextMenuStrip contextMenuStripSetTo;
        private System.Windows.Forms.ToolStripMenuItem nowToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem now1MinToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem now2MinToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem now5MinToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem now10MinToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem now15MinToolStripMenuItem;
        private System.Windows.Forms.Label labelTotalLength;
    }
}
