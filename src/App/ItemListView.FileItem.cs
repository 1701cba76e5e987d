/*
 * Holds the per-file state of an item in the item list view and turns changes into redraw
 * requests, shared-list updates or background saves. Property setters compare old and new values,
 * update global lists on CyteNo.Commns (locked paths, tag usage counts, the current collection's
 * AllItems) and raise RedrawRequested with the screen rectangle to repaint. Winking is driven by a
 * WinkSync: either the shared loop sync on ItemsC or a per-item simple sync, chosen by
 * AttachWinkSync, whose wink and stop events are relayed as WinkTriggered. Tag changes adjust the
 * global counts under TagsLocker and hand database work to new threads; SaveTags rewrites the
 * item's rows under EOCLocker.
 */
namespace App
{
	using System;
	using System.Collections.Generic;
	using System.Windows.Forms;
	using System.Drawing;

	using System.IO;
	using System.Threading;
	using System.Linq;
	using System.Data.Objects;

	using Microsoft;
	using Microsoft.WindowsAPICodePack;
	using Microsoft.WindowsAPICodePack.Shell;
	using Microsoft.WindowsAPICodePack.Taskbar;
	using Microsoft.WindowsAPICodePack.Dialogs;
	using Microsoft.WindowsAPICodePack.Shell.PropertySystem;

	using System.Collections.ObjectModel;
	using System.Data;

internal sealed partial class ItemListView {
	
internal abstract partial class FileItem {
    // Events
    internal event System.EventHandler<RedrawArgs> RedrawRequested
    {
    	// Lock-free subscribe: the handler list is read, a combined copy is built, and
    	// CompareExchange installs it only if the field still holds the list that was read; if
    	// another thread changed it meanwhile, the loop retries with the newer list, so no
    	// concurrent subscription is lost.
    	add {
    		System.EventHandler<RedrawArgs> localRedrawRequired = RedrawRequired;
    		System.EventHandler<RedrawArgs> localRedrawRequired2;
			do
			{
				localRedrawRequired2 = localRedrawRequired;
				System.EventHandler<RedrawArgs> value2 = (System.EventHandler<RedrawArgs>) System.Delegate.Combine(localRedrawRequired2, value);
				localRedrawRequired = System.Threading.Interlocked.CompareExchange<System.EventHandler<RedrawArgs>>(ref RedrawRequired, value2, localRedrawRequired2);
			}
			while ((localRedrawRequired != localRedrawRequired2));
    	}
        // Same compare-and-retry loop as add, with Delegate.Remove building the shortened list.
        remove {
    		System.EventHandler<RedrawArgs> localRedrawRequired = RedrawRequired;
    		System.EventHandler<RedrawArgs> localRedrawRequired2;
			do
			{
				localRedrawRequired2 = localRedrawRequired;
				System.EventHandler<RedrawArgs> value2 = (System.EventHandler<RedrawArgs>) System.Delegate.Remove(localRedrawRequired2, value);
				localRedrawRequired = System.Threading.Interlocked.CompareExchange<System.EventHandler<RedrawArgs>>(ref RedrawRequired, value2, localRedrawRequired2);
			}
			while ((localRedrawRequired != localRedrawRequired2));
    	}
    }
    
    /// <summary>
    /// Backed by the SelectedChanged field, with the same compare-and-retry add and remove as
    /// RedrawRequested.
    /// </summary>
    internal event System.EventHandler SelectionChanged
    {
    	add {
    		System.EventHandler localSelectedChanged = SelectedChanged;
    		System.EventHandler localSelectedChanged2;
			do
			{
				localSelectedChanged2 = localSelectedChanged;
				System.EventHandler value2 = (System.EventHandler) System.Delegate.Combine(localSelectedChanged2, value);
				localSelectedChanged = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref SelectedChanged, value2, localSelectedChanged2);
			}
			while ((localSelectedChanged != localSelectedChanged2));
    	}
        remove {
    		System.EventHandler localSelectedChanged = SelectedChanged;
    		System.EventHandler localSelectedChanged2;
			do
			{
				localSelectedChanged2 = localSelectedChanged;
				System.EventHandler value2 = (System.EventHandler) System.Delegate.Remove(localSelectedChanged2, value);
				localSelectedChanged = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref SelectedChanged, value2, localSelectedChanged2);
			}
			while ((localSelectedChanged != localSelectedChanged2));
    	}
    }
    
    /// <summary>
    /// Backed by the Winked field and raised by OnSyncWinked and OnWinkSyncEnded, so subscribers
    /// hear each wink of the attached sync and its end.
    /// </summary>
    internal event System.EventHandler WinkTriggered
    {
    	add {
    		System.EventHandler localWinked = Winked;
    		System.EventHandler localWinked2;
			do
			{
				localWinked2 = localWinked;
				System.EventHandler value2 = (System.EventHandler) System.Delegate.Combine(localWinked2, value);
				localWinked = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref Winked, value2, localWinked2);
			}
			while ((localWinked != localWinked2));
    	}
        remove {
    		System.EventHandler localWinked = Winked;
    		System.EventHandler localWinked2;
			do
			{
				localWinked2 = localWinked;
				System.EventHandler value2 = (System.EventHandler) System.Delegate.Remove(localWinked2, value);
				localWinked = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref Winked, value2, localWinked2);
			}
			while ((localWinked != localWinked2));
    	}
    }
    
    
    internal DateRange BeginningOfSection {
        get {
            return this.beginningofsection;
        }
        set {
            // Compared before storing so repeated sets of the same value cause no repaint.
            bool changed = value != this.beginningofsection;
            this.beginningofsection = value;
            if (changed) {
                RaiseRedraw(CyteNo.Commns.MW.BeginningOfSectionRectangle);
                // Also repaints a strip 2 pixels high across the top of the first rendered tile,
                // at that tile's width, which needs Rendered to hold at least one tile.
                RaiseRedraw(new Rectangle(0, 0, CyteNo.Commns.ItemsC.Rendered[0].Width, 2));
            }
        }
    }
    
    internal int LinkWinkIndex {
        get {
            return this.linkwinkindex;
        }
        set {
            // Setting -1 when already -1 changes nothing; moving from a real index to -1 also
            // drops the simple sync field, without going through the winkSimpleSync setter.
            if ((value == -1)) {
                if ((this.linkwinkindex != -1)) {
                    this.winksimplesync = null;
                }
            }
            this.linkwinkindex = value;
        }
    }
    
    internal double WinkPhase {
        get {
            // Prefers the shared loop sync when this item is in the loop and one exists, then the
            // item's own sync; with neither, or on any exception, the phase is 1.
            try {
                if (winkLoop) {
                    if (CyteNo.Commns.ItemsC.winkLoopSync != null) {
                    	return CyteNo.Commns.ItemsC.winkLoopSync.WinkPhase;
                    }
                }
                if (winkSimpleSync != null) {
	                return winkSimpleSync.WinkPhase;
	            }
	            return 1D;
            } catch {
            	return 1D;
            }
        }
    }
    
    internal bool UpdateIcon {
        get {
            return this.updateicon;
        }
        set {
            // Clearing the flag outside a render pass waits, polling every 100 ms, until no item
            // is being renamed (ItemsC.Renamed is null), then repaints the icon area; setting it
            // true, or any set during rendering, only stores the value.
            if (!CyteNo.Commns.ItemsC.isRendering) {
                if (!value) {
                	while (CyteNo.Commns.ItemsC.Renamed!=null){
                		System.Threading.Thread.Sleep(100);
                	}
                    RaiseRedraw(CyteNo.Commns.MW.IconRectangle);
                }
            }
            this.updateicon = value;
        }
    }
    
    internal ClipIconKind ClipIcon {
        get {
            return this.clipicon;
        }
        set {
            bool redraw = false;
            // A change always involves at least one value other than None, so every real change
            // waits for any rename to finish and then repaints the clip area after storing the new
            // value.
            if ((this.clipicon != value)) {
                if (((value != ClipIconKind.None) | (this.clipicon != ClipIconKind.None))) {
                    while((CyteNo.Commns.ItemsC.Renamed!=null)){
                        System.Threading.Thread.Sleep(100);
                    }
                	redraw=true;
		      	}
            }
            this.clipicon = value;
            if(redraw){RaiseRedraw(CyteNo.Commns.MW.ClipRectangle);}
        }
    }
    
    internal CyteNo.ItemTile RenderingControl {
        get {
        	// Matches tiles by full path, ignoring case; tiles with no descriptor are skipped and
        	// the result is null when no rendered tile shows this file.
        	return CyteNo.Commns.ItemsC.Rendered.Find(delegate (CyteNo.ItemTile c) {
                return c.Descriptor != null && string.Equals(c.Descriptor.File.FullName, File.FullName, StringComparison.OrdinalIgnoreCase);
            });
        }
    }
    
    public System.IO.FileSystemInfo File {
        get {
            return this.fileSystemInfo;
        }
        set {
            // A new file marks icon and preview as stale; assigning true to UpdateIcon neither
            // waits nor repaints. Setting null leaves both flags as they were.
            if ((value != null)) {
                this.UpdateIcon = true;
                this.UpdatePreview = true;
            }
            this.fileSystemInfo = value;
            // ResetUpdate runs on any assignment, null included, once Commns is initialized.
            if ((CyteNo.Commns.isInitialized)) {
            	CyteNo.Commns.ItemsC.ResetUpdate();
            }
        }
    }
    
    public bool Selected {
        get {
            return this.selected;
        }
        set {
            // Only a real change is handled. A locked item may be deselected but never selected.
            if ((value == !this.selected)) {
                if ((!this.locked || !value)) {
                    this.selected = value;
                    if (selected) {
                        // Selecting drops the item's simple wink sync unless some other item is
                        // being renamed.
                        if (CyteNo.Commns.ItemsC.Renamed == null || CyteNo.Commns.ItemsC.Renamed == this){
	                    	winkSimpleSync=null;
	                   	}
                    }
                    CyteNo.Commns.ItemsC.RestartSelectedTimer();
                    if (SelectedChanged != null) {
                        // Raised with null arguments, so handlers must not rely on e.
                        SelectedChanged(this, null);
                    }
                }
            }
        }
    }
    
    internal List<long> Tags {
        get {
            return this.tags;
        }
        set {
            tags = value;
            // Tags are persisted only for an item whose state has been read (ClipIcon None): a
            // restored item, or one whose rows are missing. The tags read into a new item, or
            // set for the bookmarks and templates views, are not written back. The write runs on
            // a background thread with no ordering against other saves except EOCLocker.
            if ((ClipIcon == ClipIconKind.None)) {
                Thread th = new Thread(new ThreadStart(SaveTags));
                th.Start();
            }
            // Repaints the bookmark area whether or not a save was started.
            RaiseRedraw(CyteNo.Commns.MW.BookmarkRectangle);
        }
    }
    
    internal bool ReminderOn {
        get {
            return this.reminderOn;
        }
        set {
            // No change check: every set repaints the bookmark area.
            reminderOn = value;
            RaiseRedraw(CyteNo.Commns.MW.BookmarkRectangle);
        }
    }
    
    // Methods
    internal void RaiseRedraw(Rectangle r) {
        // The handler list is copied to a local first so a subscriber removed on another thread
        // between the null check and the call cannot leave a null to invoke.
        System.EventHandler<RedrawArgs> redrawRequired = RedrawRequired;
        if ((redrawRequired != null)) {
            redrawRequired(this, new RedrawArgs(r));
        }
    }
    
    internal void StartIconLoad() {
        // Nothing is started for a null file or one no longer on disk; otherwise UpdateAccessStats
        // runs on a new thread and this returns at once.
        if ((this.File != null)) {
            if (this.File.Exists) {
				Thread t = new Thread(new ThreadStart(UpdateAccessStats));
		        t.Start();
            }
        }
    }
    
    internal bool Locked {
        get {
            return this.locked;
        }
        set {
            this.locked = value;
            // Locking with a file records the path in LockedItems and moves the item into the
            // shared wink loop; AttachWinkSync also deselects it, which the Selected setter allows
            // for a locked item. With no file, locking only stores the flag.
            if (value) {
                if ((this.File != null)) {
                    CyteNo.Commns.ItemsC.LockedItems.Add(this.File.FullName);
                    AttachWinkSync(true, null);
                    return;
                }
            }
            if ((!value)) {
                if ((this.File != null)) {
                    CyteNo.Commns.ItemsC.LockedItems.Remove(this.File.FullName);
                }
                // Unlocking leaves the loop and drops the simple sync field directly, then
                // repaints the whole first rendered tile; the path is removed from LockedItems
                // only when a file is set.
                this.winksimplesync = null;
                this.winkLoop = false;
                RaiseRedraw(CyteNo.Commns.ItemsC.Rendered[0].ClientRectangle);
            }
        }
    }
    
    internal bool ReadLocked {
        get {
            return this.readlocked;
        }
        set {
            this.readlocked = value;
            // Same bookkeeping as Locked against ReadLockedItems, without touching winking or
            // repainting.
            if (value) {
                if ((this.File != null)) {
                    CyteNo.Commns.ItemsC.ReadLockedItems.Add(this.File.FullName);
                    return;
                }
            }
            if ((!value)) {
                if ((this.File != null)) {
                    CyteNo.Commns.ItemsC.ReadLockedItems.Remove(this.File.FullName);
                }
            }
        }
    }
    
    internal virtual string DateString {
        get {
        	// Shows the last access time only while the current collection sorts by date accessed;
        	// every other sort shows the last write time. A null File throws here.
        	if (CyteNo.Commns.MW.CurrentCollection.SortType != CyteNo.SortTypes.DateAccessed) {
                return CyteNo.Commns.FormatDate(this.File.LastWriteTime);
            }
            return CyteNo.Commns.FormatDate(this.File.LastAccessTime);
        }
    }
    
    private WinkSync winkSimpleSync {
        get {
            return this.winksimplesync;
        }
        set {
            // Clearing a non-null sync unsubscribes OnSyncWinked and resets the link index to -1;
            // replacing one sync with another only stores it.
            if ((this.winksimplesync != null) && value==null) {
                this.winkSimpleSync.OnWink -= new System.EventHandler(OnSyncWinked);
                this.linkwinkindex = -1;
            }
            this.winksimplesync = value;
        }
    }
    
    internal void AttachWinkSync(bool joinLoop = false, WinkSync winkSync = null) {
        // Deselects first. A call that does not join the loop leaves an item already in the loop
        // untouched, so a looping item cannot be moved to a simple sync this way.
        this.Selected = false;
        if ((!joinLoop && this.winkLoop)) {
            return;
        }
        this.winkLoop = joinLoop;
        // Both syncs are unsubscribed before subscribing again, so repeated calls do not stack the
        // same handler twice on one sync.
        if ((CyteNo.Commns.ItemsC.winkLoopSync != null)) {
            CyteNo.Commns.ItemsC.winkLoopSync.OnWink -= new System.EventHandler(OnSyncWinked);
            CyteNo.Commns.ItemsC.winkLoopSync.OnStop -= new System.EventHandler(OnWinkSyncEnded);
        }
        if ((this.winkSimpleSync != null)) {
            winkSimpleSync.OnWink -= new System.EventHandler(OnSyncWinked);
            winkSimpleSync.OnStop -= new System.EventHandler(OnWinkSyncEnded);
        }
        if (joinLoop) {
            // Joining the loop when no shared loop sync exists leaves the item subscribed to
            // nothing while winkLoop is true; any old simple sync stays assigned but unsubscribed.
            if ((CyteNo.Commns.ItemsC.winkLoopSync != null)) {
                CyteNo.Commns.ItemsC.winkLoopSync.OnWink += new System.EventHandler(OnSyncWinked);
                CyteNo.Commns.ItemsC.winkLoopSync.OnStop += new System.EventHandler(OnWinkSyncEnded);
                return;
            }
        } else {
        	// A null argument gives the item a fresh WinkSync of its own; a passed sync can be
        	// shared, so several items wink from one source.
        	if (winkSync==null){
		        winkSimpleSync = new WinkSync();
		    } else {
		    	winkSimpleSync = winkSync;
		    }
            winkSimpleSync.OnWink += new System.EventHandler(OnSyncWinked);
            winkSimpleSync.OnStop += new System.EventHandler(OnWinkSyncEnded);
        }
    }
    
    private void OnWinkSyncEnded(object sender, EventArgs e) {
        // On stop the item leaves the loop, raises WinkTriggered once more and drops its simple
        // sync through the setter, which also resets the link index to -1.
        this.winkLoop = false;
        if ((this.Winked != null)) {
            this.Winked(this, null);
        }
        this.winkSimpleSync = null;
    }
    
    private void OnSyncWinked(object sender, EventArgs e) {
        if ((this.Winked != null)) {
            this.Winked(this, null);
        }
    }
    
    internal void AddTag(long TagID) {
        int tagIndex;
        CyteNo.TagRecord tag;
		
        // An id missing from the global tag list is ignored, so no count, list change or row is
        // made for an unknown tag.
        lock (CyteNo.Commns.TagsLocker) {
            if (!(CyteNo.Commns.Tags.Exists(delegate (Tuple<CyteNo.TagRecord, int> t) {
            	return t.Item1.id == TagID;
            }))) {
                return;
            }
        }
        // A tag the item already carries changes nothing, so its count is raised once only.
        if (Tags.Contains(TagID)) {
            return;
        }
        Tags.Add(TagID);
        CyteNo.Commns.MW.notifyBox.Notify(19);
        lock (CyteNo.Commns.TagsLocker) {
            tagIndex = CyteNo.Commns.Tags.IndexOf(CyteNo.Commns.Tags.First<Tuple<CyteNo.TagRecord, int>>(delegate (Tuple<CyteNo.TagRecord, int> t) {
            	return t.Item1.id == TagID;
            }));
            // The read and replace of the count run under TagsLocker too, so the index found
            // above still holds. Counts are kept as immutable tuples, so a new tuple with
            // Item2 + 1 replaces the old one; for example (record, 4) becomes (record, 5).
            tag = CyteNo.Commns.Tags[tagIndex].Item1;
            CyteNo.Commns.Tags[tagIndex] = new Tuple<CyteNo.TagRecord, int>(tag, CyteNo.Commns.Tags[tagIndex].Item2 + 1);
        }
        CyteNo.Commns.MW.UpdateTagCount(CyteNo.Commns.Tags[tagIndex]);
        // Tag id 1 also adds the file's path to the new-document menu; RemoveTag undoes this.
        if ((TagID == 1)) {
            CyteNo.Commns.MW.AddNewDocumentMenuItem(this.File.FullName);
        }
        this.RaiseRedraw(CyteNo.Commns.MW.BookmarkRectangle);
        
        // Keeps the current collection's item list in step: an included tag adds the item and an
        // excluded tag removes it, each queuing a filter refresh only when AllItems actually
        // changed; a tag in both lists does both.
        if (CyteNo.Commns.MW.CurrentCollection.Tags.Contains(TagID)) {
            lock (CyteNo.Commns.ItemsC.AllItemsLock) {
                if (!CyteNo.Commns.ItemsC.AllItems.Contains(this)) {
                    CyteNo.Commns.ItemsC.AllItems.Add(this);
                    CyteNo.Commns.ItemsC.QueueFilterRefresh(false, false, true, false, true);
                }
            }
        }
        if (CyteNo.Commns.MW.CurrentCollection.TagsExcluded.Contains(TagID)) {
            lock (CyteNo.Commns.ItemsC.AllItemsLock) {
                if (CyteNo.Commns.ItemsC.AllItems.Contains(this)) {
                    CyteNo.Commns.ItemsC.AllItems.Remove(this);
                    CyteNo.Commns.ItemsC.QueueFilterRefresh(false, false, true, false, true);
                }
            }
        }
        // The database side runs in AddTaggedFile on a new thread, so this returns before it is
        // written.
        Thread thread = new Thread(new ThreadStart(delegate { AddTaggedFile(TagID); }));
        thread.Start();
    }
    
    internal void RemoveTag(long TagID) {
    	// Follows linked tags by default.
    	RemoveTag(TagID, false);
    }
    
    internal void RemoveTag(long TagID, bool dontFollowLink) {
        int tagIndex;
        CyteNo.TagRecord tag;
		
        // First see if the tag is applied at all - if so, find it and -1 the useage
        if(Tags.Contains(TagID)){
	        CyteNo.Commns.MW.notifyBox.Notify(19);
            Tags.Remove(TagID);
            if ((TagID == 1)) {
                CyteNo.Commns.MW.RemoveNewDocumentMenuItem(this.File.FullName);
            }
            
            lock (CyteNo.Commns.TagsLocker) {
            	tagIndex = CyteNo.Commns.Tags.IndexOf(CyteNo.Commns.Tags.First(delegate (Tuple<CyteNo.TagRecord, int> t) {
	                return t.Item1.id == TagID;
	            }));
                tag = CyteNo.Commns.Tags[tagIndex].Item1;
                // Decrements the usage count under TagsLocker, mirroring AddTag; for example
                // (record, 5) becomes (record, 4). First throws if the id is no longer in the
                // global list.
                CyteNo.Commns.Tags[tagIndex] = new Tuple<CyteNo.TagRecord, int>(tag, CyteNo.Commns.Tags[tagIndex].Item2 - 1);
            }
            CyteNo.Commns.MW.UpdateTagCount(CyteNo.Commns.Tags[tagIndex]);
            if(!dontFollowLink){
                // Removing a tag can chain to its next tag: when nexttagid is positive, not
                // already carried and autotagonevent is explicitly false, that tag is added. For
                // example, removing a tag with nexttagid 7 adds tag 7. dontFollowLink skips this
                // step.
                if (((tag.nexttagid != null) && tag.nexttagid > 0) && ((tag.nexttagid != null) && !Tags.Contains(tag.nexttagid.Value)) && (tag.autotagonevent != null) && !tag.autotagonevent.Value) {
                    AddTag(tag.nexttagid.Value);
                }
            }
            // Removing an included tag from an item that no entry of the collection's Collection
            // matches via IsInDirectory takes it out of AllItems and rebuilds the list; a matching
            // item stays.
            if ((CyteNo.Commns.MW.CurrentCollection.Tags.Contains(TagID) && !(CyteNo.Commns.MW.CurrentCollection.Collection.Exists(IsInDirectory)))) {
                lock (CyteNo.Commns.ItemsC.AllItemsLock) {
	                if (CyteNo.Commns.ItemsC.AllItems.Contains(this)) {
	                    CyteNo.Commns.ItemsC.AllItems.Remove(this);
	                }
                }
                CyteNo.Commns.ItemsC.RebuildItemList(false, true, false, true);
            }
            // Removing an excluded tag adds the item back with no Contains check, then rebuilds;
            // otherwise only the bookmark area is repainted.
            if (CyteNo.Commns.MW.CurrentCollection.TagsExcluded.Contains(TagID)) {
                lock (CyteNo.Commns.ItemsC.AllItemsLock) {
	                CyteNo.Commns.ItemsC.AllItems.Add(this);
                }
                CyteNo.Commns.ItemsC.RebuildItemList(false, true, false, true);
            } else {
                this.RaiseRedraw(CyteNo.Commns.MW.BookmarkRectangle);
            }
	    }
        // This and the background call below run whether or not the item carried the tag: a
        // reminder for this path and tag id is removed, and RemoveTaggedFile is still started.
        LogEntry reminder = CyteNo.Commns.ItemsC.Reminders.FirstOrDefault(delegate (LogEntry r) {
            return r.ItemPath==this.File.FullName && r.Tagid == TagID;
            });
        if(reminder!=null){
        	CyteNo.Commns.MW.RemoveReminderRow(reminder);
        }
        Thread thread = new Thread(new ThreadStart(delegate { RemoveTaggedFile(TagID); }));
		thread.Start();
    }
    
    /// <summary>
    /// Same case-insensitive path test as RenderingControl, as a named method.
    /// </summary>
    private bool MatchesRenderedTile(CyteNo.ItemTile i) {
    	if (i.Descriptor != null) {
            return string.Equals(i.Descriptor.File.FullName, File.FullName, StringComparison.OrdinalIgnoreCase);
        }
        return false;
    }
    
    
    private void SaveTags() {
    	try{
			// EOCLocker serializes these saves against each other, but threads started by separate
			// Tags sets may take the lock in any order.
			lock (CyteNo.Commns.EOCLocker) {
				
		        {
		            CyteNo.EntityObjectContext eoc = new CyteNo.EntityObjectContext(CyteNo.Commns.EntityConnectionString);
		            try {
		                // Replaces rather than merges: all data rows for this path are deleted,
		                // then one row per tag is added, and SaveChanges commits both together.
		                foreach (CyteNo.data d in eoc.data.Where(row => row.files.path == this.File.FullName)) {
		                    eoc.data.DeleteObject(d);
		                }
		                foreach (CyteNo.data d in this.Tags.Select(delegate (long t) {
		                    CyteNo.data entry = new CyteNo.data();
		                    // Each new row links to the files row for this path; with no such row
		                    // First throws, SaveChanges is never reached and nothing is written.
		                    entry.files = eoc.files.First(f => f.path == this.File.FullName);
		                    entry.tagid = t;
		                    return entry;
		                })) {
		                    eoc.data.AddObject(d);
		                }
		                eoc.SaveChanges();
		            } finally {
		                if (eoc != null) {
		                    eoc.Dispose();
		                }
		            }
		        }
			}
		} catch {}        
    }
}
}
}
