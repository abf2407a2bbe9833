/*
 * Exercises the Lanrotor Agent, which runs queued delegates on one dedicated thread, along with
 * AgentTimer and Span. Each test creates a thread-based agent that continues after unhandled
 * exceptions, queues work with InvokeAsync or InvokeAsyncWithWaitHandle, and waits on a returned
 * handle with a ten-second bound. It then calls Join, after which the agent throws
 * ObjectDisposedException for new work.
 */
using System.Collections.Concurrent;
using Lanrotor.Common.Threading;
using Lanrotor.Common.Timing;
using Xunit;

namespace vsmPanel.Tests.Lanrotor;

public class AgentTests
{
    [Fact]
    public void Agent_runs_queued_tasks_in_order_on_its_own_thread()
    {
        var agent = Agent.CreateThreadBasedAgent(TaskExecutionStrategy.ContinueOnUnhandledExceptions);
        // This is a plain List with no locking. It is safe to read after Join only because every
        // write happens on the agent thread.
        var order = new List<int>();
        var threads = new ConcurrentBag<int>();

        // More tasks than one pipe chunk holds, so chunks are linked and recycled.
        for (var i = 0; i < 3000; i++)
        {
            // The loop value is copied so that each closure captures its own number.
            var n = i;
            agent.InvokeAsync(() => { order.Add(n); threads.Add(Environment.CurrentManagedThreadId); });
        }

        // The -1 marker shows that this last task ran after all 3000 earlier ones.
        var last = agent.InvokeAsyncWithWaitHandle(() => order.Add(-1));
        Assert.True(last.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(10)));
        agent.Join();

        Assert.Equal(Enumerable.Range(0, 3000).Append(-1), order);
        // All tasks ran on a single thread, and that thread is not the test thread.
        Assert.Single(threads.Distinct());
        Assert.NotEqual(Environment.CurrentManagedThreadId, threads.First());
        Assert.Throws<ObjectDisposedException>(() => agent.InvokeAsyncWithWaitHandle(() => { }));
    }

    [Fact]
    public void Exception_in_a_task_is_reported_and_later_tasks_still_run()
    {
        var agent = Agent.CreateThreadBasedAgent(TaskExecutionStrategy.ContinueOnUnhandledExceptions);
        var reported = new ConcurrentQueue<Exception>();
        agent.UnhandledException += (_, e) => reported.Enqueue((Exception)e.ExceptionObject);
        var ranAfter = false;

        // The wait handle of a throwing task is still signalled.
        var failed = agent.InvokeAsyncWithWaitHandle(() => throw new InvalidOperationException("task failed"));
        Assert.True(failed.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(10)));
        var next = agent.InvokeAsyncWithWaitHandle(() => ranAfter = true);
        Assert.True(next.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(10)));
        agent.Join();

        Assert.True(ranAfter);
        Assert.Equal("task failed", Assert.Single(reported).Message);

        // A task queued behind a throwing one in the same batch still runs.
        agent = Agent.CreateThreadBasedAgent(TaskExecutionStrategy.ContinueOnUnhandledExceptions);
        // The first task blocks the agent thread on the gate, so the throwing task and the one
        // behind it are queued together before any of them runs.
        var gate = new ManualResetEventSlim();
        agent.InvokeAsync(() => gate.Wait(TimeSpan.FromSeconds(10)));
        agent.InvokeAsync(() => throw new InvalidOperationException("task failed"));
        var behind = agent.InvokeAsyncWithWaitHandle(() => { });
        gate.Set();
        Assert.True(behind.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(10)));
        agent.Join();
    }

    [Fact]
    public void Timer_callback_runs_on_the_agent_after_its_due_time_and_repeats_by_period()
    {
        var agent = Agent.CreateThreadBasedAgent(TaskExecutionStrategy.ContinueOnUnhandledExceptions);
        var agentThread = 0;
        // Records the agent thread's id so the timer callbacks can be compared against it.
        agent.InvokeAsyncWithWaitHandle(() => agentThread = Environment.CurrentManagedThreadId).AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(10));
        var ticks = new ConcurrentQueue<int>();
        var threeTicks = new ManualResetEventSlim();

        // Both due time and period are 20 ms, and the callback ignores its time argument.
        using (var timer = new AgentTimer(agent, now =>
               {
                   ticks.Enqueue(Environment.CurrentManagedThreadId);
                   if (ticks.Count == 3) threeTicks.Set();
               }, TimeSpan.FromMilliseconds(20), TimeSpan.FromMilliseconds(20)))
        {
            Assert.True(threeTicks.Wait(TimeSpan.FromSeconds(10)));
            // Passing -1 ms for both values is expected to stop the timer.
            timer.Change(TimeSpan.FromMilliseconds(-1), TimeSpan.FromMilliseconds(-1));
            var count = ticks.Count;
            Thread.Sleep(100);
            // One extra tick is tolerated, for a callback that was already under way when the
            // timer was stopped.
            Assert.InRange(ticks.Count, count, count + 1);
        }

        agent.Join();
        Assert.All(ticks, thread => Assert.Equal(agentThread, thread));
    }

    [Fact]
    public void Span_of_an_hour_keeps_its_length_in_every_unit()
    {
        // One hour is 3,600,000 ms, or 3,600,000,000,000 ns, and converting from either unit must
        // give the same length.
        Assert.Equal(3_600_000, Span.FromMilliseconds(3_600_000).TotalMilliseconds);
        Assert.Equal(3_600_000_000_000, Span.FromMilliseconds(3_600_000).TotalNanoseconds);
        Assert.Equal(3_600_000, Span.FromNanoseconds(3_600_000_000_000).TotalMilliseconds);
    }
}
