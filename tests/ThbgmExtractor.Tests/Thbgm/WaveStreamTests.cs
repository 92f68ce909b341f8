/*
 * Checks the bytes of the RIFF WAVE header and the LIST INFO chunk that WaveStream builds. A small
 * helper walks child chunks, so the tests can assert chunk order, sizes and payloads instead of
 * fixed offsets. Each test builds its own BgmFixture for the product and the BGM file and disposes
 * it afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using Selraren.Formats.Thbgm;
using Selraren.IO;
using Selraren.Windows.Forms.ThbgmPlayer;
using Xunit;

namespace ThbgmExtractor.Tests {
  public class WaveStreamTests : IDisposable {
    readonly BgmFixture fixture = new BgmFixture();

    public void Dispose()
    {
      fixture.Dispose();
    }

    // RIFF の子チャンクを (名前, 位置, 中身) で返す
    static List<Tuple<string, int, byte[]>> Chunks(byte[] bytes, int start, int end)
    {
      var chunks = new List<Tuple<string, int, byte[]>>();

      // Each child chunk starts with an 8-byte header holding a four-character id and a
      // little-endian size. The payload is cut at end, so a data chunk whose samples are not in
      // the buffer is still listed.
      for (int p = start; p + 8 <= end; ) {
        var size = BitConverter.ToInt32(bytes, p + 4);
        chunks.Add(Tuple.Create(Encoding.ASCII.GetString(bytes, p, 4), p, bytes.Skip(p + 8).Take(Math.Min(size, end - p - 8)).ToArray()));
        // An odd size is followed by one pad byte, so a 3-byte payload moves p forward by 8 + 3 +
        // 1 = 12.
        p += 8 + size + (size & 1);
      }

      return chunks;
    }

    /// <summary>
    /// With alignment 0x800, the header fills exactly 0x800 bytes, so samples start at that offset.
    /// With 0, it is the 44-byte minimum of 12 + 24 + 8.
    /// </summary>
    [Theory]
    [InlineData(0x800, 0x800)]
    [InlineData(0, 44)]
    public void HeaderPutsDataAtAlignment(int alignment, int expectedLength)
    {
      var trackInfo = fixture.CreateProduct(new short[4], new short[6]).Tracks[0];
      var effect = new Effect();
      effect.SetLength(trackInfo.StreamFormat.ToTimeSpan(40), TimeSpan.Zero, TimeSpan.Zero);

      using (var stream = new Track(trackInfo, effect, true).GetStream(fixture.WriteBgm("test.dat", new short[10]))) {
        var header = WaveStream.CreateRiffWaveHeaderFrom(stream, false, alignment, 30);

        Assert.Equal(expectedLength, header.Length);
        Assert.Equal("RIFF", Encoding.ASCII.GetString(header, 0, 4));
        // The RIFF size counts the header after its first 8 bytes, the 40 data bytes and the 30
        // extra bytes passed in. For alignment 0 that is 44 - 8 + 40 + 30 = 106.
        Assert.Equal(header.Length - 8 + 40 + 30, BitConverter.ToInt32(header, 4));
        Assert.Equal("WAVE", Encoding.ASCII.GetString(header, 8, 4));

        var chunks = Chunks(header, 12, header.Length);
        var fmt = chunks[0].Item3;
        Assert.Equal("fmt ", chunks[0].Item1);
        // The expected values are PCM tag 1, two channels, 44100 Hz, 44100 × 4 = 176400 bytes per
        // second, 4-byte blocks and 16 bits.
        Assert.Equal(new[] {1, 2, 44100, 176400, 4, 16},
                     new[] {BitConverter.ToInt16(fmt, 0), BitConverter.ToInt16(fmt, 2), BitConverter.ToInt32(fmt, 4),
                            BitConverter.ToInt32(fmt, 8), BitConverter.ToInt16(fmt, 12), BitConverter.ToInt16(fmt, 14)});
        // A JUNK chunk fills the header up to the alignment, and the data chunk header takes the
        // header's last 8 bytes.
        Assert.Equal(alignment > 0 ? new[] {"fmt ", "JUNK", "data"} : new[] {"fmt ", "data"}, chunks.Select(c => c.Item1));
        Assert.Equal(header.Length - 8, chunks.Last().Item2);
        Assert.Equal(40, BitConverter.ToInt32(header, header.Length - 4));
      }
    }

    [Fact]
    public void InfoChunkHoldsNonEmptyValuesZeroTerminatedAndPadded()
    {
      // Null and empty values are dropped. Each value that is kept gets a zero terminator and,
      // when odd, a pad byte. "ab\0" is 3 bytes padded to 4, and the 3 UTF-8 bytes of 曲 plus a
      // zero make 4, giving 12 + 12 + 12 = 36 bytes.
      var chunk = WaveStream.CreateRiffInfoListChunk(new Dictionary<FourCC, string>() {
        {new FourCC("INAM"), "曲"},
        {new FourCC("IART"), null},
        {new FourCC("ICMT"), ""},
        {new FourCC("IPRD"), "ab"},
      });

      Assert.Equal("LIST", Encoding.ASCII.GetString(chunk, 0, 4));
      Assert.Equal(chunk.Length - 8, BitConverter.ToInt32(chunk, 4));
      Assert.Equal("INFO", Encoding.ASCII.GetString(chunk, 8, 4));
      Assert.Equal(0, chunk.Length % 2);

      var entries = Chunks(chunk, 12, chunk.Length);
      Assert.Equal(new[] {"INAM", "IPRD"}, entries.Select(e => e.Item1));
      Assert.Equal(new[] {"曲\0", "ab\0"}, entries.Select(e => Encoding.UTF8.GetString(e.Item3)));
      Assert.Equal(12 + 8 + 4 + 8 + 4, chunk.Length);
    }
  }
}
