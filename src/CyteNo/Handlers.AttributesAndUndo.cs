/*
 * Changes one file attribute on the selected items and keeps enough state to undo it, and also
 * carries out the undo steps for moves, copies, created items, archived items and extracted zips.
 * Each undo reads shared static state that earlier handlers filled, guarded by its own lock:
 * originalAttributes and undoAttribute under attributesLocker, and copiedItems under
 * copiedItemsLocker. Several methods take locks in a nested order: PasteItemsLocker before
 * AllItemsLock, and ArchivedItemsLocker before copiedItemsLocker or renameUndoLock.
 * UndoArchivedItems reuses MoveItemsBack by loading each archived batch into copiedItems first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using App;

namespace CyteNo
{
    public static partial class Handlers
    {
        /// <summary>
        /// Picks a desktop path that is not yet taken, then creates the shortcut through late-bound
        /// COM calls: it creates the object, sets its target to link, and calls save. Every failure
        /// is swallowed, so AddLaunchbarShortcut runs only if all three calls returned.
        /// </summary>
        static void CreateDesktopShortcut(string link)
        {
            // For a link such as C:\x\report.txt, the base name "report" is handed to
            // GetNotExistingName along with the looked-up suffix, and that same suffix is appended
            // again to build the final file name.
            string freePath = Path.Combine(Commns.MW.DesktopPath, Commns.GetNotExistingName(Commns.MW.DesktopPath, Path.GetFileNameWithoutExtension(link), StringLookup.Get(220)) + StringLookup.Get(220));

            try
            {
                Type type = Type.GetTypeFromProgID(StringLookup.Get(1551));
                object obj = Activator.CreateInstance(type);
                // The created object is passed freePath, so the shortcut is bound to the desktop
                // file chosen above.
                object shortcut = type.InvokeMember(StringLookup.Get(1685), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.InvokeMethod, null, obj, new object[] { freePath });
                Type shortcutType = shortcut.GetType();
                shortcutType.InvokeMember(StringLookup.Get(1714),
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.SetProperty, null, shortcut, new object[] { link });
                shortcutType.InvokeMember(StringLookup.Get(30722), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.InvokeMethod, null, shortcut, null);

                Commns.MW.AddLaunchbarShortcut(freePath, link);
            }
            catch { }
        }

        /// <summary>
        /// SelectFocusedIfEmpty runs on the calling thread before the worker starts, so any
        /// selection it sets is already in place when ApplyAttributeChange copies
        /// Commns.ItemsC.Selected.
        /// </summary>
        internal static void ApplyAttributesAsync(FileAttributes attribute, bool isChecked)
        {
            SelectFocusedIfEmpty();
            Thread attributeThread = new Thread(() => ApplyAttributeChange(attribute, isChecked));
            attributeThread.Start();
        }

        static void ApplyAttributeChange(FileAttributes attribute, bool isChecked)
        {
            try
            {
                // Takes a fixed snapshot of the selection, so later selection changes do not alter
                // which items are processed or undone.
                ItemListView.FileItem[] sourceItems = Commns.ItemsC.Selected.ToArray();

                SetLockedState(ref sourceItems, true);

                lock (attributesLocker)
                {
                    // Stores, for each item, whether the attribute was set before the change, and
                    // undo restores that state. Example: marking Hidden with file a already hidden
                    // and file b not hidden stores (a,true) and (b,false), so undo clears only b.
                    originalAttributes = sourceItems.Select(i => new Tuple<string, bool>(i.File.FullName, (i.File.Attributes & attribute) == attribute)).ToList();
                    undoAttribute = attribute;
                }

                List<string> failedOps = new List<string>();

                foreach (ItemListView.FileItem item in sourceItems)
                {
                    try
                    {
                        // Encrypted is applied through File.Encrypt and File.Decrypt rather than
                        // through the Attributes mask. Clearing only touches items that currently
                        // have the attribute.
                        if (isChecked)
                        {
                            if (attribute != FileAttributes.Encrypted)
                                item.File.Attributes |= attribute;
                            else
                                File.Encrypt(item.File.FullName);
                        }
                        else if ((item.File.Attributes & attribute) == attribute)
                        {
                            if (attribute != FileAttributes.Encrypted)
                                item.File.Attributes &= ~attribute;
                            else
                                File.Decrypt(item.File.FullName);
                        }
                    }
                    catch (Exception exc)
                    {
                        // A failure on one item is reported and its path recorded, and the loop
                        // goes on with the rest.
                        Commns.ReportException(exc, false);
                        failedOps.Add(item.File.FullName);
                    }
                }

                SetLockedState(ref sourceItems, false);

                // The undo notification appears only if at least one item did not fail. Example:
                // with 3 items and 3 failures, nothing is shown and UndoDelegate keeps its
                // previous action.
                if (failedOps.Count < sourceItems.Length)
                {
                    NotificationItem nb = new NotificationItem();
                    nb.Icon = ImageResources.undo;
                    string markText = !isChecked ? UiStrings.Unmarked : UiStrings.Marked;
                    string attributeText = attribute == FileAttributes.Hidden ? UiStrings.Hidden : UiStrings.Encrypted;
                    // Paths recorded in failedOps are removed by value from the listed names
                    // before the text is built.
                    nb.Text = BuildNotificationText(sourceItems.Select(GetItemPathName).Except(failedOps).ToList(), markText + StringLookup.Get(197) + attributeText, true, false);
                    nb.ButtonText = UiStrings.Undo;
                    Action undo = UndoAttributeChange;
                    nb.ButtonDelegate = undo;
                    // The notification button and the global UndoDelegate share the same action,
                    // so either one runs UndoAttributeChange.
                    UndoDelegate = undo;
                    nb.Type = 100;
                    Commns.MW.notifyBox.AddMessage(nb);
                    UndoText = UiStrings.UndoAttributeChange;
                }
            }
            catch (Exception exc)
            {
                Commns.ReportException(exc);
            }
        }

        /// <summary>
        /// Compares each recorded path with its current state and changes it only if the two
        /// differ, so items already back in their old state are left alone. The lock is held for
        /// the whole loop, so a new ApplyAttributeChange cannot replace the list partway through.
        /// Exceptions are not caught here.
        /// </summary>
        static void UndoAttributeChange()
        {
            lock (attributesLocker)
                foreach (Tuple<string, bool> t in originalAttributes)
                {
                    if (t.Item2)
                    {
                        if ((File.GetAttributes(t.Item1) & undoAttribute) != undoAttribute)
                            if (undoAttribute != FileAttributes.Encrypted)
                                File.SetAttributes(t.Item1, File.GetAttributes(t.Item1) | undoAttribute);
                            else
                                File.Encrypt(t.Item1);
                    }
                    else
                        if ((File.GetAttributes(t.Item1) & undoAttribute) == undoAttribute)
                            if (undoAttribute != FileAttributes.Encrypted)
                                File.SetAttributes(t.Item1, File.GetAttributes(t.Item1) & ~undoAttribute);
                            else
                                File.Decrypt(t.Item1);
                }
        }

        /// <summary>
        /// If isZipDeleted is set, the extracted entries are first archived into sourceZipFolder,
        /// and only then is the extracted folder deleted.
        /// </summary>
        static void CleanExtractedZip()
        {
            if (isZipDeleted)
                ArchiveFiles(sourceZipFolder, Directory.GetFileSystemEntries(extractedZipFolder), false);

            DeletePathsAsync(new string[] { extractedZipFolder }, true, true, false);
        }

        /// <summary>
        /// Opens a new tab whose collection holds the distinct parent folders of the restored
        /// items. The restored items are selected, and the first of them gets focus.
        /// </summary>
        static void OpenRestoredItems()
        {
            lock (restoredItemsLocker)
            {
                MainWindow.CollectionDescriptor cd = new MainWindow.CollectionDescriptor();
                cd.Collection = restoredItems.Select(GetParentDirectoryName).Distinct().Select(CreateDirInfo).ToList();
                // Indexing [0] here and on Selected requires restoredItems to hold at least one
                // path.
                cd.DefaultPath = cd.Collection[0].Directory;
                cd.Name = string.Join(StringLookup.Get(1778), cd.Collection.Select(GetDirInfoDisplayName));
                cd.Selected = restoredItems;
                cd.Focused = cd.Selected[0];
                cd.LookingThrough = false;
                TabDescriptor td = new TabDescriptor();
                td.SetCollection(cd);
                Commns.MW.AddTab(0, td);
                Commns.MW.SelectedTab = td;
                // The focused path may not be among the active items yet, so it is revealed only
                // if it is found.
                ItemListView.FileItem item = Commns.ItemsC.ActiveItems.Find(i => i.File.FullName == cd.Focused);

                if (item != null)
                {
                    Commns.ItemsC.RevealItem(item);
                }
            }
        }

        /// <summary>
        /// Makes sure a view showing the paste target is current, selects every pasted item it can
        /// find, then reveals the first selected one. The lock order is PasteItemsLocker first,
        /// with AllItemsLock taken briefly for each item.
        /// </summary>
        static void SelectPastedItems()
        {
            ItemListView.FileItem item;
            bool lockTaken = false;
            try
            {
                Monitor.Enter(Commns.ItemsC.PasteItemsLocker, ref lockTaken);

                // If the current collection lacks the target, the most recently used tab showing
                // it is selected. Otherwise a new collection is opened on the parent folder of the
                // first pasted item. If the collection already has the target, the existing
                // selection is cleared instead.
                if (!Commns.MW.CurrentCollection.Collection.Exists(IsPasteTarget))
                {
                    MainWindow.CollectionDescriptor cd;
                    TabDescriptor tabD = Commns.MW.TabsMRU.FirstOrDefault(ShowsPasteDirectory);
                    if (tabD == null)
                    {
                        cd = new MainWindow.CollectionDescriptor(Path.GetDirectoryName(Commns.ItemsC.PasteItems[0]));
                        Commns.MW.NewCurrentCollection(cd, false, false, true);
                    }
                    else
                    {
                        if (tabD.isGrouped)
                            Commns.MW.OldHistoryTreeNode.Expand();
                        Commns.MW.SelectedTab = tabD;
                    }
                }
                else
                    SelectAll(false);

                foreach (string file in Commns.ItemsC.PasteItems)
                {
                    bool lockTaken1 = false;
                    try
                    {
                        Monitor.Enter(Commns.ItemsC.AllItemsLock, ref lockTaken1);
                        item = Commns.ItemsC.ActiveItems.Find(i => i.File.FullName == file);
                        // A path that exists in AllItems (compared case-insensitively) but not
                        // among the active items causes InitializeWindow to run, and the lookup is
                        // tried once more.
                        if (item == null)
                        {
                            if (Commns.ItemsC.AllItems.Exists(i => string.Equals(i.File.FullName, file, StringComparison.OrdinalIgnoreCase)))
                            {
                                Commns.MW.InitializeWindow();
                                item = Commns.ItemsC.ActiveItems.Find(i => i.File.FullName == file);
                            }
                        }
                    }
                    finally
                    {
                        if (lockTaken1)
                            Monitor.Exit(Commns.ItemsC.AllItemsLock);
                    }

                    // item is reassigned on every pass, so only a path found on this pass gets
                    // selected.
                    if (item != null)
                        item.Selected = true;
                }
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(Commns.ItemsC.PasteItemsLocker);
            }

            bool lockTaken2 = false;
            try
            {
                Monitor.Enter(Commns.ItemsC.AllItemsLock, ref lockTaken2);
                // Runs after both locks are released and picks the first selected active item,
                // which may be any selected one, not only a pasted one.
                item = Commns.ItemsC.ActiveItems.Find(IsItemSelected);
            }
            finally
            {
                if (lockTaken2)
                    Monitor.Exit(Commns.ItemsC.AllItemsLock);
            }

            if (item != null)
            {
                Commns.ItemsC.RevealItem(item);
                item.RenderingControl.Invalidate();
            }
        }

        static void CreateLinks()
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(linkItemsLocker, ref lockTaken);
                // The link copy flag is inverted into the first MoveItems argument.
                MoveItems(!linkCopy, linkDestination, linkItems.ToArray(), false);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(linkItemsLocker);
            }
        }

        static void UndoTransfer()
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(copiedItemsLocker, ref lockTaken);
                // Items that were moved are moved back; of items that were copied, the copies still
                // in the destination are deleted.
                if (isCopied == false)
                    MoveItemsBack(true);
                else
                {
                    IEnumerable<string> copies = copiedItems.Where(IsCopyPresent).Select(GetRenameNewName);
                    DeletePathsAsync(copies.ToArray(), true, true, false);
                }
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(copiedItemsLocker);
            }
            // Removes the transfer notifications (type 101) once the undo has been started, after
            // the lock is released.
            Commns.MW.notifyBox.RemoveByType(101);
        }

        /// <summary>
        /// Drops pairs whose target is gone, groups the rest by the folder of each pair's Key, and
        /// sends one transfer per folder back to it. Example: pairs from C:\a and C:\b give two
        /// transfers, one to each folder.
        /// </summary>
        static void MoveItemsBack(bool inBackground)
        {
            List<KeyValuePair<string, string>> failed;

            failed = copiedItems.Where(IsRenameTargetMissing).ToList();
            // copiedItems is replaced with the remaining pairs, so later readers see only the
            // items that were actually moved back.
            copiedItems = copiedItems.Except(failed).ToList();

            IEnumerable<string> directories = copiedItems.Select(GetRenameOldDirectoryPath).Distinct();
            foreach (string dir in directories)
            {
                string[] source = copiedItems.Where(p => Path.GetDirectoryName(p.Key) == dir).Select(GetRenameNewPath).ToArray();
                if (inBackground)
                {
                    try
                    {
                        if (isDirCreated)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                TransferItems(true, source.Select(Commns.CreateFileItem).ToArray(), dir, true, false, true, false, false);
                            }).ContinueWith(t =>
                            {
                                // The created folder, that of the moved items, is deleted only
                                // after the move has run to its end; the delete is not recursive,
                                // so while other moves still hold items in it, it stays. The
                                // exception handler does not catch failures inside the task.
                                DeleteDirectory(Path.GetDirectoryName(source[0]));
                            }, TaskContinuationOptions.OnlyOnRanToCompletion);
                        }
                        else
                        {
                            Task.Factory.StartNew(() =>
                            {
                                MoveItems(true, dir, source, true);
                            });
                        }
                    }
                    catch { }
                }
                else
                {
                    // The foreground path blocks until each transfer finishes; UndoArchivedItems
                    // relies on this to finish one batch before the next begins.
                    TransferItems(true, source.Select(Commns.CreateFileItem).ToArray(), dir, true, false, true, false, false);
                }
            }

            // Pairs whose target was missing are listed in a warning that names the destination
            // folder.
            if (failed.Count() > 0)
            {
                NotificationItem nb = new NotificationItem();
                nb.Text = BuildNotificationText
                    (
                        failed.Select(GetRenameNewName).ToList(),
                        UiStrings.NotFoundInFolder + StringLookup.Get(197) + Commns.DirectoryDisplayName(copiedDestination),
                        true,
                        true
                    );

                nb.Icon = System.Drawing.SystemIcons.Warning;
                Commns.MW.notifyBox.AddMessage(nb);
            }
        }

        static void DeleteCreatedItems()
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(createdItemsLocker, ref lockTaken);
                // Only paths that pass IsPathAvailable are deleted; any error, including one from
                // taking the lock, is swallowed.
                DeletePathsAsync(createdItems.Where(IsPathAvailable).ToArray(), true, true, false);
            }
            catch { }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(createdItemsLocker);
            }
        }

        static void UndoArchivedItems()
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(ArchivedItemsLocker, ref lockTaken);

                // For each batch, isCopied is set to false and the batch is loaded into
                // copiedItems, so MoveItemsBack treats it as a move and runs it synchronously.
                foreach (List<KeyValuePair<string, string>> batch in archivedItems)
                {
                    bool lockTaken1 = false;
                    try
                    {
                        Monitor.Enter(copiedItemsLocker, ref lockTaken1);
                        isCopied = false;
                        copiedItems = batch;
                        MoveItemsBack(false);
                    }
                    finally
                    {
                        if (lockTaken1)
                            Monitor.Exit(copiedItemsLocker);
                    }

                    // When archiveRenameUndo has entries, it is assigned to renameUndo and
                    // StartRenameUndo runs after every batch, under renameUndoLock.
                    if (archiveRenameUndo.Count > 0)
                    {
                        bool lockTaken2 = false;
                        try
                        {
                            Monitor.Enter(renameUndoLock, ref lockTaken2);
                            renameUndo = archiveRenameUndo;
                            StartRenameUndo();
                        }
                        finally
                        {
                            if (lockTaken2)
                                Monitor.Exit(renameUndoLock);
                        }
                    }
                }
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(ArchivedItemsLocker);
            }
        }

        static void RestoreDeletedItemsAsync()
        {
            // RestoreDeletedItems runs on its own thread, so the caller returns before the restore
            // finishes.
            Thread restoreThread = new Thread(() => RestoreDeletedItems());
            restoreThread.Start();
        }
    }
}
