/*
 * Shows a fixed-size dialog that lists scheduling entries for the given channels, with a single OK
 * button. The constructor builds the controls, joins the channel names into the title, hands the
 * channels' Rsn values to the embedded SchedulingListView and then calls its Load. For channels
 * named "A" and "B", the title becomes "A, B". An empty array leaves the title as "".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using vsmPanel.Data;
using vsmPanel.Lib.Extensions;

namespace vsmPanel.Presentation.WindowsForms;

/// <summary>
/// Dialog_CommandList のその他
/// </summary>
public class Dialog_SchedulingListView : Form
{
    /// <summary>
    /// 設定チャンネル
    /// </summary>
    private SchedulingChannel[] _channels;

    /// <summary>
    /// OK
    /// </summary>
    private Button _buttonOK;

    /// <summary>
    /// エリア境界線
    /// </summary>
    private Label _label1;

    /// <summary>
    /// コマンドリストビュー
    /// </summary>
    private SchedulingListView _schedulingListView;

    /// <summary>
    /// エリア
    /// </summary>
    private Panel _panel;

    /// <summary>
    /// 主要コンポーネント
    /// </summary>
    private global::System.ComponentModel.IContainer _components;

    /// <summary>
    /// 新しいインスタンスを作成します
    /// </summary>
    public Dialog_SchedulingListView(SchedulingChannel[] aChannels)
    {
        // This call must run first, because it creates _schedulingListView, which the next lines
        // use.
        InitializeComponent();

        //チャンネルを受け取る
        _channels = aChannels;

        //タイトルにチャンネル名を設定する
        Text = _channels.Aggregate("", (acc, channel) => acc + (acc == "" ? "" : ", ") + channel.Name);

        //チャンネルコマンドを取り出して設定する
        _schedulingListView.ChannelRsns = _channels.Select(channel => channel.Rsn).ToArray();
        
        // Load runs only after ChannelRsns has been assigned from the channels.
        _schedulingListView.Load();
    }

    /// <summary>
    ///     使用されているリソースに後処理を実行します。
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        // The components container is released only on an explicit Dispose, not from the finalizer
        // path.
        if (disposing)
        {
            if (_components != null)
            {
                _components.Dispose();
            }
        }
        base.Dispose(disposing);
    }

    /// <summary>
    ///     デザイナ サポートに必要なメソッドです。 
    ///     このメソッドの内容をコード エディタで変更しないでください。
    /// </summary>
    private void InitializeComponent()
    {
        this._components = new global::System.ComponentModel.Container();
        global::System.ComponentModel.ComponentResourceManager resources = new global::System.ComponentModel.ComponentResourceManager(typeof(Dialog_SchedulingListView));
        this._buttonOK = new global::System.Windows.Forms.Button();
        this._label1 = new global::System.Windows.Forms.Label();
        this._panel = new global::System.Windows.Forms.Panel();
        this._schedulingListView = new vsmPanel.Presentation.WindowsForms.SchedulingListView(null);
        this._panel.SuspendLayout();
        this.SuspendLayout();
        // 
        // _buttonOK
        // 
        this._buttonOK.Anchor = ((global::System.Windows.Forms.AnchorStyles)((global::System.Windows.Forms.AnchorStyles.Bottom | global::System.Windows.Forms.AnchorStyles.Right)));
        this._buttonOK.DialogResult = global::System.Windows.Forms.DialogResult.OK;
        this._buttonOK.FlatStyle = global::System.Windows.Forms.FlatStyle.System;
        this._buttonOK.Location = new global::System.Drawing.Point(611, 359);
        this._buttonOK.Name = "buttonOK";
        this._buttonOK.Size = new global::System.Drawing.Size(80, 24);
        this._buttonOK.TabIndex = 1;
        this._buttonOK.Text = "OK";
        this._buttonOK.Click += new global::System.EventHandler(this.buttonOK_Click);
        // 
        // _label1
        // 
        this._label1.Anchor = ((global::System.Windows.Forms.AnchorStyles)(((global::System.Windows.Forms.AnchorStyles.Bottom | global::System.Windows.Forms.AnchorStyles.Left) 
            | global::System.Windows.Forms.AnchorStyles.Right)));
        this._label1.BorderStyle = global::System.Windows.Forms.BorderStyle.Fixed3D;
        this._label1.Location = new global::System.Drawing.Point(8, 343);
        this._label1.Name = "label1";
        this._label1.Size = new global::System.Drawing.Size(683, 2);
        this._label1.TabIndex = 4;
        // 
        // _panel
        // 
        this._panel.Anchor = ((global::System.Windows.Forms.AnchorStyles)((((global::System.Windows.Forms.AnchorStyles.Top | global::System.Windows.Forms.AnchorStyles.Bottom) 
            | global::System.Windows.Forms.AnchorStyles.Left) 
            | global::System.Windows.Forms.AnchorStyles.Right)));
        this._panel.BorderStyle = global::System.Windows.Forms.BorderStyle.Fixed3D;
        this._panel.Controls.Add(this._schedulingListView);
        this._panel.Location = new global::System.Drawing.Point(8, 12);
        this._panel.Name = "panel1";
        this._panel.Size = new global::System.Drawing.Size(681, 328);
        this._panel.TabIndex = 0;
        // 
        // _schedulingListView
        // 
        this._schedulingListView.BackColor = global::System.Drawing.SystemColors.Window;
        this._schedulingListView.ClearScroll = false;
        this._schedulingListView.Dock = global::System.Windows.Forms.DockStyle.Fill;
        this._schedulingListView.ForeColor = global::System.Drawing.SystemColors.WindowText;
        this._schedulingListView.Location = new global::System.Drawing.Point(0, 0);
        this._schedulingListView.Name = "schedulingListView1";
        this._schedulingListView.NodeHeight = 24;
        this._schedulingListView.Size = new global::System.Drawing.Size(677, 324);
        this._schedulingListView.TabIndex = 0;
        this._schedulingListView.Text = "schedulingListView1";
        // 
        // Dialog_SchedulingListView
        // 
        this.AutoScaleBaseSize = new global::System.Drawing.Size(5, 13);
        this.ClientSize = new global::System.Drawing.Size(701, 390);
        this.Controls.Add(this._panel);
        this.Controls.Add(this._label1);
        this.Controls.Add(this._buttonOK);
        this.Icon = ((global::System.Drawing.Icon)(resources.GetObject("$this.Icon")));
        this.MinimizeBox = false;
        this.Name = "Dialog_SchedulingListView";
        this.StartPosition = global::System.Windows.Forms.FormStartPosition.CenterParent;
        this.Text = "Action List";
        this._panel.ResumeLayout(false);
        this.ResumeLayout(false);
        this.FormBorderStyle = FormBorderStyle.FixedDialog;
    }
    
    #region Event Handling

    /// <summary>
    /// OK ボタンをクリックすると、ダイアログが確定
    /// </summary>
    private void buttonOK_Click(object sender, EventArgs e)
    {
    }

    #endregion
}
