/*
 * A checkable details list of a product's tracks, with one item of type T per Track and a final
 * summary row when there are tracks. SetProductAndTracks rebuilds the items and raises
 * ProductChanged only when the product or the track instances differ. Check marks flow both ways:
 * a track item's check is copied to its Track, and the summary row's check sets all of them, while
 * the updating flag stops these programmatic changes from coming back through OnItemChecked. The
 * summary row shows the product title and the total length of the checked tracks, and time and
 * repeat cells can be edited in place through EffectValueEditor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Forms;

using Selraren.Formats.Thbgm;

namespace Selraren.Windows.Forms.ThbgmPlayer {
  public class TrackListView<T> : EditableListView, ITrackListView where T : TrackListViewItem, new() {
    /// <summary>
    /// one shared empty collection, used when there is no product or there are no tracks.
    /// </summary>
    static readonly ReadOnlyCollection<Track> noTracks = new ReadOnlyCollection<Track>(EmptyArray<Track>.Instance);

    ProductInfo product;
    ReadOnlyCollection<Track> tracks = noTracks;
    readonly ListViewItem allTracksItem = new ListViewItem();
    bool updating = false;

    public event EventHandler ProductChanged;

    #region "accessors"
    public ProductInfo Product {
      get { return product; }
      set {
        if (product == value)
          return;

        // each change of product starts from fresh tracks with default effects; setting the same
        // product keeps the current tracks and their edits.
        var newTracks = (value == null) ? EmptyArray<Track>.Instance : value.Tracks.Select(trackInfo => new Track(trackInfo)).ToArray();

        SetProductAndTracks(value, newTracks);
      }
    }

    public ReadOnlyCollection<Track> Tracks {
      get { return tracks; }
    }

    public Track SelectedTrack {
      get {
        if (SelectedItems.Count == 0)
          return null;

        // the summary row is not a TrackListViewItem, so selecting it gives null.
        var item = SelectedItems[0] as TrackListViewItem;

        return (item == null) ? null : item.Track;
      }
    }

    public IEnumerable<T> TrackItems {
      get { return Items.OfType<T>(); }
    }

    // the summary row for all tracks, not one of TrackItems
    protected ListViewItem AllTracksItem {
      get { return allTracksItem; }
    }
    #endregion

    public TrackListView()
      : base()
    {
      View = View.Details;
      CheckBoxes = true;
      FullRowSelect = true;
      MultiSelect = false;
      HideSelection = false;

      Columns.Add(new TrackListViewColumnHeader("TrackNumber", Texts.GetText("TrackNumber"), 40));
      Columns.Add(new TrackListViewColumnHeader("Title", Texts.GetText("Title"), 220));
      Columns.Add(new TrackListViewColumnHeader("FadingStart", Texts.GetText("FadingStart"), 90));
      Columns.Add(new TrackListViewColumnHeader("FadingLength", Texts.GetText("FadingLength"), 90));
      Columns.Add(new TrackListViewColumnHeader("FadingCurveType", Texts.GetText("FadingCurveType"), 90));
      Columns.Add(new TrackListViewColumnHeader("TrailingSilenceLength", Texts.GetText("TrailingSilenceLength"), 90));
      Columns.Add(new TrackListViewColumnHeader("TotalLength", Texts.GetText("TotalLength"), 90));
      Columns.Add(new TrackListViewColumnHeader("TimesToRepeat", Texts.GetText("TimesToRepeat"), 60));
    }

    public void SetProductAndTracks(ProductInfo product, IEnumerable<Track> tracks)
    {
      var newTracks = (tracks == null) ? noTracks : Array.AsReadOnly(tracks.ToArray());
      // Track defines no Equals, so this compares the track instances, not their contents.
      var changed = (this.product != product) || !this.tracks.SequenceEqual(newTracks);

      CancelEdit();

      this.product = product;
      this.tracks = newTracks;

      // ItemChecked raised while items are cleared or added is ignored by OnItemChecked as long as
      // updating is set.
      updating = true;
      BeginUpdate();

      try {
        foreach (var item in TrackItems)
          item.Track = null; // detach from the effect

        Items.Clear();

        foreach (var track in newTracks) {
          var item = new T();

          Items.Add(item);
          item.Track = track;
        }

        // with no tracks the list is left empty, without the summary row.
        if (0 < newTracks.Count)
          Items.Add(allTracksItem);
      }
      finally {
        updating = false;
        EndUpdate();
      }

      UpdateAllTracksItemSubItems();

      // e.g. passing the same product with the same Track objects rebuilds the items but raises no
      // event.
      if (changed)
        OnProductChanged(EventArgs.Empty);
    }

    protected virtual void OnProductChanged(EventArgs e)
    {
      ProductChanged?.Invoke(this, e);
    }

    public void CheckAll()
    {
      SetAllChecked(true);
    }

    public void UncheckAll()
    {
      SetAllChecked(false);
    }

    void SetAllChecked(bool isChecked)
    {
      updating = true;

      try {
        // both the item and its track are set, because OnItemChecked does nothing while updating
        // is set; the summary row is refreshed once afterwards.
        foreach (var item in TrackItems) {
          item.Checked = isChecked;
          item.Track.Checked = isChecked;
        }
      }
      finally {
        updating = false;
      }

      UpdateAllTracksItemSubItems();
    }

    protected override void OnItemChecked(ItemCheckedEventArgs e)
    {
      if (!updating) {
        // a user check on a track item is copied to its track; on the summary row it checks or
        // unchecks every track, but only when it differs from their state, e.g. unchecking it
        // while all are checked unchecks every track.
        var trackItem = e.Item as TrackListViewItem;

        if (trackItem != null && trackItem.Track != null) {
          trackItem.Track.Checked = e.Item.Checked;
          UpdateAllTracksItemSubItems();
        }
        else if (e.Item == allTracksItem && e.Item.Checked != AreAllTracksChecked()) {
          SetAllChecked(e.Item.Checked);
        }
      }

      base.OnItemChecked(e);
    }

    bool AreAllTracksChecked()
    {
      // true when there are no tracks at all.
      return tracks.All(t => t.Checked);
    }

    #region "all tracks item"
    protected void UpdateAllTracksItemSubItems()
    {
      // rebuilt with blank sub-items whenever its count differs from the column count, so the loop
      // below can index every column.
      if (allTracksItem.SubItems.Count != Columns.Count) {
        allTracksItem.SubItems.Clear();

        for (int i = 1; i < Columns.Count; i++)
          allTracksItem.SubItems.Add(string.Empty);
      }

      for (int i = 0; i < Columns.Count; i++) {
        var header = Columns[i] as TrackListViewColumnHeader;

        // columns that are not a TrackListViewColumnHeader stay blank.
        allTracksItem.SubItems[i].Text = (header == null) ? string.Empty : (GetAllTracksSubItemText(header) ?? string.Empty);
      }

      var allChecked = AreAllTracksChecked();

      if (allTracksItem.Checked != allChecked) {
        // keeps the summary row's check in step with the tracks without OnItemChecked turning it
        // into SetAllChecked.
        updating = true;

        try {
          allTracksItem.Checked = allChecked;
        }
        finally {
          updating = false;
        }
      }
    }

    protected virtual string GetAllTracksSubItemText(TrackListViewColumnHeader header)
    {
      switch (header.BindingValueName) {
        case "Title":
          return (product == null) ? string.Empty : product.Title;
        case "TotalLength": // of the checked tracks
          // ticks are summed and formatted, e.g. checked tracks of 3:00.000 and 2:30.500 give
          // "5:30.500"; unchecked tracks add nothing.
          return TimeText.Format(new TimeSpan(tracks.Where(t => t.Checked).Sum(t => t.Effect.TotalLength.Ticks)));
        default:
          return string.Empty;
      }
    }

    /// <summary>
    /// a change to one track can change the total and the all-checked state, so the whole summary
    /// row is refreshed.
    /// </summary>
    void ITrackListView.OnTrackChanged(TrackListViewItem item)
    {
      UpdateAllTracksItemSubItems();
    }
    #endregion

    #region "editing"
    protected override ListViewSubItemEditorBase CreateSubItemEditor(ListViewItem item, ListViewItem.ListViewSubItem subItem)
    {
      var trackItem = item as TrackListViewItem;
      var index = item.SubItems.IndexOf(subItem);

      // the summary row, an item without a track and a sub-item outside the columns get no editor.
      if (trackItem == null || trackItem.Track == null || index < 0 || Columns.Count <= index)
        return null;

      var header = Columns[index] as TrackListViewColumnHeader;

      return (header == null) ? null : CreateSubItemEditor(trackItem, header, subItem);
    }

    protected virtual ListViewSubItemEditorBase CreateSubItemEditor(TrackListViewItem item, TrackListViewColumnHeader header, ListViewItem.ListViewSubItem subItem)
    {
      // only these five columns are editable; the others, such as Title and FadingCurveType,
      // return null unless a subclass overrides this.
      switch (header.BindingValueName) {
        case "FadingStart":
        case "FadingLength":
        case "TrailingSilenceLength":
        case "TotalLength":
        case "TimesToRepeat":
          return new EffectValueEditor(item, subItem, header.BindingValueName);
        default:
          return null;
      }
    }

    // edits a time value ("m:ss.fff" or seconds) or the times to repeat of the track's effect
    class EffectValueEditor : TextBoxListViewSubItemEditor {
      readonly string bindingValueName;

      public EffectValueEditor(ListViewItem item, ListViewItem.ListViewSubItem subItem, string bindingValueName)
        : base(item, subItem)
      {
        this.bindingValueName = bindingValueName;
      }

      /// <summary>
      /// the text is applied both when the editor is left and when a value is entered.
      /// </summary>
      protected override void OnEditLeave(EventArgs e)
      {
        base.OnEditLeave(e);

        Apply();
      }

      protected override void OnEditEntered(EventArgs e)
      {
        base.OnEditEntered(e);

        Apply();
      }

      void Apply()
      {
        var item = (TrackListViewItem)Item;
        var track = item.Track;
        var effect = track.Effect;
        TimeSpan time;
        int times;

        // a count must be a non-negative integer; any other text leaves the effect unchanged.
        if (bindingValueName == "TimesToRepeat") {
          if (int.TryParse(EditControl.Text.Trim(), out times) && 0 <= times)
            effect.SetTimesToRepeat(track.TrackInfo, times);
        }
        else if (TimeText.TryParse(EditControl.Text, out time) && TimeSpan.Zero <= time) {
          // time columns take any text TimeText parses, as long as the value is not negative.
          switch (bindingValueName) {
            case "FadingStart":
              effect.FadingStart = time;
              break;
            case "FadingLength":
              effect.FadingLength = time;
              break;
            case "TrailingSilenceLength":
              effect.TrailingSilenceLength = time;
              break;
            case "TotalLength":
              // the total length is set while the current fading and trailing silence lengths are
              // kept.
              effect.SetTotalLength(time, effect.FadingLength, effect.TrailingSilenceLength);
              break;
          }
        }

        item.InvokeUpdateSubItems(); // shows the effect's value again, also when the text was invalid
      }
    }
    #endregion
  }
}
