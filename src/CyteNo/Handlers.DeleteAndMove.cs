/*
 * Deletes list items with a shell file operation, then sets up the undo and empty-folder
 * notifications, clears database tag rows for items that are now gone and flags previews for
 * refresh. It also purges aged entries from a shell folder and starts move or copy transfers on
 * background threads. DeleteItems keeps the items locked and their parent directories listed in
 * ItemsC.deleteDirectory for the whole run, and releases both in finally. It leaves deletedItems,
 * deletedTags, deletedFolder and UndoDelegate set, and later handlers read them.
 * DeleteEmptiedFolder acts on whatever folder the most recent delete stored.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using App;
using CyteNo;
using CyteNo.Properties;

namespace CyteNo
{
    public static partial class Handlers
    {
        /// <summary>
        /// removeCompletely skips the undo path, silent suppresses confirmation, the first-time
        /// warning and every notification, and hideProgress adds FOF_SILENT to whichever flag set
        /// is chosen.
        /// </summary>
        internal static void DeleteItems(ItemListView.FileItem[] ItemArray, bool removeCompletely, bool silent = false, bool hideProgress = false)
        {
            // Created before the try so the finally block can iterate it even when an exception
            // fires before the real list is built at the Distinct call.
            var deletedDirs = new List<string>();
            if (removeCompletely)
            {
                if (!silent)
                {
                    // The permanent-delete warning appears only once per settings store. Invoke
                    // blocks until the dialog code returns, and only then is the flag set.
                    if (!Settings.Default.DeleteCompletlyWarningDisplayed)
                    {
                        Commns.MW.Invoke(new Action(ShowPermanentDeleteWarning));
                        Settings.Default.DeleteCompletlyWarningDisplayed = true;
                    }
                }
            }

            try
            {
                // Passed by ref and paired with the unlock in finally, so items stay locked even
                // when the method returns early after a failed shell operation.
                SetLockedState(ref ItemArray, true);

                var IsDir = ItemArray.Any(IsFolderItem);

                var paths = ItemArray.Select(GetItemFullPath).ToArray();

                deletedDirs = paths.Select(GetParentDirectory).Distinct().ToList();
                // deleteDirectory is shared, so it is only touched under its locker. List.Remove
                // in finally drops one occurrence per entry, so two overlapping deletes of the
                // same folder each remove only their own entry.
                lock (Commns.ItemsC.deleteDirectoryLocker)
                {
                    Commns.ItemsC.deleteDirectory.AddRange(deletedDirs);
                }

                // An item outside the document drive cannot go to the recycle bin, so one such path
                // turns the whole batch into a permanent delete, and no undo is offered later.
                if (!removeCompletely)
                    removeCompletely = paths.Any(IsOutsideDocumentDrive);

                var fo = new ShellLib.ShellFileOperation();
                fo.Operation = ShellLib.ShellFileOperation.FileOperations.FO_DELETE;

                // Permanent and not silent shows the shell confirmation without undo. Silent skips
                // confirmation and undo. DeleteAlwaysAsk confirms with undo, and the default
                // deletes to undo with no prompt.
                if (removeCompletely && !silent)
                    fo.OperationFlags = ShellLib.ShellFileOperation.ShellFileOperationFlags.FOF_WANTNUKEWARNING;
                else if (silent)
                    fo.OperationFlags = ShellLib.ShellFileOperation.ShellFileOperationFlags.FOF_NOCONFIRMATION | ShellLib.ShellFileOperation.ShellFileOperationFlags.FOF_WANTNUKEWARNING;
                else if (CyteNo.Properties.Settings.Default.DeleteAlwaysAsk)
                    fo.OperationFlags = ShellLib.ShellFileOperation.ShellFileOperationFlags.FOF_ALLOWUNDO | ShellLib.ShellFileOperation.ShellFileOperationFlags.FOF_WANTNUKEWARNING;
                else
                    fo.OperationFlags = ShellLib.ShellFileOperation.ShellFileOperationFlags.FOF_NOCONFIRMATION | ShellLib.ShellFileOperation.ShellFileOperationFlags.FOF_ALLOWUNDO | ShellLib.ShellFileOperation.ShellFileOperationFlags.FOF_WANTNUKEWARNING;

                if (hideProgress)
                    fo.OperationFlags |= ShellLib.ShellFileOperation.ShellFileOperationFlags.FOF_SILENT;

                fo.SourceFiles = paths;

                bool operationcompleted = false;
                try
                {
                    operationcompleted = fo.DoOperation();
                }
                catch (Exception ex)
                {
                    Commns.ReportException(ex, false);
                    return;
                }

                // A false result skips the notifications only. The tag cleanup below still runs,
                // because it checks each path on disk.
                if (operationcompleted)
                {
                    if (IsDir)
                        Commns.MW.Invoke(new Action(Commns.MW.RefreshListviewNoThread));
                    if (!silent)
                    {
                        // The first item decides the kind for the whole batch. Normal items keep
                        // only the paths that vanished, so cancelled ones are not undone.
                        // DeletedItem batches use GetDeletedFullName instead.
                        lock (DeletedItemsLocker)
                        {
                            // Undo delete.
                            if (!(ItemArray[0] is ItemListView.DeletedItem))
                                deletedItems = new List<string>(paths.Where(IsMissing));
                            else
                                deletedItems = ItemArray.Select(GetDeletedFullName).ToList();

                            if (deletedItems.Count > 0)
                            {
                                // Records whether the view showing during the delete was the
                                // Frequent or Recent collection, for later use by the restore
                                // code.
                                AddDeletedItems = (Commns.MW.CurrentCollection.Type == CollectionType.Frequent || Commns.MW.CurrentCollection.Type == CollectionType.Recent);
                                // Only tags of items that had tags and whose file is now missing
                                // are kept for restoring.
                                deletedTags =
                                    ItemArray.Where(HasTagsAndMissingFile)
                                        .Select(MakeTagTuple).ToList();

                                var d = new NotificationItem
                                {
                                    Text =
                                        BuildNotificationText(deletedItems, UiStrings.Deleted,
                                                                  true, false)
                                };

                                // When every deleted item shared one parent and that folder is now
                                // empty, a second notification offers to delete it. Deleting
                                // C:\x\a.txt and C:\x\b.txt from an otherwise empty C:\x stores
                                // C:\x in deletedFolder.
                                var dir = deletedItems.Select(GetParentPath).Distinct().ToArray();

                                if (dir.Length == 1)
                                {
                                    if (Directory.GetFileSystemEntries(dir[0]).Length == 0)
                                    {
                                        deletedFolder = dir[0];

                                        var db = new NotificationItem
                                        {
                                            Text = UiStrings.WrapLabel(Path.GetFileName(dir[0])),
                                            Icon = SystemIcons.Question,
                                            ButtonText = UiStrings.Delete,
                                            Type = 15,
                                            ButtonDelegate = DeleteEmptiedFolder
                                        };

                                        Commns.MW.notifyBox.AddMessage(db);
                                    }
                                }

                                // Undo is offered only for recycle-bin deletes. A permanent delete
                                // sets UndoDelegate to null so an earlier delete's undo cannot be
                                // triggered against this batch.
                                if (!removeCompletely)
                                {
                                    d.Icon = ImageResources.undo;
                                    d.ButtonText = UiStrings.Undo;
                                    Action action = RestoreDeletedItemsAsync;
                                    d.ButtonDelegate = action;
                                    UndoDelegate = action;
                                    UndoText = UiStrings.UndoDelete;
                                }
                                else
                                {
                                    d.Icon = SystemIcons.Information;
                                    UndoDelegate = null;
                                }

                                d.Type = 100;

                                Commns.MW.notifyBox.AddMessage(d);
                            }
                        }
                    }
                }

                // Walks the items from last to first; ItemArray and paths share one index, so this
                // assumes both arrays have the same length and order. Only items that are gone
                // lose their tags and links; those of a cancelled or failed delete are kept.
                for (int i = paths.Length - 1; i >= 0; i--)
                {
                    if (ItemArray[i].Tags.Count > 0 && IsMissing(paths[i]))
                    {
                        // Files carrying tag 1 also have their links removed on the UI thread
                        // before the database rows go.
                        if (ItemArray[i].Tags.Contains(1L))
                            Commns.MW.Invoke(new Action<string>(Commns.MW.RemoveLinks), ItemArray[i].File.FullName);

                        try
                        {
                            // Each item opens its own context inside EOCLocker, so database access
                            // from other threads is serialized with this cleanup.
                            lock (Commns.EOCLocker)
                            {
                                using (var eo = new EntityObjectContext(Commns.EntityConnectionString))
                                {
                                    // Get the tag that matches this file and remove it 
                                    // from the DB.
                                    var tag = eo.data.Where(data => data.files.path == ItemArray[i].File.FullName).ToList();

                                    // The CriticalTimes rows whose dataid points at a data row are
                                    // deleted before that row, and each deletion is saved at once.
                                    // A failure is swallowed by the empty catch, so the loop moves
                                    // on to the next item.
                                    foreach (var data in tag)
                                    {
                                        // Get all CriticalTimes with a dataid equal to the tag.
                                        var critTimes = eo.CriticalTimes.Where(CritTimes => CritTimes.dataid == data.id);

                                        foreach (var critTime in critTimes)
                                        {
                                            eo.CriticalTimes.DeleteObject(critTime);
                                            eo.SaveChanges();
                                        }

                                        eo.data.DeleteObject(data);
                                        eo.SaveChanges();
                                    }
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }

                fo = null;

                lock (Commns.ItemsC.AllItemsLock)
                {
                    var UpdatedPreviews = false;
                    // Only the first item found in each affected directory is flagged. ResetUpdate
                    // runs once, and only if at least one directory still had an item in AllItems.
                    foreach (var sourceDir in deletedDirs)
                    {
                        var match = Commns.ItemsC.AllItems.FirstOrDefault(item => Path.GetDirectoryName(item.File.FullName) == sourceDir);
                        if (match != null)
                        {
                            UpdatedPreviews = true;
                            match.UpdatePreview = true;
                        }
                    }

                    if (UpdatedPreviews)
                        Commns.ItemsC.ResetUpdate();
                }
            }
            catch (Exception ex)
            {
                Commns.ReportException(ex);
            }
            finally
            {
                // Runs on success, failure and the early return alike, so every directory added
                // above is removed again.
                lock (Commns.ItemsC.deleteDirectoryLocker)
                {
                    foreach (var directory in deletedDirs)
                    {
                        Commns.ItemsC.deleteDirectory.Remove(directory);
                    }
                }

                SetLockedState(ref ItemArray, false);
            }
        }

        internal static void PurgeOldRecycledFiles()
        {
            Shell32.Shell shell = null;
            Shell32.Folder folder = null;
            var oldfiles = new List<string>();
            try
            {
                shell = new Shell32.Shell();
                folder = shell.NameSpace("::{645FF040-5081-101B-9F08-00AA002F954E}");
                // Capacity is sized to the folder's item count, the upper bound of what can be
                // collected.
                oldfiles.Capacity = folder.Items().Count;

                foreach (Shell32.FolderItem item in folder.Items())
                {
                    // Only file-system items are checked, since File.GetLastAccessTime needs a
                    // real path.
                    if (item.IsFileSystem == true)
                    {
                        var accessed = File.GetLastAccessTime(item.Path);
                        // DateTime.Today is midnight, so the cutoff is 90 days before midnight
                        // today. An item last accessed on that exact day is kept, and one accessed
                        // a day earlier is purged.
                        if (accessed < DateTime.Today.AddDays(-90))
                            oldfiles.Add(item.Path);
                    }
                }

                if (oldfiles.Count > 0)
                    DeletePathsAsync(oldfiles.ToArray(), true, true, false);

                // Reached only when enumeration did not throw. A failure leaves LastRecycleCheck
                // unchanged, so the check can run again.
                Settings.Default.LastRecycleCheck = DateTime.Today;
                Commns.RestartPropertiesSaveTimer();
            }
            catch
            {
            }
            finally
            {
                // Releases both COM objects even when enumeration threw.
                Commns.ReleaseComObject(shell, folder, null);
            }
        }

        internal static void DeleteEmptiedFolder()
        {
            // Non-permanent and not silent, so this delete goes through the normal flag choice and
            // notifications.
            DeletePathsAsync(new[] { deletedFolder }, false, false, false);
        }

        internal static void MoveToDefaultFolder(bool move)
        {
            // Done first because MoveItems copies the current selection, so the focused item is
            // included when nothing is selected.
            SelectFocusedIfEmpty();
            MoveItems(move, Commns.MW.Desk.DefaultPath);
            // Runs right after the transfer thread starts, not after it finishes.
            Commns.ResetAllPreviews();
        }

        internal static void MoveItems(bool move, string destination)
        {
            // The selection is copied before the thread starts, so later selection changes do
            // not affect this move.
            var its = Commns.ItemsC.Selected.ToArray();
            var thread = new Thread(() =>
            {
                TransferItems(move, its, destination);
            });
            thread.Start();
        }

        internal static void MoveItems(bool move, string destination, string[] files, bool undoOperation = false)
        {
            // One slot per path, filled in order, so items[i] always matches files[i].
            var items = new ItemListView.FileItem[files.Count()];

            for (var i = 0; i < files.Length; i++)
            {
                // Known items are reused. Paths not in AllItems get a wrapper object, with folders
                // wrapped as FolderItem and files as DirectoryItem.
                items[i] = Commns.ItemsC.AllItems.Find(_item => _item.File.FullName == files[i]);
                if (items[i] == null)
                {
                    // FileInfo.Attributes also reads a directory's attributes, so this test tells
                    // folders from files without a separate existence check.
                    if ((new FileInfo(files[i]).Attributes & FileAttributes.Directory) == FileAttributes.Directory)
                        items[i] = new ItemListView.FolderItem(new DirectoryInfo(files[i]));
                    else
                        items[i] = new ItemListView.DirectoryItem(new FileInfo(files[i]));
                }
            }

            var thread = new Thread(() =>
            {
                // undoOperation is passed in two argument positions, and the other flag is fixed
                // to false.
                TransferItems(move, items, destination, undoOperation, false, undoOperation);
            });
            thread.Start();
        }
    }
}
