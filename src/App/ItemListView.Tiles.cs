/*
 * Keeps a pool of tile controls in Rendered that shows a window over ActiveItems, starting at the
 * current collection's FirstVisibleControl. RenderTiles rebinds the whole pool. MoveFirstTileToEnd
 * and MoveLastTileToFront recycle one tile for single-step scrolling, keeping Rendered and the
 * container's child order in step. The file also holds FileItem's fields and constructor, loads a
 * directory's links newest-accessed first, debounces settings saves with a timer, and defines the
 * small predicates and comparers used elsewhere.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CyteNo;

namespace App
{
	internal sealed partial class ItemListView
	{
		internal abstract partial class FileItem
		{
			private EventHandler<RedrawArgs> RedrawRequired;
			private EventHandler SelectedChanged;
			private EventHandler Winked;
			private DateRange beginningofsection;
			private int linkwinkindex = -1;
			private bool winkLoop;
			internal bool UpdatePreview;
			private bool updateicon;
			private ClipIconKind clipicon;
			public ItemHandler handler;
			private FileSystemInfo fileSystemInfo;
			public FileSystemInfo linkedfl;
			public int ImageIndex;
			private bool selected;
			abstract internal int MaxLength { get; }
			abstract internal string ToolTipString { get; }
			internal bool TagsUpdated;
			private List<long> tags = new List<long>();
			private bool reminderOn;
			private volatile bool locked;
			private volatile bool readlocked;
			internal object PreviewLocker = new object();

			internal object Preview;
			private WinkSync winksimplesync;
			
			public FileItem() { }
			/// <summary>
			/// Sets the lock, read-lock and reminder flags from the shared lists, keyed by full
			/// path; only the reminder lookup is explicitly case-insensitive.
			/// </summary>
			public FileItem(FileSystemInfo fl)
			{
				linkwinkindex = -1;
				tags = new List<long>();
				PreviewLocker = new object();
				File = fl;
				UpdatePreview = true;
				updateicon = true;
				ClipIcon = ClipIconKind.Null;
				if (Commns.ItemsC.LockedItems.Contains(fl.FullName))
					Locked = true;
				if (Commns.ItemsC.ReadLockedItems.Contains(fl.FullName))
					ReadLocked = true;
				if (Commns.ItemsC.Reminders.Exists(t => t.ItemPath.Equals(fl.FullName, StringComparison.OrdinalIgnoreCase)))
					ReminderOn = true;
			}
		}

		/// <summary>
		/// Tile i shows ActiveItems[FirstVisibleControl + i]. With FirstVisibleControl 20, 10 tiles
		/// and 25 items, tiles 0 to 4 get items 20 to 24, and tiles 5 to 9 are hidden with their
		/// descriptor cleared. Rendered must not be empty, because Rendered[0] is read first.
		/// </summary>
		public void RenderTiles()
		{
			isRendering = true;
			
			// Counted before the loop changes visibility, so the count below compares against the
			// previous state.
			int visibleBefore = Rendered.Count(IsVisibleTile);
			bool isFirstVisible = Rendered[0].Visible;
			for (int i = 0; i < Rendered.Count; i++)
			{
				if (ActiveItems.Count > i + Commns.MW.CurrentCollection.FirstVisibleControl)
				{
					Rendered[i].Descriptor = ActiveItems[Commns.MW.CurrentCollection.FirstVisibleControl + i];
					Rendered[i].Visible = true;
					Rendered[i].Refresh();
				}
				else if (Rendered[i].Visible)
				{
					Rendered[i].Visible = false;
					Rendered[i].Descriptor = null;
				}
			}

			// When the first tile goes from hidden to shown, its item is revealed, unless the
			// location bar has focus.
			if (!isFirstVisible)
			{
				if (Rendered[0].Visible && !Commns.MW.locationBarToolStrip.Focused)
				{
					Commns.ItemsC.RevealItem(Rendered[0].Descriptor);
				}
			}

			// Repaints the container only when the item count differs from the number of tiles
			// that were visible before this pass.
			if (ActiveItems.Count != visibleBefore)
			{
				ContainingControl.Invalidate();
			}
			
			isRendering = false;
			lastRenderTime = DateTime.Now;
		}
		
		/// <summary>
		/// The caller must already have advanced FirstVisibleControl by one. The recycled tile then
		/// takes the last slot's item: with FirstVisibleControl 21 and 10 tiles, that is item 30,
		/// and the tile is hidden when no such item exists.
		/// </summary>
		public void MoveFirstTileToEnd()
		{
			ContainingControl.SuspendLayout();
			ItemTile firstTile = Rendered[0];
			if (Commns.MW.CurrentCollection.FirstVisibleControl + Commns.ItemsC.Rendered.Count - 1 < ActiveItems.Count)
				firstTile.Descriptor = ActiveItems[Commns.MW.CurrentCollection.FirstVisibleControl + Commns.ItemsC.Rendered.Count - 1];
			else
				firstTile.Visible = false;
			// Moving the control to the last child index keeps the container's child order
			// matching Rendered, so layout places the tile at the end.
			ContainingControl.Controls.SetChildIndex(firstTile, Commns.ItemsC.Rendered.Count - 1);
			Rendered.Remove(firstTile);
			Rendered.Add(firstTile);
			ContainingControl.ResumeLayout(false);
			ContainingControl.PerformLayout();
		}

		/// <summary>
		/// The caller must already have moved FirstVisibleControl back by one. The index is not
		/// range-checked, so it must be below ActiveItems.Count.
		/// </summary>
		public void MoveLastTileToFront()
		{
			ContainingControl.SuspendLayout();
			ItemTile lastTile = Rendered.Last();
			lastTile.Descriptor = ActiveItems[Commns.MW.CurrentCollection.FirstVisibleControl];
			lastTile.Visible = true;
			ContainingControl.Controls.SetChildIndex(lastTile, 0);
			Rendered.Remove(lastTile);
			Rendered.Insert(0, lastTile);
			ContainingControl.ResumeLayout(false);
			ContainingControl.PerformLayout();
			// Repaints at once, not just on the next paint cycle.
			ContainingControl.Refresh();
		}

		/// <summary>
		/// Timer callback that forces a full garbage collection and blocks until pending finalizers
		/// have run.
		/// </summary>
		private void CollectMemory(object obj, System.Timers.ElapsedEventArgs args)
		{
			System.GC.Collect();
			System.GC.WaitForPendingFinalizers();
		}


		/// <summary>
		/// Gathers visible files and then visible directories, sorts them by last access with the
		/// newest first, and keeps at most MaxLinksCurrentSize entries. Each entry is measured in
		/// DialogSmallFont and numbered in order. Exceptions are swallowed, so a failure part-way
		/// keeps whatever was collected; for example, if directory enumeration throws, the files
		/// stay unsorted and DirCount is left unset.
		/// </summary>
		private static List<FileSortKey> LoadDirectoryLinks(DirectoryInfo d, ref FolderItem folder)
		{
			List<FileSystemInfo> fs = new List<FileSystemInfo>();

			try
			{
				fs.AddRange(d.EnumerateFiles().Where(IsFileIncluded));
				if (folder != null)
				{
					if (fs.Count > 0)
						folder.FilesSize = fs.Sum(c => GetFileLength(c));
					else
						folder.FilesSize = 0;
				}
				// Marks where directories start: 7 files followed by 3 directories gives a count
				// of 10, so DirCount is 3.
				int i = fs.Count;
				fs.AddRange(d.EnumerateDirectories().Where(IsDirectoryIncluded));
				if (folder != null)
					folder.DirCount = fs.Count - i;
				fs.Sort(CompareAccessTime);
			}
			catch { }
			// Taken after the sort, so the most recently accessed entries are the ones kept.
			var ios = fs.Take(CyteNo.Commns.MaxLinksCurrentSize).Select(CreateLinkItem).ToList();

			using (var g = Commns.MW.CreateGraphics())
			{
				try
				{
					int o = 0;
					// Bounds measurement to LinkWidth wide and one font line high.
					System.Drawing.Size s = new Size(CyteNo.Commns.LinkWidth, CyteNo.Commns.DialogSmallFont.Height);

					foreach (var io in ios)
					{
						io.Size = Size.Ceiling(g.MeasureString(io.fl.Name, CyteNo.Commns.DialogSmallFont, s));
						io.Index = o++;
					}
				}
				catch { }
			}
			return ios;
		}

		/// <summary>
		/// Stopping and then starting resets the countdown, so repeated calls postpone the save
		/// until the calls stop.
		/// </summary>
		internal void RestartPropertiesSaveTimer()
		{
			propertiesSaveTimer.Stop();
			propertiesSaveTimer.Start();
		}
		/// <summary>
		/// Until initialization finishes, or while Save throws, the timer is re-armed so the save
		/// is retried later.
		/// </summary>
		private void OnPropertiesSaveTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			if (!Commns.isInitialized)
			{
				RestartPropertiesSaveTimer();
				return;
			}

			try
			{
				// Stamped before Save so the new time is written along with the other settings.
				CyteNo.Properties.Settings.Default.PropertiesSavedTime = DateTime.Now;
				CyteNo.Properties.Settings.Default.Save();
			}
			catch
			{
				RestartPropertiesSaveTimer();
			}
		}

		static string GetFullName(FileItem s) { return s.File.FullName; }
		static long GetTagId(data d) { return d.tagid; }
		/// <summary>
		/// The tile predicates return false for a null tile, a hidden tile or a tile with no
		/// descriptor.
		/// </summary>
		static bool IsTileClipIconNull(ItemTile s) { return s != null ? s.Visible ? s.Descriptor != null ? s.Descriptor.ClipIcon == ClipIconKind.Null : false : false : false; }
		static bool IsTileUpdatingIcon(ItemTile s) { return s != null && s.Visible ? s.Descriptor != null ? s.Descriptor.UpdateIcon : false : false; }
		static bool IsTileUpdatingPreview(ItemTile s) { return s != null ? s.Visible ? s.Descriptor != null ? s.Descriptor.UpdatePreview : false : false : false; }
		static bool IsClipIconNull(FileItem s) { return s.ClipIcon == ClipIconKind.Null; }
		static bool IsIconUpdatePending(FileItem s) { return s.UpdateIcon; }
		static bool IsPreviewUpdatePending(FileItem s) { return s.UpdatePreview; }
		static bool IsClipIconNullEntry(FileItem s) { return s.ClipIcon == ClipIconKind.Null; }
		static bool IsIconUpdateNeeded(FileItem s) { return s.UpdateIcon; }
		static bool IsPreviewUpdateNeeded(FileItem s) { return s.UpdatePreview; }
		/// <summary>
		/// Accepts any code above 31, plus carriage return and tab; line feed is rejected.
		/// </summary>
		static bool IsPrintableChar(char s) { return s > 31 || s == '\r' || s == '\t'; }
		static bool IsSelected(FileItem s) { return s != null ? s.Selected : false; }
		static bool IsSelectedItem(FileItem s) { return s != null ? s.Selected : false; }
		static bool IsFocusedDescriptor(ItemTile s) { return s.Descriptor == Commns.ItemsC.Focused; }
		/// <summary>
		/// The item must be visible and meet one of four conditions. It is a file whose extension's
		/// MIME type equals the selected file-type entry while no extension is set. Or it is a file
		/// whose extension matches ActiveExtension ignoring case. Or no filter is set at all. Or
		/// some filter is set, the last file-type entry is selected, and the item is a directory.
		/// </summary>
		bool MatchesFileFilter(FileItem s) { return IsItemVisible(s.File) && ((Commns.MW.CurrentCollection.FileTypeIndex != -1 && Commns.MW.CurrentCollection.ActiveExtension.Length == 0 && string.Equals(Commns.FileTypesArray[Commns.MW.CurrentCollection.FileTypeIndex], IconsCollection.GetMimeFromExtension(s.File.Extension), StringComparison.Ordinal) && s.File is FileInfo) || (s.File is FileInfo && Commns.MW.CurrentCollection.ActiveExtension.Length > 0 && string.Equals(Commns.MW.CurrentCollection.ActiveExtension, s.File.Extension, StringComparison.OrdinalIgnoreCase)) || (Commns.MW.CurrentCollection.ActiveExtension.Length == 0 && Commns.MW.CurrentCollection.FileTypeIndex == -1) || ((Commns.MW.CurrentCollection.ActiveExtension.Length != 0 || Commns.MW.CurrentCollection.FileTypeIndex != -1) && Commns.MW.CurrentCollection.FileTypeIndex == Commns.FileTypesArray.Count - 1 && s.File is DirectoryInfo)); }
		/// <summary>
		/// Arguments are swapped so the newest dates sort first; the cast throws for items that are
		/// not DeletedItem.
		/// </summary>
		static int CompareDeletedDate(FileItem d1, FileItem d2) { return DateTime.Compare(((DeletedItem)d2).DateDeleted, ((DeletedItem)d1).DateDeleted); }
		static int CompareLastWrite(FileItem d1, FileItem d2) { return DateTime.Compare(d2.File.LastWriteTime, d1.File.LastWriteTime); }
		static int CompareLastAccess(FileItem d1, FileItem d2) { return DateTime.Compare(d2.File.LastAccessTime, d1.File.LastAccessTime); }
		static bool IsFolderItem(FileItem s) { return s is FolderItem; }
		static bool IsDirectoryItem(FileItem s) { return s is DirectoryItem; }
		static int CompareNames(FileItem d1, FileItem d2) { return string.Compare(d1.File.Name, d2.File.Name); }
		static int CompareDeletedNames(FileItem d1, FileItem d2) { return string.Compare(Path.GetFileName(((DeletedItem)d1).NameDeleted), Path.GetFileName(((DeletedItem)d2).NameDeleted)); }
		static int CompareItemNames(FileItem d1, FileItem d2) { return string.Compare(d1.File.Name, d2.File.Name); }
		static int CompareDeletedItemNames(FileItem d1, FileItem d2) { return string.Compare(Path.GetFileName(((DeletedItem)d1).NameDeleted), Path.GetFileName(((DeletedItem)d2).NameDeleted)); }
		static bool IsNonEmpty(string s) { return s.Length > 0; }
		bool MatchesFocusedFile(FileItem s) { return s.File.FullName.Equals(this.FileToBeFocused, StringComparison.OrdinalIgnoreCase); }
		/// <summary>
		/// Needs a non-null Focused item.
		/// </summary>
		static bool MatchesFocused(FileItem s) { return s.File.FullName.Equals(Commns.ItemsC.Focused.File.FullName, StringComparison.OrdinalIgnoreCase); }

		static bool IsSystemDirectory(MainWindow.DirInfo s) { return s.Directory.StartsWith(System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), StringComparison.OrdinalIgnoreCase) || s.Directory.StartsWith(System.Environment.GetFolderPath(Environment.SpecialFolder.Windows)); }
		static bool IsVisibleTile(ItemTile s) { return s.Visible; }
		static bool IsFileIncluded(FileInfo s) { return Commns.ItemsC.IsItemVisible(s); }
		/// <summary>
		/// Casts to FileInfo, so it is valid only for file entries, as in the files-only sum in
		/// LoadDirectoryLinks.
		/// </summary>
		static long GetFileLength(FileSystemInfo s) { return ((FileInfo)s).Length; }
		static bool IsDirectoryIncluded(DirectoryInfo s) { return Commns.ItemsC.IsItemVisible(s); }
		/// <summary>
		/// Arguments are reversed, so the sort is descending by last access time.
		/// </summary>
		static int CompareAccessTime(FileSystemInfo c, FileSystemInfo l) { return l.LastAccessTime.CompareTo(c.LastAccessTime); }
		static FileSortKey CreateLinkItem(FileSystemInfo f) { return new FileSortKey(f); }
	}
}
