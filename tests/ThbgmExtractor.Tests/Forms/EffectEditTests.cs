using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using Selraren.Formats.Thbgm;
using Selraren.Windows.Forms;
using Selraren.Windows.Forms.ThbgmPlayer;
using Xunit;

namespace ThbgmExtractor.Tests {
  [Collection("Forms")]
  public class EffectEditTests {
    static IEnumerable<Control> AllControls(Control parent)
    {
      return parent.Controls.Cast<Control>().SelectMany(c => new[] {c}.Concat(AllControls(c)));
    }

    [Fact]
    public void CollectiveEffectEditDialogHandsBackWhatWasSet()
    {
      using (var dialog = new CollectiveEffectEditDialog()) {
        dialog.EffectLengthBasis = EffectLengthBasis.TimesToRepeat;
        dialog.TimesToRepeat = 3;
        dialog.FadingStart = TimeSpan.FromMinutes(4);
        dialog.FadingOffset = TimeSpan.FromSeconds(-1.5);
        dialog.FadingLength = TimeSpan.FromSeconds(20);
        dialog.TotalLength = TimeSpan.FromMinutes(5);
        dialog.TrailingSilenceLength = TimeSpan.FromSeconds(2);
        dialog.SetFadingCurveValues(FadingCurveType.Symmetric, 3.5);

        Assert.Equal(EffectLengthBasis.TimesToRepeat, dialog.EffectLengthBasis);
        Assert.Equal(3, dialog.TimesToRepeat);
        Assert.Equal(TimeSpan.FromMinutes(4), dialog.FadingStart);
        Assert.Equal(TimeSpan.FromSeconds(-1.5), dialog.FadingOffset);
        Assert.Equal(TimeSpan.FromSeconds(20), dialog.FadingLength);
        Assert.Equal(TimeSpan.FromMinutes(5), dialog.TotalLength);
        Assert.Equal(TimeSpan.FromSeconds(2), dialog.TrailingSilenceLength);
        Assert.Equal(FadingCurveType.Symmetric, dialog.FadingCurveType);
        Assert.Equal(3.5, dialog.FadingCurveCoefficient);

        // typed in: a valid time is read, an invalid one gives the last value set
        var boxes = AllControls(dialog).OfType<TextBox>().ToList();
        // Boxes are found by the text they show for the values set above: 4 min appears as
        // "4:00.000" and 20 s as "0:20.000". Single() fails if two boxes show the same text.
        boxes.Single(b => b.Text == "4:00.000").Text = "1:02:03.5";
        boxes.Single(b => b.Text == "0:20.000").Text = "x";

        // "1:02:03.5" is read as hours, minutes and seconds: 1 h 2 min 3.5 s.
        Assert.Equal(new TimeSpan(0, 1, 2, 3, 500), dialog.FadingStart);
        // The box holding "x" still reports the 20 s set before.
        Assert.Equal(TimeSpan.FromSeconds(20), dialog.FadingLength);

        dialog.EffectLengthBasis = EffectLengthBasis.TotalLength;
        Assert.Equal(EffectLengthBasis.TotalLength, dialog.EffectLengthBasis);
      }
    }

    [Fact]
    public void FormattingDropDownListShowsFormattedTextAndTypedSelection()
    {
      using (var list = new FormattingDropDownList<FadingCurveType>()) {
        list.Items.Add(FadingCurveType.Linear);
        list.Items.Add(FadingCurveType.Asymmetric);

        // With no formatter set, the text is the value's name.
        Assert.Equal("Asymmetric", list.GetItemText(FadingCurveType.Asymmetric));
        list.StringFormatter = t => "<" + Texts.GetText(t) + ">";
        Assert.Equal("<Asymmetric>", list.GetItemText(FadingCurveType.Asymmetric));

        // With no selection, SelectedItem is the enum's default value rather than null.
        list.SelectedIndex = -1;
        Assert.Equal(default(FadingCurveType), list.SelectedItem);
        list.SelectedItem = FadingCurveType.Asymmetric;
        Assert.Equal(1, list.SelectedIndex);
        Assert.Equal(FadingCurveType.Asymmetric, list.SelectedItem);
      }
    }

    [Fact]
    public void ProductSelectorSelectsTheMatchedProductAndReportsRealChangesOnly()
    {
      using (var data = new FormsTestData())
      using (var other = new FormsTestData())
      using (var selector = new ProductSelector()) {
        var productChanged = 0;
        var pathChanged = 0;
        selector.SelectedProductChanged += delegate { productChanged++; };
        selector.BgmSourcePathChanged += delegate { pathChanged++; };

        // The first set of products selects the first one in the list and raises one change.
        selector.SetProducts(new[] {other.Product, data.Product});

        Assert.Same(other.Product, selector.SelectedProduct);
        Assert.Equal(1, productChanged);

        // Reordering keeps the same selection and raises nothing. Setting the same path twice
        // raises one path change.
        selector.SetProducts(new[] {data.Product, other.Product}); // keeps the selection
        selector.SetBgmSourcePath(data.BgmSourcePath, false);
        selector.SetBgmSourcePath(data.BgmSourcePath, false);

        Assert.Same(other.Product, selector.SelectedProduct);
        Assert.Equal(1, productChanged);
        Assert.Equal(1, pathChanged);

        selector.SetBgmSourcePath(data.BgmSourcePath, true); // both products match the file: the first one

        Assert.Same(data.Product, selector.SelectedProduct);
        Assert.Equal(2, productChanged);
        // Matching also records the path as the product's installed BGM file.
        Assert.Equal(data.BgmSourcePath, data.Product.InstalledBgmSourcePath);
        // The path itself did not change, so no second path event is raised.
        Assert.Equal(1, pathChanged);
      }
    }
  }
}
