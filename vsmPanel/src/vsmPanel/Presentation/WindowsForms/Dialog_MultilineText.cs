/*
 * Shows a resizable box for editing multi-line text. The constructor stores the text and sets the
 * title, OnLoad copies the text into the box, and the caller reads UserText after the dialog
 * closes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using vsmPanel.Properties;

namespace vsmPanel.Presentation.WindowsForms
{
   public class Dialog_MultilineText : Form
   {
      public Dialog_MultilineText(string title, string textToEdit)
      {
         this.InitializeComponent();
         // The text box has focus when the dialog opens.
         this.ActiveControl = this.userTextBox;
         // The caption becomes "Edit " followed by the title given.
         Text = Dialog_MultilineText._edit + title;
         this._text = textToEdit;
      }

      /// <summary>
      /// Reads the text box directly, so after a Cancel it still returns whatever was typed.
      /// </summary>
      public string UserText
      {
         get
         {
            return this.userTextBox.Text;
         }
      }

      protected override void OnLoad(EventArgs e)
      {
         base.OnLoad(e);
         this.userTextBox.Text = this._text;
         // Puts the caret after the last character with nothing selected, so typing appends
         // instead of replacing the text.
         this.userTextBox.Select(this.userTextBox.Text.Length, 0);
      }

      private void buttonOK_Click(object sender, EventArgs e)
      {
         base.DialogResult = DialogResult.OK;
      }

      protected override void Dispose(bool disposing)
      {
         if (disposing && this.components != null)
         {
            this.components.Dispose();
         }
         base.Dispose(disposing);
      }

      private static string _edit = "Edit ";

      private string _text;

      private IContainer components = null;
      private Button buttonCancel;
      private Button buttonOK;
      private TextBox userTextBox;
      private Label label1;

      private void InitializeComponent()
      {
         this.buttonCancel = new System.Windows.Forms.Button();
         this.buttonOK = new System.Windows.Forms.Button();
         this.userTextBox = new System.Windows.Forms.TextBox();
         this.label1 = new System.Windows.Forms.Label();
         base.SuspendLayout();
         this.buttonCancel.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
         this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
         this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
         this.buttonCancel.Location = new System.Drawing.Point(253, 225);
         this.buttonCancel.Name = "buttonCancel";
         this.buttonCancel.Size = new System.Drawing.Size(64, 24);
         this.buttonCancel.TabIndex = 5;
         this.buttonCancel.Text = "Cancel";
         this.buttonOK.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
         this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
         this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
         this.buttonOK.Location = new System.Drawing.Point(183, 225);
         this.buttonOK.Name = "buttonOK";
         this.buttonOK.Size = new System.Drawing.Size(64, 24);
         this.buttonOK.TabIndex = 4;
         this.buttonOK.Text = "OK";
         this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
         this.userTextBox.AcceptsReturn = true;
         this.userTextBox.AcceptsTab = true;
         this.userTextBox.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
         this.userTextBox.Location = new System.Drawing.Point(8, 12);
         this.userTextBox.Multiline = true;
         this.userTextBox.Name = "userTextBox";
         this.userTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
         this.userTextBox.Size = new System.Drawing.Size(309, 182);
         this.userTextBox.TabIndex = 6;
         this.userTextBox.WordWrap = false;
         this.label1.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
         this.label1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
         this.label1.Location = new System.Drawing.Point(8, 209);
         this.label1.Name = "label1";
         this.label1.Size = new System.Drawing.Size(309, 2);
         this.label1.TabIndex = 7;
         base.AcceptButton = this.buttonOK;
         this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         base.CancelButton = this.buttonCancel;
         base.ClientSize = new System.Drawing.Size(327, 256);
         base.Controls.Add(this.label1);
         base.Controls.Add(this.userTextBox);
         base.Controls.Add(this.buttonCancel);
         base.Controls.Add(this.buttonOK);
         base.MaximizeBox = false;
         base.MinimizeBox = false;
         base.Name = "DialogMultilineText";
         base.ShowIcon = false;
         base.ShowInTaskbar = false;
         this.Text = "Edit Text";
         base.ResumeLayout(false);
         base.PerformLayout();
      }
   }
}
