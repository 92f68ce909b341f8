/*
 * Tests the playback stream, effect lengths and fade curves on a one-track product. The intro has
 * 4 frames and the loop 6, with distinct values so each output sample shows its source frame.
 * Frames and FrameCount convert between frame counts and TimeSpans through the track's stream
 * format, and Left picks out the left-channel samples.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

using Selraren.Formats.Thbgm;
using Selraren.Windows.Forms.ThbgmPlayer;
using Xunit;

namespace ThbgmExtractor.Tests {
  public class BgmStreamTests : IDisposable {
    static readonly short[] Intro = {100, 200, 300, 400};
    static readonly short[] Loop = {1000, 1001, 1002, 1003, 1004, 1005};

    readonly BgmFixture fixture = new BgmFixture();
    readonly TrackInfo trackInfo;
    readonly string bgmPath;

    public BgmStreamTests()
    {
      trackInfo = fixture.CreateProduct(Intro, Loop).Tracks[0];
      bgmPath = fixture.WriteBgm("test.dat", Intro.Concat(Loop).ToArray());
    }

    public void Dispose()
    {
      fixture.Dispose();
    }

    /// <summary>
    /// n frames are 4n bytes, converted to time.
    /// </summary>
    TimeSpan Frames(int n)
    {
      return trackInfo.StreamFormat.ToTimeSpan(n * 4);
    }

    long FrameCount(TimeSpan time)
    {
      // The inverse: the aligned byte count divided by 4 bytes per frame.
      return trackInfo.StreamFormat.ToAlignedByteCount(time) / 4;
    }

    static List<short> Left(byte[] bytes, int count)
    {
      // count is in bytes. The first 16-bit sample of each 4-byte frame is the left channel.
      return Enumerable.Range(0, count / 4).Select(i => BitConverter.ToInt16(bytes, i * 4)).ToList();
    }

    [Fact]
    public void StreamPlaysIntroLoopsFadeAndSilence()
    {
      var effect = new Effect();
      effect.SetFadingCurve(FadingCurveType.Linear, true);
      // 16 frames before the fade, 4 fading and 3 silent: 23 frames in total.
      effect.SetLength(Frames(16), Frames(4), Frames(3));
      var track = new Track(trackInfo, effect, true);

      using (var stream = track.GetStream(bgmPath)) {
        var parts = new List<string>();
        var bytes = new byte[200];
        var total = 0;

        while (true) {
          parts.Add(stream.Part + ":" + stream.RepeatedTimes);
          // Reads one frame at a time, recording Part and RepeatedTimes before each read. The last
          // entry is the state at the end.
          var n = stream.Read(bytes, total, 4);
          if (n == 0) break;
          Assert.Equal(4, n);
          // Left and right samples are equal in every frame.
          Assert.Equal(BitConverter.ToInt16(bytes, total), BitConverter.ToInt16(bytes, total + 2));
          total += n;
        }

        Assert.Equal(stream.Length, total);
        Assert.Equal(trackInfo.StreamFormat.ToAlignedByteCount(effect.TotalLength), stream.Length);
        // The fade scales loop frames 0..3 by 1, 2/3, 1/3 and 0: 1001×2/3 rounds to 667, 1002/3 to
        // 334.
        Assert.Equal(new short[] {
          100, 200, 300, 400, 1000, 1001, 1002, 1003, 1004, 1005, 1000, 1001, 1002, 1003, 1004, 1005,
          1000, 667, 334, 0, 0, 0, 0}, Left(bytes, total));
        // RepeatedTimes counts completed loops, so it reads 2 during the fade and silence.
        Assert.Equal(
          Enumerable.Repeat("Intro:0", 4).Concat(Enumerable.Repeat("Loop:0", 6)).Concat(Enumerable.Repeat("Loop:1", 6))
            .Concat(Enumerable.Repeat("FadeOut:2", 4)).Concat(Enumerable.Repeat("TrailingSilence:2", 3)).Concat(new[] {"EndOfStream:2"}),
          parts);

        // Byte 45 is inside frame 11; the read starts at the frame boundary, byte 44. Frame 11 is
        // Loop[1], 1001.
        stream.Position = 11 * 4 + 1;
        Assert.Equal(4, stream.Read(bytes, 0, 4));
        Assert.Equal(1001, BitConverter.ToInt16(bytes, 0));
      }
    }

    [Theory]
    [InlineData(FadingCurveType.Linear, 0.75, 0.5)]
    [InlineData(FadingCurveType.Exponential, 0.5137, 0.2403)]
    [InlineData(FadingCurveType.Symmetric, 0.9, 0.5)]
    [InlineData(FadingCurveType.Asymmetric, 0.5625, 0.25)]
    public void FadingCurveShapesTheFade(FadingCurveType type, double gainAtQuarter, double gainAtHalf)
    {
      var effect = new Effect();
      effect.SetFadingCurve(type, true);
      // All 41 frames fade; there is no lead-in or silence.
      effect.SetLength(TimeSpan.Zero, Frames(41), TimeSpan.Zero);

      using (var stream = new Track(trackInfo, effect, true).GetStream(bgmPath)) {
        var bytes = new byte[stream.Length];
        Assert.Equal(bytes.Length, stream.Read(bytes, 0, bytes.Length));
        var samples = Left(bytes, bytes.Length);
        var source = Enumerable.Range(0, 41).Select(i => i < 4 ? Intro[i] : Loop[(i - 4) % 6]).ToList();

        Assert.Equal(source[0], samples[0]);
        Assert.Equal(0, samples[40]);
        // Frame 10 of 40 is a quarter through and frame 20 halfway. Values are compared after
        // rounding to whole numbers; for Linear, 1 − 10/40 = 0.75.
        Assert.Equal(source[10] * gainAtQuarter, samples[10], 0);
        Assert.Equal(source[20] * gainAtHalf, samples[20], 0);
      }
    }

    [Fact]
    public void RepeatPositionAndRepeatedTimesCountWholeLoops()
    {
      // Two loops end at 4 + 2×6 = 16 frames.
      Assert.Equal(16, FrameCount(trackInfo.CalculateRepeatPosition(2)));
      Assert.Equal(2, trackInfo.CalculateRepeatedTimes(Frames(16)));
      // 15 frames is one short of two full loops, and 3 frames is still in the intro.
      Assert.Equal(1, trackInfo.CalculateRepeatedTimes(Frames(15)));
      Assert.Equal(0, trackInfo.CalculateRepeatedTimes(Frames(3)));
    }

    [Fact]
    public void SetLengthAndTimesToRepeatPlaceTheFade()
    {
      var effect = new Effect();
      var changed = new List<string>();
      effect.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

      // Two repeats end at frame 16, and the fade starts one frame later at 17. It lasts 2 frames,
      // and 1 frame of silence makes 20.
      effect.SetLength(trackInfo, 2, Frames(2), Frames(1), Frames(1));
      Assert.Equal(17, FrameCount(effect.FadingStart));
      Assert.Equal(20, FrameCount(effect.TotalLength));
      Assert.Equal(2, trackInfo.CalculateRepeatedTimes(effect.TotalLength));
      Assert.Contains("FadingStart", changed);
      Assert.Contains("TotalLength", changed);

      effect.SetTimesToRepeat(trackInfo, 5);
      // Moves the fade start to 4 + 5×6 plus the same one-frame offset; the fade and silence
      // lengths are unchanged.
      Assert.Equal(new long[] {4 + 5 * 6 + 1, 2, 1},
                   new[] {effect.FadingStart, effect.FadingLength, effect.TrailingSilenceLength}.Select(FrameCount));

      effect.SetTotalLength(Frames(30), Frames(5), Frames(2));
      // 30 − 5 − 2 = 23.
      Assert.Equal(23, FrameCount(effect.FadingStart));

      // The default effect starts fading right after DefaultTimesToRepeat full loops.
      Assert.Equal(4 + Effect.DefaultTimesToRepeat * 6, FrameCount(Effect.CreateDefault(trackInfo).FadingStart));
    }

    [Fact]
    public void SetFadingCurveReplacesOrRejectsInvalidCoefficient()
    {
      var effect = new Effect();

      // With the last argument false, 100 is accepted as is.
      effect.SetFadingCurve(FadingCurveType.Exponential, 100, false);
      Assert.Equal(100, effect.FadingCurveCoefficient);

      // With true, an invalid NaN coefficient is replaced while the type is still set.
      effect.SetFadingCurve(FadingCurveType.Symmetric, double.NaN, true);
      Assert.Equal(FadingCurveType.Symmetric, effect.FadingCurveType);
      Assert.False(double.IsNaN(effect.FadingCurveCoefficient));

      // With false, an invalid coefficient throws and leaves the earlier type unchanged.
      Assert.Throws<ArgumentOutOfRangeException>(() => effect.SetFadingCurve(FadingCurveType.Exponential, 0.5, false));
      Assert.Equal(FadingCurveType.Symmetric, effect.FadingCurveType);
    }

    [Fact]
    public void TrackIsDirtyAfterChangesAndCloneCopiesEffect()
    {
      var track = new Track(trackInfo);
      Assert.False(track.IsDirty);

      track.Checked = false;
      Assert.True(track.IsDirty);
      track.ClearDirty();

      // Changing the track's effect marks the owning track dirty as well.
      track.Effect.FadingLength = Frames(7);
      Assert.True(track.IsDirty);
      track.ClearDirty();

      // The clone has its own effect and copies Checked. Its edits neither dirty the original nor
      // change its fade length.
      var clone = track.Clone();
      clone.Effect.FadingLength = Frames(9);
      Assert.True(clone.IsDirty);
      Assert.False(track.IsDirty);
      Assert.Equal(Frames(7), track.Effect.FadingLength);
      Assert.False(clone.Checked);
    }
  }
}
