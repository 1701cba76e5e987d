using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using App;

namespace CyteNo
{
    public sealed partial class MainWindow
    {
        private const int WM_DEVICECHANGE = 0x219;
        private const int WM_DRAWCLIPBOARD = 0x308;
        private const int WM_CHANGECBCHAIN = 0x30D;
        /// <summary>
        /// The message the shell sends on media changes (registered with SHChangeNotifyRegister).
        /// </summary>
        private const int WM_SHNOTIFY = 0x401;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern IntPtr SetClipboardViewer(int hWndNewViewer);

        [DllImport("uxtheme.dll", CharSet = CharSet.Unicode)]
        private static extern int SetWindowTheme(IntPtr hWnd, string pszSubAppName, string pszSubIdList);

        [DllImport("shell32.dll")]
        private static extern int SHChangeNotifyRegister(IntPtr hwnd, ShellPathFormat fSources, ShellChangeEvents fEvents, int wMsg, int cEntries, ref ShellNotifyEntry pshcne);

        /// <summary>
        /// Empties the Recycle Bin (SHEmptyRecycleBin); a null path means the bins of all drives.
        /// </summary>
        [DllImport("shell32.dll", EntryPoint = "SHEmptyRecycleBinW", CharSet = CharSet.Unicode)]
        private static extern int SHEmptyRecycleBin(IntPtr owner, string path, ShellChangeFlags flags);

        internal CollectionDescriptor CurrentCollection;
        internal CollectionDescriptor PreviousCollection;

        internal HistoryTreeNode deskTreeNode, archiveTreeNode, bookmarksTreeNode, recycleTreeNode, disksTreeNode, networkTreeNode,
            pinnedTreeNode, tabbedHistoryTreeNode, OldHistoryTreeNode, contextualFoldersTreeNode, tagsTreeNode;
        internal HistoryTreeNode rightClickedTVNode, rightClickedTVNodePermanent;
        internal TreeNode PreviousSelectedNode;
        private TreeNode selectedHiddenNode, tvFolderKeyboardStartNode, MouseOverNode, LastNodeOver, SelectedNode;

        private TabDescriptor selectedTab;
        internal TabDescriptor HistoryCummulationTab;

        /// <summary>
        /// Areas of an item tile, set from the DPI and the tile width.
        /// </summary>
        internal Rectangle BookmarkRectangle, IconRectangle, FullIconRectangle, ClipRectangle, PreviewRectangle, PreviewRectangleSectionBreak,
            BeginningOfSectionRectangle, BeginningOfSectionTextRectangle, RamSign1Rectangle, RamSign2Rectangle, RamSign3Rectangle;
        internal int MaxTextBoxWidth;
        internal int MaxFrequency;
        internal DateTime MaxLastAccess;
        internal string RecentShortDateFormat, RecentTimeFormat;
        private string downloadPath;
        private int notifyid;

        internal bool IsNewTab;
        internal bool FileSelectedByEnter;
        private bool backForwardClickHovered, backToTab, forwardToTab, clickHandled, disksLoaded, disksNodeExpanded,
            fileTypesListBoxProgramaticallyChanged, isBackInsideTab, isLastCollectionFromBackForward, isLookingThroughDisabledProgramaticaly,
            isShown, isTabSelectedFromHistory, locationBarProgramaticallyChanged, refreshDesk, selectedCollapsedNode, selectedCollapsedNode2,
            showHiddenFilesCheckBoxProgramaticallyChanged, skipRemindersHide, tvFolderAfterSelectStart, tvFoldersDragging,
            tvFoldersKeyboardNavigation, updateFileTypesMenu;

        private Point tvFoldersDragPoint;
        private string[] filenames;
        private IntPtr nextClipboardViewer;
        private object dirWatchLocker = new object();
        private List<FileSystemWatcher> Watchers;
        private FormWindowState previousWindowState;
        private ToolStripItem newDocumentSender;
        private ToolStripItem LastShortcut;

        private EventHandler ClipboardChanged;
        private EventHandler<ArchiveEventArgs> DevicesChanged;

        /// <summary>
        /// The files and folders directly in the directories.
        /// </summary>
        private IEnumerable<FileSystemInfo> GetFilesInDirs(List<string> dirs)
        {
            return dirs.Where(Directory.Exists).SelectMany(dir => new DirectoryInfo(dir).EnumerateFileSystemInfos());
        }

        /// <summary>
        /// Runs, under dirWatchLocker, when an earlier view's watcher task has filled the watcher
        /// lists after RefreshCollectionView emptied them: those watchers are unhooked and
        /// disposed, so that only the ones ResetWatchers makes next for dirs and files stay.
        /// </summary>
        private void DisposeEarlierWatchers(List<string> dirs, IEnumerable<FileSystemInfo> files)
        {
            lock (watchersLocker)
            {
                foreach (FileSystemWatcher watcher in Watchers)
                {
                    watcher.Changed -= OnItemChanged;
                    watcher.Created -= OnItemCreated;
                    watcher.Deleted -= OnItemDeleted;
                    watcher.Renamed -= OnItemRenamed;
                    watcher.Dispose();
                }
                foreach (FileSystemWatcher watcher in DirWatchers)
                {
                    watcher.Deleted -= OnFolderChanged;
                    watcher.Dispose();
                }
                Watchers.Clear();
                DirWatchers.Clear();
            }
        }

        /// <summary>
        /// The first step at start (LoadHistoryAsync, on a worker task; the start passes 0): reads
        /// the tags, ordered by their index, into Commns.Tags, which the Desk (DefaultDesk) and the
        /// items' tags wait for; their counts follow in BuildTagTreeNodes. The Desk that
        /// OnWindowShown holds back while refreshDesk is set is then let through.
        /// </summary>
        private void LoadTags(int mode)
        {
            try
            {
                List<TagRecord> records;
                lock (Commns.EOCLocker)
                {
                    using (var eoc = new EntityObjectContext(Commns.EntityConnectionString))
                        records = eoc.tags.ToList();
                }
                lock (Commns.TagsLocker)
                {
                    Commns.Tags.Clear();
                    Commns.Tags.AddRange(records.Select(CreateTagEntry).OrderBy(GetTagIndex));
                }
            }
            finally
            {
                refreshDesk = false;
            }
        }

        /// <summary>
        /// Gives each tag in Commns.Tags its count of items (the data rows that link it to a file;
        /// the rows that InitializeDatabase seeds have none) and builds the TAGS nodes
        /// (LoadHistoryAsync, on a worker task). The first tag, the bookmark, has its own node
        /// (bookmarksTreeNode), so tag node i stands for Commns.Tags[i + 1] (MoveNodeByOffset).
        /// </summary>
        private HistoryTreeNode[] BuildTagTreeNodes()
        {
            Dictionary<long, int> counts;
            lock (Commns.EOCLocker)
            {
                using (var eoc = new EntityObjectContext(Commns.EntityConnectionString))
                    counts = eoc.data.Where(row => row.files != null).GroupBy(row => row.tagid).ToDictionary(group => group.Key, group => group.Count());
            }
            lock (Commns.TagsLocker)
            {
                for (int i = 0; i < Commns.Tags.Count; i++)
                {
                    int count;
                    counts.TryGetValue(Commns.Tags[i].Item1.id, out count);
                    Commns.Tags[i] = new Tuple<TagRecord, int>(Commns.Tags[i].Item1, count);
                }
                return Commns.Tags.Skip(1).Select(CreateTagNode).ToArray();
            }
        }

        /// <summary>
        /// Puts the tag nodes under tagsTreeNode, expanded as it was left (TagsExpanded), and lets
        /// the file menu list the tags (LoadHistoryAsync, on the UI thread).
        /// </summary>
        private void ApplyTagNodes(HistoryTreeNode[] nodes)
        {
            tvFolders.SuspendLayout();
            tagsTreeNode.Nodes.Clear();
            tagsTreeNode.Nodes.AddRange(nodes);
            if (Properties.Settings.Default.TagsExpanded)
            {
                // Expand moves the tree's TopNode, so it is put back as for pinned and history.
                TreeNode topNode = tvFolders.TopNode;
                tagsTreeNode.Expand();
                tvFolders.TopNode = topNode;
            }
            tvFolders.ResumeLayout();
            fileMenu.UpdateTagsInSideMenu(TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// The TAGS node of a tag: named by the tag's id (EditTagOrCollection finds the tag by it),
        /// its title with the item count, and a collection of the items that carry the tag. The
        /// template tag's node uses templatesCollection, which cannot be moved or removed.
        /// </summary>
        private HistoryTreeNode CreateTagTreeNode(Tuple<TagRecord, int> tag)
        {
            var node = new HistoryTreeNode();
            node.Name = tag.Item1.id.ToString();
            node.Text = TagNodeText(tag);
            node.Type = FolderNodeKind.Tag;
            node.ContextMenuStrip = cmsTvFolder;
            node.SelectedImageIndex = node.ImageIndex = 21;
            if (tag.Item1.id == 1)
                node.Collection = templatesCollection;
            else
                node.Collection = new CollectionDescriptor
                {
                    Type = CollectionType.Normal,
                    Tags = new List<long> { tag.Item1.id },
                    SortType = SortTypes.SmartSort,
                    Name = tag.Item1.title
                };
            return node;
        }

        private static string TagNodeText(Tuple<TagRecord, int> tag)
        {
            return tag.Item1.title + StringLookup.GetString(1532) + tag.Item2 + StringLookup.GetString(1537);
        }

        /// <summary>
        /// Deletes a tag: its links to items with their events and its row in the database, its
        /// entry in Commns.Tags, the tag on the loaded items and, when removeNode is set, its node.
        /// A view of the tag's items goes back to the Desk.
        /// </summary>
        private void RemoveTag(long tagId, bool removeNode)
        {
            try
            {
                lock (Commns.EOCLocker)
                {
                    using (var eoc = new EntityObjectContext(Commns.EntityConnectionString))
                    {
                        foreach (data row in eoc.data.Where(d => d.tagid == tagId).ToList())
                        {
                            foreach (CriticalTimes time in row.CriticalTimesEntries.ToList())
                                eoc.CriticalTimes.DeleteObject(time);
                            eoc.data.DeleteObject(row);
                        }
                        foreach (TagRecord record in eoc.tags.Where(t => t.id == tagId).ToList())
                            eoc.tags.DeleteObject(record);
                        eoc.SaveChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                Commns.ReportException(ex);
                return;
            }
            lock (Commns.TagsLocker)
                Commns.Tags.RemoveAll(tag => GetTagId(tag) == tagId);
            lock (Commns.ItemsC.AllItemsLock)
            {
                foreach (ItemListView.FileItem item in Commns.ItemsC.AllItems)
                    item.Tags.Remove(tagId);
            }
            if (removeNode)
                tagsTreeNode.Nodes.RemoveByKey(tagId.ToString());
            // The tags after it move up one place, and their index with them.
            SaveTagOrder();
            if (CurrentCollection.Tags.Contains(tagId))
                NewCurrentCollection(Desk, false, false, false);
            else
                mainContainer.Panel2.Invalidate(true);
        }

        /// <summary>
        /// Stores the order of Commns.Tags, which MoveNodeByOffset has changed along with the tag
        /// nodes, as the tags' index, in memory and in the database: a tag's index is its place in
        /// the list, as EditTags and SelectTags read it.
        /// </summary>
        private void SaveTagOrder()
        {
            Dictionary<long, long> order = new Dictionary<long, long>();
            lock (Commns.TagsLocker)
            {
                for (int i = 0; i < Commns.Tags.Count; i++)
                {
                    Commns.Tags[i].Item1.index = i;
                    order[GetTagKey(Commns.Tags[i])] = i;
                }
            }
            try
            {
                lock (Commns.EOCLocker)
                {
                    using (var eoc = new EntityObjectContext(Commns.EntityConnectionString))
                    {
                        foreach (TagRecord record in eoc.tags.ToList())
                            if (order.ContainsKey(record.id) && record.index != order[record.id])
                                record.index = order[record.id];
                        eoc.SaveChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                Commns.ReportException(ex);
            }
        }

        /// <summary>
        /// Takes over a tag that EditTags has changed (name, colour, events): Commns.Tags holds the
        /// changed record, its node shows the new title, and the tiles are drawn again (the
        /// file menu's Tags drop-down builds its entries as it opens). A new tag is not listed
        /// yet; NewTagClick adds it afterwards.
        /// </summary>
        internal void OnTagChanged(Tuple<TagRecord, int> tag)
        {
            lock (Commns.TagsLocker)
            {
                int index = Commns.Tags.FindIndex(t => GetTagId(t) == tag.Item1.id);
                if (index > -1)
                {
                    Commns.Tags[index] = new Tuple<TagRecord, int>(tag.Item1, Commns.Tags[index].Item2);
                    tag = Commns.Tags[index];
                }
            }
            HistoryTreeNode node = FindTagNode(tag);
            if (node != null)
            {
                if (node.Collection != templatesCollection)
                    node.Collection.Name = tag.Item1.title;
                node.Text = TagNodeText(tag);
            }
            mainContainer.Panel2.Invalidate(true);
        }

        /// <summary>
        /// Shows the tag's new item count in its node (FileItem.AddTag / RemoveTag, from any
        /// thread).
        /// </summary>
        internal void UpdateTagCount(Tuple<TagRecord, int> tag)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<Tuple<TagRecord, int>>(UpdateTagCount), tag);
                return;
            }
            HistoryTreeNode node = FindTagNode(tag);
            if (node != null)
                node.Text = TagNodeText(tag);
        }

        /// <summary>
        /// The TAGS node of the tag, or null (the tag has none).
        /// </summary>
        internal HistoryTreeNode FindTagNode(Tuple<TagRecord, int> tag)
        {
            return (HistoryTreeNode)tagsTreeNode.Nodes[tag.Item1.id.ToString()];
        }

        /// <summary>
        /// After the time of the event in Handlers.ChangesCriticalTimes was changed and saved
        /// (Handlers.ChangeCriticalTime, on a worker task): the event is read back, so that a
        /// later change starts from the new time, and the due events are checked again, since it
        /// may now be due.
        /// </summary>
        internal void UpdateChangeCriticalTimes()
        {
            try
            {
                long id = Handlers.ChangesCriticalTimes.id;
                lock (Commns.EOCLocker)
                {
                    using (var eoc = new EntityObjectContext(Commns.EntityConnectionString))
                    {
                        CriticalTimes changed = eoc.CriticalTimes.FirstOrDefault(c => c.id == id);
                        if (changed != null)
                            Handlers.ChangesCriticalTimes = changed;
                    }
                }
            }
            catch (Exception ex)
            {
                Commns.ReportException(ex, false);
            }
            CheckTagEvents();
        }

        /// <summary>
        /// Deletes the statistics rows whose last event is older than the longest period a view
        /// reads (the Frequent view's 90 days; Recent reads 30). A background task at start.
        /// </summary>
        private void PurgeOldStatistics()
        {
            try
            {
                DateTime edgeTime = DateTime.Today.AddDays(-90);
                lock (Commns.EOCLocker)
                {
                    using (var eoc = new EntityObjectContext(Commns.EntityConnectionString))
                    {
                        foreach (statistics old in eoc.statistics.Where(s => s.LastEventTime < edgeTime).ToList())
                            eoc.statistics.DeleteObject(old);
                        eoc.SaveChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                Commns.ReportException(ex, false);
            }
        }

        /// <summary>
        /// Reads the current collection again at once, on the UI thread, after folders of it were
        /// deleted (Handlers.DeleteItems).
        /// </summary>
        internal void RefreshListviewNoThread()
        {
            RefreshCollectionView(true);
        }

        /// <summary>
        /// A deleted template (tag 1) also leaves the New document menu (Handlers.DeleteItems).
        /// </summary>
        internal void RemoveLinks(string path)
        {
            RemoveNewDocumentMenuItem(path);
        }

        // Whether the filter (file types) button is pressed.
        internal bool IsFilterButtonChecked()
        {
            return filterToolStripButton.Checked;
        }

        // Takes over the changed DeleteOnExtract setting (Options).
        internal void ApplyDeleteOnExtract()
        {
            UpdateExtractButtonText();
        }

        // Takes over the changed MinimizeNotifications setting into the notice box (Options);
        // LayoutNotifyBox reads the setting.
        internal void SetMinimizeNotifications()
        {
            LayoutNotifyBox();
        }

        // Switches the notice box between its small and its full size when its EnforceLarge flag
        // changed (a click on the small box, or the box hiding); LayoutNotifyBox reads the flag.
        internal void ToggleNotificationBox()
        {
            LayoutNotifyBox();
        }

        /// <summary>
        /// Lets the user edit the Desk, whose folders' default archive changed (the button of the
        /// notice that says so).
        /// </summary>
        private void ShowEditCollectionDialog()
        {
            ShowEditCollectionDialog(Desk);
        }

        /// <summary>
        /// The collection editor (SelectFolders, whose buttons choose the included and the
        /// excluded tags with SelectTags) works on a copy of the collection. On OK the copy takes
        /// the collection's place in the settings and the sidebar, and is read again when the
        /// collection is the one shown (a change of the subfolder setting alone leaves the two
        /// equal for NewCurrentCollection).
        /// </summary>
        private void ShowEditCollectionDialog(CollectionDescriptor collection)
        {
            var edited = new CollectionDescriptor(collection);
            using (SelectFolders form = new SelectFolders(edited))
                if (form.ShowDialog() != DialogResult.OK)
                    return;
            bool shown = collection == CurrentCollection;
            ReplaceCollection(collection, edited);
            if (shown)
            {
                CurrentCollection = new CollectionDescriptor(edited);
                RefreshCollectionView(true);
            }
        }

        // The file-types button names the extension chosen in its menu, or asks for one.
        private void UpdateFileTypesButtonText()
        {
            if (CurrentCollection != null && CurrentCollection.ActiveExtension.Length > 0)
                fileTypesButton.Text = UiStrings.ShowOnly + ": " + CurrentCollection.ActiveExtension;
            else
                fileTypesButton.Text = UiStrings.SelectExactFileType;
        }

        // The extract button says whether the archive is deleted after extracting
        // (Settings.DeleteOnExtract).
        private void UpdateExtractButtonText()
        {
            extractButton.Text = Properties.Settings.Default.DeleteOnExtract ? UiStrings.ExtractAndDelete : UiStrings.ExtractHere;
        }

        /// <summary>
        /// The folder window already open for the path, or null.
        /// </summary>
        private FrmMain FindFolderWindow(string path)
        {
            return Application.OpenForms.OfType<FrmMain>().FirstOrDefault(form => string.Equals(form.Path, path, StringComparison.OrdinalIgnoreCase));
        }

        // Scrolling the tiles: CurrentCollection.FirstVisibleControl follows the scroll bar and
        // moves the tiles.
        private void OnItemsScrollBarValueChanged(object sender, EventArgs e)
        {
            if (CurrentCollection != null)
                CurrentCollection.FirstVisibleControl = ItemsScrollBar.Value;
        }

        /// <summary>
        /// A type chosen in the filter panel's list: the first entry shows all types, the others
        /// are entries of Commns.FileTypesArray (Folders the last one). A chosen extension is
        /// dropped, and the items and the extension menu of the type are filtered again. The
        /// selection that updateFileTypesListBoxContent makes while filling the list is skipped.
        /// </summary>
        private void OnFileTypeSelectionChanged(object sender, EventArgs e)
        {
            if (fileTypesListBoxProgramaticallyChanged)
            {
                fileTypesListBoxProgramaticallyChanged = false;
                return;
            }
            if (CurrentCollection == null || fileTypesListBox.SelectedIndex < 0)
                return;
            int fileTypeIndex = fileTypesListBox.SelectedIndex == 0 ? -1 : Commns.FileTypesArray.IndexOf((string)fileTypesListBox.SelectedItem);
            if (fileTypeIndex == CurrentCollection.FileTypeIndex && CurrentCollection.ActiveExtension.Length == 0)
                return;
            ClearFileTypeFilter();
            CurrentCollection.FileTypeIndex = fileTypeIndex;
            UpdateFileTypesButtonText();
            Commns.ItemsC.QueueFilterRefresh(false, true, true, true, false);
        }

        private void ResetFileTypesKeyboardNavigation(object sender, EventArgs e)
        {
            fileTypesListBox.KeyboardNavigation = false;
        }

        // Opens the menu of the extensions (fileTypeContextMenuStrip) under the file-types button.
        private void OnFileTypesButtonClick(object sender, EventArgs e)
        {
            fileTypeContextMenuStrip.Show(fileTypesButton, new Point(0, fileTypesButton.Height));
        }

        // A rebuild of the extension menu that ApplyFileTypesMenuItems put off while the menu was
        // open (updateFileTypesMenu) runs once it is closed.
        private void OnFileTypesMenuRefresh(object sender, ToolStripDropDownClosedEventArgs e)
        {
            if (updateFileTypesMenu)
            {
                updateFileTypesMenu = false;
                LoadFileTypesAsync(false);
            }
        }

        // The "show hidden files" box: stores Settings.Hidden and filters the items again. The
        // change that InitializeWindow makes itself is skipped.
        private void OnShowHiddenFilesCheckedChanged(object sender, EventArgs e)
        {
            if (showHiddenFilesCheckBoxProgramaticallyChanged)
            {
                showHiddenFilesCheckBoxProgramaticallyChanged = false;
                return;
            }
            Properties.Settings.Default.Hidden = showHiddenFilesCheckBox.Checked;
            Commns.RestartPropertiesSaveTimer();
            Commns.ItemsC.QueueFilterRefresh(false, false, true, false, true);
        }

        private void OnFilterPanelCloseClick(object sender, EventArgs e)
        {
            FilterPanel.Hide();
        }

        // The tiles that the notice box covered before it shrank or hid are drawn again
        // (notifyBox.AfterHide).
        private void HandleItemsLayout(object sender, EventArgs e)
        {
            mainContainer.Panel2.Invalidate(new Rectangle(notifyBox.Left, notifyBox.Top, notifyBox.Width, Math.Max(notifyBox.Height, notifyBox.PreviousHeight)), true);
        }
    }
}
