using System;
using System.Linq;
using System.Windows.Forms;

using Selraren.Windows.Forms.ThbgmPlayer;
using Xunit;

namespace ThbgmExtractor.Tests {
  [Collection("Forms")]
  public class TrackListViewTests : IDisposable {
    class TestTrackListView : TrackListView<TrackListViewItem> {
      /// <summary>
      /// Exposes the protected summary row for the checks below.
      /// </summary>
      public ListViewItem SummaryItem { get { return AllTracksItem; } }

      public void PressF2()
      {
        OnKeyDown(new KeyEventArgs(Keys.F2));
      }

      public void DoubleClickOn(ListViewItem.ListViewSubItem subItem)
      {
        var bounds = subItem.Bounds;

        // Clicks 5 px inside the left edge of the sub-item, at half its height, so the hit lands
        // in that column.
        OnMouseDoubleClick(new MouseEventArgs(MouseButtons.Left, 2, bounds.X + 5, bounds.Y + bounds.Height / 2, 0));
      }

      public TextBox EditBox { get { return Controls.OfType<TextBox>().SingleOrDefault(); } }
    }

    readonly FormsTestData data = new FormsTestData();
    readonly Form form = new Form();
    readonly TestTrackListView listView = new TestTrackListView();

    public TrackListViewTests()
    {
      listView.Dock = DockStyle.Fill;
      form.Controls.Add(listView);
      // The form is shown so the list view is laid out. DoubleClickOn relies on the sub-item
      // bounds.
      form.Show();
    }

    public void Dispose()
    {
      form.Dispose();
      data.Dispose();
    }

    [Fact]
    public void ShowsProductTracksAndReportsCheckAndSelectionChanges()
    {
      var productChanged = 0;
      listView.ProductChanged += delegate { productChanged++; };

      listView.Product = data.Product;
      // Setting the same product again raises no second ProductChanged.
      listView.Product = data.Product;

      Assert.Equal(1, productChanged);
      Assert.Equal(new[] {"First", "Second", "Third"}, listView.Tracks.Select(t => t.TrackInfo.Title));
      Assert.Equal(listView.Tracks, listView.TrackItems.Select(i => i.Track));
      // The summary row is one of Items but never one of TrackItems.
      Assert.DoesNotContain(listView.SummaryItem, listView.TrackItems);
      // Sub-item 1 holds the track title.
      Assert.Equal("Second", listView.TrackItems.ElementAt(1).SubItems[1].Text);
      // The summary row is checked only while every track is checked.
      Assert.True(listView.SummaryItem.Checked);

      listView.TrackItems.ElementAt(1).Checked = false;

      Assert.False(listView.Tracks[1].Checked);
      Assert.False(listView.SummaryItem.Checked);

      listView.CheckAll();

      Assert.True(listView.Tracks.All(t => t.Checked));
      Assert.True(listView.TrackItems.All(i => i.Checked));

      listView.SummaryItem.Checked = false; // the summary row's check box unchecks all

      Assert.True(listView.Tracks.All(t => !t.Checked));

      Assert.Null(listView.SelectedTrack);
      listView.TrackItems.ElementAt(2).Selected = true;
      Assert.Same(listView.Tracks[2], listView.SelectedTrack);
      listView.SummaryItem.Selected = true;
      // Selecting the summary row gives no selected track.
      Assert.Null(listView.SelectedTrack);

      listView.Product = null;

      Assert.Equal(2, productChanged);
      Assert.Empty(listView.Tracks);
      // A null product removes every row, the summary row included.
      Assert.Empty(listView.Items);
    }

    [Fact]
    public void InPlaceEditOfTimeValueChangesTheEffect()
    {
      listView.Product = data.Product;

      var item = listView.TrackItems.First();
      var effect = item.Track.Effect;
      var fadingLength = effect.FadingLength;
      // The column is looked up by its bound value name, so the column order can change.
      var fadingStartColumn = listView.Columns.Cast<TrackListViewColumnHeader>().ToList().FindIndex(h => h.BindingValueName == "FadingStart");

      item.Selected = true;
      listView.PressF2(); // the first editable value: the fading start

      Assert.Equal(item.SubItems[fadingStartColumn].Text, listView.EditBox.Text);
      listView.EditBox.Text = "1:23.456";
      listView.EnterEdit();

      Assert.Null(listView.EditBox);
      // "1:23.456" is 1 min 23.456 s, that is 83456 ms.
      Assert.Equal(TimeSpan.FromMilliseconds(83456), effect.FadingStart);
      // Editing one value leaves the other values of the effect as they were.
      Assert.Equal(fadingLength, effect.FadingLength);
      Assert.Equal("1:23.456", item.SubItems[fadingStartColumn].Text);

      listView.PressF2();
      listView.EditBox.Text = "2:00";
      listView.CancelEdit();

      Assert.Equal(TimeSpan.FromMilliseconds(83456), effect.FadingStart);

      listView.PressF2();
      listView.EditBox.Text = "abc";
      // Unparsable text leaves both the effect and the cell text as they were.
      listView.EnterEdit();

      Assert.Equal(TimeSpan.FromMilliseconds(83456), effect.FadingStart);
      Assert.Equal("1:23.456", item.SubItems[fadingStartColumn].Text);

      var totalLengthColumn = listView.Columns.Cast<TrackListViewColumnHeader>().ToList().FindIndex(h => h.BindingValueName == "TotalLength");

      listView.DoubleClickOn(item.SubItems[totalLengthColumn]);
      listView.EditBox.Text = "90"; // seconds
      listView.EnterEdit();

      Assert.Equal(TimeSpan.FromSeconds(90), effect.TotalLength);
      Assert.Equal(fadingLength, effect.FadingLength);
    }
  }
}
