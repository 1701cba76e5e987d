/*
 * Handles keyboard, mouse and tooltip input on the tvFolders tree, the filter and reminders side
 * panels, the reminders grid, the placement of notifyBox and the folder tree's context menu. Arrow
 * keys pass through to the tree and other keys are swallowed; Return or Space while
 * tvFolderKeyboardTimer runs commits the pending keyboard selection by calling
 * OnFoldersAfterSelect directly. Hover tooltips rely on MouseOverNode, tvFolderMouseOverPoint and
 * nodeToolTipTimer, which the mouse handlers set and the tick handler reads; while dragging, the
 * same tick scrolls the tree. The two side panels exclude each other, and each visibility change
 * re-runs LayoutNotifyBox and moves focus to the first rendered item. Reminder rows are keyed by
 * the Dataid in grid cell 4, and file items are looked up under AllItemsLock.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Linq;
using System.Text;
using CyteNo.UserControls;
using App;
using Microsoft.WindowsAPICodePack.Shell;
using System.ComponentModel;
using System.Data.Entity;
using Shell32;
using EPocalipse.IFilter;
using System.Threading;
using System.Threading.Tasks;

namespace CyteNo
{
    public sealed partial class MainWindow : Form
    {
        /// <summary>
        /// Stops the timer, clears keyboard-navigation mode, suppresses the key press and calls
        /// OnFoldersAfterSelect with a ByKeyboard event for the selected node, passing the timer as
        /// sender.
        /// </summary>
        private void OnFolderKeyDown(System.Object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Only the four arrow keys stay unhandled so the tree can move its selection; every
            // other key, including Return and Space, is marked handled so the TreeView does not
            // act on it.
            e.Handled = !(e.KeyCode == Keys.Up | e.KeyCode == Keys.Down | e.KeyCode == Keys.Left | e.KeyCode == Keys.Right);

            if (e.KeyCode == Keys.Return | e.KeyCode == Keys.Space)
            {
                // A running timer means a keyboard selection is still waiting to settle; if it is
                // not running, Return and Space do nothing beyond being marked handled.
                if (tvFolderKeyboardTimer.Enabled)
                {
                    tvFolderKeyboardTimer.Stop();
                    tvFoldersKeyboardNavigation = false;
                    e.SuppressKeyPress = true;
                    TreeViewEventArgs ex = new TreeViewEventArgs(tvFolders.SelectedNode, TreeViewAction.ByKeyboard);
                    OnFoldersAfterSelect(tvFolderKeyboardTimer, ex);
                }
            }
        }

        private void OnFolderKeyUp(System.Object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Uses the same filter as OnFolderKeyDown, so key-up events for non-arrow keys are
            // also marked handled.
            e.Handled = !(e.KeyCode == Keys.Up | e.KeyCode == Keys.Down | e.KeyCode == Keys.Left | e.KeyCode == Keys.Right);
        }

        private void OnFolderKeyPress(System.Object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            // Characters above 31, past the ASCII control range, are marked handled; control
            // characters such as Return (13) or Backspace (8) are not.
            e.Handled = e.KeyChar > 31;
        }

        private void OnFolderMouseMove(System.Object sender, System.Windows.Forms.MouseEventArgs e)
        {
            TreeNode node = tvFolders.GetNodeAt(e.Location);
            if (node != null)
            {
                // Resets the hovered node to the tree's background and its OriginalForeColor;
                // every node reached here must be a HistoryTreeNode, or the cast throws.
                node.BackColor = tvFolders.BackColor;
                node.ForeColor = ((HistoryTreeNode)node).OriginalForeColor;
            }
            if (MouseOverNode != node)
            {
                // A different node under the pointer first hides the current tooltip.
                MainToolTip.Hide(tvFolders);
                if (node != null)
                {
                    // The hover timer restarts only when the pointer is farther than the system
                    // hover size from the last recorded point on either axis. With a 4×4 hover
                    // size and a last point of (100, 50), moving to (103, 56) exceeds it on Y (6 >
                    // 4) and restarts the timer; moving to (103, 52) does not.
                    if (Math.Abs(tvFolderMouseOverPoint.X - e.X) > SystemInformation.MouseHoverSize.Width | Math.Abs(tvFolderMouseOverPoint.Y - e.Y) > SystemInformation.MouseHoverSize.Height)
                    {
                        MouseOverNode = node;
                        tvFolderMouseOverPoint = new Point(e.X, e.Y);
                        nodeToolTipTimer.Stop();
                        nodeToolTipTimer.Start();
                    }
                }
            }
            else if (node == null)
            {
                // Only reached when node and MouseOverNode are both null, meaning the pointer is
                // over empty tree area; the recorded point becomes the base for the next distance
                // check.
                nodeToolTipTimer.Stop();
                tvFolderMouseOverPoint = new Point(e.X, e.Y);
                MouseOverNode = node;
            }
        }

        internal void OnItemsMouseLeave(object sender, EventArgs e)
        {
            // Resets the hovered-item index to -1 when the pointer leaves the items area.
            Commns.ItemsC.MouseOverControlIndex = -1;
        }

        private void OnFolderMouseLeave(System.Object sender, System.EventArgs e)
        {
            nodeToolTipTimer.Stop();
            // The point is set outside the client area, so a pointer re-entering at an edge
            // normally passes the hover-size check at once.
            tvFolderMouseOverPoint = new Point(-50, -50);
            MouseOverNode = null;
        }

        private void OnToolTipTimerTick(System.Object sender, System.EventArgs e)
        {
            // Stopping the timer makes each tick one-shot; a tooltip appears at most once per
            // restart from OnFolderMouseMove.
            nodeToolTipTimer.Stop();

            // The node is looked up again from the current pointer position, and a tooltip shows
            // only if it is still the MouseOverNode recorded when the timer started.
            Point p = tvFolders.PointToClient(Control.MousePosition);
            TreeNode node = tvFolders.GetNodeAt(p);
            if (!tvFoldersDragging)
            {
                if ((node != null) && (node == MouseOverNode))
                {
                    // A node qualifies when its descriptor and that descriptor's inner Collection
                    // are non-null, or when it has its own ToolTipText, which takes precedence.
                    // The tooltip shows for 2000 ms, offset right by the cursor width, and any
                    // exception while building or showing it is dropped.
                    if ((((HistoryTreeNode)node).Collection != null && ((HistoryTreeNode)node).Collection.Collection != null) | (node.ToolTipText != null && node.ToolTipText.Length > 0))
                    {
                        try
                        {
                            string tooltipText;
                            if (node.ToolTipText == null || node.ToolTipText.Length == 0)
                                tooltipText = Commns.GetCollectionTooltip(((HistoryTreeNode)node).Collection);
                            else
                                tooltipText = node.ToolTipText;
                            MainToolTip.Show(tooltipText, tvFolders, new Point(p.X + Cursor.Current.Size.Width, p.Y), 2000);
                        }
                        catch { }
                    }
                }
            }
            else
            {
                // While dragging, the tick scrolls instead. The root ancestor of the top visible
                // node is found; if the pointer is on TopNode, the view moves back one root,
                // otherwise forward one, clamped to the first and last root. With roots A, B, C
                // and TopNode inside B (i = 1), pointing at TopNode sets TopNode to A; pointing
                // elsewhere sets it to C.
                TreeNode topRoot = tvFolders.TopNode;
                while (topRoot.Parent != null) topRoot = topRoot.Parent;
                int i = tvFolders.Nodes.IndexOf(topRoot);
                if (node == tvFolders.TopNode)
                {
                    if (i > 0)
                        tvFolders.TopNode = tvFolders.Nodes[i -= 1];
                }
                else
                {
                    if (i < tvFolders.Nodes.Count - 1)
                        tvFolders.TopNode = tvFolders.Nodes[i += 1];
                }
            }
        }

        private void OnFolderSelectionSettled(System.Object sender, System.EventArgs e)
        {
            // Keyboard-navigation mode is cleared when the selection settles, unless
            // tvFolderAfterSelectStart is set or Commns is not yet initialized.
            if (!tvFolderAfterSelectStart && Commns.isInitialized)
                tvFoldersKeyboardNavigation = false;
        }

        internal void RestoreSelectedFolder()
        {
            // Puts back the SelectedNode field when the tree has lost its selection;
            // OnFolderContextMenuClosed calls this.
            if (tvFolders.SelectedNode is null)
                tvFolders.SelectedNode = SelectedNode;
        }

        private void OnSelectAllClick(System.Object sender, System.EventArgs e)
        {
            // Passes true when some active items are unselected or there are none at all. With 10
            // active and 3 selected it passes true; with 10 active and 10 selected it passes
            // false.
            Handlers.SelectAll(Commns.ItemsC.ActiveItems.Count > Commns.ItemsC.Selected.Count | Commns.ItemsC.ActiveItems.Count == 0);
        }

        private void ToggleFilterPanel(object sender, EventArgs e)
        {
            // Showing one panel hides the other. BringToFront puts the panel above its siblings,
            // and focus moves into it when it opens.
            if (RemindersPanel.Visible)
                RemindersPanel.Hide();
            if (!FilterPanel.Visible)
            {
                FilterPanel.BringToFront();
                FilterPanel.Show();
                FilterPanel.Focus();
            }
            else
                FilterPanel.Hide();
        }

        private void OnToggleRemindersClick(object sender, EventArgs e)
        {
            ToggleRemindersPanel();
        }

        private void ToggleRemindersPanel()
        {
            // Same pattern as ToggleFilterPanel, with the two panels swapped.
            if (FilterPanel.Visible)
                FilterPanel.Hide();
            if (!RemindersPanel.Visible)
            {
                RemindersPanel.BringToFront();
                RemindersPanel.Show();
                RemindersPanel.Focus();
            }
            else
                RemindersPanel.Hide();
        }

        private void HideFilterPanelOnLostFocus(object sender, EventArgs e)
        {
            // The panel stays open while any of its direct child controls has focus; nested
            // controls are not checked.
            if (!FilterPanel.Controls.Cast<Control>().Any(control => control.Focused))
                FilterPanel.Hide();
        }

        private void HideRemindersPanelOnLostFocus(object sender, EventArgs e)
        {
            // skipRemindersHide is raised by ShowReminderLocation while postponing. Otherwise the
            // panel hides only if no direct child of it or of reminderButtonsFlowLayoutPanel is
            // focused.
            if (!skipRemindersHide)
                if (!RemindersPanel.Controls.Cast<Control>().Any(control => control.Focused))
                    if (!reminderButtonsFlowLayoutPanel.Controls.Cast<Control>().Any(control => control.Focused))
                        RemindersPanel.Hide();
        }

        private void OnFilterPanelVisibleChanged(object sender, EventArgs e)
        {
            // The notify box is laid out first because its x position depends on which side panel
            // is visible.
            LayoutNotifyBox();
            if (!FilterPanel.Visible)
            {
                // When the panel closes and ActiveItems is non-empty, focus goes to Rendered[0].
                if (Commns.ItemsC.ActiveItems.Count > 0)
                {
                    Commns.ItemsC.Rendered[0].Focus();
                }
            }
        }

        private void OnRemindersPanelVisibleChanged(object sender, EventArgs e)
        {
            if (RemindersPanel.Visible)
            {
                // The panel is placed at Panel2's top-right corner each time it appears, so it
                // follows the current width.
                RemindersPanel.Location = new Point(mainContainer.Panel2.Width - RemindersPanel.Width, 0);
            }
            LayoutNotifyBox();
            if (!RemindersPanel.Visible)
            {
                if (Commns.ItemsC.ActiveItems.Count > 0)
                {
                    Commns.ItemsC.Rendered[0].Focus();
                }
            }
        }

        private void SelectReminderRows(object sender, EventArgs e)
        {
            // An empty grid is left untouched.
            if (remindersDataGridView.Rows.Count > 0)
            {
                if (remindersDataGridView.SelectedCells.Count == 0)
                {
                    // With no cell selected the first row becomes selected; otherwise the
                    // selection is widened to the whole row holding the current cell. Mono
                    // empties the selection for a moment while it moves the current cell, so the
                    // first row is taken only when there is no current cell.
                    if (remindersDataGridView.CurrentCell == null)
                        remindersDataGridView.Rows[0].Selected = true;
                }
                else
                {
                    // A row is selected exactly when it holds the current cell, so a single-cell
                    // selection widens to its row and all other rows are deselected.
                    foreach (DataGridViewRow row in remindersDataGridView.Rows)
                        row.Selected = row.Cells.Contains(remindersDataGridView.CurrentCell);
                }
            }
        }

        private void OpenSelectedReminderItem(object sender, EventArgs e)
        {
            try
            {
                // First throws when nothing matches, and the catch drops that along with any
                // opening failure. A directory opens as the new current collection, a file goes to
                // Commns.OpenItem, and a path that is neither is ignored.
                var result = Commns.ItemsC.Reminders.First(MatchesSelectedReminder);
                if (Directory.Exists(result.ItemPath))
                    NewCurrentCollection(new CollectionDescriptor(result.ItemPath), false, false, false);
                else
                {
                    if (File.Exists(result.ItemPath))
                        Commns.OpenItem(result.ItemPath);
                }
            }
            catch { }
        }

        private void OnHideRemindersClick(object sender, EventArgs e)
        {
            RemindersPanel.Hide();
        }

        private void DismissSelectedReminder(object sender, EventArgs e)
        {
            // First throws if no reminder matches, and nothing here catches it.
            DismissReminder(Commns.ItemsC.Reminders.First(IsSelectedReminderRow));
        }

        private void DismissAllReminders(object sender, EventArgs e)
        {
            RemindersPanel.Hide();
            reminderToolStripButton.Visible = false;
            // Rows are walked from last to first, and each reminder is matched on the data row
            // (item path and tag) in the row's hidden cell.
            for (var i = remindersDataGridView.Rows.Count - 1; i >= 0; i -= 1)
                DismissReminder(Commns.ItemsC.Reminders.First(p => p.Dataid == (long)remindersDataGridView.Rows[i].Cells[4].Value));
        }

        private void ShowReminderLocation(object sender, EventArgs e)
        {
            // The flag is held for the PostponeReminders call so that focus moving away does not
            // hide the panel through HideRemindersPanelOnLostFocus.
            skipRemindersHide = true;
            LogEntry reminder = Commns.ItemsC.Reminders.First(IsReminderSelected);
            // The postpone UI is positioned 500 pixels left of the filter panel's top-left screen
            // corner.
            Point p2 = FilterPanel.PointToScreen(new Point(0, 0));
            Commns.PostponeReminders(new List<LogEntry>() { reminder }, new Point(p2.X - 500, p2.Y));
            skipRemindersHide = false;
        }

        private void DismissReminder(LogEntry reminder)
        {
            ItemListView.FileItem item;
            bool lockTaken = false;
            object itemsLock = null;
            try
            {
                // This Monitor.Enter form, with lockTaken checked in finally, releases
                // AllItemsLock only if it was acquired. Only the lookup runs under the lock, and
                // the path is compared with an ordinal, case-sensitive Equals.
                Monitor.Enter(itemsLock = Commns.ItemsC.AllItemsLock, ref lockTaken);
                item = Commns.ItemsC.AllItems.FirstOrDefault(p => p.File.FullName.Equals(reminder.ItemPath));
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(itemsLock);
            }
            if (item == null)
                item = Commns.CreateFileItem(reminder.ItemPath);
            item.RemoveTag(reminder.Tagid);
        }

        internal void RemoveReminderRow(LogEntry reminder)
        {
            // A row is matched on its data row, item path and tag together, since one item can
            // hold several reminder tags.
            var rmd = remindersDataGridView.Rows.Cast<DataGridViewRow>().First(p => (long)p.Cells[4].Value == reminder.Dataid);
            // First throws when no row carries this Dataid. Removing the last row also hides the
            // toolbar button and the panel.
            remindersDataGridView.Rows.Remove(rmd);
            if (remindersDataGridView.Rows.Count == 0)
            {
                reminderToolStripButton.Visible = false;
                RemindersPanel.Hide();
            }

            bool lockTaken = false;
            object itemsLock = null;
            try
            {
                // ReminderOn is cleared under the lock, and a path missing from AllItems is
                // skipped. The reminder leaves the Reminders list only after the grid and the flag
                // are updated.
                Monitor.Enter(itemsLock = Commns.ItemsC.AllItemsLock, ref lockTaken);
                var item = Commns.ItemsC.AllItems.FirstOrDefault(p => p.File.FullName.Equals(reminder.ItemPath));
                if (item != null)
                    item.ReminderOn = false;
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(itemsLock);
            }

            Commns.ItemsC.Reminders.Remove(reminder);
        }

        internal void LayoutNotifyBox()
        {
            // extra is the distance from notifyBox's left edge to Panel2's right edge: 390 scaled
            // pixels plus the scrollbar width, plus the visible side panel's width and a scaled
            // 5-pixel gap. The filter panel takes precedence over the reminders panel.
            int extra = (int)(390d * Commns.DpiXratio) + ItemsScrollBar.Width;
            if (FilterPanel.Visible)
                extra += FilterPanel.Width + (int)(5d * Commns.DpiXratio);
            else
            {
                if (RemindersPanel.Visible)
                    extra += RemindersPanel.Width + (int)(5d * Commns.DpiXratio);
            }

            // The box stays large when EnforceLarge is set, or when notifications are not set to
            // minimize and 300 more scaled pixels still fit. At ratio 1.0 with a 17-pixel
            // scrollbar and no panel, extra is 407; in a 1000-wide Panel2, 707 < 1000 keeps it
            // large at x = 593.
            if (notifyBox.EnforceLarge || (!CyteNo.Properties.Settings.Default.MinimizeNotifications & extra + (int)(300d * Commns.DpiXratio) < mainContainer.Panel2.Width))
                notifyBox.Minimized = false;
            else
            {
                notifyBox.Minimized = true;
                // Minimizing shrinks the offset by 390 scaled minus 90 pixels. In a 600-wide
                // Panel2, 407 becomes 107 and x = 493.
                extra -= (int)(390d * Commns.DpiXratio) - 90;
            }

            notifyBox.Location = new Point(mainContainer.Panel2.Width - extra, (int)(10d * Commns.DpiYratio));
        }

        private void OnFolderContextMenuOpening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // During keyboard navigation, the pending selection is cancelled and the selected node
            // becomes the right-clicked node the menu works on.
            if (tvFoldersKeyboardNavigation == true)
            {
                tvFolderKeyboardTimer.Stop();
                if (tvFolders.SelectedNode is HistoryTreeNode)
                    rightClickedTVNodePermanent = rightClickedTVNode = (HistoryTreeNode)tvFolders.SelectedNode;
            }

            MainToolTip.Hide(tvFolders);
            // For the recycle-bin node, a Shell COM object is created from the CLSID string
            // returned by Localizer.GetString(229) to count items in the namespace from
            // GetString(302). Any failure leaves the entry enabled with its plain label, and
            // finally releases whichever objects were created.
            if (rightClickedTVNodePermanent == recycleTreeNode)
            {
                emptyRecycleBinToolStripMenuItemTV.Visible = true;
                propertiesToolStripMenuItem.Visible = true;
                pasteToolStripMenuItemTV.Visible = false;
                editToolStripMenuItem.Visible = false;
                removeToolStripMenuItemTV.Visible = false;
                downToolStripMenuItem.Visible = false;
                upToolStripMenuItem.Visible = false;

                Shell recycleLoc = null;
                Folder recycleFolder = null;
                try
                {
                    recycleLoc = (Shell)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid(Localizer.GetString(229))));
                    recycleFolder = recycleLoc.NameSpace(Localizer.GetString(302));
                    int count = recycleFolder.Items().Count;
                    if (count > 0)
                    {
                        emptyRecycleBinToolStripMenuItemTV.Enabled = true;
                        emptyRecycleBinToolStripMenuItemTV.Text = UiStrings.EmptyRecycleBin + " (" + count + " items)";
                    }
                    else
                    {
                        emptyRecycleBinToolStripMenuItemTV.Enabled = false;
                        emptyRecycleBinToolStripMenuItemTV.Text = UiStrings.EmptyRecycleBin;
                    }
                }
                catch
                {
                    emptyRecycleBinToolStripMenuItemTV.Enabled = true;
                    emptyRecycleBinToolStripMenuItemTV.Text = UiStrings.EmptyRecycleBin;
                }
                finally
                {
                    Commns.ReleaseComObject(recycleLoc, recycleFolder, null);
                }
            }
            else
            {
                emptyRecycleBinToolStripMenuItemTV.Visible = false;
                // By De Morgan, Edit shows for DefaultEditableNode or PinnedNode nodes, for the
                // currently selected node, or for a Tag node.
                editToolStripMenuItem.Visible = !(rightClickedTVNodePermanent.Type != FolderNodeKind.DefaultEditableNode & rightClickedTVNodePermanent.Type != FolderNodeKind.PinnedNode & rightClickedTVNodePermanent != tvFolders.SelectedNode) | rightClickedTVNodePermanent.Type == FolderNodeKind.Tag;
                // Properties shows only for children of disksTreeNode other than networkTreeNode.
                propertiesToolStripMenuItem.Visible = (rightClickedTVNodePermanent.Parent == disksTreeNode && rightClickedTVNodePermanent != networkTreeNode);
                // & binds tighter than |, and ?: binds loosest, so the whole | chain is the
                // condition. For pinned, History or Subcollection nodes, or Tag nodes outside
                // templatesCollection, Remove shows only when the parent has more than one child.
                removeToolStripMenuItemTV.Visible = rightClickedTVNodePermanent.Type == FolderNodeKind.PinnedNode | rightClickedTVNode.Type == FolderNodeKind.History | rightClickedTVNode.Type == FolderNodeKind.Subcollection | rightClickedTVNode.Type == FolderNodeKind.Tag & rightClickedTVNode.Collection != templatesCollection ? rightClickedTVNode.Parent.Nodes.Count > 1 : false;
                // Paste shows when the collection has entries; Handlers.CanPasteInto decides
                // whether it is enabled.
                pasteToolStripMenuItemTV.Visible = rightClickedTVNode.Collection.Collection.Count > 0;
                pasteToolStripMenuItemTV.Enabled = Handlers.CanPasteInto(rightClickedTVNodePermanent.Collection.DefaultPath);
                downToolStripMenuItem.Visible = upToolStripMenuItem.Visible = rightClickedTVNodePermanent.Type == FolderNodeKind.PinnedNode | rightClickedTVNode.Type == FolderNodeKind.Tag & rightClickedTVNode.Collection != templatesCollection;
                // Under tagsTreeNode, index 1 is the floor: a tag at index 1 gets 1 > 1, false, so
                // Up is disabled, while one at index 2 can move up. Down is disabled at the last
                // index.
                upToolStripMenuItem.Enabled = rightClickedTVNodePermanent.Parent != null && rightClickedTVNodePermanent.Parent.Nodes.IndexOf(rightClickedTVNodePermanent) > (rightClickedTVNodePermanent.Parent == tagsTreeNode ? 1 : 0);
                downToolStripMenuItem.Enabled = rightClickedTVNodePermanent.Parent != null && rightClickedTVNodePermanent.Parent.Nodes.IndexOf(rightClickedTVNodePermanent) < rightClickedTVNodePermanent.Parent.Nodes.Count - 1;
            }
        }

        private void OnFolderContextMenuClosed(System.Object sender, System.EventArgs e)
        {
            RestoreSelectedFolder();
        }

        private void OnMoveUpClick(System.Object sender, System.EventArgs e)
        {
            MoveNodeByOffset(-1);
        }

        private void OnMoveDownClick(System.Object sender, System.EventArgs e)
        {
            MoveNodeByOffset(1);
        }

        private void OnPasteInFolderWindowClick(object sender, EventArgs e)
        {
            string path;
            // The target is the collection's DefaultPath when it has entries; otherwise it is the
            // string from Localizer.GetString(302).
            if (rightClickedTVNodePermanent.Collection.Collection.Count > 0)
                path = rightClickedTVNodePermanent.Collection.DefaultPath;
            else
                path = Localizer.GetString(302);
            // The form lookup or creation is queued on the window's UI thread, whose message
            // loop the form's handle needs; the paste itself is marshalled onto that form's
            // thread with Invoke.
            BeginInvoke(new Action(() =>
        {
            // An existing folder window for the path is reused, otherwise a new FrmMain is
            // created. Invoke blocks until PasteShellObJ finishes on that form's thread.
            FrmMain frmainForm = FindFolderWindow(path);
            if (frmainForm is null)
            {
                frmainForm = new FrmMain(path);
            }
            frmainForm.Invoke(new Action(() => frmainForm.Handlers.PasteShellObJ()));
        }));
        }
    }
}
