/*
 * Runs background work on the item list: each pass of the update loop picks one item that still
 * needs its tags and clipboard state, its icon or its preview, does that work and repeats. The
 * candidate search goes in order from the hovered tile to the focused item, then any rendered
 * tile, then the active items and then all items. AllItemsLock guards the item lists and
 * Commns.EOCLocker serializes database contexts. When nothing is pending, the loop blocks on
 * UpdateLocker until ResetUpdate signals it, for example after LoadTagsForItems has bulk-loaded
 * tags.
 */
using CyteNo;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace App
{
    internal sealed partial class ItemListView
    {
        public void LoadTagsForItems()
        {
            // Polls every 25 ms until the shared tag list has entries, so this call blocks until
            // tags are loaded elsewhere.
            while (Commns.Tags.Count == 0) { System.Threading.Thread.Sleep(25); }
            List<files> fls;
             
            lock (Commns.EOCLocker)
            {
                List<string> AllItemsString;
                lock (AllItemsLock)
                {
                    // Caps the batch at the first 50 items: 120 items give 50, 30 items give 30.
                    var itemsRange = AllItems.Count() > 50 ? 50 : (AllItems.Count());
                    AllItemsString = AllItems.Take(itemsRange).Select(p => Path.GetFullPath(p.File.FullName)).ToList();
                }
                using (EntityObjectContext db = new EntityObjectContext(Commns.EntityConnectionString))
                    fls = db.files.Include("data").Where(d => AllItemsString.Any(m => m == d.path)).ToList();
                foreach (files file in fls)
                {
                    FileItem fl;
                    lock (AllItemsLock)
                        fl = AllItems.FirstOrDefault(l => l.File.FullName == file.path);
                    if (fl != null)
                    {
                        // Marks the item so UpdateItemTags skips its own per-item query for these
                        // files.
                        fl.Tags = file.data.Select(p => p.tagid).ToList();
                        fl.TagsUpdated = true;
                    }
                }
            }

            // Wakes the update loop so it can process the items that still need work.
            ResetUpdate();
        }
        public void ResetUpdate()
        {
            // Clearing StopUpdate and signalling the event lets a loop blocked in WaitOne, or one
            // leaving WaitForScrollSettle early, resume.
            updateCount = 0;
            StopUpdate = false;
            UpdateLocker.Set();
        }
        private void RunUpdateLoop()
        {
            try
            {
                while (true)
                {
                    // Does no work until initialization is done and while a render is in progress.
                    while (!(Commns.isInitialized) || isRendering)
                        System.Threading.Thread.Sleep(50);
                    var timepassedfromlastrender = DateTime.Now - lastRenderTime;
                    // Throttles the loop so it runs only when at least 100 ms have passed since
                    // the last render and tags exist.
                    if (timepassedfromlastrender.TotalMilliseconds < 100 || Commns.Tags.Count == 0)
                    {
                        System.Threading.Thread.Sleep(50);
                        continue;
                    }
                    // The update kind is 1 for tags and clipboard state, 2 for the icon and 3 for
                    // the preview. Within each source, the order of checks makes tags win over
                    // icons and icons over previews.
                    var updtype = 0;
                    FileItem item = null;
                    lock (AllItemsLock)
                    {
                        if (MouseOverControlIndex > -1)
                            if (Commns.ItemsC.Rendered[mouseOverControlIndex].Descriptor != null)
                            {
                                if (Commns.ItemsC.Rendered[mouseOverControlIndex].Descriptor.ClipIcon == ClipIconKind.NotLoaded) { updtype = 1; }
                                else if (Commns.ItemsC.Rendered[mouseOverControlIndex].Descriptor.UpdateIcon) { updtype = 2; }
                                else if (Commns.ItemsC.Rendered[mouseOverControlIndex].Descriptor.UpdatePreview) { updtype = 3; }
                                if (updtype > 0) { item = Commns.ItemsC.Rendered[mouseOverControlIndex].Descriptor; }
                            }
                        if (item == null)
                            if (Focused != null) { if (Focused.RenderingControl != null) { if (Focused.ClipIcon == ClipIconKind.NotLoaded) { updtype = 1; } else if (Focused.UpdateIcon) { updtype = 2; } else if (Focused.UpdatePreview) { updtype = 3; } if (updtype > 0) { item = Focused; } } }
                        if (item == null)
                        {
                            var tile = Rendered.Find(l => l.Descriptor != null && l.Descriptor.ClipIcon == ClipIconKind.NotLoaded);
                            if (tile != null) { updtype = 1; }
                            else
                            {
                                tile = Rendered.Find(l => l.Descriptor != null && l.Descriptor.UpdateIcon);
                                if (tile != null) { updtype = 2; }
                                else
                                {
                                    tile = Rendered.Find(l => l.Descriptor != null && l.Descriptor.UpdatePreview); 
                                    if (tile != null) { updtype = 3; }
                                }
                            }
                            if (tile != null) { item = tile.Descriptor; }
                        }
                    }
                    // No visible candidate was found, so the search widens to the active items and
                    // then to all items. Only the preview search at these levels also requires
                    // FormatDrawable.
                    if (updtype == 0)
                    {
                        lock (AllItemsLock)
                        {
                            item = ActiveItems.Find(l => l.ClipIcon == ClipIconKind.NotLoaded);
                            if (item != null) { updtype = 1; }
                            else
                            {
                                item = ActiveItems.Find(l => l.UpdateIcon);
                                if (item != null) { updtype = 2; }
                                else
                                {
                                item = ActiveItems.Find(l => l.UpdatePreview && l.FormatDrawable);
                                if (item != null) { updtype = 3; }
                                }
                            }
                        }
                        // The item is off screen, so the loop waits in proportion to its distance
                        // from the visible range. This gives scrolling time to settle before the
                        // work starts.
                        WaitForScrollSettle(item, 1);
                    }
                    if (updtype == 0)
                    {
                        lock (AllItemsLock)
                        {
                            item = AllItems.Find(l => l.ClipIcon == ClipIconKind.NotLoaded);
                            if (item != null) { updtype = 1; }
                            else
                            {
                                item = AllItems.Find(l => l.UpdateIcon);
                                if (item != null) { updtype = 2; }
                                else
                                {
                                item = AllItems.Find(l => l.UpdatePreview && l.FormatDrawable);
                                if (item != null) { updtype = 3; }
                                }
                            }
                        }
                        WaitForScrollSettle(item, 5);
                    }
                    // With no pending item, or when stopped, the thread blocks until UpdateLocker
                    // is signalled.
                    if (item == null || AllItems == null || StopUpdate) { UpdateLocker.WaitOne(); }
                    else
                    {
                        if (updtype == 1) UpdateItemTags(item);
                        else if (updtype == 2) UpdateItemIcon(item);
                        else LoadPreview(item);
                        updateCount++;
                    }
                }
            }
            catch (Exception e)
            { Commns.ReportException(e, false); return; }
            
        }
        internal void WaitForScrollSettle(FileItem item,int sleepforeach)
        {
            if (item == null) return;
            // Returns without waiting when the second rendered tile has no descriptor.
            if (Rendered[1].Descriptor == null) return;
            int itemindex;
            lock (AllItemsLock)
            {
                itemindex = ActiveItems.IndexOf(item);
            }
            // Distance from the visible window: with item index 200, first visible 100 and 20
            // rendered tiles, this gives max(80, -100) = 80.
            var stepstogo = Math.Max(itemindex - Commns.MW.CurrentCollection.FirstVisibleControl - Rendered.Count(), Commns.MW.CurrentCollection.FirstVisibleControl - itemindex);
            // Integer division per screenful plus one, scaled by the argument: (80 / 20 + 1) * 5
            // gives 25 rounds of 50 ms.
            var sleeptime = (stepstogo / Rendered.Count() + 1) * sleepforeach;
            var firstitemindex = Commns.MW.CurrentCollection.FirstVisibleControl;
            while (sleeptime > 0 || updateCount > 5000)
            {
                if (StopUpdate) break;
                // A scroll during the wait abandons it at once, so the item is worked on right
                // away.
                if (Commns.MW.CurrentCollection.FirstVisibleControl != firstitemindex) return;
                sleeptime -= 1;
                System.Threading.Thread.Sleep(50);
            }
        }
        internal void UpdateItemIcon(FileItem item)
        {
            try
            {
                var result = IconsCollection.GetorSetIconIndex(item.File.FullName);
                // Item1 is the icon index. Item2 must be true and the index non-default before the
                // item adopts it.
                if (result.Item1 != item.ImageIndex)
                {
                    if (result.Item2 && result.Item1 != IconsCollection.DefaultItemIndex)
                    {
                        item.ImageIndex = result.Item1;
                        // The icon area is redrawn only when this runs off the thread that owns
                        // Commns.MW.
                        if (Commns.MW.InvokeRequired) { item.RaiseRedraw(Commns.MW.IconRectangle); }
                    }
                    else
                    {
                        var storedindex = IconsCollection.GetIconIndex(item.File.FullName, false);
                        // Reverts to the default icon only when the stored index is also the
                        // default and the item currently shows another one.
                        if (storedindex == result.Item1 && result.Item1 == IconsCollection.DefaultItemIndex && item.ImageIndex != IconsCollection.DefaultItemIndex) { item.ImageIndex = IconsCollection.DefaultItemIndex; }
                    }
                }
            }
            catch { }
            finally { item.UpdateIcon = false; }
        }
        private void UpdateItemTags(FileItem item)
        {
            try
            {
                if (!item.TagsUpdated)
                {
                    lock (Commns.EOCLocker)
                    {
                        try
                        {
                            using (EntityObjectContext db = new EntityObjectContext(Commns.EntityConnectionString))
                                item.Tags = db.data.Where(d => d.files.path == item.File.FullName).Select(p => p.tagid).ToList();
                        }
                        catch { }
                    }
                    // Set even when the query failed and was swallowed, so the item's tags are not
                    // queried again.
                    item.TagsUpdated = true;
                }
                if (this.ClipboardItems.Exists(l => item.File.FullName == l))
                    item.ClipIcon = ClipIconKind.inClip;
                else
                    item.ClipIcon = ClipIconKind.None;
            }
            catch { }
            finally { if (item.ClipIcon == ClipIconKind.NotLoaded) item.ClipIcon = ClipIconKind.None; }
        }
    }
}
