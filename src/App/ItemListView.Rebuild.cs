/*
 * Rebuilds the list of items shown for the current collection. Each rebuild filters all items (or
 * reuses the active set), sorts them, ranks them against the filter string, then publishes the
 * result as ActiveItems, sizes the scroll bar, restores focus and renders the tiles. Timers drive
 * it. The filter timer replays pending rebuild flags, and the render timer first reconciles queued
 * renames and deletions against the file system, then rebuilds. Access to AllItems and ActiveItems
 * is guarded by AllItemsLock.
 */
using System;
using App;
using CyteNo;
using CyteNo.Properties;
using System.Collections.Generic;
using System.Drawing;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.Runtime;
using System.Timers;
using System.Collections.Concurrent;
using System.Drawing.Drawing2D;
using System.Text.RegularExpressions;

namespace App
{
    internal sealed partial class ItemListView
    {
        /// <summary>
        /// Does nothing until Commns.isInitialized is set, and only RebuildItemList sets it, so
        /// another caller must rebuild once before this handler has any effect. Afterwards the
        /// flags are reset so later ticks only refilter the current active set without focusing or
        /// reloading the file type list; includingFileListBox is left as it is.
        /// </summary>
        private void OnFilterTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (Commns.isInitialized)
            {
                RebuildItemList(focusFirst, buildListBox, filterActiveItems, includingFileListBox);
                filterActiveItems = true;
                focusFirst = false;
                buildListBox = false;
            }
        }
        /// <summary>
        /// Does nothing when there is no current collection. Any exception is passed to
        /// Commns.ReportException and not rethrown, so callers never see a failure.
        /// </summary>
        public void RebuildItemList(bool focusFirst, bool buildListBox = true, bool filterActiveItems = false, bool includingFileListBox = true)
        {
            if (Commns.MW.CurrentCollection != null)
            {
                try
                {
                    // Taken before ActiveItems is replaced. It records whether the focused item
                    // already sits among the rendered tiles, so focus is not moved away from it
                    // later.
                    bool wasFocusedVisible = (!focusFirst && Commns.ItemsC.Focused != null && Commns.ItemsC.Rendered.Exists(IsFocusedDescriptor));
                    List<FileItem> items;
                    if (filterActiveItems)
                    {
                        // A copy, so the sorting below cannot reorder the current ActiveItems list
                        // while it is still in use.
                        items = new List<FileItem>(ActiveItems);
                    }
                    else
                    {
                        lock (AllItemsLock)
                        {
                            // AsOrdered keeps the filtered items in the same order as AllItems
                            // even though the filter runs in parallel.
                            items = AllItems.AsParallel().AsOrdered().Where(MatchesFileFilter).ToList();
                        }
                    }
                    if (smartResort)
                    {
                        // Runs once per smartResort request. For collections that are neither
                        // Normal nor Recycle it also points ActiveItems at AllItems.
                        DecideSortType(items);
                        smartResort = false;
                    }
                    // When refiltering the active set, sorting happens only if the copy still has
                    // as many entries as ActiveItems.
                    if (!filterActiveItems || (filterActiveItems && items != null && items.Count == ActiveItems.Count))
                    {
                        lock (AllItemsLock)
                        {
                            try
                            {
                                // SmartSort is the effective sort only when DecideSortType chose
                                // it. In a recycle collection that means oldest deletion first; in
                                // other collections the incoming order is kept.
                                if (SortType == SortTypes.SmartSort)
                                {
                                    if (Commns.MW.CurrentCollection.Type == CollectionType.Recycle)
                                    {
                                        try
                                        {
                                            // Any failure here, such as an item that is not a
                                            // DeletedItem, is swallowed, and the list keeps
                                            // whatever order it reached.
                                            items.Sort((p, h) => ((DeletedItem)p).DateDeleted.CompareTo(((DeletedItem)h).DateDeleted));
                                        }
                                        catch
                                        {
                                        }
                                    }
                                }
                                else
                                {
                                    if (SortType == SortTypes.DateModified)
                                    {
                                        // Arguments are compared in reverse, so the newest files
                                        // come first; the same holds for the access-time sort
                                        // below.
                                        items.Sort((p, h) => h.File.LastWriteTime.CompareTo(p.File.LastWriteTime));
                                    }
                                    else if (SortType == SortTypes.DateAccessed)
                                    {
                                        items.Sort((p, h) => h.File.LastAccessTime.CompareTo(p.File.LastAccessTime));
                                    }
                                    else
                                    {
                                        // Any item whose File is neither a DirectoryInfo nor a
                                        // FileInfo, null included, is left out of both lists and
                                        // so drops out of the result.
                                        List<FileItem> folders = items.FindAll(p => p.File is System.IO.DirectoryInfo);
                                        List<FileItem> files = items.FindAll(p => p.File is System.IO.FileInfo);
                                        if (Commns.MW.CurrentCollection.Type != CollectionType.Recycle)
                                            folders.Sort(CompareNames);
                                        else
                                            folders.Sort(CompareDeletedNames);
                                        // Files are sorted only for Name and Size. For any other
                                        // sort type that reaches this branch, they keep their
                                        // incoming order while folders are still sorted by name.
                                        if (SortType == SortTypes.Name)
                                        {
                                            if (Commns.MW.CurrentCollection.Type != CollectionType.Recycle)
                                                files.Sort(CompareItemNames);
                                            else
                                                files.Sort(CompareDeletedItemNames);
                                        }
                                        else if (SortType == SortTypes.Size)
                                        {
                                            SizeComparer sizeComparer = new SizeComparer();
                                            files.Sort(sizeComparer);
                                        }
                                        // Folders come before files, except in the Size sort,
                                        // where files come first and folders follow.
                                        if (SortType != SortTypes.Size)
                                        {
                                            items = folders;
                                            items.AddRange(files);
                                        }
                                        else
                                        {
                                            items = files;
                                            items.AddRange(folders);
                                        }
                                    }
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                    // Ranking is skipped entirely when the filter string contains the looked-up
                    // marker string.
                    if (!Commns.ItemsC.FilterString.Contains(StringLookup.c7471228cff18e4396d62cfe6abadbc18(1735)))
                    {
                        string[] filterParts = Commns.ItemsC.FilterString.Split(' ');
                        // Splitting on single spaces gives empty parts where spaces repeat; those
                        // are dropped. For example, "foo  bar" yields the terms foo and bar.
                        IEnumerable<string> terms = filterParts.Where(p => p != "");
                        if (terms.Count() > 0)
                        {
                            List<FileItem> startMatches = new List<FileItem>();
                            List<FileItem> wordMatches = new List<FileItem>();
                            List<FileItem> otherMatches = new List<FileItem>();
                            // All three lists are sized up front to the item count, so adding to
                            // them never grows the buffers.
                            startMatches.Capacity = wordMatches.Capacity = otherMatches.Capacity = items.Count + 1;
                            foreach (FileItem item in items)
                            {
                                string fileString;
                                // In a recycle collection the name from before deletion is
                                // matched, not the current file name.
                                if (Commns.MW.CurrentCollection.Type != CollectionType.Recycle)
                                    fileString = item.File.Name;
                                else
                                    fileString = ((DeletedItem)item).NameDeleted;
                                // Matching is a case-insensitive substring test in any order. For
                                // example, "Annual report.txt" matches the filter "report txt",
                                // but it does not start with "report" and there are two terms, so
                                // it ranks among the other matches.
                                if (terms.All(p => fileString.IndexOf(p, StringComparison.OrdinalIgnoreCase) >= 0))
                                {
                                    // Only names that hold every term are kept. Rank items whose
                                    // name starts with the first term first, then single-term
                                    // word matches, then the rest. The order from sorting is kept
                                    // inside each rank.
                                    if (fileString.StartsWith(terms.First(), StringComparison.OrdinalIgnoreCase))
                                        startMatches.Add(item);
                                    else if (terms.Count() == 1 && Regex.IsMatch(fileString, Regex.Escape(StringLookup.c7471228cff18e4396d62cfe6abadbc18(5075) + terms.First()), RegexOptions.IgnoreCase))
                                        wordMatches.Add(item);
                                    else
                                        otherMatches.Add(item);
                                }
                            }
                            // Items that matched no rank were never added, so ActiveItems holds
                            // only filter matches from here on.
                            items = startMatches;
                            items.AddRange(wordMatches);
                            items.AddRange(otherMatches);
                        }
                    }
                    lock (AllItemsLock)
                    {
                        // UpdateScrollBar must run after this assignment because it sizes the bar
                        // from the new ActiveItems count. Setting isInitialized here is what lets
                        // the timer handlers start working.
                        ActiveItems = items;
                        UpdateScrollBar();
                        Commns.isInitialized = true;
                        FileItem focusedItem = null;
                        // The pending focus target is matched by an exact, case-sensitive
                        // comparison of full paths.
                        if (FileToBeFocused.Length > 0)
                            focusedItem = ActiveItems.Find(p => p.File.FullName == FileToBeFocused);
                        if (focusedItem != null)
                        {
                            // After a selection made with Enter, the scroll position is set so the
                            // item's index becomes FirstVisibleControl; otherwise RevealItem is
                            // used. In both cases the first rendered tile then receives focus.
                            if (FileSelectedByEnter)
                            {
                                FileSelectedByEnter = false;
                                Commns.MW.CurrentCollection.FirstVisibleControl = Commns.ItemsC.ActiveItems.IndexOf(focusedItem);
                            }
                            else
                                RevealItem(focusedItem);
                            Rendered[0].Focus();
                        }
                        else if (focusFirst && !wasFocusedVisible)
                        {
                            // This branch is reached only with focusFirst true, so the first item
                            // is revealed whenever the list is non-empty and the filter panel is
                            // hidden.
                            if (ActiveItems.Count > 0 && !Commns.MW.FilterPanel.Visible)
                            {
                                if (focusFirst || (!focusFirst && Commns.ItemsC.Focused != null && !ActiveItems.Exists(MatchesFocused)))
                                    RevealItem(ActiveItems[0]);
                            }
                        }
                        // An empty list moves keyboard focus to the folder tree, unless the user
                        // is in the location bar or the filter panel is open.
                        if (ActiveItems.Count == 0)
                        {
                            if (!Commns.MW.locationBarToolStrip.Focused)
                                if (!Commns.MW.FilterPanel.Visible)
                                    Commns.MW.tvFolders.Focus();
                        }
                        RenderTiles();
                    }
                    // Cleared after use, so a focus request applies to one rebuild only.
                    FileToBeFocused = "";
                    RestartSelectedTimer();
                    if (buildListBox)
                        Commns.MW.LoadFileTypesAsync(includingFileListBox);
                    ContainingControl.Refresh();
                }
                catch (Exception ex)
                {
                    Commns.ReportException(ex);
                }
            }
        }
        /// <summary>
        /// Hides the bar and zeroes Maximum when every active item fits in one tile fewer than are
        /// rendered. For example, 19 items with 20 tiles shows no bar.
        /// </summary>
        internal void UpdateScrollBar()
        {
            if (ActiveItems.Count <= Rendered.Count - 1)
            {
                Commns.MW.ItemsScrollBar.Visible = false;
                Commns.MW.ItemsScrollBar.Maximum = 0;
                return;
            }
            // The last reachable scroll value is Maximum - LargeChange + 1. This records whether
            // the view was scrolled to the bottom, so it can stay pinned there after the range
            // changes.
            bool wasAtEnd = Commns.MW.ItemsScrollBar.Visible && Commns.MW.CurrentCollection.FirstVisibleControl > 0 && Commns.MW.CurrentCollection.FirstVisibleControl == Commns.MW.ItemsScrollBar.Maximum - Commns.MW.ItemsScrollBar.LargeChange + 1;
            int largeChange;
            // Setting Maximum can change the LargeChange the bar reports, so the assignment is
            // repeated until LargeChange is stable. The last first-visible index then always works
            // out to ActiveItems.Count - Rendered.Count + 1. For example, 100 items and 20 tiles
            // with LargeChange 10 gives Maximum 90 and a last index of 81.
            do
            {
                largeChange = Commns.MW.ItemsScrollBar.LargeChange;
                Commns.MW.ItemsScrollBar.Maximum = ActiveItems.Count - Rendered.Count + Commns.MW.ItemsScrollBar.LargeChange;
            }
            while (Commns.MW.ItemsScrollBar.LargeChange != largeChange);
            Commns.MW.ItemsScrollBar.Visible = true;
            Commns.MW.ItemsScrollBar.BringToFront();
            // Brought to front after the scroll bar so the filter panel stays on top of it.
            Commns.MW.FilterPanel.BringToFront();
            // Clamps FirstVisibleControl to the last reachable position when it now lies past it,
            // and re-pins it there if the view was at the end before.
            if (Commns.MW.CurrentCollection.FirstVisibleControl > Commns.MW.ItemsScrollBar.Maximum - Commns.MW.ItemsScrollBar.LargeChange + 1 || wasAtEnd)
                Commns.MW.CurrentCollection.FirstVisibleControl = Commns.MW.ItemsScrollBar.Maximum - Commns.MW.ItemsScrollBar.LargeChange + 1;
        }
        /// <summary>
        /// Returns false for null. The hidden check wins over showSystemFilesNow: with the Hidden
        /// setting off, a hidden system file stays invisible even while system files are shown.
        /// </summary>
        public bool IsItemVisible(System.IO.FileSystemInfo info)
        {
            if (info != null)
            {
                if (!Settings.Default.Hidden && (info.Attributes & System.IO.FileAttributes.Hidden) == System.IO.FileAttributes.Hidden)//Ignore hidden files
                    return false;
                else if (showSystemFilesNow)
                    return true;
                else
                    return !((info.Attributes & System.IO.FileAttributes.System) == System.IO.FileAttributes.System);//Ignore System Files
            }
            return false;
        }
        /// <summary>
        /// Chooses DecidedSortType, which SortType returns whenever the collection asks for
        /// SmartSort. Collections other than Normal always get SmartSort. In a Normal collection,
        /// the archive gets DateModified, a collection with any entry that includes directories
        /// gets Name, and otherwise the choice rests on the items' write times.
        /// </summary>
        private void DecideSortType(List<FileItem> items)
        {
            lock (AllItemsLock)
                {
                if (Commns.MW.CurrentCollection.Type != CollectionType.Normal)
                {
                    DecidedSortType = SortTypes.SmartSort;
                    if (Commns.MW.CurrentCollection.Type != CollectionType.Recycle)
                        ActiveItems = AllItems;
                }
                else
                {
                    if (Commns.MW.CurrentCollection.Collection.Count == 0)
                        DecidedSortType = SortTypes.SmartSort;
                    if (Commns.MW.CurrentCollection == Commns.MW.Archive)
                        DecidedSortType = SortTypes.DateModified;
                    else if (Commns.MW.CurrentCollection.Collection.Exists(p => p.IncludeDirectories == true))
                    {
                        DecidedSortType = SortTypes.Name;
                    }
                    else
                    {
                        // Start values for the scan: newest begins at a fixed early date and
                        // oldest begins at the current time. An item whose timestamps throw is
                        // skipped.
                        DateTime newest = new DateTime(1900, 01, 01);
                        DateTime oldest = DateTime.Now;
                        int directoryCount = 0;
                        foreach (FileItem p in items)
                        {
                            try
                            {
                                if (p.File.LastWriteTime > newest)
                                    newest = p.File.LastWriteTime;
                                if (p.File.LastWriteTime < oldest)
                                    oldest = p.File.LastWriteTime;
                                if (p.File is System.IO.DirectoryInfo)
                                    directoryCount++;
                            }
                            catch
                            {
                            }
                        }
                        // Name is chosen when the times have no spread (an empty list included,
                        // since the start values leave newest before oldest), when more than 60%
                        // of items are directories, when the newest item is over 90 days old, or
                        // when the time since the newest exceeds twice the span. For example,
                        // newest 10 days ago and oldest 30 days ago gives 10 against 40, so
                        // DateModified; newest 50 days ago and oldest 60 days ago gives 50 against
                        // 20, so Name.
                        if (newest <= oldest ||
                            directoryCount > items.Count * 0.60 ||
                            newest < DateTime.Now.AddDays(-90) ||
                            (DateTime.Now - newest).TotalDays > (newest - oldest).TotalDays * 2)
                            DecidedSortType = SortTypes.Name;
                        else
                            DecidedSortType = SortTypes.DateModified;
                    }
                }
                }
        }
        /// <summary>
        /// The collection's own sort type, or DecidedSortType when the collection is set to
        /// SmartSort.
        /// </summary>
        public SortTypes SortType
        {
            get
            {
                if (Commns.MW.CurrentCollection.SortType == SortTypes.SmartSort)
                    return DecidedSortType;
                return Commns.MW.CurrentCollection.SortType;
            }
        }
        /// <summary>
        /// The first request opens a burst, records its start in RenderLag and restarts
        /// renderTimer. Later requests within 600 ms of that start restart the timer again, and any
        /// request after that renders at once. For example, with requests every 100 ms the seventh
        /// renders directly, and the render then closes the burst. The simple-render timer is
        /// stopped so it does not run in between.
        /// </summary>
        internal void RequestRender()
        {
            if (!InitiateRenderLag || (DateTime.Now - RenderLag).TotalMilliseconds < 600)//Amortize rendering lag
            {
                renderSimpleTimer.Stop();
                renderTimer.Stop();
                renderTimer.Start();
                if (!InitiateRenderLag)
                    RenderLag = DateTime.Now;
                InitiateRenderLag = true;
            }
            else
                OnRenderTimerElapsed(this, null);
        }
        /// <summary>
        /// Each call restarts the timer, so a series of calls produces one simple render once the
        /// calls stop.
        /// </summary>
        internal void RequestSimpleRender()
        {
            renderSimpleTimer.Stop();
            renderSimpleTimer.Start();
        }
        private void OnRenderTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Postpones the work by restarting the timer while a rename is in progress or before
            // the first rebuild.
            if (Commns.ItemsC.Renamed != null || !Commns.isInitialized)
            {
                renderTimer.Stop();
                renderTimer.Start();
                return;
            }
            RenderLag = DateTime.Now;
            InitiateRenderLag = false;
            // Each entry pairs an old path with a new path. When the new path exists and the old
            // one is gone, the matching item's path is updated. Otherwise a pending deletion for
            // the old path is re-queued at the end of the list with the same values.
            foreach (Tuple<string, string> renamed in RenamedItemsToCheck)
            {
                if (Commns.Exists(renamed.Item2))
                {
                    if (!Commns.Exists(renamed.Item1))
                    {
                        FileItem item;
                        lock (AllItemsLock)
                            item = Commns.ItemsC.AllItems.Find(p => p.File.FullName == renamed.Item1);
                        if (item != null)
                        {
                            Commns.MW.UpdateItemPath(item, renamed.Item1, renamed.Item2);
                        }
                        continue;
                    }
                }
                Tuple<string, bool> deleted = DeletedItemsToCheck.Find(p => p.Item1 == renamed.Item1);
                if (deleted != null)
                {
                    DeletedItemsToCheck.Add(new Tuple<string, bool>(renamed.Item1, deleted.Item2));
                    DeletedItemsToCheck.Remove(deleted);
                }
            }
            // Removes items whose paths no longer exist. Each removed item whose flag is set adds
            // one to MoveFirstVisibleDown, and that count is then added to FirstVisibleControl.
            foreach (Tuple<string, bool> deleted in DeletedItemsToCheck)
            {
                if (!Commns.Exists(deleted.Item1))
                {
                    lock (AllItemsLock)
                    {
                        FileItem item = AllItems.Find(p => p.File.FullName == deleted.Item1);
                        if (item != null)
                        {
                            AllItems.Remove(item);
                            if (deleted.Item2)
                                MoveFirstVisibleDown++;
                        }
                    }
                }
            }
            Commns.MW.CurrentCollection.FirstVisibleControl += MoveFirstVisibleDown;
            MoveFirstVisibleDown = 0;
            // Both queues are emptied even for paths that still exist, so those entries are not
            // retried.
            DeletedItemsToCheck.Clear();
            RenamedItemsToCheck.Clear();
            // Runs a full rebuild from AllItems without forcing focus to the first item.
            RebuildItemList(false);
        }
        /// <summary>
        /// Applies any pending shift of the first visible row and redraws without refiltering or
        /// resorting.
        /// </summary>
        private void OnScrollRefresh(object sender, System.EventArgs e)
        {
            Commns.ItemsC.UpdateScrollBar();
            Commns.MW.CurrentCollection.FirstVisibleControl += MoveFirstVisibleDown;
            MoveFirstVisibleDown = 0;
            RenderTiles();
        }
    }
}
