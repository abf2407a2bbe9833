/*
 * Tracks one scheduled event's recording session for a panel. It keeps two pieces of state: a
 * client-side mode, chosen by the subclass when it opens the event editor, and a server-side
 * state, updated from the panel proxy's RecordingState refreshes. The constructor attaches to the
 * proxy's RecordedActions and RecordingState refreshes and passes them on to abstract hooks;
 * Dispose detaches them. Outgoing commands such as end, abort, mode change, event send and dialog
 * close are sent as messages through PanelContext.RaiseDispatchRemoteMessage, so they pass the
 * preview stage. When the editor runs modally, the context waits for a DialogOpen refresh naming
 * this event and then edits its kept copy again with the recorded actions.
 */
#region Usings

using Lanrotor.Common.Validation;
using System;
using System.Collections.Generic;
using System.Linq;
using vsmPanel.Data;
using vsmPanel.PresentationBinding;
using vsmPanel.Remote.Messages;

#endregion

namespace vsmPanel.Presentation.State
{
    public abstract class RecordingContext : IDisposable
    {
        protected enum ClientRecordingModeEnum { None, Direct, Modal }
        /// <summary>
        /// Set only in InternalEditEvent, from the value the subclass returns; IsRecordingRequested
        /// is true for Direct and Modal.
        /// </summary>
        protected ClientRecordingModeEnum ClientRecordingMode
        {
            get;
            private set;
        }

        protected enum ServerRecordingStateEnum { None, Finished, Aborted, Recording }
        /// <summary>
        /// Starts at None and changes only when the server reports a state in
        /// RecordingState_Refresh; the client's own commands never set it.
        /// </summary>
        protected ServerRecordingStateEnum ServerRecordingState
        {
            get;
            private set;
        }

        /// <summary>
        /// The copy handed to the editor when it returned Modal; CommandDialogOpen_Refresh edits
        /// this same object again instead of cloning Event anew.
        /// </summary>
        private ScheduledEvent _modalEvent;

        /// <summary>
        /// Opens the editor for the given copy and reports how it is shown; returning Modal makes
        /// the context wait for the server's DialogOpen command.
        /// </summary>
        protected abstract ClientRecordingModeEnum EditEventOverride(ScheduledEvent clonedEvent, bool initiallyShowActions);
        protected abstract void OnRecordingStateRefreshed(RecordingHolder recording);
        protected abstract void OnRecordedActionsRefreshed(ScheduledActionHolder recordedActions);

        /// <summary>
        /// Requires a non-null event, a non-null panel context and at least one visible channel;
        /// panelContext.PanelProxy must already be set because it is dereferenced here.
        /// </summary>
        public RecordingContext(ScheduledEvent scheduledEvent, SchedulingChannel[] visibleChannels, PanelContext panelContext)
        {
            Contract.ArgumentNotNull(scheduledEvent, nameof(scheduledEvent));
            Contract.ArgumentNotNull(visibleChannels, nameof(visibleChannels));
            Contract.Argument(visibleChannels.Any(), nameof(visibleChannels));
            Contract.ArgumentNotNull(panelContext, nameof(panelContext));

            Event = scheduledEvent;
            VisibleChannels = visibleChannels;
            PanelContext = panelContext;
            var panelProxy = PanelContext.PanelProxy;
            // The holders keep these subscriptions weakly and Dispose removes them; while a
            // recording runs, the panel keeps this context (PanelContext.BeginRecord).
            panelProxy.RecordedActions.Refresh += RecordedActions_Refresh;
            panelProxy.RecordingState.Refresh += RecordingState_Refresh;
        }

        public ScheduledEvent Event
        {
            get;
            private set;
        }
        public SchedulingChannel[] VisibleChannels
        {
            get;
            private set;
        }
        public PanelContext PanelContext
        {
            get;
            private set;
        }
        public bool IsRecording
        {
            get
            {
                // Finished, Aborted and None all count as not recording, so FinishRecording,
                // AbortRecording and SetRecordingMode throw once the server has ended or aborted.
                return ServerRecordingState == ServerRecordingStateEnum.Recording;
            }
        }
        public bool IsRecordingRequested
        {
            get
            {
                return ClientRecordingMode != ClientRecordingModeEnum.None;
            }
        }

        public void EditEvent()
        {
            // Edits a clone, so Event itself is not changed by the editor; no actions are imposed
            // and the actions view is not shown first.
            InternalCloneAndEditEvent(null, false);
        }
        
        private void CommandDialogOpen_Refresh(object sender, EventArgs e)
        {
            Contract.IsTrue<System.InvalidOperationException>(ClientRecordingMode == ClientRecordingModeEnum.Modal, () => new System.InvalidOperationException("is not in Modal"));
            Contract.ArgumentNotNull(_modalEvent, nameof(_modalEvent));

            var cmd = (DialogOpenCommand)sender;
            // New events are matched on CreationId and others on Rsn; commands for other objects
            // are ignored and the handler stays attached.
            if ((Event.CreationDisposition == CreationDisposition.New && cmd.ObjectRsn == Event.CreationId) ||
                (Event.CreationDisposition != CreationDisposition.New && cmd.ObjectRsn == Event.Rsn))
            {
                var panelProxy = PanelContext.PanelProxy;
                IEnumerable<ScheduledAction> actions = null;
                // Detaching first makes the handler one-shot per modal edit; InternalEditEvent
                // attaches it again if the editor returns Modal once more.
                panelProxy.Commands.DialogOpen.Refresh -= CommandDialogOpen_Refresh;
                // The context may have been disposed when the recording stopped; the editor can
                // record again, so the recording handlers are attached once more.
                panelProxy.RecordedActions.Refresh -= RecordedActions_Refresh;
                panelProxy.RecordingState.Refresh -= RecordingState_Refresh;
                // Each handler is removed before being added, so a context that was not disposed
                // is not subscribed twice.
                panelProxy.RecordedActions.Refresh += RecordedActions_Refresh;
                panelProxy.RecordingState.Refresh += RecordingState_Refresh;
                // After an aborted recording the recorded actions are dropped and actions stays
                // null, so the kept copy keeps its own actions.
                if (panelProxy.RecordedActions != null &&
                    ServerRecordingState != ServerRecordingStateEnum.Aborted)
                {
                    actions = panelProxy.RecordedActions.Actions;
                }
                InternalEditEvent(_modalEvent, actions, true);
            }
        }
        public void FinishRecording()
        {
            // Only asks the server to end; ServerRecordingState changes when the server answers
            // with an End state.
            Contract.IsTrue<System.InvalidOperationException>(IsRecording, () => new System.InvalidOperationException("is not in recording state"));

            var message = new SchedulingCommandMessage(Event)
            {
                Command = "RecordEnd"
            };
            // Sent through the preview stage, so a PreviewRemoteMessage handler can cancel it.
            PanelContext.RaiseDispatchRemoteMessage(this, message);
        }
        public void AbortRecording()
        {
            Contract.IsTrue<System.InvalidOperationException>(IsRecording, () => new System.InvalidOperationException("is not in recording state"));

            var message = new SchedulingCommandMessage(Event)
            {
                Command = "RecordAbort"
            };
            PanelContext.RaiseDispatchRemoteMessage(this, message);
        }
        public void SetRecordingMode(string recordingMode)
        {
            Contract.IsTrue<System.InvalidOperationException>(IsRecording, () => new System.InvalidOperationException("is not in recording state"));

            // The mode string is sent as Value unchanged.
            var message = new SchedulingCommandMessage(Event)
            {
                Command = "RecordMode",
                Value = recordingMode
            };
            PanelContext.RaiseDispatchRemoteMessage(this, message);
        }

        protected void SendEvent(ScheduledEvent scheduledEvent)
        {
            var message = new ScheduledEventMessage(scheduledEvent);
            PanelContext.RaiseDispatchRemoteMessage(this, message);
        }
        protected void SendRecordCommand(ScheduledEvent scheduledEvent, string recordCommand)
        {
            var message = new SchedulingCommandMessage(scheduledEvent)
            {
                Command = recordCommand
            };
            PanelContext.RaiseDispatchRemoteMessage(this, message);
        }

        protected void SendEventDialogClose(ScheduledEvent scheduledEvent)
        {
            var message = new SchedulingCommandMessage(scheduledEvent)
            {
                Command = "EventDialogClose"
            };
            PanelContext.RaiseDispatchRemoteMessage(this, message);
        }

        private void InternalCloneAndEditEvent(IEnumerable<ScheduledAction> actions, bool initiallyShowActions)
        {
            var scheduledEvent = (ScheduledEvent)Event.Clone();
            InternalEditEvent(scheduledEvent, actions, initiallyShowActions);
        }

        private void InternalEditEvent(ScheduledEvent scheduledEvent, IEnumerable<ScheduledAction> actions, bool initiallyShowActions)
        {
            // A null actions argument leaves the event's existing actions in place.
            if (actions != null)
            {
                scheduledEvent.SetActions(actions);
            }
            ClientRecordingMode = EditEventOverride(scheduledEvent, initiallyShowActions);
            if (ClientRecordingMode == ClientRecordingModeEnum.Modal)
            {
                // The handler is attached before _modalEvent is stored; both are used only when a
                // matching DialogOpen refresh arrives.
                PanelContext.PanelProxy.Commands.DialogOpen.Refresh += CommandDialogOpen_Refresh;
                _modalEvent = scheduledEvent;
            }
        }

        private void RecordingState_Refresh(object sender, EventArgs e)
        {
            var recording = (RecordingHolder)sender;
            // Only the strings Begin, End and Abort change the state; any other value leaves it as
            // it was, but the subclass hook still runs.
            if (recording.State == "Begin")
            {
                ServerRecordingState = ServerRecordingStateEnum.Recording;
            }
            else if (recording.State == "End")
            {
                ServerRecordingState = ServerRecordingStateEnum.Finished;
            }
            else if (recording.State == "Abort")
            {
                ServerRecordingState = ServerRecordingStateEnum.Aborted;
            }
            OnRecordingStateRefreshed(recording);
        }

        private void RecordedActions_Refresh(object sender, EventArgs e)
        {
            var recordedActions = (ScheduledActionHolder)sender;
            OnRecordedActionsRefreshed(recordedActions);
        }

        #region IDisposable Members

        /// <summary>
        /// Overrides that skip this base call leave the recording handlers attached.
        /// </summary>
        public virtual void Dispose()
        {
            // A disposed context gets no more recording callbacks. A modal edit still waiting for
            // the server's dialog keeps its DialogOpen handler.
            PanelContext.PanelProxy.RecordedActions.Refresh -= RecordedActions_Refresh;
            PanelContext.PanelProxy.RecordingState.Refresh -= RecordingState_Refresh;
        }
        #endregion
    }
}
