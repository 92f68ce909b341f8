/*
 * Base for the in-place sub item editors used by EditableListView: the list view gets the control
 * to show through InvokeBeginEdit, then calls InvokeEditEntered on commit or InvokeEditLeave on
 * focus loss. By default both hooks only raise EditEnded, which tells the owner to close the edit;
 * the text editor's overrides write the value first and then call the base.
 */
using System;
using System.Windows.Forms;

namespace Selraren.Windows.Forms {
  public abstract class ListViewSubItemEditorBase {
    protected ListViewItem Item {
      get; private set;
    }

    protected ListViewItem.ListViewSubItem SubItem {
      get; private set;
    }

    // notify the owner list view that the edit has ended
    internal event EventHandler EditEnded;

    protected ListViewSubItemEditorBase(ListViewItem item, ListViewItem.ListViewSubItem subItem)
    {
      if (item == null)
        throw new ArgumentNullException("item");
      if (subItem == null)
        throw new ArgumentNullException("subItem");

      Item = item;
      SubItem = subItem;
    }

    protected abstract Control BeginEdit();

    protected virtual void OnEditLeave(EventArgs e)
    {
      EditEnded?.Invoke(this, e);
    }

    protected virtual void OnEditEntered(EventArgs e)
    {
      EditEnded?.Invoke(this, e);
    }

    internal Control InvokeBeginEdit()
    {
      return BeginEdit();
    }

    internal void InvokeEditLeave()
    {
      OnEditLeave(EventArgs.Empty);
    }

    internal void InvokeEditEntered()
    {
      OnEditEntered(EventArgs.Empty);
    }
  }
}
