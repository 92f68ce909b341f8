/*
 * Shows a Track as one list row, where each column's text is chosen by that header's binding name
 * and the row refreshes when the track's effect raises PropertyChanged. Setting Track moves the
 * event subscription to the new effect, copies its checked state and fills the sub items. Items
 * not yet in a ListView stay unfilled until InvokeUpdateSubItems is called. After an effect
 * change, an owner implementing ITrackListView is told.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Selraren.Windows.Forms.ThbgmPlayer {
  public class TrackListViewItem : ListViewItem {
    Track track;

    public Track Track {
      get { return track; }
      // Unsubscribing from the old effect first stops a replaced track from still refreshing this
      // row.
      internal set {
        if (track != null)
          track.Effect.PropertyChanged -= Effect_PropertyChanged;

        track = value;

        if (track != null) {
          track.Effect.PropertyChanged += Effect_PropertyChanged;
          Checked = track.Checked;
        }

        UpdateSubItems();
      }
    }

    protected void UpdateSubItems()
    {
      if (ListView == null)
        return;

      var columns = ListView.Columns;

      // Rebuilds only on a count mismatch: with 3 columns and 1 sub item, Clear leaves 1 and the
      // loop adds 2, giving 3.
      if (SubItems.Count != columns.Count) {
        SubItems.Clear();

        for (int i = 1; i < columns.Count; i++) // SubItems.Clear() leaves one sub item
          SubItems.Add(string.Empty);
      }

      for (int i = 0; i < columns.Count; i++) {
        var header = columns[i] as TrackListViewColumnHeader;

        // Columns that are not TrackListViewColumnHeader, a null track and a null result all show
        // empty text.
        SubItems[i].Text = (header == null || track == null) ? string.Empty : (GetSubItemText(header) ?? string.Empty);
      }
    }

    protected virtual string GetSubItemText(TrackListViewColumnHeader header)
    {
      var effect = track.Effect;

      switch (header.BindingValueName) {
        case "TrackNumber":
          return track.TrackInfo.TrackNumber.ToString();
        case "Title":
          return track.TrackInfo.Title;
        case "FadingStart":
          return TimeText.Format(effect.FadingStart);
        case "FadingLength":
          return TimeText.Format(effect.FadingLength);
        case "FadingCurveType":
          return Texts.GetText(effect.FadingCurveType);
        case "TrailingSilenceLength":
          return TimeText.Format(effect.TrailingSilenceLength);
        case "TotalLength":
          return TimeText.Format(effect.TotalLength);
        case "TimesToRepeat":
          return track.TrackInfo.CalculateRepeatedTimes(effect.TotalLength).ToString();
        default:
          return string.Empty;
      }
    }

    void Effect_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Drops events from an effect that no longer belongs to the current track.
      if (track != null && sender == track.Effect)
        OnEffectPropertyChanged(e);
    }

    protected virtual void OnEffectPropertyChanged(PropertyChangedEventArgs e)
    {
      UpdateSubItems();

      var listView = ListView as ITrackListView;

      if (listView != null)
        listView.OnTrackChanged(this);
    }

    internal void InvokeUpdateSubItems()
    {
      UpdateSubItems();
    }
  }

  // lets an item reach its generic TrackListView<T>
  internal interface ITrackListView {
    void OnTrackChanged(TrackListViewItem item);
  }
}
