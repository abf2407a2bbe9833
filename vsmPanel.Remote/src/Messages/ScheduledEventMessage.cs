/*
 * Serializes a ScheduledEvent into an Event XML tree that is sent with the SchedulingEvent hint.
 * The constructor only keeps a reference. RenderXml builds the tree through XmlGenerator when
 * XmlMessage.Render runs and writes the finished node into the supplied writer, so edits to the
 * event before rendering reach the output. The creation disposition picks the identifier element
 * and decides whether the body follows; a Delete carries only the disposition and RSN.
 */
using System;
using System.Linq;
using System.Xml;
using vsmPanel.Data;
using vsmPanel.Lib.Collections.Extensions;
using vsmPanel.Lib.Xml;

namespace vsmPanel.Remote.Messages
{
    /// <summary>
    /// Creates a <see cref="XmlMessage"/> describing a newly created or updated ScheduledEvent
    /// </summary>
    public sealed class ScheduledEventMessage : XmlMessage
    {
        /// <summary>
        /// Not checked for null; it is first dereferenced when the message renders.
        /// </summary>
        private readonly ScheduledEvent _event;

        public ScheduledEventMessage(ScheduledEvent scheduledEvent)
                : base(RemoteMessageHint.SchedulingEvent)
        {
            _event = scheduledEvent;
        }

        protected override void RenderXml(XmlWriter writer)
        {
            ScheduledEventToXml(_event).WriteTo(writer);
        }

        private static XmlNode ScheduledEventToXml(ScheduledEvent e)
        {
            var xml = new XmlGenerator("Event");
            var creationDisposition = e.CreationDisposition;
            // Written as the enum's integer value, not its name.
            xml.NewElement("CreationDisposition", ((int)creationDisposition).ToString());

            // Only Create is keyed by CreationId in a CreationID element; every other disposition
            // is keyed by Rsn.
            if (creationDisposition == CreationDisposition.Create)
            {
                xml.NewElement("CreationID", e.CreationId.ToRsnString());
            }
            else
            {
                xml.NewElement("RSN", e.Rsn.ToRsnString());
            }

            // Everything below is skipped for a Delete.
            if (creationDisposition != CreationDisposition.Delete)
            {
                // Fetched once, so the Count attribute and the loop below see the same array.
                var modifiedNodes = e.GetModifiedNodes();

                xml.NewElement("Name", e.Name);
                xml.NewElement("ShortName", e.ShortName);
                xml.NewElement("Comment", e.Comment);
                xml.NewElement("Location", e.Location);
                xml.NewElement("ConflictAction", ((int)e.ConflictAction).ToString());
                xml.NewElement("BeginAction", ((int)e.BeginAction).ToString());
                xml.NewElement("EndAction", ((int)e.EndAction).ToString());
                xml.NewElement("ReleaseAction", ((int)e.ReleaseAction).ToString());
                // Durations are written as TimeSpan ticks in 16-digit uppercase hex; a 1 second
                // holdoff is 10,000,000 ticks, written 0000000000989680.
                xml.NewElement("PreviousHoldoff", e.PreviousHoldoff.Ticks.ToString("X16"));
                xml.NewElement("NextHoldoff", e.NextHoldoff.Ticks.ToString("X16"));
                // The EndActionHoldoffTime element carries the Postroll value.
                xml.NewElement("EndActionHoldoffTime", e.Postroll.Ticks.ToString("X16"));
                xml.NewElement("Preroll", e.Preroll.Ticks.ToString("X16"));
                // Only the first channel is repeated here; with no channels FirstOrDefault gives
                // the default value, which is still formatted as an RSN.
                xml.NewElement("Channel", e.ChannelRsns.FirstOrDefault().ToRsnString());
                xml.NewElement("Button", e.EditAction.ToString());
                xml.NewElement("AutomationIdentifier", e.AutomationIdentifier);
                // bool.ToString writes True or False, unlike the 1/0 used for Disabled below.
                xml.NewElement("IsAcknowledged", e.IsAutomationAcknowledged.ToString());
                xml.NewElement("Priority", e.AutomationPriority.ToString());
                xml.NewElement("SeriesIdentifier", e.SeriesIdentifier);
                xml.NewElement("IsLocked", e.IsLocked.ToString());

                // @Channels
                xml.Enter("Channels");
                // ChannelRsns is enumerated twice, once for Count and once for the loop, so both
                // passes must yield the same sequence.
                xml.NewAttribute("Count", e.ChannelRsns.Count().ToString());

                foreach (var channelRsn in e.ChannelRsns)
                {
                    xml.NewElement("Channel", channelRsn.ToRsnString());
                }

                xml.Leave();

                // @Occurrences
                xml.Enter("Occurrences");
                xml.NewAttribute("Count", e.Occurrences.Count().ToString());

                // Each occurrence appends its own XML to the same generator.
                e.Occurrences.ForEach(occurrence =>
                {
                    occurrence.ToXml(xml);
                });

                xml.Leave();

                // @Exclusions
                xml.Enter("Exclusions");
                xml.NewAttribute("Count", e.Exclusions.Count().ToString());

                e.Exclusions.ForEach(exclusion =>
                {
                    exclusion.ToXml(xml);
                });

                xml.Leave();

                // @ModifiedNodes
                xml.Enter("ModifiedNodes");
                xml.NewAttribute("Count", modifiedNodes.Length.ToString());

                foreach (var mn in modifiedNodes)
                {
                    var mod = mn.ModifiedNode;

                    xml.Enter("ModifiedNode");
                    // ToFileTime gives 100-nanosecond ticks since 1601 UTC, written here as 16 hex
                    // digits.
                    xml.NewAttribute("OriginalBegin", mn.ModifiedNodeOriginalBegin.ToFileTime().ToString("X16"));

                    // DateTime.MinValue marks an unset time and becomes 0, since ToFileTime throws
                    // for dates before 1601.
                    var modifiedBegin = mod.Begin == DateTime.MinValue
                            ? 0
                            : mod.Begin.ToFileTime();

                    var modifiedEnd = mod.End == DateTime.MinValue
                        ? 0
                        : mod.End.ToFileTime();

                    xml.NewElement("ModifiedBegin", modifiedBegin.ToString("X16"));
                    xml.NewElement("ModifiedEnd", modifiedEnd.ToString("X16"));
                    xml.NewElement("Disabled", (mod.IsDisabled ? 1 : 0).ToString());

                    xml.Leave();
                }

                xml.Leave();

                // @Actions
                xml.Enter("Actions");

                e.Actions.ForEach(action =>
                {
                    xml.NewElement("Action", action.Rsn.ToRsnString());
                });

                xml.Leave();

                // @Annotations
                xml.Enter("Annotations");

                foreach (var a in e.Annotations)
                {
                    xml.NewElement("Annotation", a.Value);
                    xml.NewAttribute("index", a.Key.ToString());
                }

                xml.Leave();
            }

            // Finish returns the completed tree that RenderXml writes out.
            return xml.Finish();
        }
    }
}
