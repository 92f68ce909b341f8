/*
 * Packs a four-character ASCII chunk identifier into one uint with the first character in the
 * lowest byte, so writing the uint little-endian emits the characters in order; equality and
 * hashing compare that uint.
 */
using System;
using System.IO;

namespace Selraren.IO {
  /// <summary>RIFF のチャンク識別子 (ASCII 4文字)</summary>
  public struct FourCC : IEquatable<FourCC> {
    readonly uint value;

    public FourCC(string fourCharacterCode)
    {
      if (fourCharacterCode == null)
        throw new ArgumentNullException("fourCharacterCode");
      if (fourCharacterCode.Length != 4)
        throw new ArgumentException("four ASCII characters expected", "fourCharacterCode");

      value = 0;

      // Walking from the last character down and shifting left each time leaves character 0 in the
      // low byte; for RIFF the bytes run R, I, F, F from low to high.
      for (int i = 3; 0 <= i; i--) {
        if (0x7F < fourCharacterCode[i])
          throw new ArgumentException("four ASCII characters expected", "fourCharacterCode");

        value = (value << 8) | fourCharacterCode[i];
      }
    }

    /// <summary>4バイトの ASCII 文字を書く</summary>
    public void WriteTo(BinaryWriter writer)
    {
      writer.Write(value); // little endian: 1文字目が先頭
    }

    public bool Equals(FourCC other)
    {
      return value == other.value;
    }

    public override bool Equals(object obj)
    {
      return obj is FourCC && Equals((FourCC)obj);
    }

    public override int GetHashCode()
    {
      return (int)value;
    }

    public override string ToString()
    {
      // Unpacks the bytes from low to high, reversing the constructor's packing.
      return new string(new[] {(char)(value & 0xFF), (char)((value >> 8) & 0xFF), (char)((value >> 16) & 0xFF), (char)(value >> 24)});
    }
  }
}
