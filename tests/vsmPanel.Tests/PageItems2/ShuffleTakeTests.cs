/*
 * Checks two behaviours of the shuffle view. CreateTakeMessage groups source–target pairs by
 * target, and GenerateDebugData_period delivers its source changes through the
 * SynchronizationContext that was current when it started. Both tests build the item from a
 * TestDomFactory panel.
 */
using System.Collections.Concurrent;
using System.Collections.Specialized;
using vsmPanel.Dom;
using vsmPanel.Presentation.Controls;
using vsmPanel.Tests.Dom;
using Xunit;

namespace vsmPanel.Tests.PageItems2;

public class ShuffleTakeTests
{
    [Fact]
    public void TakeMessage_ListsEachTargetOnceWithAllItsSources()
    {
        var factory = new TestDomFactory();
        var shuffle = factory.CreateShuffleViewPageItem(factory.CreatePanel(1, 7));
        // Fills the item with debug targets and sources so the test has signals to pick from.
        shuffle.GenerateDebugData();
        var target0 = shuffle.Targets.Signals[0];
        var target1 = shuffle.Targets.Signals[1];
        var source0 = shuffle.Sources[0].Signals[0];
        var source1 = shuffle.Sources[1].Signals[0];

        // Target0 appears in two pairs, so it must collect both of its sources.
        var message = RemoteServerShuffle.CreateTakeMessage(0x42, new[]
        {
            Tuple.Create(source0, target0),
            Tuple.Create(source1, target1),
            Tuple.Create(source1, target0),
        });

        Assert.Equal(0x42UL, message.ShuffleViewRsn);
        Assert.Equal(vsmPanel.Remote.Messages.ShuffleViewAction.Take, message.Action);
        var connections = message.State.ToList();
        // Two entries are expected: target0 first, with its sources in pair order (source0, then
        // source1), and target1 with only source1.
        Assert.Equal(2, connections.Count);
        // Each key carries the parent page item's rsn and the signal identifier widened to long.
        Assert.Equal((target0.Parent.Rsn, (long)target0.Identifier), (connections[0].Key.Rsn, connections[0].Key.Identifier));
        Assert.Equal(
            new[] { (source0.Parent.Rsn, (long)source0.Identifier), (source1.Parent.Rsn, (long)source1.Identifier) },
            connections[0].Value.Select(s => (s.Rsn, s.Identifier)));
        Assert.Single(connections[1].Value);
    }

    /// <summary>
    /// Post queues the callback instead of running it, which lets the test choose the thread that
    /// runs it.
    /// </summary>
    private sealed class QueueContext(BlockingCollection<Action> posts) : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state) => posts.Add(() => d(state));
    }

    [Fact]
    public void PeriodicDebugData_ChangesTheSourcesOnTheThreadThatStartedIt()
    {
        var factory = new TestDomFactory();
        var shuffle = factory.CreateShuffleViewPageItem(factory.CreatePanel(1, 7));
        var threads = new ConcurrentQueue<int>();
        ((INotifyCollectionChanged)shuffle.Sources).CollectionChanged += (_, _) => threads.Enqueue(Environment.CurrentManagedThreadId);
        var posts = new BlockingCollection<Action>();
        var previous = SynchronizationContext.Current;
        // The context is current only around the start call and is restored right after, so the
        // item must capture it when it starts.
        SynchronizationContext.SetSynchronizationContext(new QueueContext(posts));
        shuffle.GenerateDebugData_period(100);
        SynchronizationContext.SetSynchronizationContext(previous);

        // Waits up to five seconds for the first posted change.
        Assert.True(posts.TryTake(out var post, TimeSpan.FromSeconds(5)));
        // Runs the change on the test thread, then stops the periodic updates so that no further
        // posts arrive.
        post();
        shuffle.StopPeriodic();

        // After one posted change, there is a single source whose first signal is labelled "In_0".
        Assert.Equal("In_0", shuffle.Sources.Single().Signals[0].Label);
        Assert.All(threads, thread => Assert.Equal(Environment.CurrentManagedThreadId, thread));
    }
}
