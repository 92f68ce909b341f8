/*
 * Shows one row per TrackTag in an editable list view, with each column tied to a tag value by a
 * binding name. SetTrackTags rebinds the rows. Each row item subscribes to its tag's
 * PropertyChanged and rebuilds its cell texts whenever the tag changes. Editing a cell creates a
 * text box editor that reads the value through reflection, showing multi-value fields as their
 * joined text. It writes the edited text back to the tag, and the change event then refreshes the
 * row.
 */
using System;
using System.Collections.Generic;

using Selraren.Formats.Thbgm;
using Selraren.Windows.Forms;
using Selraren.Windows.Forms.ThbgmPlayer;

using System.Windows.Forms;
using System.ComponentModel;

namespace Selraren.Applications.ThbgmExtractor {
  public class TrackTagListView : EditableListView {
    public TrackTagListView()
    {
      HeaderStyle = ColumnHeaderStyle.Nonclickable;
      MultiSelect = false;
      FullRowSelect = true;
      HideSelection = false;

      // Each header's binding name selects the tag value shown in that column and the editor used
      // for it; column order is the cell order in every row.
      Columns.Add(new TrackTagListViewColumnHeader("TrackNumber", Texts.GetText("TrackNumber"), 45));
      Columns.Add(new TrackTagListViewColumnHeader("Title", ThbgmExtractor.GetText("TrackTag_Title"), 260));
      Columns.Add(new TrackTagListViewColumnHeader("OutputFilename", ThbgmExtractor.GetText("OutputFilename"), 200));
      Columns.Add(new TrackTagListViewColumnHeader("Album", ThbgmExtractor.GetText("TrackTag_Album"), 260));
      Columns.Add(new TrackTagListViewColumnHeader("Performers", ThbgmExtractor.GetText("TrackTag_Performers"), 120));
      Columns.Add(new TrackTagListViewColumnHeader("AlbumArtists", ThbgmExtractor.GetText("TrackTag_AlbumArtists"), 100));
      Columns.Add(new TrackTagListViewColumnHeader("Composers", ThbgmExtractor.GetText("TrackTag_Composers"), 100));
      Columns.Add(new TrackTagListViewColumnHeader("Genres", ThbgmExtractor.GetText("TrackTag_Genres"), 60));
      Columns.Add(new TrackTagListViewColumnHeader("Comment", ThbgmExtractor.GetText("TrackTag_Comment"), 200));
    }

    public void SetTrackTags(IEnumerable<TrackTag> trackTags)
    {
      BeginUpdate();

      // The old items' handlers are detached first, so tags that outlive this list stop updating
      // removed items.
      foreach (TrackTagListViewItem item in Items)
        item.TrackTag.PropertyChanged -= item.TrackTag_PropertyChanged;

      Items.Clear();

      foreach (var trackTag in trackTags) {
        var item = new TrackTagListViewItem();

        // Added before the tag is assigned, because assigning it calls UpdateSubItems, which reads
        // ListView.Columns and needs the item to belong to this list.
        Items.Add(item);
        item.TrackTag = trackTag;
      }

      EndUpdate();
    }

    protected override ListViewSubItemEditorBase CreateSubItemEditor(ListViewItem item, ListViewItem.ListViewSubItem subItem)
    {
      // The column is found from the subitem's position in its row, which relies on UpdateSubItems
      // keeping one subitem per column.
      return CreateSubItemEditor(
        item as TrackTagListViewItem,
        Columns[item.SubItems.IndexOf(subItem)] as TrackTagListViewColumnHeader,
        subItem
      );
    }

    protected virtual ListViewSubItemEditorBase CreateSubItemEditor(TrackTagListViewItem item, TrackTagListViewColumnHeader header, ListViewItem.ListViewSubItem subItem)
    {
      switch(header.BindingValueName) {
          case "OutputFilename":
          case "Title":
          case "Album":
          case "Performers":
          case "AlbumArtists":
          case "Composers":
          case "Genres":
          case "Comment":
            return new TrackTagTextBoxListViewSubItemEditor(item, subItem, header.BindingValueName);
          // Track number, the dirty flag and unknown names get a null editor.
          case "TrackNumber":
          case "IsDirty":
          default:
            // unknown
            return null;
      }
    }

    private class TrackTagTextBoxListViewSubItemEditor : TextBoxListViewSubItemEditor {
      /// <summary>
      /// Binding name of the edited column, which chooses the tag property to read and write.
      /// </summary>
      string bindingValueName;

      public TrackTagTextBoxListViewSubItemEditor(ListViewItem item, ListViewItem.ListViewSubItem subItem, string bindingValueName)
        : base(item, subItem)
      {
        this.bindingValueName = bindingValueName;
      }

      protected override System.Windows.Forms.Control BeginEdit()
      {
        var item = Item as TrackTagListViewItem;
        var tag = item.TrackTag;

        switch(bindingValueName) {
          case "OutputFilename":
            {
              // Handled apart from the reflection path because the binding name differs in case
              // from the OutputFileName property and GetProperty matches case; the raw pattern is
              // edited here, not the formatted name.
              EditControl.Text = tag.OutputFileName;
            }
            break;
          default:
            {
              // DeclaredOnly limits the lookup to properties declared on the tag's runtime type,
              // such as TrackTag's overrides.
              var prop = tag.GetType().GetProperty(bindingValueName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly);

              // Array values are edited as a single text through the property named Joined plus
              // the binding name, e.g. JoinedGenres for Genres.
              if (prop.PropertyType == typeof(string[])) {
                // multiple values
                prop = tag.GetType().GetProperty("Joined" + bindingValueName);
              }

              EditControl.Text = (string)prop.GetValue(tag, null);
            }
            break;
        }

        // Selects the whole text so that typing replaces the current value.
        EditControl.SelectAll();

        return EditControl;
      }

      protected override void OnEditLeave(System.EventArgs e)
      {
        base.OnEditLeave(e);

        OnEditEntered();
      }

      protected override void OnEditEntered(System.EventArgs e)
      {
        base.OnEditEntered(e);

        OnEditEntered();
      }

      /// <summary>
      /// Writes the edited text back into the tag; the setter then raises PropertyChanged, which
      /// makes the row item refresh its cells.
      /// </summary>
      private void OnEditEntered()
      {
        var item = Item as TrackTagListViewItem;
        var tag = item.TrackTag;

        switch(bindingValueName) {
          case "OutputFilename":
            {
              tag.OutputFileName = EditControl.Text;
              // Shows the formatted name rather than the pattern just typed.
              SubItem.Text = tag.FormattedOutputFileName;
            }
            break;
          default:
            {
              var prop = tag.GetType().GetProperty(bindingValueName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly);

              if (prop.PropertyType == typeof(string)) {
                // Setters ignore an unchanged value, so a cell left as it was neither raises an
                // event nor marks the tag dirty.
                prop.SetValue(tag, EditControl.Text, null);
              }
              else if (prop.PropertyType == typeof(string[])) {
                // Split on "; ", matching the joined text BeginEdit showed, so "A; B" becomes two
                // values.
                prop.SetValue(tag, TrackTag.GetSplitted(EditControl.Text), null);
              }
            }
            break;
        }
      }
    }
  }

  /// <summary>
  /// Carries the binding name that ties a column to a tag value; the parameterless constructor
  /// leaves it null, which GetSubItemText treats as unknown and shows as empty text.
  /// </summary>
  public class TrackTagListViewColumnHeader : ColumnHeader {
    public string BindingValueName {
      get; private set;
    }

    public TrackTagListViewColumnHeader()
    {
      this.BindingValueName = null;
    }

    public TrackTagListViewColumnHeader(string bindingValueName, string text, int width)
    {
      this.BindingValueName = bindingValueName;
      this.Text = text;
      this.Width = width;
    }
  }

  public class TrackTagListViewItem : ListViewItem {
    private TrackTag trackTag;

    public TrackTag TrackTag {
      get { return trackTag; }
      set {
        if (value == null)
          throw new ArgumentNullException();

        // Detaches from the previous tag so that it no longer refreshes this row.
        if (trackTag != null)
          trackTag.PropertyChanged -= TrackTag_PropertyChanged;

        trackTag = value;
        trackTag.PropertyChanged += TrackTag_PropertyChanged;

        UpdateSubItems();
      }
    }

    protected internal virtual void UpdateSubItems()
    {
      // Rebuilds the cells only when their count differs from the column count, then fills cell i
      // from column i; cell 0 is the item's own text.
      if (SubItems.Count != ListView.Columns.Count) {
        SubItems.Clear();

        for (int i = 0; i < ListView.Columns.Count; i++) {
          SubItems.Add(string.Empty);
        }
      }

      for (int i = 0; i < ListView.Columns.Count; i++) {
        SubItems[i].Text = GetSubItemText(ListView.Columns[i] as TrackTagListViewColumnHeader);
      }
    }

    protected virtual string GetSubItemText(TrackTagListViewColumnHeader header)
    {
      switch(header.BindingValueName) {
        case "TrackNumber":
          return TrackTag.TrackInfo.TrackNumber.ToString();
        case "IsDirty":
          return TrackTag.IsDirty.ToString();
        case "Title":
          return TrackTag.Title;
        case "OutputFilename":
          return TrackTag.FormattedOutputFileName;
        case "Album":
          return TrackTag.Album;
        case "Performers":
          return TrackTag.JoinedPerformers;
        case "AlbumArtists":
          return TrackTag.JoinedAlbumArtists;
        case "Composers":
          return TrackTag.JoinedComposers;
        case "Genres":
          return TrackTag.JoinedGenres;
        case "Comment":
          return TrackTag.Comment;
        default:
          return string.Empty;
      }
    }

    internal void TrackTag_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Ignores events from any tag other than the one currently bound.
      if (sender != trackTag)
        return;

      OnTrackTagPropertyChanged(e);
    }

    /// <summary>
    /// Refreshes every cell for any change, not only the cell for the named property.
    /// </summary>
    protected virtual void OnTrackTagPropertyChanged(PropertyChangedEventArgs e)
    {
      UpdateSubItems();
    }
  }
}
