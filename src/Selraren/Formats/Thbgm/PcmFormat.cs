/*
 * Describes uncompressed PCM by rate, sample size and channels and converts between byte counts
 * and times; the constructor is private, so Default is the only instance.
 */
using System;

namespace Selraren.Formats.Thbgm {
  /// <summary>リニアPCMの形式 (thbgm.dat は 44100 Hz, 16 bit, ステレオ)</summary>
  public sealed class PcmFormat {
    public static readonly PcmFormat Default = new PcmFormat(44100, 16, 2);

    public int SamplesPerSecond { get; private set; }
    public short BitsPerSample { get; private set; }
    public short Channels { get; private set; }

    public short BlockAlign {
      get { return (short)(Channels * BitsPerSample / 8); }
    }

    public int BytesPerSecond {
      get { return SamplesPerSecond * BlockAlign; }
    }

    private PcmFormat(int samplesPerSecond, short bitsPerSample, short channels)
    {
      SamplesPerSecond = samplesPerSecond;
      BitsPerSample = bitsPerSample;
      Channels = channels;
    }

    public TimeSpan ToTimeSpan(long bytes)
    {
      // With Default, BlockAlign is 2 * 16 / 8 = 4 bytes and BytesPerSecond is 176400, so 176400
      // bytes convert to exactly one second.
      return TimeSpan.FromTicks((long)Math.Round(bytes * (double)TimeSpan.TicksPerSecond / BytesPerSecond));
    }

    /// <summary>時間をもっとも近いブロック境界のバイト数に変換する</summary>
    public long ToAlignedByteCount(TimeSpan time)
    {
      // Rounds to a whole sample frame before multiplying by BlockAlign, so for Default the result
      // is always a multiple of 4 bytes.
      return (long)Math.Round(time.Ticks * (double)SamplesPerSecond / TimeSpan.TicksPerSecond) * BlockAlign;
    }
  }
}
