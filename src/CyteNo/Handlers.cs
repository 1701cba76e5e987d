/*
 * Handles selecting, opening and deleting items in the file list, and holds the static state that
 * file operations keep for undo. The selection methods work on Commns.ItemsC.ActiveItems, which
 * can be fewer than AllItems, using its Focused item and BeginSelection anchor. SelectAll reports
 * selected items missing from ActiveItems through a notice whose button either clears filters or
 * reloads with system files shown. OpenSelection opens all selected folders together as one new
 * collection and passes each file to its item's handler. Deletion collects the items on the
 * calling thread and runs DeleteItems on a new thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Linq;
using System.Security;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using System.Collections;
using App;

namespace CyteNo
{
    //--------------------------------------------------------------------------------------------
    //----------------------------------------- Handlers -----------------------------------------
    //--------------------------------------------------------------------------------------------
    
    public static partial class Handlers
    {
        //Commands
        [DllImport("shell32.dll", SetLastError = true)]
        private static extern int SHMultiFileProperties(System.Windows.Forms.IDataObject pdtobj, int flags);

        // Undo Command variables
        internal volatile static string UndoText;
        internal static int ZipIndex = -1;
        internal static CriticalTimes ChangesCriticalTimes;

        private static object linkItemsLocker = new object();
        private static List<string> linkItems = new List<string>();
        private static string linkDestination;
        private static bool linkCopy;

        private static object copiedItemsLocker = new object();
        private static List<KeyValuePair<string, string>> copiedItems = new List<KeyValuePair<string, string>>();
        private static string copiedDestination;
        private static bool isCopied = false;

        private static object ArchivedItemsLocker = new object();
        private static object archivedItemsTempLocker = new object();
        private static List<List<KeyValuePair<string, string>>> archivedItemsTemp = new List<List<KeyValuePair<string, string>>>();
        private static List<List<KeyValuePair<string, string>>> archivedItems = new List<List<KeyValuePair<string, string>>>();
        private static bool isDirCreated = false;
        
        private static object createdItemsLocker = new object();
        private static List<string> createdItems = new List<string>();

        internal static object DeletedItemsLocker = new object();
        /// <summary>
        /// Starts null, unlike the other undo lists, which start empty.
        /// </summary>
        private static List<string> deletedItems;
        internal static bool AddDeletedItems = false;
        private static string deletedFolder;

        private static string extractedZipFolder;
        private static string sourceZipFolder;
        private static bool isZipDeleted = false;

        private static List<Tuple<List<long>, string>> deletedTags = new List<Tuple<List<long>, string>>();

        private static object renameUndoLock = new object();
        /// <summary>
        /// Both rename lists start null as well.
        /// </summary>
        private static List<KeyValuePair<string, string>> renameUndo;
        private static List<KeyValuePair<string, string>> archiveRenameUndo;

        private static List<string> restoredItems = new List<string>();
        private static object restoredItemsLocker = new object();

        private static List<Tuple<string, bool>> originalAttributes = new List<Tuple<string, bool>>();
        private static object attributesLocker = new object();
        private static FileAttributes undoAttribute;
        internal volatile static Action UndoDelegate;

        /// <summary>
        /// Makes Focused the focused item and, when it has no rendering control or is the last
        /// rendered tile, moves the window's first visible index so the item comes into view.
        /// </summary>
        internal static void EnsureFocusedVisible(ItemListView.FileItem Focused)
        {
            Commns.ItemsC.Focused = Focused;
            // A focused item that is rendered but not last is already in view, so the scroll
            // position is left alone.
            if (Focused.RenderingControl == null || Commns.ItemsC.Rendered.Last().Descriptor == Focused)
            {
                // If the item second from the bottom is already past the focused one, focus is
                // above the window, so it becomes the first visible item; so it does when a single
                // tile is rendered.
                if (Commns.ItemsC.Rendered.Count < 2 || Commns.ItemsC.ActiveItems.IndexOf(Commns.ItemsC.Rendered[Commns.ItemsC.Rendered.Count - 2].Descriptor) > Commns.ItemsC.ActiveItems.IndexOf(Focused))
                {
                    Commns.MW.CurrentCollection.FirstVisibleControl = Commns.ItemsC.ActiveItems.IndexOf(Focused);
                }
                else
                {
                    // Scrolls so the item sits second from the bottom. With 5 tiles rendered and
                    // the focused item at index 20, the first visible index becomes 20 - 5 + 2 =
                    // 17, so the window shows 17 to 21 and the item is in the fourth of five
                    // slots.
                    Commns.MW.CurrentCollection.FirstVisibleControl = Commns.ItemsC.ActiveItems.IndexOf(Focused) - (Commns.ItemsC.Rendered.Count) + 2;
                }
            }
        }

        /// <summary>
        /// Shift Selection handler
        /// </summary>
        internal static void SelectRange(ItemListView.FileItem item)
        {
            int begin;
            // With no anchor yet, the focused item becomes the anchor, so later shift-selections
            // keep extending from the same start.
            if (Commns.ItemsC.BeginSelection == null)
            {
                begin = Commns.ItemsC.ActiveItems.IndexOf(Commns.ItemsC.Focused);
                Commns.ItemsC.BeginSelection = Commns.ItemsC.Focused;
            }
            else
            {
                begin = Commns.ItemsC.ActiveItems.IndexOf(Commns.ItemsC.BeginSelection);
            }
            int end = Commns.ItemsC.ActiveItems.IndexOf(item);
            // Swapped so that a range picked upward from the anchor works the same as one picked
            // downward.
            if (begin > end)
            {
                int temp = begin;
                begin = end;
                end = temp;
            }
            // IndexOf gives -1 when the anchor is no longer among the active items. Clamping then
            // selects from the top: anchor missing and item at 4 gives begin 0 and end 4.
            if (begin < 0)
                begin = 0;
            if (end > Commns.ItemsC.ActiveItems.Count - 1)
            {
                end = Commns.ItemsC.ActiveItems.Count - 1;
            }
            Commns.ItemsC.RevealItem(item);
            lock (Commns.ItemsC.AllItemsLock)
            {
                // Every active item is assigned, so items outside the range are cleared as well as
                // those inside it set.
                for (int i = 0; i < Commns.ItemsC.ActiveItems.Count; i++)
                {
                    Commns.ItemsC.ActiveItems[i].Selected = ((i >= begin && i <= end));
                }
            }
            // Needs at least one rendered tile, because the first tile's rectangle is passed as
            // the area to redraw.
            item.RaiseRedraw(Commns.ItemsC.Rendered[0].ClientRectangle);
        }

        /// <summary>
        /// Clears every selection and selects only the item. resetSelection also scrolls the item
        /// into view and drops the anchor, so the next shift-selection starts from the focused
        /// item.
        /// </summary>
        internal static void SelectOnly(ItemListView.FileItem item, bool resetSelection)
        {
            // Select single item
            SelectAll(false);
            if (resetSelection)
            {
                Commns.ItemsC.RevealItem(item);
                Commns.ItemsC.BeginSelection = null;
            }
            item.Selected = true;
        }

        public static void SelectAll(bool Select)
        {
            Commns.ItemsC.ActiveItems.ForEach((x) => x.Selected = Select);
            // Deselecting removes any earlier notice about selected items that are not visible.
            if (!Select)
                Commns.MW.notifyBox.RemoveByType(NotificationItem.NotificationTypes.SelectionThanksMessage);
            if (Select)
            {
                // List those files who are not visible
                if (Commns.ItemsC.ActiveItems.Count < Commns.ItemsC.AllItems.Count)
                {
                    IEnumerable<ItemListView.FileItem> Extras = Commns.ItemsC.AllItems.Except(Commns.ItemsC.ActiveItems);
                    ShowNotice(BuildNotificationText(Extras.Select(GetItemFullName).ToList(), UiStrings.SelectedFilesNotVisible, false, true));
                }
            }
        }

        /// <summary>
        /// Picks the notice button by checking in order. If a filter string, the filter button or
        /// the Hidden setting being off applies, the button clears filters. Otherwise, if system
        /// files are hidden, the button reloads the folder. If neither applies, no notice is shown
        /// and the item is disposed.
        /// </summary>
        internal static void ShowNotice(String Message)
        {
            NotificationItem Output = new NotificationItem();
            bool Draw = false;
            if (Commns.ItemsC.FilterString.Length > 0 || Commns.MW.IsFilterButtonChecked() || !CyteNo.Properties.Settings.Default.Hidden)
            {
                Output.ButtonText = UiStrings.ClearAllFilters;
                Output.ButtonDelegate = RefreshMainWindow;
                Draw = true;
            }
            else
            {
                if (!Commns.ItemsC.showSystemFiles)
                {
                    Output.ButtonText = UiStrings.ShowSystemFiles;
                    Output.ButtonDelegate = ReloadCurrentFolder;
                    Draw = true;
                }
            }
            if (Draw)
            {
                Output.Text = Message;
                Output.Icon = SystemIcons.Information;
                Output.Type = NotificationItem.NotificationTypes.SelectionThanksMessage;
                Commns.MW.notifyBox.AddMessage(Output);
            }
            else
            {
                Output.Dispose();
                Output = null;
            }
        }

        /// <summary>
        /// Lets the focused item act as the selection when nothing is selected; both opening and
        /// deleting call this first.
        /// </summary>
        internal static void SelectFocusedIfEmpty()
        {
            if (Commns.ItemsC.Selected.Count == 0 && Commns.ItemsC.Focused != null)
            {
                Commns.ItemsC.Focused.Selected = true;
            }
        }

        internal static void OpenSelection()
        {
            Commns.MW.SelectedTab.LastAccess = DateTime.Now;
            SelectFocusedIfEmpty();
            var folders = new List<MainWindow.DirInfo>();
            // The selection is copied because folders are deselected inside the loop, which may
            // change Selected while it is being read.
            ItemListView.FileItem[] inner = Commns.ItemsC.Selected.ToArray();
            foreach (ItemListView.FileItem item in inner)
            {
                if (item.File is DirectoryInfo)
                {
                    folders.Add(new MainWindow.DirInfo((DirectoryInfo)item.File, true));
                    // Only folders are deselected; files stay selected after being opened.
                    item.Selected = false;
                }
                else
                {
                    item.handler.OpenSelection(item);
                }
            }
            inner = null;
            if (folders.Count > 0)
                Commns.MW.NewCurrentCollection(new MainWindow.CollectionDescriptor(folders, folders[0].Directory, String.Join(StringLookup.GetString(1778), folders.Select(GetDirInfoFolderName)), false, -1), false, false, false);
        }

        /// <summary>
        /// Resolves each path to an item by exact, case-sensitive full-name match against AllItems,
        /// and builds new items only for unmatched paths that exist. The deletion then runs on a
        /// new foreground thread.
        /// </summary>
        internal static void DeletePathsAsync(String[] paths, bool completely, bool silent = false, bool hideProgress = false)
        {
            ItemListView.FileItem CurrentItem;
            var Rebuilt = new List<ItemListView.FileItem>();
            Rebuilt.Capacity = paths.Length;
            foreach (String file in paths)
            {
                CurrentItem = Commns.ItemsC.AllItems.Find((x) => { return x.File is DirectoryInfo ? x.File.FullName == file : ((FileInfo)x.File).FullName == file; });
                if (CurrentItem == null)
                {
                    // Paths with no item are skipped unless something exists at them; only then
                    // is a new descriptor built.
                    if (!Commns.Exists(file))
                        continue;
                    CurrentItem = Commns.CreateFileItem(file);
                }
                Rebuilt.Add(CurrentItem);
            }
            // No thread is started when no path resolved, including when paths is empty.
            if (Rebuilt.Count > 0)
            {
                Thread deleter = new Thread(() => DeleteItems(Rebuilt.ToArray(), completely, silent, hideProgress));
                deleter.Start();
            }
        }

        /// <summary>
        /// Selected.ToArray() runs inside the lambda, so the selection is read when the new thread
        /// runs, not at the moment Delete is called.
        /// </summary>
        public static void Delete(bool completely)
        {
            SelectFocusedIfEmpty();
            Thread deleter = new Thread(() => DeleteItems(Commns.ItemsC.Selected.ToArray(), completely, false));
            deleter.Start();
        }
    }
}
