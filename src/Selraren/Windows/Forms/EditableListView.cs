/*
 * A ListView in which subclasses can make sub items editable in place: a double-click or F2 asks
 * CreateSubItemEditor for an editor, and its control is laid over the sub item. At most one edit
 * is open at a time, and starting another first commits the current one through EnterEdit. Enter
 * commits, while Escape and column resizing cancel, and leaving the control calls the editor's
 * leave hook. Every path ends in EndEdit, which unhooks the handlers, removes and disposes the
 * control, and gives focus back to the list if the control had it.
 */
using System;
using System.Windows.Forms;

namespace Selraren.Windows.Forms {
  public class EditableListView : ListView {
    /// <summary>
    /// editor and editControl are set together in BeginEdit and cleared together in EndEdit; a
    /// non-null editor means an edit is open.
    /// </summary>
    ListViewSubItemEditorBase editor;
    Control editControl;
    /// <summary>
    /// Sub item index of the last mouse press, where the F2 search starts.
    /// </summary>
    int lastClickedSubItemIndex = 0;

    // returns null if the sub item is not editable
    protected virtual ListViewSubItemEditorBase CreateSubItemEditor(ListViewItem item, ListViewItem.ListViewSubItem subItem)
    {
      return null;
    }

    #region "editing"
    bool BeginEdit(ListViewItem item, int subItemIndex)
    {
      // Commits any open edit before the checks, so even a failed attempt closes the previous
      // editor.
      EnterEdit();

      if (item == null || subItemIndex < 0 || item.SubItems.Count <= subItemIndex)
        return false;

      var subItem = item.SubItems[subItemIndex];
      var newEditor = CreateSubItemEditor(item, subItem);

      if (newEditor == null)
        return false;

      var control = newEditor.InvokeBeginEdit();

      // A null control from the editor leaves no edit open.
      if (control == null)
        return false;

      var bounds = subItem.Bounds;

      if (subItemIndex == 0 && 0 < Columns.Count)
        bounds.Width = Columns[0].Width; // the first sub item's bounds covers whole the row

      editor = newEditor;
      editControl = control;

      editor.EditEnded += Editor_EditEnded;
      control.PreviewKeyDown += EditControl_PreviewKeyDown;
      control.KeyDown += EditControl_KeyDown;
      control.Leave += EditControl_Leave;

      // The control is added as a child of the list view so that it sits over the cell.
      control.Bounds = bounds;
      Controls.Add(control);
      control.BringToFront();
      control.Focus();

      return true;
    }

    /// <summary>
    /// Closes the edit without calling the editor's enter or leave hooks, so nothing is written
    /// back to the sub item.
    /// </summary>
    public void CancelEdit()
    {
      EndEdit();
    }

    public void EnterEdit()
    {
      // Editor_EditEnded may already run EndEdit here; the following call then returns at once
      // because editor is null.
      if (editor != null)
        editor.InvokeEditEntered(); // editor raises EditEnded

      EndEdit();
    }

    void EndEdit()
    {
      if (editor == null)
        return;

      var control = editControl;

      editor.EditEnded -= Editor_EditEnded;
      control.PreviewKeyDown -= EditControl_PreviewKeyDown;
      control.KeyDown -= EditControl_KeyDown;
      control.Leave -= EditControl_Leave;

      editor = null;
      editControl = null;

      // This is checked before removal so that the list view takes focus back only when the edit
      // control held it.
      var hadFocus = control.ContainsFocus;

      Controls.Remove(control);
      control.Dispose(); // each edit makes its own control

      if (hadFocus)
        Focus();
    }

    void Editor_EditEnded(object sender, EventArgs e)
    {
      // Ignores EditEnded from an editor that is no longer the current one.
      if (sender == editor)
        EndEdit();
    }

    void EditControl_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
    {
      // Marking Enter and Escape as input keys lets them reach KeyDown instead of being handled as
      // dialog keys.
      if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Escape)
        e.IsInputKey = true;
    }

    void EditControl_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.KeyCode == Keys.Enter)
        EnterEdit();
      else if (e.KeyCode == Keys.Escape)
        CancelEdit();
      else
        return;

      // SuppressKeyPress keeps the key from also producing a KeyPress in the edit control.
      e.Handled = true;
      e.SuppressKeyPress = true;
    }

    void EditControl_Leave(object sender, EventArgs e)
    {
      // The editor decides in its leave hook what happens to the value; EndEdit then runs whether
      // or not it raised EditEnded.
      if (editor != null)
        editor.InvokeEditLeave();

      EndEdit();
    }
    #endregion

    #region "user input"
    protected override void OnMouseDown(MouseEventArgs e)
    {
      var hit = HitTest(e.Location);

      // A press outside any sub item keeps the previous index.
      if (hit.Item != null && hit.SubItem != null)
        lastClickedSubItemIndex = hit.Item.SubItems.IndexOf(hit.SubItem);

      base.OnMouseDown(e);
    }

    protected override void OnMouseDoubleClick(MouseEventArgs e)
    {
      base.OnMouseDoubleClick(e);

      var hit = HitTest(e.Location);

      if (hit.Item != null && hit.SubItem != null)
        BeginEdit(hit.Item, hit.Item.SubItems.IndexOf(hit.SubItem));
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
      // Skipped when LabelEdit is on, so F2 keeps the built-in label editing.
      if (e.KeyCode == Keys.F2 && !LabelEdit && 0 < SelectedItems.Count) {
        // edit the last clicked sub item, or the next editable one
        var item = SelectedItems[0];

        for (int i = 0; i < item.SubItems.Count; i++) {
          // Wraps around: with 4 sub items and last index 2 it tries 2, 3, 0 and 1, stopping at
          // the first one that starts an edit.
          if (BeginEdit(item, (lastClickedSubItemIndex + i) % item.SubItems.Count)) {
            e.Handled = true;
            return;
          }
        }
      }

      base.OnKeyDown(e);
    }

    protected override void OnColumnWidthChanged(ColumnWidthChangedEventArgs e)
    {
      // The control's bounds were fixed in BeginEdit and would no longer match the column.
      CancelEdit();

      base.OnColumnWidthChanged(e);
    }
    #endregion
  }
}
