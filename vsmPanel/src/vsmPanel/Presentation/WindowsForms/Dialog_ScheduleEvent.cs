/*
 * Implements a modal Windows Forms dialog that edits a ScheduledEvent: its name, short name,
 * comment, primary channel, begin, conflict, end and release actions, first occurrence, actions
 * list and annotations. The constructor snapshots each occurrence's Rsn, interval and begin time.
 * OnLoad copies the event into the controls, and CommitValues later writes them back to the same
 * event instance. The OK handler compares current occurrences against the snapshot to ask about
 * losing modified nodes, validates durations, warns about collisions and past events, and may keep
 * the dialog open. The comment box shows an abbreviated text while its Tag holds the full comment,
 * and the focus and click handlers keep the two in step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Text;
using System.Windows.Forms;



using vsmPanel.Base;
using vsmPanel.Core;
using vsmPanel.Data;
using vsmPanel.Lib;
using vsmPanel.Lib.Controls.Forms;
using vsmPanel.Lib.Extensions;
using vsmPanel.Properties;

namespace vsmPanel.Presentation.WindowsForms;

public class Dialog_ScheduleEvent : Form
{
	/// <summary>
	/// While true, leaving the comment box treats its Text as the full comment; it is cleared while
	/// the multiline editor is open so the abbreviated Text is not copied back into Tag.
	/// </summary>
	private bool _abbreviateComment = true;
	/// <summary>
	/// Snapshot of (Rsn, interval ticks, Begin) for each occurrence, taken in the constructor and
	/// materialized with ToArray so later edits to the event do not change it; OkButton_Click
	/// matches occurrences by Rsn against it.
	/// </summary>
	private readonly IEnumerable<Tuple<ulong, long, DateTime>> _ocurrenceInfos;

	private SchedulingChannel _previousChannelInternal;

	private readonly SchedulingChannel[] _channels;
	private readonly ScheduledEvent _event;
	private readonly bool _isActionsVisible;
	private readonly bool _isReadOnly;
	/// <summary>
	/// Starts false and becomes true only after SetComment runs, so until then TextChanged does not
	/// copy typed text into Tag; the LostFocus handler does that instead.
	/// </summary>
	private bool _doUpdateComment;
	private IList<ScheduledAction> _actions;
	/// <summary>
	/// Set in OkButton_Click when the user accepts losing modified nodes or answers No to keeping
	/// them; the caller reads it through LoseModifiedNodes.
	/// </summary>
	private bool _loseModifiedNodesFlag;
	/// <summary>
	/// Set when the user answers Yes to the collision warning; the caller reads it through
	/// ShowCollisions.
	/// </summary>
	private bool _isCollisionsVisible;

	private Button buttonOK;
	private Button buttonCancel;
	private ActionListView listViewActions;
	private Button buttonRemoveAction;
	private TabControl tabControlRight;
	private TabPage tabPageAction;
	private TabPage tabPageOccurrence;
	private Button buttonSaveRecord;
	private Button buttonMoveDown;
	private Button buttonMoveUp;
	private Button buttonRecord;
	private Label label1;
	private Panel panel2;
	private Label label9;
	private ComboBox comboBoxConflictAction;
	private Label label12;
	private ComboBox comboBoxEndAction;
	private Label label7;
	private TextBox textBoxComment;
	private Label label6;
	private ComboBox comboBoxChannel;
	private Panel panel1;
	private Label label3;
	private TextBox textBoxShortName;
	private Label label2;
	private TextBox textBoxName;
	private Label label4;
	private ComboBox comboBoxBeginAction;
	private Label labelChannelComment;
	private OccurrenceEditor occurrenceEditor;
	private Label label5;
	private ComboBox comboBoxReleaseAction;
	private Button openTextFieldButton;
	private TabPage tabPageAnnotations;
	private AnnotationEditor annotationEditor;

	#region Construction and Destruction
	public Dialog_ScheduleEvent(ScheduledEvent dataInstance, SchedulingChannel[] channels, bool showActions, bool isReadOnly = false)
	{
		InitializeComponent();

		_event = dataInstance;
		_isActionsVisible = showActions;
		_channels = channels;
		_ocurrenceInfos = _event.Occurrences.Select(occurrence => Tuple.Create(occurrence.Rsn, occurrence.GetIntervalTicks(), occurrence.Begin)).ToArray();
		
		_isReadOnly = isReadOnly;
		// Reads the horizontal device scale of the WPF main window, so a WPF Application with a
		// MainWindow must exist. At a scale of 1.5, an 800 by 600 form becomes 1200 by 900; the
		// height is multiplied by the same horizontal factor.
		double factor = System.Windows.PresentationSource.FromVisual(System.Windows.Application.Current.MainWindow).CompositionTarget.TransformToDevice.M11;
		var s = Size;
		Size = new Size((int) Math.Round(s.Width * factor), (int) Math.Round(s.Height * factor));

		// The handler is subscribed here and unsubscribed in Dispose.
		Kernel.Instance.Schedule.Refresh += Schedule_Refresh;
	}
	#endregion Construction and Destruction

	#region Public Properties
	public bool AutomationMode {
		get => occurrenceEditor.AutomationMode;
		set {
			bool automationMode = occurrenceEditor.AutomationMode;
			// Works on a local copy so Tools.Set only decides whether the value changed; the
			// editor is updated and the form resized only in that case, shrinking by 200 pixels
			// when entering automation mode and growing back by 200 when leaving it.
			if (Tools.Set(ref automationMode, value))
			{
				occurrenceEditor.AutomationMode = value;
				if (value)
				{
					Height -= 200;
				}
				else
				{
					Height += 200;
				}
			}
		}
	}
	public bool LoseModifiedNodes => _loseModifiedNodesFlag;

	public bool ShowCollisions => _isCollisionsVisible;

	/// <summary>
	/// Null until CommitValues has run, because only CommitValues fills _actions from the list
	/// view.
	/// </summary>
	public IList<ScheduledAction> Actions => _actions;
	#endregion Public Properties
	
	#region Private Properties
	/// <summary>
	/// Returns the last channel chosen in the combo box, or the event's primary channel when none
	/// has been chosen yet.
	/// </summary>
	private SchedulingChannel _previousChannel {
		get {
			if (_previousChannelInternal != null) {
				return _previousChannelInternal;
			}

			return _event.PrimaryChannel;
		}
		set => _previousChannelInternal = value;
	}
	#endregion Private Properties
	
	#region Public Methods
	public void FocusOkButton()
	{
		if (buttonOK.Enabled)
		{
			buttonOK.Focus();
		}
		else
		{
			textBoxName.Focus();
		}
	}

	/// <summary>
	/// Clears _doUpdateComment while assigning Text so the TextChanged handler does not overwrite
	/// Tag with the abbreviated text; Tag keeps the full string, and the flag stays true
	/// afterwards.
	/// </summary>
	public void SetComment(string str)
	{
		_doUpdateComment = false;
		textBoxComment.Text = str.ReplaceMultiline("...");
		textBoxComment.Tag = str;
		_doUpdateComment = true;
	}
	#endregion Public Methods

	#region Private Methods

	#region Event Handlers
	
	protected override void OnLoad(EventArgs e)
	{
		// Add title information
		this.Text += ": " + _event.Name;
		if (_event.SystemNick.IsVisible())
		{
			this.Text += " (" + _event.SystemNick + ")";
		}
		
		// A new event will only have one time channel.
		// It defaults to the primary time channel.

		// Fill up the time channels combo box.
		foreach (SchedulingChannel timeChannel in _channels)
		{
			comboBoxChannel.Items.Add(timeChannel);
		}

		// An event without channel RSNs falls back to the first offered channel, which is null
		// when the array is empty and leaves the combo box without a selection.
		SchedulingChannel primaryTimeChannel = _event.ChannelRsns.Any() ?
			_event.PrimaryChannel :
			_channels.FirstOrDefault();
		// CurrentChannel of -1 selects by object. Any other value is used directly as an index
		// into the combo box items, which follow the order of _channels. Either assignment raises
		// SelectedIndexChanged and so refreshes the OK state and annotation context.
		if (_event.CurrentChannel == -1)
		{
			comboBoxChannel.SelectedItem = primaryTimeChannel;
		}
		else
		{
			comboBoxChannel.SelectedIndex = _event.CurrentChannel;
		}

		textBoxName.Text = _event.Name;
		textBoxShortName.Text = _event.ShortName;
		// Text gets the abbreviated form and Tag the full comment, matching the convention the
		// comment handlers rely on.
		textBoxComment.Text = _event.Comment.ReplaceMultiline("...");
		textBoxComment.Tag = _event.Comment;

		// The handlers must be added after the text box is set up 
		// since it raises the TextChanged event during init.
		textBoxComment.Click += TextBoxComment_Click;
		textBoxComment.TextChanged += TextBoxComment_TextChanged;
		textBoxComment.LostFocus += TextBoxComment_LostFocus;
		textBoxComment.GotFocus += TextBoxComment_GotFocus;

		// Set up the action.
		listViewActions.SetActions(_event.Actions);

		// Set up the schedule item occurrence
		if (_event.Occurrences.Any())
		{
			occurrenceEditor.Occurrence = _event.Occurrences.First();
		}

		// Set up the begin action.
		int index = (int) _event.BeginAction - 1;
		if (index < comboBoxBeginAction.Items.Count)
		{
			comboBoxBeginAction.SelectedIndex = index;
		}

		// Set up the conflict action.
		index = (int) _event.ConflictAction - 1;
		if (index < comboBoxConflictAction.Items.Count)
		{
			comboBoxConflictAction.SelectedIndex = index;
		}

		// Set up list of end/release options.
		comboBoxEndAction.Items.Add(new ComboItem<EndAction>(EndAction.Blind, Resources.MuteBlind));
		comboBoxEndAction.Items.Add(new ComboItem<EndAction>(EndAction.NoChange, Resources.LeaveUnchanged));
		// The added item with the event's value is selected.
		comboBoxEndAction.SelectedItem = comboBoxEndAction.Items.Cast<ComboItem<EndAction>>().FirstOrDefault(item => item.Value == _event.EndAction);
		
		comboBoxReleaseAction.Items.Add(new ComboItem<EndAction>(EndAction.Blind, Resources.MuteBlind));
		comboBoxReleaseAction.Items.Add(new ComboItem<EndAction>(EndAction.NoChange, Resources.LeaveUnchanged));
		comboBoxReleaseAction.SelectedItem = comboBoxReleaseAction.Items.Cast<ComboItem<EndAction>>().FirstOrDefault(item => item.Value == _event.ReleaseAction);
		

		// Set the OK button state
		SetOkState();

		// If the actions are displayed, select the Action tab.
		if (_isActionsVisible)
		{
			tabControlRight.SelectedTab = tabPageAction;
		}

		// Set Initial Focus
		if (comboBoxChannel.SelectedIndex < 0)
		{
			comboBoxChannel.Select();
		}
		else
		{
			textBoxName.Select();
		}

		base.OnLoad(e);
	}

	private void Open_MultilineCommentEditor()
	{
		// The editor starts from the full comment in Tag, not the abbreviated Text. On OK, the
		// box, Tag and the annotation editor's default comment are all updated; on cancel nothing
		// changes.
		using (Dialog_MultilineText editDialog = new Dialog_MultilineText(
			       annotationEditor.GetTitle(0), textBoxComment.Tag as string))
		{
			editDialog.StartPosition = FormStartPosition.CenterParent;
			if (editDialog.ShowDialog(this) == DialogResult.OK)
			{
				textBoxComment.Text = editDialog.UserText.ReplaceMultiline("...");
				textBoxComment.Tag = editDialog.UserText;
				annotationEditor.SetDefaultComment(editDialog.UserText);
			}
		}
	}

	/// <summary>
	/// Re-adds the channels from _channels. Passing false means the previous selection is not
	/// reassigned after the list is cleared.
	/// </summary>
	private void Schedule_Refresh(object sender, EventArgs e)
	{
		// When the display is refreshed, the channel can have changed names or been deleted
		FillChannelsComboBox(false);
	}

	private void TextBoxComment_Click(object sender, EventArgs e)
	{
		// Only a comment that holds a carriage return opens the multiline editor, since the
		// single-line box shows just its abbreviation.
		if ((textBoxComment.Tag != null) && (textBoxComment.Tag.ToString().Contains("\r")))
		{
			// Stops the abbreviated string being committed to annotation editor
			_abbreviateComment = false;
			Open_MultilineCommentEditor();

			// It is possible here that the editor was canceled and no comment was added.
			if ((textBoxComment.Tag != null) &&
			    (textBoxComment.Tag.ToString().Contains("\r")))
			{
				// Keep Enter from activating the OK button and closing the form.
				FocusOkButton();
			}

			_abbreviateComment = true;
		}
	}

	private void TextBoxComment_TextChanged(object sender, EventArgs e)
	{
		if (_doUpdateComment)
		{
			TextBox tb = sender as TextBox;
			textBoxComment.Tag = tb.Text;
		}
	}

	/// <summary>
	/// Takes the visible Text as the new full comment, stores it in Tag, shows its abbreviation and
	/// passes it to the annotation editor; skipped while the multiline editor is open.
	/// </summary>
	private void TextBoxComment_LostFocus(object sender, EventArgs e)
	{
		if (_abbreviateComment)
		{
			string comment = textBoxComment.Text;
			textBoxComment.Text = comment.ReplaceMultiline("...");
			textBoxComment.Tag = comment;
			annotationEditor.SetDefaultComment(comment);
		}
	}

	private void TextBoxComment_GotFocus(object sender, EventArgs e)
	{
		// Same flow as the click handler, but it also requires _abbreviateComment. The focus
		// change caused by the modal editor therefore does not reopen it.
		if (_abbreviateComment && (textBoxComment.Tag != null) && (textBoxComment.Tag.ToString().Contains("\r")))
		{
			// Stops the abbreviated string being committed to annotation editor
			_abbreviateComment = false;
			Open_MultilineCommentEditor();

			// It is possible here that the editor was canceled and no comment was added.
			if ((textBoxComment.Tag != null) &&
			    (textBoxComment.Tag.ToString().Contains("\r")))
			{
				// Keep Enter from activating the OK button and closing the form.
				FocusOkButton();
			}

			_abbreviateComment = true;
		}
	}

	/// <summary>
	/// Called when the OK button is clicked.
	/// </summary>
	/// <param name="sender">The source of the event.</param>
	/// <param name="e">The <see cref="System.EventArgs">EventArgs</see> instance containing the event data.</param>
	private void OkButton_Click(object sender, EventArgs e)
	{
		// The buttonOK designer setting assigns DialogResult.OK before this handler runs. Each
		// early exit below sets DialogResult to None, which keeps the dialog open.
		var timeNow = Time.Instance.Now;

		// Loop over all occurrences to see if they are in the past.
		// Marks the flag for the dialog that asks whether past events should be created.
		bool hasOccurrencesInPast = false; // Check if occurrence is in the past in order to promt a warning with a dialog
		foreach (var occurrence in _event.Occurrences)
		{
			if (occurrence.Begin < timeNow)
			{
				hasOccurrencesInPast = true;
				break;
			}
		}

		// Variable to store the established result-state
		DialogResult result = DialogResult.OK;

		// Verify that user wants to lose modified nodes
		if (_event.HasModifiedNodes)
		{
			// Pairs each current occurrence with the snapshot entry of the same Rsn and keeps
			// those whose interval changed. The first match shows one warning and breaks, so the
			// user is asked at most once; OK sets the lose flag, Cancel makes result Cancel.
			foreach (var occurrence in _event.Occurrences.SelectMany(occurrence => _ocurrenceInfos, (occurrence, tuple) => new { occurrence, tuple }).Where(pair => pair.occurrence.Rsn == pair.tuple.Item1)
				.Where(pair => pair.occurrence.GetIntervalTicks() != pair.tuple.Item2).Select(pair => pair.occurrence))
			{
				
				result = MessageBox.Show(this, Resources.EventLosesModifedNodes, Resources.Warning, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
				if (result == DialogResult.OK)
				{
					_loseModifiedNodesFlag = true;
				}

				break;
			}
		}

		// Ask whether modified nodes are kept if begin times changed or past events are created
		if (!_loseModifiedNodesFlag && _event.HasModifiedNodes)
		{
			// For past-created events the keep-nodes question is always asked. Otherwise it is
			// asked only when some occurrence's Begin differs from its snapshot.
			var isKeepingEventWithoutWarning = (_event.CreationDisposition == CreationDisposition.Past);

			if (!isKeepingEventWithoutWarning)
			{
				foreach (var occurrence in _event.Occurrences.SelectMany(occurrence => _ocurrenceInfos, (occurrence, tuple) => new { occurrence, tuple }).Where(pair => pair.occurrence.Rsn == pair.tuple.Item1)
					.Where(pair => pair.occurrence.Begin != pair.tuple.Item3).Select(pair => pair.occurrence))
				{
					isKeepingEventWithoutWarning = true;
				}
			}

			if (isKeepingEventWithoutWarning)
			{
				var keepNodesAnswer = MessageBox.Show(this,
					Resources.KeepModifiedNodesQuestion,
					Resources.Question,
					MessageBoxButtons.YesNoCancel,
					MessageBoxIcon.Question
					);

				// No means the modified nodes are dropped, Cancel aborts the close, and Yes leaves
				// both the flag and result unchanged.
				if (keepNodesAnswer == DialogResult.No)
				{
					_loseModifiedNodesFlag = true;
				}

				if (keepNodesAnswer == DialogResult.Cancel)
				{
					result = DialogResult.Cancel;
				}
			}
		}

		// Do some final occurrence validation
		foreach (var occurrence in _event.Occurrences.Where(occurrence => occurrence.RepeatMode != RepeatMode.None))
		{
			if (occurrence.Duration.Ticks > occurrence.GetIntervalTicks())
			{
				MessageBox.Show(this, Resources.OccurrenceDurationLongerThanInterval,
					Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
				result = DialogResult.Cancel;
				break;
			}
		}

		if (result != DialogResult.OK)
		{
			DialogResult = DialogResult.None;
			return;
		}

		// Check for collisions with other event occurrences.
		DateTime collisionTime = DateTime.MinValue;
		// A collision does not cancel the close. The user's Yes is only recorded for the caller
		// through ShowCollisions.
		if (_event.CheckForOccurrenceCollisions(Time.Instance.Now, 500, ref collisionTime))
		{
			// Display a warning to the user.
			// A collision will disable the scheduling of this event. 
			string str = string.Format(Resources.CollisionDetected, collisionTime.ToString());

			if (MessageBox.Show(this, str, Resources.CollisionWarning,
				    MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
			{
				_isCollisionsVisible = true;
			}
		}

		// Finally ask the user to verify saving past events is desired.
		if (hasOccurrencesInPast && (_event.CreationDisposition == CreationDisposition.Past))
		{
			result = MessageBox.Show(this, Resources.CreatePastEventQuestion,
				Resources.Question, MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
		}

		if (result == DialogResult.Cancel)
		{
			// Set the close type.
			DialogResult = DialogResult.None;
			return;
		}

		// Make sure the close type matches.
		DialogResult = result;

		// Copy values
		CommitValues();
	}

	/// <summary>
	/// Called when the "Save and Record" button is clicked.
	/// </summary>
	/// <param name="sender">The eventSource eventSource.</param>
	/// <param name="e">The <see cref="System.EventArgs">EventArgs</see> instance containing the eventSource data.</param>
	private void RecordSaveButton_Click(object sender, EventArgs e)
	{
		// The designer gives this button DialogResult.Retry and the handler does not reset it, so
		// the dialog closes with Retry after committing.
		CommitValues();
	}

	/// <summary>
	/// Called when the "Record" button is clicked.
	/// </summary>
	/// <param name="sender">The eventSource eventSource.</param>
	/// <param name="e">The <see cref="System.EventArgs">EventArgs</see> instance containing the eventSource data.</param>
	private void RecordButton_Click(object sender, EventArgs e)
	{
		// The designer gives this button DialogResult.Ignore, so the dialog closes with Ignore
		// after committing.
		CommitValues();
	}

	/// <summary>
	/// Called when the name is changed in the edit box.
	/// </summary>
	/// <param name="sender">The eventSource eventSource.</param>
	/// <param name="e">The <see cref="System.EventArgs">EventArgs</see> instance containing the eventSource data.</param>
	private void NameTextBox_TextChanged(object sender, EventArgs e)
	{
		SetOkState();
	}

	/// <summary>
	/// Called when the action's selection changes.
	/// </summary>
	/// <param name="sender">The eventSource eventSource.</param>
	/// <param name="e">The <see cref="System.EventArgs">EventArgs</see> instance containing the eventSource data.</param>
	private void ActionsListView_SelectionChanged(object sender, EventArgs e)
	{
		// Move and remove apply to the selected action, so they are enabled only while the list
		// view has a selection.
		bool selected = listViewActions.HasSelection;
		buttonMoveDown.Enabled = selected;
		buttonMoveUp.Enabled = selected;
		buttonRemoveAction.Enabled = selected;
	}

	/// <summary>
	/// Called when the channel selection changes.
	/// </summary>
	/// <param name="sender">The eventSource eventSource.</param>
	/// <param name="e">The <see cref="System.EventArgs">EventArgs</see> instance containing the eventSource data.</param>
	private void ChannelComboBox_SelectedIndexChanged(object sender, EventArgs e)
	{
		SetOkState();
		var timeChannel = comboBoxChannel.SelectedItem as SchedulingChannel;
		labelChannelComment.Text = timeChannel != null ? timeChannel.Comment : string.Empty;
		// The annotation editor is rebuilt for the chosen channel, which may be null when the
		// selection is cleared.
		annotationEditor.SetContext(new AnnotationEditorContext(_event, timeChannel));
		_previousChannel = timeChannel;
	}

	/// <summary>
	/// Called when the Remove button is clicked.
	/// </summary>
	/// <param name="sender">The eventSource eventSource.</param>
	/// <param name="e">The <see cref="System.EventArgs">EventArgs</see> instance containing the eventSource data.</param>
	private void RemoveActionButton_Click(object sender, EventArgs e)
	{
		listViewActions.RemoveSelected();
	}

	/// <summary>
	/// Called when the Move Up button is clicked.
	/// </summary>
	/// <param name="sender">The eventSource eventSource.</param>
	/// <param name="e">The <see cref="System.EventArgs">EventArgs</see> instance containing the eventSource data.</param>
	private void MoveUpButton_Click(object sender, EventArgs e)
	{
		listViewActions.ShiftSelected(true);
	}

	/// <summary>
	/// Called when the Move Down button is clicked.
	/// </summary>
	/// <param name="sender">The eventSource eventSource.</param>
	/// <param name="e">The <see cref="System.EventArgs">EventArgs</see> instance containing the eventSource data.</param>
	private void MoveDownButton_Click(object sender, EventArgs e)
	{
		listViewActions.ShiftSelected(false);
	}

	/// <summary>
	/// Called when the end action selection changes.
	/// </summary>
	/// <param name="sender">The eventSource eventSource.</param>
	/// <param name="e">The <see cref="System.EventArgs">EventArgs</see> instance containing the eventSource data.</param>
	private void EndActionComboBox_SelectedIndexChanged(object sender, EventArgs e)
	{
		// Copy the selected action.
		ComboItem<EndAction> endItem = comboBoxEndAction.SelectedItem as ComboItem<EndAction>;
		if (endItem != null)
		{
			occurrenceEditor.EndAction = endItem.Value;
		}
	}

	/// <summary>
	/// Called when the release action selection changes.
	/// </summary>
	/// <param name="sender">The eventSource eventSource.</param>
	/// <param name="e">The <see cref="System.EventArgs">EventArgs</see> instance containing the eventSource data.</param>
	private void ReleaseActionComboBox_SelectedIndexChanged(object sender, EventArgs e)
	{
		// Copy the selected action.
		var releaseItem = comboBoxReleaseAction.SelectedItem as ComboItem<EndAction>;
		if (releaseItem != null)
		{
			occurrenceEditor.ReleaseAction = releaseItem.Value;
		}
	}

	private void OpenTextFieldButton_Click(object sender, EventArgs e)
	{
		Open_MultilineCommentEditor();
	}

	private void OccurrenceEditor_Validated(object sender, EventArgs e)
	{
		occurrenceEditor.CommitData();
	}

	/// <summary>
	/// Cancelling here keeps focus in the occurrence editor, so Validated, and with it CommitData,
	/// runs only after ValidateData succeeds.
	/// </summary>
	private void OccurrenceEditor_Validating(object sender, CancelEventArgs e)
	{
		// Set the cancel flag if validation fails.
		if (!occurrenceEditor.ValidateData())
		{
			e.Cancel = true;
		}
	}
	#endregion Event Handlers
	
	private void FillChannelsComboBox(bool restoreSelection)
	{
		// Save selection
		var selectedItem = comboBoxChannel.SelectedItem as SchedulingChannel;

		// Fill up the time channels combo box.
		comboBoxChannel.Items.Clear();
		foreach (var timeChannel in _channels)
		{
			comboBoxChannel.Items.Add(timeChannel);
		}

		// Restore selection
		if (restoreSelection)
		{
			comboBoxChannel.SelectedItem = selectedItem;
		}
	}

	private void CommitValues()
	{
		// Filter the name and short name.
		_event.Name = FilterString(textBoxName.Text);
		_event.ShortName = FilterString(textBoxShortName.Text);

		// Set the primary time channel
		var sTimeChannel = comboBoxChannel.SelectedItem as SchedulingChannel;
		if (sTimeChannel != null)
		{
			// The first RSN is treated as the primary channel and replaced in place. For example,
			// [5, 7, 9] with channel 7 chosen becomes [7, 7, 9], and Distinct reduces it to [7,
			// 9]. An event with no channels gets the chosen one added.
			var rsns = _event.ChannelRsns.ToArray();
			if (rsns.Length == 0)
			{
				_event.AddChannel(sTimeChannel.Rsn);
			}
			else
			{
				rsns[0] = sTimeChannel.Rsn;
				_event.SetChannels(rsns.Distinct());
			}
		}

		// Set the general comment
		_event.Comment = (textBoxComment.Tag as string) ?? textBoxComment.Text;
		annotationEditor.CommitData();

		// Get the begin and conflict actions.
		_event.BeginAction = ((BeginAction) (comboBoxBeginAction.SelectedIndex + 1));
		_event.ConflictAction = ((ConflictAction) (comboBoxConflictAction.SelectedIndex + 1));

		// Copy the selected end action.
		var endItem = comboBoxEndAction.SelectedItem as ComboItem<EndAction>;
		if (endItem != null)
		{
			_event.EndAction = endItem.Value;
		}
		
		// Copy the selected release action.
		var releaseItem = comboBoxReleaseAction.SelectedItem as ComboItem<EndAction>;
		if (releaseItem != null)
		{
			_event.ReleaseAction = releaseItem.Value;
		}

		// Set repeat occurrence
		occurrenceEditor.CommitData();

		// Get the list of actions.
		_actions = listViewActions.GetActions();
	}

	/// <summary>
	/// Filters the string by removing extra spaces.
	/// </summary>
	/// <param name="sValue">The value.</param>
	/// <returns>The filtered string.</returns>
	private string FilterString(string sValue)
	{
		// Create the string builder that contains the output.
		StringBuilder outputBuilder = new StringBuilder();

		// Track the previous character.
		bool isPreviousSpace = false;

		// Iterate over the input string.
		string input = sValue.Trim();
		for (int i = 0; i < input.Length; i++)
		{
			char c = input[i];

			// Check for white spaces.
			if (Char.IsWhiteSpace(c))
			{
				// Add a space if the previous is not a space.
				if (!isPreviousSpace)
				{
					outputBuilder.Append(' ');
				}

				// Set flag
				isPreviousSpace = true;
			}
			else
			{
				// Add the space and clear the flag
				outputBuilder.Append(c);
				isPreviousSpace = false;
			}
		}

		// Return string
		return outputBuilder.ToString();
	}

	private void SetOkState()
	{
		// Enable the OK buttons if the name exists
		bool isEnabled = !_isReadOnly && textBoxName.Text != null && textBoxName.Text.Length > 0 && comboBoxChannel.SelectedIndex >= 0;
		buttonOK.Enabled = isEnabled;
		buttonSaveRecord.Enabled = isEnabled;
		if (_isReadOnly)
		{
			buttonRecord.Enabled = false;
		}
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			// Detaches from the schedule's Refresh event, subscribed in the constructor, so the
			// closed dialog is no longer referenced by the schedule or called back.
			Kernel.Instance.Schedule.Refresh -= Schedule_Refresh;
		}
		base.Dispose(disposing);
	}

	#endregion Private Methods
	
	#region Windows Forms-Generated Code
	/// <summary>
	/// Builds the controls and wires their handlers. The button DialogResult values (OK, Cancel,
	/// Retry for Save and Record, Ignore for Record) are what the caller receives. The order of the
	/// begin and conflict items fixes the enum-to-index mapping used in OnLoad and CommitValues.
	/// </summary>
	private void InitializeComponent()
	{
		ComponentResourceManager resources = new ComponentResourceManager(typeof(Dialog_ScheduleEvent));
		this.buttonOK = new Button();
		this.buttonCancel = new Button();
		this.buttonRemoveAction = new Button();
		this.tabControlRight = new TabControl();
		this.tabPageOccurrence = new TabPage();
		this.occurrenceEditor = new OccurrenceEditor();
		this.tabPageAction = new TabPage();
		this.buttonRecord = new Button();
		this.buttonMoveDown = new Button();
		this.buttonMoveUp = new Button();
		this.listViewActions = new ActionListView();
		this.tabPageAnnotations = new TabPage();
		this.annotationEditor = new AnnotationEditor();
		this.buttonSaveRecord = new Button();
		this.label1 = new Label();
		this.panel2 = new Panel();
		this.label5 = new Label();
		this.comboBoxReleaseAction = new ComboBox();
		this.labelChannelComment = new Label();
		this.label4 = new Label();
		this.comboBoxBeginAction = new ComboBox();
		this.label9 = new Label();
		this.comboBoxConflictAction = new ComboBox();
		this.label12 = new Label();
		this.comboBoxEndAction = new ComboBox();
		this.label6 = new Label();
		this.comboBoxChannel = new ComboBox();
		this.panel1 = new Panel();
		this.openTextFieldButton = new Button();
		this.label3 = new Label();
		this.textBoxShortName = new TextBox();
		this.label2 = new Label();
		this.textBoxComment = new TextBox();
		this.textBoxName = new TextBox();
		this.label7 = new Label();
		this.tabControlRight.SuspendLayout();
		this.tabPageOccurrence.SuspendLayout();
		this.tabPageAction.SuspendLayout();
		this.tabPageAnnotations.SuspendLayout();
		this.panel2.SuspendLayout();
		this.panel1.SuspendLayout();
		this.SuspendLayout();
		// 
		// buttonOK
		// 
		this.buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
		this.buttonOK.DialogResult = DialogResult.OK;
		this.buttonOK.FlatStyle = FlatStyle.System;
		this.buttonOK.Location = new Point(602, 530);
		this.buttonOK.Name = "buttonOK";
		this.buttonOK.Size = new Size(80, 24);
		this.buttonOK.TabIndex = 1;
		this.buttonOK.Text = "OK";
		this.buttonOK.Click += new EventHandler(this.OkButton_Click);
		// 
		// buttonCancel
		// 
		this.buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
		this.buttonCancel.DialogResult = DialogResult.Cancel;
		this.buttonCancel.FlatStyle = FlatStyle.System;
		this.buttonCancel.Location = new Point(688, 530);
		this.buttonCancel.Name = "buttonCancel";
		this.buttonCancel.Size = new Size(80, 24);
		this.buttonCancel.TabIndex = 2;
		this.buttonCancel.Text = "Cancel";
		// 
		// buttonRemoveAction
		// 
		this.buttonRemoveAction.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
		this.buttonRemoveAction.Enabled = false;
		this.buttonRemoveAction.Location = new Point(575, 343);
		this.buttonRemoveAction.Name = "buttonRemoveAction";
		this.buttonRemoveAction.Size = new Size(83, 21);
		this.buttonRemoveAction.TabIndex = 1;
		this.buttonRemoveAction.Text = "Remove";
		this.buttonRemoveAction.UseVisualStyleBackColor = true;
		this.buttonRemoveAction.Click += new EventHandler(this.RemoveActionButton_Click);
		// 
		// tabControlRight
		// 
		this.tabControlRight.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
		this.tabControlRight.Controls.Add(this.tabPageOccurrence);
		this.tabControlRight.Controls.Add(this.tabPageAction);
		this.tabControlRight.Controls.Add(this.tabPageAnnotations);
		this.tabControlRight.Location = new Point(8, 122);
		this.tabControlRight.Name = "tabControlRight";
		this.tabControlRight.SelectedIndex = 0;
		this.tabControlRight.Size = new Size(765, 402);
		this.tabControlRight.TabIndex = 12;
		// 
		// tabPageOccurrence
		// 
		this.tabPageOccurrence.Controls.Add(this.occurrenceEditor);
		this.tabPageOccurrence.Location = new Point(4, 22);
		this.tabPageOccurrence.Name = "tabPageOccurrence";
		this.tabPageOccurrence.Padding = new Padding(3);
		this.tabPageOccurrence.Size = new Size(757, 376);
		this.tabPageOccurrence.TabIndex = 0;
		this.tabPageOccurrence.Text = "Occurrence";
		this.tabPageOccurrence.UseVisualStyleBackColor = true;
		// 
		// occurrenceEditor
		// 
		this.occurrenceEditor.AutomationMode = false;
		this.occurrenceEditor.AutoScroll = true;
		this.occurrenceEditor.Dock = DockStyle.Fill;
		this.occurrenceEditor.Location = new Point(3, 3);
		this.occurrenceEditor.Name = "occurrenceEditor";
		this.occurrenceEditor.Occurrence = null;
		this.occurrenceEditor.Size = new Size(751, 370);
		this.occurrenceEditor.TabIndex = 0;
		this.occurrenceEditor.Validating += new CancelEventHandler(this.OccurrenceEditor_Validating);
		this.occurrenceEditor.Validated += new EventHandler(this.OccurrenceEditor_Validated);
		// 
		// tabPageAction
		// 
		this.tabPageAction.Controls.Add(this.buttonRecord);
		this.tabPageAction.Controls.Add(this.buttonMoveDown);
		this.tabPageAction.Controls.Add(this.buttonMoveUp);
		this.tabPageAction.Controls.Add(this.buttonRemoveAction);
		this.tabPageAction.Controls.Add(this.listViewActions);
		this.tabPageAction.Location = new Point(4, 22);
		this.tabPageAction.Name = "tabPageAction";
		this.tabPageAction.Padding = new Padding(3);
		this.tabPageAction.Size = new Size(701, 384);
		this.tabPageAction.TabIndex = 1;
		this.tabPageAction.Text = "Action";
		this.tabPageAction.UseVisualStyleBackColor = true;
		// 
		// buttonRecord
		// 
		this.buttonRecord.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
		this.buttonRecord.DialogResult = DialogResult.Ignore;
		this.buttonRecord.Location = new Point(486, 343);
		this.buttonRecord.Name = "buttonRecord";
		this.buttonRecord.Size = new Size(83, 21);
		this.buttonRecord.TabIndex = 4;
		this.buttonRecord.Text = "Record";
		this.buttonRecord.UseVisualStyleBackColor = true;
		this.buttonRecord.Click += new EventHandler(this.RecordButton_Click);
		// 
		// buttonMoveDown
		// 
		this.buttonMoveDown.Anchor = AnchorStyles.Top | AnchorStyles.Right;
		this.buttonMoveDown.Enabled = false;
		this.buttonMoveDown.Image = Images.Mini_Arrow_Down;
		this.buttonMoveDown.Location = new Point(664, 45);
		this.buttonMoveDown.Name = "buttonMoveDown";
		this.buttonMoveDown.Size = new Size(32, 24);
		this.buttonMoveDown.TabIndex = 3;
		this.buttonMoveDown.Tag = "";
		this.buttonMoveDown.UseVisualStyleBackColor = true;
		this.buttonMoveDown.Click += new EventHandler(this.MoveDownButton_Click);
		// 
		// buttonMoveUp
		// 
		this.buttonMoveUp.Anchor = AnchorStyles.Top | AnchorStyles.Right;
		this.buttonMoveUp.Enabled = false;
		this.buttonMoveUp.Image = Images.Mini_Arrow_Up;
		this.buttonMoveUp.Location = new Point(664, 15);
		this.buttonMoveUp.Name = "buttonMoveUp";
		this.buttonMoveUp.Size = new Size(32, 24);
		this.buttonMoveUp.TabIndex = 2;
		this.buttonMoveUp.UseVisualStyleBackColor = true;
		this.buttonMoveUp.Click += new EventHandler(this.MoveUpButton_Click);
		// 
		// listViewActions
		// 
		this.listViewActions.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
		this.listViewActions.Location = new Point(6, 15);
		this.listViewActions.Name = "listViewActions";
		this.listViewActions.Size = new Size(652, 322);
		this.listViewActions.TabIndex = 0;
		this.listViewActions.SelectionChanged += new EventHandler(this.ActionsListView_SelectionChanged);
		// 
		// tabPageAnnotations
		// 
		this.tabPageAnnotations.Controls.Add(this.annotationEditor);
		this.tabPageAnnotations.Location = new Point(4, 22);
		this.tabPageAnnotations.Name = "tabPageAnnotations";
		this.tabPageAnnotations.Padding = new Padding(3);
		this.tabPageAnnotations.Size = new Size(701, 384);
		this.tabPageAnnotations.TabIndex = 2;
		this.tabPageAnnotations.Text = "Annotations";
		this.tabPageAnnotations.UseVisualStyleBackColor = true;
		// 
		// annotationEditor
		// 
		this.annotationEditor.Location = new Point(0, 0);
		this.annotationEditor.Name = "annotationEditor";
		this.annotationEditor.Size = new Size(701, 384);
		this.annotationEditor.TabIndex = 0;
		// 
		// buttonSaveRecord
		// 
		this.buttonSaveRecord.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
		this.buttonSaveRecord.DialogResult = DialogResult.Retry;
		this.buttonSaveRecord.FlatStyle = FlatStyle.System;
		this.buttonSaveRecord.Location = new Point(479, 530);
		this.buttonSaveRecord.Name = "buttonSaveRecord";
		this.buttonSaveRecord.Size = new Size(103, 24);
		this.buttonSaveRecord.TabIndex = 0;
		this.buttonSaveRecord.Text = "Save and Record";
		this.buttonSaveRecord.Click += new EventHandler(this.RecordSaveButton_Click);
		// 
		// label1
		// 
		this.label1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
		this.label1.BorderStyle = BorderStyle.Fixed3D;
		this.label1.Location = new Point(-2, 93);
		this.label1.Name = "label1";
		this.label1.Size = new Size(767, 2);
		this.label1.TabIndex = 49;
		// 
		// panel2
		// 
		this.panel2.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
		this.panel2.BackColor = SystemColors.ControlLight;
		this.panel2.Controls.Add(this.label5);
		this.panel2.Controls.Add(this.comboBoxReleaseAction);
		this.panel2.Controls.Add(this.labelChannelComment);
		this.panel2.Controls.Add(this.label4);
		this.panel2.Controls.Add(this.comboBoxBeginAction);
		this.panel2.Controls.Add(this.label9);
		this.panel2.Controls.Add(this.comboBoxConflictAction);
		this.panel2.Controls.Add(this.label12);
		this.panel2.Controls.Add(this.comboBoxEndAction);
		this.panel2.Controls.Add(this.label6);
		this.panel2.Controls.Add(this.comboBoxChannel);
		this.panel2.Controls.Add(this.panel1);
		this.panel2.Controls.Add(this.label1);
		this.panel2.Location = new Point(8, 10);
		this.panel2.Name = "panel2";
		this.panel2.Size = new Size(764, 95);
		this.panel2.TabIndex = 50;
		// 
		// label5
		// 
		this.label5.Location = new Point(508, 65);
		this.label5.Name = "label5";
		this.label5.Size = new Size(51, 20);
		this.label5.TabIndex = 66;
		this.label5.Text = "Release:";
		this.label5.TextAlign = ContentAlignment.MiddleRight;
		// 
		// comboBoxReleaseAction
		// 
		this.comboBoxReleaseAction.DropDownStyle = ComboBoxStyle.DropDownList;
		this.comboBoxReleaseAction.FormattingEnabled = true;
		this.comboBoxReleaseAction.Location = new Point(562, 65);
		this.comboBoxReleaseAction.Name = "comboBoxReleaseAction";
		this.comboBoxReleaseAction.Size = new Size(134, 21);
		this.comboBoxReleaseAction.TabIndex = 65;
		this.comboBoxReleaseAction.SelectedIndexChanged += new EventHandler(this.ReleaseActionComboBox_SelectedIndexChanged);
		// 
		// labelChannelComment
		// 
		this.labelChannelComment.Location = new Point(226, 9);
		this.labelChannelComment.Name = "labelChannelComment";
		this.labelChannelComment.Size = new Size(216, 21);
		this.labelChannelComment.TabIndex = 64;
		this.labelChannelComment.TextAlign = ContentAlignment.MiddleLeft;
		// 
		// label4
		// 
		this.label4.Location = new Point(156, 65);
		this.label4.Name = "label4";
		this.label4.Size = new Size(62, 20);
		this.label4.TabIndex = 63;
		this.label4.Text = "On Begin:";
		this.label4.TextAlign = ContentAlignment.MiddleRight;
		this.label4.Visible = false;
		// 
		// comboBoxBeginAction
		// 
		this.comboBoxBeginAction.DropDownStyle = ComboBoxStyle.DropDownList;
		this.comboBoxBeginAction.Enabled = false;
		this.comboBoxBeginAction.FormattingEnabled = true;
		this.comboBoxBeginAction.Items.AddRange(new object[] {
		        "Normal",
		        "Protect"});
		this.comboBoxBeginAction.Location = new Point(221, 65);
		this.comboBoxBeginAction.Name = "comboBoxBeginAction";
		this.comboBoxBeginAction.Size = new Size(84, 21);
		this.comboBoxBeginAction.TabIndex = 4;
		this.comboBoxBeginAction.Visible = false;
		// 
		// label9
		// 
		this.label9.Location = new Point(0, 64);
		this.label9.Name = "label9";
		this.label9.Size = new Size(65, 20);
		this.label9.TabIndex = 58;
		this.label9.Text = "On Conflict:";
		this.label9.TextAlign = ContentAlignment.MiddleRight;
		this.label9.Visible = false;
		// 
		// comboBoxConflictAction
		// 
		this.comboBoxConflictAction.DropDownStyle = ComboBoxStyle.DropDownList;
		this.comboBoxConflictAction.Enabled = false;
		this.comboBoxConflictAction.FormattingEnabled = true;
		this.comboBoxConflictAction.Items.AddRange(new object[] {
		        "Override",
		        "Reject",
		        "Wait",
		        "Manual"});
		this.comboBoxConflictAction.Location = new Point(68, 64);
		this.comboBoxConflictAction.Name = "comboBoxConflictAction";
		this.comboBoxConflictAction.Size = new Size(82, 21);
		this.comboBoxConflictAction.TabIndex = 3;
		this.comboBoxConflictAction.Visible = false;
		// 
		// label12
		// 
		this.label12.Location = new Point(311, 65);
		this.label12.Name = "label12";
		this.label12.Size = new Size(57, 20);
		this.label12.TabIndex = 57;
		this.label12.Text = "On End:";
		this.label12.TextAlign = ContentAlignment.MiddleRight;
		// 
		// comboBoxEndAction
		// 
		this.comboBoxEndAction.DropDownStyle = ComboBoxStyle.DropDownList;
		this.comboBoxEndAction.FormattingEnabled = true;
		this.comboBoxEndAction.Location = new Point(371, 65);
		this.comboBoxEndAction.Name = "comboBoxEndAction";
		this.comboBoxEndAction.Size = new Size(134, 21);
		this.comboBoxEndAction.TabIndex = 5;
		this.comboBoxEndAction.SelectedIndexChanged += new EventHandler(this.EndActionComboBox_SelectedIndexChanged);
		// 
		// label6
		// 
		this.label6.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point,
			0);
		this.label6.Location = new Point(1, 10);
		this.label6.Name = "label6";
		this.label6.Size = new Size(79, 20);
		this.label6.TabIndex = 55;
		this.label6.Text = "Channel:";
		this.label6.TextAlign = ContentAlignment.MiddleRight;
		// 
		// comboBoxChannel
		// 
		this.comboBoxChannel.DropDownStyle = ComboBoxStyle.DropDownList;
		this.comboBoxChannel.FormattingEnabled = true;
		this.comboBoxChannel.Location = new Point(86, 9);
		this.comboBoxChannel.Name = "comboBoxChannel";
		this.comboBoxChannel.Size = new Size(134, 21);
		this.comboBoxChannel.TabIndex = 0;
		this.comboBoxChannel.SelectedIndexChanged += new EventHandler(this.ChannelComboBox_SelectedIndexChanged);
		// 
		// panel1
		// 
		this.panel1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
		this.panel1.BackColor = SystemColors.InactiveCaption;
		this.panel1.Controls.Add(this.openTextFieldButton);
		this.panel1.Controls.Add(this.label3);
		this.panel1.Controls.Add(this.textBoxShortName);
		this.panel1.Controls.Add(this.label2);
		this.panel1.Controls.Add(this.textBoxComment);
		this.panel1.Controls.Add(this.textBoxName);
		this.panel1.Controls.Add(this.label7);
		this.panel1.Location = new Point(1, 33);
		this.panel1.Name = "panel1";
		this.panel1.Size = new Size(763, 26);
		this.panel1.TabIndex = 59;
		// 
		// openTextFieldButton
		// 
		this.openTextFieldButton.Anchor = AnchorStyles.Right | AnchorStyles.Top;
		this.openTextFieldButton.BackColor = SystemColors.Control;
		this.openTextFieldButton.Font = new Font("Microsoft Sans Serif", 6F, FontStyle.Regular, GraphicsUnit.Point,
			0);
		this.openTextFieldButton.Image = ((Image) (resources.GetObject("openTextFieldButton.Image")));
		this.openTextFieldButton.Location = new Point(731, 3);
		this.openTextFieldButton.Name = "openTextFieldButton";
		this.openTextFieldButton.Size = new Size(20, 20);
		this.openTextFieldButton.TabIndex = 45;
		this.openTextFieldButton.TabStop = false;
		this.openTextFieldButton.UseVisualStyleBackColor = true;
		this.openTextFieldButton.Click += new EventHandler(this.OpenTextFieldButton_Click);
		// 
		// label3
		// 
		this.label3.Location = new Point(252, 3);
		this.label3.Name = "label3";
		this.label3.Size = new Size(73, 20);
		this.label3.TabIndex = 44;
		this.label3.Text = "Short Name:";
		this.label3.TextAlign = ContentAlignment.MiddleRight;
		// 
		// textBoxShortName
		// 
		this.textBoxShortName.Location = new Point(331, 3);
		this.textBoxShortName.Name = "textBoxShortName";
		this.textBoxShortName.Size = new Size(48, 20);
		this.textBoxShortName.TabIndex = 1;
		// 
		// label2
		// 
		this.label2.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point,
			0);
		this.label2.Location = new Point(3, 2);
		this.label2.Name = "label2";
		this.label2.Size = new Size(76, 20);
		this.label2.TabIndex = 43;
		this.label2.Text = "Name:";
		this.label2.TextAlign = ContentAlignment.MiddleRight;
		// 
		// textBoxComment
		// 
		this.textBoxComment.AcceptsReturn = true;
		this.textBoxComment.Anchor = AnchorStyles.Right | AnchorStyles.Top;
		this.textBoxComment.Location = new Point(528, 3);
		this.textBoxComment.Multiline = true;
		this.textBoxComment.Name = "textBoxComment";
		this.textBoxComment.Size = new Size(203, 20);
		this.textBoxComment.TabIndex = 2;
		// 
		// textBoxName
		// 
		this.textBoxName.Location = new Point(85, 3);
		this.textBoxName.Name = "textBoxName";
		this.textBoxName.Size = new Size(134, 20);
		this.textBoxName.TabIndex = 0;
		this.textBoxName.TextChanged += new EventHandler(this.NameTextBox_TextChanged);
		// 
		// label7
		// 
		this.label7.Anchor = AnchorStyles.Right | AnchorStyles.Top;
		this.label7.Location = new Point(441, 3);
		this.label7.Name = "label7";
		this.label7.Size = new Size(81, 20);
		this.label7.TabIndex = 2;
		this.label7.Text = "Comment:";
		this.label7.TextAlign = ContentAlignment.MiddleRight;
		// 
		// Dialog_ScheduleEvent
		// 
		this.AcceptButton = this.buttonOK;
		this.AutoScaleBaseSize = new Size(5, 13);
		this.CancelButton = this.buttonCancel;
		this.ClientSize = new Size(784, 561);
		this.Controls.Add(this.buttonSaveRecord);
		this.Controls.Add(this.tabControlRight);
		this.Controls.Add(this.buttonCancel);
		this.Controls.Add(this.buttonOK);
		this.Controls.Add(this.panel2);
		this.FormBorderStyle = FormBorderStyle.FixedDialog;
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.Name = "Dialog_ScheduleEvent";
		this.ShowInTaskbar = false;
		this.StartPosition = FormStartPosition.CenterParent;
		this.Text = "Schedule Event";
		this.tabControlRight.ResumeLayout(false);
		this.tabPageOccurrence.ResumeLayout(false);
		this.tabPageAction.ResumeLayout(false);
		this.tabPageAnnotations.ResumeLayout(false);
		this.panel2.ResumeLayout(false);
		this.panel1.ResumeLayout(false);
		this.panel1.PerformLayout();
		this.ResumeLayout(false);
	}
	#endregion Windows Forms-Generated Code
}
