/*
 * Rebuilds the item list for CurrentCollection and then brings the window state in line with it.
 * Entries come from a source chosen by collection type: a shell namespace for Recycle, the
 * statistics table for Recent and Frequent, and otherwise the collection's directories plus tag
 * queries. They are then filtered, wrapped as list items and swapped into Commns.ItemsC.AllItems
 * under its lock. When no directory is usable or building the list throws, the method switches to
 * another collection or tab, calls itself again and returns, so the later steps run only in the
 * inner call. After that it replaces the file watchers on a background task and decides whether to
 * open a new tab. It also restores the location bar, sort, scroll position and focus, posts
 * notices, and starts the state save and tag loading in the background.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Objects;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Management;
using System.Media;
using System.Data.SqlServerCe;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.WindowsAPICodePack.Shell;


namespace CyteNo
{
	public sealed partial class MainWindow : Form
	{
		internal void RefreshCollectionView(bool makeTab)
		{
			// isInitialized is set back to true only on the tab-switching early returns below;
			// StopUpdate stays set for the whole rebuild.
			Commns.ItemsC.StopUpdate = true;
			Commns.isInitialized = false;

			// Unhooked so that RestoreLocationBar and the filter text assignment further down do
			// not raise the handler; it is hooked again only after RebuildItemList.
			locationBarToolStrip.TextChanged -= this.LocationBarTextChanged;
			// Non-Normal collections are cleared up front (true) because the Recycle branch adds
			// straight into AllItems. The other branches clear later with false, once their new
			// list is ready.
			if (CurrentCollection.Type != CollectionType.Normal) Commns.ItemsC.ClearItems(true);

			if (CurrentCollection.Type == CollectionType.Recycle)
			{
				Shell32.Shell shell = null;
				Shell32.Folder recycleBin = null;
				try
				{
					shell = new Shell32.Shell();
					recycleBin = shell.NameSpace(10);
					// Presizes the list to the shell item count plus 15.
					Commns.ItemsC.AllItems.Capacity = recycleBin.Items().Count + 15;
					foreach (Shell32.FolderItem folderItem in recycleBin.Items())
					{
						// Only file-system items are listed. The displayed path joins detail
						// column 1 with the item name, while the FileInfo or DirectoryInfo is
						// built from folderItem.Path.
						if (folderItem.IsFileSystem)
						{
							if (folderItem.IsFolder)
							{
								Commns.ItemsC.AllItems.Add(new App.ItemListView.DirectoryListingItem(Path.Combine(recycleBin.GetDetailsOf(folderItem, 1), folderItem.Name), new DirectoryInfo(folderItem.Path)));
							}
							else
							{
								Commns.ItemsC.AllItems.Add(new App.ItemListView.FileListingItem(Path.Combine(recycleBin.GetDetailsOf(folderItem, 1), folderItem.Name), new FileInfo(folderItem.Path)));
							}
						}
					}
				}
				catch
				{
				}
				finally
				{
					// Runs whether or not enumeration failed; because the catch is empty, items
					// added before a failure stay in the list.
					Commns.ReleaseComObject(shell, recycleBin, null);
				}
			}
			else
			{
				// Remains null if a database branch throws. AsParallel then throws on it inside
				// the try further down, which sends control to the fallback catch.
				IEnumerable<FileSystemInfo> fileSystemEntries = null;

				if (CurrentCollection.Type == CollectionType.Recent)
				{
					try
					{
						// Recent keeps statistics rows with OperationType 1 whose LastEventTime is
						// after midnight 30 days ago, newest first. Each path is From combined
						// with To, and ToList runs the query while the context is still open and
						// EOCLocker is held.
						DateTime edgeTime = DateTime.Today.AddDays(-30);
						List<String> files;
						lock (Commns.EOCLocker)
						{
							using (EntityObjectContext entityObjectContext = new EntityObjectContext(Commns.EntityConnectionString))
							{
								files = entityObjectContext.statistics.Where(
									query =>
									query.OperationType == 1 && query.LastEventTime > edgeTime)
									.OrderByDescending(
										query =>
										query.LastEventTime).Select(
										query => Path.Combine(query.From, query.To)).ToList();
							}
						}
						// Deferred: the existence check and FileInfo creation run when the list is
						// enumerated later. Take applies after missing files are dropped, so with
						// a limit of 20 and 3 missing among the first 23 rows, 20 existing files
						// still come through.
						fileSystemEntries = files.Where(query => FileExists(query))
							.Select(query => CreateFileInfo(query)).Take(CyteNo.Properties.Settings.Default.MaximumRecentItems);
					}
					catch (Exception exception)
					{
						notifyBox.ShowError(exception.Message);
					}
				}
				else if (CurrentCollection.Type == CollectionType.Frequent)
				{
					try
					{
						// Frequent uses a 90-day window, needs Frequency above 1 (at least two
						// events) and orders by Frequency descending, with the same
						// MaximumRecentItems cap.
						DateTime edgeTime = DateTime.Today.AddDays(-90);
						List<String> files;
						lock (Commns.EOCLocker)
						{
							using (EntityObjectContext entityObjectContext = new EntityObjectContext(Commns.EntityConnectionString))
							{
								files = entityObjectContext.statistics.Where(
									query =>
									query.OperationType == 1 && query.Frequency > 1 && query.LastEventTime > edgeTime)
									.OrderByDescending(
										query =>
										query.Frequency).Select(
										query => Path.Combine(query.From, query.To)).ToList();
								// Built inside the using, but it only reads the materialized list,
								// so disposing the context does not affect its deferred execution.
								fileSystemEntries = files.Where(query => IsExistingFile(query))
									.Select(query => CreateFileInfoFromPath(query)).Take(CyteNo.Properties.Settings.Default.MaximumRecentItems);
							}
						}
					}
					catch (Exception exception)
					{
						notifyBox.ShowError(exception.Message);
					}
				}
				else
				{
					// Each collection directory is enumerated lazily. Missing or failing
					// directories are gathered here so they can be removed from the collection.
					List<DirInfo> nonExistingDirs = new List<DirInfo>();
					List<IEnumerable<FileSystemInfo>> fileSystems = new List<IEnumerable<FileSystemInfo>>();
					if (CurrentCollection.Collection != null)
					{
						if (CurrentCollection.Collection.Count > 0)
						{
							foreach (DirInfo di in CurrentCollection.Collection)
							{
								if (Directory.Exists(di.Directory))
								{
									try
									{
										// Plain enumeration is used when not looking through, or
										// when looking through with an entry that excludes
										// directories and for which FindDirIndex returns -1.
										// Otherwise the looking-through path below is taken.
										if (!CurrentCollection.LookingThrough || (CurrentCollection.LookingThrough && !di.IncludeDirectories &&
											Commns.FindDirIndex(di.Directory, CurrentCollection) == -1))
										{
											if (di.IncludeDirectories)
											{
												// Lazy enumerations, so access errors may surface
												// only at the ToList further down, not in this try.
												fileSystems.Add(new DirectoryInfo(di.Directory).EnumerateFileSystemInfos());
											}
											else
											{
												fileSystems.Add(new DirectoryInfo(di.Directory).EnumerateFiles());
											}

										}
										else
										{
											// Recursive "*.mp3" enumeration, skipped when
											// Commns.IsInDirectory holds for any collection entry
											// against this directory.
											if (!CurrentCollection.Collection.Exists(query => Commns.IsInDirectory(query.Directory, di.Directory)))
											{
												fileSystems.Add(new DirectoryInfo(di.Directory).EnumerateFiles("*.mp3",
													SearchOption.AllDirectories));
											}
										}
									}
									catch (Exception e)
									{
										nonExistingDirs.Add(di);
										Commns.ReportException(e, true);
									}
								}
								else
								{
									nonExistingDirs.Add(di);
									notifyBox.AddMessage(new App.NotificationItem { Text = di.Directory + Environment.NewLine + App.UiStrings.DoesntExists, Icon = SystemIcons.Error });
									SystemSounds.Beep.Play();
								}
							}
							// At least one directory was usable: the enumerations are flattened
							// and the missing directories are dropped from the collection. A
							// notice that looking-through was turned off automatically on the
							// previous pass is shown once here.
							if (nonExistingDirs.Count < CurrentCollection.Collection.Count)
							{
								fileSystemEntries = fileSystems.SelectMany(query => query);
								CurrentCollection.Collection = CurrentCollection.Collection.Except(nonExistingDirs).ToList();

								if (isLookingThroughDisabledProgramaticaly)
								{
									Commns.MW.notifyBox.AddMessage(new App.NotificationItem { Text = App.UiStrings.LookingThroughDisabled, Icon = SystemIcons.Information,
										Type = MessageType.important });
									isLookingThroughDisabledProgramaticaly = false;
								}
							}
							else
							{
								// Every directory was missing, so fallbacks are tried in order.
								// First looking-through is turned off and the view retried. Next,
								// the selected tab's current history is reopened if it differs.
								// Next, this tab is closed when others exist. Last, the view falls
								// back to PreviousCollection or Desk.
								if (CurrentCollection.LookingThrough)
								{
									var newBaseCollection = new CollectionDescriptor(CurrentCollection) { LookingThrough = false };
									ReplaceCollection(CurrentCollection, newBaseCollection);
									CurrentCollection = newBaseCollection;
									isLookingThroughDisabledProgramaticaly = true;
									RefreshCollectionView(true);
									return;
								}
								if (SelectedTab != null)
								{
									if (SelectedTab.History.Count > 0)
									{
										if (SelectedTab.CurrentHistory != CurrentCollection)
										{
											Commns.isInitialized = true;
											this.Cursor = Cursors.Arrow;
											CurrentCollection = PreviousCollection;
											GlobalSelectedChanged();
											NewCurrentCollection(SelectedTab.CurrentHistory, true, false, false);
											return;
										}
									}
								}

								if (TabsMRU.Count > 1)
								{
									TabDescriptor tab = SelectedTab;
									// The tab after this one in the MRU list is used, or the one
									// before when this is the last node; Count > 1 ensures one of
									// them exists.
									LinkedListNode<TabDescriptor> low = TabsMRU.Find(tab).Next;
									if (low == null)
									{
										low = TabsMRU.Find(tab).Previous;
									}
									Commns.isInitialized = true;
									this.Cursor = Cursors.Arrow;
									SelectedTab = low.Value;

									if (((HistoryTreeNode)tvFolders.SelectedNode).Collection == CurrentCollection)
									{
										tvFolders.SelectedNode = PreviousSelectedNode;
									}
									CurrentCollection = SelectedTab.CurrentHistory;
									RemoveTab(tab);
									GlobalSelectedChanged();
									return;
								}
								else
								{
									// Example: with PreviousCollection null and the empty
									// collection being Desk itself, Desk is rebuilt by DefaultDesk
									// and shown instead.
									if (PreviousCollection == null || CurrentCollection == PreviousCollection)
									{
										if (CurrentCollection == Desk)
										{
											Desk = DefaultDesk();
										}
										PreviousCollection = Desk;
									}
									CurrentCollection = PreviousCollection;
									RefreshCollectionView(true);
									return;
								}
							}
						}
					}


					// Files tagged with any id in Tags are collected as distinct paths,
					// materialized inside the context, then resolved to FileSystemInfo; paths that
					// resolve to null are dropped.
					if (CurrentCollection.Tags.Count > 0)
					{
						IEnumerable<FileSystemInfo> filesWithAnnotation = null;
						try
						{
							lock (Commns.EOCLocker)
							{
								using (EntityObjectContext entityObjectContext = new EntityObjectContext(Commns.EntityConnectionString))
								{
									filesWithAnnotation = entityObjectContext.data.Where(query => CurrentCollection.Tags.Contains(query.tagid)).
										Select(query => query.files.path).Distinct().ToList().Select(query => ResolveFileSystemInfo(query)).Where(query => query != null);
								}
							}

							// Tagged directories are expanded recursively to their files, unless
							// IsInDirectory links them to another tagged directory or to a
							// collection directory. Errors for a single directory are ignored.
							if (CurrentCollection.LookingThrough)
							{
								IEnumerable<FileSystemInfo> filesThrough = filesWithAnnotation.Where(query => query is FileInfo);
								IEnumerable<FileSystemInfo> directoriesThrough = filesWithAnnotation.Where(query => query is DirectoryInfo);

								foreach (DirectoryInfo di in directoriesThrough)
								{
									try
									{
										if (!directoriesThrough.Any(query => Commns.IsInDirectory(query.FullName, di.FullName)) &&
											!CurrentCollection.Collection.Exists(
												query => Commns.IsInDirectory(query.Directory, di.FullName)))
										{
											filesThrough = filesThrough.Union(di.EnumerateFiles("*.*",
												SearchOption.AllDirectories));
										}
									}
									catch { }
								}

								if (fileSystemEntries == null) fileSystemEntries = filesThrough;
								else fileSystemEntries = fileSystemEntries.Union(filesThrough);
							}
							else
							{
								if (fileSystemEntries == null) fileSystemEntries = filesWithAnnotation;
								else fileSystemEntries = fileSystemEntries.Union(filesWithAnnotation);
							}

							// Union compares FileSystemInfo instances by reference, so the same
							// file from a directory listing and a tag query survives it. When both
							// sources contribute, Distinct with Commns.FileComparing removes
							// entries that comparer treats as equal.
							if (CurrentCollection.Tags.Count > 0)
							{
								if (CurrentCollection.Collection.Count > 0)
								{
									fileSystemEntries = fileSystemEntries.Distinct(Commns.FileComparing);
								}
							} 
						}
						catch (Exception exception)
						{
							notifyBox.ShowError(exception.Message);
						}
					}

					// Files carrying an excluded tag are subtracted with the same comparer. If
					// that query fails, or nothing was gathered, no entries are removed.
					if (CurrentCollection.TagsExcluded.Count > 0)
					{
						IEnumerable<FileSystemInfo> filesWithAnnotationExcluded = null;
						try
						{
							lock (Commns.EOCLocker)
							{
								using (EntityObjectContext entityObjectContext = new EntityObjectContext(Commns.EntityConnectionString))
								{
									filesWithAnnotationExcluded = entityObjectContext.data.Where(query => CurrentCollection.TagsExcluded.Contains(query.tagid)).
										Select(query => query.files.path).ToList().Select(query => LookupFileSystemInfo(query)).Where(query => query != null);
								}
							}
						}
						catch (Exception exception)
						{
							notifyBox.ShowError(exception.Message);
						}
						if (filesWithAnnotationExcluded != null && fileSystemEntries != null)
						{
							fileSystemEntries = fileSystemEntries.Except(filesWithAnnotationExcluded, Commns.FileComparing);
						}
					}
				}

				Commns.ItemsC.ClearItems(false);
				List<App.ItemListView.FileItem> items;
				try
				{
					IEnumerable<FileSystemInfo> filtered;
					// The IsAllowedItem filter applies only when a collection directory passes
					// IsDesktopDirectory, and IsUnlistedDirectory only when there is more than one
					// directory.
					if (CurrentCollection.Type == CollectionType.Normal &&
						CurrentCollection.Collection.Exists(query => IsDesktopDirectory(query)))
					{
						filtered = fileSystemEntries.AsParallel().Where(query => IsAllowedItem(query));
					}
					else filtered = fileSystemEntries.AsParallel();

					IEnumerable<FileSystemInfo> resultFilesEntries;
					if (CurrentCollection.Type == CollectionType.Normal && CurrentCollection.Collection.Count > 1)
					{
						resultFilesEntries = filtered.
						Where(query => IsUnlistedDirectory(query));
					}
					else resultFilesEntries = filtered;

					// ToList forces all the deferred work (directory enumeration, existence
					// checks, recursive expansion) in parallel, so any exception from it lands in
					// the catch below.
					items = resultFilesEntries.Select(f => WrapAsEntry(f)).ToList();
				}
				catch
				{
					// On failure, looking-through is turned off and retried if it was on.
					// Otherwise Archive or Desk is rebuilt from its default, or the view goes to
					// Desk or PreviousCollection, and the method rebuilds and returns.
					if (CurrentCollection.LookingThrough)
					{
						Commns.MW.notifyBox.AddMessage(new App.NotificationItem { Text = App.UiStrings.LookingThroughDisabled, Icon = SystemIcons.Information,
							Type = MessageType.important });
						CollectionDescriptor newBaseCollection = new CollectionDescriptor(CurrentCollection) { LookingThrough = false };
						ReplaceCollection(CurrentCollection, newBaseCollection);
						CurrentCollection = newBaseCollection;
						isLookingThroughDisabledProgramaticaly = true;
						RefreshCollectionView(true);
					}
					else
					{
						if (CurrentCollection == Archive)
						{
							CurrentCollection = Archive = DefaultArchive();
						}
						else if (CurrentCollection == Desk)
						{
							CurrentCollection = Desk = DefaultDesk();
						}
						else if (CurrentCollection == null || PreviousCollection == null)
						{
							CurrentCollection = Desk;
						}
						else
						{
							CurrentCollection = PreviousCollection;
						}
						RefreshCollectionView(true);
					}
					return;
				}
				if (CurrentCollection == bookmarksCollection)
				{
					// Bookmark items get SetTagsToZero and template items SetTagsToOne before they
					// are published.
					items.ForEach(query => SetTagsToZero(query));
				}
				else if (CurrentCollection == templatesCollection)
				{
					items.ForEach(query => SetTagsToOne(query));
				}
				IconsCollection.Clear();
				bool lockTaken = false;
				try
				{
					// lockTaken ensures the finally exits AllItemsLock only if Enter actually
					// acquired it.
					System.Threading.Monitor.Enter(Commns.ItemsC.AllItemsLock, ref lockTaken);
					Commns.ItemsC.AllItems = items;
				}
				finally
				{
					if (lockTaken) System.Threading.Monitor.Exit(Commns.ItemsC.AllItemsLock);
				}
			}
			// Drag, selection and focus references from the old list are cleared for every
			// collection type.
			Commns.ItemsC.GarbageItems.Clear();
			UpdateTitle();
			Commns.ItemsC.Dragging = null;
			Commns.ItemsC.BeginSelection = null;
			Commns.ItemsC.PreviousFocused = null;
			Commns.ItemsC.DragSelectStart = null;
			selectedHiddenNode = null;
			Commns.ItemsC.showSystemFilesNow = Commns.ItemsC.showSystemFiles;

			// Old watchers are unhooked before Dispose and both lists emptied under
			// watchersLocker, so handlers no longer fire for the previous collection.
			bool lockWatchers = false;
			try
			{
				System.Threading.Monitor.Enter(watchersLocker, ref lockWatchers);

				for (int i = 0; i < Watchers.Count; i++)
				{
					Watchers[i].Changed -= this.OnItemChanged;
					Watchers[i].Created -= this.OnItemCreated;
					Watchers[i].Deleted -= this.OnItemDeleted;
					Watchers[i].Renamed -= this.OnItemRenamed;
					Watchers[i].Dispose();
				}
				for (int i = 0; i < DirWatchers.Count; i++)
				{
					DirWatchers[i].Deleted -= this.OnFolderChanged;
					DirWatchers[i].Dispose();
				}

				Watchers.Clear();
				DirWatchers.Clear();

			}
			finally
			{
				if (lockWatchers) System.Threading.Monitor.Exit(watchersLocker);
			}

			if (CurrentCollection != null && CurrentCollection.Type == CollectionType.Normal && CurrentCollection.Tags.Count == 0)
			{
				// The directories to watch are computed on the calling thread with ToList before
				// the task starts. The task loads their files and, if dir watchers exist, calls
				// DisposeEarlierWatchers under dirWatchLocker, then ResetWatchers outside that
				// lock.
				List<string> dirs = CurrentCollection.Collection.Where(query => IsOutsideLookThrough(query)).
					Select(query => GetDirectoryToWatch(query)).ToList();
				Task.Factory.StartNew(() =>
					{
						IEnumerable<FileSystemInfo> files = this.GetFilesInDirs(dirs);
						Monitor.Enter(dirWatchLocker);
						if (DirWatchers.Count > 0)
						{
							DisposeEarlierWatchers(dirs, files);
						}
						Monitor.Exit(dirWatchLocker);
						ResetWatchers(dirs);
					}
				);
			}
			else
			{
				// Tagged or non-Normal collections watch the folders of their items instead.
				Task.Factory.StartNew(WatchItemFolders);
			}

			CurrentCollection.MarkDuplicateDirectories();

			// When navigation comes from a previous Normal collection, a new tab is opened if both
			// collections are empty of directories. It is also opened if the previous one has
			// directories and either the types differ or neither is a single directory that
			// FindDirIndex locates in the other.
			if (!makeTab)
			{
				if (PreviousCollection != null && PreviousCollection.Type == CollectionType.Normal)
				{
					if ((PreviousCollection.Collection.Count > 0 && (CurrentCollection.Type != PreviousCollection.Type ||
						(CurrentCollection.Collection.Count != 1 || Commns.FindDirIndex(CurrentCollection.Collection[0].Directory, PreviousCollection) <= -1)
						&& (PreviousCollection.Collection.Count != 1 ||
							Commns.FindDirIndex(PreviousCollection.Collection[0].Directory, CurrentCollection) <= -1))) ||
						(PreviousCollection.Collection.Count == 0 && CurrentCollection.Collection.Count == 0))
					{
						IsNewTab = true;
					}
				}
			}

			// With no filter, the default location bar text is restored and the clear button
			// hidden, but only if the text changed; with a filter, the bar shows the collection's
			// filter string.
			if (Commns.ItemsC.FilterString.Length == 0)
			{
				if (!string.Equals(locationBarToolStrip.Text, App.UiStrings.DefaultLocationbarText, StringComparison.Ordinal))
				{
					RestoreLocationBar();
					clearButton.Visible = false;
				}
			}
			else
			{
				ClearPlaceholderStyle();
				// Filter text that contains a quote or "&lt;" is left as typed.
				if (!locationBarToolStrip.Text.Contains("\""))
				{
					if (!locationBarToolStrip.Text.Contains("&lt;"))
					{
						clearButton.Visible = true;
						locationBarToolStrip.Text = CurrentCollection.FilterString;
					}
				}
			}
			// Plain navigation adds the new tab at index 0 or updates the selected tab, then
			// clears notices. Restoring a tab instead reselects the paths saved in Selected,
			// removing each match so the loop stops once none remain.
			if (!makeTab)
			{
				if (IsNewTab)
				{
					var tabDescriptor = new TabDescriptor(CurrentCollection);
					AddTab(0, tabDescriptor);
					SelectedTab = tabDescriptor;
				}
				else
				{
					SelectedTab.ApplyCurrentCollection(CurrentCollection);
				}
				this.notifyBox.ClearMessages();
			}
			else
			{
				this.notifyBox.RemoveByType(new[] { MessageType.selection, MessageType.sizes });

				foreach (App.ItemListView.FileItem fileW in Commns.ItemsC.AllItems)
				{
					if (CurrentCollection.Selected.Count == 0) break;

					int index = CurrentCollection.Selected.IndexOf(fileW.File.FullName);
					if (index > -1)
					{
						fileW.Selected = true;
						CurrentCollection.Selected.RemoveAt(index);
					}
				}
				CurrentCollection.Selected.Clear();
			}
			// Stays true for the rest of this call and is reset to false at its end.
			isTabSelectedFromHistory = makeTab;

			// Folder indication is off only for a Normal, non-looking-through collection with one
			// directory, or for Desk; for example, a single-directory collection shows none.
			Commns.ItemsC.IsFolderIndicationEnabled = Commns.MW.CurrentCollection.LookingThrough || Commns.MW.CurrentCollection.Type != CollectionType.Normal ||
			 (Commns.MW.CurrentCollection.Collection.Count != 1 && Commns.MW.CurrentCollection != Commns.MW.Desk);
			if (disksLoaded) RefreshTreeSelection();

			// The assignment stores whether the sort is SmartSort. The matching menu item is
			// applied, and sort types not listed leave the menu unchanged.
			if (Commns.ItemsC.smartResort = CurrentCollection.SortType == SortTypes.SmartSort)
				ApplySortOrder(smartSortToolStripMenuItem, CurrentCollection.SortType, false, false);
			else if (CurrentCollection.SortType == SortTypes.DateModified)
				ApplySortOrder(dateModifiedToolStripMenuItem, CurrentCollection.SortType, false, false);
			else if (CurrentCollection.SortType == SortTypes.Name)
				ApplySortOrder(nameToolStripMenuItem, CurrentCollection.SortType, false, false);
			else if (CurrentCollection.SortType == SortTypes.Size)
				ApplySortOrder(sizeToolStripMenuItem, CurrentCollection.SortType, false, false);

			Commns.ItemsC.RebuildItemList(!makeTab, true, false, true);
			locationBarToolStrip.TextChanged += this.LocationBarTextChanged;

			// Restores the saved scroll position, clamped to the scroll bar's Maximum.
			if (ItemsScrollBar.Maximum >= CurrentCollection.FirstVisibleControl)
			{
				ItemsScrollBar.Value = CurrentCollection.FirstVisibleControl;
			}
			else
			{
				ItemsScrollBar.Value = ItemsScrollBar.Maximum;
			}
			fileTypeContextMenuStrip.Items.Clear();
			if (Commns.ItemsC.ActiveItems.Count > 0)
			{
				App.ItemListView.FileItem foundWrap = null;
				bool equality = false;
				// Navigating up is detected when the previous single directory's parent equals the
				// current single directory. For example, going from X\Y to X marks Y as focused,
				// so the directory just left is found and focused.
				if (!makeTab && PreviousCollection != null && PreviousCollection.Type == CollectionType.Normal)
				{
					if (PreviousCollection.Collection.Count == 1 && CurrentCollection.Type == CollectionType.Normal)
					{
						if (CurrentCollection.Collection.Count == 1)
						{
							if (string.Equals(Path.GetDirectoryName(PreviousCollection.Collection[0].Directory),
								CurrentCollection.Collection[0].Directory, StringComparison.OrdinalIgnoreCase))
							{
								SelectedTab.CurrentHistory.Focused = PreviousCollection.Collection[0].Directory;
								equality = true;
							}
							else equality = false;
						}
						else equality = false;
					}
					else equality = false;
				}
				else equality = false;

				if (makeTab || equality)
				{
					foundWrap = Commns.ItemsC.ActiveItems.Find(query => IsSelectedHistoryEntry(query));
				}

				if (foundWrap != null)
				{
					// FocusedVisible decides whether the entry is scrolled into view or only
					// focused.
					if (CurrentCollection.FocusedVisible)
					{
						Commns.ItemsC.RevealItem(foundWrap);
					}
					else
					{
						Commns.ItemsC.Focused = foundWrap;
					}
				}
				else
				{
					// Without a remembered entry, the view restarts at the top and reveals the
					// first item, unless the folder tree is being navigated by keyboard.
					SelectedTab.CurrentHistory.FirstVisibleControl = 0;
					if (!tvFoldersKeyboardNavigation)
						Commns.ItemsC.RevealItem(Commns.ItemsC.ActiveItems[0]);
				}
			}
			else
			{
				App.NotificationItem info = new App.NotificationItem { Icon = SystemIcons.Information, Type = MessageType.selection };
				// An empty list gets a message matching the collection. A list whose items are all
				// hidden by current settings gets a notice naming their paths.
				if (Commns.ItemsC.AllItems.Count == 0)
				{
					if (CurrentCollection == bookmarksCollection)
					{
						info.Text = App.UiStrings.NoBookmarks;
					}
					else
					{
						if (CurrentCollection.Collection.Count > 0 && CurrentCollection.TagsExcluded.Count == 0)
						{
							info.Text = App.UiStrings.WrapCaption(CurrentCollection.Name);
						}
						else
						{
							info.Text = App.UiStrings.NoItems + Environment.NewLine + CurrentCollection.Name;
						}
					}
					notifyBox.AddMessage(info);
				}
				else
				{
					var notVisible = Commns.ItemsC.AllItems.Except(Commns.ItemsC.ActiveItems).Select(query => GetEntryFullPath(query)).ToList();

					Handlers.ShowNotice(Handlers.BuildNotificationText(notVisible, App.UiStrings.NotVisibleOnSetting, false, true));
				}
			}

			// Final bookkeeping: history tabs and node texts are tidied, state is saved in the
			// background, and tags are loaded for the new items once the list is built.
			clearRedundantHistoryTabs(SelectedTab);
			DisambiguateHistoryNodeTexts();
			UpdateBackForwardButtons();
			Task.Factory.StartNew(SaveStateInBackground);
			PreviousCollection = null;
			IsNewTab = false;
			isTabSelectedFromHistory = false;
			this.Cursor = Cursors.Arrow;
			Task.Factory.StartNew(Commns.ItemsC.LoadTagsForItems);
		}
	}
}
