using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

namespace Selraren.Threading {
  // runs the queued arguments one after another, raising DoWork and RunWorkerCompleted for each
  public class QueueingBackgroundWorker : BackgroundWorker {
    private readonly Queue<object> queue = new Queue<object>();
    private bool running = false;
    private bool cancelling = false;
    private bool disposed = false;

    public event EventHandler Cancelled;

    public QueueingBackgroundWorker()
    {
      WorkerSupportsCancellation = true;
    }

    // true while an item is queued or running (its RunWorkerCompleted included)
    public new bool IsBusy {
      get {
        lock (queue) {
          return running || queue.Count != 0;
        }
      }
    }

    public void QueueWorkerAsync(object argument)
    {
      lock (queue) {
        if (disposed)
          return;

        if (running) {
          queue.Enqueue(argument);
        }
        else {
          running = true;
          Run(argument);
        }
      }
    }

    // drops the queued items, cancels the running one and raises Cancelled once it has stopped
    public void CancelPendingAndRunningWorkerAsync()
    {
      lock (queue) {
        queue.Clear();

        if (running) {
          cancelling = true;
          CancelAsync();
          return;
        }
      }

      OnCancelled(EventArgs.Empty);
    }

    protected override void OnRunWorkerCompleted(RunWorkerCompletedEventArgs e)
    {
      var cancelled = false;

      try {
        base.OnRunWorkerCompleted(e);
      }
      finally {
        lock (queue) {
          cancelled = cancelling;
          cancelling = false;
          running = queue.Count != 0;

          if (running)
            Run(queue.Dequeue());
        }
      }

      if (cancelled)
        OnCancelled(EventArgs.Empty);
    }

    private void OnCancelled(EventArgs e)
    {
      var handler = Cancelled;

      if (handler != null)
        handler(this, e);
    }

    private void Run(object argument)
    {
      // without a synchronization context the completion is raised on a pool thread,
      // so the queue goes on even when the caller's thread is blocked
      var context = SynchronizationContext.Current;

      SynchronizationContext.SetSynchronizationContext(null);

      try {
        RunWorkerAsync(argument);
      }
      finally {
        SynchronizationContext.SetSynchronizationContext(context);
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing) {
        lock (queue) {
          disposed = true;
          queue.Clear();
        }
      }

      base.Dispose(disposing);
    }
  }
}
