/*
 * Handles pasting from the clipboard, moving the focused item into a new folder, archiving, and
 * attaching files to an e-mail for the item list. The public entry points read state from Commns
 * on the calling thread, then fill a request or job object and start an unjoined Thread on it. The
 * static helpers below do the file work through TransferItems or a mail report. They report
 * results as notifyBox notifications and pass exceptions to Commns.ReportException instead of
 * rethrowing. Archiving keeps its undo state in shared fields guarded by locks.
 */
namespace CyteNo
{
    using App;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Media;
    using System.Text;
    using System.Threading;
    using System.Windows.Forms;

    public static partial class Handlers
    {
        #region Paste
        /// <summary>
        /// Returns true when the clipboard holds items, the current collection is not the recycle
        /// view, and path is an existing directory. Otherwise it falls back to two cases that
        /// ignore the clipboard: a path ending in \$RECYCLE.BIN (any case), or a bare drive such as
        /// "D:" whose slash-ended form exists. "C:\Temp" reaches the fallback only if a test above
        /// failed, and then gives false. Any exception also gives false.
        /// </summary>
        internal static bool CanPasteInto(string path)
        {
            try
            {
                if (Commns.ItemsC.ClipboardItems.Count > 0)
                {
                    // Commns.Exists runs before File.GetAttributes, so a missing path
                    // short-circuits instead of reaching the attribute read.
                    if ((Commns.MW.CurrentCollection.Type != CollectionType.Recycle) && Commns.Exists(path) && ((File.GetAttributes(path) & FileAttributes.Directory) == FileAttributes.Directory))
                    {
                        return true;
                    }
                }

                return path.EndsWith(@"\$RECYCLE.BIN", System.StringComparison.OrdinalIgnoreCase) || ((path.EndsWith(":", System.StringComparison.OrdinalIgnoreCase) ? Directory.Exists(Commns.WithEndSlash(path)) : false));
            }
            catch { return false; }
        }

        /// <summary>
        /// sender names the target folder. When it is empty, the target is the focused item's path
        /// when pasting into it, or the current collection's DefaultPath. If the collection is
        /// empty, the method returns without starting a thread.
        /// </summary>
        public static void Paste(bool into, string sender = "")
        {
            Thread PasteThread;
            {
                var request = new PasteRequest();
                request.into = into;
                request.folder = sender;
                if (sender.Length == 0)
                {
                    // A focused item with a linkedfl uses the linked target's full name rather
                    // than its own file path.
                    if ((Commns.ItemsC.Focused != null) && into) request.folder = ((Commns.ItemsC.Focused.linkedfl == null) ? Commns.ItemsC.Focused.File.FullName : Commns.ItemsC.Focused.linkedfl.FullName);
                    else if (Commns.MW.CurrentCollection.Collection.Count > 0) request.folder = Commns.MW.CurrentCollection.DefaultPath;
                    else return;
                }

                // The thread is started and not joined, so Paste returns at once. After a cut, the
                // clipboard is cleared on this thread while the paste may still be running.
                PasteThread = new Thread(request.PasteThread);
                PasteThread.Start();
            }    if (Commns.ItemsC.ClipboardCut) Clipboard.Clear();
        }

        static void PasteFilesFiltered(string folder, bool into, bool move, string[] paths)
        {
            try
            {
                {
                    int i = 0;
                    // Paths for which IsFileAvailable is true go into availablePaths, and those are
                    // the ones transferred. The remaining paths form missingPaths and are reported
                    // as not found.
                    var availablePaths = paths.Where(IsFileAvailable);
                    // availablePaths is a lazy query, so IsFileAvailable runs again on each
                    // Count(), ToArray() and foreach below. Except also drops duplicate paths from
                    // the missing set.
                    var missingPaths = paths.Except(availablePaths);
                    // The array is sized from one evaluation of the available paths and filled by
                    // the loop below, one slot per path.
                    ItemListView.FileItem[] srcItems = new ItemListView.FileItem[availablePaths.Count()];
                    if (missingPaths.Count() > 0)
                    {
                        // The clipboard is reset to just the available paths, keeping the current
                        // cut or copy mode, so a later paste does not list the missing ones again.
                        Commns.CutCopy(Commns.ItemsC.ClipboardCut, availablePaths.ToArray());
                        SystemSounds.Beep.Play();
                        {
                            var notification = new NotificationItem();
                            notification.Text = (missingPaths.Count() > 1 ? UiStrings.ClipboardItem : UiStrings.ClipboardItems) + @":
" + BuildNotificationText(missingPaths.ToList(), UiStrings.NotFound, true, true);
                            notification.Icon = SystemIcons.Error;
                            notification.Type = 100;
                            Commns.MW.notifyBox.AddMessage(notification);
                            // When every clipboard path was missing, the method stops after the
                            // notification and nothing is transferred.
                            if (availablePaths.Count() == 0) return;
                        }
                    }

                    foreach (string file in availablePaths)
                    {
                        // Reuses an existing list item whose linked target's full name equals the
                        // path exactly (ordinal ==). Otherwise a new item is created for the path.
                        srcItems[i] = Commns.ItemsC.AllItems.Find(item => (item.linkedfl != null) ? (item.linkedfl.FullName == file) : false) ?? Commns.CreateFileItem(file);
                        i++;
                    }

                    TransferItems(move, srcItems, folder, false, true, false, false, false);
                }
            }
            catch (Exception e) { Commns.ReportException(e); }
        }
        #endregion

        #region CreateNewItem
        /// <summary>
        /// Expects a focused item; there is no null check or catch here. The folder is named after
        /// the focused item without its extension, made unique in DefaultPath, then stripped of
        /// trailing spaces. For example, "Report.docx" gives "Report" if that name is free. The
        /// directory is created before the job thread starts.
        /// </summary>
        internal static void MoveToNewFolder()
        {
            Thread newItemThread;
            {
                var renameJob = new RenameJob();
                renameJob.NewestItemName = Commns.GetNotExistingName(Commns.MW.CurrentCollection.DefaultPath, Path.GetFileNameWithoutExtension(Commns.ItemsC.Focused.File.FullName), "");
                // Trailing spaces are removed one at a time after the unique name is chosen.
                while (renameJob.NewestItemName.EndsWith(" ", System.StringComparison.Ordinal))
                    renameJob.NewestItemName = renameJob.NewestItemName.Substring(0, renameJob.NewestItemName.Length - 1);
                TryCreateDirectory(Path.Combine(Commns.MW.CurrentCollection.DefaultPath, renameJob.NewestItemName));
                newItemThread = new Thread(renameJob.NewItemThread);
                newItemThread.Start();
            }
        }

        /// <summary>
        /// Moves the items into NewestItemName under the current collection's DefaultPath. It then
        /// polls every 50 ms for an active item with that name and reveals it when found. The loop
        /// ends when that item is found or when the current collection no longer has a directory
        /// equal to the DefaultPath argument.
        /// </summary>
        static void MoveIntoFolderAndReveal(ItemListView.FileItem[] srcItems, string NewestItemName, string DefaultPath)
        {
            ItemListView.FileItem item = null;
            try
            {
                TransferItems(true, srcItems, Path.Combine(Commns.MW.CurrentCollection.DefaultPath, NewestItemName), false, false, false, false, false);
                item = null;
                while (item == null && Commns.MW.CurrentCollection.Collection.Exists(dirInfo => DefaultPath == dirInfo.Directory))
                {
                    Thread.Sleep(50);
                    // ActiveItems is locked for each lookup, so the search and RevealItem see a
                    // list that cannot change under them.
                    lock (Commns.ItemsC.ActiveItems)
                    {
                        Predicate<ItemListView.FileItem> isNewItem = new Predicate<ItemListView.FileItem>(f => (f.linkedfl != null) ? string.Equals(NewestItemName, f.linkedfl.Name) : false);
                        item = Commns.ItemsC.ActiveItems.Find(isNewItem);
                        if (item != null)
                            Commns.ItemsC.RevealItem(item);
                    }
                }
            }
            catch (Exception e) { Commns.ReportException(e); }
        }

        internal static void DoNothing()
        {
        }
        #endregion

        #region Archive
        /// <summary>
        /// SelectFocusedIfEmpty runs first so an empty selection falls back to the focused item.
        /// Each distinct selected folder is removed from the Desk collection by exact Directory
        /// match. Desk is replaced with a new CollectionDescriptor only when something was removed,
        /// and then the archive thread starts.
        /// </summary>
        public static void Archive()
        {
            MainWindow.DirInfo i;
            bool refreshDesk;
            {
                var selection = new ArchiveSelection();
                SelectFocusedIfEmpty();
                selection.Selected = Commns.ItemsC.Selected;
                refreshDesk = false;
                foreach (string dir in selection.Selected.Where(IsFolder).Select(GetItemFilePath).Distinct())
                {
                    Predicate<MainWindow.DirInfo> matchesDir = (MainWindow.DirInfo dirInfo) => dirInfo.Directory == dir;
                    i = Commns.MW.Desk.Collection.Find(matchesDir);
                    if (i != null)
                    {
                        Commns.MW.Desk.Collection.Remove(i);
                        refreshDesk = true;
                    }
                }
                if (refreshDesk)
                    Commns.MW.Desk = new MainWindow.CollectionDescriptor(Commns.MW.Desk);
                var archiveThread = new Thread(selection.ArchiveThread);
                archiveThread.Start();
            }
        }

        /// <summary>
        /// Groups the items by parent directory and moves each group to one archive folder. That
        /// folder is the Desk entry's DefaultArchive when the directory is on Desk, or
        /// MW.Archive.DefaultPath otherwise. When a name already exists in the target, the source
        /// is first renamed in place to an unused name. Each old and new path pair is recorded so
        /// an undo can reverse the rename.
        /// </summary>
        static void ArchiveItemsWithUndo(ItemListView.FileItem[] srcItems)
        {
            IEnumerable<IGrouping<string, ItemListView.FileItem>> groups;
            string defaultPath = "";
            List<KeyValuePair<string, string>> renameUndo = new List<KeyValuePair<string, string>>();
            try
            {
                groups = srcItems.AsEnumerable().GroupBy(GetItemDirectoryPath);
                lock (archivedItemsTempLocker)
                {
                    // archivedItemsTemp is cleared under its lock at the start of every run, and
                    // the notification built below reads it afterwards.
                    archivedItemsTemp.Clear();
                    foreach (var grp in groups)
                    {
                        ItemListView.FileItem[] items = grp.ToArray();
                        {
                            Predicate<MainWindow.DirInfo> matchesGroup = (MainWindow.DirInfo dirInfo) => dirInfo.Directory == grp.Key;
                            MainWindow.DirInfo di = Commns.MW.Desk.Collection.Find(matchesGroup);
                            if (di != null)
                            {
                                defaultPath = di.DefaultArchive;
                            }
                            else
                            {
                                defaultPath = Commns.MW.Archive.DefaultPath;
                            }
                        }
                        for (int x = 0; x < items.Length; x++)
                        {
                            // Example: archiving "a.txt" into a folder that already has "a.txt"
                            // asks GetNotExistingName for a free name in the target. The source is
                            // renamed to that name in its own directory before the move.
                            if (Commns.Exists(Path.Combine(defaultPath, Path.GetFileName(items[x].File.FullName))))
                            {
                                string newName;
                                string extension;
                                if (items[x] is ItemListView.DirectoryItem)
                                {
                                    extension = items[x].File.Extension;
                                    newName = Commns.GetNotExistingName(defaultPath, Path.GetFileNameWithoutExtension(items[x].File.FullName), extension);
                                }
                                else
                                {
                                    extension = "";
                                    newName = Commns.GetNotExistingName(defaultPath, items[x].File.Name, extension);
                                }
                                // The new path stays in the source directory; only the name
                                // changes, so the following transfer no longer collides.
                                string newPath = Path.Combine(Path.GetDirectoryName(items[x].File.FullName), newName + extension);
                                renameUndo.Add(new KeyValuePair<string, string>(items[x].File.FullName, newPath));
                                RenameDirectory(items[x].File.FullName, newPath, false, "");
                                if (items[x] is ItemListView.DirectoryItem)
                                {
                                    items[x].File = new FileInfo(newPath);
                                }
                                else
                                {
                                    items[x].File = new DirectoryInfo(newPath);
                                }
                            }
                        }
                        // move is true here, so the group leaves its source directory; the other
                        // flags select how TransferItems runs this batch.
                        TransferItems(true, items, defaultPath, true, false, false, true, false);
                    }
                }

                lock (ArchivedItemsLocker)
                {
                    if (archivedItemsTemp.Count > 0)
                    {
                        List<string> itemNames = new List<string>();
                        foreach (var item in archivedItemsTemp)
                        {
                            // Each entry contributes its GetRenameOldPath value, so the
                            // notification lists items by their paths before any collision rename.
                            itemNames.AddRange(item.Select(GetRenameOldPath));
                        }
                        if (itemNames.Count > 0)
                        {
                            var notification = new NotificationItem();
                            notification.Icon = ImageResources.undo;
                            notification.Text = BuildNotificationText(itemNames, UiStrings.Archived, true, false);
                            notification.ButtonText = UiStrings.Undo;
                            // The button delegate and the shared UndoDelegate are set to the same
                            // handler in one assignment.
                            notification.ButtonDelegate = UndoDelegate = UndoArchivedItems;
                            notification.Type = 100;
                            Commns.MW.notifyBox.AddMessage(notification);
                            UndoText = UiStrings.UndoArchive;
                            // The undo state and the rename list are replaced together, so an undo
                            // reverses both the transfer and the renames of this run. The batches
                            // are copied, since the next run clears archivedItemsTemp.
                            archiveRenameUndo = renameUndo;
                            archivedItems = archivedItemsTemp.ToList();
                        }
                    }
                }
            }
            catch (Exception e) { Commns.ReportException(e); }
        }
        #endregion

        /// <summary>
        /// Locking increments JobsInWinkPipe once before the loop, and unlocking decrements it once
        /// after. Lock and unlock calls must be paired, or the counter drifts. On unlock, slots for
        /// items no longer in AllItems are set to null in the caller's array, so callers must skip
        /// nulls afterwards.
        /// </summary>
        static void SetLockedState(ref ItemListView.FileItem[] items, bool state)
        {
            if (state)
                Commns.ItemsC.JobsInWinkPipe++;
            for (int i = items.Count() - 1; i >= 0; i--)
            {
                items[i].Locked = state;
                if (!state)
                    if (!Commns.ItemsC.AllItems.Contains(items[i]))
                        items[i] = null;
            }
            if (!state)
                Commns.ItemsC.JobsInWinkPipe--;
        }
        /// <summary>
        /// Same contract as SetLockedState for ReadLocked, but without touching JobsInWinkPipe.
        /// Unlocking also nulls slots for items that have left AllItems.
        /// </summary>
        static void SetReadLockedState(ref ItemListView.FileItem[] items, bool state)
        {
            for (int i = items.Count() - 1; i >= 0; i--)
            {
                items[i].ReadLocked = state;
                if (!state)
                    if (!Commns.ItemsC.AllItems.Contains(items[i]))
                        items[i] = null;
            }
        }
        #region Email
        /// <summary>
        /// Selects the focused item if nothing is selected, then collects on a new thread. The
        /// apartment state must be set before Start, since SetApartmentState cannot change it once
        /// the thread runs. FinishCommand runs without waiting for that thread.
        /// </summary>
        internal static void AttachToEmail()
        {
            SelectFocusedIfEmpty();
            Thread collectThread = new Thread(SendSelectedByEmail);
            collectThread.SetApartmentState(ApartmentState.STA);
            collectThread.Start();
            Commns.FinishCommand();
        }

        /// <summary>
        /// Builds the attachment list, expanding folders recursively through EnumerateFiles with
        /// AllDirectories. Only the first 20 files are considered. A file is attached only if its
        /// full name survives a round trip through ASCII unchanged; the rest are reported as not
        /// attached. If no files were found, a warning with a beep is shown instead.
        /// </summary>
        static void SendItemsByEmail(List<ItemListView.FileItem> srcItems)
        {
            try
            {
                {
                    List<FileInfo> files = new List<FileInfo>();
                    foreach (ItemListView.FileItem item in srcItems)
                    {
                        if (item is ItemListView.DirectoryItem)
                        {
                            files.Add((FileInfo)item.File);
                        }
                        else { files.AddRange(((DirectoryInfo)item.File).EnumerateFiles(@"*", SearchOption.AllDirectories)); }
                    }

                    if (files.Count > 0)
                    {
                        var mail = new NameEncodingReport();
                        List<string> notAttached = new List<string>();
                        foreach (FileInfo file in files.Take(20))
                        {
                            {
                                Encoding unicode = Encoding.Unicode;
                                Encoding ascii = Encoding.ASCII;
                                // Encoding.ASCII replaces every non-ASCII character with '?'.
                                // "C:\ü.txt" comes back as "C:\?.txt", fails the ordinal
                                // comparison, and lands in notAttached.
                                byte[] asciiBytes = Encoding.Convert(unicode, ascii, unicode.GetBytes(file.FullName));
                                char[] asciiChars = new char[ascii.GetCharCount(asciiBytes, 0, asciiBytes.Length)];
                                ascii.GetChars(asciiBytes, 0, asciiBytes.Length, asciiChars, 0);
                                string asciiName = new string(asciiChars);
                                if (asciiName.Equals(file.FullName, System.StringComparison.Ordinal))
                                {
                                    mail.AddFile(file.FullName);
                                }
                                else notAttached.Add(file.FullName);
                            }
                        }
                        if (notAttached.Count > 0)
                        {
                            var notAttachedNotification = new NotificationItem();
                            notAttachedNotification.Text = BuildNotificationText(notAttached, UiStrings.NotAttached, true, true);
                            notAttachedNotification.Icon = SystemIcons.Warning;
                            Commns.MW.notifyBox.AddMessage(notAttachedNotification);
                        }
                        // The overflow count is the total minus the 20 considered; for example, 25
                        // files gives 5.
                        if (files.Count > 20)
                        {
                            var moreItemsNotification = new NotificationItem();
                            moreItemsNotification.Icon = SystemIcons.Warning;
                            moreItemsNotification.Text = UiStrings.FormatIndexMessage(files.Count - 20);
                            Commns.MW.notifyBox.AddMessage(moreItemsNotification);
                        }
                        if (files.Count > notAttached.Count)
                        {
                            // A non-empty string returned by SendMailPopup is shown as an error
                            // notification with a beep.
                            string attachedMsg = mail.SendMailPopup("", UiStrings.FilesAttached);
                            if (attachedMsg.Length > 0)
                            {
                                var errorNotification = new NotificationItem();
                                errorNotification.Icon = SystemIcons.Error;
                                errorNotification.Text = attachedMsg;
                                errorNotification.Type = 6;
                                Commns.MW.notifyBox.AddMessage(errorNotification);
                                SystemSounds.Beep.Play();
                            }
                        }
                        // One statistic is recorded per distinct item directory, not per file.
                        foreach (string directory in srcItems.Select(GetItemDirectory).Distinct())
                        {
                            RecordStatisticAsync(directory, directory, 1);
                        }
                    }
                    else
                    {
                        var noItemsNotification = new NotificationItem();
                        noItemsNotification.Icon = SystemIcons.Warning;
                        noItemsNotification.Text = UiStrings.NoEmailableItems;
                        noItemsNotification.Type = 7;
                        Commns.MW.notifyBox.AddMessage(noItemsNotification);
                        SystemSounds.Beep.Play();
                    }
                }
            }
            catch (Exception e) { Commns.ReportException(e); }
        }
        #endregion
    }
}
