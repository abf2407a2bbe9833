/*
 * Tests WeakEvent. A handler whose target object has been collected is skipped when the event is
 * raised, and Remove and Clear also stop calls.
 */
using System.Runtime.CompilerServices;
using vsmPanel.Lib;
using Xunit;

namespace vsmPanel.Tests.Lib;

public class WeakEventTests
{
    private sealed class Subscriber
    {
        private readonly List<string> _calls;
        private readonly string _name;

        public Subscriber(List<string> calls, string name)
        {
            _calls = calls;
            _name = name;
        }

        public void OnEvent(object sender, EventArgs e) => _calls.Add(_name);
    }

    /// <summary>
    /// NoInlining keeps the temporary Subscriber in this frame. Once the method returns, nothing on
    /// the test's stack refers to it, and the collector can reclaim it.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void SubscribeTemporary(WeakEvent weakEvent, List<string> calls)
    {
        weakEvent.Add(new Subscriber(calls, "collected").OnEvent);
    }

    [Fact]
    public void HandlerWhoseTargetWasCollectedIsNotCalled()
    {
        var calls = new List<string>();
        var weakEvent = new WeakEvent();
        var kept = new Subscriber(calls, "kept");
        weakEvent.Add(kept.OnEvent);
        SubscribeTemporary(weakEvent, calls);

        // Collect, wait for finalizers, then collect again, so the unreferenced subscriber is gone
        // before Raise.
        GC.Collect();
        GC.WaitForPendingFinalizers();
        GC.Collect();
        weakEvent.Raise(this, EventArgs.Empty);

        Assert.Equal(new[] { "kept" }, calls);
        // Keeps kept reachable until after Raise. The event holds it only weakly, so it could
        // otherwise be collected earlier.
        GC.KeepAlive(kept);
    }

    [Fact]
    public void RemoveAndClearStopCalls()
    {
        var calls = new List<string>();
        var weakEvent = new WeakEvent<EventArgs>();
        var first = new Subscriber(calls, "first");
        var second = new Subscriber(calls, "second");
        weakEvent.Add(first.OnEvent);
        weakEvent.Add(second.OnEvent);

        // A fresh delegate for the same method and target removes the first subscription.
        weakEvent.Remove(first.OnEvent);
        weakEvent.Raise(this, EventArgs.Empty);
        weakEvent.Clear();
        weakEvent.Raise(this, EventArgs.Empty);

        Assert.Equal(new[] { "second" }, calls);
    }
}
