/*
 * Handles the main window's folder tree, its context menus and a few view commands: tree
 * selection, expand and collapse bookkeeping saved to settings, file drag and drop onto tree
 * nodes, sorting, refresh, paste and exit. A tree selection does not load a collection at once.
 * OnFoldersAfterSelect restarts a click timer, or a keyboard timer while navigating by keys, and
 * the tick handlers then call NewCurrentCollection. Collapse, expand and select handlers share
 * selectedCollapsedNode, selectedCollapsedNode2 and selectedHiddenNode, so collapsing an ancestor
 * of the selection swallows the selection events that follow and restores the selection when that
 * ancestor is expanded again. The drag handlers share filenames, LastNodeOver, LastNodeOverTime,
 * PreviousSelectedNode and tvFoldersDragging from enter to drop or leave.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace CyteNo
{
    public sealed partial class MainWindow : Form
    {
        /// <summary>
        /// Typing while the window holds focus, but the location bar does not, starts a new
        /// location entry with that character. This needs a key char above 37, an item list, no
        /// rename in progress and a current history on the selected tab.
        /// </summary>
        void OnWindowKeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar > 37)
                if (!locationBarToolStrip.Focused)
                    if (Commns.ItemsC != null)
                        if (Commns.ItemsC.Renamed == null)
                            if (SelectedTab.CurrentHistory != null)
                                if (this.ContainsFocus)
                                {
                                    // The whole text is replaced, not appended to, and the caret
                                    // goes after the single typed character so further typing
                                    // continues from there.
                                    locationBarToolStrip.Text = e.KeyChar.ToString();
                                    locationBarToolStrip.SelectionStart = 1;
                                }
        }
        void RestoreOnLeftClick(object sender, MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                Activate(); //if there is other .net form codes which change the parent  for this form, active function does not work right at the first time
                // A minimized window returns to the state saved in previousWindowState, not always
                // to Normal.
                if (WindowState == FormWindowState.Minimized)
                    WindowState = previousWindowState;
            }
        }
        void OnBrowseNetworkMenuOpened(object sender, EventArgs e)
        {
            MainToolTip.Hide(tvFolders); //with this code, if you hover your mouse onto a node and a context menu puped up, the mouse leaves out the context menu and goes to explorer window, the tooltip does not hide. but the mouse came back to explorer the tooltip come's again

            // The auto collapse option shows only when the menu was opened on the disks node.
            autoCollapseToolStripMenuItem.Visible = rightClickedTVNodePermanent == disksTreeNode;
        }
        void OnAutoCollapseToggled(object sender, EventArgs e)
        {
            // A checked menu item means auto collapse, so the saved expanded setting is its
            // inverse.
            Properties.Settings.Default.DisksExpanded = !autoCollapseToolStripMenuItem.Checked;
            if (Properties.Settings.Default.DisksExpanded)
                disksTreeNode.Expand();
            else
            {
                // Walks up from the selected node. If the disks node is one of its ancestors,
                // collapsing would hide the selection, so the disks node stays expanded. For
                // example, a selected drive under the disks node keeps it open.
                TreeNode node = tvFolders.SelectedNode; bool hasToStayExpanded = false;
                while (node != null && node.Parent != null)
                {
                    node = node.Parent;
                    if (node == disksTreeNode)
                    {
                        hasToStayExpanded = true;
                        break;
                    }
                }
                if (!hasToStayExpanded)
                    disksTreeNode.Collapse();
            }
            // The setting is written later through the shared save timer, not at once.
            Commns.RestartPropertiesSaveTimer();
        }
        /// <summary>
        /// If the folder dialog is cancelled, the tree selection returns to the node that was
        /// selected before.
        /// </summary>
        void ResetSelectionAfterFolderDialog(object sender, EventArgs e)
        {
            if (!PromptForCollectionFolder())
                tvFolders.SelectedNode = PreviousSelectedNode;
        }
        /// <summary>
        /// On OK, builds a Normal collection whose only entry and default path are the chosen
        /// folder, names it by FolderFriendlyName and makes it current. Returns whether OK was
        /// pressed, and disposes the dialog either way.
        /// </summary>
        bool PromptForCollectionFolder()
        {
            FolderBrowserDialog fbd = new FolderBrowserDialog();
            fbd.ShowNewFolderButton = false;
            fbd.Description = App.UiStrings.SelectFolderOpen;
            if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                CollectionDescriptor cd = new CollectionDescriptor();
                cd.Type = CollectionType.Normal;
                cd.Collection = new List<DirInfo>() { new DirInfo(fbd.SelectedPath, true) };
                cd.DefaultPath = fbd.SelectedPath;
                cd.Name = Commns.FolderFriendlyName(fbd.SelectedPath);
                NewCurrentCollection(cd, false, false, false);
                fbd.Dispose();
                return true;
            }
            fbd.Dispose();
            return false;
        }
        void OnFoldersBeforeCollapse(object sender, TreeViewCancelEventArgs e)
        {
            // Collapse events before Commns.isInitialized change no flags and save no state.
            if (!Commns.isInitialized)
                return;
            TreeNode node = tvFolders.SelectedNode;
            // Checks every ancestor of the selected node up to the root. A match means this
            // collapse hides the selection, so the selection is remembered for
            // OnFoldersAfterExpand and the next selection events are flagged for
            // OnFoldersBeforeSelect to cancel.
            while (node != null)
            {
                node = node.Parent;
                if (e.Node == node)
                {
                    selectedCollapsedNode = true;
                    selectedHiddenNode = tvFolders.SelectedNode;
                }
            }
            nodeToolTipTimer.Stop();
            MainToolTip.Hide(tvFolders);
            SaveNodeExpandedState(false, e.Node);
        }
        void OnFoldersAfterCollapse(object sender, TreeViewEventArgs e)
        {
            // The selection is cleared only when the collapse hid it. The flags set above make
            // OnFoldersBeforeSelect cancel the selection events that follow.
            if (selectedCollapsedNode)
                tvFolders.SelectedNode = null;
        }
        void OnFoldersBeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            // The first expand request for the disks node is cancelled and replaced by ExpandAll,
            // which opens every descendant. While ExpandAll runs, disksNodeExpanded is true, so a
            // BeforeExpand raised for the disks node passes through instead of looping.
            if (e.Node == disksTreeNode)
                if (!disksNodeExpanded)
                {
                    disksNodeExpanded = true;
                    e.Cancel = true;
                    disksTreeNode.ExpandAll();
                }
            nodeToolTipTimer.Stop();
            try
            {   //strange sometimes here we have error.anyway we do not need to have an error,so we need to have try/catch
                MainToolTip.Hide(tvFolders);
            }
            catch { }
            // Expanded state is saved even when the request was cancelled for ExpandAll. The flag
            // is then reset so the next user expand of the disks node again expands everything.
            SaveNodeExpandedState(true, e.Node);
            disksNodeExpanded = false;
        }
        void OnFoldersAfterExpand(object sender, TreeViewEventArgs e)
        {
            // A selection hidden by a collapse is restored only when the node just expanded is one
            // of its ancestors. After that, the pending node is cleared.
            if (selectedHiddenNode != null)
            {
                TreeNode node = selectedHiddenNode;
                while (node != null)
                {
                    node = node.Parent;
                    if (e.Node == node)
                    {
                        tvFolders.SelectedNode = selectedHiddenNode;
                        selectedHiddenNode = null;
                    }
                }
            }
        }
        /// <summary>
        /// Only the pinned, history, suggested and tags section nodes map to settings. For any
        /// other node nothing is stored, but the save timer is still restarted.
        /// </summary>
        void SaveNodeExpandedState(bool expanded, TreeNode node)
        {
            if (!Commns.isInitialized)
                return;
            if (node == pinnedTreeNode)
                Properties.Settings.Default.PinnedExpanded = expanded;
            else if (node == tabbedHistoryTreeNode)
                Properties.Settings.Default.HistoryExpanded = expanded;
            else if (node == contextualFoldersTreeNode)
                Properties.Settings.Default.SuggestedTabsVisible = expanded;
            else if (node == tagsTreeNode)
                Properties.Settings.Default.TagsExpanded = expanded;
            Commns.RestartPropertiesSaveTimer();
        }
        void OnFoldersBeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            // After a collapse that hid the selection, the two flags swallow the next two selection
            // events, one each, before normal selection resumes.
            if (selectedCollapsedNode)
            {
                selectedCollapsedNode = false;
                selectedCollapsedNode2 = true;
                e.Cancel = true;
            }
            else if (selectedCollapsedNode2)
            {
                selectedCollapsedNode2 = false;
                e.Cancel = true;
            }
            else if (((HistoryTreeNode)e.Node).Type == App.FolderNodeKind.Container)
                if (!tvFoldersKeyboardNavigation)
                {
                    // With the mouse, container nodes toggle on a single click, done here by hand,
                    // and the selection is cancelled.
                    if (e.Node.IsExpanded)
                        e.Node.Collapse();
                    else
                        e.Node.Expand();
                    e.Cancel = true;

                    // Clicking the network container also opens the folder dialog, after its
                    // expand state has toggled.
                    if (e.Node == networkTreeNode)
                    {
                        PromptForCollectionFolder();
                    }
                }
        }
        /// <summary>
        /// Selections made by code, and any made before the window is shown, are ignored. Keyboard
        /// selections restart the keyboard timer, so fast arrow presses load only the last node.
        /// All other selections restart the click timer, and its tick loads the collection.
        /// </summary>
        void OnFoldersAfterSelect(object sender, TreeViewEventArgs e)
        {
            if (!isShown || (e.Action != TreeViewAction.ByKeyboard && e.Action != TreeViewAction.ByMouse))
                return;
            tvFolderAfterSelectStart = true;
            // This branch runs only when the keyboard timer replays the selection on an empty
            // network node while the window has focus. Cancelling the dialog moves the selection
            // back to tvFolderKeyboardStartNode.
            if (e.Node == networkTreeNode)
                if (networkTreeNode.Nodes.Count == 0)
                    if (sender == tvFolderKeyboardTimer)
                        if (this.ContainsFocus)
                            if (!PromptForCollectionFolder())
                                tvFolders.SelectedNode = tvFolderKeyboardStartNode;

            if (tvFoldersKeyboardNavigation)
                if (e.Action == TreeViewAction.ByKeyboard || sender == tvFolderKeyboardTimer)
                {
                    // Only a real key event re-arms the timer, so a call that comes from the timer
                    // does not schedule itself again.
                    if (sender != tvFolderKeyboardTimer)
                    {
                        tvFolderKeyboardTimer.Stop();
                        tvFolderKeyboardTimer.Start();
                    }
                    tvFolderAfterSelectStart = false;
                    return;
                }
            // Stop and start restarts the interval, so a second click inside it replaces the
            // first.
            tvFolderClickTimer.Stop();
            tvFolderClickTimer.Start();
        }
        /// <summary>
        /// Loads the selected node's collection. For a History node, the tab owning that node is
        /// selected first. isDifferentCollection is false for History nodes and otherwise compares
        /// references with CurrentCollection. After loading, a SubHistory node's parent is
        /// collapsed. PreviousSelectedNode remembers the node for the dialog cancel path, and the
        /// drag handlers reuse it for their hover highlight.
        /// </summary>
        void OnFolderClickTimerTick(object sender, EventArgs e)
        {
            tvFolderClickTimer.Stop();
            TreeNode selectedNode = tvFolders.SelectedNode;
            bool isSubHistory = tvFolders.SelectedNode is HistoryTreeNode && ((HistoryTreeNode)tvFolders.SelectedNode).Type == App.FolderNodeKind.SubHistory,
            isHistory = tvFolders.SelectedNode is HistoryTreeNode && ((HistoryTreeNode)tvFolders.SelectedNode).Type == App.FolderNodeKind.History,
            isDifferentCollection = !isHistory && tvFolders.SelectedNode is HistoryTreeNode && ((HistoryTreeNode)tvFolders.SelectedNode).Collection != CurrentCollection;

            if (isHistory)
                SelectedTab = Tabs.FirstOrDefault(c => c.TreeNode == (HistoryTreeNode)tvFolders.SelectedNode);

            NewCurrentCollection(((HistoryTreeNode)tvFolders.SelectedNode).Collection, isHistory, false, isDifferentCollection);
            if (isSubHistory)
                selectedNode.Parent.Collapse();
            PreviousSelectedNode = tvFolders.SelectedNode;
            tvFolderAfterSelectStart = false;
        }
        /// <summary>
        /// Runs when keyboard navigation pauses. For a node that is not a container, the keyboard
        /// flag is cleared before the replay, so OnFoldersAfterSelect takes the click timer path.
        /// The first rendered item view then gets focus if it is visible. The timer is disabled in
        /// every case, so each pause fires once.
        /// </summary>
        void OnFolderKeyboardTimerTick(object sender, EventArgs e)
        {
            if (((HistoryTreeNode)tvFolders.SelectedNode).Type != App.FolderNodeKind.Container)
            {
                TreeViewEventArgs arg = new TreeViewEventArgs(tvFolders.SelectedNode, TreeViewAction.ByKeyboard);
                tvFoldersKeyboardNavigation = false;
                OnFoldersAfterSelect(sender, arg);
                if (Commns.ItemsC.Rendered[0].Visible)
                    Commns.ItemsC.Rendered[0].Focus();
            }
            tvFolderKeyboardTimer.Enabled = false;
        }
        /// <summary>
        /// The first rendered item view gets focus when it is visible, and the right panel gets it
        /// otherwise. During keyboard navigation the tree keeps focus.
        /// </summary>
        void FocusActivePanel(object sender, EventArgs e)
        {
            if (!tvFoldersKeyboardNavigation)
                if (Commns.ItemsC != null)
                    if (Commns.ItemsC.Rendered[0].Visible)
                    {
                        Commns.ItemsC.Rendered[0].Focus();
                        return;
                    }
            if (!tvFoldersKeyboardNavigation)
                mainContainer.Panel2.Focus();
        }
        void OnFoldersDragEnter(object sender, DragEventArgs e)
        {
            // A drag with no file list gives an empty array, so the Length checks in
            // OnFoldersDragOver stay valid.
            filenames = (string[])e.Data.GetData(DataFormats.FileDrop) ?? new string[0];
            nodeToolTipTimer.Stop();
            // Moving is ruled out if any dragged path sits directly in a root. For example,
            // "C:\a.txt" has directory "C:\", which equals its root.
            Commns.ItemsC.isDragMovePossible = !filenames.Any(f => Path.GetDirectoryName(f) == Path.GetPathRoot(f));
        }
        void OnFoldersDragOver(object sender, DragEventArgs e)
        {
            Point pClient = tvFolders.PointToClient(new Point(e.X, e.Y));
            HistoryTreeNode node = (HistoryTreeNode)tvFolders.GetNodeAt(pClient);

            // Hovering over the same node with children for more than 750 ms expands it.
            // LastNodeOverTime resets only when the hovered node changes.
            if ((filenames.Length > 0 && (node != null && node == LastNodeOver) && node.Nodes.Count > 0) && (DateTime.Now - LastNodeOverTime).TotalMilliseconds > 750)
                node.Expand();

            if (node != null && node.Collection != null && filenames.Length > 0)
            {
                // Base effect: Control or the bookmarks node gives Copy, except that the recycle
                // node gives Move, and anything else gives Move. Child nodes of tags then force
                // Copy. Bookmarks and recycle keep the base effect. Other nodes ask Handlers
                // whether the drop is accepted and, if so, which effect applies, and otherwise get
                // None.
                if (System.Windows.Forms.Control.ModifierKeys == Keys.Control || node == bookmarksTreeNode)
                    if (node != recycleTreeNode)
                        e.Effect = DragDropEffects.Copy;
                    else
                        e.Effect = DragDropEffects.Move;
                else
                    e.Effect = DragDropEffects.Move;

                if (node.Parent == tagsTreeNode)
                    e.Effect = DragDropEffects.Copy;
                else if (node == bookmarksTreeNode || node == recycleTreeNode)
                { }
                else if (Handlers.CanAcceptDrop(node.Collection.DefaultPath, e.Data))
                    e.Effect = Handlers.GetDragEffect(Handlers.IsCopyOnlyDrop(filenames, node.Collection.DefaultPath), System.Windows.Forms.Control.ModifierKeys == Keys.Control, e.AllowedEffect);
                else
                    e.Effect = DragDropEffects.None;
            }
            else
                try
                {
                    // Over empty space, the drop is allowed as a copy only when files are dragged
                    // and every dragged file's folder still exists. Malformed paths that throw
                    // give None.
                    if (filenames.Length == 0 || filenames.Any(o => !Directory.Exists(Path.GetDirectoryName(o))))
                        e.Effect = DragDropEffects.None;
                    else
                        e.Effect = DragDropEffects.Copy;
                }
                catch
                {
                    e.Effect = DragDropEffects.None;
                }

            // Moves the hover highlight. The previous node gets the tree's back color unless it is
            // SystemColors.Window. The new node gets MouseOverColor only if it is not selected,
            // the drop is allowed and it is not HotTrack colored.
            if (PreviousSelectedNode != null && PreviousSelectedNode != node)
                if (PreviousSelectedNode.BackColor != SystemColors.Window)
                    PreviousSelectedNode.BackColor = tvFolders.BackColor;
            if (node != null)
                if (!node.IsSelected)
                    if (e.Effect != DragDropEffects.None)
                        if (node.BackColor != SystemColors.HotTrack)
                        {
                            node.BackColor = Commns.MouseOverColor;
                            PreviousSelectedNode = node;
                        }

            // Within one item height of the top or bottom edge, the tooltip timer restarts. It is
            // skipped only when still over the same node and the pointer has moved within the drag
            // size on X or on Y. With a 4 by 4 drag size, moving 10 px in X and 2 px in Y still
            // counts as not moved.
            if ((pClient.Y <= tvFolders.ItemHeight || pClient.Y >= tvFolders.Height - tvFolders.ItemHeight) && node != null)
            {
                if (tvFoldersDragging && node == LastNodeOver && (Math.Abs(pClient.X - tvFoldersDragPoint.X) <= SystemInformation.DragSize.Width || Math.Abs(pClient.Y - tvFoldersDragPoint.Y) <= SystemInformation.DragSize.Height))
                { }
                else
                {
                    tvFoldersDragging = true;
                    tvFoldersDragPoint = pClient;
                    nodeToolTipTimer.Stop();
                    nodeToolTipTimer.Start();
                }
            }
            else
            {
                tvFoldersDragging = false;
                nodeToolTipTimer.Stop();
            }
            if (node != LastNodeOver)
            {
                LastNodeOver = node;
                LastNodeOverTime = DateTime.Now;
            }
        }
        /// <summary>
        /// Clears the drag state and restores the highlighted node's colors. filenames is set again
        /// only by OnFoldersDragEnter.
        /// </summary>
        void OnFoldersDragLeave(object sender, EventArgs e)
        {
            tvFoldersDragging = false;
            nodeToolTipTimer.Stop();
            filenames = null;
            if (PreviousSelectedNode != null)
                if (PreviousSelectedNode.BackColor != SystemColors.Window)
                {
                    PreviousSelectedNode.BackColor = tvFolders.BackColor;
                    PreviousSelectedNode.ForeColor = ((HistoryTreeNode)PreviousSelectedNode).OriginalForeColor;
                }
        }
        void OnFoldersDragDrop(object sender, DragEventArgs e)
        {
            tvFoldersDragging = false;
            if (PreviousSelectedNode != null)
            {
                PreviousSelectedNode.ForeColor = ((HistoryTreeNode)PreviousSelectedNode).OriginalForeColor;
                PreviousSelectedNode.BackColor = tvFolders.BackColor;
            }

            string[] DragFiles = (string[])e.Data.GetData(DataFormats.FileDrop);
            HistoryTreeNode node = (HistoryTreeNode)tvFolders.GetNodeAt(tvFolders.PointToClient(new Point(e.X, e.Y)));
            // The drop node is stored as the right-clicked node so the drag and context menus act
            // on it.
            rightClickedTVNodePermanent = rightClickedTVNode = node;   //for context menu.

            // A right-button drag onto an ordinary node defers the action. The files and
            // destination are stored in dragMenu for OnMoveFilesClick or OnCopyFilesClick.
            if (Commns.ItemsC.DragButton == MouseButtons.Right)
                if (node != null && node != recycleTreeNode && node != bookmarksTreeNode)
                {
                    dragMenu.FilesToDrag = DragFiles;
                    dragMenu.Destination = node.Collection.DefaultPath;
                    dragMenu.Show(tvFolders, tvFolders.PointToClient(new Point(e.X, e.Y)));
                    return;
                }

            // Recycle deletes the paths. Bookmarks, or a child of tags, adds that node
            // collection's first tag to each file, using its listed item or a newly created one.
            // Any other node moves the files, or copies them when the effect is Copy.
            if (node == recycleTreeNode)
            {
                // Holding Shift changes only the first flag passed to DeletePathsAsync.
                if (System.Windows.Forms.Control.ModifierKeys == Keys.Shift)
                    Handlers.DeletePathsAsync(DragFiles, true, false, false);
                else
                    Handlers.DeletePathsAsync(DragFiles, false, false, false);
            }
            else if (node == bookmarksTreeNode || (node != null && node.Parent == tagsTreeNode))
            {
                foreach (var file in DragFiles)
                {
                    if (Commns.ItemsC.ActiveItems.Find(o => o.File.FullName == file) is App.ItemListView.FileItem activeItem)
                    { }
                    else
                        activeItem = Commns.CreateFileItem(file);
                    activeItem.AddTag(node.Collection.Tags[0]);
                }
            }
            else if (node != null)
                Handlers.MoveItems(e.Effect != DragDropEffects.Copy, node.Collection.DefaultPath, DragFiles);
            else
            {
                // A drop on empty space pins a collection built from the item view's current
                // selection and focused item, not from DragFiles. Then everything is deselected.
                // Any exception cancels this quietly.
                try
                {
                    // Dropped names become plain text, for example "a.txt" and "b.txt" join to
                    // "a.txt\r\nb.txt".
                    string extraInfo = string.Join("\r\n", (from o in DragFiles select Path.GetFileName(o)).ToArray());
                    CollectionDescriptor cd = new CollectionDescriptor(Commns.ItemsC.Selected.Select(c => new DirInfo(c.File.FullName, true)).ToList(), Commns.ItemsC.Focused.File.FullName, extraInfo, false, -1);

                    PinCollection(cd);
                    Handlers.SelectAll(false);
                }
                catch
                {

                }
            }

            // Dragged files that are listed share one WinkSync for their wink.
            App.WinkSync rd = new App.WinkSync();
            // Every dragged file that is listed shares the same WinkSync. Dragging is then cleared
            // whichever branch ran.
            foreach (var file in DragFiles)
                if (Commns.ItemsC.ActiveItems.Find(c => c.File.FullName == file) is App.ItemListView.FileItem activeItem)
                    activeItem.AttachWinkSync(false, rd);
            Commns.ItemsC.Dragging = null;
        }
        void OnFoldersNodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                // A right click remembers the node so the context menu acts on it.
                rightClickedTVNodePermanent = rightClickedTVNode = (HistoryTreeNode)e.Node;
            }
        }

        internal void OnMoveFilesClick(object sender, EventArgs e)
        {
            // Moves the files stored by the right-button drop, then clears them so a later click
            // cannot repeat the move.
            Handlers.MoveItems(true, dragMenu.Destination, dragMenu.FilesToDrag, false);
            dragMenu.FilesToDrag = null;
        }
        internal void OnCopyFilesClick(object sender, EventArgs e)
        {
            // Copies the files stored by the right-button drop, then clears them.
            Handlers.MoveItems(false, dragMenu.Destination, dragMenu.FilesToDrag, false);
            dragMenu.FilesToDrag = null;
        }
        void OnExitClick(object sender, EventArgs e)
        {
            Close();
        }
        void OnPasteIntoViewClick(object sender, EventArgs e)
        {
            Handlers.Paste(false, "");
        }
        void OnRefreshClick(object sender, EventArgs e)
        {
            // Rebuilds the layout, and clears the current collection's focus and selection before
            // the view is refreshed, so no item stays focused or selected.
            InitializeLayout();
            CurrentCollection.Focused = "";
            CurrentCollection.Selected.Clear();
            RefreshCollectionView(true);
        }
        void OnSortSmartClick(object sender, EventArgs e)
        {
            // Smart sort always passes true for both flags. The other sorts pass true as the third
            // argument only when switching from a different sort type. For example, clicking Name
            // while sorted by Name passes false, and clicking Size passes true.
            ApplySortOrder(sender, SortTypes.SmartSort, true, true);
        }
        void OnSortNameClick(object sender, EventArgs e)
        {
            ApplySortOrder(sender, SortTypes.Name, !(CurrentCollection.SortType == SortTypes.Name), false);
        }

        void OnSortDateModifiedClick(object sender, EventArgs e)
        {
            ApplySortOrder(sender, SortTypes.DateModified, !(CurrentCollection.SortType == SortTypes.DateModified), false);
        }
        void OnSortDateAccessedClick(object sender, EventArgs e)
        {
            ApplySortOrder(sender, SortTypes.DateAccessed, !(CurrentCollection.SortType == SortTypes.DateAccessed), false);
        }
        void OnSortSizeClick(object sender, EventArgs e)
        {
            ApplySortOrder(sender, SortTypes.Size, !(CurrentCollection.SortType == SortTypes.Size), false);
        }
    }
}
