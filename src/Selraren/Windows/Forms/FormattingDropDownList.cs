/*
 * A drop-down-only ComboBox that shows its items of type T through a caller-supplied function;
 * setting StringFormatter refreshes the items so their text is recomputed.
 */
using System;
using System.Windows.Forms;

namespace Selraren.Windows.Forms {
  public class FormattingDropDownList<T> : ComboBox {
    Func<T, string> stringFormatter;

    public Func<T, string> StringFormatter {
      get { return stringFormatter; }
      set {
        stringFormatter = value;
        RefreshItems();
      }
    }

    public new T SelectedItem {
      get {
        var item = base.SelectedItem;

        // An item that is not a T, or no selection, reads as default(T).
        return (item is T) ? (T)item : default(T);
      }
      set {
        base.SelectedItem = value;
      }
    }

    public FormattingDropDownList()
      : base()
    {
      DropDownStyle = ComboBoxStyle.DropDownList;
      FormattingEnabled = true;
    }

    protected override void OnFormat(ListControlConvertEventArgs e)
    {
      base.OnFormat(e);

      // Items of other types keep the text that the base formatting produced.
      if (stringFormatter != null && e.ListItem is T)
        e.Value = stringFormatter((T)e.ListItem);
    }
  }
}
