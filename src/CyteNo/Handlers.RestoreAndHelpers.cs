/*
 * Moves files from the Windows Recycle Bin back to their recorded original paths, undoes recorded
 * renames, registers newly created files for an undo notification, and lets the user edit a stored
 * critical time through a dialog. Restoring and rename undo each hold the lock over their own list
 * while ShellFileOperation moves run. A restored file may be put back into the item view under
 * AllItemsLock, with the tags saved at deletion applied again. Paths that cannot be handled are
 * reported through the main window's notification box. The one-line helpers at the end wrap path
 * lookups, existence checks and type tests over file items, rename pairs and directory entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Data.Objects;
using System.Data.Entity;
using Microsoft.Win32;
using ShellLib;
using App;

namespace CyteNo
{
    public static partial class Handlers
    {
        #region Methods

        /// <summary>
        /// DeletedItemsLocker is held for the whole run. For each original path the Recycle Bin is
        /// searched, and when several entries match, the one with the latest last-access time wins:
        /// two entries for C:\a.txt accessed at 10:00 and 10:05 lead to the 10:05 one being moved
        /// back. Paths with no match are gathered and reported together at the end. Any exception
        /// not caught per item is reported with ReportException's default arguments.
        /// </summary>
        static void RestoreDeletedItems()
        {
            try
            {
                List<string> couldNotFind = new List<string>();

                lock (DeletedItemsLocker)
                {
                    // One operation object serves every item; its source, destination, operation
                    // and flags are set again before each DoOperation.
                    ShellFileOperation fileOp = new ShellFileOperation();

                    foreach (string item in deletedItems)
                    {
                        // An empty destination means no matching bin entry was found, which sends
                        // the item to couldNotFind below.
                        string destination = "";

                        DateTime latest = DateTime.MinValue;
                        Shell32.Shell objShell = null;
                        Shell32.Folder recycleBin = null;
                        // Errors while enumerating the bin are swallowed, so a failure leaves
                        // destination empty and the item is counted as not found.
                        try
                        {
                            objShell = new Shell32.Shell();
                            {
                                // Special folder 10 is the shell's Recycle Bin namespace.
                                recycleBin = objShell.NameSpace(10);

                                //cycle through each object in the namespace
                                foreach (Shell32.FolderItem fi in recycleBin.Items())
                                {
                                    // Detail column 1 joined with the entry's name must equal the
                                    // recorded original path, ignoring case.
                                    if (String.Equals(Path.Combine(recycleBin.GetDetailsOf(fi, 1), fi.Name), item, StringComparison.OrdinalIgnoreCase))
                                    {
                                        DateTime current = new FileInfo(fi.Path).LastAccessTime;
                                        if (current > latest)
                                        {
                                            latest = current;
                                            destination = fi.Path;
                                        }
                                    }
                                }
                            }
                        }
                        catch { }
                        finally
                        {
                            // Runs even when enumeration throws, so objShell or recycleBin may
                            // still be null here.
                            Commns.ReleaseComObject(objShell, recycleBin);
                        }

                        if (destination.Length > 0)
                        {
                            try
                            {
                                fileOp.SourceFiles = new string[] { destination };
                                fileOp.DestFiles = new string[] { item };
                                fileOp.Operation = ShellFileOperation.FileOperations.FO_MOVE;
                                // With rename-on-collision, a file already sitting at the original
                                // path is kept and the restored one gets a new name instead of
                                // overwriting it.
                                fileOp.OperationFlags = ShellFileOperation.ShellFileOperationFlags.FOF_RENAMEONCOLLISION;
                                fileOp.DoOperation();

                                // With AddDeletedItems set, the restored file always joins the
                                // view here; otherwise it joins only through the tag check further
                                // down.
                                if (AddDeletedItems)
                                    AddItemToCollections(Commns.CreateFileItem(item));


                                // Each deletedTags entry pairs tag ids (Item1) with the original
                                // path (Item2); the first entry matching the path, ignoring case,
                                // is used.
                                var savedTags = deletedTags.FirstOrDefault((x) => String.Equals(x.Item2, item, StringComparison.OrdinalIgnoreCase));
                                if (savedTags != null)
                                {
                                    lock (Commns.ItemsC.AllItemsLock)
                                    {

                                        // An item already listed under this deleted path takes the
                                        // tags, so no second entry is made for it; otherwise a
                                        // fresh item is created.
                                        var restoredItem = Commns.ItemsC.AllItems.Find((x) => String.Equals(x.FullNameDeleted, item, StringComparison.OrdinalIgnoreCase));

                                        if (restoredItem == null)
                                            restoredItem = Commns.CreateFileItem(item);

                                        restoredItem.ClipIcon = ClipIconKind.None;
                                        // A new list is built from the saved ids, so later changes
                                        // to the item's tags leave the deletedTags entry
                                        // untouched.
                                        restoredItem.Tags = new List<long>(savedTags.Item1);
                                        // The tags are known, so the update loop reads only the
                                        // clipboard state, not the rows still being saved.
                                        restoredItem.TagsUpdated = true;
                                        restoredItem.ClipIcon = ClipIconKind.Null;
                                        if (!AddDeletedItems)
                                        {
                                            // Only added when the current collection's tags share
                                            // at least one id with the saved ones.
                                            // AddItemToCollections takes AllItemsLock again, which
                                            // is allowed because the same thread already holds it.
                                            if (Commns.MW.CurrentCollection.Tags.Exists((x) => savedTags.Item1.Contains(x)))
                                                AddItemToCollections(restoredItem);
                                        }
                                    }
                                }

                            }
                            catch (Exception ex)
                            {
                                // A failed restore is reported with false and the loop goes on to
                                // the next item.
                                Commns.ReportException(ex, false);
                            }
                        }
                        else
                            couldNotFind.Add(item);
                    }

                    // All missing paths go into a single error notification.
                    if (couldNotFind.Count > 0)
                    {
                        var notifyWarning = new NotificationItem();
                        notifyWarning.Text = BuildNotificationText(couldNotFind, UiStrings.NotFoundInRecycleBin);
                        notifyWarning.Icon = System.Drawing.SystemIcons.Error;
                        Commns.MW.notifyBox.AddMessage(notifyWarning);
                    }
                }

            }
            catch (Exception ex)
            {
                Commns.ReportException(ex);
            }
        }

        /// <summary>
        /// The item goes into both AllItems and ActiveItems, then the scroll bar is updated and the
        /// view reveals it. RestoreDeletedItems calls this while already holding AllItemsLock.
        /// </summary>
        static void AddItemToCollections(ItemListView.FileItem item)
        {
            lock (Commns.ItemsC.AllItemsLock)
            {

            Commns.ItemsC.AllItems.Add(item);
            Commns.ItemsC.ActiveItems.Add(item);
            Commns.ItemsC.UpdateScrollBar();
            Commns.ItemsC.RevealItem(item);
            }
        }

        /// <summary>
        /// The undo runs on a new thread so the caller returns at once; the thread is not marked as
        /// background.
        /// </summary>
        internal static void StartRenameUndo()
        {
            Thread workerThread = new Thread(() => { UndoRenames(); });
            workerThread.Start();
        }

        /// <summary>
        /// renameUndo maps each old path (Key) to its new path (Value). Every Value that still
        /// exists is moved back to its Key; a missing one produces an error notification naming the
        /// file. A failed move is reported with false without stopping the loop, and renameUndoLock
        /// is held throughout.
        /// </summary>
        static void UndoRenames()
        {
            lock (renameUndoLock)
            {
                foreach (var item in renameUndo)
                {
                    if (Commns.Exists(item.Value))
                    {
                        try
                        {
                            ShellFileOperation fileOp = new ShellFileOperation();
                            fileOp.SourceFiles = new string[] { item.Value };
                            fileOp.DestFiles = new string[] { item.Key };
                            fileOp.Operation = ShellFileOperation.FileOperations.FO_MOVE;
                            fileOp.OperationFlags = ShellFileOperation.ShellFileOperationFlags.FOF_WANTNUKEWARNING;
                            fileOp.DoOperation();

                        }
                        catch (Exception ex)
                        {
                            Commns.ReportException(ex, false);
                        }
                    }
                    else
                    {
                        var notifyWarning = new NotificationItem();
                        notifyWarning.Text = UiStrings.WrapNote(Path.GetFileName(item.Value));
                        notifyWarning.Icon = System.Drawing.SystemIcons.Error;
                        Commns.MW.notifyBox.AddMessage(notifyWarning);
                    }
                }
            }
        }

        /// <summary>
        /// Passes straight through to UiStrings.BuildFileListText, with singleForm defaulting to
        /// true and full to false.
        /// </summary>
        internal static string BuildNotificationText(List<string> files, string text, bool singleForm = true, bool full = false)
        {
            return UiStrings.BuildFileListText( files, text, singleForm, full);
        }

        /// <summary>
        /// An empty list is ignored, leaving createdItems, UndoDelegate and UndoText as they were.
        /// Otherwise the caller's list itself is stored, not a copy, and both the notification's
        /// Undo button and UndoDelegate point at DeleteCreatedItems.
        /// </summary>
        internal static void SetCreatedItems(List<string> paths)
        {
            lock (createdItemsLocker)
            {
                if (paths.Count > 0)
                {
                    createdItems = paths;

                    var notifyCreated = new NotificationItem();
                    notifyCreated.Icon = ImageResources.undo;
                    notifyCreated.Text = BuildNotificationText(createdItems, UiStrings.Created, true);
                    notifyCreated.ButtonText = UiStrings.Undo;
                    notifyCreated.ButtonDelegate = UndoDelegate = new Action(DeleteCreatedItems);

                    notifyCreated.Type = 100;

                    Commns.MW.notifyBox.AddMessage(notifyCreated);

                    UndoText = UiStrings.UndoItemCreation;
                }
            }
        }

        /// <summary>
        /// EOCLocker stays held while the dialog is open, so other code waiting on that lock waits
        /// until the user closes it. The dialog starts at the stored event time; on OK the row with
        /// the matching id gets the new time and is saved, while on any other result nothing is
        /// written. The main window's list is refreshed on a task after the lock is released,
        /// whether or not anything changed.
        /// </summary>
        internal static void ChangeCriticalTime()
        {
            lock (Commns.EOCLocker)
            {
                using (EntityObjectContext c = new EntityObjectContext( Commns.EntityConnectionString))
                {
                   

                    var changeTime = new ChangeDateTime(ChangesCriticalTimes.eventtime.Value);
                    if (changeTime.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        CriticalTimes ct = c.CriticalTimes.FirstOrDefault((x) => x.id == ChangesCriticalTimes.id);
                        ct.eventtime = changeTime.Time;

                        c.SaveChanges();

                      }
                    // The dialog is disposed whichever button closed it.
                    changeTime.Dispose();
                }

            }

            
            Task.Factory.StartNew(() => { Commns.MW.UpdateChangeCriticalTimes(); });
        }
        #endregion


        private static string GetItemFullName(ItemListView.FileItem item) { return item.File.FullName; }
        private static void RefreshMainWindow() { Commns.MW.InitializeWindow(); }
        private static void ReloadCurrentFolder() { ShowSystemFiles(); }
        private static string GetDirInfoFolderName(MainWindow.DirInfo dir) { return System.IO.Path.GetFileName(dir.Directory); }
        private static bool IsFolderItem(ItemListView.FileItem item) { return item is ItemListView.FolderItem; }
        private static string GetItemFullPath(ItemListView.FileItem item) { return item.File.FullName; }
        private static string GetParentDirectory(string path) { return System.IO.Path.GetDirectoryName(path); }
        private static bool IsOutsideDocumentDrive(string path) { return !IsInDocumentDrive(path); }
        private static bool IsMissing(string path) { return !Commns.Exists(path); }
        private static string GetDeletedFullName(ItemListView.FileItem item) { return ((ItemListView.DeletedItem)item).FullNameDeleted; }
        /// <summary>
        /// Untagged items return false without touching the disk; tagged ones return true only when
        /// their file is gone.
        /// </summary>
        private static bool HasTagsAndMissingFile(ItemListView.FileItem item) { if (item.Tags.Count > 0) return !Commns.Exists(item.File.FullName); return false; }
        private static Tuple<List<long>, string> MakeTagTuple(ItemListView.FileItem item) { return new Tuple<List<long>, string>(item.Tags, item.File.FullName); }
        private static string GetParentPath(string path) { return System.IO.Path.GetDirectoryName(path); }
        private static string GetRenameOldName(KeyValuePair<string, string> pair) { return pair.Key; }
        private static string GetRenameOldDirectory(string path) { return System.IO.Path.GetDirectoryName(path); }
        private static bool IsFileAvailable(string path) { return Commns.Exists(path); }
        private static void SendSelectedByEmail() { SendItemsByEmail(Commns.ItemsC.Selected.ToList()); }
        private static string GetItemDirectory(ItemListView.FileItem item) { return System.IO.Path.GetDirectoryName(item.File.FullName); }
        private static bool IsFolder(ItemListView.FileItem item) { return item is ItemListView.FolderItem; }
        private static string GetItemFilePath(ItemListView.FileItem item) { return item.File.FullName; }
        private static string GetItemDirectoryPath(ItemListView.FileItem item) { return System.IO.Path.GetDirectoryName(item.File.FullName); }
        private static string GetRenameOldPath(KeyValuePair<string, string> pair) { return pair.Key; }
        private static string GetParentFolderPath(string path) { return System.IO.Path.GetDirectoryName(path); }
        private static bool IsReadOnlyPath(string path) { return Commns.IsReadOnly(path); }
        private static string GetPathRoot(string path) { return GetDestinationRoot(path); }
        /// <summary>
        /// Paths beginning with lookup string 215 are reported as not optical without any drive
        /// query; others are tested by the drive type of their root.
        /// </summary>
        private static bool IsOpticalDrivePath(string path) { if (!path.StartsWith(StringLookup.GetString(215), StringComparison.Ordinal)) return new System.IO.DriveInfo(System.IO.Path.GetPathRoot(path)).DriveType == System.IO.DriveType.CDRom; return false; }
        private static string GetItemPathKey(ItemListView.FileItem item) { return item.File.FullName; }
        private static void RestoreSelectedItems() { RestoreDeletedItems(Commns.ItemsC.Selected.ToArray()); }
        private static string GetDeletedItemName(ItemListView.FileItem item) { return ((ItemListView.DeletedItem)item).FullNameDeleted; }
        private static bool IsPathAvailable(string path) { return Commns.Exists(path); }
        private static string GetItemPathName(ItemListView.FileItem item) { return item.File.FullName; }
        private static string GetParentDirectoryName(string path) { return System.IO.Path.GetDirectoryName(path); }
        private static MainWindow.DirInfo CreateDirInfo(string path) { return new MainWindow.DirInfo(path, true); }
        private static string GetDirInfoDisplayName(MainWindow.DirInfo dir) { return Commns.DirectoryDisplayName(dir.Directory); }
        /// <summary>
        /// Reads PasteItems[0], so PasteItems must not be empty; the comparison here is
        /// case-sensitive, unlike IsPasteDirectory below.
        /// </summary>
        private static bool IsPasteTarget(MainWindow.DirInfo dir) { return string.Equals(dir.Directory, System.IO.Path.GetDirectoryName(Commns.ItemsC.PasteItems[0])); }
        /// <summary>
        /// Only Normal-type history entries are searched; any other type returns false.
        /// </summary>
        private static bool ShowsPasteDirectory(TabDescriptor tab) { if (tab.CurrentHistory.Type == CollectionType.Normal) return tab.CurrentHistory.Collection.Exists(IsPasteDirectory); return false; }
        private static bool IsItemSelected(ItemListView.FileItem item) { return item.Selected; }
        /// <summary>
        /// Same test as IsPasteTarget but ignoring case, and it also needs PasteItems to hold at
        /// least one path.
        /// </summary>
        private static bool IsPasteDirectory(MainWindow.DirInfo dir) { return string.Equals(dir.Directory, System.IO.Path.GetDirectoryName(Commns.ItemsC.PasteItems[0]), StringComparison.OrdinalIgnoreCase); }
        /// <summary>
        /// Checks for a file with the pair's old file name inside copiedDestination.
        /// </summary>
        private static bool IsCopyPresent(KeyValuePair<string, string> pair) { return Commns.Exists(System.IO.Path.Combine(copiedDestination, System.IO.Path.GetFileName(pair.Key))); }
        private static string GetRenameNewName(KeyValuePair<string, string> pair) { return pair.Value; }
        private static bool IsRenameTargetMissing(KeyValuePair<string, string> pair) { return !Commns.Exists(pair.Value); }
        private static string GetRenameOldDirectoryPath(KeyValuePair<string, string> pair) { return System.IO.Path.GetDirectoryName(pair.Key); }
        private static string GetRenameNewPath(KeyValuePair<string, string> pair) { return pair.Value; }
        /// <summary>
        /// Without the recursive flag, Directory.Delete throws when the directory is not empty.
        /// </summary>
        private static void DeleteDirectory(string path) { System.IO.Directory.Delete(path); }
    }
}
