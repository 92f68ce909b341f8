/*
 * Extracts each selected track's audio into a WAV file or streams it into an encoder, then
 * optionally encodes and tags it, all on background threads. OnDoWork builds a three-stage
 * pipeline of queueing workers for extract, encode and tag, and passes each ExtractTrackTask from
 * one stage to the next when the previous stage completes without error or cancellation. Each task
 * records its own status and fraction done, while a shared ExtractProgress counts succeeded and
 * failed tracks. Both kinds of progress are reported through this worker and written to the
 * console only when their status text changes. EscapedFileProcessor wraps each file step so that
 * paths containing shell escape characters are handled under substitute names and then moved back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

using Selraren;
using Selraren.Formats.Thbgm;
using Selraren.IO;
using Selraren.Windows.Forms.ThbgmPlayer;
using Selraren.Threading;

namespace Selraren.Applications.ThbgmExtractor {
  public partial class ExtractBackgroundWorker : BackgroundWorker {
    /// <summary>
    /// Console logging helpers that prefix every line with the current local time in the round-trip
    /// "o" format, followed by a space.
    /// </summary>
    private static class Trace {
      public static void OutputWriteLine(string format, params object[] arg)
      {
        Console.Out.Write("{0} ", DateTime.Now.ToString("o"));
        Console.Out.WriteLine(format, arg);
      }

      public static void ErrorWriteLine(string format, params object[] arg)
      {
        Console.Error.Write("{0} ", DateTime.Now.ToString("o"));
        Console.Error.WriteLine(format, arg);
      }
    }

    /// <summary>
    /// Lists the files a run will produce for the given config, without touching the disk. For each
    /// track it yields the encoded path when an encoder is configured. It also yields the
    /// intermediate .wav path unless the encoder reads from standard input. For example, a
    /// non-piped encoder with extension ".mp3" yields "X.mp3" and then "X.wav" per track.
    /// </summary>
    public static IEnumerable<string> GetOutputFilePaths(ExtractionConfig config)
    {
      var isTaskPipedEncode = !(config.EncoderConfig ?? EncoderConfig.Empty).UseStandardInputAsOutput;
      var isEncodingAvailable = !EncoderConfig.IsNullOrEmpty(config.EncoderConfig);

      foreach (var track in config.Tracks) {
        if (isEncodingAvailable) {
          yield return ExtractTrackTask.GetEncodedFilePath(config, track);
        }
        if (isTaskPipedEncode) {
          yield return ExtractTrackTask.GetExtractedFilePath(config, track);
        }
      }
    }

    /// <summary>
    /// Runs a file action on paths that avoid shell escape characters. When either path contains
    /// one, the action works on substitute names, and the result is then moved to the requested
    /// paths.
    /// </summary>
    private class EscapedFileProcessor {
      public string InputFilePath { get; private set; }
      public string OutputFilePath { get; private set; }

      public EscapedFileProcessor(string inputFilePath, string outputFilePath)
      {
        this.InputFilePath = inputFilePath;
        this.OutputFilePath = outputFilePath;
      }

      /// <summary>
      /// A null InputFilePath means the action only creates output, as Extract does. Success is
      /// judged only by whether OutputFilePath exists once the action returns.
      /// </summary>
      public void Process(bool deleteInputIfSuccess, Action<string, string> action)
      {
        var escapedInputFilePath = InputFilePath;
        var escapedOutputFilePath = OutputFilePath;
        // The input path is tested only when it is present, but the output path is always tested.
        var renamedFile = (InputFilePath != null && PathUtils.ContainsShellEscapeChar(escapedInputFilePath)) || PathUtils.ContainsShellEscapeChar(escapedOutputFilePath);

        if (renamedFile) {
          // With no input, only the output's file name is replaced with a random one in the same
          // directory. With an input, the input file is given a unique name U, and the output
          // becomes U with the original output extension, e.g. U.mp3.
          if (InputFilePath == null)
            escapedOutputFilePath = PathUtils.ChangeFileName(escapedOutputFilePath, Path.GetRandomFileName());
          else {
            escapedInputFilePath = PathUtils.RenameUnique(escapedInputFilePath);
            escapedOutputFilePath = Path.ChangeExtension(escapedInputFilePath, Path.GetExtension(OutputFilePath));
          }
        }

        // A stale output is removed first, so that an output existing afterwards can only have
        // come from this action.
        if (File.Exists(escapedOutputFilePath)) File.Delete(escapedOutputFilePath);
        action(escapedInputFilePath, escapedOutputFilePath);
        // The result is moved back under the requested name, replacing any file already there.
        if (renamedFile && File.Exists(escapedOutputFilePath)) {
          if (File.Exists(OutputFilePath)) File.Delete(OutputFilePath);
          File.Move(escapedOutputFilePath, OutputFilePath);
        }

        // The input is deleted only when asked and the output exists, using whichever name the
        // input currently has.
        if (InputFilePath != null && deleteInputIfSuccess && File.Exists(OutputFilePath)) {
          if (renamedFile)
            File.Delete(escapedInputFilePath);
          else
            File.Delete(InputFilePath);
        }
        // A renamed input that was not deleted is restored to its original name.
        if (renamedFile && File.Exists(escapedInputFilePath)) File.Move(escapedInputFilePath, InputFilePath);
      }
    }

    public interface IProgress {
      double ProgressPercent { get; }
      string StatusText { get; }
    }

    /// <summary>
    /// Counts finished tracks for the whole run. ProgressPercent is a fraction, not a percentage: 3
    /// of 10 tracks done (succeeded or failed) gives 0.3, which ReportProgress turns into 30.
    /// </summary>
    private class ExtractProgress : IExtractProgress, IProgress {
      public string StatusText { get; set; }
      public int TotalCount { get; private set; }
      public int SucceededCount { get; set; }
      public int FailedCount { get; set; }

      public double ProgressPercent { get { return (SucceededCount + FailedCount) / (double)TotalCount; } }

      public ExtractProgress(int totalCount)
      {
        StatusText = string.Empty;
        TotalCount = totalCount;
        SucceededCount = 0;
        FailedCount = 0;
      }
    }

    private partial class ExtractTrackTask : IExtractTrackProgress, IProgress {
      public ExtractionConfig Config { get; private set; }
      public Track Track { get; private set; }
      public string OutputFile { get; private set; }
      public string StatusText { get; private set; }
      public double ProgressPercent { get; private set; }

      public ExtractTrackTask(ExtractionConfig config, Track track)
      {
        this.Config = config;
        this.Track = track;
        StatusText = ThbgmExtractor.GetText("Extractor_ExtractionPending");
      }

      public void SetCompleted()
      {
        StatusText = ThbgmExtractor.GetText("Extractor_TrackCompleted", Track.TrackInfo.Title);
        ProgressPercent = 1.0;
      }

      /// <summary>
      /// The intermediate WAV path is the formatted output name from the track's tag, inside
      /// OutputDirectory, with ".wav" appended.
      /// </summary>
      public static string GetExtractedFilePath(ExtractionConfig config, Track track)
      {
        return GetFilePath(config, track) + ".wav";
      }

      public static string GetEncodedFilePath(ExtractionConfig config, Track track)
      {
        // An absent EncoderConfig is treated as EncoderConfig.Empty, so its OutputExtension is
        // used.
        return GetFilePath(config, track) + (config.EncoderConfig ?? EncoderConfig.Empty).OutputExtension;
      }

      private static string GetFilePath(ExtractionConfig config, Track track)
      {
        return Path.Combine(config.OutputDirectory, config.TrackTags[track.TrackInfo].FormattedOutputFileName);
      }

      /// <summary>
      /// Paths reach the encoder through the THBGM_INPUTFILEPATH and THBGM_OUTPUTFILEPATH
      /// environment variables. When Extract pipes audio over standard input, the input path is
      /// null.
      /// </summary>
      private static ProcessStartInfo CreateEncoderProcessStartInfo(EncoderConfig encoderConfig, string inputFilePath, string outputFilePath)
      {
        var processStartInfo = Shell.CreateProcessStartInfo(encoderConfig.ExecutableFile, encoderConfig.Arguments);

        // The encoder starts in the application's own directory, so relative paths in its
        // configuration resolve there.
        processStartInfo.WorkingDirectory = Path.GetDirectoryName(Application.ExecutablePath);
        processStartInfo.CreateNoWindow = true;
        processStartInfo.EnvironmentVariables.Add("THBGM_INPUTFILEPATH", inputFilePath);
        processStartInfo.EnvironmentVariables.Add("THBGM_OUTPUTFILEPATH", outputFilePath);

        foreach (var kv in encoderConfig.AdditionalEnvironmentVariables) {
          // Configured variables are set through the indexer, so they overwrite existing entries.
          // Their values are expanded against this process's environment.
          processStartInfo.EnvironmentVariables[kv.Key] = Environment.ExpandEnvironmentVariables(kv.Value);
        }

        Trace.OutputWriteLine("invoking encoder '{0}'", encoderConfig.Name);
        Trace.OutputWriteLine("  command line: {0} {1}", processStartInfo.FileName, processStartInfo.Arguments);
        Trace.OutputWriteLine("  THBGM_INPUTFILEPATH ={0}", inputFilePath);
        Trace.OutputWriteLine("  THBGM_OUTPUTFILEPATH={0}", outputFilePath);

        return processStartInfo;
      }

      /// <summary>
      /// Forwards encoder stdout to the log. The null Data that marks the end of the stream is
      /// ignored.
      /// </summary>
      private static void EncoderOutputDataReceived(object sender, DataReceivedEventArgs e)
      {
        if (e.Data != null) Trace.OutputWriteLine("[Encoder] {0}", e.Data);
      }

      private static void EncoderErrorDataReceived(object sender, DataReceivedEventArgs e)
      {
        if (e.Data != null) Trace.ErrorWriteLine("[Encoder] {0}", e.Data);
      }

      /// <summary>
      /// Builds the RIFF INFO list chunk written after the audio data. Numbers are formatted with
      /// the invariant culture, so their digits do not depend on the user's locale.
      /// </summary>
      private static byte[] CreateRiffInfoListChunkFromTrackTag(TrackTag trackTag)
      {
        return WaveStream.CreateRiffInfoListChunk(
          new System.Collections.Generic.Dictionary<FourCC, string>() {
            {new FourCC("IPRD"), trackTag.Album},
            {new FourCC("IAAR"), trackTag.JoinedAlbumArtists},
            {new FourCC("INAM"), trackTag.Title},
            {new FourCC("IART"), trackTag.JoinedPerformers},
            {new FourCC("ICOP"), trackTag.Copyright},
            {new FourCC("ITRK"), trackTag.Track.ToString("D", System.Globalization.CultureInfo.InvariantCulture)},
            {new FourCC("IFRM"), trackTag.TrackCount.ToString("D", System.Globalization.CultureInfo.InvariantCulture)},
            {new FourCC("IRIP"), ThbgmExtractor.VersionString},
            {new FourCC("ISFT"), ThbgmExtractor.VersionString},
            {new FourCC("ICRD"), trackTag.Year.ToString("D", System.Globalization.CultureInfo.InvariantCulture)},
            {new FourCC("IGNR"), trackTag.JoinedGenres},
            {new FourCC("ICMT"), trackTag.Comment}
          }
        );
      }

      /// <summary>
      /// Reads the track's effect-applied stream and writes it either to a WAV file or into an
      /// encoder through its standard input. On return OutputFile holds the written path, which
      /// Encode requires.
      /// </summary>
      public void Extract(BackgroundWorker worker)
      {
        var pipedEncode = (Config.EncoderConfig ?? EncoderConfig.Empty).UseStandardInputAsOutput;

        this.StatusText = ThbgmExtractor.GetText("Extractor_StartExtraction");
        this.ProgressPercent = 0.0;
        worker.ReportProgress(0, this);

        using (var inputStream = Track.GetStream(Config.BgmSourcePath)) {
          // EndOfStream is the starting value, so the first pass through the loop normally sees a
          // part change and sets the part's status text.
          var previousPart = EffectAppliedBgmStreamPart.EndOfStream;
          var previousRepeatedTimes = inputStream.RepeatedTimes;
          var inputStreamLength = (double)inputStream.Length;

          // output file
          var processor = new EscapedFileProcessor(null, pipedEncode
              ? GetEncodedFilePath(Config, Track)
              : GetExtractedFilePath(Config, Track)
          );

          processor.Process(
            false,
            (notused, output) => {
              this.StatusText = ThbgmExtractor.GetText("Extractor_ExtractingTrack", Track.TrackInfo.Title, output);
              this.ProgressPercent = 0.0;
              worker.ReportProgress(0, this);

              // In piped mode the encoder process receives the bytes directly and produces the
              // encoded file itself.
              Stream outputStream = pipedEncode
                ? new PipeOutStream(CreateEncoderProcessStartInfo(Config.EncoderConfig, null, output), EncoderOutputDataReceived, EncoderErrorDataReceived)
                : File.OpenWrite(output);

              using (var outputFile = outputStream) {
                byte[] fileTag;

                // The INFO chunk is built only for the two WAV-RIFF tag formats. Otherwise an
                // empty array is written, which adds nothing to the file.
                if (Config.EnableTagging && (Config.TagFormat == TagFormat.WavRiffInfoOnly || Config.TagFormat == TagFormat.WavRiffInfoWithID3))
                  fileTag = CreateRiffInfoListChunkFromTrackTag(Config.TrackTags[Track.TrackInfo]);
                else
                  fileTag = EmptyArray<byte>.Instance;

                // The tag length goes into the header because the chunk follows the data. The pipe
                // stream gets only the header, while the file is first sized to header plus audio
                // plus tag.
                if (pipedEncode) {
                  var riffHeader = WaveStream.CreateRiffWaveHeaderFrom(inputStream, false, 0x0, fileTag.Length);
                  outputFile.Write(riffHeader, 0, riffHeader.Length);
                }
                else {
                  var riffHeader = WaveStream.CreateRiffWaveHeaderFrom(inputStream, false, 0x800, fileTag.Length);
                  outputFile.SetLength(riffHeader.Length + inputStream.Length + fileTag.Length);
                  outputFile.Write(riffHeader, 0, riffHeader.Length);
                }

                // Each read asks for at most one second of audio.
                var bufSize = inputStream.Format.BytesPerSecond;
                var buf = new byte[bufSize];
                long bytesRead = 0;

                int readsSinceReport = 0;
                // A report fires when the counter, before its increment, has reached
                // readsPerReport. That is every 6th read when piped and every 16th read otherwise.
                int readsPerReport = pipedEncode ? 5 : 15;
                while (true) {
                  if (worker.CancellationPending) {
                    // Returning here skips writing the tag and the flush. The status below then
                    // reads as aborted.
                    return;
                  }

                  // A change of part or repeat count updates the status text. Setting the counter
                  // to the limit makes the very next read report, so the new text appears at once.
                  if (inputStream.Part != previousPart || inputStream.RepeatedTimes != previousRepeatedTimes) {
                    previousPart = inputStream.Part;
                    previousRepeatedTimes = inputStream.RepeatedTimes;
                    switch (previousPart) {
                      case EffectAppliedBgmStreamPart.Intro:
                        this.StatusText = ThbgmExtractor.GetText("Extractor_ExtractingIntroPart");
                        break;
                      case EffectAppliedBgmStreamPart.Loop:
                        this.StatusText = ThbgmExtractor.GetText("Extractor_ExtractingLoopPart", previousRepeatedTimes);
                        break;
                      case EffectAppliedBgmStreamPart.FadeOut:
                        this.StatusText = ThbgmExtractor.GetText("Extractor_ExtractingFadeOutPart", previousRepeatedTimes);
                        break;
                      case EffectAppliedBgmStreamPart.TrailingSilence:
                        this.StatusText = ThbgmExtractor.GetText("Extractor_ExtractingTrailingSilence");
                        break;
                    }
                    readsSinceReport = readsPerReport;
                  }

                  var n = inputStream.Read(buf, 0, buf.Length);
                  if (n <= 0) break;
                  outputFile.Write(buf, 0, n);

                  bytesRead += n;
                  if (readsPerReport <= readsSinceReport++) {
                    this.ProgressPercent = bytesRead / inputStreamLength;
                    worker.ReportProgress(0, this);
                    readsSinceReport = 0;
                  }
                }

                // The RIFF INFO chunk goes after all the audio bytes.
                outputFile.Write(fileTag, 0, fileTag.Length);
                outputFile.Flush();
              }
            }
          );

          if (worker.CancellationPending)
            this.StatusText = ThbgmExtractor.GetText("Extractor_ExtractTrackAborted", Track.TrackInfo.Title);
          else
            this.StatusText = ThbgmExtractor.GetText("Extractor_ExtractTrackFinished", Track.TrackInfo.Title);

          this.ProgressPercent = 1.0;
          worker.ReportProgress(0, this);

          // The requested path is stored, not any substitute name used during the write.
          OutputFile = processor.OutputFilePath;
        }
      }

      /// <summary>
      /// Runs the external encoder on the extracted WAV. It must follow Extract, which sets
      /// OutputFile. When no encoder is configured, or the encoder already ran through the pipe,
      /// OutputFile stays as it is.
      /// </summary>
      public void Encode(BackgroundWorker worker)
      {
        if (this.OutputFile == null) throw new InvalidOperationException();
        if (EncoderConfig.IsNullOrEmpty(Config.EncoderConfig)) return; // nothing to do
        if (Config.EncoderConfig.UseStandardInputAsOutput) return; // nothing to do

        var processor = new EscapedFileProcessor(OutputFile, GetEncodedFilePath(Config, Track));

        // The WAV is deleted after a successful encode unless SaveSourceAfterEncode is set.
        processor.Process(
          !Config.SaveSourceAfterEncode,
          (input, output) => {
            var processStartInfo = CreateEncoderProcessStartInfo(Config.EncoderConfig, input, output);

            // Both output streams are redirected and read asynchronously into the log.
            // UseShellExecute must be false for redirection to work.
            processStartInfo.RedirectStandardOutput = true;
            processStartInfo.RedirectStandardError = true;
            processStartInfo.UseShellExecute = false;

            using (var encoderProcess = new Process()) {
              encoderProcess.StartInfo = processStartInfo;
              encoderProcess.OutputDataReceived += EncoderOutputDataReceived;
              encoderProcess.ErrorDataReceived += EncoderErrorDataReceived;

              encoderProcess.Start();
              encoderProcess.BeginOutputReadLine();
              encoderProcess.BeginErrorReadLine();

              this.StatusText = ThbgmExtractor.GetText("Extractor_EncodingTrack", Track.TrackInfo.Title);
              // The encoder gives no measurable progress, so the fraction is set to NaN while it
              // runs.
              this.ProgressPercent = double.NaN;

              // The loop polls every 250 ms, reporting progress and checking for cancellation. On
              // cancellation the encoder process is killed.
              while (!encoderProcess.HasExited) {
                if (worker.CancellationPending) {
                  encoderProcess.Kill();
                  return;
                }

                worker.ReportProgress(0, this);
                encoderProcess.WaitForExit(250);
              }
            }
          });

          if (worker.CancellationPending)
            this.StatusText = ThbgmExtractor.GetText("Extractor_AbortedEncodingTrack", Track.TrackInfo.Title);
          else
            this.StatusText = ThbgmExtractor.GetText("Extractor_EncodeTrackFinished", Track.TrackInfo.Title);

          this.ProgressPercent = 1.0;
          worker.ReportProgress(0, this);

          // From here on OutputFile points at the encoded file, which the tagging stage and the
          // playlist then use.
          this.OutputFile = processor.OutputFilePath;
      }
    }

    public interface IExtractProgress : IProgress {
      int TotalCount { get; }
      int FailedCount { get; }
      int SucceededCount { get; }
    }

    public interface IExtractTrackProgress : IProgress {
      Track Track { get; }
    }

    /// <summary>
    /// The last logged status texts, one for the overall progress and one shared by all tracks.
    /// OnProgressChanged uses them to log only text that has changed.
    /// </summary>
    private string lastExtractStatusText = string.Empty;
    private string lastExtractTrackStatusText = string.Empty;

    public ExtractBackgroundWorker()
    {
      // Both flags are needed: BackgroundWorker.ReportProgress and CancelAsync throw when their
      // flag is false.
      this.WorkerReportsProgress = true;
      this.WorkerSupportsCancellation = true;
    }

    protected override void OnDoWork(DoWorkEventArgs e)
    {
      base.OnDoWork(e);

      // The argument must be an ExtractionConfig. Any other value leaves config null, and the next
      // line throws.
      var config = e.Argument as ExtractionConfig;
      var extractProgress = new ExtractProgress(config.Tracks.Count());

      using (var workerExtract = new QueueingBackgroundWorker())
      using (var workerEncode = new QueueingBackgroundWorker())
      using (var workerSetTag = new QueueingBackgroundWorker()) {
        var workerExtractCancelled = false;
        var workerEncodeCancelled = false;
        var workerSetTagCancelled = false;

        // Collects the final output path of each fully processed track, for the playlist.
        var trackAndOutputPaths = new Dictionary<Track, string>();

        // Every stage relays its task's progress through this worker's ReportProgress, so a single
        // ProgressChanged event serves all three stages.
        workerExtract.WorkerReportsProgress = true;
        workerExtract.Cancelled += (a, b) => workerExtractCancelled = true;
        workerExtract.ProgressChanged += (sender, progChangedArgs) => ReportProgress(progChangedArgs.UserState as IExtractTrackProgress);

        workerEncode.WorkerReportsProgress = true;
        workerEncode.Cancelled += (a, b) => workerEncodeCancelled = true;
        workerEncode.ProgressChanged += (sender, progChangedArgs) => ReportProgress(progChangedArgs.UserState as IExtractTrackProgress);

        workerSetTag.WorkerReportsProgress = true;
        workerSetTag.Cancelled += (a, b) => workerSetTagCancelled = true;
        workerSetTag.ProgressChanged += (sender, progChangedArgs) => ReportProgress(progChangedArgs.UserState as IExtractTrackProgress);

        workerExtract.DoWork += (sender, doWorkArgs) => {
          var task = doWorkArgs.Argument as ExtractTrackTask;
          var worker = sender as BackgroundWorker;
          task.Extract(worker);
          if (worker.CancellationPending) {
            doWorkArgs.Cancel = true;
            return;
          }

          doWorkArgs.Result = task;
        };

        // A failure ends that track's pipeline and counts it once as failed. A cancelled track is
        // counted neither way. A success queues the same task for encoding.
        workerExtract.RunWorkerCompleted += (sender, completedArgs) => {
          if (completedArgs.Error != null) {
            Trace.ErrorWriteLine("An exception occurred while extracting: {0}", completedArgs.Error);
            lock (extractProgress) extractProgress.FailedCount++; // the three workers complete on pool threads
          }
          else if (completedArgs.Cancelled) {
          }
          else {
            workerEncode.QueueWorkerAsync(completedArgs.Result as ExtractTrackTask);
          }
        };

        workerEncode.DoWork += (sender, doWorkArgs) => {
          var task = doWorkArgs.Argument as ExtractTrackTask;
          var worker = sender as BackgroundWorker;
          task.Encode(worker);
          if (worker.CancellationPending) {
            doWorkArgs.Cancel = true;
            return;
          }

          doWorkArgs.Result = task;
        };

        // Successful encodes are passed on to the tagging stage.
        workerEncode.RunWorkerCompleted += (sender, completedArgs) => {
          if (completedArgs.Error != null) {
            Trace.ErrorWriteLine("An exception occurred while encoding: {0}", completedArgs.Error);
            lock (extractProgress) extractProgress.FailedCount++;
          }
          else if (completedArgs.Cancelled) {
          }
          else {
            workerSetTag.QueueWorkerAsync(completedArgs.Result as ExtractTrackTask);
          }
        };

        workerSetTag.DoWork += (sender, doWorkArgs) => {
          var task = doWorkArgs.Argument as ExtractTrackTask;
          var worker = sender as BackgroundWorker;
          task.SetTag(worker);
          if (worker.CancellationPending) {
            doWorkArgs.Cancel = true;
            return;
          }

          doWorkArgs.Result = task;
        };

        // Only a track that clears all three stages is counted as succeeded and recorded for the
        // playlist.
        workerSetTag.RunWorkerCompleted += (sender, completedArgs) => {
          if (completedArgs.Error != null) {
            Trace.ErrorWriteLine("An exception occurred while tagging: {0}", completedArgs.Error);
            lock (extractProgress) extractProgress.FailedCount++;
          }
          else if (completedArgs.Cancelled) {
          }
          else {
            extractProgress.SucceededCount++;

            var task = completedArgs.Result as ExtractTrackTask;

            trackAndOutputPaths.Add(task.Track, task.OutputFile);
            task.SetCompleted();
            // The completed status is reported directly on this worker, because the tagging stage
            // has finished with the task.
            ReportProgress(0, task);
          }
        };

        extractProgress.StatusText = ThbgmExtractor.GetText("Extractor_Extracting", config.Product.Title);
        ReportProgress(extractProgress);

        foreach (var track in config.Tracks) {
          var task = new ExtractTrackTask(config, track);
          workerExtract.QueueWorkerAsync(task);
          // Announces each track as pending, using the status text set in the ExtractTrackTask
          // constructor.
          workerExtract.ReportProgress(0, task);
        }

        // The loop polls in 50 ms slices, up to ten per pass (about half a second), then refreshes
        // the overall status. It ends when all three stages are idle or cancellation is requested.
        do {
          if (!workerExtract.IsBusy && !workerEncode.IsBusy && !workerSetTag.IsBusy) break;

          for (var i = 0; i < 10; i++) {
            Thread.Sleep(50);
            if (this.CancellationPending) break;
          }

          extractProgress.StatusText = ThbgmExtractor.GetText("Extractor_Progress", extractProgress.TotalCount - (extractProgress.SucceededCount + extractProgress.FailedCount), extractProgress.SucceededCount, extractProgress.FailedCount);
          ReportProgress(extractProgress);
        } while (!this.CancellationPending);

        // On cancellation, every stage is told to drop its queued and running work. The loop then
        // waits up to 20 × 50 ms, about one second, for all three Cancelled events.
        if (this.CancellationPending) {
          workerExtract.CancelPendingAndRunningWorkerAsync();
          workerEncode.CancelPendingAndRunningWorkerAsync();
          workerSetTag.CancelPendingAndRunningWorkerAsync();
          e.Cancel = true;

          extractProgress.StatusText = ThbgmExtractor.GetText("Extractor_Aborting");
          ReportProgress(extractProgress);

          for (var i = 0; i < 20; i++) {
            if (workerExtractCancelled && workerEncodeCancelled && workerSetTagCancelled) break;
            Thread.Sleep(50);
          }

          extractProgress.StatusText = ThbgmExtractor.GetText("Extractor_Aborted");
        }
        else {
          if (config.PlaylistFormat != null) {
            extractProgress.StatusText = ThbgmExtractor.GetText("Extractor_GeneratingPlaylist");
            ReportProgress(extractProgress);

            // A playlist failure is logged but does not fail the run, and the audio files are
            // kept.
            try {
              TrackPlaylist.Save(config.PlaylistPath, trackAndOutputPaths, config.PlaylistFormat);
            }
            catch (Exception ex) {
              Trace.ErrorWriteLine("An exception occurred while generating playlist: {0}", ex);
            }
          }

          extractProgress.StatusText = ThbgmExtractor.GetText("Extractor_Completed");
          // Result is set only when the run was not cancelled.
          e.Result = config;
        }

        ReportProgress(extractProgress);
      }
    }

    private void ReportProgress(IProgress progress)
    {
      // Scales the 0–1 fraction to the integer percentage that BackgroundWorker expects, e.g.
      // 0.456 becomes 45.
      ReportProgress((int)(100.0 * progress.ProgressPercent), progress);
    }

    /// <summary>
    /// Writes status changes to the console before raising ProgressChanged. Overall and per-track
    /// texts are compared separately, and per-track lines are prefixed with the track title.
    /// </summary>
    protected override void OnProgressChanged(ProgressChangedEventArgs e)
    {
      if (e.UserState is IExtractProgress) {
        var progress = e.UserState as IExtractProgress;
        if (progress.StatusText != lastExtractStatusText) {
          lastExtractStatusText = progress.StatusText;
          Trace.OutputWriteLine(lastExtractStatusText);
        }
      }
      else if (e.UserState is IExtractTrackProgress) {
        var progress = e.UserState as IExtractTrackProgress;
        if (progress.StatusText != lastExtractTrackStatusText) {
          lastExtractTrackStatusText = progress.StatusText;
          Trace.OutputWriteLine("[{0}] {1}", progress.Track.TrackInfo.Title, lastExtractTrackStatusText);
        }
      }

      base.OnProgressChanged(e);
    }
  }
}
