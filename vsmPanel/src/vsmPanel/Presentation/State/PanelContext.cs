/*
 * Carries a panel's outgoing remote messages through two stages. Each message is first offered to
 * PreviewRemoteMessage handlers, which may cancel it, and the messages left are then raised
 * together in one DispatchRemoteMessage batch. It also announces the start of a recording through
 * BeginRecord, and it holds the panel's SchedulingAutomationContext and PanelProxy. Each public
 * event forwards its add and remove accessors to a public readonly WeakEvent field, and the Raise
 * methods call that field's Raise.
 */
#region Usings

using Lanrotor.Common.Validation;
using System;
using System.Collections.Generic;
using System.Linq;
using vsmPanel.Data;
using vsmPanel.Lib.Extensions;
using vsmPanel.PresentationBinding;
using vsmPanel.Remote.Messages;

#endregion


namespace vsmPanel.Presentation.State
{
    public class PanelContext
    {
        public PanelContext()
        {
            SchedulingAutomationContext = new SchedulingAutomationContext();
        }
        #region Nested types

        /// <summary>
        /// Carries the batch of messages that survived preview; the sequence is the list built in
        /// RaiseDispatchRemoteMessage, in input order.
        /// </summary>
        public class RemoteMessagesEventArgs : System.EventArgs
        {
            public RemoteMessagesEventArgs(IEnumerable<Message> messages)
            {
                Messages = messages;
            }
            public IEnumerable<Message> Messages
            {
                get;
                private set;
            }
        }
        /// <summary>
        /// One instance is created per message and passed to every preview handler, so a handler
        /// that sets Cancel removes that message from the batch.
        /// </summary>
        public class RemoteMessageEventArgs : System.EventArgs
        {
            public RemoteMessageEventArgs(Message message)
            {
                Message = message;
            }

            public Message Message
            {
                get;
                private set;
            }

            public bool Cancel
            {
                get;
                set;
            }
        }
        #endregion

        #region DispatchRemoteMessage

        public readonly Lib.WeakEvent<RemoteMessagesEventArgs> DispatchRemoteMessageWeakEvent = new Lib.WeakEvent<RemoteMessagesEventArgs>();

        /// <summary>
        /// Event raised when remote message should be enqueued for sending
        /// </summary>
        public event EventHandler<RemoteMessagesEventArgs> DispatchRemoteMessage
        {
            add
            {
                DispatchRemoteMessageWeakEvent.Add(value);
            }
            remove
            {
                DispatchRemoteMessageWeakEvent.Remove(value);
            }
        }

        /// <summary>
        /// Raises PreviewRemoteMessage for the message and DispatchRemoteMessage if it was not cancelled
        /// </summary>
        public void RaiseDispatchRemoteMessage(object sender, Message message)
        {
            {
                // Wraps the single message with ToEnumerable so it takes the same preview and
                // cancel path as a batch.
                RaiseDispatchRemoteMessage(sender, message.ToEnumerable());
            }
        }

        /// <summary>
        /// Raises PreviewRemoteMessage for each message and DispatchRemoteMessage for those not cancelled
        /// </summary>
        public void RaiseDispatchRemoteMessage(object sender, IEnumerable<Message> messages)
        {
            {
                // Survivors keep their input order. Example: for messages A, B and C where a
                // preview handler cancels B, one dispatch is raised carrying A and C.
                var remained = new List<Message>();
                foreach (var mess in messages)
                {
                    // raise preview
                    var eargs = new RemoteMessageEventArgs(mess);
                    PreviewRemoteMessageWeakEvent.Raise(sender, eargs);
                    // Cancel starts false, so with no preview subscribers every message is kept.
                    if (!eargs.Cancel)
                    {
                        remained.Add(mess);
                    }
                }
                // When every message was cancelled or the input was empty, no dispatch is raised,
                // so dispatch subscribers never receive an empty batch.
                if (remained.Any())
                {
                    DispatchRemoteMessageWeakEvent.Raise(sender, new RemoteMessagesEventArgs(remained));
                }
            }
        }

        #endregion

        #region PreviewRemoteMessage

        public readonly Lib.WeakEvent<RemoteMessageEventArgs> PreviewRemoteMessageWeakEvent = new Lib.WeakEvent<RemoteMessageEventArgs>();

        /// <summary>
        /// Event raised for each remote message before it is dispatched; setting Cancel drops the message
        /// </summary>
        public event EventHandler<RemoteMessageEventArgs> PreviewRemoteMessage
        {
            add
            {
                PreviewRemoteMessageWeakEvent.Add(value);
            }
            remove
            {
                PreviewRemoteMessageWeakEvent.Remove(value);
            }
        }
        #endregion

        #region BeginRecord

        public class BeginRecordEventArgs : System.EventArgs
        {
            public RecordingContext Context
            {
                get;
                private set;
            }

            public BeginRecordEventArgs(RecordingContext context)
            {
                Context = context;
            }
        }

        public readonly Lib.WeakEvent<BeginRecordEventArgs> BeginRecordWeakEvent = new Lib.WeakEvent<BeginRecordEventArgs>();

        /// <summary>
        /// Event raised when a recording begins
        /// </summary>
        public event EventHandler<BeginRecordEventArgs> BeginRecord
        {
            add
            {
                BeginRecordWeakEvent.Add(value);
            }
            remove
            {
                BeginRecordWeakEvent.Remove(value);
            }
        }

        /// <summary>
        /// Raises BeginRecord
        /// </summary>
        public void RaiseBeginRecord(object sender, RecordingContext context)
        {
            // Unlike dispatch, BeginRecord has no preview or cancel stage; the context is passed
            // straight to subscribers.
            var eargs = new BeginRecordEventArgs(context);
            BeginRecordWeakEvent.Raise(sender, eargs);
        }

        #endregion

        /// <summary>
        /// Created in the constructor and never replaced, since the setter is private.
        /// </summary>
        public SchedulingAutomationContext SchedulingAutomationContext
        {
            get;
            private set;
        }
        /// <summary>
        /// Assigned from inside the assembly; RecordingContext reads it in its constructor and
        /// dereferences it, so it must be set before any recording context is created.
        /// </summary>
        public PanelProxy PanelProxy
        {
            get;
            internal set;
        }
    }
}
