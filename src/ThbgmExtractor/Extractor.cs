/*
 * Extracts the configured BGM tracks to WAV files on a worker thread and, when an encoder is
 * configured, passes each finished WAV to a second thread that runs an external encoder process on
 * it. StartExtract builds an ExtractionContext, starts the extractor thread and returns the
 * context, so callers can read Progress and Stage, wait with WaitForExtractionFinished, or call
 * Abort. Abort sets a manual-reset event that the extraction and encoding loops poll between
 * steps. The two threads share a queue locked on its SyncRoot, and a null entry tells the encoder
 * that no more tracks will come.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;

using Selraren;
using Selraren.Collections;
using Selraren.Formats.Thbgm;
using Selraren.IO;
using Selraren.Windows;
using Selraren.Windows.Forms.ThbgmPlayer;

namespace Selraren.Applications.ThbgmExtractor {
  /// <summary>
  /// Counters written by the worker threads and read by callers; TotalTrackCount is fixed when the
  /// context is built, while TrackLength and ExtractedLength are byte counts that are reset for
  /// each track.
  /// </summary>
  public class ExtractionProgress {
    public int TotalTrackCount { get; private set; }
    public string Status ;
    /// <summary>
    /// Raised once per attempted track, even when that track's extraction threw.
    /// </summary>
    public int ExtractedTrackCount ;
    public int EncodedTrackCount ;
    /// <summary>
    /// Counted by the extractor when there is no encoder, otherwise by the encoder thread after
    /// each successful encode.
    /// </summary>
    public int CompletedTrackCount ;
    public long TrackLength ;
    public long ExtractedLength ;

    public ExtractionProgress(int totalTrackCount)
    {
      this.TotalTrackCount = totalTrackCount;
    }
  }

  public class ExtractionContext {
    public ExtractionConfig Config { get; private set; }
    public ExtractionProgress Progress { get; private set; }

    public bool IsAbortRequested {
      // A zero timeout makes this a non-blocking check; once Abort sets the event it stays set,
      // because nothing shown resets it.
      get { return abortEvent.WaitOne(0, false); }
    }
    public ManualResetEvent AbortEvent {
      get { return abortEvent; }
    }

    /// <summary>
    /// Assigned by StartExtract before the thread starts; WaitForExtractionFinished joins on it.
    /// </summary>
    internal Thread ExtractorThread { get; set; }

    public ExtractionStage Stage { get; internal set; }

    private ManualResetEvent abortEvent = new ManualResetEvent(false);

    public ExtractionContext(ExtractionConfig config)
    {
      this.Config = config;
      this.Progress = new ExtractionProgress(config.Tracks.Count());
      Stage = ExtractionStage.NotStarted;
    }
  }

  public static class Extractor {
    /// <summary>
    /// Bundles the context with the shared queue, because ParameterizedThreadStart passes only one
    /// state object to the encoder thread.
    /// </summary>
    private class EncodingContext {
      public Queue<Track> EncodingTrackQueue { get; private set; }
      public ExtractionContext ExtractionContext { get; private set; }

      public EncodingContext(ExtractionContext extractionContext, Queue<Track> encodingTrackQueue)
      {
        this.ExtractionContext = extractionContext;
        this.EncodingTrackQueue = encodingTrackQueue;
      }
    }

    public static ExtractionContext StartExtract(ExtractionConfig config)
    {
      var context = new ExtractionContext(config);

      // The thread is left as a foreground thread, so the process stays alive until extraction
      // returns.
      var extractorThread = new Thread(new ParameterizedThreadStart(Extract));
      context.ExtractorThread = extractorThread;
      extractorThread.Start(context);

      return context;
    }

    public static bool WaitForExtractionFinished(ExtractionContext context, int millisecondsTimeout)
    {
      // Returns true if the extractor thread ended within the timeout; Timeout.Infinite (-1) waits
      // without limit.
      return context.ExtractorThread.Join(millisecondsTimeout);
    }

    public static void Abort(ExtractionContext context)
    {
      if (context == null)
        throw new ArgumentNullException("context");

      // Only signals the event; each loop stops at its next check, and a running encoder process
      // is killed within about two seconds.
      context.AbortEvent.Set();
    }

    /// <summary>
    /// Thread entry point: runs the whole job, then sets a final Aborted or Completed status
    /// depending on whether the abort event was set.
    /// </summary>
    private static void Extract(object state)
    {
      var context = state as ExtractionContext;

      // main
      Extract(context);

      if (context.IsAbortRequested) {
        UpdateProgressStatus(context.Progress, ThbgmExtractor.GetText("Extractor_Aborted"));
      }
      else {
        UpdateProgressStatus(context.Progress, ThbgmExtractor.GetText("Extractor_Completed"));
      }
    }

    private static void Extract(ExtractionContext context)
    {
      var progress = context.Progress;

      // Encoding happens only when the encoder config is not null or empty.
      var encoding = !EncoderConfig.IsNullOrEmpty(context.Config.EncoderConfig);

      // abort here, if requested
      if (context.IsAbortRequested)
        return;

      var encodingTrackQueue = new Queue<Track>();
      var encodingContext = new EncodingContext(context, encodingTrackQueue);

      // The encoder thread starts before extraction so it can encode finished tracks while later
      // ones are still being extracted; it runs as a background thread, so it cannot keep the
      // process alive.
      Thread encodingThread = encoding ? new Thread(new ParameterizedThreadStart(Encode)) : null;

      if (encoding) {
        encodingThread.IsBackground = true;
        encodingThread.Start(encodingContext);
      }

      UpdateProgressStatus(progress, ThbgmExtractor.GetText("Extractor_StartExtraction"));

      context.Stage = ExtractionStage.Extracting;

      // extract
      foreach (var track in context.Config.Tracks) {
        try {
          // A track whose extraction throws is logged and never queued for encoding, but it still
          // counts as extracted and, without an encoder, as completed.
          Extract(context, track);

          // Extract returns early on abort and leaves a partial WAV behind, so this check keeps
          // that file out of the encoding queue.
          if (context.IsAbortRequested)
            return;

          // add encoding queue
          lock (((ICollection)encodingTrackQueue).SyncRoot) {
            encodingTrackQueue.Enqueue(track);
          }
        }
        catch (Exception ex) {
          Console.Error.WriteLine(ex);
        }

        progress.ExtractedTrackCount++;

        if (!encoding)
          progress.CompletedTrackCount++; // no encoding thread counts it
      }

      // The null end marker is queued even without an encoder, where nothing ever reads it.
      lock (((ICollection)encodingTrackQueue).SyncRoot) {
        // mark end of encoding queue
        encodingTrackQueue.Enqueue(null);
      }

      // abort here, if requested
      // else wait for the encoding thread exits
      if (context.IsAbortRequested) {
        // Thread.Abort raises ThreadAbortException in the encoder thread; the per-track Encode
        // catch then kills any running encoder process.
        if (encoding)
          encodingThread.Abort();

        return;
      }

      // Without an encoder this stage is passed straight through to Finished.
      context.Stage = ExtractionStage.Encoding;

      if (encoding) {
        UpdateProgressStatus(progress, ThbgmExtractor.GetText("Extractor_WaitForEncodingFinished"));

        // Returns once the encoder thread dequeues the null marker or sees the abort flag.
        encodingThread.Join();
      }

      context.Stage = ExtractionStage.Finished;
    }

    private static void Extract(ExtractionContext context, Track track)
    {
      // abort here, if requested
      if (context.IsAbortRequested)
        return;

      var config = context.Config;
      var progress = context.Progress;

      var wavPath = config.ExtractedFilePaths[track];

      // Shows a 1-based position; for example, with two tracks already extracted out of five, the
      // arguments are 3 and 5.
      UpdateProgressStatus(progress, ThbgmExtractor.GetText("Extractor_StartExtractTrack", progress.ExtractedTrackCount + 1, progress.TotalTrackCount, track.TrackInfo.Title));

      // delete wav file, if it exists
      if (System.IO.File.Exists(wavPath))
        System.IO.File.Delete(wavPath);

      UpdateProgressStatus(progress, ThbgmExtractor.GetText("Extractor_ExtractingTrack", track.TrackInfo.Title, wavPath));

      using (var stream = track.GetStream(config.BgmSourcePath)) {
        // Starting from EndOfStream makes the first loop pass report the stream's current part,
        // unless the stream is already at its end.
        var streamPart = EffectAppliedBgmStreamPart.EndOfStream;
        var repeatedTimes = stream.RepeatedTimes;

        progress.TrackLength = stream.Length;
        progress.ExtractedLength = 0L;

        // write wav file
        using (var outputWavStream = System.IO.File.OpenWrite(wavPath)) {
          // The header is built from the stream's format and its known total length, so it can be
          // written before any data.
          var header = WaveStream.CreateRiffWaveHeaderFrom(stream);

          // write an empty header of wav to prevent disk full
          outputWavStream.SetLength(header.Length + stream.Length);
          outputWavStream.Write(header, 0, header.Length);

          // The buffer holds one second of audio; for example, 44100 Hz 16-bit stereo gives 176400
          // bytes.
          var buffer = new byte[stream.Format.BytesPerSecond];
          int read;

          while (true) {
            // abort here, if requested
            if (context.IsAbortRequested)
              return;

            // update progress
            if (stream.Part != streamPart || stream.RepeatedTimes != repeatedTimes) {
              // Status is reported only on changes, so each new loop repetition gets its own
              // message.
              streamPart = stream.Part;
              repeatedTimes = stream.RepeatedTimes;

              switch (streamPart) {
                case EffectAppliedBgmStreamPart.Intro:
                  UpdateProgressStatus(progress, ThbgmExtractor.GetText("Extractor_ExtractingIntroPart"));
                  break;

                case EffectAppliedBgmStreamPart.Loop:
                  UpdateProgressStatus(progress, ThbgmExtractor.GetText("Extractor_ExtractingLoopPart", repeatedTimes));
                  break;

                case EffectAppliedBgmStreamPart.FadeOut:
                  UpdateProgressStatus(progress, ThbgmExtractor.GetText("Extractor_ExtractingFadeOutPart", repeatedTimes));
                  break;

                case EffectAppliedBgmStreamPart.SilenceAtTrailing:
                  UpdateProgressStatus(progress, ThbgmExtractor.GetText("Extractor_ExtractingTrailingSilence"));
                  break;
              }
            }

            // read from bgm stream
            read = stream.Read(buffer, 0, buffer.Length);

            // extraction completed
            if (0 >= read)
              break;

            // write to output stream
            outputWavStream.Write(buffer, 0, read);

            // ExtractedLength divided by TrackLength gives the fraction done for the current
            // track.
            progress.ExtractedLength += read;
          }

          outputWavStream.Flush();
        }
      }

      UpdateProgressStatus(progress, ThbgmExtractor.GetText("Extractor_ExtractTrackFinished", track.TrackInfo.Title));
    }

    /// <summary>
    /// Encoder thread entry point: it polls the shared queue, encodes each dequeued track and stops
    /// at the null marker or on abort.
    /// </summary>
    private static void Encode(object state)
    {
      var encodingContext = state as EncodingContext;
      var context = encodingContext.ExtractionContext;
      var progress = context.Progress;

      try {
        // Both counts are first set to the total so that, with an empty encoder config, all tracks
        // read as done; they are reset to zero once encoding really starts.
        progress.EncodedTrackCount = progress.TotalTrackCount;
        progress.CompletedTrackCount = progress.TotalTrackCount;

        var encoderConfig = context.Config.EncoderConfig;

        // suppress encoding
        if (EncoderConfig.IsNullOrEmpty(encoderConfig))
          return;

        progress.EncodedTrackCount = 0;
        progress.CompletedTrackCount = 0;

        while (true) {
          // abort here, if requested
          if (context.IsAbortRequested)
            return;

          // Every pass waits half a second, so each dequeue, including the null marker, can lag by
          // up to 500 ms.
          Thread.Sleep(500);

          Track track = null;

          lock (((ICollection)encodingContext.EncodingTrackQueue).SyncRoot) {
            // The continue leaves the lock block, which releases the lock before the next poll.
            if (0 < encodingContext.EncodingTrackQueue.Count)
              track = encodingContext.EncodingTrackQueue.Dequeue();
            else
              continue;
          }

          // end of encoding queue
          if (track == null)
            return;

          // A failure is logged and the track is not counted, but the loop goes on to the next
          // track.
          try {
            UpdateProgressStatus(progress, ThbgmExtractor.GetText("Extractor_StartEncoding", progress.EncodedTrackCount + 1, progress.TotalTrackCount, track.TrackInfo.Title));

            Encode(context, track, encoderConfig);

            progress.EncodedTrackCount++;
            progress.CompletedTrackCount++;
          }
          catch (Exception ex) {
            Console.Error.WriteLine(ex);
          }
        }
      }
      catch (ThreadAbortException) {
        // The runtime rethrows ThreadAbortException at the end of this catch, so the thread still
        // ends after logging.
        Console.Error.WriteLine(ThbgmExtractor.GetText("Extractor_EncodingAborted"));
      }
    }

    /// <summary>
    /// Runs the encoder on one extracted WAV, then deletes the WAV if the output exists, unless
    /// SaveSourceAfterEncode is set.
    /// </summary>
    private static void Encode(ExtractionContext context, Track track, EncoderConfig encoderConfig)
    {
      var progress = context.Progress;
      var fromPath = context.Config.ExtractedFilePaths[track];
      var toPath = context.Config.EncodedFilePaths[track];
      var encFromPath = fromPath;
      var encToPath = toPath;

      // delete output file, if it exists
      if (System.IO.File.Exists(toPath))
        System.IO.File.Delete(toPath);

      // When either path contains a character PathUtils treats as a shell escape, the encoder gets
      // a renamed source and an output path built from it instead of the real paths.
      var containsInvalidParamChar =
        PathUtils.ContainsShellEscapeChar(fromPath) ||
        PathUtils.ContainsShellEscapeChar(toPath);

      // enforce unique names for input/output files to be passed to encoder
      if (containsInvalidParamChar) {
        // The source moves to the unique name returned here; the finally block moves it back
        // whenever that file still exists.
        encFromPath = PathUtils.RenameUnique(fromPath);
        encToPath = Path.ChangeExtension(encFromPath, encoderConfig.OutputExtension);

        // delete output file, if it exists
        if (System.IO.File.Exists(encToPath))
          System.IO.File.Delete(encToPath);
      }

      Process encoderProcess = null;

      try {
        // make encoding process
        var startInfo = Shell.CreateProcessStartInfo(encoderConfig.ExecutableFile, encoderConfig.Arguments);

        // Redirected output requires UseShellExecute to be false; both streams are relayed line by
        // line to this process's console.
        startInfo.RedirectStandardOutput = true;
        startInfo.RedirectStandardError = true;
        startInfo.UseShellExecute = false;
        // The encoder runs in the application's directory.
        startInfo.WorkingDirectory = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
        startInfo.CreateNoWindow = true;

        // Track metadata reaches the encoder as environment variables; StringDictionary.Add throws
        // if a name already exists in the inherited environment, and that exception is not a
        // Win32Exception, so it propagates to the caller.
        startInfo.EnvironmentVariables.Add("THBGM_TITLE", track.TrackInfo.GetUnifiedTitle(context.Config.TitleUnificationOptions));
        startInfo.EnvironmentVariables.Add("THBGM_TRACK", track.TrackInfo.TrackNumber.ToString());
        startInfo.EnvironmentVariables.Add("THBGM_ALBUM", track.TrackInfo.Product.GetUnifiedTitle(context.Config.TitleUnificationOptions));
        startInfo.EnvironmentVariables.Add("THBGM_CREATOR", track.TrackInfo.Product.Creator);
        // Zero-padded: year 999 becomes "0999", and month 3 becomes "03" on the next line.
        startInfo.EnvironmentVariables.Add("THBGM_RELEASE_YEAR", track.TrackInfo.Product.ReleaseDate.Year.ToString("D4"));
        startInfo.EnvironmentVariables.Add("THBGM_RELEASE_MONTH", track.TrackInfo.Product.ReleaseDate.Month.ToString("D2"));
        startInfo.EnvironmentVariables.Add("THBGM_RELEASE_DAY", track.TrackInfo.Product.ReleaseDate.Day.ToString("D2"));
        startInfo.EnvironmentVariables.Add("THBGM_INPUTFILEPATH", encFromPath);
        startInfo.EnvironmentVariables.Add("THBGM_OUTPUTFILEPATH", encToPath);

        using (encoderProcess = new Process()) {
          encoderProcess.StartInfo = startInfo;

          // get encoder outputs
          encoderProcess.OutputDataReceived += delegate(object sender, DataReceivedEventArgs e) {
            if (e.Data != null)
              Console.Out.WriteLine(e.Data);
          };
          encoderProcess.ErrorDataReceived += delegate(object sender, DataReceivedEventArgs e) {
            if (e.Data != null)
              Console.Error.WriteLine(e.Data);
          };

          // start encoding
          encoderProcess.Start();
          // Asynchronous reading keeps both pipes drained, so a full pipe cannot stall the
          // encoder.
          encoderProcess.BeginOutputReadLine();
          encoderProcess.BeginErrorReadLine();

          Console.WriteLine("  encoder command line: {0} {1}", encoderProcess.StartInfo.FileName, encoderProcess.StartInfo.Arguments);
          Console.WriteLine("  THBGM_INPUTFILEPATH : {0}", encFromPath);
          Console.WriteLine("  THBGM_OUTPUTFILEPATH: {0}", encToPath);

          UpdateProgressStatus(progress, ThbgmExtractor.GetText("Extractor_EncodingTrack", track.TrackInfo.Title));

          // wait for encoding finished
          while (!encoderProcess.HasExited) {
            // checks to kill encoder
            if (context.IsAbortRequested) {
              UpdateProgressStatus(progress, ThbgmExtractor.GetText("Extractor_AbortedEncodingTrack", track.TrackInfo.Title));

              // The variable is cleared so the ThreadAbortException handler does not kill the
              // process again; the return skips the later steps but still runs the finally block,
              // which restores the source name.
              encoderProcess.Kill();
              encoderProcess = null;

              return;
            }

            // Waiting up to two seconds per pass means an abort is noticed within about two
            // seconds.
            encoderProcess.WaitForExit(2000); // checks exiting encoder in 2 seconds
          }
        }

        // Cleared after the using block disposed the process, so a later abort does not call
        // HasExited on a disposed object.
        encoderProcess = null;

        // finished encoding, do post process
        UpdateProgressStatus(progress, ThbgmExtractor.GetText("Extractor_EncodeTrackFinished", track.TrackInfo.Title));

        if (containsInvalidParamChar) {
          // moves the encoder's output to the correct name
          if (System.IO.File.Exists(encToPath))
            System.IO.File.Move(encToPath, toPath);

          // rename the source to the correct name
          if (System.IO.File.Exists(encFromPath))
            System.IO.File.Move(encFromPath, fromPath);
        }

        // delete source wav, if encoding successed
        if (System.IO.File.Exists(toPath) && !context.Config.SaveSourceAfterEncode)
          System.IO.File.Delete(fromPath);
      }
      catch (Win32Exception ex) {
        // Process.Start throws Win32Exception when the executable cannot be launched; rethrowing
        // lets the caller log it and leave the track uncounted.
        Console.Error.WriteLine(ex);
        throw; // not encoded
      }
      catch (ThreadAbortException) {
        // kill encoder if still active
        if (encoderProcess != null && !encoderProcess.HasExited)
          encoderProcess.Kill();
      }
      finally {
        // rename the source back, if encoding did not finish
        if (containsInvalidParamChar && System.IO.File.Exists(encFromPath))
          System.IO.File.Move(encFromPath, fromPath);
      }
    }

    private static void UpdateProgressStatus(ExtractionProgress progress, string status)
    {
      progress.Status = status;

      // The "o" format writes an ISO 8601 round-trip timestamp in front of each status line.
      Console.WriteLine("{0}: {1}", DateTime.Now.ToString("o"), progress.Status);
    }
  }
}
