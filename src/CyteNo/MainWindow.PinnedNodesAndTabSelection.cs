/*
 * Handles the folder tree sidebar, the launch bar, window placement and tab selection for the main
 * window. Context menu actions read the node in rightClickedTVNodePermanent. They reorder, pin,
 * unpin or remove pinned, tag and history nodes, and they keep each tree in the same order as its
 * backing list (SidebarNodes, NodeCollectionsRoaming or Commns.Tags). RefreshTreeSelection picks
 * the tree node that best matches CurrentCollection and is called after pinning or unpinning
 * changes the tree. Changes to settings are persisted by restarting the shared properties save
 * timer. The SelectedTab setter moves grouped tabs back into the tab list and keeps the
 * most-recently-used tab list in order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CyteNo {
	using App;

	public sealed partial class MainWindow : Form {
		/// <summary>
		/// Moves the right-clicked pinned or tag node by offset positions among its siblings;
		/// toIndex is computed before the node is removed, so it indexes the list after removal.
		/// </summary>
		void MoveNodeByOffset(int offset) {
			tvFolders.SuspendLayout();
			bool wasSelected = rightClickedTVNodePermanent == tvFolders.SelectedNode;
			int toIndex = rightClickedTVNodePermanent.Parent.Nodes.IndexOf(rightClickedTVNodePermanent) + offset;
			// Removing a node from the tree clears the selection, so wasSelected restores it after
			// the node is reinserted.
			if (rightClickedTVNodePermanent.Type == FolderNodeKind.PinnedNode) {
				Commns.ItemsC.SidebarNodes.Remove(rightClickedTVNodePermanent.Collection);
				pinnedTreeNode.Nodes.Remove(rightClickedTVNodePermanent);
				Commns.ItemsC.SidebarNodes.Insert(toIndex, rightClickedTVNodePermanent.Collection);
				pinnedTreeNode.Nodes.Insert(toIndex, rightClickedTVNodePermanent);
				if (wasSelected) {
					tvFolders.SelectedNode = rightClickedTVNodePermanent;
				}
				Commns.RestartPropertiesSaveTimer();
				fileMenu.RefreshPinnedItems();
			} else if (rightClickedTVNodePermanent.Type == FolderNodeKind.Tag) {
				tagsTreeNode.Nodes.Remove(rightClickedTVNodePermanent);
				tagsTreeNode.Nodes.Insert(toIndex, rightClickedTVNodePermanent);
				lock (Commns.TagsLocker) {
					var tag = Commns.Tags[toIndex - offset + 1];
					Commns.Tags.Remove(tag);
					Commns.Tags.Insert(toIndex + 1, tag);
				}
				SaveTagOrder();
			}
			tvFolders.ResumeLayout();
		}

		void OnOptionsClick(object sender, EventArgs e) {
			Options o = new Options();
			o.ShowDialog();
			o.Dispose();
		}

		void OnAboutClick(object sender, EventArgs e) {
			AboutBox about = new AboutBox();
			about.ShowDialog();
			about.Dispose();
		}

		void OnSubmitFeedbackClick(object sender, EventArgs e) {
			Commns.SendFeedback();
		}

		void OnHelpClick(object sender, EventArgs e) {
			ShowHelp();
		}

		void ShowHelp() {
			Help.ShowHelp(this, @"CyteNo.chm");
		}

		void OnLaunchBarDragDrop(object sender, DragEventArgs e) {
			string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
			// Move is set only when the drop lands on a launch bar item (see
			// OnLaunchBarDragOver). In that case each file is opened with the program stored in
			// that item's Tag.
			if (e.Effect == DragDropEffects.Move) {
				// The target program is read from the Tag of the launch bar item under the drop
				// point.
				string application = ((ToolStripItem)launchBar.GetItemAt(launchBar.PointToClient(new Point(e.X, e.Y)))).Tag.ToString();
				foreach (string file in files) {
					Process.Start(application, "\"" + file + "\"");
				}
			} else {
				// A plain drop onto the bar opens only the files that IsSupportedFile accepts.
				foreach (var file in files.Where(IsSupportedFile)) {
					Handlers.ProcessPathInBackground(file);
				}
			}
			var dragContext = new WinkSync();
			// After a drop, icons held by active items are disposed and the drag source is
			// cleared.
			Commns.ItemsC.ActiveItems.FindAll(item => item.Icon != null).ForEach(delegate(ItemListView.FileItem item) { item.Icon.Dispose(); });
			Commns.ItemsC.Dragging = null;
		}

		/// <summary>
		/// A drop over an item is offered as Move, which sends the files to that item's program.
		/// Elsewhere it is offered as Copy only if at least one dropped path exists on disk.
		/// </summary>
		void OnLaunchBarDragOver(object sender, DragEventArgs e) {
			if (launchBar.GetItemAt(launchBar.PointToClient(new Point(e.X, e.Y))) != null) {
				e.Effect = DragDropEffects.Move;
			} else {
				string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
				if (files != null && files.Any(path => File.Exists(path) || Directory.Exists(path))) {
					e.Effect = DragDropEffects.Copy;
				} else {
					e.Effect = DragDropEffects.None;
				}
			}
		}

		void OnAppMenuExitClick(object sender, EventArgs e) {
			Close();
		}

		/// <summary>
		/// Saves window placement whenever the state changes. The method returns before the item
		/// container exists, and it skips minimized states so a later restore can return to
		/// previousWindowState.
		/// </summary>
		protected override void OnSizeChanged(EventArgs e) {
			base.OnSizeChanged(e);
			if (Commns.ItemsC == null) {
				return;
			}
			if (WindowState != FormWindowState.Minimized) {
				previousWindowState = WindowState;
				// Location and size are stored only in the normal state, so a maximized window
				// keeps its restored bounds in settings.
				if (WindowState != FormWindowState.Maximized) {
					Properties.Settings.Default.Location = Location;
					Properties.Settings.Default.Size = Size;
				}
				Properties.Settings.Default.Max = WindowState == FormWindowState.Maximized;
				Commns.RestartPropertiesSaveTimer();
			}
		}

		/// <summary>
		/// Records location while the window is in the normal state and does not restart the save
		/// timer.
		/// </summary>
		void OnMoveSaveLocation(object sender, EventArgs e) {
			if (WindowState != FormWindowState.Maximized) {
				if (WindowState != FormWindowState.Minimized) {
					Properties.Settings.Default.Location = Location;
				}
			}
		}

		void OnToolbarResize(object sender, EventArgs e) {
			ResizeLocationBar();
		}

		/// <summary>
		/// Sets the location bar width to the form's minimum width, less the widths and margins of
		/// the fixed toolbar items and of whichever of the go and clear buttons are visible.
		/// </summary>
		void ResizeLocationBar() {
			mainToolbar.SuspendLayout();
			int buttonsWidth = 0;
			if (goButton.Visible) {
				buttonsWidth += goButton.Width;
			}
			if (clearButton.Visible) {
				buttonsWidth += clearButton.Width;
			}
			int fixedWidth = tsBack.Width + tsBack.Margin.Right + tsBack.Margin.Left + tsForward.Width + tsForward.Margin.Left + tsForward.Margin.Right + AppButton.Width + AppButton.Margin.Left + itemsToolStripButton.Width + itemsToolStripButton.Margin.Left + itemsToolStripButton.Margin.Right + MTNewDocument.Width + MTNewDocument.Margin.Right + 55;
			int width = this.MinimumSize.Width - fixedWidth - buttonsWidth;
			// The strip is only resized when the width actually changes.
			if (width != locationBarToolStrip.Width) {
				locationBarToolStrip.Size = new Size(width, locationBarToolStrip.Height);
			}
			mainToolbar.ResumeLayout();
		}

		void OnPasteClick(object sender, EventArgs e) {
			Handlers.Paste(true, rightClickedTVNodePermanent.Collection.DefaultPath);
		}

		/// <summary>
		/// Removal depends on node kind: pinned nodes are unpinned, history nodes close their tab
		/// and tag nodes remove their first tag. Any other node is a folder inside a history
		/// collection and is taken out of that collection.
		/// </summary>
		void OnRemoveNodeClick(object sender, EventArgs e) {
			if (rightClickedTVNodePermanent.Type == FolderNodeKind.PinnedNode) {
				bool wasSelected = tvFolders.SelectedNode == rightClickedTVNodePermanent;
				UnpinCollection(rightClickedTVNodePermanent.Collection);
				if (wasSelected) {
					RefreshTreeSelection();
				}
			} else if (rightClickedTVNodePermanent.Type == FolderNodeKind.History) {
				var tab = Tabs.FirstOrDefault(t => t.History.Contains(rightClickedTVNodePermanent.Collection));
				RemoveTab(tab);
				rightClickedTVNodePermanent = null;
				SaveTabs();
			} else if (rightClickedTVNodePermanent.Type == FolderNodeKind.Tag) {
				RemoveTag(rightClickedTVNodePermanent.Collection.Tags[0], true);
			} else {
				// A new descriptor is built from the parent's collection without this node's first
				// folder. It then replaces the parent in Desk, Archive or the pinned list.
				var parentCollection = ((HistoryTreeNode)rightClickedTVNodePermanent.Parent).Collection;
				var nextHistory = new CollectionDescriptor(parentCollection);
				nextHistory.Collection.Remove(rightClickedTVNodePermanent.Collection.Collection[0]);
				// When the parent has exactly two child nodes, all of them are cleared instead of
				// removing just this one.
				if (rightClickedTVNodePermanent.Parent.Nodes.Count == 2) {
					rightClickedTVNodePermanent.Parent.Nodes.Clear();
				} else {
					rightClickedTVNodePermanent.Parent.Nodes.Remove(rightClickedTVNodePermanent);
				}
				ReplaceCollection(parentCollection, nextHistory);
				// If the edited collection is being shown, the view switches to a copy of the new
				// collection and is refreshed.
				if (CurrentCollection == parentCollection) {
					NewCurrentCollection(new CollectionDescriptor(nextHistory), true, false, false);
					RefreshCollectionView(true);
				}
			}
		}

		void OnEmptyRecycleBinClick(object sender, EventArgs e) {
			SHEmptyRecycleBin(Handle, null, ShellChangeFlags.None);
		}

		/// <summary>
		/// Builds a pinned node that carries the collection and uses the shared folder context
		/// menu, and fills its child nodes through PopulateCollectionNodes.
		/// </summary>
		HistoryTreeNode CreatePinnedNode(CollectionDescriptor collection) {
			HistoryTreeNode node = new HistoryTreeNode();
			node.Collection = collection;
			node.Type = FolderNodeKind.PinnedNode;
			node.SelectedImageIndex = node.ImageIndex = 20;
			node.Text = collection.Name;
			node.ContextMenuStrip = cmsTvFolder;
			PopulateCollectionNodes(collection, node);
			return node;
		}

		/// <summary>
		/// An unchecked menu item pins the current collection and selects the new node; a checked
		/// one unpins it.
		/// </summary>
		void OnPinnedItemClick(object sender, EventArgs e) {
			if (!((ToolStripMenuItem)sender).Checked) {
				tvFolders.SelectedNode = PinCollection(CurrentCollection);
				RefreshTreeSelection();
			} else {
				UnpinCollection(CurrentCollection);
			}
		}

		/// <summary>
		/// When called off the UI thread, the node is only built and returned: the settings list,
		/// the pinned tree and the file menu are left untouched.
		/// </summary>
		internal HistoryTreeNode PinCollection(CollectionDescriptor collection) {
			if (!InvokeRequired) {
				Properties.Settings.Default.NodeCollectionsRoaming.Add(collection);
			}
			HistoryTreeNode node = CreatePinnedNode(collection);
			node.SelectedImageIndex = node.ImageIndex = 20;
			if (!InvokeRequired) {
				pinnedTreeNode.Nodes.Add(node);
			}
			if (collection.Collection.Count > 1) {
				PopulateCollectionNodes(collection, node);
			}
			if (!InvokeRequired) {
				fileMenu.RefreshPinnedItems();
			}
			return node;
		}

		/// <summary>
		/// Selects the sidebar node that best represents CurrentCollection. It first trims expanded
		/// disk subtrees: disk nodes that carry a collection lose all children, and the others lose
		/// their grandchildren.
		/// </summary>
		internal void RefreshTreeSelection() {
			if (CurrentCollection == null) {
				return;
			}
			tvFolders.SuspendLayout();
			foreach (HistoryTreeNode diskNode in disksTreeNode.Nodes) {
				if (diskNode.Collection != null) {
					diskNode.Nodes.Clear();
					continue;
				}
				foreach (TreeNode folderNode in diskNode.Nodes) {
					folderNode.Nodes.Clear();
				}
			}
			tvFolders.SelectedNode = null;
			TreeNode nodeToSelect = null;
			TreeNode rootNode = null;
			int bestLength;
			if (CurrentCollection.Collection.Count > 0) {
				string disk = Path.GetPathRoot(CurrentCollection.Collection[0].Directory);
				// bestLength is a score from FindNodeForPath where lower is better. Desk and
				// archive matches store Item2 - 1, so a later candidate must score strictly lower
				// to win. A pinned match stores Item2, so a later pinned node with an equal score
				// still replaces it.
				bestLength = SelectedTab.History[0].DefaultPath.Length;
				if (CurrentCollection.Collection.Count == 1) {
					// For a single folder, the starting score is the part of the current path
					// beyond the root node's path, plus one.
					nodeToSelect = FindCollectionNode(out rootNode);
					bestLength = CurrentCollection.DefaultPath.Length - ((HistoryTreeNode)rootNode).Collection.DefaultPath.Length + 1;
				}
				var deskResult = FindNodeForPath(deskTreeNode, CurrentCollection.DefaultPath);
				if (deskResult != null && deskResult.Item2 <= bestLength) {
					var foundNode = deskResult.Item1;
					rootNode = deskTreeNode;
					nodeToSelect = foundNode;
					bestLength = deskResult.Item2 - 1;
				}
				var archiveResult = FindNodeForPath(archiveTreeNode, CurrentCollection.DefaultPath);
				if (archiveResult != null && archiveResult.Item2 <= bestLength) {
					var foundNode = archiveResult.Item1;
					rootNode = archiveTreeNode;
					nodeToSelect = foundNode;
					bestLength = archiveResult.Item2 - 1;
				}
				foreach (HistoryTreeNode pinnedNode in pinnedTreeNode.Nodes) {
					var result = FindNodeForPath(pinnedNode, CurrentCollection.DefaultPath);
					if (result != null || pinnedNode.Collection == CurrentCollection) {
						if (result.Item2 <= bestLength) {
							var foundNode = result.Item1;
							rootNode = pinnedNode;
							// A pinned node whose own collection is current is selected itself
							// rather than a child found inside it.
							if (foundNode == null || pinnedNode.Collection == CurrentCollection) {
								nodeToSelect = pinnedNode;
							} else {
								nodeToSelect = foundNode;
							}
							bestLength = result.Item2;
						}
					}
				}
				if (rootNode != null) {
					rootNode.EnsureVisible();
				}
			} else if (CurrentCollection.Tags.Count == 1) {
				foreach (HistoryTreeNode tagNode in tagsTreeNode.Nodes) {
					if (tagNode.Collection == CurrentCollection) {
						nodeToSelect = tagNode;
					}
				}
			}
			// Bookmarks, recent, frequent and recycle views always select their fixed nodes.
			// Otherwise nodeToSelect is used unless the root is a child of the disks node, in
			// which case the selection stays cleared.
			if (CurrentCollection == bookmarksCollection) {
				tvFolders.SelectedNode = bookmarksTreeNode;
			} else if (CurrentCollection.Type == CollectionType.Recent) {
				tvFolders.SelectedNode = recentTreeNode;
			} else if (CurrentCollection.Type == CollectionType.Frequent) {
				tvFolders.SelectedNode = frequentTreeNode;
			} else if (CurrentCollection.Type == CollectionType.Recycle) {
				tvFolders.SelectedNode = recycleTreeNode;
			} else if (rootNode == null || disksTreeNode != rootNode.Parent) {
				tvFolders.SelectedNode = nodeToSelect;
			}
			SelectedNode = tvFolders.SelectedNode;
			if (!Properties.Settings.Default.DisksExpanded) {
				disksTreeNode.Collapse();
			} else {
				disksTreeNode.Expand();
			}
			// A single-folder view of a UNC path expands the network node.
			if (CurrentCollection.Type == CollectionType.Normal) {
				if (CurrentCollection.Collection.Count == 1) {
					if (CurrentCollection.Collection[0].Directory.StartsWith(@"\\", StringComparison.Ordinal)) {
						networkTreeNode.Expand();
					}
				}
			}
			tvFolders.ResumeLayout();
		}

		/// <summary>
		/// A node matches if it holds the current collection itself, or if both are single-folder
		/// collections whose default paths are equal ignoring case.
		/// </summary>
		bool MatchesCurrentCollection(TreeNode node) {
			var collection = ((HistoryTreeNode)node).Collection;
			if (collection == CurrentCollection) {
				return true;
			}
			if (CurrentCollection.Collection.Count == 1) {
				if (collection.Collection.Count == 1) {
					return string.Equals(CurrentCollection.DefaultPath, collection.DefaultPath, StringComparison.OrdinalIgnoreCase);
				}
			}
			return false;
		}

		/// <summary>
		/// Swaps in newCollection wherever oldCollection is referenced: Desk, Archive or the
		/// roaming pinned list. The pinned tree node at the same index is rebuilt, which relies on
		/// the tree and the list being in the same order. Returns false if nothing matched.
		/// </summary>
		internal bool ReplaceCollection(CollectionDescriptor oldCollection, CollectionDescriptor newCollection) {
			if (oldCollection == Commns.MW.Desk) {
				Desk = newCollection;
				Commns.RestartPropertiesSaveTimer();
				return true;
			}
			if (oldCollection == Commns.MW.Archive) {
				Archive = newCollection;
				Commns.RestartPropertiesSaveTimer();
				return true;
			}
			int index = 0;
			while (index < Properties.Settings.Default.NodeCollectionsRoaming.Count) {
				if (Properties.Settings.Default.NodeCollectionsRoaming[index] == oldCollection) {
					int manualAddedNodes = 0;
					Properties.Settings.Default.NodeCollectionsRoaming[index] = newCollection;
					tvFolders.SuspendLayout();
					pinnedTreeNode.Nodes.RemoveAt(index + manualAddedNodes);
					pinnedTreeNode.Nodes.Insert(index + manualAddedNodes, CreatePinnedNode(newCollection));
					tvFolders.ResumeLayout();
					Commns.RestartPropertiesSaveTimer();
					return true;
				}
				index++;
			}
			return false;
		}

		/// <summary>
		/// Removes a collection from the sidebar list and the pinned tree, then reselects.
		/// </summary>
		void UnpinCollection(CollectionDescriptor collection) {
			Commns.ItemsC.SidebarNodes.Remove(collection);
			// For a single-folder collection, a background task looks for a Desktop.ini in either
			// desktop folder that points at the same directory. If one does, the directory is
			// removed from the restricted list under restrictedNodesLocker. Any exception is
			// swallowed.
			if (collection.Type == CollectionType.Normal) {
				if (collection.Collection.Count == 1) {
					Task task = Task.Factory.StartNew(delegate {
						try {
							var iniFiles = new DirectoryInfo(DesktopPath).EnumerateFiles("Desktop.ini").ToList();
							iniFiles.AddRange(new DirectoryInfo(DesktopPathAllUsers).EnumerateFiles("Desktop.ini"));
							foreach (var ini in iniFiles) {
								string directory = Commns.GetIniFolder(ini.FullName);
								if (Directory.Exists(directory) && directory.Equals(collection.Collection[0].Directory, StringComparison.OrdinalIgnoreCase)) {
									if ((File.GetAttributes(directory) & FileAttributes.Directory) == FileAttributes.Directory) {
										bool lockTaken = false;
										try {
											System.Threading.Monitor.Enter(restrictedNodesLocker, ref lockTaken);
											Properties.Settings.Default.NodeCollectionsRestricted.RemoveAll(delegate(string restricted) {
												return restricted == collection.Collection[0].Directory;
											});
										} finally {
											if (lockTaken) {
												System.Threading.Monitor.Exit(restrictedNodesLocker);
											}
										}
										Commns.RestartPropertiesSaveTimer();
										break;
									}
								}
							}
						} catch {
						}
					});
				}
			}
			foreach (HistoryTreeNode node in pinnedTreeNode.Nodes) {
				if (node != null) {
					if (node.Collection == collection) {
						pinnedTreeNode.Nodes.Remove(node);
					}
				}
			}
			RefreshTreeSelection();
		}

		/// <summary>
		/// Adds path to the restricted list when a Desktop.ini in either desktop folder points at
		/// it, without adding duplicates. It stops at the first match and ignores errors.
		/// </summary>
		void RestrictDesktopDirectory(string path) {
			try {
				var iniFiles = new DirectoryInfo(DesktopPath).EnumerateFiles("Desktop.ini").ToList();
				iniFiles.AddRange(new DirectoryInfo(DesktopPathAllUsers).EnumerateFiles("Desktop.ini"));
				foreach (var ini in iniFiles) {
					string directory = Commns.GetIniFolder(ini.FullName);
					if (Directory.Exists(directory) && string.Equals(path, directory, StringComparison.OrdinalIgnoreCase)) {
						if ((File.GetAttributes(directory) & FileAttributes.Directory) == FileAttributes.Directory) {
							lock (restrictedNodesLocker) {
								if (!Properties.Settings.Default.NodeCollectionsRestricted.Exists(restricted => restricted == path)) {
									Properties.Settings.Default.NodeCollectionsRestricted.Add(path);
								}
								Commns.RestartPropertiesSaveTimer();
								break;
							}
						}
					}
				}
			} catch {
			}
		}

		/// <summary>
		/// Both tab lists are rebuilt on each access and filtered by isGrouped.
		/// </summary>
		internal List<TabDescriptor> UngroupedTabs {
			get {
				return Tabs.Where(tab => !tab.isGrouped).ToList();
			}
		}
		internal List<TabDescriptor> GroupedTabs {
			get {
				return Tabs.Where(tab => tab.isGrouped).ToList();
			}
		}

		internal TabDescriptor SelectedTab {
			get {
				return selectedTab;
			}

			// The previous tab loses its underline. If it was grouped, it is ungrouped and moved
			// from the old history node back into the tab list.
			set {
				if (selectedTab != null) {
					selectedTab.TreeNode.NodeFont = null;
					if (selectedTab.isGrouped) {
						selectedTab.isGrouped = false;
						OldHistoryTreeNode.Nodes.Remove(selectedTab.TreeNode);
						int nodeIndex, tabIndex;
						if (!isTabSelectedFromHistory) {
							// When the new tab's node is at index 0 or absent, the old tab goes to
							// position 1; otherwise it goes to position 0. Tabs chosen from
							// history instead send the old tab to the end.
							int index = tabbedHistoryTreeNode.Nodes.IndexOf(value.TreeNode) > 0 ? 0 : 1;
							nodeIndex = index;
							tabIndex = index;
						} else {
							nodeIndex = tabbedHistoryTreeNode.Nodes.Count - 1;
							tabIndex = Tabs.Count - 1;
						}
						Tabs.Remove(selectedTab);
						Tabs.Insert(tabIndex, selectedTab);
						tabbedHistoryTreeNode.Nodes.Insert(nodeIndex, selectedTab.TreeNode);
					}
				}
				// The MRU list is updated only when the tab is not chosen from history and Control
				// alone is not held. A leading entry without current history is dropped first.
				if (!isTabSelectedFromHistory && ModifierKeys != Keys.Control) {
					if (TabsMRU.Contains(value)) {
						TabsMRU.Remove(value);
					}
					if (TabsMRU.First != null) {
						if (TabsMRU.First.Value.CurrentHistory == null) {
							TabsMRU.RemoveFirst();
						}
					}
					if (TabsMRU.First != null && selectedTab != null && TabsMRU.Contains(selectedTab) && selectedTab != TabsMRU.First.Value) {
						// We put the new tab right before the previous tab
						TabsMRU.AddBefore(TabsMRU.Find(selectedTab), value);
					} else {
						TabsMRU.AddFirst(value);
					}
				}
				isBackInsideTab = false;
				value.TreeNode.NodeFont = new System.Drawing.Font(tvFolders.Font, System.Drawing.FontStyle.Underline);
				selectedTab = value;
				// A normal selection moves the tree selection to the tab's node, while a selection
				// from history navigates to the tab's current history. The flag is reset only once
				// initialization is done.
				if (!Commns.ItemsC.StopUpdate && isShown && !isTabSelectedFromHistory) {
					tvFolders.SelectedNode = selectedTab.TreeNode;
				} else if (isTabSelectedFromHistory) {
					NewCurrentCollection(selectedTab.CurrentHistory, true, false, false);
				}
				if (Commns.isInitialized) {
					isTabSelectedFromHistory = false;
				}
			}
		}
	}
}
