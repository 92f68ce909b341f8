/*
 * Runs PipeOutStream against small shell commands: bytes written to the stream become the
 * process's standard input. The two handler arguments receive its output and error lines, and
 * either may be null. The commands assume a POSIX shell with cat, head and tr.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Selraren;
using Selraren.IO;
using Xunit;

namespace ThbgmExtractor.Tests {
  public class PipeOutStreamTests {
    [Fact]
    public void WritesIntoAShellCommandThatExpandsVariables()
    {
      using (var dir = new BgmFixture()) {
        // The output path contains a space, quotes and '$'. It reaches the shell through an
        // environment variable quoted in the command, so it is neither split nor expanded.
        var output = dir.PathOf("out 'x' $y.bin");
        var startInfo = Shell.CreateProcessStartInfo("cat", "> \"$PIPE_TEST_OUTPUT\"");
        startInfo.EnvironmentVariables["PIPE_TEST_OUTPUT"] = output;
        // The cast to byte wraps every 256 values, so the data is 0..255 repeated.
        var data = Enumerable.Range(0, 200000).Select(i => (byte)i).ToArray(); // more than a pipe's buffer

        using (var stream = new PipeOutStream(startInfo, null, null)) {
          stream.Write(data, 0, data.Length);
          stream.Flush();
        }

        Assert.Equal(data, File.ReadAllBytes(output));
      }
    }

    [Fact]
    public void DropsWhatAnEndedProcessNoLongerReads()
    {
      var data = new byte[200000]; // more than a pipe holds: the write outlives the process

      // head exits after reading 4 bytes. The test passes if Write and Dispose return without
      // throwing.
      using (var stream = new PipeOutStream(Shell.CreateProcessStartInfo("head", "-c 4 > /dev/null"), null, null))
        stream.Write(data, 0, data.Length);
    }

    [Fact]
    public void DisposeWaitsForTheOutputHandler()
    {
      var lines = new List<string>();
      var bytes = Encoding.ASCII.GetBytes("hello\nworld\n");

      // The output handler runs on another thread, hence the lock. Null Data marks the end of
      // output and is ignored.
      using (var stream = new PipeOutStream(Shell.CreateProcessStartInfo("tr", "a-z A-Z"),
                                            (s, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); },
                                            (s, e) => { })) {
        stream.Write(bytes, 0, bytes.Length);
      }

      // Checked right after the using block, so Dispose must already have waited for both lines to
      // reach the handler.
      lock (lines) Assert.Equal(new[] {"HELLO", "WORLD"}, lines);
    }
  }
}
