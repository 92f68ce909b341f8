using System.Windows.Forms;

namespace Selraren.Windows.Forms.ThbgmPlayer {
  public class TrackListViewColumnHeader : ColumnHeader {
    // the name of the value shown in this column, e.g. "Title" or "FadingStart"
    public string BindingValueName {
      get; private set;
    }

    public TrackListViewColumnHeader(string bindingValueName, string text, int width)
    {
      BindingValueName = bindingValueName;
      Text = text;
      Width = width;
    }
  }
}
