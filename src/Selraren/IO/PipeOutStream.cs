using System;
using System.Diagnostics;
using System.IO;

namespace Selraren.IO {
  // a write-only stream into the standard input of a process
  public class PipeOutStream : Stream {
    private Process process;
    private Stream input;

    public PipeOutStream(ProcessStartInfo startInfo, DataReceivedEventHandler outputDataReceived, DataReceivedEventHandler errorDataReceived)
    {
      startInfo.UseShellExecute = false;
      startInfo.RedirectStandardInput = true;
      startInfo.RedirectStandardOutput = outputDataReceived != null;
      startInfo.RedirectStandardError = errorDataReceived != null;

      process = new Process();
      process.StartInfo = startInfo;

      if (outputDataReceived != null)
        process.OutputDataReceived += outputDataReceived;
      if (errorDataReceived != null)
        process.ErrorDataReceived += errorDataReceived;

      process.Start();

      if (outputDataReceived != null)
        process.BeginOutputReadLine();
      if (errorDataReceived != null)
        process.BeginErrorReadLine();

      input = process.StandardInput.BaseStream;
    }

    #region "Stream"
    public override bool CanRead {
      get { return false; }
    }

    public override bool CanSeek {
      get { return false; }
    }

    public override bool CanWrite {
      get { return process != null; }
    }

    public override long Length {
      get { throw new NotSupportedException(); }
    }

    public override long Position {
      get { throw new NotSupportedException(); }
      set { throw new NotSupportedException(); }
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
      if (process == null)
        throw new ObjectDisposedException(GetType().FullName);

      try {
        input.Write(buffer, offset, count);
      }
      catch (IOException) {
        // a process that has ended read all that it wanted (an encoder stops at the end of the data chunk): the rest is dropped;
        // its exit may be seen a moment after its pipe closes
        if (!process.WaitForExit(1000))
          throw;
      }
    }

    public override void Flush()
    {
      if (process != null)
        input.Flush();
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
      throw new NotSupportedException();
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
      throw new NotSupportedException();
    }

    public override void SetLength(long value)
    {
      throw new NotSupportedException();
    }
    #endregion

    // closes the standard input and waits for the process to exit
    protected override void Dispose(bool disposing)
    {
      if (disposing && process != null) {
        try {
          process.StandardInput.Close();
        }
        finally {
          process.WaitForExit();
          process.Dispose();
          process = null;
        }
      }

      base.Dispose(disposing);
    }
  }
}
