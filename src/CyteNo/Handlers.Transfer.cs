/*
 * Copies or moves selected items into a destination folder through a shell file operation, then
 * records what actually arrived in shared static state for the undo, paste-selection and
 * link-creation handlers. Items already in the destination are duplicated under a free name on
 * copy, and shortcut targets are collected for a links notice. Selected items stay locked from the
 * start of the transfer until its finally block, and the destination stays registered as busy for
 * the same span. Smaller helpers show a permanent-delete warning and a properties dialog, and
 * decide whether dragged data may be dropped on a path.
 */
using System;
using ShellLib;
using System.IO;
using System.Data.SqlServerCe;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Media;
using System.Runtime.InteropServices;
using System.Linq;
using System.Drawing;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using CyteNo.Properties;
using System.Data;
using System.Collections.Concurrent;
using App;

namespace CyteNo
{
    public static partial class Handlers
    {
        /// <summary>
        /// Runs the whole transfer synchronously. The flags change what gets recorded: tempCopy
        /// keeps the undo state untouched, archiveTemp sends the confirmed pairs to
        /// archivedItemsTemp, toPasteItems fills the paste-selection list, and rename asks the
        /// shell to rename on collision.
        /// </summary>
        static void TransferItems(
            bool move, ItemListView.FileItem[] filesAndDirectories, string destination,
            bool rename = false,
            bool toPasteItems = false,
            bool tempCopy = false,
            bool archiveTemp = false,
            bool newDir = false)
        {
            // The destination is held in the shared busy set for the whole call, and the finally
            // block removes it again even when the transfer throws.
            lock (Commns.ItemsC.destinationDirectoryLocker)
                Commns.ItemsC.destinationDirectory.Add(destination);

            List<string> linkDirs = new List<string>();

            try
            {

                // A move takes a full lock on the items and a copy takes only a read lock; the
                // finally block releases the same kind.
                if (move)
                    SetLockedState(ref filesAndDirectories, true);
                else
                    SetReadLockedState(ref filesAndDirectories, true);


                List<string> sourceItems = new List<string>();
                List<string> duplicateItems = new List<string>();

                // Items are split by parent folder, compared case-insensitively. Copying
                // C:\A\x.txt into C:\A puts it in duplicateItems, while copying it into D:\B puts
                // it in sourceItems. A move into its own folder has nothing to do, so that item is
                // unlocked at once.
                for (var i = 0; i < filesAndDirectories.Count(); i++)
                    if (string.Equals(Path.GetDirectoryName(filesAndDirectories[i].File.FullName), destination, StringComparison.OrdinalIgnoreCase))
                    {
                        if (move)
                            filesAndDirectories[i].Locked = false;
                        else
                            duplicateItems.Add(filesAndDirectories[i].File.FullName);
                    }
                    else
                    {
                        sourceItems.Add(filesAndDirectories[i].File.FullName);
                        // The shortcut's target goes to linkDirs; an empty target string is
                        // skipped.
                        if (filesAndDirectories[i].File.FullName.EndsWith(Constants.lnkExtension, StringComparison.OrdinalIgnoreCase))
                        {
                            string dir = Commns.GetShortcutTarget(filesAndDirectories[i].File.FullName);
                            if (dir.Length > 0)
                                linkDirs.Add(dir);
                        }
                    }

                ShellFileOperation shFileOp = new ShellFileOperation();

                if (sourceItems.Count > 0)
                {
                    string[] sourceFiles = sourceItems.ToArray();
                    // Each destination path is the destination folder plus the source file name,
                    // so C:\A\x.txt into D:\B becomes D:\B\x.txt. The later checks test exactly
                    // these computed paths.
                    string[] destinationFiles = sourceItems.Select(item => Path.Combine(destination, Path.GetFileName(item))).ToArray();

                    // Focus goes to the first new path only when pasting into the current
                    // collection's default folder.
                    if (toPasteItems && string.Equals(destination, Commns.MW.CurrentCollection.DefaultPath, StringComparison.OrdinalIgnoreCase))
                        Commns.ItemsC.FileToBeFocused = destinationFiles[0];

                    shFileOp.SourceFiles = sourceFiles;
                    shFileOp.DestFiles = destinationFiles;

                    if (!move)
                        shFileOp.Operation = ShellFileOperation.FileOperations.FO_COPY;
                    else
                        shFileOp.Operation = ShellFileOperation.FileOperations.FO_MOVE;

                    if (rename)
                        shFileOp.OperationFlags =
                            shFileOp.OperationFlags |
                            ShellFileOperation.ShellFileOperationFlags.FOF_RENAMEONCOLLISION;

                    // The return value is not used here; whether each item arrived is judged item
                    // by item below.
                    shFileOp.DoOperation();

                    HashSet<string> sourceDirs = new HashSet<string>();

                    // The undo fields are shared with other handlers, so they are written only
                    // under copiedItemsLocker. A temporary copy leaves isCopied, isDirCreated and
                    // copiedDestination as they were.
                    lock (copiedItemsLocker)
                    {

                        List<KeyValuePair<string, string>> tempItems = new List<KeyValuePair<string, string>>();

                        if (!tempCopy)
                        {
                            isCopied = !move;
                            isDirCreated = newDir;
                            copiedDestination = destination;
                        }

                        tempItems.Capacity = destinationFiles.Length;

                        for (int i = 0; i < destinationFiles.Count(); i++)
                        {

                            // The item is found by its source path: items already in the
                            // destination were left out of sourceFiles, so the indexes differ.
                            bool isDirectory = filesAndDirectories.First(x => x.File.FullName == sourceFiles[i]) is ItemListView.FolderItem;
                            if (isDirectory)
                            {
                                // Desk and archive entries that point at a transferred folder are
                                // repointed to its new path, for a copy as well as a move.
                                var fi = Commns.MW.Desk.Collection.Find(x => x.Directory == sourceFiles[i]);

                                if (fi != null)
                                    fi.Directory = destinationFiles[i];
                            }

                            if (isDirectory)
                            {
                                var ar = Commns.MW.Archive.Collection.Find(x => x.Directory == sourceFiles[i]);

                                if (ar != null)
                                    ar.Directory = destinationFiles[i];
                            }
                            if (Commns.Exists(destinationFiles[i]))
                            {
                                // Because && binds tighter than ||, an item counts as transferred
                                // when its destination exists and either the move left no source,
                                // or the copy left the source in place with the same last-write
                                // time or the source is a directory.
                                if (move && !Commns.Exists(sourceFiles[i]) || !move && Commns.Exists(sourceFiles[i]) &&
                                    (System.IO.File.GetLastWriteTime(sourceFiles[i]) == System.IO.File.GetLastWriteTime(destinationFiles[i]) ||
                                    Directory.Exists(sourceFiles[i]))
                                   )
                                    tempItems.Add(new KeyValuePair<string, string>(sourceFiles[i], destinationFiles[i]));
                            }

                            // The path rename in the main window runs through Invoke, so it
                            // happens on the UI thread and this thread waits for it.
                            if (move)
                                Commns.MW.Invoke((Action<string, string, bool>)Commns.MW.RenameItemPathAsync, sourceFiles[i], destinationFiles[i], false);

                            // The set keeps each source parent folder once, so statistics are
                            // saved once per folder.
                            sourceDirs.Add(Path.GetDirectoryName(sourceFiles[i]));

                        }

                        // Confirmed pairs go to archivedItemsTemp for archive transfers, replace
                        // copiedItems for normal ones, and are dropped for temporary copies.
                        if (archiveTemp)
                            archivedItemsTemp.Add(tempItems);
                        else if (!tempCopy)
                            copiedItems = tempItems;

                        // A statistic is saved for each source folder unless the destination is an
                        // archive directory or this is a temporary copy.
                        foreach (string dir in sourceDirs)
                        {
                            if (!Commns.MW.Archive.Collection.Exists(x => x.Directory == destination))
                                if (!tempCopy)
                                    SaveStatistic(dir, destination, (byte)Operation.gotoFolder);
                        }

                        // Notices are posted only for a normal transfer in which at least one item
                        // was confirmed.
                        if (tempItems.Count > 0 && !tempCopy && !archiveTemp)
                        {

                            if (toPasteItems)
                            {
                                bool lockTaken = false;

                                try
                                {
                                    // Exit is called only when lockTaken shows that Enter actually
                                    // acquired the lock.
                                    Monitor.Enter(Commns.ItemsC.PasteItemsLocker, ref lockTaken);

                                    // The list is rebuilt from confirmed source names under the
                                    // destination and then pruned of paths that no longer exist.
                                    // The i-- after Remove keeps the index on the next element:
                                    // with [a, b, c] and b missing, i goes from 1 back to 0 and
                                    // then to 1, so c is still checked.
                                    Commns.ItemsC.PasteItems = copiedItems.Select(pair => Path.Combine(destination, Path.GetFileName(pair.Key))).ToList();

                                    for (int i = 0; i < Commns.ItemsC.PasteItems.Count(); i++)
                                    {
                                        if (!Commns.Exists(Commns.ItemsC.PasteItems[i]))
                                        {
                                            Commns.ItemsC.PasteItems.Remove(Commns.ItemsC.PasteItems[i]);
                                            i--;
                                        }
                                    }

                                }
                                finally
                                {
                                    if (lockTaken)
                                        Monitor.Exit(Commns.ItemsC.PasteItemsLocker);
                                }

                                // The selection notice is offered only if some pasted paths
                                // survived the pruning.
                                if (Commns.ItemsC.PasteItems.Count > 0)
                                {
                                    NotificationItem selectNotice = new NotificationItem();

                                    selectNotice.Icon = ImageResources.check;
                                    selectNotice.ButtonText = UiStrings.Select;
                                    selectNotice.ButtonDelegate = SelectPastedItems;

                                    selectNotice.Type = 101;

                                    selectNotice.Text = UiStrings.SelectPaste;

                                    Commns.MW.notifyBox.AddMessage(selectNotice);

                                }
                            }

                            string copiedType;

                            if (move)
                                copiedType = UiStrings.Moved;
                            else
                                copiedType = UiStrings.Copied;

                            // The undo notice text joins the transferred names, the copied or
                            // moved word and the destination's friendly name. UndoDelegate is set
                            // to the same UndoTransfer action that the notice button runs.
                            NotificationItem undoInfo = new NotificationItem();

                            undoInfo.Icon = ImageResources.undo;
                            undoInfo.Text =
                                    BuildNotificationText(copiedItems.Select(pair => Path.GetFileName(pair.Key)).ToList(), copiedType, true, false) +
                                    UiStrings.Space + UiStrings.ToFolder +
                                    UiStrings.Space + Commns.GetIniFriendlyName(destination);

                            Action undoAction = UndoTransfer;

                            undoInfo.ButtonText = UiStrings.Undo;
                            undoInfo.ButtonDelegate = undoAction;
                            UndoDelegate = undoAction;
                            undoInfo.Type = 100;

                            Commns.MW.notifyBox.AddMessage(undoInfo);

                            // UndoText is set to match the kind of transfer that can now be
                            // undone.
                            if (move)
                            {
                                copiedType = UiStrings.Move;
                                UndoText = UiStrings.UndoMove;
                            }
                            else
                            {
                                copiedType = UiStrings.Copy;
                                UndoText = UiStrings.UndoCopy;
                            }
                        }

                    }

                    if (move)
                    {

                        // After a move, each source folder that appears in AllItems is marked for
                        // a preview update. The path match is ordinal and case-sensitive.
                        lock (Commns.ItemsC.AllItemsLock)
                        {
                            bool found = false;

                            foreach (var sourceDirPath in
                                sourceFiles.Select(
                                    item => Path.GetDirectoryName(item)).Distinct())
                            {
                                var existsDir = Commns.ItemsC.AllItems.FirstOrDefault(it => it.File.FullName.Equals(sourceDirPath));
                                if (existsDir != null)
                                    found = existsDir.UpdatePreview = true;
                            }

                            if (found)
                                Commns.ItemsC.ResetUpdate();

                        }
                    }
                }

                // Shortcuts moved or copied elsewhere lead here too, for their links notice.
                if (duplicateItems.Count > 0 || linkDirs.Count > 0)
                {
                    // Same-folder duplicates are copied one at a time, each to a name that does
                    // not exist yet, by reusing shFileOp with one-element arrays.
                    List<string> created = new List<string>();

                    string[] sourceFiles = new string[1];
                    string[] destinationFiles = new string[1];

                    for (int i = 0; i < duplicateItems.Count(); i++)
                    {
                        string path = duplicateItems[i];

                        sourceFiles[0] = path;

                        // For files (DirectoryItem) the extension is split off before asking for a
                        // unique name and then appended again. Folders pass their whole name with an
                        // empty extension.
                        if (filesAndDirectories.First(x => x.File.FullName.Equals(path, StringComparison.OrdinalIgnoreCase)) is ItemListView.DirectoryItem)
                            destinationFiles[0] = Path.Combine(Path.GetDirectoryName(path), Commns.GetNotExistingName(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path), Path.GetExtension(path)) + Path.GetExtension(path));
                        else
                            destinationFiles[0] = Path.Combine(Path.GetDirectoryName(path), Commns.GetNotExistingName(Path.GetDirectoryName(path), Path.GetFileName(path), ""));

                        shFileOp.SourceFiles = sourceFiles;
                        shFileOp.DestFiles = destinationFiles;
                        // No owner window is given for the duplicate copies.
                        shFileOp.OwnerWindow = IntPtr.Zero;

                        shFileOp.Operation = ShellFileOperation.FileOperations.FO_COPY;

                        // A duplicate is recorded only when the shell reports success and the new
                        // path exists.
                        bool success = shFileOp.DoOperation();

                        if (success)
                            if (Commns.Exists(destinationFiles[0]))
                                created.Add(destinationFiles[0]);
                    }

                    // New duplicates join the paste list only when pasting, but SetCreatedItems is
                    // called in every case, even with an empty list.
                    lock (Commns.ItemsC.PasteItemsLocker)
                        if (created.Count > 0)

                            if (toPasteItems)
                                Commns.ItemsC.PasteItems.AddRange(created);

                    SetCreatedItems(created);

                    lock (linkItemsLocker)
                    {


                        // This holds the shortcut targets, not duplicateItems. The links notice is
                        // driven by the shortcuts that were transferred.
                        Handlers.linkItems = linkDirs;
                        // linkDestination and linkCopy are stored with the targets so that
                        // CreateLinks knows where links go and whether this was a copy.
                        linkDestination = destination;
                        linkCopy = !move;


                        if (Handlers.linkItems.Count > 0)
                        {
                            NotificationItem linkInfo = new NotificationItem();

                            // An empty destination gets a warning icon and a system beep;
                            // otherwise a question icon is shown.
                            if (Commns.IsDirEmpty(destination))
                            {
                                linkInfo.Icon = SystemIcons.Warning;
                                System.Media.SystemSounds.Beep.Play();
                            }
                            else
                                linkInfo.Icon = SystemIcons.Question;

                            string undoType, fileTransferType;

                            if (move)
                            {
                                undoType = UiStrings.Move;
                                fileTransferType = UiStrings.Moved;
                            }
                            else
                            {
                                undoType = UiStrings.Copy;
                                fileTransferType = UiStrings.Copied;
                            }

                            // The text reads as the link count, the links word, and the copied or
                            // moved word, which is also passed lower-cased to WrapPathText.
                            linkInfo.Text =
                                Handlers.linkItems.Count.ToString() + UiStrings.Links + UiStrings.Space +
                                fileTransferType + UiStrings.Space +
                                UiStrings.WrapPathText(fileTransferType.ToLower());


                            // The button label is the copy or move word with a suffix appended,
                            // and pressing it runs CreateLinks.
                            linkInfo.ButtonText = UiStrings.AppendSuffix(undoType);
                            linkInfo.ButtonDelegate = CreateLinks;

                            linkInfo.Type = 4;

                            Commns.MW.notifyBox.AddMessage(linkInfo);
                        }
                    }


                }
            }
            catch (System.Exception exc)
            {
                // Exceptions are reported rather than rethrown, and the finally block still
                // releases the locks and the busy destination.
                Commns.ReportException(exc);
            }
            finally
            {
                // This mirrors the locking at the start: a move releases the full lock and a copy
                // releases the read lock.
                if (move)
                    SetLockedState(ref filesAndDirectories, false);
                else
                    SetReadLockedState(ref filesAndDirectories, false);

                lock (Commns.ItemsC.destinationDirectoryLocker)
                    Commns.ItemsC.destinationDirectory.Remove(destination);
            }

        }

        /// <summary>
        /// The warning is modal and owned by the main window, with only an OK button.
        /// </summary>
        static void ShowPermanentDeleteWarning()
        {

            MessageBox.Show(Commns.MW,
                    UiStrings.PermanentDeleteWarning,
                    UiStrings.PermanentDeleteTitle,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);


        }

        /// <summary>
        /// When the Windows major version is above 5, the whole data object goes to
        /// SHMultiFileProperties, so several items can share one dialog. On older systems only the
        /// given item's path is shown. Errors are reported, not thrown.
        /// </summary>
        internal static void ShowItemProperties(IDataObject data, ItemListView.FileItem item)
        {
            try
            {
                if (Environment.OSVersion.Version.Major > 5)
                    SHMultiFileProperties(data, 0);
                else
                    ShowShellProperties(item.File.FullName);
            }
            catch (System.Exception e)
            {
                Commns.ReportException(e);
            }
        }

        internal static void ShowShellProperties(string path)
        {
            try
            {
                // cbSize must hold the structure's marshalled size for ShellExecuteEx to accept
                // it. The properties verb needs SEE_MASK_INVOKEIDLIST, and nShow 5 is SW_SHOW. Any
                // exception is swallowed, so a failure shows nothing.
                ShellLib.ShellApi.SHELLEXECUTEINFO sei = new ShellLib.ShellApi.SHELLEXECUTEINFO();
                sei.cbSize = (UInt32)Marshal.SizeOf(sei);
                sei.lpVerb = "properties";
                sei.lpFile = path;
                sei.nShow = 5;
                sei.fMask = ShellLib.ShellApi.ShellExecuteMaskFlags.SEE_MASK_INVOKEIDLIST;
                ShellLib.ShellApi.ShellExecuteExW(ref sei);
            }
            catch { }
        }

        internal static bool CanAcceptDrop(string destination, IDataObject dataObject)
        {

            // A non-empty destination passes this gate if it is a directory, a shortcut to a
            // directory, an entry ending in that shell identifier, or a locked item. It also
            // passes when the data carries no file list at all. A path that does not exist is no
            // directory.
            if (destination.Length > 0 &&
                (System.IO.Directory.Exists(destination) ||
                (Path.GetExtension(destination).Equals(
                    Constants.lnkExtension,
                    StringComparison.Ordinal) &&
                Commns.ToFileSystemInfo(Commns.GetShortcutTarget(destination)) is System.IO.DirectoryInfo)
                || destination.EndsWith(
                    "::{031E4825-7B94-4dc3-B131-E946B44C8DD5}",
                    StringComparison.OrdinalIgnoreCase) ||
                Commns.ItemsC.LockedItems.Contains(destination) ||
                !dataObject.GetDataPresent(DataFormats.FileDrop)))
            {
                // When the data carried no file list, GetData returns null and the method returns
                // false here, so passing the first gate that way still ends in rejection.
                string[] items = (string[])dataObject.GetData(DataFormats.FileDrop);

                if (items == null || items.Length == 0)
                    return false;

                // A drop onto an item in the list is rejected at once. Because && binds before ||,
                // an item is counted when it is a directory that prefixes the destination, or when
                // it is locked. If every item is counted the drop is rejected: dragging C:\A onto
                // C:\A\B gives 1 of 1.
                int contained = 0;
                foreach (string item in items)
                    if (item == destination)
                        return false;
                    else if (destination.StartsWith(item, StringComparison.OrdinalIgnoreCase) &&
                        Directory.Exists(item) ||
                        Commns.ItemsC.LockedItems.Contains(item))
                        contained++;

                if (contained == items.Count())
                    return false;

                try
                {
                    // Except for paths starting with the computer row text, a ready CD-ROM drive
                    // rejects the drop.
                    if (!destination.StartsWith(
                    UiStrings.ComputerRow,
                    StringComparison.Ordinal))
                    {
                        if (destination.Length > 0 &&
                            new System.IO.DriveInfo(System.IO.Path.GetPathRoot(destination))
                            .IsReady && new System.IO.DriveInfo(System.IO.Path.GetPathRoot(destination))
                            .DriveType == System.IO.DriveType.CDRom)
                            return false;
                    }
                }
                catch
                {
                    // Any exception from the drive checks, such as a path whose root is not valid,
                    // rejects the drop.
                    return false;
                }


                return true;
            }

            return false;
        }
    }
}
