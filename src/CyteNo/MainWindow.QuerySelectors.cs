/*
 * Small predicates, selectors, comparers, factories and task continuations for the main window,
 * each shaped to fit a LINQ call, a sort or a task callback. Most simply forward to a property or
 * to a helper on Commns, IconsCollection or MainWindow itself, and several pairs have identical
 * bodies. Path comparisons against directories and history entries ignore case. The filters for
 * log entries match tags by Item2, while the tag-id checks match by Item1.id.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using App;
using CyteNo.Properties;
using Microsoft.WindowsAPICodePack.Shell;
using EPocalipse.IFilter;

namespace CyteNo {
	public sealed partial class MainWindow : Form {

		private static bool IsBackslash(char c)
		{
			return (c == '\\');
		}

		private static bool IsBackslashSeparator(char c)
		{
			return (c == '\\');
		}

		private static string GetFullName(App.ItemListView.FileItem entry)
		{
			return entry.File.FullName;
		}

		private static bool TagExists(long tagId)
		{
			// True when any loaded tag has Item1.id equal to tagId; with no tags loaded it returns
			// false.
			return Commns.Tags.Exists(t => t.Item1.id == tagId);
		}

		private static bool HasTagValue(long tagId)
		{
			return Commns.Tags.Exists(t => t.Item1.id == tagId);
		}

		private static string GetEntryFullName(App.ItemListView.FileItem entry)
		{
			return entry.File.FullName;
		}

		/// <summary>
		/// Compares by reference, so a separate descriptor with equal contents does not count as
		/// the focused one.
		/// </summary>
		private static bool IsFocusedTile(ItemTile tile)
		{
			return ReferenceEquals(tile.Descriptor, Commns.ItemsC.Focused);
		}

		private static bool FileExists(string path)
		{
			return File.Exists(path);
		}

		private static FileInfo CreateFileInfo(string path)
		{
			return new FileInfo(path);
		}

		private static bool IsExistingFile(string path)
		{
			return File.Exists(path);
		}

		private static FileInfo CreateFileInfoFromPath(string path)
		{
			return new FileInfo(path);
		}

		private static IEnumerable<FileSystemInfo> AsFileSystemInfos(IEnumerable<FileSystemInfo> items)
		{
			return items;
		}

		private static FileSystemInfo ResolveFileSystemInfo(string path)
		{
			return Commns.ToFileSystemInfo(path);
		}

		private static bool IsNotNull(FileSystemInfo info)
		{
			return info != null;
		}

		private static bool IsFile(FileSystemInfo info)
		{
			return info is FileInfo;
		}

		private static bool IsDirectory(FileSystemInfo info)
		{
			return info is DirectoryInfo;
		}

		private static FileSystemInfo LookupFileSystemInfo(string path)
		{
			return Commns.ToFileSystemInfo(path);
		}

		private static bool IsNotNullEntry(FileSystemInfo info)
		{
			return info != null;
		}

		private bool IsDesktopDirectory(DirInfo dirInfo)
		{
			return string.Equals(dirInfo.Directory, DesktopPath, StringComparison.OrdinalIgnoreCase)
					|| string.Equals(dirInfo.Directory, DesktopPathAllUsers, StringComparison.OrdinalIgnoreCase);
		}

		private bool IsAllowedItem(FileSystemInfo info)
		{
			return IsFileIncluded(info, false);
		}

		private bool IsUnlistedDirectory(FileSystemInfo info)
		{
			// Files always pass; a directory passes only when no directory in the current
			// collection has the same full path, ignoring case.
			return info is FileInfo || !CurrentCollection.Collection.Exists(t => string.Equals(info.FullName, t.Directory, StringComparison.OrdinalIgnoreCase));
		}

		private static App.ItemListView.FileItem WrapAsEntry(FileSystemInfo info)
		{
			return Commns.CreateFileItem(info);
		}

		private static void SetTagsToZero(App.ItemListView.FileItem entry)
		{
			// Replaces the whole tag list with a new list holding only id 0, so any earlier tags
			// on the entry are dropped.
			entry.Tags = new List<long>() { 0 };
		}

		private static void SetTagsToOne(App.ItemListView.FileItem entry)
		{
			entry.Tags = new List<long>() { 1 };
		}

		private bool IsOutsideLookThrough(DirInfo dirInfo)
		{
			// The result is true when the collection is not looking through, and otherwise true
			// only when FindDirIndex returns -1 for this directory.
			return CurrentCollection.LookingThrough ? (CurrentCollection.LookingThrough ? Commns.FindDirIndex(dirInfo.Directory, CurrentCollection) == -1 : false) : true;
		}

		private static string GetDirectoryToWatch(DirInfo dirInfo)
		{
			return dirInfo.Directory;
		}

		private void WatchItemFolders()
		{
			var items = Commns.ItemsC.AllItems;
			// Projects every item to its file system entry and hands the whole sequence to
			// ResetWatchers in one call.
			ResetWatchers(items.Select(item => item.File));
		}

		private bool IsSelectedHistoryEntry(App.ItemListView.FileItem entry)
		{
			// Case-insensitive match against the focused path of the selected tab's current
			// history.
			return string.Equals(entry.File.FullName, SelectedTab.CurrentHistory.Focused, StringComparison.OrdinalIgnoreCase);
		}

		private static string GetEntryFullPath(App.ItemListView.FileItem entry)
		{
			return entry.File.FullName;
		}

		private void SaveStateInBackground()
		{
			// Runs saveLastState synchronously on whichever thread calls this method.
			saveLastState();
		}

		private static FileSystemInfo ExtractFileSystemInfo(App.ItemListView.FileItem entry)
		{
			return entry.File;
		}

		private bool IsUserTab(TabDescriptor tab)
		{
			// A user tab is a Normal collection that has at least one directory and is neither the
			// Desk nor the Archive descriptor.
			return tab.CurrentHistory.Type == CollectionType.Normal && (tab.CurrentHistory.Collection.Count > 0 && (tab.CurrentHistory != Desk && tab.CurrentHistory != Archive));
		}

		private static string GetDirInfoDirectory(DirInfo dirInfo)
		{
			return dirInfo.Directory;
		}

		private static string GetParentDirectoryPath(App.ItemListView.FileItem entry)
		{
			// Path.GetDirectoryName returns null for a root such as "C:\", so callers can receive
			// null here.
			return Path.GetDirectoryName(entry.File.FullName);
		}
		private int CompareStatistics(statistics first, statistics second)
		{
			return ItemComparer.Compare(first, second);
		}

		private static DateTime GetLastAccessTime(App.ItemListView.FileItem entry)
		{
			return entry.File.LastAccessTime;
		}

		private static DateTime GetLastWriteTime(App.ItemListView.FileItem entry)
		{
			return entry.File.LastWriteTime;
		}

		private static bool IsSupportedFile(App.ItemListView.FileItem entry)
		{
			// Requires both that the item is visible and that it is a file; directories never
			// pass.
			return Commns.ItemsC.IsItemVisible(entry.File) && entry.File is FileInfo;
		}

		private static string GetExtensionUpper(App.ItemListView.FileItem entry)
		{
			// Upper-casing makes ".txt" and ".TXT" both yield ".TXT", so they fall into one group.
			return entry.File.Extension.ToUpper();
		}

		private static string GetMimeType(string extension)
		{
			return IconsCollection.GetMimeFromExtension(extension);
		}

		private static string GetGroupKey(IGrouping<string, string> group)
		{
			return group.Key;
		}

		private static int CompareStrings(string first, string second)
		{
			return Commns.CompareStrings(first, second);
		}

		private static bool IsDirectoryEntry(App.ItemListView.FileItem entry)
		{
			return entry.File is DirectoryInfo;
		}

		private bool IsNewFileType(string extension)
		{
			// Linear, case-sensitive search through the list box items; ".TXT" and ".txt" count as
			// different types.
			return !System.Linq.Enumerable.Contains(fileTypesListBox.Items.Cast<string>(), extension);
		}

		private static bool IsNotEmpty(string text)
		{
			// The text must not be null, because reading Length on null throws.
			return text.Length > 0;
		}

		private static Tuple<string, string> CreateFileTypeTuple(string extension)
		{
			// Item1 keeps the extension as given and Item2 is the display label: the type name,
			// localized string 1532, the lower-cased extension, then localized string 1537, so
			// ".TXT" shows ".txt" in its label.
			return new Tuple<string, string>(extension, IconsCollection.GetFileTypeName(extension) + App.Localizer.GetString(1532) + extension.ToLower() + App.Localizer.GetString(1537));
		}

		private static int CompareTupleLabels(Tuple<string, string> first, Tuple<string, string> second)
		{
			// Orders by the display label with a culture-sensitive, case-sensitive comparison.
			return string.Compare(first.Item2, second.Item2);
		}

		private App.SystemImageMenuItem CreateFileTypeMenuItemFor(Tuple<string, string> fileType)
		{
			return CreateFileTypeMenuItem(fileType.Item2, fileType.Item1);
		}

		private static string GetParentPath(FileSystemInfo info)
		{
			return Path.GetDirectoryName(info.FullName);
		}

		private FileSystemWatcher CreateWatcher(string path)
		{
			return CreateItemWatcher(path);
		}

		private FileSystemWatcher CreateWatcherAt(string path)
		{
			return CreateItemWatcher(path);
		}

		private static string GetWatcherDirectory(FileSystemWatcher watcher)
		{
			// Returns the parent of the watched path, not the watched path itself.
			return Path.GetDirectoryName(watcher.Path);
		}

		private FileSystemWatcher CreateDirectoryWatcher(string path)
		{
			return CreateDeleteWatcher(path);
		}

		private static bool IsWatcherSet(FileSystemWatcher watcher)
		{
			return watcher != null;
		}

		private static bool IsExistingDirectory(DirInfo dirInfo)
		{
			return Directory.Exists(dirInfo.Directory);
		}

		private bool IsVisibleAndNotHidden(FileSystemInfo info)
		{
			// The item must pass IsFileIncluded and must not carry the Hidden attribute.
			return IsFileIncluded(info, false) && !info.Attributes.HasFlag(FileAttributes.Hidden);
		}

		private void ApplyDefaultArchive(DirInfo dirInfo)
		{
			dirInfo.DefaultArchive = Archive.DefaultPath;
		}

		private static bool IsCollectionUsable(CollectionDescriptor collection)
		{
			// A null collection is never usable.
			if (collection != null)
			{
				if (collection.Type == CollectionType.Normal)
				{
					// For a Normal collection, e.g. 0 directories and 2 tags gives true, 0
					// directories and 0 tags gives false, and any directory count above 0 gives
					// true.
					if (collection.Collection.Count <= 0)
						return collection.Tags.Count > 0;
				}
				// Any collection type other than Normal is usable whatever its contents.
				return true;
			}
			return false;
		}

		private HistoryTreeNode BuildHistoryNode(CollectionDescriptor collection)
		{
			return CreatePinnedNode(collection);
		}

		private static bool IsUngrouped(TabDescriptor tab)
		{
			return !tab.isGrouped;
		}

		private HistoryTreeNode CreateUngroupedTabNode(TabDescriptor tab)
		{
			return CreateTabNode(tab);
		}

		private static bool IsGrouped(TabDescriptor tab)
		{
			return tab.isGrouped;
		}

		private HistoryTreeNode BuildTabNode(TabDescriptor tab)
		{
			return CreateTabNode(tab);
		}

		private void OnTreeLoaded(Task<Tuple<App.SystemImageToolButton[], HistoryTreeNode[]>> task)
		{
			// Reading Result rethrows as an AggregateException if the loading task faulted, so
			// ApplyLoadedShortcuts then never runs.
			ApplyLoadedShortcuts(task.Result);
		}

		private Tuple<App.SystemImageToolButton[], HistoryTreeNode[]> LoadTreeData()
		{
			return LoadDesktopShortcuts();
		}

		private void OnToolStripLoaded(Task<Tuple<ToolStripItem[], ToolStripItem[], List<ShellNew>, int>> task)
		{
			// Same pattern as OnTreeLoaded: a fault in the loading task throws here instead of
			// applying the menus.
			ApplyShellNewMenus(task.Result);
		}

		private Tuple<ToolStripItem[], ToolStripItem[], List<ShellNew>, int> LoadToolStripData()
		{
			return LoadShellNewTemplates();
		}

		private static App.LogEntry CreateEventRecord(CriticalTimes time)
		{
			// Dataid and eventtime are read with .Value, so both must be non-null, and DataItem
			// and its files must be present, or building the entry throws.
			return new App.LogEntry() {
				Eventid = time.id,
				Dataid = time.dataid.Value,
				ItemPath = time.DataItem.files.path,
				Tagid = time.DataItem.tagid,
				Time = time.eventtime.Value
			};
		}

		private static bool HasMatchingTag(App.LogEntry record)
		{
			// True when any loaded tag has Item2 equal to the entry's Tagid; the two methods below
			// do the same.
			return Commns.Tags.Any(t => t.Item2 == record.Tagid);
		}

		private static bool HasMatchingTagPair(App.LogEntry record)
		{
			return Commns.Tags.Any(t => t.Item2 == record.Tagid);
		}

		private static bool HasMatchingTagSet(App.LogEntry record)
		{
			return Commns.Tags.Any(t => t.Item2 == record.Tagid);
		}

		private static bool IsNotReminder(App.LogEntry record)
		{
			// Path match is ordinal and case-sensitive, so an entry is kept unless a reminder has
			// exactly the same path string.
			return !Commns.ItemsC.Reminders.Any((t => string.Equals(t.ItemPath, record.ItemPath)));
		}

		private static int CompareShellNewTypes(MainWindow.ShellNew first, MainWindow.ShellNew second)
		{
			// Sorts templates by their file type display name, not by extension, using
			// culture-sensitive CompareTo.
			return IconsCollection.GetFileTypeName(first.Extension).CompareTo(IconsCollection.GetFileTypeName(second.Extension));
		}

		private static bool FileExistsAt(string path)
		{
			return File.Exists(path);
		}

		private ToolStripItem CreateToolStripItem(string path)
		{
			return CreateNewDocumentItem(path);
		}
	}
}
