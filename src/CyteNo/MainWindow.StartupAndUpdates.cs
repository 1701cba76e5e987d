/*
 * Sets up the main window at startup and checks for program updates. InitializeMainWindow runs as
 * an event handler. It prepares the shared drawing attributes and the item list, then builds the
 * sidebar tree nodes and fills them from saved settings and previously open tabs. It then
 * registers for shell media notifications and calls LoadHistoryAsync. Finally it starts background
 * tasks, which include CheckForUpdates when more than 60 days have passed since the last check.
 * CheckForUpdates reads a version table from the update server and posts a notification whose
 * button runs DownloadUpdate. The two methods share the downloadPath field. GetLibraryCollections
 * supplies the sidebar collections used on the first start.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Data.SqlServerCe;
using System.Data;
using System.Threading.Tasks;
using Microsoft.WindowsAPICodePack.Shell;
using System.Reflection;
using System.Diagnostics;
using System.Xml.Linq;
using Microsoft.WindowsAPICodePack.Dialogs;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Json;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Net;
using System.Diagnostics.CodeAnalysis;
using System.Management;
using System.Drawing.Imaging;
using System.Linq;
using System.ComponentModel;
using App;

namespace CyteNo
{
    public sealed partial class MainWindow : Form
    {
        //Startup
		
		private void InitializeMainWindow(object sender, EventArgs e)
		{
			previousWindowState = WindowState;
			// Applying the "explorer" theme through the Windows theme API gives the folder tree
			// the Explorer visual style.
			SetWindowTheme(tvFolders.Handle, "explorer", null);
			Commns.imgAttributesNormal = new ImageAttributes();
			// An identity colour matrix, so bitmaps drawn with imgAttributesNormal keep their
			// original colours and opacity.
			ColorMatrix matrixNormal = new ColorMatrix(new[]
				{
					new[] {1F, 0, 0, 0, 0},
					new[] {0, 1F, 0, 0, 0},
					new[] {0, 0, 1F, 0, 0},
					new[] {0F, 0, 0, 1F, 0},
					new[] {0F, 0, 0, 0, 1F}
				});
			Commns.imgAttributesNormal.SetColorMatrix(matrixNormal, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);

			Commns.imgAttributesTransparent = new ImageAttributes();
			// The fourth row scales alpha by 0.5, so a pixel with alpha 255 is drawn at about half
			// opacity while its colour stays the same.
			ColorMatrix matrixTransparent = new ColorMatrix(new[]
				{
					new[] { 1F, 0, 0, 0, 0},
					new[] {0, 1F, 0, 0, 0},
					new[] {0, 0, 1F, 0, 0},
					new[] {0F, 0, 0, 0.5F, 0},
					new[] {0F, 0, 0, 0, 1F}
				});
			Commns.imgAttributesTransparent.SetColorMatrix(matrixTransparent, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);

			// The item list wraps the tile flow panel and must exist before the import dialog or
			// StopUpdate use Commns.ItemsC.
			Commns.ItemsC = new ItemListView(itemTilesFlowLayoutPanel);

			// The modal WaitingForm is shown only while OldBookmarksImported is false and at least
			// one of the listed files exists in the roaming profile folder. Both spellings of the
			// bookmarks file are checked.
			if (!Properties.Settings.Default.OldBookmarksImported)
				if (File.Exists(Path.Combine(Commns.RoamingProfilePath, "bookmarks.bin")) || File.Exists(Path.Combine(Commns.RoamingProfilePath, "Bookmarks.bin")) || File.Exists(Path.Combine(Commns.RoamingProfilePath, "pinned.bin")))
					using (var f = new WaitingForm()) f.ShowDialog();
			
			Commns.ItemsC.StopUpdate = true;

			// Replaces a missing setting with an empty list, so later code can read it without a
			// null check.
			if (Properties.Settings.Default.NodeCollectionsRestricted == null) Properties.Settings.Default.NodeCollectionsRestricted = new List<string>();

			// Layout stays suspended while nodes are created and added, and ResumeLayout below
			// releases it.
			tvFolders.SuspendLayout();

			deskTreeNode = new HistoryTreeNode();
			archiveTreeNode = new HistoryTreeNode();
			bookmarksTreeNode = new HistoryTreeNode();
			recycleTreeNode = new HistoryTreeNode();
			disksTreeNode = new HistoryTreeNode();
			pinnedTreeNode = new HistoryTreeNode();
			tabbedHistoryTreeNode = new HistoryTreeNode();
			OldHistoryTreeNode = new HistoryTreeNode();
			contextualFoldersTreeNode = new HistoryTreeNode();
			tagsTreeNode = new HistoryTreeNode();

			deskTreeNode.ContextMenuStrip = cmsTvFolder;
			deskTreeNode.ToolTipText = UiStrings.DeskTooltip;
			deskTreeNode.Type = FolderNodeKind.DefaultEditableNode;
			// The selected and normal image indexes are set to the same value, so the icon does
			// not change when the node is selected.
			deskTreeNode.SelectedImageIndex = deskTreeNode.ImageIndex = 8;
			UpdateDeskNode();

			archiveTreeNode.ContextMenuStrip = cmsTvFolder;
			archiveTreeNode.SelectedImageIndex = archiveTreeNode.ImageIndex = 2;
			archiveTreeNode.ToolTipText = UiStrings.ArchiveNodeTooltip;
			archiveTreeNode.Type = FolderNodeKind.DefaultEditableNode;
			UpdateArchiveNode();

			bookmarksTreeNode.SelectedImageIndex = bookmarksTreeNode.ImageIndex = 7;
			bookmarksTreeNode.Text = bookmarksCollection.Name.ToUpper();
			bookmarksTreeNode.Collection = bookmarksCollection;
			bookmarksTreeNode.ToolTipText = UiStrings.BookmarksTooltip;
			bookmarksTreeNode.Type = FolderNodeKind.DefaultFixedNode;

			recycleTreeNode.SelectedImageIndex = recycleTreeNode.ImageIndex = 4;
			recycleTreeNode.ContextMenuStrip = cmsTvFolder;
			recycleTreeNode.Text = recycleCollection.Name.ToUpper();
			recycleTreeNode.ToolTipText = UiStrings.RecycleTooltip;
			recycleTreeNode.Type = FolderNodeKind.DefaultFixedNode;
			recycleTreeNode.Collection = recycleCollection;
			recycleTreeNode.Type = FolderNodeKind.DefaultFixedNode;

			disksTreeNode.ContextMenuStrip = browseNetworkContextMenuStrip;
			disksTreeNode.SelectedImageIndex = disksTreeNode.ImageIndex = 1;
			disksTreeNode.ToolTipText = UiStrings.DisksTooltip;
			disksTreeNode.Text = UiStrings.Disks.ToUpper();
			disksTreeNode.Type = FolderNodeKind.Container;

			frequentTreeNode.SelectedImageIndex = frequentTreeNode.ImageIndex = 5;
			frequentTreeNode.Text = UiStrings.Frequent.ToUpper();
			frequentTreeNode.ToolTipText = UiStrings.RecentTooltip;
			frequentTreeNode.Collection = frequentCollection;
			frequentTreeNode.Type = FolderNodeKind.DefaultFixedNode;

			recentTreeNode.SelectedImageIndex = recentTreeNode.ImageIndex = 3;
			recentTreeNode.Text = UiStrings.Recent.ToUpper();
			recentTreeNode.ToolTipText = UiStrings.FrequentTooltip;
			recentTreeNode.Collection = recentCollection;

			pinnedTreeNode.ContextMenuStrip = pinnedContextMenuStrip;
			pinnedTreeNode.Text = UiStrings.Pinned.ToUpper();
			pinnedTreeNode.Type = FolderNodeKind.Container;
			pinnedTreeNode.SelectedImageIndex = pinnedTreeNode.ImageIndex = 17;

			tabbedHistoryTreeNode.Text = UiStrings.History.ToUpper();
			tabbedHistoryTreeNode.Type = FolderNodeKind.Container;
			tabbedHistoryTreeNode.SelectedImageIndex = tabbedHistoryTreeNode.ImageIndex = 16;
			
			OldHistoryTreeNode.Text = UiStrings.Old;
			OldHistoryTreeNode.Type = FolderNodeKind.Container;
			OldHistoryTreeNode.SelectedImageIndex = OldHistoryTreeNode.ImageIndex = 19;

			contextualFoldersTreeNode.SelectedImageIndex = contextualFoldersTreeNode.ImageIndex = 18;
			contextualFoldersTreeNode.Text = UiStrings.ContextualFolders.ToUpper();
			contextualFoldersTreeNode.ToolTipText = UiStrings.ContextualTabsTooltip;
			contextualFoldersTreeNode.Type = FolderNodeKind.Container;

			tagsTreeNode.ContextMenuStrip = tagsContextMenuStrip;
			tagsTreeNode.SelectedImageIndex = tagsTreeNode.ImageIndex = 21;
			tagsTreeNode.Text = UiStrings.Tags.ToUpper();
			tagsTreeNode.Type = FolderNodeKind.Container;

			// The order of this list is the top-to-bottom order of the root nodes in the tree.
			List<TreeNode> nodeCollection = new List<TreeNode>
				{
					deskTreeNode,
					archiveTreeNode,
					bookmarksTreeNode,
					recentTreeNode,
					frequentTreeNode,
					recycleTreeNode,
					pinnedTreeNode,
					tabbedHistoryTreeNode,
					contextualFoldersTreeNode,
					tagsTreeNode,
					disksTreeNode
				};
			
			// With statistics recording off, the recent and frequent nodes are never added to the
			// tree.
			if (!Properties.Settings.Default.RecordStatistics)
			{
				nodeCollection.Remove(recentTreeNode);
				nodeCollection.Remove(frequentTreeNode);
			}
			
			// A missing list becomes empty. Otherwise descriptors that fail IsCollectionUsable are
			// dropped, and the filtered list is written back to settings.
			if (Properties.Settings.Default.NodeCollectionsRoaming == null)
				Properties.Settings.Default.NodeCollectionsRoaming = new List<CollectionDescriptor>();
			else
				Properties.Settings.Default.NodeCollectionsRoaming = Properties.Settings.Default.NodeCollectionsRoaming.Where(IsCollectionUsable).ToList();

			// StartNumber is zero only on the first start. Incrementing it makes the library
			// collections get added to SidebarNodes just once.
			if (Properties.Settings.Default.StartNumber == 0)
			{
				Commns.ItemsC.SidebarNodes.AddRange(GetLibraryCollections());
				Properties.Settings.Default.StartNumber++;
			}
			
			// Pinned children are built from the already filtered roaming descriptors.
			pinnedTreeNode.Nodes.AddRange(Properties.Settings.Default.NodeCollectionsRoaming.Select(BuildHistoryNode).ToArray());
			
			tvFolders.Nodes.AddRange(nodeCollection.ToArray());
			InitializeLayout();
			
			// A notifyid of zero means there is no registration yet. The window then asks to
			// receive media insert and remove events as WM_SHNOTIFY messages.
			if (notifyid == 0)
			{
				var pidl = new ShellNotifyEntry { pIdl = IntPtr.Zero, Recursively = true };
				notifyid = SHChangeNotifyRegister(Handle, ShellPathFormat.Type, ShellChangeEvents.SHCNE_MEDIAINSERTED | ShellChangeEvents.SHCNE_MEDIAREMOVED, WM_SHNOTIFY, 1, ref pidl);
			}

			LayoutItems(false);

			// TabsMRU keeps the saved order, and Tabs is a separate list copied from it. Ungrouped
			// tabs go directly under History, and grouped tabs go under the Old node. The Old node
			// is attached only when it has children.
			if (Properties.Settings.Default.LastTabs != null && Properties.Settings.Default.LastTabs.Count > 0)
			{
				TabsMRU = new LinkedList<TabDescriptor>(Properties.Settings.Default.LastTabs);

				Tabs = new List<TabDescriptor>(TabsMRU);
				tabbedHistoryTreeNode.Nodes.AddRange(TabsMRU.Where(IsUngrouped).Select(CreateUngroupedTabNode).ToArray());
				
				OldHistoryTreeNode.Nodes.AddRange(TabsMRU.Where(IsGrouped).Select(BuildTabNode).ToArray());

				if (OldHistoryTreeNode.Nodes.Count > 0) tabbedHistoryTreeNode.Nodes.Add(OldHistoryTreeNode);

				// After a gap of more than a minute since settings were saved, each tab's
				// LastAccess is shifted to keep its age. For example, a tab accessed 15 minutes
				// before the save becomes now minus 15 minutes. Tabs accessed at or after the save
				// time become now.
				if ((DateTime.Now - Properties.Settings.Default.PropertiesSavedTime).TotalMinutes > 1)
					foreach (var tabDescriptor in TabsMRU)
						if (tabDescriptor.LastAccess < Properties.Settings.Default.PropertiesSavedTime)
							tabDescriptor.LastAccess = DateTime.Now.AddMilliseconds(-(Properties.Settings.Default.PropertiesSavedTime - tabDescriptor.LastAccess).TotalMilliseconds);
						else
							tabDescriptor.LastAccess = DateTime.Now;
			}
			else
				Properties.Settings.Default.LastTabs = new List<TabDescriptor>();

			// Expanding a node can scroll the tree, so the top node is remembered and restored
			// after each expansion.
			var topNode = tvFolders.TopNode;

			if (Properties.Settings.Default.PinnedExpanded)
			{
				pinnedTreeNode.Expand();
				tvFolders.TopNode = topNode;
			}
			else pinnedTreeNode.Collapse();

			if (Properties.Settings.Default.HistoryExpanded)
			{
				tabbedHistoryTreeNode.Expand();
				tvFolders.TopNode = topNode;
			}
			else tabbedHistoryTreeNode.Collapse();
			
			tvFolders.ResumeLayout();

			// Next(11) returns 0 to 10. Only 10 passes the greater-than-9 test, so the notice
			// appears on about one start in eleven until the donate button has been clicked.
			var rand = new Random();
			double randomOutcome = rand.Next(11);

			if (!Properties.Settings.Default.DonateClicked && randomOutcome > 9)
			{
				Properties.Settings.Default.WelcomeShown = true;
				var n = new NotificationItem
				{
					Icon = Icon, 
					Text = "Hi,\n\nI hope you are enjoying using Desk &amp; Archive... if you wish to show your appreciation, click below. Every little thing helps!\n\n Thanks,\nAlex Morgan",
					ButtonDelegate = OpenDonationPage,
					ButtonText = "Show appreciation"
				};
				notifyBox.AddMessage(n);
			}
			
			// LoadHistoryAsync is called on the UI thread. The three tasks below run on the thread
			// pool.
			LoadHistoryAsync();
			
			Task.Factory.StartNew(EnsureArchiveValid);
			Task.Factory.StartNew(CheckTagEvents);
			
			Task.Factory.StartNew(PurgeOldStatistics);
			
			// The update check only starts when more than 60 days have passed since
			// LastUpdateCheck.
			if ((DateTime.Today - Properties.Settings.Default.LastUpdateCheck).TotalDays > 60)
				Task.Factory.StartNew(CheckForUpdates);
				
		}

			



		#region Updates
		/// <summary>
		/// Runs on a background thread. The schema is loaded first so that the version data is read
		/// with typed columns. If either download or the parse fails, the method returns before
		/// LastUpdateCheck is updated, so the next start tries again. Any later exception is
		/// swallowed by the outer catch and also skips the timestamp.
		/// </summary>
		private void CheckForUpdates()
		{
			try
			{
				string url;
				var schemaDT = new DataTable();
				url = Properties.Settings.Default.UpdateServer + "latest.info";
				using (var wb = new WebClient())
				{
					try
					{
						using (var ms = new MemoryStream(wb.DownloadData(new Uri(Properties.Settings.Default.UpdateServer + "versionsSchema.xsd"))))
							schemaDT.ReadXmlSchema(ms);
					
						using (var ms = new MemoryStream(wb.DownloadData(url)))
							schemaDT.ReadXml(ms);

					}
					catch {return;}
				}
				// The table's columns are used by position: 0 holds the major version, 1 the
				// minor, 2 the build, and 4 the download address.
				var currentVersion = Assembly.GetExecutingAssembly().GetName().Version;

				var latestRows = schemaDT.Select("Type = 'Latest'");
				DataTable dt = schemaDT;
				// Beta rows must match the running major and minor version, and a beta with a
				// higher build wins over a Latest row. For example, running 3.2 build 10 with a
				// 3.2 build 12 beta gives the minor-version notice.
				var latestBetaRows = dt.Select("Type = 'LatestBeta' AND Platform = " + currentVersion.Major + " AND PlatformMinor = " + currentVersion.Minor);
				if (latestBetaRows.Length > 0 && ((short)latestBetaRows[0][2] > currentVersion.Build))
				{
					downloadPath = (string)latestBetaRows[0][4];
					var n = new NotificationItem
					{
						Icon = Icon,
						Text = UiStrings.MinorVersionAvailable,
						ButtonText = UiStrings.Download,
						ButtonDelegate = DownloadUpdate
					};
					notifyBox.AddMessage(n);
				}
				else if (latestRows.Length > 0)
				{
					var latestRowsFirst = latestRows[0];
					// Only major and minor are compared, and the build is ignored. For example,
					// when running 3.2, a Latest row of 3.1 or 3.2 is skipped while 4.0 or 3.3 is
					// offered.
					if
					(
						((short)latestRowsFirst[0] > currentVersion.Major) ||
						(
							(short)latestRowsFirst[0] == currentVersion.Major
							&&
							(short)latestRowsFirst[1] > currentVersion.Minor
						)
					)
					{
						// The release is compared with the last one announced, so each major or
						// minor release is shown once. A beta notice keeps no such record and can
						// repeat on every check.
						if 
						(
							((short)latestRowsFirst[0] > Properties.Settings.Default.LastUpdateShownMajor) ||
							(
								(short)latestRowsFirst[0] == Properties.Settings.Default.LastUpdateShownMajor 
								&&
								(short)latestRowsFirst[1] > Properties.Settings.Default.LastUpdateShownMinor
							)
						)
						{
							downloadPath = (string)latestRowsFirst[4];
							var n = new NotificationItem
							{	
								Icon = Icon,
								Text = UiStrings.MajorVersionAvailable,
								ButtonText = UiStrings.Download,
								ButtonDelegate = DownloadUpdate
							};
							notifyBox.AddMessage(n);
							Properties.Settings.Default.LastUpdateShownMajor = (short)latestRowsFirst[0];
							Properties.Settings.Default.LastUpdateShownMinor = (short)latestRowsFirst[1];
						}
					}
				}
				// Reached only after both downloads succeed. Restarting the save timer gets the
				// new check date and any shown version persisted.
				Properties.Settings.Default.LastUpdateCheck = DateTime.Today;
				Commns.RestartPropertiesSaveTimer();
				schemaDT.Dispose();
			}
			catch
			{
			}
		}
		
		/// <summary>
		/// Uses downloadPath from the most recent CheckForUpdates. The file name is the text after
		/// the last '/'. For example, an address ending in "/setup.exe" saves setup.exe into
		/// Desk.DefaultPath. The catch handles only errors raised while starting the download.
		/// Failures during the transfer reach OnUpdateDownloadCompleted instead.
		/// </summary>
		private void DownloadUpdate()
		{
			using (var wb = new WebClient())
			{
				wb.DownloadFileCompleted += OnUpdateDownloadCompleted;
				try
				{
					wb.DownloadFileAsync(new Uri(downloadPath), Path.Combine(Desk.DefaultPath, downloadPath.Split('/').Last()));
				}
				catch (Exception ex)
				{
					var n = new NotificationItem
					{
						Icon = SystemIcons.Error,
						Text = UiStrings.DownloadFailed + ": " + ex.Message
					};
					notifyBox.AddMessage(n);
				}
			}
		}
		
		/// <summary>
		/// A cancelled download produces no message. Otherwise the notification reports success, or
		/// shows the error message.
		/// </summary>
		private void OnUpdateDownloadCompleted(object sender, AsyncCompletedEventArgs e)
		{
			if (!e.Cancelled)
				if (e.Error == null)
				{
					var n = new NotificationItem
					{
						Icon = SystemIcons.Information,
						Text = string.Format(UiStrings.DownloadCompleted, Desk.Name)
					};
					notifyBox.AddMessage(n);
				}
				else
				{
					var n = new NotificationItem
					{
						Icon = SystemIcons.Error,
						Text = UiStrings.DownloadFailed + ": " + e.Error.Message
					};
					notifyBox.AddMessage(n);
				}
		}
		
		/// <summary>
		/// Opens the page with the shell's default handler, then records DonateClicked so the
		/// random startup notice stops. Saving is scheduled through the settings timer.
		/// </summary>
		private void OpenDonationPage()
		{
			Process.Start("https://www.paypal.com/cgi-bin/webscr?cmd=_s-xclick&hosted_button_id=YOUR_BUTTON_ID");
			Properties.Settings.Default.DonateClicked = true;
			Commns.RestartPropertiesSaveTimer();
		}
		#endregion Updates	
		
		
		#region Collections
		/// <summary>
		/// On Windows 6.1 and later, each shell library in the libraries folder becomes a
		/// collection named after the library. Each of its folders becomes an entry that includes
		/// subdirectories, and the library's default save folder is used as the default path. A
		/// library that fails to load is skipped by the inner catch.
		/// </summary>
		private List<CollectionDescriptor> GetLibraryCollections()
		{
			var returnValue = new List<CollectionDescriptor>();

			CollectionDescriptor defaultCollection;

			// Version 6.0 fails this test, so only 6.1 and newer enumerate libraries.
			if (Environment.OSVersion.Version.Major > 6 || Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor > 0)
			{
				ShellFolder localLibraryFolder = null;
				ShellLibrary sl = null;
				try
				{
					localLibraryFolder = (ShellFolder)ShellObject.FromParsingName(@"::{1206F5F1-0569-412C-8FEC-3204630DFB70}");
					sl = null;
					foreach (var libraryItem in (ShellContainer)localLibraryFolder)
						try
						{
							// A parsing name ending in "\Documents.library-ms" yields "Documents",
							// which is then loaded read-only. A name without a dot makes Substring
							// throw, and that library is skipped.
							var nameParts = libraryItem.ParsingName.Split('\\');
							var libraryName = nameParts.Last();
							var lastDot = libraryName.LastIndexOf('.');
							libraryName = libraryName.Substring(0, lastDot);
							sl = ShellLibrary.Load(libraryName, true);
							
							defaultCollection = new CollectionDescriptor();
							defaultCollection.Collection = new List<DirInfo>();
							defaultCollection.Name = libraryItem.Name;

							foreach (var folder in sl)
								defaultCollection.Collection.Add(new DirInfo { Directory = folder.ParsingName, IncludeDirectories = true });

							defaultCollection.DefaultPath = sl.DefaultSaveFolder;
							returnValue.Add(defaultCollection);
						}
						catch
						{
						}
				}
				catch
				{
				}
				finally
				{
					// Disposes only the library loaded last, together with the libraries folder.
					if (sl != null) sl.Dispose();
					if (localLibraryFolder != null) localLibraryFolder.Dispose();
				}
			}

			// Used when no library was collected, including on older systems. It adds a Personal
			// folder collection sorted by name.
			if (returnValue.Count == 0)
			{
				defaultCollection = new CollectionDescriptor(Environment.GetFolderPath(Environment.SpecialFolder.Personal));
				defaultCollection.SortType = SortTypes.Name;
				returnValue.Add(defaultCollection);
				
				// Major versions above 5 also get a collection for the user profile folder, also
				// sorted by name.
				if (Environment.OSVersion.Version.Major > 5)
				{
					var dirList = new List<DirInfo> { new DirInfo(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), true) };
					defaultCollection = new CollectionDescriptor(dirList, Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), UiStrings.PersonalFolders, false, -1);
					defaultCollection.SortType = SortTypes.Name;
					returnValue.Add(defaultCollection);
				}
			}

			return returnValue;
		}
		#endregion Collections
	}
}
