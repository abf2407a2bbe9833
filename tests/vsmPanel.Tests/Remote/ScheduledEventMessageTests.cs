/*
 * Reads a one-event schedule from Express records, renders that event as a modified-event message
 * and checks the occurrence and exclusion counts in its XML.
 */
using System.Xml.Linq;
using vsmPanel.Data;
using vsmPanel.Remote.Messages;
using vsmPanel.Tests.Data;
using vsmPanel.Transport;
using Xunit;
using static vsmPanel.Tests.Data.Ex;

namespace vsmPanel.Tests.Remote;

public sealed class ScheduledEventMessageTests
{
    /// <summary>
    /// A modified event sends its occurrences, and as exclusions only the occurrences excluded from it.
    /// </summary>
    [Fact]
    public void ModifiedEventSendsItsOccurrencesAndNoneAsExclusions()
    {
        var schedule = new Schedule();
        // The event record for 0xE1 carries an empty byte-array list and refers to channel 0xC1,
        // whose record is read from the same tree.
        schedule.ReadExpress(Tree(ScheduleTests.EventRecord(0xE1, "News", TimeSpan.Zero, Array.Empty<byte[]>(), new ulong[] { 0xC1 }),
            ScheduleTests.ChannelRecord(0xC1, "Studio 1")), new Collector());
        var scheduledEvent = schedule.Events[0xE1];
        // Marks the event as already known, which is the modified case under test.
        scheduledEvent.CreationDisposition = CreationDisposition.Existing;

        var frame = new ScheduledEventMessage(scheduledEvent).Render(1);
        var xml = XDocument.Parse(TransportParameters.DefaultTxEncoding.GetString(frame, 2, frame.Length - 2).TrimStart('\uFEFF'));

        Assert.Equal("1", (string)xml.Root!.Element("Occurrences")!.Attribute("Count"));
        // The Count attribute and the element's contents are checked separately: the count must be
        // "0" and there must be no children.
        Assert.Equal("0", (string)xml.Root!.Element("Exclusions")!.Attribute("Count"));
        Assert.Empty(xml.Root!.Element("Exclusions")!.Elements());
    }
}
