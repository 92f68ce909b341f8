/*
 * Builds the byte blocks of a RIFF WAVE file around audio that is written elsewhere: the header
 * ending with the data chunk header, and a LIST/INFO chunk meant to follow the data. The header's
 * RIFF size already counts the trailing chunk, so the caller must pass the length of the INFO
 * block it writes later. BinaryWriter writes all sizes little-endian.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Selraren.Formats.Thbgm;

namespace Selraren.IO {
  /// <summary>RIFF WAVE ファイルの部品を作る</summary>
  public static class WaveStream {
    static readonly FourCC Riff = new FourCC("RIFF");
    static readonly FourCC Wave = new FourCC("WAVE");
    static readonly FourCC Fmt = new FourCC("fmt ");
    static readonly FourCC Junk = new FourCC("JUNK");
    static readonly FourCC Data = new FourCC("data");
    static readonly FourCC List = new FourCC("LIST");
    static readonly FourCC Info = new FourCC("INFO");

    const int WaveFormatPcm = 1;
    /// <summary>
    /// Each chunk begins with a 4-byte FourCC and a 4-byte size.
    /// </summary>
    const int ChunkHeaderLength = 8;

    /// <summary>
    /// RIFF ヘッダ、fmt チャンク、(alignment が正なら data の中身がその位置から始まるように詰める JUNK チャンク)、
    /// data チャンクのヘッダ。RIFF の大きさには、data の後に書かれる trailingChunkLength バイト (LIST/INFO) を含める。
    /// </summary>
    /// <param name="waveFormatEx">true なら fmt を WAVEFORMATEX (cbSize 付きの18バイト) で書く。false なら PCMWAVEFORMAT (16バイト)。呼び出し側はどれも false</param>
    public static byte[] CreateRiffWaveHeaderFrom(EffectAppliedBgmStream stream, bool waveFormatEx, int alignment, int trailingChunkLength)
    {
      if (stream == null)
        throw new ArgumentNullException("stream");
      if (alignment < 0)
        throw new ArgumentOutOfRangeException("alignment");

      var format = stream.Format;
      var fmtLength = waveFormatEx ? 18 : 16;
      // 12 covers the RIFF id, the RIFF size and WAVE, followed by the fmt chunk and the data
      // chunk header: 12 + 8 + 16 + 8 = 44 bytes for PCMWAVEFORMAT.
      var headerLength = 12 + ChunkHeaderLength + fmtLength + ChunkHeaderLength;

      // Room for a JUNK header is added and the total rounded up: with 44 and alignment 512, (44 +
      // 8 + 511) / 512 * 512 = 512, so the audio starts at offset 512.
      if (0 < alignment) {
        // JUNK チャンクのヘッダが入る位置まで
        headerLength = (headerLength + ChunkHeaderLength + alignment - 1) / alignment * alignment;
      }

      var dataLength = stream.Length;
      // The RIFF size leaves out its own first 8 bytes, and an odd data length gets one pad byte:
      // a 44-byte header with 1001 data bytes and no trailer gives 44 - 8 + 1001 + 1 = 1038.
      var riffLength = headerLength - ChunkHeaderLength + dataLength + (dataLength & 1) + trailingChunkLength;

      // The RIFF size field has only 32 bits.
      if (uint.MaxValue < riffLength)
        throw new NotSupportedException("too long for a RIFF file");

      using (var memory = new MemoryStream(headerLength))
      using (var writer = new BinaryWriter(memory)) {
        Riff.WriteTo(writer);
        writer.Write((uint)riffLength);
        Wave.WriteTo(writer);

        Fmt.WriteTo(writer);
        // fmtLength is an int, so this writes the 4-byte chunk size field.
        writer.Write(fmtLength);
        writer.Write((short)WaveFormatPcm);
        writer.Write(format.Channels);
        writer.Write(format.SamplesPerSecond);
        writer.Write(format.BytesPerSecond);
        writer.Write(format.BlockAlign);
        writer.Write(format.BitsPerSample);
        if (waveFormatEx)
          writer.Write((short)0);

        if (0 < alignment) {
          // The JUNK payload runs from the end of its own header to the start of the data chunk
          // header: with 512 and position 36 after fmt, 512 - 36 - 16 = 460 zero bytes.
          var junkLength = headerLength - (int)memory.Position - ChunkHeaderLength * 2;

          Junk.WriteTo(writer);
          writer.Write(junkLength);
          writer.Write(new byte[junkLength]);
        }

        Data.WriteTo(writer);
        // The data size is the unpadded length; the pad byte is counted only in the RIFF size.
        writer.Write((uint)dataLength);
        writer.Flush();

        return memory.ToArray();
      }
    }

    /// <summary>LIST/INFO チャンク。null と空の値は書かない。値は UTF-8、0 終端、偶数長に詰める</summary>
    public static byte[] CreateRiffInfoListChunk(IDictionary<FourCC, string> entries)
    {
      if (entries == null)
        throw new ArgumentNullException("entries");

      using (var memory = new MemoryStream())
      using (var writer = new BinaryWriter(memory)) {
        List.WriteTo(writer);
        // Placeholder for the LIST size, which is patched after all entries are written.
        writer.Write(0); // 後で書く
        Info.WriteTo(writer);

        foreach (var entry in entries) {
          if (string.IsNullOrEmpty(entry.Value))
            continue;

          // The terminator is added before encoding, so the entry size includes it.
          var bytes = Encoding.UTF8.GetBytes(entry.Value + "\0");

          entry.Key.WriteTo(writer);
          writer.Write(bytes.Length);
          writer.Write(bytes);
          // The word-alignment pad byte is not counted in the entry's size field.
          if ((bytes.Length & 1) != 0)
            writer.Write((byte)0);
        }

        writer.Flush();
        // Rewinds to the size field; the LIST size is the total length minus its own 8-byte
        // header, so it covers INFO and every entry.
        memory.Position = 4;
        writer.Write((int)memory.Length - ChunkHeaderLength);
        writer.Flush();

        return memory.ToArray();
      }
    }
  }
}
