/*
 * Edits a sub item's text in a bordered TextBox made once per editor, starting from the current
 * text fully selected; both commit on Enter and leaving the control copy the text back into the
 * sub item before raising EditEnded.
 */
using System;
using System.Windows.Forms;

namespace Selraren.Windows.Forms {
  public class TextBoxListViewSubItemEditor : ListViewSubItemEditorBase {
    protected TextBox EditControl {
      get; private set;
    }

    public TextBoxListViewSubItemEditor(ListViewItem item, ListViewItem.ListViewSubItem subItem)
      : base(item, subItem)
    {
      EditControl = new TextBox();
      EditControl.BorderStyle = BorderStyle.FixedSingle;
    }

    protected override Control BeginEdit()
    {
      EditControl.Text = SubItem.Text;
      EditControl.SelectAll();

      return EditControl;
    }

    protected override void OnEditLeave(EventArgs e)
    {
      SubItem.Text = EditControl.Text;

      base.OnEditLeave(e);
    }

    protected override void OnEditEntered(EventArgs e)
    {
      SubItem.Text = EditControl.Text;

      base.OnEditEntered(e);
    }
  }
}
