/*
 * Lets the user pick a product from a drop-down and a BGM source file by typing a path or using a
 * file dialog. It raises SelectedProductChanged and BgmSourcePathChanged only when the value
 * differs from the last one reported, and lastSelectedProduct and lastBgmSourcePath hold those
 * last values. settingProducts silences selection events while SetProducts rebuilds the list.
 * SetBgmSourcePath can select the product matching a path before it sets the path itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using Selraren.Formats.Thbgm;
using Selraren.IO;

namespace Selraren.Windows.Forms.ThbgmPlayer {
  public class ProductSelector : UserControl {
    readonly FormattingDropDownList<ProductInfo> dropDownListProduct = new FormattingDropDownList<ProductInfo>();
    readonly TextBox textBoxBgmSourcePath = new TextBox();
    readonly Button buttonChangeBgmSourcePath = new Button();

    ProductInfo lastSelectedProduct = null;
    string lastBgmSourcePath = string.Empty;
    bool settingProducts = false;

    public event EventHandler SelectedProductChanged;
    public event EventHandler BgmSourcePathChanged;

    #region "accessors"
    public ProductInfo SelectedProduct {
      get { return dropDownListProduct.SelectedItem; }
      set {
        // an unknown product is appended so it can be selected; null is never added.
        if (value != null && !dropDownListProduct.Items.Contains(value))
          dropDownListProduct.Items.Add(value);

        dropDownListProduct.SelectedItem = value;
        CheckSelectedProductChanged(); // also when the combo box did not report it
      }
    }

    public string BgmSourcePath {
      get { return textBoxBgmSourcePath.Text; }
      set { textBoxBgmSourcePath.Text = value ?? string.Empty; }
    }
    #endregion

    public ProductSelector()
      : base()
    {
      var table = new TableLayoutPanel();

      table.Dock = DockStyle.Fill;
      table.ColumnCount = 3;
      table.RowCount = 1;
      // the drop-down gets a fixed 250 pixels, the path box takes the rest and the button its own
      // size.
      table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 250));
      table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
      table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));

      dropDownListProduct.Dock = DockStyle.Fill;
      dropDownListProduct.StringFormatter = product => product.Title;
      dropDownListProduct.SelectedIndexChanged += delegate { CheckSelectedProductChanged(); };

      textBoxBgmSourcePath.Dock = DockStyle.Fill;
      textBoxBgmSourcePath.TextChanged += delegate {
        // suppresses repeats, e.g. setting the same path again raises nothing.
        if (textBoxBgmSourcePath.Text == lastBgmSourcePath)
          return;

        lastBgmSourcePath = textBoxBgmSourcePath.Text;
        BgmSourcePathChanged?.Invoke(this, EventArgs.Empty);
      };

      buttonChangeBgmSourcePath.Text = Texts.GetText("ProductSelector_Browse");
      buttonChangeBgmSourcePath.AutoSize = true;
      buttonChangeBgmSourcePath.AutoSizeMode = AutoSizeMode.GrowAndShrink;
      buttonChangeBgmSourcePath.Click += delegate { ShowChangeBgmSourcePathDialog(); };

      table.Controls.Add(dropDownListProduct, 0, 0);
      table.Controls.Add(textBoxBgmSourcePath, 1, 0);
      table.Controls.Add(buttonChangeBgmSourcePath, 2, 0);

      Controls.Add(table);
      Size = new System.Drawing.Size(600, 30);
    }

    // keeps the selected product if it is among the new products, else selects the first one
    public void SetProducts(IEnumerable<ProductInfo> products)
    {
      var selected = SelectedProduct;
      var list = products.ToArray();

      settingProducts = true; // no events while the list is rebuilt

      try {
        dropDownListProduct.BeginUpdate();
        dropDownListProduct.Items.Clear();
        dropDownListProduct.Items.AddRange(list);
        dropDownListProduct.EndUpdate();
      }
      finally {
        settingProducts = false;
      }

      // lastSelectedProduct is left alone during the rebuild, so keeping the same product raises
      // no event, while a product missing from the new list is replaced by the first one, which
      // does raise it.
      SelectedProduct = list.Contains(selected) ? selected : list.FirstOrDefault();
    }

    public void SetBgmSourcePath(string path, bool selectMatchedProduct)
    {
      if (selectMatchedProduct) {
        // the product is chosen before the path is set, so SelectedProductChanged comes before
        // BgmSourcePathChanged.
        var product = ProductInfo.FindMatchedProduct(path, dropDownListProduct.Items.Cast<ProductInfo>());

        if (product != null)
          SelectedProduct = product;
      }

      BgmSourcePath = path;
    }

    public void ShowChangeBgmSourcePathDialog()
    {
      using (var dialog = new OpenFileDialog()) {
        var filters = new List<string[]>();
        var product = SelectedProduct;

        // the product's default file name, without its directory, is offered as the first filter,
        // ahead of all files.
        if (product != null && !string.IsNullOrEmpty(product.DefaultBgmSourcePath))
          filters.Add(new string[] {Texts.GetText("BgmSourceFile"), Path.GetFileName(product.DefaultBgmSourcePath)});

        filters.Add(new string[] {Texts.GetText("AllFiles"), "*.*"});

        dialog.Title = Texts.GetText("ProductSelector_SelectBgmSource_DialogTitle");
        dialog.Filter = FileDialogFilter.CreateFilterString(filters);
        dialog.RestoreDirectory = true;

        // the dialog starts in the folder of the current path only when that file exists.
        if (File.Exists(BgmSourcePath)) {
          dialog.InitialDirectory = Path.GetDirectoryName(Path.GetFullPath(BgmSourcePath));
          dialog.FileName = Path.GetFileName(BgmSourcePath);
        }

        if (dialog.ShowDialog(this) == DialogResult.OK)
          SetBgmSourcePath(dialog.FileName, true);
      }
    }

    public void FocusBgmSourcePath()
    {
      textBoxBgmSourcePath.Focus();
      textBoxBgmSourcePath.SelectAll();
    }

    void CheckSelectedProductChanged()
    {
      var selected = SelectedProduct;

      // selection changes during SetProducts are ignored here and checked once afterwards through
      // the SelectedProduct setter.
      if (settingProducts || selected == lastSelectedProduct)
        return;

      lastSelectedProduct = selected;
      SelectedProductChanged?.Invoke(this, EventArgs.Empty);
    }
  }
}
