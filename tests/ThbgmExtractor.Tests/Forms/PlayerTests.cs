using System;
using System.Threading;

using Selraren.Windows.Forms.ThbgmPlayer;
using Xunit;

namespace ThbgmExtractor.Tests {
  [Collection("Forms")]
  public class PlayerTests : IDisposable {
    readonly FormsTestData data = new FormsTestData();
    readonly Player player = new Player();
    readonly Track track;

    public PlayerTests()
    {
      track = new Track(data.Product.Tracks[0]);
      // The three lengths add up to the 0.6 s of PCM checked below.
      track.Effect.SetLength(TimeSpan.FromMilliseconds(300), TimeSpan.FromMilliseconds(200), TimeSpan.FromMilliseconds(100));
      player.BgmSourcePath = data.BgmSourcePath;
      player.Track = track;
    }

    public void Dispose()
    {
      player.Dispose();
      data.Dispose();
    }

    [Fact]
    public void PlaysTheTrackAtItsRateToPlayDone()
    {
      var done = new ManualResetEventSlim();
      var statusChanged = 0;
      player.PlayDone += delegate { done.Set(); };
      player.PlayerStatusChanged += delegate { Interlocked.Increment(ref statusChanged); };

      var started = DateTime.UtcNow;
      player.Play();

      Assert.True(player.IsPlaying);
      Assert.False(player.IsPausing);
      Thread.Sleep(250);
      var position = player.Position;
      var elapsed = DateTime.UtcNow - started;

      Assert.True(TimeSpan.Zero < position);
      // A position well ahead of the wall clock would mean output faster than the byte rate. The
      // 60 ms allow for timer granularity.
      Assert.True(position <= elapsed + TimeSpan.FromMilliseconds(60)); // not faster than the byte rate

      Assert.True(done.Wait(TimeSpan.FromSeconds(5)));
      Assert.True(DateTime.UtcNow - started >= TimeSpan.FromMilliseconds(550)); // 0.6 s of PCM
      Assert.False(player.IsPlaying);
      // Exactly two changes are raised.
      Assert.Equal(2, statusChanged); // started, ended
    }

    [Fact]
    public void StopEndsPlayingAndRepeatPlaysAgain()
    {
      var done = 0;
      player.PlayDone += delegate { Interlocked.Increment(ref done); };

      player.Play();
      Thread.Sleep(100);
      player.Stop();

      Assert.False(player.IsPlaying);
      // Stop resets the position to zero.
      Assert.Equal(TimeSpan.Zero, player.Position);

      player.Repeat = true;
      player.Play();
      // One second is longer than the 0.6 s track, so without Repeat PlayDone would already have
      // been raised.
      Thread.Sleep(1000);

      Assert.True(player.IsPlaying);
      Assert.Equal(0, done);

      player.Track = null; // another track stops playing

      Assert.False(player.IsPlaying);
    }
  }
}
