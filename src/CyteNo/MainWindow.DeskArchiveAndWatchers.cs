/*
 * Keeps the Desk and Archive collections in the application settings and reacts when they are
 * replaced. It also builds both defaults, rebuilds the file-type context menu, decides which
 * desktop shortcuts join a collection, recreates the file-system watchers and moves entries
 * between a tab's history and the history cumulation tab. Watcher lists are swapped under
 * watchersLocker and tags are read under Commns.TagsLocker. The file-type menu items are built
 * first, then handed to the form's thread through Invoke. A history click trims one direction of
 * history before the new current collection is loaded.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using App;
using CyteNo.Properties;

namespace CyteNo
{
	public sealed partial class MainWindow : Form
	{
		public CollectionDescriptor Desk
		{
			get
			{
				return Settings.Default.Desk;
			}

			set
			{
				// A null value is ignored, so the stored desk cannot be cleared through this
				// setter.
				if (value != null)
				{
					// Notification and tree refresh happen only when the desk being replaced held
					// at least one directory and watchers already exist.
					bool deskExists = Settings.Default.Desk != null && Settings.Default.Desk.Collection != null && Settings.Default.Desk.Collection.Count > 0;
					// The collection is compared by reference and the name against the desk tree
					// node text, so a new list with the same name still counts as different.
					bool diff = Settings.Default.Desk == null || value.Collection != Settings.Default.Desk.Collection || value.Name != deskTreeNode.Text;
					Settings.Default.Desk = value;
					if (deskExists && Watchers != null)
					{
						Commns.OnDeskOrArchiveReplaced();
						if (Commns.ItemsC != null)
						{
							if (diff)
							{
								UpdateDeskNode();
								RefreshTreeSelection();
							}
						}
					}
					fileMenu.OnDeskOrArchiveChanged();
				}
			}
		}
		public CollectionDescriptor Archive
		{
			get
			{
				return Settings.Default.Archive;
			}

			set
			{
				if (value != null)
				{
					// As for the desk, the refresh further down runs only when the replaced
					// archive had at least one directory.
					bool archiveExists = Settings.Default.Archive != null && Settings.Default.Archive.Collection != null && Settings.Default.Archive.Collection.Count > 0;
					Settings.Default.Archive = value;
					if (Desk != null)  // first run
					{
						if (Desk.Collection != null)
						{
							foreach (var dir in Desk.Collection)
							{
								// A desk directory counts as covered when an archive directory
								// equals it or is its ancestor. Archive here already returns the
								// new value. Each uncovered directory gets the archive's
								// DefaultPath and a notice whose button opens the edit dialog.
								if (!Archive.Collection.Exists(a => PathExtensions.IsAncestorOf(a.Directory, dir.Directory) || a.Directory == dir.Directory))
								{
									dir.DefaultArchive = Archive.DefaultPath;
									NotificationItem thisTip = new NotificationItem();
									thisTip.Icon = SystemIcons.Information;
									thisTip.ButtonText = UiStrings.Edit + ": " + Desk.Name;
									thisTip.ButtonDelegate = new Action(ShowEditCollectionDialog);
									thisTip.Text = UiStrings.DefaultArchiveChanged1 + ": " + Commns.PathForNotice(dir.Directory) + ": " + UiStrings.DefaultArchiveChanged2 + ": " + Path.GetFileName(Archive.DefaultPath) + ": " + UiStrings.DefaultArchiveChanged3 + ": " + Archive.Name;
									notifyBox.AddMessage(thisTip);
								}
							}
						}
					}
					// Unlike the desk setter, there is no difference check here, but the node
					// refresh also needs a current collection.
					if (archiveExists && Watchers != null)
					{
						Commns.OnDeskOrArchiveReplaced();
						if (CurrentCollection != null && Commns.ItemsC != null)
						{
							UpdateArchiveNode();
							RefreshTreeSelection();
						}
					}
					fileMenu.OnDeskOrArchiveChanged();
				}
			}
		}
		/// <summary>
		/// Falls back to the default archive when none of the archive's directories passes
		/// IsExistingDirectory. Any exception, including a null archive or collection, leaves the
		/// archive as it was.
		/// </summary>
		private void EnsureArchiveValid()
		{
			try
			{
				List<DirInfo> dirs = Archive.Collection;
				if (!dirs.Exists(IsExistingDirectory))
					Archive = DefaultArchive();
			}
			catch { }
		}
		public CollectionDescriptor DefaultArchive()
		{
			// The default archive folder lives under the user's Personal folder and is created on
			// demand.
			string p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), UiStrings.MainArchive);
			if (!Directory.Exists(p))
			{
				try
				{
					Directory.CreateDirectory(p);
				}
				catch
				{
					// If creation fails, the user must pick a folder. Cancelling leaves
					// SelectedPath empty, so the dialog shows again until a path is chosen.
					FolderBrowserDialog thisDir = new FolderBrowserDialog();
					thisDir.Description = UiStrings.ChoseDefaultArchive;
					do
					{
						thisDir.ShowDialog();
					} while (thisDir.SelectedPath == "");
					p = thisDir.SelectedPath;
					thisDir.Dispose();
				}
			}
			// The result holds a single directory, which is also the default path, sorted with
			// SmartSort.
			return new CollectionDescriptor(new List<DirInfo>() { new DirInfo(p, true) }, p, UiStrings.Archive, SortTypes.SmartSort, false, -1);

		}
		public CollectionDescriptor DefaultDesk()
		{
			List<DirInfo> dirs = new List<DirInfo>() { new DirInfo(DesktopPath, true) };
			// Enumeration is lazy, so Any below stops at the first visible entry.
			IEnumerable<FileSystemInfo> fsis = new DirectoryInfo(DesktopPathAllUsers).EnumerateFileSystemInfos();
			// The all-users desktop is added only when it has visible entries, and not a second
			// time where the user's own desktop stands for it.
			if (DesktopPathAllUsers != DesktopPath && fsis.Any(IsVisibleAndNotHidden))
				dirs.Add(new DirInfo(DesktopPathAllUsers, true));
			CollectionDescriptor result = new CollectionDescriptor(dirs, DesktopPath, UiStrings.Desk, SortTypes.DateModified, false, -1);
			// Each desk directory is given its default archive through ApplyDefaultArchive.
			result.Collection.ForEach(ApplyDefaultArchive);
			bool lockTaken = false;
			try
			{
				// lockTaken makes the finally block release the monitor only if Enter actually
				// acquired it.
				Monitor.Enter(Commns.TagsLocker, ref lockTaken);
				// With no tags loaded yet, refreshDesk is set so the desk is reloaded later.
				if (Commns.Tags.Count == 0)
					refreshDesk = true;
				// Index 3 needs at least four tags. When that tag is snoozed, it is excluded from
				// the default desk.
				if (Commns.Tags.Count > 3)
				{
					if (Commns.Tags[3].Item1.snooze != null && Commns.Tags[3].Item1.snooze == true)
						result.TagsExcluded.Add(3);
				}
			}
			finally
			{
				if (lockTaken)
					Monitor.Exit(Commns.TagsLocker);
			}
			return result;
		}

		/// <summary>
		/// Collects entries from every group when clearTypes is set, otherwise only from the group
		/// whose key matches defaultOpener ordinally, skipping empty strings.
		/// </summary>
		private void UpdateFileTypesMenu(List<IGrouping<string, string>> types, bool clearTypes, string defaultOpener)
		{
			SystemImageMenuItem[] cmui;
			try
			{
				List<string> fileTypes = new List<string>();
				foreach (var group in types)
				{
					// Leaves without touching the menu if Commns is not initialized yet.
					if (!Commns.isInitialized)
						return;
					if (clearTypes || string.Equals(group.Key, defaultOpener, StringComparison.Ordinal))
						fileTypes.AddRange(group.Where(IsNotEmpty));
				}
				// A rebuild is skipped only when counts match and every item's Tag equals the
				// entry at the same position. For example, tags [a,b] against [a,b] returns early,
				// while [b,a] rebuilds.
				bool toProceed = fileTypes.Count == fileTypeContextMenuStrip.Items.Count;
				if (toProceed)
				{
					toProceed = false;
					for (int i = 0; i < fileTypes.Count; i++)
					{
						if (fileTypeContextMenuStrip.Items[i].Tag == null || !fileTypes[i].Equals(fileTypeContextMenuStrip.Items[i].Tag.ToString()))
						{
							toProceed = true;
							break;
						}
					}
					if (!toProceed)
						return;
				}
				List<Tuple<string, string>> tuples = fileTypes.Select(CreateFileTypeTuple).ToList();
				tuples.Sort(CompareTupleLabels);
				cmui = tuples.Select(CreateFileTypeMenuItemFor).ToArray();
			}
			catch (Exception e)
			{
				Commns.ReportException(e, false);
				cmui = null;
			}
			// On an exception cmui is null, so ApplyFileTypesMenuItems only sets the pending flag.
			this.Invoke(new Action<ToolStripMenuItem[]>(ApplyFileTypesMenuItems), new object[] { cmui });
		}
		private SystemImageMenuItem CreateFileTypeMenuItem(string text, string path)
		{
			SystemImageMenuItem cmi = new SystemImageMenuItem();
			cmi.Text = text;
			// The Tag keeps the path, which is what the comparison in UpdateFileTypesMenu reads
			// back.
			cmi.Tag = path;
			cmi.Image = ImageResources.RAM;
			cmi.Click += new EventHandler(FileTypeItemClick);
			cmi.SystemImageIndex = IconsCollection.GetIconIndex(path, true);
			return cmi;
		}
		private void ApplyFileTypesMenuItems(ToolStripMenuItem[] cmui)
		{
			try
			{
				// The items are never swapped while the menu is open. Instead, updateFileTypesMenu
				// records that a rebuild is still pending.
				if (!fileTypeContextMenuStrip.Visible && cmui != null)
				{
					fileTypeContextMenuStrip.SuspendLayout();
					fileTypeContextMenuStrip.Items.Clear();
					fileTypeContextMenuStrip.Items.AddRange(cmui);
					fileTypeContextMenuStrip.ResumeLayout();
				}
				else
					updateFileTypesMenu = true;
			}
			catch { }
		}

		/// <summary>
		/// use this to filter files and shortcuts !!!
		/// </summary>
		private bool IsFileIncluded(FileSystemInfo thisEntry, bool getSubFolder = true)
		{
			try
			{
				// Only files whose extension equals the looked-up value are examined. Everything
				// else is included.
				if (thisEntry is FileInfo && thisEntry.Extension.Equals(StringLookup.Get(220), StringComparison.Ordinal))
				{
					string pathP = Commns.GetShortcutTarget(thisEntry.FullName);
					// A shortcut with a missing or empty target is excluded.
					if (Commns.Exists(pathP) && pathP.Length > 0)  // proceed with regular shortcuts
					{
						// Shortcuts outside the user and all-users desktop folders are included as
						// they are.
						if (string.Equals(((FileInfo)(thisEntry)).Directory.FullName, DesktopPath, StringComparison.OrdinalIgnoreCase) || string.Equals(((FileInfo)(thisEntry)).Directory.FullName, DesktopPathAllUsers, StringComparison.OrdinalIgnoreCase))
						{
							// if we reach this point that means that the root is a desktop ! in other words desktop and all users !
							try
							{
								if ((System.IO.File.GetAttributes(pathP) & System.IO.FileAttributes.Directory) == System.IO.FileAttributes.Directory)
								{
									if (getSubFolder)
									{
										// A folder target becomes a pinned collection instead of a
										// list entry, and only when getSubFolder is set. The
										// shortcut itself is excluded either way.
										PinCollection(new CollectionDescriptor(pathP));
									}
									return false;
								}
								else
								{
									// An .ini target goes to the launch bar (when getSubFolder is
									// set) and is excluded.
									if (pathP.EndsWith(".ini", StringComparison.OrdinalIgnoreCase))
									{
										if (getSubFolder)
											AddLaunchbarShortcut(thisEntry.FullName, "");
										return false;
									}
									else
										return true;
								}
							}
							catch
							{
								// Failing to read the target's attributes excludes the shortcut,
								// while any other failure below includes the entry.
								return false;
							}
						}
						else
							return true;
					}
					else
						return false;
				}
				return true;
			}
			catch
			{
				return true;
			}
		}
		private bool CanAddToCollection(FileSystemInfo thisEntry, bool getSubFolder = true)
		{
			if (IsFileIncluded(thisEntry, getSubFolder))
			{
				// Passes when there is no current collection, when it has no directories, or when
				// one of its directories equals the entry or is an ancestor of its path.
				if (CurrentCollection == null ||
				   (CurrentCollection.Collection.Exists(d => { return PathExtensions.IsAncestorOf(d.Directory, thisEntry.FullName) || d.Directory == thisEntry.FullName; }) ||  // if directory exists then return
						CurrentCollection.Collection.Count == 0))		// or if no directories was provided
					return true;
			}
			return false;
		}
		private void ResetWatchers(IEnumerable<FileSystemInfo> paths)
		{
			try
			{
				bool lockTaken = false;
				try
				{
					Monitor.Enter(watchersLocker, ref lockTaken);
					// Creates one item watcher per distinct parent path and replaces the whole
					// Watchers list while holding watchersLocker.
					Watchers = paths.Select(GetParentPath).Distinct().Select(CreateItemWatcher).ToList();
					if (CurrentCollection != null)
					{
						// DirWatchers is rebuilt only when the current collection has directories.
						// Otherwise the previous list stays.
						if (CurrentCollection.Collection.Count > 0)//we should get the directories from directory, root level (first collection items)
						{
							DirWatchers = DistinctWatchers(Watchers);
						}
					}
				}
				finally
				{
					if (lockTaken)
						Monitor.Exit(watchersLocker);
				}
			}
			catch { }
		}
		/// <summary>
		/// Each path is used as given, with no parent lookup or de-duplication, unlike the
		/// FileSystemInfo overload.
		/// </summary>
		private void ResetWatchers(IEnumerable<String> paths)
		{
			try
			{
				bool lockTaken = false;
				try
				{
					Monitor.Enter(watchersLocker, ref lockTaken);
					Watchers = paths.Select(CreateWatcherAt).ToList();
					if (CurrentCollection != null)
					{
						if (CurrentCollection.Collection.Count > 0)//we should get the directories from directory, root level (first collection items)
						{
							DirWatchers = DistinctWatchers(Watchers);
						}
					}
				}
				finally
				{
					if (lockTaken)
						Monitor.Exit(watchersLocker);
				}
			}
			catch { }
		}
		private List<FileSystemWatcher> DistinctWatchers(List<FileSystemWatcher> watchers)
		{
			// Collapses the watchers to their distinct directories, creates one directory watcher
			// each and drops any that IsWatcherSet rejects.
			return watchers.Select(GetWatcherDirectory).Distinct().Select(CreateDirectoryWatcher).Where(IsWatcherSet).ToList();
		}
		private FileSystemWatcher CreateItemWatcher(string path)
		{
			FileSystemWatcher watcher = new FileSystemWatcher();
			watcher.Path = path;
			watcher.Filter = "*.*";
			watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Attributes | NotifyFilters.LastWrite;
			watcher.Changed += new FileSystemEventHandler(OnItemChanged);
			watcher.Created += new FileSystemEventHandler(OnItemCreated);
			watcher.Deleted += new FileSystemEventHandler(OnItemDeleted);
			watcher.Renamed += new RenamedEventHandler(OnItemRenamed);
			// Events are marshalled onto Commns.MW's thread. Subfolders are watched only when the
			// current collection has LookingThrough set.
			watcher.SynchronizingObject = Commns.MW;
			watcher.IncludeSubdirectories = CurrentCollection != null ? CurrentCollection.LookingThrough : false;
			watcher.EnableRaisingEvents = true;
			return watcher;
		}
		/// <summary>
		/// Returns null for a null or empty path. Only deletions are reported, through
		/// OnFolderChanged.
		/// </summary>
		private FileSystemWatcher CreateDeleteWatcher(string path)
		{
			if (path == null || path.Length == 0)
				return null;
			FileSystemWatcher watcher = new FileSystemWatcher();
			watcher.Path = path;
			watcher.Deleted += new FileSystemEventHandler(OnFolderChanged);
			watcher.SynchronizingObject = Commns.MW;
			watcher.EnableRaisingEvents = true;
			return watcher;
		}

		internal void LoadFileTypesAsync(bool includeFileTypesListBox)
		{
			// The selection is read here on the calling thread, because the started task runs on a
			// pool thread.
			int selectedIndex = fileTypesListBox.SelectedIndex;
			string currentFileType = (string)fileTypesListBox.SelectedItem;
			Task.Factory.StartNew(() => updateDiscoveryBoxPanels(includeFileTypesListBox, selectedIndex, currentFileType));
		}

		private void OnHistoryItemClick(object sender, EventArgs e)
		{
			// A whole-number tag trims forward history at that index. A fractional tag moves back
			// entries, with count = floor + 1. For example, a tag of 2 calls
			// TrimForwardHistory(2), and 1.5 calls TrimBackHistory(2).
			double cx = Convert.ToDouble(((ToolStripMenuItem)sender).Tag);
			if (cx == Math.Floor(cx))
			{
				TrimForwardHistory((int)cx);
			}
			else
			{
				TrimBackHistory((int)Math.Floor(cx) + 1);
			}
			NewCurrentCollection(SelectedTab.CurrentHistory, true, true, false);
		}

		private void TrimForwardHistory(int collIndex)
		{
			tvFolders.SuspendLayout();
			// Entries after collIndex leave the selected tab and go to the cumulation tab.
			List<CollectionDescriptor> activeCollDes = SelectedTab.History.Skip(collIndex + 1).ToList();

			// Backward or forward affects the behaviour of the removal
			// Going forward creates a back_collection cummulator at the parent tab or updates an existing cummulator creating forward history
			// Going back removes a forward cummulator and replaces it with a parent ones
			TabDescriptor collPartition;
			if (HistoryCummulationTab == null)
			{
				// The first time, a cumulation tab is created and placed just before the selected
				// tab in TabsMRU, Tabs and the tree, under whichever parent node holds the
				// selected tab.
				collPartition = new TabDescriptor();
				collPartition.History.AddRange(activeCollDes);
				HistoryTreeNode driverNodeCP = CreateTabNode(collPartition);
				collPartition.TreeNode = driverNodeCP;
				TabsMRU.AddBefore(TabsMRU.Find(SelectedTab), collPartition);
				this.Tabs.Insert(this.Tabs.IndexOf(SelectedTab), collPartition);
				HistoryCummulationTab = collPartition;
				driverNodeCP.Collection = collPartition.CurrentHistory;
				int nodeIndex = tabbedHistoryTreeNode.Nodes.IndexOf(SelectedTab.TreeNode);
				if (nodeIndex > -1)  // Was opened in a new tab
				{
					tabbedHistoryTreeNode.Nodes.Insert(nodeIndex, driverNodeCP);
				}
				else    // Opened in the same tab
				{
					nodeIndex = OldHistoryTreeNode.Nodes.IndexOf(SelectedTab.TreeNode);
					OldHistoryTreeNode.Nodes.Insert(nodeIndex, driverNodeCP);
				}
			}
			else
			{
				// Walking backwards with Insert(0) keeps the original order. For example, [X,Y]
				// inserts Y, then X, giving [X,Y,…]. Each node goes before the last child.
				for (int i = activeCollDes.Count - 1; i >= 0; i--)
				{
					HistoryCummulationTab.History.Insert(0, activeCollDes[i]);
					HistoryTreeNode thisNode = new HistoryTreeNode();
					thisNode.Collection = activeCollDes[i];
					thisNode.SelectedImageIndex = thisNode.ImageIndex = 20;
					thisNode.Text = activeCollDes[i].Name;
					thisNode.Type = FolderNodeKind.SubHistory;
					HistoryCummulationTab.TreeNode.Nodes.Insert(HistoryCummulationTab.TreeNode.Nodes.Count - 1, thisNode);
				}
			}
			SelectedTab.History.RemoveRange(collIndex + 1, activeCollDes.Count());
			// Remove back_collection buttons from back_collection movement
			selectedTab.ShowCurrentEntry();
			// One leading tree node is removed per moved entry, matching the history entries just
			// removed.
			for (int i = 0; i < activeCollDes.Count; i++)
			{
				selectedTab.TreeNode.Nodes.RemoveAt(0);
			}
			DisambiguateHistoryNodeTexts();
			tvFolders.ResumeLayout();
		}

		private void TrimBackHistory(int collIndex)
		{
			// The first collIndex cumulated descriptors are appended back to the selected tab and
			// then removed from the cumulation tab.
			foreach (CollectionDescriptor collDesc in HistoryCummulationTab.History.Take(collIndex))
			{
				SelectedTab.AddNewCollectionDescriptor(collDesc);
			}
			// Remove back_collection buttons from back_collection movement
			HistoryCummulationTab.History.RemoveRange(0, collIndex);
			// Only collIndex − 1 trailing nodes are removed. For example, collIndex 2 moves two
			// descriptors and removes one node.
			for (int i = 0; i < collIndex - 1; i++)
			{
				HistoryCummulationTab.TreeNode.Nodes.RemoveAt(HistoryCummulationTab.TreeNode.Nodes.Count - 1);
			}
			// Once its history is empty, the cumulation tab is closed and the back/forward flag is
			// reset.
			if (HistoryCummulationTab.History.Count == 0)
			{
				isLastCollectionFromBackForward = false;
				CloseCumulationTab(true);
			}
			DisambiguateHistoryNodeTexts();

		}
	}
}
