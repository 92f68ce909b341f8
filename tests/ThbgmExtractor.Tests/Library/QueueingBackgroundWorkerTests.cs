/*
 * Tests QueueingBackgroundWorker, a BackgroundWorker that runs queued arguments one at a time. The
 * first test checks run order, and checks IsBusy while a completion handler feeds a second worker.
 * The second test checks cancellation: queued items are dropped, the running item stops, Cancelled
 * is raised even when idle, and the worker stays reusable. Work and completions happen on other
 * threads, so assertions wait through WaitUntil or an event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using Selraren.Threading;
using Xunit;

namespace ThbgmExtractor.Tests {
  public class QueueingBackgroundWorkerTests {
    static void WaitUntil(Func<bool> condition)
    {
      // Polls every 10 ms and fails through Assert after 10 seconds instead of hanging the run.
      var timeout = DateTime.Now.AddSeconds(10);

      while (!condition()) {
        Assert.True(DateTime.Now < timeout, "timed out");
        Thread.Sleep(10);
      }
    }

    [Fact]
    public void RunsItemsInOrderAndStaysBusyWhileChainingToAnotherWorker()
    {
      var log = new List<string>();
      using (var first = new QueueingBackgroundWorker())
      using (var second = new QueueingBackgroundWorker()) {
        // The 20 ms sleep keeps item 1 running while items 2 and 3 are still being queued, so
        // first is busy at the next assertion.
        first.DoWork += (s, e) => { Thread.Sleep(20); lock (log) log.Add("work " + e.Argument); e.Result = e.Argument; };
        // The 50 ms delay before chaining tests the busy state. If first went idle before its
        // handler queued onto second, WaitUntil could return early and "next 3" would be missing.
        first.RunWorkerCompleted += (s, e) => { Thread.Sleep(50); second.QueueWorkerAsync(e.Result); };
        second.DoWork += (s, e) => { lock (log) log.Add("next " + e.Argument); };

        var queueing = new Thread(() => {
          foreach (var i in new[] {1, 2, 3})
            first.QueueWorkerAsync(i);
        });
        queueing.Start();
        queueing.Join();

        Assert.True(first.IsBusy);
        WaitUntil(() => !first.IsBusy && !second.IsBusy);

        lock (log) {
          // The two workers' lines interleave, so each worker's lines are filtered out before
          // checking their order.
          Assert.Equal(new[] {"work 1", "work 2", "work 3"}, log.FindAll(l => l.StartsWith("work")));
          Assert.Equal(new[] {"next 1", "next 2", "next 3"}, log.FindAll(l => l.StartsWith("next")));
        }
      }
    }

    [Fact]
    public void CancelDropsQueueStopsRunningItemAndRaisesCancelled()
    {
      var started = new ManualResetEventSlim();
      var ran = new List<object>();
      var completions = new List<bool>();
      var cancelledCount = 0;

      using (var worker = new QueueingBackgroundWorker()) {
        // Records the argument, signals start, then polls until cancellation is requested or 10 s
        // pass. It sets Cancel only if cancellation was actually requested.
        worker.DoWork += (s, e) => {
          var w = (BackgroundWorker)s;
          lock (ran) ran.Add(e.Argument);
          started.Set();
          var timeout = DateTime.Now.AddSeconds(10);
          while (!w.CancellationPending && DateTime.Now < timeout)
            Thread.Sleep(5);
          e.Cancel = w.CancellationPending;
        };
        worker.RunWorkerCompleted += (s, e) => { lock (completions) completions.Add(e.Cancelled); };
        worker.Cancelled += (s, e) => Interlocked.Increment(ref cancelledCount);

        worker.QueueWorkerAsync(1);
        worker.QueueWorkerAsync(2);
        // Item 1 is now running and item 2 is still queued.
        Assert.True(started.Wait(10000));

        // Item 2 is dropped, item 1 stops, and exactly one Cancelled event follows.
        worker.CancelPendingAndRunningWorkerAsync();
        WaitUntil(() => cancelledCount == 1);
        Assert.False(worker.IsBusy);

        // idle: Cancelled at once
        worker.CancelPendingAndRunningWorkerAsync();
        Assert.Equal(2, cancelledCount);

        // still usable, without a pending cancellation
        started.Reset();
        worker.QueueWorkerAsync(3);
        Assert.True(started.Wait(10000));
        Assert.False(worker.CancellationPending);
        worker.CancelPendingAndRunningWorkerAsync();
        WaitUntil(() => cancelledCount == 3);

        // Argument 2 never ran. Both runs that did ran completed as cancelled, and the dropped
        // item raised no RunWorkerCompleted.
        lock (ran) Assert.Equal(new object[] {1, 3}, ran);
        lock (completions) Assert.Equal(new[] {true, true}, completions);
      }
    }
  }
}
