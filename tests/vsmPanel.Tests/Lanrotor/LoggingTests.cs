/*
 * Exercises the Lanrotor logging chain, in which an Originator writes through an optional Relay to
 * a collector or file writer. The tests check the severity filters at each stage and the relay's
 * on/off switch. They also check that serialization contracts carry settings from one writer to
 * another, that the timestamp can be turned off, and that disposing a FileWriter still writes what
 * it was given.
 */
using System.Collections.Concurrent;
using Lanrotor.Common.Logging;
using Lanrotor.Common.Logging.Collectors;
using Lanrotor.Common.Logging.Serialization;
using Xunit;

namespace vsmPanel.Tests.Lanrotor;

public class LoggingTests
{
    /// <summary>
    /// Starts from a map with every severity enabled and turns off the given ones; Without() leaves
    /// all enabled.
    /// </summary>
    private static SeverityMap Without(params Severity[] disabled)
    {
        var map = new SeverityMap(SeverityMap.Enabled.State);
        foreach (var severity in disabled)
        {
            map.SetState(severity, false);
        }

        return map;
    }

    [Fact]
    public void Message_from_originator_reaches_collector_through_relay_filtered_by_severity()
    {
        using var collector = new InMemoryCollector("memory", Without(Severity.Debug));
        var received = new ConcurrentQueue<LogMessage>();
        // Messages reach received only when the collector is flushed.
        collector.Flushed += (_, e) => { foreach (var m in e.Messages) received.Enqueue(m); };
        var relay = new Relay("relay", new ILogWriter[] { collector });
        using var originator = new Originator(relay, "Net", Without(Severity.Notice));
        ILogWriter log = originator;

        log.Write(Severity.Warning, "link up");
        log.Write(Severity.Debug, "dropped by the collector");
        log.Write(Severity.Notice, "dropped by the originator");
        // While the relay is off, even an Error is dropped.
        relay.IsEnabled = false;
        log.Write(Severity.Error, "dropped by the relay");
        relay.IsEnabled = true;
        log.Write(Severity.Error, "link down");
        collector.Flush();

        // Only two messages arrive; each text ends with the originator name, a space and the
        // message.
        Assert.Collection(received,
            m => Assert.True(m.Severity == Severity.Warning && m.Text.EndsWith("Net link up" + Environment.NewLine), m.Text),
            m => Assert.True(m.Severity == Severity.Error && m.Text.EndsWith("Net link down" + Environment.NewLine), m.Text));
        // The originator's own map allows Debug, but IsEnabled still gives false: only the
        // collector disables Debug.
        Assert.False(log.IsEnabled(Severity.Debug));
        Assert.True(log.IsEnabled(Severity.Warning));
    }

    [Fact]
    public void Saved_contract_restores_prefix_severities_and_collector_properties()
    {
        using var target = new InMemoryCollector("target", SeverityMap.Enabled);
        using var saved = new Originator(target, "Net", Without(Severity.Debug)) { Prefix = "Link:" };
        using var restored = new Originator(target, "Net", SeverityMap.Enabled);
        var contract = ((ISerializableLogWriter)saved).GetSerializationContract();
        var memory = new InMemoryCollector("memory", SeverityMap.Enabled) { Capacity = 10 };
        using var other = new InMemoryCollector("memory", SeverityMap.Disabled);
        var changed = new List<string>();
        other.PropertyChanged += (_, e) => changed.Add(e.PropertyName);

        ((ISerializableLogWriter)restored).Apply(contract);
        // other starts with every severity disabled and takes on the capacity and severities of
        // memory.
        other.Apply(LogWriterContract.Create(memory));
        memory.Dispose();

        Assert.Equal("Link:", restored.Prefix);
        Assert.False(restored.SeverityMap.GetState(Severity.Debug));
        Assert.True(restored.SeverityMap.GetState(Severity.Warning));
        Assert.Equal(10, other.Capacity);
        Assert.True(other.SeverityMap.GetState(Severity.Error));
        // Applying the contract raises PropertyChanged twice, for SeverityMap and then for
        // Capacity.
        Assert.Equal(new[] { "SeverityMap", "Capacity" }, changed);
    }

    [Fact]
    public void InMemoryCollector_stops_stamping_when_LogTimeStamp_is_turned_off()
    {
        using var collector = new InMemoryCollector("memory", SeverityMap.Enabled) { LogTimeStamp = false };
        var received = new List<LogMessage>();
        collector.Flushed += (_, e) => received.AddRange(e.Messages);
        using var originator = new Originator(collector, "Net", SeverityMap.Enabled);

        ((ILogWriter)originator).Write(Severity.Warning, "link up");
        collector.Flush();

        // The test takes the absence of '[' to mean the message has no time stamp.
        Assert.DoesNotContain("[", Assert.Single(received).Text);
    }

    [Fact]
    public void FileWriter_disposed_right_after_a_write_still_writes_it()
    {
        // A unique temporary folder, so runs do not share a log file.
        var folder = Directory.CreateTempSubdirectory("vsmPanel-log-").FullName;
        var writer = new FileWriter("file", SeverityMap.Enabled) { Directory = folder };
        using (var originator = new Originator(writer, "Net", SeverityMap.Enabled))
        {
            ((ILogWriter)originator).Write(Severity.Warning, "link up");
        }

        // The writer is disposed right after the originator, and the message must still be in the
        // file afterwards.
        writer.Dispose();

        Assert.EndsWith("Net link up" + Environment.NewLine, File.ReadAllText(Path.Combine(folder, "Logfile.log")));
        Directory.Delete(folder, true);
    }
}
