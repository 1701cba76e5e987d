/*
 * Handles the main window's toolbar buttons, the items context menu (in two copies), the location
 * bar, the splitter, the focus highlight of item tiles and the new-document templates menu. Most
 * handlers either refresh menu state just before a menu opens or change the current collection and
 * then queue a filter refresh on Commns.ItemsC. Sort and look-through changes copy the current
 * collection into a CollectionDescriptor, reset its scroll position and focus, and swap it in with
 * ReplaceCollection. The location bar shares the locationBarProgramaticallyChanged flag with code
 * elsewhere, and the handler resets it at the end of every change that gets past its early checks.
 */
namespace CyteNo {
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;
    using System.Linq;
    using Microsoft.WindowsAPICodePack.Shell;
    using Properties;
    using System.Threading;
    using System.Drawing.Drawing2D;
    using App;

    public sealed partial class MainWindow : Form {
        #region Tools View supported events

        /* Applies a sort order to the current view */
        private void ApplySortOrder(object sender, SortTypes sortType, bool refresh = true, bool keepFocus = false) {
            // Only the sender is left checked, so the drop-down acts like a radio group even when
            // the chosen sort is already active.
            foreach (ToolStripItem tool in sortByToolStripDropDownMenu.Items) {
                var menuItem = tool as ToolStripMenuItem;
                if (menuItem != null) {
                    menuItem.Checked = tool == sender;
                }
            }
            // Choosing the active sort again stops here, after the checkmarks are updated but
            // before any reload.
            if (sortType == CurrentCollection.SortType) {
                return;
            }
            // The copy gets the new sort, is scrolled back to the top and has no focused item, so
            // the re-sorted view starts from its first entry.
            var descriptor = new CollectionDescriptor(CurrentCollection);
            descriptor.SortType = sortType;
            descriptor.FirstVisibleControl = 0;
            descriptor.Focused = "";
            ReplaceCollection(CurrentCollection, descriptor);
            CurrentCollection.SortType = sortType;

            // Section starts were computed for the old order, so every item's start is reset
            // before the view is rebuilt.
            Commns.ItemsC.AllItems.ForEach(ResetSectionStart);
            if (refresh) {
                // Clear the selection first so no selection from the old order carries into the
                // re-sorted view.
                Handlers.SelectAll(false);
                // The first argument is true when the collection has entries or is the recycle
                // type, and false for an empty normal collection.
                Commns.ItemsC.QueueFilterRefresh(CurrentCollection.Collection.Count > 0 || CurrentCollection.Type == CollectionType.Recycle, true, true, keepFocus, true);
            }
        }
        private void LookThroughFoldersClick(object sender, EventArgs e) {
            var descriptor = new CollectionDescriptor(CurrentCollection);
            // The checkmark mirrors LookingThrough, as set when the menu opens, so the new value
            // is its inverse.
            descriptor.LookingThrough = !((ToolStripMenuItem)sender).Checked;
            descriptor.FirstVisibleControl = 0;
            descriptor.Focused = "";
            ReplaceCollection(CurrentCollection, descriptor);

            NewCurrentCollection(descriptor, true, false, false);
        }

        /* Select all event */
        private void SelectOrDeselectAllClick(object sender, EventArgs e) {
            // The item's text was set to Select All or Deselect All by the menu-opening handlers,
            // so comparing it tells which action the user saw.
            Handlers.SelectAll(((ToolStripMenuItem)sender).Text == UiStrings.SelectAll);
        }
        /* Items context menu strip item */
        private void ItemsMenuOpening(object sender, System.ComponentModel.CancelEventArgs e) {
            if (CurrentCollection == null) {
                return;
            }
            editFoldersInCurrentViewToolStripMenuItem.Enabled = CurrentCollection.Type == CollectionType.Normal;
            // Pinning is offered only for normal collections other than Desk, Archive, bookmarks
            // and templates.
            pinToSidebarToolStripMenuItem.Enabled = CurrentCollection != Desk && CurrentCollection != Archive
                && CurrentCollection != bookmarksCollection && CurrentCollection != templatesCollection
                && CurrentCollection.Type == CollectionType.Normal;

            // A disabled pin item is shown as checked, and so is an enabled one whose collection
            // is already among the sidebar nodes.
            pinToSidebarToolStripMenuItem.Checked = !pinToSidebarToolStripMenuItem.Enabled || Commns.ItemsC.SidebarNodes.Exists(n => n == CurrentCollection);

            // When every active item is already selected, the same menu item becomes Deselect All;
            // SelectOrDeselectAllClick decides what to do by comparing the item's text.
            if (Commns.ItemsC.ActiveItems.Count == Commns.ItemsC.Selected.Count) {
                selectAllToolStripMenuItem.Text = UiStrings.DeselectAll;
            } else {
                selectAllToolStripMenuItem.Text = UiStrings.SelectAll;
            }
            selectAllToolStripMenuItem.Enabled = Commns.ItemsC.AllItems.Count > 0;
            // Paste appears when this menu has no owner item, i.e. it is shown as a context menu,
            // or when the commands toolbar is hidden.
            pasteToolStripMenuItem.Visible = itemsToolStripDropdownMenu.OwnerItem == null || !commandsToolbar.Visible;

            // Paste also needs a non-empty collection and a default path that
            // Handlers.CanPasteInto accepts.
            pasteToolStripMenuItem.Enabled = CurrentCollection.Collection.Count > 0 && Handlers.CanPasteInto(CurrentCollection.DefaultPath);
            lookThroughFoldersToolStripMenuItem.Enabled = CurrentCollection.Type == CollectionType.Normal;
            lookThroughFoldersToolStripMenuItem.Checked = CurrentCollection.LookingThrough;
        }
        // Same thing, but for the second instance of this context menu
        private void ItemsMenuOpeningSecondary(object sender, System.ComponentModel.CancelEventArgs e) {
            if (CurrentCollection == null) {
                return;
            }
            // Unlike the primary menu, folder editing is also disabled here for the bookmarks and
            // templates collections.
            editFoldersInCurrentViewToolStripMenuItem1.Enabled = CurrentCollection.Type == CollectionType.Normal && CurrentCollection != bookmarksCollection
                && CurrentCollection != templatesCollection;
            pinToSidebarToolStripMenuItem1.Enabled = CurrentCollection != Desk && CurrentCollection != Archive
                && CurrentCollection != bookmarksCollection && CurrentCollection != templatesCollection
                && CurrentCollection.Type == CollectionType.Normal;

            pinToSidebarToolStripMenuItem1.Checked = !pinToSidebarToolStripMenuItem1.Enabled || Commns.ItemsC.SidebarNodes.Exists(n => n == CurrentCollection);

            if (Commns.ItemsC.ActiveItems.Count == Commns.ItemsC.Selected.Count) {
                selectAllToolStripMenuItem1.Text = UiStrings.DeselectAll;
            } else {
                selectAllToolStripMenuItem1.Text = UiStrings.SelectAll;
            }
            selectAllToolStripMenuItem1.Enabled = Commns.ItemsC.AllItems.Count > 0;

            pasteToolStripMenuItem1.Enabled = CurrentCollection.Collection.Count > 0 && Handlers.CanPasteInto(CurrentCollection.DefaultPath);
            lookThroughFoldersToolStripMenuItem1.Enabled = CurrentCollection.Type == CollectionType.Normal;
            lookThroughFoldersToolStripMenuItem1.Checked = CurrentCollection.LookingThrough;
        }

        #endregion
        /// <summary>
        /// True when focus is anywhere inside the items panel, not only on the panel itself.
        /// </summary>
        public bool itemsFocused() {
            return mainContainer.Panel2.ContainsFocus;
        }
        #region focus
        /* Focus repaint related */
        private void RestartFocusRedrawTimer(object sender, EventArgs e) {
            // Stopping before starting restarts the full interval, so a burst of focus events ends
            // in a single tick.
            focusRedrawTimer.Stop();
            focusRedrawTimer.Start();
        }
        private void FocusRedrawTimerTick(object sender, EventArgs e) {
            // Stopped so the timer fires once per restart instead of repeating.
            focusRedrawTimer.Stop();
            RefreshItemFocusHighlight();
        }
        internal void RefreshItemFocusHighlight() {
            if (Commns.ItemsC == null) {
                return;
            }
            // Without focus, tiles painted with the hover color go back to the control color; with
            // focus, plain tiles get the hover color, so the two states swap.
            if (!mainContainer.Panel2.ContainsFocus) {
                foreach (ItemTile lb in Commns.ItemsC.Rendered.FindAll(j => j.BackColor == Commns.MouseOverColor).ToArray()) {
                    lb.BackColor = SystemColors.Control;
                }
            } else {
                notifyBox.RestartTimers();
                foreach (ItemTile lb in Commns.ItemsC.Rendered.FindAll(j => j.BackColor == SystemColors.Control).ToArray()) {
                    lb.BackColor = Commns.MouseOverColor;
                }
            }
            if (Commns.ItemsC.Focused != null) {
                if (Commns.ItemsC.KeyboardNavigation) {
                    // During keyboard navigation the whole tile area, taken from the first
                    // rendered tile, is redrawn; otherwise only a strip 3 pixels wide and one item
                    // tall.
                    Commns.ItemsC.Focused.RaiseRedraw(Commns.ItemsC.Rendered[0].ClientRectangle);
                } else {
                    Commns.ItemsC.Focused.RaiseRedraw(new Rectangle(0, 0, 3, Commns.ItemHeight));
                }
            }
        }
        #endregion
        #region Filetypes

        /* ToolBar supported events */

        /* Undo button event */
        private void UndoMenuOpening(object sender, EventArgs e) {
            // Undo is available only while an undo delegate is stored, and then its caption comes
            // from Handlers.UndoText.
            undoToolStripMenuItem.Enabled = Handlers.UndoDelegate != null;
            if (undoToolStripMenuItem.Enabled) {
                undoToolStripMenuItem.Text = Handlers.UndoText;
            } else {
                undoToolStripMenuItem.Text = UiStrings.Undo;
            }
        }
        private void UndoClick(object sender, EventArgs e) {
            PerformUndo();
        }
        private void PerformUndo() {
            // The delegate is cleared after running, so each stored undo can be performed once.
            Handlers.UndoDelegate();
            Handlers.UndoDelegate = null;
            // Also removes the notifications of type 100 from the notification box.
            notifyBox.RemoveByType(100);
        }

        /* Tags dialog event */
        private void TagsClick(object sender, EventArgs e) {
            var tags = new TagsForm();
            tags.ShowDialog();
            // A form shown with ShowDialog is not disposed when it closes, so it is disposed here.
            tags.Dispose();
        }

        /* Visible toolbars context menu */
        private void ToolbarMouseClick(object sender, MouseEventArgs e) {
            if (e.Button != MouseButtons.Right) {
                return;
            }

            // The X range spans the back and forward buttons after the new-document button; with a
            // width of 40, right margin 2, and 24-pixel arrows with 2-pixel margins, right-clicks
            // from 40 to 98 open the history menu.
            if (e.X >= MTNewDocument.Width && e.X <= MTNewDocument.Width + MTNewDocument.Margin.Right +
                tsBack.Width + tsBack.Margin.Right + tsBack.Margin.Left + tsForward.Width + tsForward.Margin.Right + tsForward.Margin.Left) {
                historyContextMenuStrip.Show(new Point(Control.MousePosition.X, Control.MousePosition.Y));
            } else {
                visibleToolbarsContextMenu.Show(new Point(Control.MousePosition.X, Control.MousePosition.Y));
            }
        }

        /* Location bar event */
        private void LocationBarTextChanged(object sender, EventArgs e) {
            // User typing while the window is active but the bar is not focused moves focus to the
            // bar.
            if (ContainsFocus && !locationBarToolStrip.Focused && !locationBarProgramaticallyChanged && locationBarToolStrip.Text.Length > 0) {
                locationBarToolStrip.Focus();
            }
            // Empty text with no active filter needs no work; only the flag is reset.
            if (locationBarToolStrip.Text.Length == 0 && (Commns.ItemsC == null || Commns.ItemsC.FilterString.Length == 0)) {
                locationBarProgramaticallyChanged = false;
                return;
            }
            if (!locationBarProgramaticallyChanged && Commns.ItemsC != null) {
                // Text holding a path separator, a two-character drive such as "C:", or exactly
                // "%%" is read as a path and not as a filter, so any filter still active is cleared
                // once and the items refreshed.
                if (locationBarToolStrip.Text.Contains(Constants.backSlash)
                    || (locationBarToolStrip.Text.Length == 2 && locationBarToolStrip.Text.EndsWith(":", StringComparison.Ordinal))
                    || String.Equals("%%", locationBarToolStrip.Text, StringComparison.Ordinal)) {
                    if (Commns.ItemsC.FilterString.Length != 0) {
                        Commns.ItemsC.FilterString = "";
                        Commns.ItemsC.QueueFilterRefresh(false, false, true, false, true);
                    }
                } else {
                    // Any other user text is a filter; the default placeholder text is never
                    // stored as one.
                    var prevFilter = Commns.ItemsC.FilterString;
                    if (Commns.ItemsC != null && !String.Equals(UiStrings.DefaultLocationbarText, locationBarToolStrip.Text, StringComparison.Ordinal)) {
                        Commns.ItemsC.FilterString = locationBarToolStrip.Text;
                    }
                    // The first argument is true when the new filter extends the old one ignoring
                    // case, e.g. "rep" to "Repo", and false after deleting a character;
                    // FileSelectedByEnter is passed once and then cleared.
                    Commns.ItemsC.QueueFilterRefresh(Commns.ItemsC.FilterString.StartsWith(prevFilter, StringComparison.OrdinalIgnoreCase), FileSelectedByEnter, false, false, true);
                    FileSelectedByEnter = false;
                }
            }

            // The placeholder text hides both the go and clear buttons.
            if (locationBarToolStrip.Text == UiStrings.DefaultLocationbarText) {
                clearButton.Visible = goButton.Visible = false;
            } else if (goButton.Visible != locationBarToolStrip.Text.Contains(Constants.backSlash)
                || (locationBarToolStrip.Text.Length == 2 && locationBarToolStrip.Text.EndsWith(":", StringComparison.Ordinal))
                || clearButton.Visible != locationBarToolStrip.Text.Length > 0) {

                // The two messages to the toolbar handle bracket the button and size changes, and
                // the invalidate afterwards repaints the toolbar and its children.
                Commns.SendMessage(mainToolbar.Handle, 0x0B, false, 0);
                // Go shows for text with a path separator or a two-character drive; clear shows
                // for any text.
                goButton.Visible = locationBarToolStrip.Text.Contains(Constants.backSlash) || (locationBarToolStrip.Text.Length == 2 && locationBarToolStrip.Text.EndsWith(":", StringComparison.Ordinal));
                clearButton.Visible = locationBarToolStrip.Text.Length > 0;
                ClearPlaceholderStyle();
                ResizeLocationBar();
                Commns.SendMessage(mainToolbar.Handle, 0x0B, true, 0);
                mainToolbar.Invalidate(true);
            }

            // Reset here so that only the single change flagged by other code is treated as
            // programmatic.
            locationBarProgramaticallyChanged = false;
        }

        private void ItemsScrollBarVisibleChanged(object sender, EventArgs e) {
            // The scrollbar appearing or disappearing changes the width available, so the items
            // are laid out again.
            LayoutItems(true);
            if (!ItemsScrollBar.Visible) {
                // With no scrollbar all items fit, so the stored scroll position goes back to the
                // first item.
                CurrentCollection.FirstVisibleControl = 0;
            }
        }

        /* Main window event handlers */
        private void MainSplitterMoved(object sender, SplitterEventArgs e) {
            // Splitter moves made before initialization finishes are not saved.
            if (!Commns.isInitialized) {
                return;
            }
            // The position is stored divided by the DPI ratio, so a distance of 300 at a ratio of
            // 1.5 is saved as 200.
            if (Settings.Default.SplitterPosition != (int)(mainContainer.SplitterDistance / Commns.DpiXratio)) {
                // Calls made with null event args leave the setting as it is; only real splitter
                // events save it and restart the save timer.
                if (e != null) {
                    Settings.Default.SplitterPosition = (int)(mainContainer.SplitterDistance / Commns.DpiXratio);
                    Commns.RestartPropertiesSaveTimer();
                }
            }
        }

        private void ItemsPanelMouseUp(object sender, MouseEventArgs e) {
            // Set focus to first available item
            if (Commns.ItemsC.ActiveItems.Count > 0) {
                // Clicking the panel background focuses the first rendered tile when there are
                // active items.
                Commns.ItemsC.Rendered[0].Focus();
            }
        }

        /* Edit collection event */
        private void EditCollectionClick(object sender, EventArgs e) {
            ShowEditCollectionDialog(CurrentCollection);
        }

        /* New document templates menu */
        internal void AddNewDocumentMenuItem(string path) {
            var templatesMenu = (ToolStripMenuItem)MTNewDocument.DropDownItems[0];
            // Inserting at Count - 3 keeps the last three entries of the templates menu at its
            // end.
            templatesMenu.DropDownItems.Insert(templatesMenu.DropDownItems.Count - 3, CreateNewDocumentItem(path));
        }
        private ToolStripItem CreateNewDocumentItem(string path) {
            var item = new SystemImageMenuItem();
            // The path is also the item's Name, which lets RemoveNewDocumentMenuItem locate it
            // with Find.
            item.Tag = item.Name = path;
            item.Image = ImageResources.RAM;
            item.Text = Path.GetFileNameWithoutExtension(path);
            item.SystemImageIndex = IconsCollection.GetIconIndex((string)item.Tag, false);
            item.MouseUp += ShellTemplate_ClickMiddle;
            item.Click += ShellTemplate_Click;
            return item;
        }
        internal void RemoveNewDocumentMenuItem(string path) {
            try {
                var templatesMenu = (ToolStripMenuItem)newDocumentToolStripDropDownMenu.Items[0];
                // Searching starts only when the menu holds more than three entries, i.e. more
                // than its fixed trailing ones.
                if (templatesMenu.DropDownItems.Count > 3) {
                    // Any exception from the lookup or removal is caught and ignored, leaving the
                    // menu as it was.
                    ToolStripItem item = templatesMenu.DropDownItems.Find(path, false)[0];
                    if (item != null) {
                        templatesMenu.DropDownItems.Remove(item);
                        item.Dispose();
                    }
                }
            } catch {
            }
        }

        internal void RenameItemPathAsync(string oldPath, string path, bool isFolder = false) {
            var change = new PathChangeArgs();
            change.oldpath = oldPath;
            change.path = path;
            change.dirChange = isFolder;
            change.owner = this;
            // The recent menu is updated on the calling thread; the rest of the rename runs on a
            // new below-normal priority thread, and this method returns without waiting for it.
            UpdateRecentMenuItem(change.oldpath, change.path);
            new Thread(change.Run) { Priority = ThreadPriority.BelowNormal }.Start();
        }

        /* Get selected file ext */
        private void FileTypeItemClick(object sender, EventArgs e) {
            // Picking an unchecked type clears the list box selection and every other type check,
            // then filters by the extension stored in the item's Tag.
            if (!((ToolStripMenuItem)sender).Checked) {
                fileTypesListBox.SelectedIndex = -1;
                ClearFileTypeFilter();

                ((ToolStripMenuItem)sender).Checked = true;
                CurrentCollection.ActiveExtension = ((ToolStripMenuItem)sender).Tag.ToString();

                Commns.ItemsC.QueueFilterRefresh(false, true, false, true, true);
            } else {
                ((ToolStripMenuItem)sender).Checked = false;
                // Unchecking the active type puts the list box back on its first entry and clears
                // the extension filter.
                fileTypesListBox.SelectedIndex = 0;
                CurrentCollection.ActiveExtension = "";
            }
            // The button caption is updated on both paths so it matches the active extension.
            UpdateFileTypesButtonText();
        }
        private void ClearFileTypeFilter() {
            if (CurrentCollection.ActiveExtension.Length > 0) {
                // Checks are cleared only when an extension is active; the extension is emptied
                // either way.
                for (int z = 0; z < fileTypeContextMenuStrip.Items.Count; z++) {
                    ((ToolStripMenuItem)fileTypeContextMenuStrip.Items[z]).Checked = false;
                }
            }
            CurrentCollection.ActiveExtension = "";
        }
        #endregion
    }
}
