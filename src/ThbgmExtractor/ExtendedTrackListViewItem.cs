/*
 * A track row that carries its own extraction progress and supplies text for the output-size and
 * progress columns, passing effect-property changes to an owning ExtendedTrackListView before the
 * base handling runs.
 */
using System.ComponentModel;
using System.Windows.Forms;

using Selraren.Formats;
using Selraren.Windows.Forms.ThbgmPlayer;

namespace Selraren.Applications.ThbgmExtractor {
  public class ExtendedTrackListViewItem : TrackListViewItem {
    internal ExtractBackgroundWorker.IExtractTrackProgress ExtractProgress {
      get;
      set;
    }

    public ExtendedTrackListViewItem()
      : base()
    {
    }

    /// <summary>
    /// Exposes the protected UpdateSubItems so the list view can refresh rows after progress or
    /// column changes.
    /// </summary>
    internal void InternalUpdateSubItems()
    {
      UpdateSubItems();
    }

    protected override void OnEffectPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
    {
      // Forwarding happens only when the owner is an ExtendedTrackListView; otherwise only the
      // base handler runs.
      var listView = ListView as ExtendedTrackListView;

      if (listView != null)
        listView.OnTrackEffectPropertyChanged(e);

      base.OnEffectPropertyChanged(e);
    }

    protected override string GetSubItemText(TrackListViewColumnHeader header)
    {
      switch (header.BindingValueName) {
        case "OutputFileLength":
          return string.Format(SIPrefixFormat.CurrentInfo, "{0:f}", 
                               Track.TrackInfo.StreamFormat.ToAlignedByteCount(Track.Effect.TotalLength));
        case "ExtractProgress":
          if (ExtractProgress != null)
            return string.Format("{0:P1} {1}", ExtractProgress.ProgressPercent, ExtractProgress.StatusText);
          else
            return string.Empty;
        default:
          return base.GetSubItemText(header);
      }
    }
  }
}
