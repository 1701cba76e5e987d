/*
 * Handles the main window's tab bookkeeping, clipboard watching, device-change notices, drag and
 * drop onto the item area, and the start-up load of history tags. Each tab lives in Tabs (display
 * order), TabsMRU and the history tree, where it sits either directly under tabbedHistoryTreeNode
 * or, once grouped, under OldHistoryTreeNode. RemoveTab, RefreshTabGrouping and
 * CleanInvalidHistory keep these three in step. Raw window messages arrive in WndProc. Clipboard
 * and device notices restart a timer, so a burst of messages leads to one ReadClipboard-style
 * handler call or one disk refresh.
 */
namespace CyteNo
{
	using System;
	using System.Collections.Generic;
	using System.Text;
	using System.Windows.Forms;
	using System.Linq;
	using System.Drawing;
	using App;
	using CyteNo;
	using System.IO;
	using System.Security.Cryptography;
	using System.Xml.Serialization;
	using System.Timers;
	using System.Threading.Tasks;
	using EPocalipse.IFilter;
	using Microsoft.WindowsAPICodePack.Shell;
	using System.Runtime.InteropServices;

	public sealed partial class MainWindow : System.Windows.Forms.Form
	{
		/// <summary>
		/// Exposes the ClipboardChanged delegate, which the clipboard timer raises after the
		/// clipboard settles.
		/// </summary>
		internal event EventHandler ClipboardContentChanged
		{
			add { ClipboardChanged += value; }
			remove { ClipboardChanged -= value; }
		}

		/// <summary>
		/// Exposes DevicesChanged; WndProc raises it for the listed device and shell notifications.
		/// </summary>
		internal event EventHandler<ArchiveEventArgs> DeviceChanged
		{
			add { DevicesChanged += value; }
			remove { DevicesChanged -= value; }
		}

		/// <summary>
		/// Inserts the tab at the given index and puts it at the front of TabsMRU only if it is not
		/// already there. A tree node is built only when the tab has none, and it goes in at the
		/// same index under tabbedHistoryTreeNode.
		/// </summary>
		internal void AddTab(int index, TabDescriptor newTabDescriptor)
		{
			this.Tabs.Insert(index, newTabDescriptor);
			if (!this.TabsMRU.Contains(newTabDescriptor))
			{
				TabsMRU.AddFirst(newTabDescriptor);
			}

			if (newTabDescriptor.TreeNode == null)
				tabbedHistoryTreeNode.Nodes.Insert(index, CreateTabNode(newTabDescriptor));
		}

		/// <summary>
		/// The tab node stands for the current history entry. Its children are the earlier entries,
		/// added from the second-to-last down to the first, so the newest comes first. With an
		/// empty history the node gets only its image and no text, type or collection.
		/// </summary>
		HistoryTreeNode CreateTabNode(TabDescriptor newTabDescriptor)
		{
			var tabNode = new HistoryTreeNode();
			tabNode.SelectedImageIndex = tabNode.ImageIndex = 20;

			if (newTabDescriptor.History.Count > 0)
			{
				tabNode.Text = newTabDescriptor.CurrentHistory.Name;
				tabNode.Type = FolderNodeKind.History;
				tabNode.ContextMenuStrip = this.cmsTvFolder;
				tabNode.Collection = newTabDescriptor.CurrentHistory;
				for (var i = newTabDescriptor.History.Count() - 2; i >= 0; i--)
				{
					var historyTreeNode = new HistoryTreeNode();
					historyTreeNode.Collection = newTabDescriptor.History[i];
					historyTreeNode.ContextMenuStrip = this.cmsTvFolder;
					historyTreeNode.SelectedImageIndex = historyTreeNode.ImageIndex = 20;
					historyTreeNode.Text = newTabDescriptor.History[i].Name;
					historyTreeNode.Type = FolderNodeKind.SubHistory;
					tabNode.Nodes.Add(historyTreeNode);
				}
			}
			newTabDescriptor.TreeNode = tabNode;
			return tabNode;
		}
		/// <summary>
		/// A selected tab hands the selection to its TabsMRU neighbour: first the previous one,
		/// then the next one, else the Desk. This has to run before the tab leaves TabsMRU, because
		/// Find needs it there.
		/// </summary>
		internal void RemoveTab(TabDescriptor tabToRemove)
		{
			if (SelectedTab == tabToRemove)
			{
				if (TabsMRU.Find(tabToRemove).Previous != null)
				{
					SelectedTab = TabsMRU.Find(tabToRemove).Previous.Value;
					NewCurrentCollection(SelectedTab.CurrentHistory, true, false, false);
				}
				else if (TabsMRU.Find(tabToRemove).Next != null)
				{
					SelectedTab = TabsMRU.Find(tabToRemove).Next.Value;
					NewCurrentCollection(SelectedTab.CurrentHistory, true, false, false);
				}
				else
				{
					NewCurrentCollection(Desk, false, false, false);
				}
			}
			Tabs.Remove(tabToRemove);
			TabsMRU.Remove(tabToRemove);
			if (tabToRemove.TreeNode != null)
			{
				// A grouped tab's node sits under OldHistoryTreeNode, and that group node is taken
				// off the tree once it is empty.
				if (tabToRemove.isGrouped)
				{
					OldHistoryTreeNode.Nodes.Remove(tabToRemove.TreeNode);
					if (this.OldHistoryTreeNode.Nodes.Count == 0)
						tabbedHistoryTreeNode.Nodes.Remove(OldHistoryTreeNode);
				}
				else
				{
					tabbedHistoryTreeNode.Nodes.Remove(tabToRemove.TreeNode);
				}
			}

			UpdateBackForwardButtons();
		}

		/// <summary>
		/// Always clears HistoryCummulationTab; passing false keeps the tab open and only drops the
		/// reference.
		/// </summary>
		private void CloseCumulationTab(bool removeCummulation = true)
		{
			if (removeCummulation)
				RemoveTab(this.HistoryCummulationTab);
			this.HistoryCummulationTab = null;
		}

		/// <summary>
		/// Runs only after Commns is initialized. It also starts the old-recycle purge in the
		/// background at most when the last check was before today.
		/// </summary>
		private void RefreshTabGrouping(object sender, EventArgs e)
		{
			if (Commns.isInitialized == false)
				return;

			if (CyteNo.Properties.Settings.Default.LastRecycleCheck < DateTime.Today)
				if (CyteNo.Properties.Settings.Default.CheckOldRecycle == true)
					Task.Factory.StartNew(Handlers.PurgeOldRecycledFiles);

			tvFolders.SuspendLayout();

			// Walks from the last tab down to the index just past the threshold. Example: 12 tabs,
			// threshold 8 and 2 already grouped, so i runs 11, 10, 9 and stops early once 4 tabs
			// are grouped (12 - 4 <= 8).
			for (int i = Tabs.Count() - 1; i > CyteNo.Properties.Settings.Default.GroupTabsThreshold; i--)
			{
				if (Tabs.Count() - GroupedTabs.Count() <= CyteNo.Properties.Settings.Default.GroupTabsThreshold)
					break;

				var tp = Tabs[i];

				if (false == tp.isGrouped && tp != SelectedTab)
				{
					// Desk tabs are grouped after GroupTabsAfter idle minutes and other tabs after
					// half that. For example, with 60, a desk tab needs 61 idle minutes and any
					// other tab 31.
					if ((Commns.IsDeskCollection(tp.CurrentHistory)
						&& (DateTime.Now - tp.LastAccess).TotalMinutes > ((double)CyteNo.Properties.Settings.Default.GroupTabsAfter))
						|| (!Commns.IsDeskCollection(tp.CurrentHistory)
						&& (DateTime.Now - tp.LastAccess).TotalMinutes > CyteNo.Properties.Settings.Default.GroupTabsAfter / 2))
					{
						tp.isGrouped = true;
						this.tabbedHistoryTreeNode.Nodes.Remove(tp.TreeNode);
						// Newly grouped nodes go to the top of the group.
						OldHistoryTreeNode.Nodes.Insert(0, tp.TreeNode);
					}
				}
			}

			for (int i = 0; i < this.GroupedTabs.Count; ++i)
			{
				var tp = GroupedTabs[i];

				// Grouped desk tabs are closed after DisposeTabsAfter idle minutes and other
				// grouped tabs after a third of it.
				if (
					(Commns.IsDeskCollection(tp.CurrentHistory) && ((DateTime.Now - tp.LastAccess).TotalMinutes > (double)CyteNo.Properties.Settings.Default.DisposeTabsAfter))
					||
					(!Commns.IsDeskCollection(tp.CurrentHistory) && ((DateTime.Now - tp.LastAccess).TotalMinutes > CyteNo.Properties.Settings.Default.DisposeTabsAfter / 3))
				)
				{
					RemoveTab(tp);
					// Steps back after a removal so the entry that moves into slot i is still
					// checked.
					i--;
				}
			}

			// Keeps the group node on the tree exactly while grouped tabs exist.
			if (GroupedTabs.Count > 0 && !this.tabbedHistoryTreeNode.Nodes.Contains(this.OldHistoryTreeNode))
				this.tabbedHistoryTreeNode.Nodes.Add(this.OldHistoryTreeNode);
			else if (GroupedTabs.Count == 0)
				if (this.tabbedHistoryTreeNode.Nodes.Contains(this.OldHistoryTreeNode))
					this.tabbedHistoryTreeNode.Nodes.Remove(this.OldHistoryTreeNode);

			tvFolders.ResumeLayout();


			SaveTabs();
		}

		internal void InitializeWindow()
		{
			fileTypesListBox.SelectedIndex = 0;

			ClearFileTypeFilter();
			this.RestoreLocationBar();


			if (CyteNo.Properties.Settings.Default.Hidden == false)
			{
				// Set before the checkbox changes so its handler can tell the change is
				// programmatic.
				showHiddenFilesCheckBoxProgramaticallyChanged = true;
				CyteNo.Properties.Settings.Default.Hidden = this.showHiddenFilesCheckBox.Checked = true;
			}

			Commns.ItemsC.RebuildItemList(false, false, false, true);

			Handlers.SelectAll(false);
			if (Commns.ItemsC.ActiveItems.Count > 0)
				Commns.ItemsC.Rendered[0].Focus();
		}

		protected override void WndProc(ref Message m)
		{
			// Device, clipboard-viewer and shell notify (WM_SHNOTIFY) messages are handled here and
			// never reach base.WndProc.
			if (m.Msg == WM_DEVICECHANGE || m.Msg == WM_SHNOTIFY || m.Msg == WM_DRAWCLIPBOARD || m.Msg == WM_CHANGECBCHAIN)
			{
				if (this.InvokeRequired)
					this.Invoke(new WndProcDelegate(WndProc), new object[] { m });
				else
				{
					if (m.Msg == WM_DEVICECHANGE && m.Msg != WM_SHNOTIFY && Commns.ItemsC != null)
						switch (m.WParam.ToInt32())
						{
							// Raises DevicesChanged only when the 32-bit value at byte offset 4 of
							// the LParam structure is 2.
							case 0x8000:
								int nEventType = Marshal.ReadInt32(m.LParam, 4);
								if (nEventType == 2)
								{
									DevicesChanged(null, new ArchiveEventArgs(false));
								}
								break;
							case 0x8004:
								DevicesChanged(this, new ArchiveEventArgs(true));
								break;
						}

					if (m.Msg == WM_SHNOTIFY)
						DevicesChanged(this, null);



					if (m.Msg == WM_DRAWCLIPBOARD)
					{
						RestartClipboardTimer();
						// Clipboard-viewer chain: every WM_DRAWCLIPBOARD is passed on to the next
						// viewer.
						SendMessage(nextClipboardViewer, m.Msg, m.WParam, m.LParam);
					}
					else if (m.Msg == WM_CHANGECBCHAIN)
					{
						// When the window leaving the chain is our next viewer, its successor in
						// LParam takes its place. Otherwise the notice is forwarded.
						if (m.WParam == nextClipboardViewer)
							nextClipboardViewer = m.LParam;
						else
							SendMessage(nextClipboardViewer, m.Msg, m.WParam, m.LParam);
					}
				}
				return;
			}

			base.WndProc(ref m);
			return;
		}

		/// <summary>
		/// Debounces clipboard notices by restarting the timer on the UI thread. Nothing happens
		/// until the item container exists and ClipboardChanged has a subscriber.
		/// </summary>
		private void RestartClipboardTimer()
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new MethodInvoker(() => { this.RestartClipboardTimer(); }));
				return;
			}
			if (Commns.ItemsC != null && ClipboardChanged != null)
			{
				clipboardTimer.Stop();
				clipboardTimer.Start();
			}
		}

		private void ClipboardTimerTick(object sender, EventArgs e)
		{
			clipboardTimer.Stop();
			ClipboardChanged(this, null);
		}
		/// <summary>
		/// Clears every item's clip icon under AllItemsLock and sets StopUpdate until the end, then
		/// rebuilds the paste button from the clipboard's file list and drop-effect byte.
		/// </summary>
		private void ReadClipboard(object sender, EventArgs e)
		{
			if (Commns.ItemsC == null)
				return;
			Commns.ItemsC.StopUpdate = true;
			lock (Commns.ItemsC.AllItemsLock) foreach (var i in Commns.ItemsC.AllItems)
					i.ClipIcon = ClipIconKind.Null;

			// GetDataObject may throw while another process holds the clipboard, so a failure
			// counts as an empty clipboard.
			IDataObject dataObject;
			try
			{
				dataObject = Clipboard.GetDataObject();
			}
			catch
			{
				dataObject = null;
			}
			if (dataObject != null)
				if (dataObject.GetDataPresent(DataFormats.FileDrop))
					try
					{
						var fileList = (string[])dataObject.GetData(DataFormats.FileDrop);
						var dropEffect = (MemoryStream)dataObject.GetData(StringLookup.GetString(1874), true);
						// With a file list but no drop-effect stream, nothing is offered to paste
						// and ClipboardCut is not changed.
						if (dropEffect != null)
						{
							int moveEffect = dropEffect.ReadByte();
							// ClipboardCut is true only for byte 2. Both 2 and 5 offer a paste, so
							// byte 5 with three files gives an enabled button with a count of 3
							// and ClipboardCut false.
							Commns.ItemsC.ClipboardCut = moveEffect == 2;
							if (moveEffect == 2 || moveEffect == 5)
								if (fileList != null)
									if (fileList.Count() > 0)
									{
										Commns.ItemsC.ClipboardItems = fileList.ToList();
										Commns.ItemsC.ResetUpdate();
										pasteButton.Enabled = true;
										pasteButton.Text = UiStrings.Paste + StringLookup.GetString(1532) + Commns.ItemsC.ClipboardItems.Count + StringLookup.GetString(1537);
										pasteButton.ToolTipText = Commns.PasteToolTip(CurrentCollection.Name);
									}
									else
									{
										ClearPasteState();
									}
								else
								{
									ClearPasteState();
								}
							else
							{
								ClearPasteState();
							}
						}
						else
						{
							ClearPasteState();
						}
					}
					catch
					{
						ClearPasteState();
					}
				else
				{
					ClearPasteState();
				}
			else
			{
				ClearPasteState();
			}

			Commns.ItemsC.StopUpdate = false;
		}

		/// <summary>
		/// Empties ClipboardItems and resets the paste button to its plain, disabled state.
		/// </summary>
		private void ClearPasteState()
		{
			Commns.ItemsC.ClipboardItems.Clear();
			pasteButton.ToolTipText = pasteButton.Text = UiStrings.Paste;
			pasteButton.Enabled = false;
		}

		/// <summary>
		/// Restarts drivesRefreshTimer so that many device messages lead to one RefreshDisks call.
		/// </summary>
		private void OnDevicesChanged(object sender, ArchiveEventArgs e)
		{
			drivesRefreshTimer.Stop();
			drivesRefreshTimer.Start();
		}

		private void DrivesRefreshTick(object sender, EventArgs e)
		{
			drivesRefreshTimer.Stop();
			RefreshDisks(true);
		}

		/// <summary>
		/// In each Normal history entry, drops directories that no longer exist. An entry left with
		/// no directories and no tags is deleted, and a tab left with no history is closed.
		/// </summary>
		internal void CleanInvalidHistory()
		{
			tvFolders.SuspendLayout();

			HashSet<TabDescriptor> changedParents = new HashSet<TabDescriptor>();
			bool resetCurrent = false;

			for (int z = Tabs.Count() - 1; z >= 0; z--)
			{
				var tabl = Tabs[z];

				for (int x = tabl.History.Count() - 1; x >= 0; x--)
				{
					var cdl = tabl.History[x];
					if (cdl.Type == CollectionType.Normal)
					{
						for (int f = cdl.Collection.Count - 1; f >= 0; f--)
						{
							var dl = cdl.Collection[f];
							if (!Directory.Exists(dl.Directory))
								cdl.Collection.RemoveAt(f);
						}

						if (cdl.Collection.Count == 0)
						{
							if (cdl.Tags.Count == 0)
							{
								if (x <= tabl.History.Count - 1 && tabl.History.Count > 1)
								{
									tabl.UpdateParentNode();
									changedParents.Add(tabl);
									if (tabl == SelectedTab)
										resetCurrent = true;

								}

								// Runs whatever the tab's history count is. Only a tab with more
								// than one entry is recorded as changed.
								tabl.History.RemoveAt(x);
							}
						}
					}
				}



				if (tabl.History.Count == 0)
					RemoveTab(Tabs[z]);
				else if (SelectedTab == tabl)
					NewCurrentCollection(SelectedTab.CurrentHistory, true, false, false);
			}


			// Ungroups enough tabs to bring ungrouped tabs up to the threshold. Example: threshold
			// 8, 10 tabs and 4 grouped gives count 8 - 10 + 4 = 2.
			if ((TabsMRU.Count() - GroupedTabs.Count()) < CyteNo.Properties.Settings.Default.GroupTabsThreshold)
			{
				if (GroupedTabs.Count > 0)
				{
					int count = CyteNo.Properties.Settings.Default.GroupTabsThreshold - TabsMRU.Count() + GroupedTabs.Count();
					if ((GroupedTabs.Count) < count)
						count = GroupedTabs.Count;

					var len = tabbedHistoryTreeNode.Nodes.Count;
					foreach (var tabb in GroupedTabs.Take(count))
					{
						tabb.isGrouped = false;
						OldHistoryTreeNode.Nodes.Remove(tabb.TreeNode);
						// Every node is inserted at the original node count, so each one lands
						// before the one ungrouped just before it.
						tabbedHistoryTreeNode.Nodes.Insert(len, tabb.TreeNode);
					}
				}
			}

			if (changedParents.Count > 0)
			{
				try
				{
					// Exceptions from the redundancy cleanup and text disambiguation are
					// swallowed.
					clearRedundantHistoryTabs(SelectedTab);

					foreach (var tabp in changedParents)
						if (Tabs.IndexOf(tabp) > -1)
							clearRedundantHistoryTabs(tabp);

					DisambiguateHistoryNodeTexts();
				}
				catch { }
				if (resetCurrent == true)
					UpdateBackForwardButtons();
			}

			tvFolders.ResumeLayout(true);
		}
		private void HandleDragEnter(object sender, DragEventArgs e)
		{
			if (CurrentCollection.Type == CollectionType.Normal)
				if (CurrentCollection.Collection.Count > 0)
					folderDrop.AskShow();

			// Only a pointer below the last tile row starts the drop handling. Example: ItemHeight
			// 20, ItemSpacing 4 and 5 tiles give a limit of 96 pixels; anything higher sets the
			// preferred effect to None.
			int mousePos = mainContainer.Panel2.PointToClient(new Point(e.X, e.Y)).Y;
			int rowHeight = Commns.ItemHeight + Commns.ItemSpacing;

			if (mousePos > rowHeight * (Commns.ItemsC.Rendered.Count(o => o is ItemTile) - 1))
			{
				Handlers.HandleDragEnter(sender, e, CurrentCollection.DefaultPath);
			}
			else
				Commns.ItemsC.preferedDragDropEffect = DragDropEffects.None;
		}

		private void HandleDragOver(object sender, DragEventArgs e)
		{
			Handlers.HandleDragOver(sender, ref e);
		}

		internal void HandleDragDrop(object sender, DragEventArgs e)
		{
			Commns.ItemsC.Dragging = null;
			Commns.MW.folderDrop.Hide();
			if (CurrentCollection.Type == CollectionType.Normal)
				if (CurrentCollection.Collection.Count > 0)
				{
					// A right-button drag shows dragMenu at the drop point with the files and
					// destination, and the move or copy is left to it.
					if (Commns.ItemsC.DragButton == MouseButtons.Right)
					{

						dragMenu.FilesToDrag = (string[])e.Data.GetData(DataFormats.FileDrop);
						dragMenu.Destination = CurrentCollection.DefaultPath;
						dragMenu.Show(this, this.PointToClient(new Point(e.X, e.Y)));
						return;
					}
					else
						Handlers.MoveItems(e.Effect == DragDropEffects.Move, CurrentCollection.DefaultPath, (string[])e.Data.GetData(DataFormats.FileDrop), false);
				}
		}

		private void HideFolderDrop(object sender, EventArgs e)
		{
			folderDrop.AskHide();
		}

		internal void UpdateTitle()
		{
			this.Text = CurrentCollection.ToString();
		}

		/// <summary>
		/// Must be called on a thread with a synchronization context, because OnNodesLoaded is
		/// scheduled back onto it. LoadTagsAtStart runs in the background first.
		/// </summary>
		internal void LoadHistoryAsync()
		{
			var scheduler = TaskScheduler.FromCurrentSynchronizationContext();
			Task.Factory.StartNew(LoadTagsAtStart)
				.ContinueWith(
					(task) =>
					{
						if (task.IsFaulted)
						{
							// Rethrowing makes this continuation fault. BuildTagNodesAfterLoad still runs,
							// since the continuation has no options limiting when it runs.
							throw task.Exception;
						}
						else if (task.IsCanceled)
						{
							// A canceled load is turned into a fault the same way.
							throw new Exception();
						}
					}
				)
				.ContinueWith<HistoryTreeNode[]>(BuildTagNodesAfterLoad)
				.ContinueWith(OnNodesLoaded, scheduler);
		}
	}
}
