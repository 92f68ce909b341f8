/*
 * A track list view that adds an output-size column and an optional extraction-progress column,
 * and owner-draws a progress bar plus status text in that column. ShowExtractProgressColumn and
 * HideExtractProgressColumn insert and remove one cached header, keeping its width between
 * showings. The two UpdateExtractProgress overloads store per-track or overall progress and
 * refresh rows, and OnDrawSubItem reads that stored progress when painting. A 50 ms timer advances
 * a shared marquee position, which is used when a percent is NaN or infinite.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Timers;

using Selraren.Formats;
using Selraren.Windows.Forms;
using Selraren.Windows.Forms.ThbgmPlayer;

namespace Selraren.Applications.ThbgmExtractor {
  public class ExtendedTrackListView : TrackListView<ExtendedTrackListViewItem> {
    /// <summary>
    /// Position in Columns where the progress header is inserted, making it the third column.
    /// </summary>
    const int extractProgressSubItemIndex = 2;
    TrackListViewColumnHeader extractProgressColumnHeader;
    /// <summary>
    /// Width saved on hide and restored on show, so user resizing survives toggling; it starts at
    /// the header's initial 200.
    /// </summary>
    int lastExtractProgressColumnWidth;

    public event System.EventHandler TrackEffectPropertyChanged;

    /// <summary>
    /// Overall progress shown in the all-tracks row; while null that row gets empty text and
    /// default drawing.
    /// </summary>
    ExtractBackgroundWorker.IExtractProgress extractProgress = null;

    System.Timers.Timer timerProgress;
    /// <summary>
    /// Marquee offset in percent, cycling 0, 2, ... 98 and wrapping to 0.
    /// </summary>
    int progressMarqueePercent;

    public ExtendedTrackListView()
      : base()
    {
      Columns.Add(new TrackListViewColumnHeader("OutputFileLength", ThbgmExtractor.GetText("OutputFileLength"), 75));
      // Owner drawing is required for the OnDraw overrides below to be called.
      OwnerDraw = true;

      extractProgressColumnHeader = new TrackListViewColumnHeader("ExtractProgress", ThbgmExtractor.GetText("ExtractionProgress"), 200);
      lastExtractProgressColumnWidth = extractProgressColumnHeader.Width;

      timerProgress = new System.Timers.Timer(50);
      timerProgress.Enabled = true;
      timerProgress.AutoReset = true;
      timerProgress.Start();
      // The handler only advances the counter: 96 → 98 → 0, a full sweep every 50 ticks (about 2.5
      // s); painting picks up the new value on the next redraw.
      timerProgress.Elapsed += delegate {
        progressMarqueePercent = (progressMarqueePercent + 2) % 100;
      };
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && timerProgress != null) {
        timerProgress.Stop();
        timerProgress.Dispose();
        timerProgress = null;
      }

      base.Dispose(disposing);
    }

    public void ShowExtractProgressColumn()
    {
      // Removing first means calling Show while the column is already visible does not add the
      // header twice.
      if (Columns.Contains(extractProgressColumnHeader))
        Columns.Remove(extractProgressColumnHeader);

      Columns.Insert(extractProgressSubItemIndex, extractProgressColumnHeader);

      extractProgressColumnHeader.Width = lastExtractProgressColumnWidth;

      UpdateItems();
      UpdateAllTracksItemSubItems();
    }

    public void HideExtractProgressColumn()
    {
      // Width is saved only while the column is present, so a second Hide keeps the earlier width.
      if (Columns.Contains(extractProgressColumnHeader)) {
        lastExtractProgressColumnWidth = extractProgressColumnHeader.Width;
        Columns.Remove(extractProgressColumnHeader);
      }

      // Per-track progress is cleared so rows do not keep stale progress; the overall
      // extractProgress field is left as is.
      foreach (var item in TrackItems)
        item.ExtractProgress = null;

      UpdateItems();
      UpdateAllTracksItemSubItems();
    }

    protected override string GetAllTracksSubItemText(TrackListViewColumnHeader header)
    {
      switch (header.BindingValueName) {
        case "Title":
          return (Product == null) ? string.Empty : Product.Title;
        case "ExtractProgress":
          return (extractProgress == null) ? string.Empty : extractProgress.StatusText;
        case "OutputFileLength":
          // Sums the aligned byte counts of checked tracks only; rows without a Track are skipped,
          // and the total is formatted with SI prefixes.
          Int64 totalFileLength = 0;

          foreach (var item in TrackItems) {
            if (item.Track == null || !item.Track.Checked)
              continue;

            totalFileLength += item.Track.TrackInfo.StreamFormat.ToAlignedByteCount(item.Track.Effect.TotalLength);
          }

          return string.Format(SIPrefixFormat.CurrentInfo, "{0:f}", totalFileLength);
        default:
          return base.GetAllTracksSubItemText(header);
      }
    }

    void UpdateItems()
    {
      foreach (var item in TrackItems)
        item.InternalUpdateSubItems();
    }

    public void UpdateExtractProgress(ExtractBackgroundWorker.IExtractTrackProgress extractProgress)
    {
      // Finds the row whose TrackInfo equals the reported track's TrackInfo by ==; if none
      // matches, the update is ignored.
      var item = TrackItems.FirstOrDefault(i => (i.Track.TrackInfo == extractProgress.Track.TrackInfo));

      if (item == null)
        return;

      item.ExtractProgress = extractProgress;
      item.InternalUpdateSubItems();
    }

    public void UpdateExtractProgress(ExtractBackgroundWorker.IExtractProgress extractProgress)
    {
      this.extractProgress = extractProgress;

      UpdateAllTracksItemSubItems();
    }

    protected internal virtual void OnTrackEffectPropertyChanged(System.EventArgs e)
    {
      if (TrackEffectPropertyChanged != null)
        TrackEffectPropertyChanged(this, e);
    }

    protected override ListViewSubItemEditorBase CreateSubItemEditor(TrackListViewItem item, TrackListViewColumnHeader header, ListViewItem.ListViewSubItem subItem)
    {
      switch (header.BindingValueName) {
        // The two computed columns get no editor; every other column uses the base editor.
        case "OutputFileLength":
          return null;
        case "ExtractProgress":
          return null;
        default:
          return base.CreateSubItemEditor(item, header, subItem);
      }
    }

    protected override void OnDrawColumnHeader(DrawListViewColumnHeaderEventArgs e)
    {
      e.DrawDefault = true;

      base.OnDrawColumnHeader(e);
    }

    protected override void OnDrawItem(DrawListViewItemEventArgs e)
    {
      // Item-level default drawing is off, leaving each cell to OnDrawSubItem.
      e.DrawDefault = false;

      base.OnDrawItem(e);
    }

    protected override void OnDrawSubItem(DrawListViewSubItemEventArgs e)
    {
      // Only the progress column is custom-drawn; other cells fall through to the base drawing
      // below.
      if (e.Header != extractProgressColumnHeader)
        e.DrawDefault = true;

      ExtractBackgroundWorker.IProgress progress = null;

      if (e.Item == AllTracksItem)
        progress = extractProgress;

      var extendedItem = e.Item as ExtendedTrackListViewItem;

      // This runs after the all-tracks check, so a successful cast replaces the overall progress
      // with the row's own.
      if (extendedItem != null)
        progress = extendedItem.ExtractProgress;

      if (progress == null || e.DrawDefault) {
        base.OnDrawSubItem(e);
        return;
      }

      e.DrawBackground();

      // Bar takes 60% of the cell, capped at 60 px: a 200 px cell gives min(60, 120) = 60, an 80
      // px cell gives 48.
      var progressBarWidth = Math.Min(60, e.Bounds.Width * 6 / 10);
      var progressBarBounds = e.Bounds;
      var percent = progress.ProgressPercent;
      // A NaN or infinite percent means the amount is unknown, so a sliding block is drawn instead
      // of a fill.
      var swing = double.IsNaN(percent) || double.IsInfinity(percent);

      progressBarBounds.Width = progressBarWidth;
      progressBarBounds.Inflate(-1, -1);

      // Block width is 15% of the bar, taken before the inner inset: a 58 px bar gives 8 px.
      var width = progressBarBounds.Width * 15 / 100;

      if (ProgressBarRenderer.IsSupported) {
        ProgressBarRenderer.DrawHorizontalBar(e.Graphics, progressBarBounds);
        progressBarBounds.Inflate(-2, -2);

        if (swing) {
          // With the 2 px inset the 58 px bar becomes 54 px, so at marquee 50 the block starts 46
          // * 50 / 100 = 23 px in.
          progressBarBounds.X += (progressBarBounds.Width - width) * progressMarqueePercent / 100;
          progressBarBounds.Width = width;
        }
        else {
          // percent is a fraction: 0.5 fills half of the inner width.
          progressBarBounds.Width = (int)(progressBarBounds.Width * percent);
        }

        ProgressBarRenderer.DrawHorizontalChunks(e.Graphics, progressBarBounds);
      }
      else {
        // Without visual styles the bar is drawn with system brushes: the whole bar in highlight,
        // then the unfilled part repainted in window color.
        if (swing) {
          progressBarBounds.X += (progressBarBounds.Width - width) * progressMarqueePercent / 100;
          progressBarBounds.Width = width;
          e.Graphics.FillRectangle(SystemBrushes.Highlight, progressBarBounds);
        }
        else {
          e.Graphics.FillRectangle(SystemBrushes.Highlight, progressBarBounds);
          progressBarBounds.Inflate(-1, -1);

          var drawnPercentageBounds = progressBarBounds;
          // For a 56 px inner width at 0.25, the first 14 px stay highlighted and the remaining 42
          // px are covered.
          var progressedWidth = (int)(progressBarBounds.Width * percent);

          progressBarBounds.X += progressedWidth;
          progressBarBounds.Width -= progressedWidth;

          e.Graphics.FillRectangle(SystemBrushes.Window, progressBarBounds);

          using (var sf = new StringFormat()) {
            sf.Alignment = StringAlignment.Center;
            sf.LineAlignment = StringAlignment.Center;
            sf.FormatFlags |= StringFormatFlags.NoWrap;

            // The percentage text is centered over the whole bar, not only the filled part.
            e.Graphics.DrawString(percent.ToString("P0"), this.Font, SystemBrushes.WindowText, drawnPercentageBounds, sf);
          }
        }
      }

      // Status text goes in the part of the cell right of the bar.
      var statusTextBounds = e.Bounds;

      statusTextBounds.X += progressBarWidth;
      statusTextBounds.Width -= progressBarWidth;

      using (var sf = new StringFormat()) {
        sf.Alignment = StringAlignment.Near;
        sf.LineAlignment = StringAlignment.Center;
        sf.FormatFlags |= StringFormatFlags.NoWrap;

        Brush bgBrush = null;
        Brush fgBrush = SystemBrushes.WindowText;

        // The row counts as selected from the Selected state on Mono and from the Hot state
        // otherwise; it gets the highlight colors when focused and the control color when not.
        if ((Runtime.IsRunningOnMono ? 
              ((e.ItemState & ListViewItemStates.Selected) == ListViewItemStates.Selected) : 
              ((e.ItemState & ListViewItemStates.Hot) == ListViewItemStates.Hot))) {
          if (Focused) {
            bgBrush = SystemBrushes.Highlight;
            fgBrush = SystemBrushes.HighlightText;
          }
          else {
            bgBrush = SystemBrushes.Control;
          }
        }

        if (bgBrush != null)
          e.Graphics.FillRectangle(bgBrush, statusTextBounds);

        e.Graphics.DrawString(progress.StatusText, this.Font, fgBrush, statusTextBounds, sf);
      }
    }
  }
}
