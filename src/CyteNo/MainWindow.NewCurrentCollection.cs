/*
 * Keeps the main window in step with folders renamed on disk and switches the window to another
 * collection. The rename handler retargets the matching watcher under watchersLocker, rewrites
 * folder paths in each tab's history, repoints cached items below the old folder, then queues a
 * database rename. NewCurrentCollection first prunes unknown tags under the tags lock. It changes
 * anything else only when the requested collection differs from the current one: it saves the
 * outgoing selection, records the previous collection and refreshes the view between two container
 * messages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using App;

namespace CyteNo
{
    public sealed partial class MainWindow : System.Windows.Forms.Form
    {
        private void HandleWatcherRenamed(object sender, RenamedEventArgs e)
        {
            // File renames, and folders already gone from the new path, stop here.
            if (!Directory.Exists(e.FullPath))
            {
                return;
            }

            lock (watchersLocker)
            {
                // Find returns only the first watcher whose path equals the old path, ignoring
                // case.
                var renamedWatcher = Watchers.Find(delegate(FileSystemWatcher fsw) { return string.Equals(fsw.Path, e.OldFullPath, StringComparison.OrdinalIgnoreCase); });
                if (renamedWatcher != null)
                {
                    renamedWatcher.Path = e.FullPath;
                }
            }

            foreach (var tab in Tabs)
            {
                //update paths in collection history
                foreach (var cd in tab.History)
                {
                    if (cd.Collection.Count > 0)
                    {
                        var renamedDir = cd.Collection.Find(delegate(DirInfo dii) { return string.Equals(dii.Directory, e.OldFullPath, StringComparison.OrdinalIgnoreCase); });
                        if (renamedDir != null)
                        {
                            renamedDir.Directory = e.FullPath;

                            // Only single-folder collections also rename the tab, and only when
                            // their name still equals the old folder name; other names are kept.
                            if (cd.Collection.Count == 1) // checking left and right edge dirs if needed
                            {
                                if (string.Equals(cd.Name, Path.GetFileName(e.OldFullPath)))
                                {
                                    tab.TreeNode.Text = cd.Name = Path.GetFileName(e.FullPath);
                                }
                            }
                        }
                    }
                }
            }

            Commns.RestartPropertiesSaveTimer();

            //update item tiles
            List<ItemListView.FileItem> movedItems;
            lock (Commns.ItemsC.AllItemsLock)
            {
                // The prefix ends with a separator so "C:\a" does not also match siblings such as
                // "C:\ab". The query is evaluated here, inside this lock, so the loop below walks
                // a list of its own.
                movedItems = Commns.ItemsC.AllItems.AsParallel().Where(i => i.File.FullName.StartsWith(e.OldFullPath + @"\", StringComparison.OrdinalIgnoreCase)).ToList();
            }
            // Skips the old path plus its separator: for old "C:\a" (length 4) len is 5, so
            // "C:\a\b.txt" keeps "b.txt" and becomes "C:\z\b.txt" after renaming to "C:\z".
            var len = e.OldFullPath.Length + 1;
            foreach (var item in movedItems)
            {
                // Each item is swapped under the lock separately, so other users of AllItems never
                // see a half-updated entry.
                lock (Commns.ItemsC.AllItemsLock)
                {
                    // Rebuilds the same kind of object, keeping files as FileInfo and folders as
                    // DirectoryInfo.
                    if (item.File is FileInfo)
                    {
                        item.File = new FileInfo(e.FullPath + @"\" + item.File.FullName.Substring(len));
                    }
                    else
                    {
                        item.File = new DirectoryInfo(e.FullPath + @"\" + item.File.FullName.Substring(len));
                    }
                }
            }

            //change entries in the database too!
            RenameItemPathAsync(e.OldFullPath, e.FullPath, true);
        }

        #region NavCollection

        public void NewCurrentCollection(CollectionDescriptor ccd, bool fromHistory, bool fromBackForward = false, bool newTab = false)
        {
            // Stops the back/forward click timer before any work.
            backForwardClickTimer.Stop();

            // Without an item container there is nothing to show, so the call does nothing.
            if
            (
                Commns.ItemsC == null
            )
            {
                return;
            }

            bool TagsLockTaken = false;
            try
            {
                // The ref flag lets finally release the lock only if it was taken.
                Monitor.Enter(Commns.TagsLocker, ref TagsLockTaken);


            if (Commns.Tags.Count > 0)
            {
                // Included tags are checked with TagExists, excluded ones with HasTagValue; when
                // no tags exist both lists stay as they are.
                ccd.Tags = ccd.Tags.Where(TagExists).ToList(); //if user deleted tags that are in history, remove them
                ccd.TagsExcluded = ccd.TagsExcluded.Where(HasTagValue).ToList();
            }

            }
            finally
            {
                if (TagsLockTaken) Monitor.Exit(Commns.TagsLocker);
            }
            
            

            // An identical collection leaves the view, history flags and previous collection
            // untouched.
            if (!ccd.isAbsolutelyEqual(CurrentCollection))
            {
                IsNewTab = newTab;
                // False only for a history pick that is not back/forward navigation.
                isBackInsideTab = (!fromHistory || fromBackForward);
                isLastCollectionFromBackForward = fromBackForward;

                if (!fromBackForward)
                {
                    // Back/forward navigation keeps the cumulation tab open.
                    CloseCumulationTab(false);
                }

                statusText.Text = App.UiStrings.OpeningDots;

                commandsToolbar.Refresh();

                if (CurrentCollection != null)
                {
                    // Sent only when a collection is shown; the call after the refresh passes
                    // true.
                    Commns.SendMessage(mainContainer.Handle, 11, false, 0);
                }

                Cursor = Cursors.WaitCursor;

                if (CurrentCollection != null)
                {
                    // Selection and focus are stored on the outgoing collection before it becomes
                    // PreviousCollection.
                    CurrentCollection.Selected = (from se in Commns.ItemsC.Selected select GetEntryFullName(se)).ToList();
                    CurrentCollection.FocusedVisible = (Commns.ItemsC.Focused != null && Commns.ItemsC.Rendered.Exists(IsFocusedTile));
                }

                if (ccd.Name == null || ccd.Name.Length == 0)
                {
                    // A missing name falls back to the last path segment, so "C:\Photos" gives
                    // "Photos".
                    ccd.Name = Path.GetFileName(ccd.DefaultPath);
                }
                PreviousCollection = CurrentCollection;
                CurrentCollection = new CollectionDescriptor(ccd);

                // fromHistory is passed on to the refresh.
                RefreshCollectionView(fromHistory);

                Commns.SendMessage(mainContainer.Handle, 11, true, 0);
                mainContainer.Invalidate(true);
            }
        }
        #endregion
    }
}
