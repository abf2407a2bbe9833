using System.Windows.Forms;
using vsmPanel.Data;
using vsmPanel.Presentation.State;

namespace vsmPanel.Presentation.WindowsForms
{
	/// <summary>
	/// Edits a scheduled event with the Windows Forms event dialog and, while the server records
	/// panel actions into it, shows them in an action list window on the given screen.
	/// </summary>
	public class WinFormsRecordingContext : RecordingContext
	{
		private readonly IWin32Window _owner;
		private readonly Screen _screen;
		private Form_ActionList _actionList;

		public WinFormsRecordingContext(ScheduledEvent scheduledEvent, SchedulingChannel[] visibleChannels, PanelContext panelContext, IWin32Window owner, Screen screen)
			: base(scheduledEvent, visibleChannels, panelContext)
		{
			_owner = owner;
			_screen = screen;
		}

		/// <summary>
		/// OK saves the event. "Save and Record" saves it and records straight into it; "Record"
		/// records first, and the server then opens the dialog again with the recorded actions.
		/// A recording hands this context to the panel, which keeps it until the recording stops.
		/// </summary>
		protected override ClientRecordingModeEnum EditEventOverride(ScheduledEvent clonedEvent, bool initiallyShowActions)
		{
			using (var dialog = new Dialog_ScheduleEvent(clonedEvent, VisibleChannels, initiallyShowActions))
			{
				switch (dialog.ShowDialog(_owner))
				{
					case DialogResult.OK:
						SendEvent(clonedEvent);
						SendEventDialogClose(clonedEvent);
						return ClientRecordingModeEnum.None;

					case DialogResult.Retry:
						SendEvent(clonedEvent);
						SendRecordCommand(clonedEvent, "RecordBegin");
						PanelContext.RaiseBeginRecord(this, this);
						return ClientRecordingModeEnum.Direct;

					case DialogResult.Ignore:
						SendRecordCommand(clonedEvent, "RecordBegin");
						PanelContext.RaiseBeginRecord(this, this);
						return ClientRecordingModeEnum.Modal;

					default:
						SendEventDialogClose(clonedEvent);
						return ClientRecordingModeEnum.None;
				}
			}
		}

		/// <summary>
		/// The action list window is open while the server records this context's event (a new
		/// event is known by its CreationId, an existing one by its Rsn).
		/// </summary>
		protected override void OnRecordingStateRefreshed(RecordingHolder recording)
		{
			ulong eventRsn = Event.CreationDisposition == CreationDisposition.New ? Event.CreationId : Event.Rsn;
			if (!IsRecordingRequested || recording.EventRsn != eventRsn)
			{
				return;
			}

			if (IsRecording)
			{
				if (_actionList == null)
				{
					_actionList = new Form_ActionList(this, _screen);
					_actionList.Show(_owner);
				}

				_actionList.RecordMode = recording.Mode;
			}
			else
			{
				CloseActionList();
			}
		}

		protected override void OnRecordedActionsRefreshed(ScheduledActionHolder recordedActions)
		{
			if (_actionList != null)
			{
				_actionList.Actions = recordedActions.Actions;
			}
		}

		public override void Dispose()
		{
			CloseActionList();
			base.Dispose();
		}

		private void CloseActionList()
		{
			if (_actionList != null)
			{
				_actionList.Close();
				_actionList.Dispose();
				_actionList = null;
			}
		}
	}
}
