using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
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

        [DllImport("shell32.dll")]
        private static extern void SHChangeNotify(int wEventId, ShellChangeFlags uFlags, IntPtr dwItem1, IntPtr dwItem2);

        private const int SHCNE_ASSOCCHANGED = 0x8000000;

        /// <summary>
        /// Tells the shell that file associations changed, so it drops its cached icons.
        /// </summary>
        private static void NotifyShellChange(IntPtr owner, string path, ShellChangeFlags flags)
        {
            SHChangeNotify(SHCNE_ASSOCCHANGED, flags, IntPtr.Zero, IntPtr.Zero);
        }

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
        private string[] filenames, DraggedFiles;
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

        // Creates the directory watchers (DirWatchers) of the current collection's directories,
        // whose Deleted event goes to OnFolderChanged (MainWindow.3, building the view).
        private void MakeDirWatchers(List<string> dirs, IEnumerable<FileSystemInfo> files)
        {
            throw new NotImplementedException("TODO");
        }

        // Reads the Desk's items and tag data again after a start or a change (LoadHistoryAsync,
        // on a worker task; the argument is 0 there).
        private void ReloadDeskData(int mode)
        {
            throw new NotImplementedException("TODO");
        }

        // Loads the tags with their item counts from the database into Commns.Tags and builds a
        // TAGS tree node for each (LoadHistoryAsync, on a worker task).
        private HistoryTreeNode[] BuildTagTreeNodes()
        {
            throw new NotImplementedException("TODO");
        }

        // Puts the tag nodes under tagsTreeNode (LoadHistoryAsync, on the UI thread).
        private void ApplyTagNodes(HistoryTreeNode[] nodes)
        {
            throw new NotImplementedException("TODO");
        }

        // The TAGS tree node of a tag: its title with the item count, a Tag-kind node whose
        // collection shows the tag's items.
        private HistoryTreeNode CreateTagTreeNode(Tuple<TagRecord, int> tag)
        {
            throw new NotImplementedException("TODO");
        }

        // Deletes a tag (database, Commns.Tags, its node and its items' tags); the bool comes from
        // the tag node's menu (MainWindow.14).
        private void RemoveTag(long tagId, bool removeNode)
        {
            throw new NotImplementedException("TODO");
        }

        // Stores the order of the TAGS nodes as the tags' index (after moving a tag node up or
        // down).
        private void SaveTagOrder()
        {
            throw new NotImplementedException("TODO");
        }

        // Shows a changed tag (name, colour) in its node, the menus and the tiles (EditTags).
        internal void OnTagChanged(Tuple<TagRecord, int> tag)
        {
            throw new NotImplementedException("TODO");
        }

        // Shows the tag's new item count in its node (FileItem.AddTag / RemoveTag, any thread).
        internal void UpdateTagCount(Tuple<TagRecord, int> tag)
        {
            throw new NotImplementedException("TODO");
        }

        // Reads the tag events again after an event time was changed (Handlers.7).
        internal void UpdateChangeCriticalTimes()
        {
            throw new NotImplementedException("TODO");
        }

        // Deletes the statistics rows that are too old (a background task at start).
        private void PurgeOldStatistics()
        {
            throw new NotImplementedException("TODO");
        }

        // Redraws the item list at once, on the UI thread (after a delete).
        internal void RefreshListviewNoThread()
        {
            throw new NotImplementedException("TODO");
        }

        // Removes the launch-bar shortcuts and pinned entries that lead to a deleted path.
        internal void RemoveLinks(string path)
        {
            throw new NotImplementedException("TODO");
        }

        // Whether the filter (file types) button is pressed.
        internal bool IsFilterButtonChecked()
        {
            return filterToolStripButton.Checked;
        }

        // Takes over the changed DeleteOnExtract setting (Options).
        internal void AssumeDelete()
        {
            throw new NotImplementedException("TODO");
        }

        // Takes over the changed MinimizeNotifications setting into the notice box (Options).
        internal void SetMinimizeNotifications()
        {
            notifyBox.Minimized = Properties.Settings.Default.MinimizeNotifications;
        }

        // Switches the notice box between its small and its full size (its close area, the
        // VisibleChanged handler).
        internal void ToggleNotificationBox()
        {
            throw new NotImplementedException("TODO");
        }

        /// <summary>
        /// Lets the user edit the Archive's folders (the button of the notice that the default
        /// archive changed).
        /// </summary>
        private void ShowEditCollectionDialog()
        {
            using (SelectFolders form = new SelectFolders(Archive))
                form.ShowDialog();
        }

        // Writes the number of chosen file types on the file-types button.
        private void UpdateFileTypesButtonText()
        {
            throw new NotImplementedException("TODO");
        }

        // Writes the extract button's text for the selected archive (extract here / to folder).
        private void UpdateExtractButtonText()
        {
            throw new NotImplementedException("TODO");
        }

        /// <summary>
        /// The folder window already open for the path, or null.
        /// </summary>
        private FrmMain FindFormmain(string path)
        {
            return Application.OpenForms.OfType<FrmMain>().FirstOrDefault(form => string.Equals(form.Path, path, StringComparison.OrdinalIgnoreCase));
        }

        // Scrolling the tiles: sets CurrentCollection.FirstVisibleControl from the scroll bar.
        private void OnItemsScrollBarValueChanged(object sender, EventArgs e)
        {
            throw new NotImplementedException("TODO");
        }

        // A file type chosen in the filter panel's list: sets CurrentCollection.FileTypeIndex or
        // ActiveExtension and refilters.
        private void OnFileTypeSelectionChanged(object sender, EventArgs e)
        {
            throw new NotImplementedException("TODO");
        }

        private void ResetFileTypesKeyboardNavigation(object sender, EventArgs e)
        {
            fileTypesListBox.KeyboardNavigation = false;
        }

        // Opens the file-type menu (fileTypeContextMenuStrip) under the file-types button.
        private void OnFileTypesButtonClick(object sender, EventArgs e)
        {
            throw new NotImplementedException("TODO");
        }

        // Applies the file types checked in the closed file-type menu.
        private void OnFileTypesMenuRefresh(object sender, ToolStripDropDownClosedEventArgs e)
        {
            throw new NotImplementedException("TODO");
        }

        // The "show hidden files" box: stores Settings.Hidden and rebuilds the list.
        private void OnShowHiddenFilesCheckedChanged(object sender, EventArgs e)
        {
            throw new NotImplementedException("TODO");
        }

        // Closes the filter panel and clears the type filter.
        private void OnFilterPanelCloseClick(object sender, EventArgs e)
        {
            throw new NotImplementedException("TODO");
        }

        // Lays the tiles out again after the notice box changed its height (notifyBox.AfterHide).
        private void HandleItemsLayout(object sender, EventArgs e)
        {
            throw new NotImplementedException("TODO");
        }
    }
}
