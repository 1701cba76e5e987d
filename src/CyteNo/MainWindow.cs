/*
 * Keeps the main window's location bar and its file-system watchers in step with the item
 * collection. Enter in the location bar goes one of four ways. A drive path is handed to a folder
 * browser. An existing folder becomes the new collection. An existing file is opened. Text without
 * a backslash opens the first active item. Anything else gives a beep and a warning. The watcher
 * handlers update Commns.ItemsC.AllItems and ActiveItems under AllItemsLock: directly when the
 * item's folder belongs to the current collection or the collection is the recycle bin, and
 * otherwise by queueing the path and requesting a render.
 */
using CyteNo.UserControls;
using App;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Management;
using System.Media;
using System.Windows.Forms;

namespace CyteNo
{
	public sealed partial class MainWindow : Form
	{
        #region Misc

        /// <summary>
        /// Handles Enter in the location bar. The text is tried as a path first, then as an action
        /// on the first active item, and anything left over ends in a warning.
        /// </summary>
        void NavigateFromLocationBar(Object sender) {
        	string locationbarText = locationBarToolStrip.Text;
			// A bare drive such as "C:" becomes "C:\" here, so it passes the backslash test below
			// and can reach the folder browser.
			if (locationBarToolStrip.Text.Length == 2) {
				if (locationBarToolStrip.Text.EndsWith(Constants.colon,StringComparison.Ordinal))
					locationbarText += Constants.backSlash;
			}
			bool AcceptedPath = false;
			if (locationbarText.Contains(Constants.backSlash)) {
				// Text that does not start this way skips the dialog and is checked as an existing
				// folder or file.
				if (locationbarText.StartsWith(Constants.letterWithColon, StringComparison.Ordinal)) { // if is a valid path
					// Because && binds tighter than ||, the trailing-backslash test applies only
					// to the IsBackslashSeparator count. Either match opens a folder browser
					// rooted at the typed path.
					if (locationbarText.Count(IsBackslash) == 2 || locationbarText.Count(IsBackslashSeparator) == 3 && locationbarText.EndsWith(Constants.backSlash, StringComparison.Ordinal)) {
						using (FolderBrowserDialog lbFolderDialog = new FolderBrowserDialog()) {
							lbFolderDialog.SelectedPath = locationbarText;
							lbFolderDialog.ShowNewFolderButton = false;
							lbFolderDialog.Description = UiStrings.SelectSubfolderToStartBrowsing;
							DialogResult result = lbFolderDialog.ShowDialog();
							if (result == DialogResult.OK) {
								Commns.MW.NewCurrentCollection(new CollectionDescriptor(lbFolderDialog.SelectedPath), false, false, false);
								if (Commns.ItemsC.Rendered[0].Visible)
									Commns.ItemsC.Rendered[0].Focus();
							}
							// Returns whether the dialog was accepted or cancelled, so a cancel
							// leaves the typed text in place and shows no warning.
							return;
						}
					} // else goes to if directory or file exists code section
				}
				if (Directory.Exists(locationbarText)) {
					// The old filter is cleared before the new collection is built, so it does not
					// carry over into the new folder.
					CurrentCollection.FilterString = "";
					Commns.MW.NewCurrentCollection(new CollectionDescriptor(locationbarText), false, false, false);
					RestoreLocationBar();
					AcceptedPath = true;
					// Ctrl held while pressing Enter marks the navigation as a new tab.
					if (Control.ModifierKeys == Keys.Control)
						IsNewTab = true;
				} else if (File.Exists(locationbarText)) {
					Commns.OpenItem(locationbarText);
					AcceptedPath = true;
					RestoreLocationBar();
				}
			} else if (Commns.ItemsC.ActiveItems.Count > 0) {
				// With no backslash, the text acts on the first active item. The lock keeps
				// ActiveItems[0] and Rendered[0] stable through these steps.
				lock (Commns.ItemsC.AllItemsLock) { // int Count Async:(, even though only in that case of if below (ctrl pressed, file), modifications elsewhere doesn't affect active items
					Commns.ItemsC.RevealItem(Commns.ItemsC.ActiveItems[0]);
					if (Control.ModifierKeys == Keys.Control) { // if Enter pressed in Location bar, with Enter pressed in Collection strange happened                                                         
						if (Commns.ItemsC.Rendered[0].Descriptor.File is DirectoryInfo) {
							IsNewTab = true;
						}
					}
					// For a file, these flags and FileToBeFocused record the path, so the item
					// list can refocus that file after it is opened.
					if (Commns.ItemsC.Rendered[0].Descriptor.File is FileInfo) {
						FileSelectedByEnter = true;
						Commns.ItemsC.FileSelectedByEnter = true;
						Commns.ItemsC.FileToBeFocused = Commns.ItemsC.Rendered[0].Descriptor.File.FullName;
						RestoreLocationBar();
					}
					Commns.ItemsC.Rendered[0].Descriptor.handler.OpenSelection(Commns.ItemsC.Rendered[0].Descriptor);
					Commns.ItemsC.Rendered[0].Focus(); // DndLib?
				}
				return;
			}
			// Only reached when the text held a backslash but was neither a dialog path nor an
			// existing folder or file. Selecting all lets the user retype at once.
			if (!AcceptedPath) {
				System.Media.SystemSounds.Beep.Play();
				locationBarToolStrip.SelectAll();
				NotificationItem ni = new NotificationItem();
				ni.Text = UiStrings.ItemNotExist;
				ni.Type = NotificationBox.NotificationType.Warning;
				Commns.MW.notifyBox.AddMessage(ni);
				return;
			}
			// After an accepted path, focus goes to the first tile when there are active items,
			// and otherwise the bar text is selected.
			if (Commns.ItemsC.ActiveItems.Count > 0) {
				Commns.ItemsC.Rendered[0].Focus(); // DndLib?
				return;
			}
			locationBarToolStrip.SelectAll();
        }

		/// <summary>
		/// Hides the go button and resets the bar. When unfocused it shows the italic, half-tinted
		/// placeholder. When focused it is emptied so typing starts fresh.
		/// </summary>
		public void RestoreLocationBar()
		{
			goButton.Visible = false;
			if (!locationBarToolStrip.Focused) {
				locationBarToolStrip.Text = UiStrings.DefaultLocationbarText;
				locationBarToolStrip.Font = new System.Drawing.Font(locationBarToolStrip.Font, FontStyle.Italic);
				locationBarToolStrip.ForeColor = Commns.MixColors(SystemColors.WindowText, 0.5f, SystemColors.Window);
			} else locationBarToolStrip.Text = "";
		}

        void OnClearButtonClick(Object sender, EventArgs e)
		{
			RestoreLocationBar();
			// ActiveItems[0] is indexed whenever the first tile is visible, so a visible tile is
			// taken to mean at least one active item.
			if (Commns.ItemsC.Rendered[0].Visible) {
				Commns.ItemsC.RevealItem(Commns.ItemsC.ActiveItems[0]);
				Commns.ItemsC.Rendered[0].Focus(); // DndLib?
			}
        }
        
        void OnLocationBarGotFocus(Object sender, EventArgs e)
		{
			// Only the placeholder is removed on focus, so text the user typed earlier is kept.
			if (locationBarToolStrip.Text == UiStrings.DefaultLocationbarText) {
				locationBarToolStrip.Text = "";
				ClearPlaceholderStyle();
			}
			locationBarToolStrip.BackColor = SystemColors.Window;
        }

        void OnLocationBarLostFocus(Object sender, EventArgs e)
		{
			// An empty bar gets the placeholder, its style and the sidebar background back.
			// Non-empty text keeps the window background set on focus.
			if (locationBarToolStrip.Text.Length == 0) {
				locationBarProgramaticallyChanged = true; // used to avoid reset format by default text (Search...)
				locationBarToolStrip.Text = UiStrings.DefaultLocationbarText;
				locationBarToolStrip.Font = new System.Drawing.Font(locationBarToolStrip.Font, FontStyle.Italic);
				locationBarToolStrip.ForeColor = Commns.MixColors(SystemColors.WindowText, 0.5f, SystemColors.Window);
				locationBarToolStrip.BackColor = Commns.SidebarColor;
			}
        }
        
        /// <summary>
        /// Undoes the placeholder's italic, tinted style before real text is shown.
        /// </summary>
        void ClearPlaceholderStyle()
        {
			locationBarToolStrip.ForeColor = SystemColors.WindowText;
			locationBarToolStrip.Font = new System.Drawing.Font(locationBarToolStrip.Font, FontStyle.Regular);
        }
        
		/// <summary>
		/// Caches the desktop path after the first read, so the folder is created at most once per
		/// window.
		/// </summary>
		string desktopPath;
		internal string DesktopPath {
			get	{
				// Made, once, where the system has not made the desktop folder.
				return desktopPath ?? (desktopPath = Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory)).FullName);
			}
		}
		
		internal string DesktopPathAllUsers {
			get	{
				// Where the system has no desktop shared by all users, the user's own stands for it.
				string path = Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory);
				return path.Length > 0 ? path : DesktopPath;
			}
		}

        // UI keydown
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
        	// when location bar focused second tab (problem) when F6 pressed
        	// when first tab focused F6 switch to second tab and location bar get focus
			//	and second tab get focus back at the same time                                     
        	if (notifyBox.ContainsFocus == false && (keyData == Keys.Tab || keyData == (Keys.Tab | Keys.Shift))) {
        		// Tab and Shift+Tab, when the notification box lacks focus, are re-raised as F6
        		// and Shift+F6. Returning true stops the default Tab handling.
        		Keys k = Keys.F6;
        		if (keyData == (Keys.Tab | Keys.Shift)) // NOTE: Keys.Control (location bar focused) make (Keys.Tab | Keys.Shift) invalid
        			k = Keys.F6 | Keys.Shift;
				this.OnKeyDown(new KeyEventArgs(k));
				return true;
        	}
        	// history navigation with Alt + Left / Alt + Right while location bar focused
        	if (locationBarToolStrip.Focused == true && keyData == (Keys.Left | Keys.Alt)) {
				// Alt+Left is consumed even when Back is disabled, so it never reaches the text
				// box as a caret move.
				if (tsBack.Enabled)
					NavigateBack(false);
				return true;
			}
        	if (locationBarToolStrip.Focused == true && keyData == (Keys.Right | Keys.Alt)) {
				if (tsForward.Enabled)
					NavigateForward(false);
				return true;
			}
            return base.ProcessCmdKey(ref msg, keyData);
        }
        #endregion Misc

        #region Watcher Events
        // == dirWatcher
		void OnItemCreated(System.Object sender, FileSystemEventArgs e)
		{
			// An empty non-recycle collection ignores created events entirely.
			if (CurrentCollection.Collection.Count == 0 && CurrentCollection.Type != CollectionType.Recycle)
				return;
			lock (Commns.ItemsC.AllItemsLock) {
				// A new item is skipped when a tracked item already has its full path.
				if (Commns.ItemsC.AllItems.Exists(x => string.Compare(x.File.FullName, e.FullPath, StringComparison.OrdinalIgnoreCase) == 0) == false) {
					// The path may be gone by the time the event is handled. If it is neither a
					// file nor a folder, fi stays null and nothing is added.
					FileSystemInfo fi = null;
					if (File.Exists(e.FullPath))
						fi = new FileInfo(e.FullPath);
					else if (new DirectoryInfo(e.FullPath).Exists)
						fi = new DirectoryInfo(e.FullPath);
					if (fi != null) {
						if (CanAddToCollection(fi, true) == true) {
							ItemListView.FileItem id = Commns.CreateFileItem(fi);
							Commns.ItemsC.AllItems.Add(id);
							// Every new item gets AttachWinkSync except one whose path matches the
							// item currently being renamed.
							if (Commns.ItemsC.Renamed == null || Commns.ItemsC.Renamed != null && string.Compare(id.File.FullName, Commns.ItemsC.Renamed.File.FullName, StringComparison.OrdinalIgnoreCase) != 0)
								id.AttachWinkSync(false, null);
							Commns.ItemsC.RequestRender();
							Commns.ItemsC.ResetUpdate();
						}
					}
				}
			}
		}

		void OnItemDeleted(System.Object sender, FileSystemEventArgs e)
		{			
			// A deleted .lnk on either the user's or the shared desktop also removes its launch
			// bar shortcut.
			if (string.Compare(Path.GetExtension(e.FullPath), Constants.lnkExtension, StringComparison.OrdinalIgnoreCase) == 0) {
				if (string.Compare(Path.GetDirectoryName(e.FullPath), DesktopPath, StringComparison.OrdinalIgnoreCase) == 0 || string.Compare(Path.GetDirectoryName(e.FullPath), DesktopPathAllUsers, StringComparison.OrdinalIgnoreCase) == 0) {
					RemoveLaunchbarShortcut(e.FullPath);
				}
			}
			lock (Commns.ItemsC.AllItemsLock) {
				ItemListView.FileItem it = Commns.ItemsC.AllItems.Find(x => string.Compare(x.File.FullName, e.FullPath, StringComparison.OrdinalIgnoreCase) == 0);
				if (it != null) {
					// Returns without removing anything while IsItemVisibleOnCollection still
					// reports the path.
					if (Commns.IsItemVisibleOnCollection(it.File.FullName))
						return;
					if (Commns.ItemsC.Focused == it || Commns.ItemsC.Focused == null)
						if (Commns.ItemsC.Renamed == null) { // if item in renaming, Commns.ItemsC.RenameCompleted method will handle it
							// Focus moves to the next active item, or to the previous one if the
							// deleted item was last. For example, index 4 of 5 has no next, so
							// focus goes to index 3. An item missing from ActiveItems has IndexOf
							// -1, so focus goes to index 0.
							if (Commns.ItemsC.ActiveItems.IndexOf(it) + 1 < Commns.ItemsC.ActiveItems.Count)
								Commns.ItemsC.Focused = Commns.ItemsC.ActiveItems[Commns.ItemsC.ActiveItems.IndexOf(it)+1];
							else if (Commns.ItemsC.ActiveItems.IndexOf(it) - 1 >= 0)
								Commns.ItemsC.Focused = Commns.ItemsC.ActiveItems[Commns.ItemsC.ActiveItems.IndexOf(it)-1];
							Commns.ItemsC.RevealItem(Commns.ItemsC.Focused);
						}
						
					Commns.ItemsC.AllItems.Remove(it);
					if (it.RenderingControl != null) {
						if (it.RenderingControl.Focused && Commns.ItemsC.ActiveItems.Count > 0)
							Commns.ItemsC.Rendered[0].Focus();
					}
					// When the item's folder is in the collection, or in the recycle bin, it is
					// removed from ActiveItems at once. A rendered tile also shifts
					// MoveFirstVisibleDown back by one.
					if (CurrentCollection.Collection.Exists(x => string.Compare(x.Directory, Path.GetDirectoryName(it.File.FullName), StringComparison.OrdinalIgnoreCase) == 0) == true || CurrentCollection.Type == CollectionType.Recycle) {
						Commns.ItemsC.ActiveItems.Remove(it);
						if (it.RenderingControl != null) {
							Commns.ItemsC.MoveFirstVisibleDown--; 
							Commns.ItemsC.RequestSimpleRender();
						}
					} else {
						// Otherwise the path and whether it had a tile are queued for the render
						// pass to check.
						Commns.ItemsC.DeletedItemsToCheck.Add(new Tuple<string, bool>(e.FullPath, it.RenderingControl == null ? false : true));
						Commns.ItemsC.RequestRender();
					}
					Commns.ItemsC.RestartSelectedTimer();
					// When the last active item goes while other items are still tracked, a notice
					// lists the items the current setting hides.
					if (Commns.ItemsC.ActiveItems.Count == 0) {
						if (Commns.ItemsC.AllItems.Count > 0) {
							Handlers.ShowNotice(
								Handlers.BuildNotificationText(
									Commns.ItemsC.AllItems.Except(Commns.ItemsC.ActiveItems).Select(GetFullName).ToList(),
									UiStrings.NotVisibleOnSetting,
									false, 
									true));
						}
					}
				}
			}
		}
		
		void OnItemRenamed(System.Object sender, RenamedEventArgs e)
		{
			// Declared outside the lock because it is used again after the lock is released.
			ItemListView.FileItem itlnk;
			lock (Commns.ItemsC.AllItemsLock) {
				ItemListView.FileItem it = Commns.ItemsC.AllItems.Find(x => string.Compare(x.File.FullName, e.OldFullPath, StringComparison.OrdinalIgnoreCase) == 0);
				itlnk = Commns.ItemsC.AllItems.Find(x => string.Compare(x.File.FullName, e.FullPath, StringComparison.OrdinalIgnoreCase) == 0);
				// The new name is already tracked, so the rename replaced an existing item. The
				// old path is handled as a deletion, and the new one is refreshed as a change
				// below.
				if (it != null && itlnk != null) {
					FileSystemEventArgs fse = new FileSystemEventArgs(WatcherChangeTypes.Deleted, Path.GetDirectoryName(e.OldFullPath), Path.GetFileName(e.OldFullPath));
					OnItemDeleted(sender, fse);
				} else if (it != null) {
					it.AttachWinkSync(false, null);
					if (CurrentCollection.Collection.Exists(x => string.Compare(x.Directory, Path.GetDirectoryName(it.File.FullName), StringComparison.OrdinalIgnoreCase) == 0) == true || CurrentCollection.Type == CollectionType.Recycle) {
						UpdateItemPath(it, e.OldFullPath, e.FullPath);
					} else {
						Commns.ItemsC.RenamedItemsToCheck.Add(new Tuple<string, string>(e.OldFullPath, e.FullPath));
						Commns.ItemsC.RequestRender();
					}
				} else if (it == null && itlnk == null) {
					if (Commns.IsItemVisibleOnCollection(e.FullPath)) {
						if (CurrentCollection.Collection.Count == 0 && CurrentCollection.Type != CollectionType.Recycle)
							return;
						it = Commns.CreateFileItem(e.FullPath);
						Commns.ItemsC.AllItems.Add(it);
						Commns.ItemsC.QueueFilterRefresh(false, false, true, false, true);
					}
				}
			}
			if (itlnk != null) {
				OnItemChanged(sender, new FileSystemEventArgs(WatcherChangeTypes.Changed, Path.GetDirectoryName(e.FullPath), Path.GetFileName(e.FullPath)));
			}
		}

		/// <summary>
		/// Points an item at its new path and refreshes its tile.
		/// </summary>
		internal void UpdateItemPath(ItemListView.FileItem id, string oldfullpath, string newfullpath)
		{
			FileSystemInfo fi = null;
			// A path that is not an existing file is taken as a folder, with no existence check.
			if (File.Exists(newfullpath))
				fi = new FileInfo(newfullpath);
			else fi = new DirectoryInfo(newfullpath);
			id.File = fi;
			// The icon is rebuilt only when the extension changes. For example, a.txt to b.txt
			// keeps it, while a.txt to a.png rebuilds it.
			if (string.Compare(Path.GetExtension(oldfullpath), Path.GetExtension(newfullpath), StringComparison.OrdinalIgnoreCase) != 0)
				id.UpdateIcon = true;
			id.ClipIcon = ClipIconKind.Null; // if internal file with directory extension renames back, i.e. from file name with directory extension to directory name the clipIcon whould'nt be changed
			Commns.ItemsC.ResetUpdate();
			ItemTile rc = id.RenderingControl;
			if (rc != null)
				rc.DescriptorRefresh();
			rc = null;
			// Passes the rename on to RenameItemPathAsync after the item itself is updated.
			RenameItemPathAsync(oldfullpath, newfullpath, false);
		}
		
		/// <summary>
		/// Refreshes a changed item's file info and marks its icon and preview for update.
		/// </summary>
		void OnItemChanged(System.Object sender, FileSystemEventArgs e)
		{
			if (e.ChangeType == WatcherChangeTypes.Changed) // when paste same file twice, it changes but in test with copy paste for small png not appears
				if (Commns.IsItemVisibleOnCollection(e.FullPath)) {
					lock (Commns.ItemsC.AllItemsLock) { // with caller methods, since lock is reentrant 
						ItemListView.FileItem it = Commns.ItemsC.AllItems.Find(x => string.Compare(x.File.FullName, e.FullPath, StringComparison.OrdinalIgnoreCase) == 0);
						if (it != null) {
							it.File.Refresh();
							it.UpdateIcon = it.UpdatePreview = true;
							// ResetUpdate is called only once Commns reports that it is
							// initialized.
							if (Commns.isInitialized)
								Commns.ItemsC.ResetUpdate();
							if (Commns.ItemsC.ActiveItems.Contains(it) || Commns.ItemsC.IsItemVisible(it.File)) {
								// note: this could be part of createdChanged handler since CreatedChanged fires even in case of modified, not only created or both (race to UI)
								lock (Commns.ItemsC.destinationDirectoryLocker) {
									// Both locks are taken in this order, destination then delete,
									// before either list is read.
									lock (Commns.ItemsC.deleteDirectoryLocker) {
										// Items that are neither a copy destination nor being
										// deleted may get a full render. Items in either list only
										// redraw their tile.
										if (Commns.ItemsC.destinationDirectory.Exists(x => string.Compare(x, it.File.FullName, StringComparison.OrdinalIgnoreCase) == 0) == false && Commns.ItemsC.deleteDirectory.Exists(x => string.Compare(x, it.File.FullName, StringComparison.OrdinalIgnoreCase) == 0) == false) {
											// The file opened last gets only a redraw for 2
											// seconds. For example, a change 1.5 s after opening
											// redraws, and one after 3 s requests a render.
											if (string.Compare(it.File.FullName, Commns.ItemsC.LastOpenedFilePath, StringComparison.OrdinalIgnoreCase) != 0 || (DateTime.Now - Commns.ItemsC.LastOpenedFileTime).TotalSeconds > 2) {
												Commns.ItemsC.RequestRender(); // protected against file changed by activation but not yet fully opened
											} else {
												it.RaiseRedraw(Commns.ItemsC.Rendered[0].ClientRectangle);
											}
										} else {
											it.RaiseRedraw(Commns.ItemsC.Rendered[0].ClientRectangle);
										} 
									}
								}
							} 
						}
					}
				}
		}

		/// <summary>
		/// Any watched folder change prunes history entries that no longer apply.
		/// </summary>
		void OnFolderChanged(object sender, FileSystemEventArgs e)
		{
			CleanInvalidHistory();
		}
        #endregion
    }
}
