// A stand-in for the sound device: it plays nothing.
// It takes the PCM from the stream at the stream's byte rate on a background thread and drops it,
// so the player's position, its end of playing (PlayDone) and its status work as with a real device.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Selraren.Windows.Forms.ThbgmPlayer {
  internal sealed class SoundOutput : IDisposable {
    const int ChunksPerSecond = 20;

    readonly Stream stream;
    readonly int bytesPerSecond;
    readonly object sync = new object();
    readonly Thread thread;
    long position;
    bool paused = false;
    bool stopped = false;

    // raised on the worker thread when the stream has been played to its end (not after Dispose)
    public event EventHandler Finished;

    // position: the byte offset of the stream's current position in the whole output
    public SoundOutput(Stream stream, int bytesPerSecond, long position)
    {
      if (stream == null)
        throw new ArgumentNullException("stream");
      if (bytesPerSecond <= 0)
        throw new ArgumentOutOfRangeException("bytesPerSecond");

      this.stream = stream;
      this.bytesPerSecond = bytesPerSecond;
      this.position = position;

      thread = new Thread(Run);
      thread.IsBackground = true;
      thread.Name = "SoundOutput";
    }

    // bytes played so far
    public long Position {
      get {
        lock (sync)
          return position;
      }
    }

    public bool Paused {
      get {
        lock (sync)
          return paused;
      }
      set {
        lock (sync) {
          paused = value;
          Monitor.PulseAll(sync);
        }
      }
    }

    public void Start()
    {
      thread.Start();
    }

    public void Dispose()
    {
      lock (sync) {
        stopped = true;
        Monitor.PulseAll(sync);
      }

      if (thread.IsAlive && Thread.CurrentThread != thread)
        thread.Join();

      stream.Dispose();
    }

    void Run()
    {
      var buffer = new byte[Math.Max(4, bytesPerSecond / ChunksPerSecond / 4 * 4)];
      var clock = Stopwatch.StartNew();
      long played = 0; // bytes since the clock started

      while (true) {
        lock (sync) {
          if (paused && !stopped) {
            while (paused && !stopped)
              Monitor.Wait(sync);

            clock.Restart();
            played = 0;
          }

          if (stopped)
            return;
        }

        int read;

        try {
          read = stream.Read(buffer, 0, buffer.Length);
        }
        catch (ObjectDisposedException) {
          return;
        }

        if (read <= 0)
          break;

        played += read;

        // the time the dropped samples would take to play
        var wait = played * 1000 / bytesPerSecond - clock.ElapsedMilliseconds;

        lock (sync) {
          if (0 < wait && !stopped)
            Monitor.Wait(sync, (int)wait);

          position += read;
        }
      }

      lock (sync) {
        if (stopped)
          return;
      }

      Finished?.Invoke(this, EventArgs.Empty);
    }
  }
}
