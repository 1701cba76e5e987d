/*
 * Holds the state of one browsed collection of directories: its folder list, default path, title,
 * sort order, tag filters, selection, focus and scroll position. Several property setters reach
 * into the main window through Commns. A new folder list may mark duplicate directories, a new
 * name retitles the window and tree node, and a new scroll position shifts or redraws the item
 * tiles. Equality has two levels: == matches what the collection shows, and isAbsolutelyEqual adds
 * the name, scroll position, extension and selection. The MainWindow helpers below are small
 * predicates and projections used as callbacks.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Collections;
using Microsoft.WindowsAPICodePack.Shell.PropertySystem;
using Microsoft.WindowsAPICodePack.Shell;
using System.Xml.Serialization;
using System.Threading.Tasks;
using System.Data.Entity;
namespace CyteNo
{
    public sealed partial class MainWindow : Form
    {
        public sealed partial class CollectionDescriptor
        {
            private string name;
            internal string Focused;
            internal bool FocusedVisible;
            internal volatile string FilterString = "";
            /// <summary>
            /// Remembers the old count before replacing the list. MarkDuplicateDirectories runs
            /// only when the new list is non-empty, no tags are set, and either the old or the new
            /// list has exactly one entry. For example, going from 1 folder to 3 marks duplicates,
            /// but going from 2 to 3 does not. The value must not be null, because its Count is
            /// read.
            /// </summary>
            public List<DirInfo> Collection { get => collection; set {
                    int oldColCount;
                    if (collection != null)
                        oldColCount = collection.Count;
                    else
                        oldColCount = 0;
                    collection = value;
                    if (collection.Count > 0)
                        if (Tags.Count == 0)
                            if (oldColCount == 1 || collection.Count == 1)
                                MarkDuplicateDirectories();
                } }
            /// <summary>
            /// Starts as an empty list, so Count can be read before anything is assigned.
            /// </summary>
            private List<DirInfo> collection = new List<DirInfo>();
            public CollectionType Type;
            public SortTypes SortType;
            private string defaultpath;
            /// <summary>
            /// The getter validates the stored path lazily. It returns "" for a null or empty list.
            /// If the stored path is not one of the directories (exact, case-sensitive match), it
            /// overwrites the field with the first directory and returns that. For example, a
            /// stored "C:\A" with folders [C:\B, C:\C] becomes "C:\B". Reading the property can
            /// therefore change it, while the setter stores any value unchecked.
            /// </summary>
            public string DefaultPath { get => (collection == null || collection.Count == 0) ? "" : collection.Exists(o => o.Directory == defaultpath) ? defaultpath : defaultpath = collection[0].Directory; set => defaultpath = value; }
            public int FileTypeIndex = -1;
            internal List<string> Selected = new List<string>();
            internal string ActiveExtension = "";
            public bool LookingThrough = false;
            /// <summary>
            /// The UI refresh runs only after Commns is initialized and this descriptor is == to
            /// the current one. That is value equality, so an equal copy also retitles the window.
            /// The selected tree node is renamed only when its collection also matches the current
            /// one, and the node is cast to HistoryTreeNode.
            /// </summary>
            public string Name { get => name; set {
                    name = value;
                    if (Commns.isInitialized && this == Commns.MW.CurrentCollection)
                    {
                        Commns.MW.UpdateTitle();
                        if (Commns.MW.tvFolders.SelectedNode != null)
                            if (Commns.MW.CurrentCollection == ((HistoryTreeNode)Commns.MW.tvFolders.SelectedNode).Collection)
                                Commns.MW.tvFolders.SelectedNode.Text = name;
                    }
                }
            }
            public List<long> Tags = new List<long>();
            public List<long> TagsExcluded = new List<long>();
            private int firstvisiblecontrol;
            /// <summary>
            /// Index of the first item shown. When the scroll bar is hidden, any assignment resets
            /// it to 0. Otherwise the value is clamped to the range 0 to Maximum - LargeChange + 1,
            /// the largest Value a user can reach by scrolling. With Maximum 99 and LargeChange 10,
            /// assigning 120 stores 90 and assigning -5 stores 0.
            /// </summary>
            internal int FirstVisibleControl
            {
                get => firstvisiblecontrol;
                set
                {
                    if (Commns.MW.ItemsScrollBar.Visible)
                    {
                        if (firstvisiblecontrol != value)
                        {
                            int prev = firstvisiblecontrol;
                            if (value < 0)
                                firstvisiblecontrol = 0;
                            else if (value > Commns.MW.ItemsScrollBar.Maximum - Commns.MW.ItemsScrollBar.LargeChange + 1)
                                firstvisiblecontrol = Commns.MW.ItemsScrollBar.Maximum - Commns.MW.ItemsScrollBar.LargeChange + 1;
                            else
                                firstvisiblecontrol = value;
                            // Only the current collection touches the tiles. A shift of exactly
                            // one, with MoveFirstVisibleDown at 0, moves a single tile from one
                            // end to the other instead of redrawing them all. Any other jump calls
                            // RenderTiles.
                            if (prev != firstvisiblecontrol)
                                if (this == Commns.MW.CurrentCollection)
                                {
                                    if (prev == firstvisiblecontrol - 1 && Commns.ItemsC.MoveFirstVisibleDown == 0)
                                        Commns.ItemsC.MoveFirstTileToEnd();
                                    else if (prev == firstvisiblecontrol + 1 && Commns.ItemsC.MoveFirstVisibleDown == 0)
                                        Commns.ItemsC.MoveLastTileToFront();
                                    else
                                        Commns.ItemsC.RenderTiles();
                                }
                        }
                        // Runs even when the value did not change, so a clamped value is pushed
                        // back to the scroll bar. It assigns only when the two differ.
                        if (Commns.MW.ItemsScrollBar.Value != firstvisiblecontrol)
                            Commns.MW.ItemsScrollBar.Value = firstvisiblecontrol;
                    }
                    else
                        firstvisiblecontrol = 0;
                }
            }
            /// <summary>
            /// Delegates to ==, so this is value equality, not identity.
            /// </summary>
            public bool Equals(CollectionDescriptor other)
            {
                return this == other;
            }
            public override bool Equals(object obj)
            {
                var other = obj as CollectionDescriptor;
                if (other == null) return false;
                return Equals(other);
            }
            public override int GetHashCode()
            {
                // Only what == compares goes in: the Type, and of a Normal collection the default
                // path (ignoring case as == does), the sort order and the looking-through.
                if (Type != CollectionType.Normal)
                    return Type.GetHashCode();
                // DefaultPath is read through its getter, so hashing can rewrite the stored
                // default path as described above.
                return StringComparer.OrdinalIgnoreCase.GetHashCode(DefaultPath) ^ SortType.GetHashCode() ^ LookingThrough.GetHashCode();
            }

            public static bool operator !=(CollectionDescriptor sd1, CollectionDescriptor sd2)
            {
                return !(sd1 == sd2);
            }

            /// <summary>
            /// Same reference, or both null, gives true. One null or a different Type gives false.
            /// Two non-Normal descriptors with the same Type are always equal, whatever they hold.
            /// For Normal ones, list order is ignored: the directories are compared by count plus
            /// case-insensitive containment, and the tags by count plus containment. Excluded tags
            /// are checked through CollectionExclusionFilter.NotInExcludedTags, bound to sd2.
            /// </summary>
            public static bool operator ==(CollectionDescriptor sd1, CollectionDescriptor sd2)
            {
                if (ReferenceEquals(sd1, sd2))
                    return true;
                if (sd1 is null || sd2 is null || sd1.Type != sd2.Type)
                    return false;
                if (sd1.Type == CollectionType.Normal)
                {
                    if (!String.Equals(sd1.DefaultPath, sd2.DefaultPath, StringComparison.OrdinalIgnoreCase))
                        return false;
                    if (sd1.SortType != sd2.SortType)
                        return false;
                    if (sd1.Collection.Count != sd2.Collection.Count)
                        return false;
                    if (sd1.Collection.Exists(pr => !sd2.Collection.Exists(x => String.Equals(pr.Directory, x.Directory, StringComparison.OrdinalIgnoreCase))))
                        return false;
                    if (sd1.LookingThrough != sd2.LookingThrough)
                        return false;
                    if (sd1.Tags.Count != sd2.Tags.Count)
                        return false;
                    if (sd1.TagsExcluded.Count != sd2.TagsExcluded.Count)
                        return false;
                    if (sd1.Tags.Exists(x => !sd2.Tags.Exists(y => x == y)))
                        return false;
                    if (sd1.TagsExcluded.Exists(new CollectionExclusionFilter { Collection = sd2 }.NotInExcludedTags))
                        return false;
                    return true;
                }
                return true;
            }

            /// <summary>
            /// Assigning a one-folder list through the setter runs MarkDuplicateDirectories, since
            /// Tags is already an empty list from its initializer. Type keeps its default enum
            /// value. The Name setter may retitle the window if the new descriptor is == to the
            /// current one.
            /// </summary>
            internal CollectionDescriptor(string path)
            {
                Collection = new List<DirInfo>(new DirInfo[] { new DirInfo(path, true) });
                DefaultPath = path;
                Name = Commns.DirectoryDisplayName(path);
                SortType = SortTypes.SmartSort;
                LookingThrough = false;
                FileTypeIndex = -1;
            }
            /// <summary>
            /// Collection is assigned before DefaultPath, so the default-path getter checks against
            /// the new list. The path itself is stored unchecked until it is read.
            /// </summary>
            internal CollectionDescriptor(List<DirInfo> Collection, string DefaultPath, string Name, SortTypes SortType, bool LookingThrough = false, int FileTypeIndex = -1)
            {
                this.Collection = Collection;
                this.DefaultPath = DefaultPath;
                this.Name = Name;
                this.SortType = SortType;
                this.LookingThrough = LookingThrough;
                this.FileTypeIndex = FileTypeIndex;
            }
            internal CollectionDescriptor(List<DirInfo> Collection, string DefaultPath, string Name, bool LookingThrough = false, int FileTypeIndex = -1)
            {
                this.Collection = Collection;
                this.DefaultPath = DefaultPath;
                this.Name = Name;
                this.SortType = SortTypes.SmartSort;
                this.LookingThrough = LookingThrough;
                this.FileTypeIndex = FileTypeIndex;
            }
            /// <summary>
            /// A shallow copy. Collection, Selected, Tags and TagsExcluded share the same List
            /// instances, so a change through either descriptor shows in both. The name and scroll
            /// index are written straight to their fields, which skips the UI refresh and the
            /// clamping. Collection still goes through its setter and may mark duplicates.
            /// </summary>
            internal CollectionDescriptor(CollectionDescriptor someobj)
            {
                Type = someobj.Type;
                Collection = someobj.Collection;
                DefaultPath = someobj.DefaultPath;
                this.name = someobj.Name;
                SortType = someobj.SortType;
                FileTypeIndex = someobj.FileTypeIndex;
                ActiveExtension = someobj.ActiveExtension;
                FilterString = someobj.FilterString;
                firstvisiblecontrol = someobj.firstvisiblecontrol;
                Selected = someobj.Selected;
                FocusedVisible = someobj.FocusedVisible;
                Focused = someobj.Focused;
                Tags = someobj.Tags;
                TagsExcluded = someobj.TagsExcluded;
                LookingThrough = someobj.LookingThrough;
            }
            /// <summary>
            /// Leaves name and defaultpath null. DefaultPath still reads "", because the collection
            /// list starts empty.
            /// </summary>
            public CollectionDescriptor() { }
            /// <summary>
            /// Adds to == the exact (case-sensitive) Name and the scroll position. It also compares
            /// ActiveExtension ignoring case, and Selected by count plus case-insensitive
            /// containment. Any pair that fails == returns false before these checks.
            /// </summary>
            public bool isAbsolutelyEqual(CollectionDescriptor other)
            {
                if (ReferenceEquals(this, other))
                    return true;
                if (this == null || (other == null) || (this.Type != other.Type))
                    return false;
                if (this == other)
                {
                    if (this.Name != other.Name)
                        return false;
                    if (this.FirstVisibleControl != other.FirstVisibleControl)
                        return false;
                    if (!this.ActiveExtension.Equals(other.ActiveExtension, StringComparison.OrdinalIgnoreCase))
                        return false;
                    if (this.SortType != other.SortType)
                        return false;
                    if (this.Selected.Count != other.Selected.Count)
                        return false;
                    if (this.Selected.Exists(y => !other.Selected.Exists(x => String.Equals(y, x, StringComparison.OrdinalIgnoreCase))))
                        return false;
                    return true;
                }
                return false;
            }
        }
        static bool IsDriveReady(DriveInfo d)
        {
            return d.IsReady;
        }
        List<DriveInfo> GetDrives()
        {
            return LoadDrives();
        }
        private void OnFileMenuTaskCompleted(Task task)
        {
            fileMenu.SetCollectionProps();
        }
        private static IEnumerable<FileInfo> AsFileEnumerable(IEnumerable<FileInfo> files)
        {
            return files;
        }
        private static CollectionDescriptor GetNodeCollection(HistoryTreeNode node)
        {
            return node.Collection;
        }
        private static bool IsItemSelected(ToolStripItem item)
        {
            return item.Selected;
        }
        private static string GetDirectoryPath(DirInfo dir)
        {
            return dir.Directory;
        }
        private bool IsSelectedTab(TabDescriptor tab)
        {
            return ReferenceEquals(tab.TreeNode, tvFolders.SelectedNode);
        }
        /// <summary>
        /// A path starting with localized string 215 returns false before any DriveInfo is built.
        /// Otherwise the answer comes from the drive type of the path's root.
        /// </summary>
        private static bool IsCdRomPath(string path)
        {
            if (path.StartsWith(App.Localizer.GetString(215), StringComparison.Ordinal))
                return false;
            return new DriveInfo(Path.GetPathRoot(path)).DriveType == DriveType.CDRom;
        }
        /// <summary>
        /// File.GetAttributes throws when the path does not exist, so callers must pass an existing
        /// path.
        /// </summary>
        private static bool IsFilePath(string path)
        {
            return !File.GetAttributes(path).HasFlag(FileAttributes.Directory);
        }
        private static string GetFileNameOnly(string path)
        {
            return Path.GetFileName(path);
        }
        /// <summary>
        /// item.File must actually be a DirectoryInfo, or the cast throws InvalidCastException.
        /// </summary>
        private static DirInfo CreateDirInfo(App.ItemListView.FileItem item)
        {
            return new DirInfo((DirectoryInfo)item.File, true);
        }
        private static void ResetSectionStart(App.ItemListView.FileItem item)
        {
            item.BeginningOfSection = App.DateRange.None;
        }
        private bool IsCurrentCollection(CollectionDescriptor collection)
        {
            return collection == CurrentCollection;
        }
        private bool IsCurrentCollectionMatch(CollectionDescriptor collection)
        {
            return collection == CurrentCollection;
        }
        private bool IsActiveCollection(CollectionDescriptor collection)
        {
            return collection == CurrentCollection;
        }
        private static bool IsTileSelected(ItemTile tile)
        {
            return tile.Descriptor != null && tile.Descriptor.Selected;
        }
        private static bool IsTileDescriptorSelected(ItemTile tile)
        {
            return tile.Descriptor != null && tile.Descriptor.Selected;
        }
        private static bool IsTileVisible(ItemTile tile)
        {
            return tile.Visible;
        }
        private static bool IsExcludedFromRecycleBin(App.ItemListView.FileItem item)
        {
            return !Handlers.IsInDocumentDrive(item.File.FullName);
        }
        /// <summary>
        /// The order matters. The string-215 prefix returns false whatever ReadLocked says, a
        /// CD-ROM root returns true, and only then is the item's own flag used.
        /// </summary>
        private static bool IsPathReadLocked(App.ItemListView.FileItem item)
        {
            string fullName = item.File.FullName;
            if (fullName.StartsWith(App.Localizer.GetString(215), StringComparison.Ordinal))
                return false;
            if (new DriveInfo(Path.GetPathRoot(fullName)).DriveType == DriveType.CDRom)
                return true;
            return item.ReadLocked;
        }
        /// <summary>
        /// A non-hidden item gives false. A hidden item gives true when either show-system flag is
        /// on. With both flags off, a hidden item gives true only if it is not also a System item:
        /// hidden-only gives true, hidden plus system gives false.
        /// </summary>
        private static bool ShouldSkipHidden(App.ItemListView.FileItem item)
        {
            if ((item.File.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden)
                return false;
            if (Commns.ItemsC.showSystemFiles || Commns.ItemsC.showSystemFilesNow)
                return true;
            return (item.File.Attributes & FileAttributes.System) != FileAttributes.System;
        }
        /// <summary>
        /// Compares against the first tag of the right-clicked node, so that node's Tags must not
        /// be empty.
        /// </summary>
        private bool MatchesRightClickedTag(Tuple<TagRecord, int> tag)
        {
            return tag.Item1.id == rightClickedTVNodePermanent.Collection.Tags[0];
        }
        private static long GetTagId(Tuple<TagRecord, int> tag)
        {
            return tag.Item1.id;
        }
        private static long? GetTagIndex(Tuple<TagRecord, int> tag)
        {
            return tag.Item1.index;
        }
        private static long GetTagKey(Tuple<TagRecord, int> tag)
        {
            return tag.Item1.id;
        }
        private static long? GetTagIndexOf(Tuple<TagRecord, int> tag)
        {
            return tag.Item1.index;
        }
        private static bool IsControlFocused(Control control)
        {
            return control.Focused;
        }
        private static bool IsFocusedControl(Control control)
        {
            return control.Focused;
        }
        private static bool HasControlFocus(Control control)
        {
            return control.Focused;
        }
        /// <summary>
        /// Reads the first selected row, so at least one row must be selected. Cells 3 and 4 are
        /// unboxed as long, which needs boxed long values; they are matched to the event id and
        /// data id. The next two methods apply the same test.
        /// </summary>
        private bool MatchesSelectedReminder(App.LogEntry reminder)
        {
            DataGridViewRow row = remindersDataGridView.SelectedRows[0];
            return (long)row.Cells[3].Value == reminder.Eventid && (long)row.Cells[4].Value == reminder.Dataid;
        }
        private bool IsSelectedReminderRow(App.LogEntry reminder)
        {
            DataGridViewRow row = remindersDataGridView.SelectedRows[0];
            return reminder.Eventid == (long)row.Cells[3].Value && reminder.Dataid == (long)row.Cells[4].Value;
        }
        private bool IsReminderSelected(App.LogEntry reminder)
        {
            DataGridViewRow row = remindersDataGridView.SelectedRows[0];
            return reminder.Eventid == (long)row.Cells[3].Value && reminder.Dataid == (long)row.Cells[4].Value;
        }
        /// <summary>
        /// The file must exist. An extension equal to localized string 407 or 1865 (ignoring case)
        /// is accepted. A file whose extension matches string 220 is accepted only when its
        /// shortcut target has the string-407 extension.
        /// </summary>
        private static bool IsSupportedFile(string path)
        {
            if (!File.Exists(path))
                return false;
            string extension = Path.GetExtension(path);
            if (string.Equals(extension, App.Localizer.GetString(407), StringComparison.OrdinalIgnoreCase)
                || string.Equals(extension, App.Localizer.GetString(1865), StringComparison.OrdinalIgnoreCase))
                return true;
            if (string.Equals(extension, App.Localizer.GetString(220), StringComparison.OrdinalIgnoreCase))
                return string.Equals(Path.GetExtension(Commns.GetShortcutTarget(path)), App.Localizer.GetString(407), StringComparison.OrdinalIgnoreCase);
            return false;
        }
        private static bool IsSupportedFileName(string path)
        {
            return IsSupportedFile(path);
        }
        private bool IsRightClickedTab(TabDescriptor tab)
        {
            return ReferenceEquals(tab.TreeNode, rightClickedTVNodePermanent);
        }
        private static bool IsUngroupedTab(TabDescriptor tab)
        {
            return !tab.isGrouped;
        }
        private static bool IsGroupedTab(TabDescriptor tab)
        {
            return tab.isGrouped;
        }
        /// <summary>
        /// Reading task.Result throws an AggregateException if the loading task faulted.
        /// </summary>
        private void OnNodesLoaded(Task<HistoryTreeNode[]> task)
        {
            ApplyTagNodes(task.Result);
        }
        private HistoryTreeNode[] BuildTagNodesAfterLoad(Task task)
        {
            return BuildTagTreeNodes();
        }
        private void LoadTagsAtStart()
        {
            LoadTags(0);
        }
        /// <summary>
        /// Pairs the tag with a second item that starts at 0.
        /// </summary>
        private static Tuple<TagRecord, int> CreateTagEntry(TagRecord tag)
        {
            return new Tuple<TagRecord, int>(tag, 0);
        }
        private HistoryTreeNode CreateTagNode(Tuple<TagRecord, int> tag)
        {
            return CreateTagTreeNode(tag);
        }
        private HistoryTreeNode CreateTagEntryNode(Tuple<TagRecord, int> tag)
        {
            return CreateTagTreeNode(tag);
        }
        /// <summary>
        /// Wraps the id in a closure object whose IsMatch serves as the Exists predicate over
        /// Commns.Tags.
        /// </summary>
        private static bool HasTagId(long id)
        {
            TagMatchClosure closure = new TagMatchClosure();
            closure.TagId = id;
            return Commns.Tags.Exists(closure.IsMatch);
        }
        /// <summary>
        /// Searches Commns.Tags as well, through ExcludedTagMatchClosure.IsMatch.
        /// </summary>
        private static bool HasExcludedTagId(long id)
        {
            ExcludedTagMatchClosure closure = new ExcludedTagMatchClosure();
            closure.TagId = id;
            return Commns.Tags.Exists(closure.IsMatch);
        }
    }
}
