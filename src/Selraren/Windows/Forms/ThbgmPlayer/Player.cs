/*
 * A playback bar for one Track: Play opens the track's effect-applied stream from BgmSourcePath,
 * skips to startPosition and hands the stream to a SoundOutput, which plays on its own thread. The
 * output, its byte rate and the stream length are shared with that thread under sync, and output
 * is null whenever nothing plays. When the output finishes, Output_Finished either restarts the
 * track for repeat or raises PlayerStatusChanged and PlayDone, still on the output's thread. A 200
 * ms timer keeps the position bar, the label and the play button text up to date on the UI thread.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Selraren.Windows.Forms.ThbgmPlayer {
  // plays a track's effect applied stream through a SoundOutput
  public class Player : UserControl {
    readonly Button buttonPrev = new Button();
    readonly Button buttonPlay = new Button();
    readonly Button buttonStop = new Button();
    readonly Button buttonNext = new Button();
    readonly TrackBar trackBarPosition = new TrackBar();
    readonly Label labelPosition = new Label();
    readonly CheckBox checkBoxRepeat = new CheckBox();
    readonly TrackBar trackBarVolume = new TrackBar();
    readonly System.Windows.Forms.Timer timerDisplay = new System.Windows.Forms.Timer();

    readonly object sync = new object();
    SoundOutput output = null; // null while stopped
    /// <summary>
    /// bytes per second of the stream being played, used to turn output positions and the stream
    /// length into time.
    /// </summary>
    int bytesPerSecond = 1;
    long length = 0; // bytes
    Track track = null;
    /// <summary>
    /// where the next StartOutput begins; Stop resets it to zero and the Position setter stores it.
    /// </summary>
    TimeSpan startPosition = TimeSpan.Zero;
    /// <summary>
    /// mirrors the check box so Output_Finished can read it on the output's thread without touching
    /// the control.
    /// </summary>
    bool repeat = false;

    public event EventHandler PlayDone;
    public event EventHandler PlayerStatusChanged;
    public event EventHandler PrevButtonClick;
    public event EventHandler NextButtonClick;

    #region "accessors"
    public Track Track {
      get { return track; }
      set {
        // the same track keeps playing; any other value, null included, stops playback first and
        // resets the position to zero.
        if (track == value)
          return;

        Stop();
        track = value;
        UpdateDisplay();
      }
    }

    public string BgmSourcePath {
      get; set;
    }

    public TimeSpan Position {
      get {
        // output.Position counts bytes, e.g. 352800 bytes at 176400 bytes per second reads as 2
        // seconds.
        lock (sync)
          return (output == null) ? startPosition : TimeSpan.FromSeconds((double)output.Position / bytesPerSecond);
      }
      set {
        if (value < TimeSpan.Zero)
          value = TimeSpan.Zero;

        var playing = IsPlaying;
        var pausing = IsPausing;

        // moving while playing restarts the output at the new position and restores the pause;
        // while stopped only startPosition changes, so the next Play begins there.
        StopOutput();
        startPosition = value;

        if (playing) {
          StartOutput();

          if (pausing)
            output.Paused = true;
        }

        UpdateDisplay();
      }
    }

    // true also while pausing
    public bool IsPlaying {
      get {
        lock (sync)
          return output != null;
      }
    }

    public bool IsPausing {
      get {
        lock (sync)
          return output != null && output.Paused;
      }
    }

    public int Volume {
      get { return trackBarVolume.Value; }
      set { trackBarVolume.Value = Math.Max(trackBarVolume.Minimum, Math.Min(trackBarVolume.Maximum, value)); }
    }

    public bool Repeat {
      get { return repeat; }
      set { checkBoxRepeat.Checked = repeat = value; }
    }

    // settings of the wave form view, kept for the configuration
    public int WaveFormZoomScale {
      get; set;
    }

    public bool WaveFormAutoScroll {
      get; set;
    }
    #endregion

    public Player()
      : base()
    {
      var table = new TableLayoutPanel();

      table.Dock = DockStyle.Fill;
      table.RowCount = 1;
      table.ColumnCount = 8;

      foreach (var control in new Control[] {buttonPrev, buttonPlay, buttonStop, buttonNext, trackBarPosition, labelPosition, checkBoxRepeat, trackBarVolume}) {
        table.ColumnStyles.Add(control == trackBarPosition ? new ColumnStyle(SizeType.Percent, 100) : new ColumnStyle(SizeType.AutoSize));
        table.Controls.Add(control);
        control.Anchor = AnchorStyles.Left | AnchorStyles.Right;
      }

      foreach (var button in new Button[] {buttonPrev, buttonPlay, buttonStop, buttonNext}) {
        button.AutoSize = true;
        button.AutoSizeMode = AutoSizeMode.GrowAndShrink;
      }

      buttonPrev.Text = Texts.GetText("Player_Prev");
      buttonPlay.Text = Texts.GetText("Player_Play");
      buttonStop.Text = Texts.GetText("Player_Stop");
      buttonNext.Text = Texts.GetText("Player_Next");
      checkBoxRepeat.Text = Texts.GetText("Player_Repeat");
      checkBoxRepeat.AutoSize = true;
      labelPosition.AutoSize = true;
      labelPosition.TextAlign = ContentAlignment.MiddleCenter;

      foreach (var trackBar in new TrackBar[] {trackBarPosition, trackBarVolume}) {
        trackBar.AutoSize = false;
        trackBar.Height = 26;
        trackBar.TickStyle = TickStyle.None;
      }

      trackBarVolume.Width = 100;
      trackBarVolume.Maximum = 100;
      trackBarVolume.Value = 75;
      trackBarPosition.Maximum = 0;

      buttonPrev.Click += delegate { PrevButtonClick?.Invoke(this, EventArgs.Empty); };
      buttonNext.Click += delegate { NextButtonClick?.Invoke(this, EventArgs.Empty); };
      buttonStop.Click += delegate { Stop(); };
      buttonPlay.Click += delegate {
        if (IsPlaying && !IsPausing)
          Pause();
        else
          Play();
      };
      checkBoxRepeat.CheckedChanged += delegate { repeat = checkBoxRepeat.Checked; };
      // the bar works in whole seconds, so dragging it restarts the output at a whole second.
      trackBarPosition.Scroll += delegate { Position = TimeSpan.FromSeconds(trackBarPosition.Value); };

      timerDisplay.Interval = 200;
      timerDisplay.Tick += delegate { UpdateDisplay(); };
      timerDisplay.Start();

      Controls.Add(table);
      Size = new Size(600, 34);

      UpdateDisplay();
    }

    #region "play control"
    public void Play()
    {
      // a paused output resumes; otherwise nothing happens, and no status event is raised, while
      // playing, without a track or when the file at BgmSourcePath does not exist.
      if (IsPausing) {
        output.Paused = false;
      }
      else if (IsPlaying || track == null || string.IsNullOrEmpty(BgmSourcePath) || !File.Exists(BgmSourcePath)) {
        return;
      }
      else {
        try {
          StartOutput();
        }
        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) { // the BGM source can not be read
          // a failed start is logged and leaves the player stopped, with no status event.
          Console.Error.WriteLine(e);
          return;
        }
      }

      OnPlayerStatusChanged(EventArgs.Empty);
    }

    void Pause()
    {
      if (!IsPlaying || IsPausing)
        return;

      output.Paused = true;
      OnPlayerStatusChanged(EventArgs.Empty);
    }

    public void Stop()
    {
      var wasPlaying = StopOutput();

      startPosition = TimeSpan.Zero;
      UpdateDisplay();

      if (wasPlaying)
        OnPlayerStatusChanged(EventArgs.Empty);
    }

    void StartOutput()
    {
      var stream = track.GetStream(BgmSourcePath);

      try {
        var bps = stream.Format.BytesPerSecond;
        // start is rounded down to a whole block and capped at the stream length, e.g. 1.0001 s at
        // 176400 bytes per second with a block of 4 gives 176417 and then 176416.
        var start = Math.Min(stream.Length, (long)(startPosition.TotalSeconds * bps) / stream.Format.BlockAlign * stream.Format.BlockAlign);

        Skip(stream, start);

        // the fields and the output are set together under the lock; Monitor is reentrant, so this
        // also works when called from Output_Finished, which already holds sync.
        lock (sync) {
          bytesPerSecond = bps;
          length = stream.Length;
          output = new SoundOutput(stream, bps, start);
          output.Finished += Output_Finished;
          output.Start();
        }
      }
      catch {
        // until an output owns the stream, a failure here disposes it before the exception goes
        // up.
        stream.Dispose();
        throw;
      }
    }

    static void Skip(Stream stream, long count)
    {
      if (stream.CanSeek) {
        stream.Position = count;
        return;
      }

      // a stream that cannot seek is read and discarded in 64 KiB pieces, e.g. 150000 bytes take
      // 65536, 65536 and 18928; an early end of stream just ends the skipping.
      var buffer = new byte[0x10000];

      while (0 < count) {
        var read = stream.Read(buffer, 0, (int)Math.Min(buffer.Length, count));

        if (read <= 0)
          break;

        count -= read;
      }
    }

    // returns true if it was playing
    bool StopOutput()
    {
      SoundOutput stopped;

      lock (sync) {
        stopped = output;
        output = null;
      }

      if (stopped == null)
        return false;

      // even past this point, the sender check in Output_Finished ignores a finish of this output
      // that is already under way.
      stopped.Finished -= Output_Finished;
      stopped.Dispose(); // outside the lock: the output's thread may wait for it in Output_Finished

      return true;
    }

    // on the output's thread
    void Output_Finished(object sender, EventArgs e)
    {
      lock (sync) { // a Stop or Play on the UI thread comes before or after the restart
        // a stopped or replaced output reports nothing.
        if (sender != output)
          return;

        output = null;

        ((SoundOutput)sender).Dispose();
        startPosition = TimeSpan.Zero;

        // with repeat on, playback starts again from zero and no events are raised.
        if (repeat && track != null) {
          try {
            StartOutput();
            return;
          }
          catch (Exception ex) { // e.g. the BGM source has gone: stop as at the end
            Console.Error.WriteLine(ex);
          }
        }
      }

      // raised outside the lock and on the output's thread, so these handlers run off the UI
      // thread.
      OnPlayerStatusChanged(EventArgs.Empty);

      PlayDone?.Invoke(this, EventArgs.Empty);
    }

    void OnPlayerStatusChanged(EventArgs e)
    {
      PlayerStatusChanged?.Invoke(this, e);
    }
    #endregion

    // on the UI thread
    void UpdateDisplay()
    {
      if (InvokeRequired)
        return; // the timer updates it soon

      var position = Position;
      // while playing, the total comes from the stream length; otherwise it comes from the
      // effect's TotalLength.
      var total = IsPlaying ? TimeSpan.FromSeconds((double)length / bytesPerSecond) : (track == null ? TimeSpan.Zero : track.Effect.TotalLength);

      // Maximum is set before Value and Value is capped, because a TrackBar rejects a value above
      // Maximum; e.g. a total of 205.7 s gives 205, and a position of 206.2 s shows as 205.
      trackBarPosition.Maximum = (int)total.TotalSeconds;
      trackBarPosition.Value = Math.Min(trackBarPosition.Maximum, (int)position.TotalSeconds);
      labelPosition.Text = Texts.GetText("Player_Position", TimeText.Format(position), TimeText.Format(total));
      buttonPlay.Text = Texts.GetText((IsPlaying && !IsPausing) ? "Player_Pause" : "Player_Play");
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing) {
        // the timer is disposed and any output stopped, without raising PlayerStatusChanged.
        timerDisplay.Dispose();
        StopOutput();
      }

      base.Dispose(disposing);
    }
  }
}
