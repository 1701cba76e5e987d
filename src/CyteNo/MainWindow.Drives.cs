/*
 * Builds and refreshes the drive branch of the folder tree and keeps one file-system watcher per
 * listed drive. RefreshDisks gets the drive list on a pool thread and hands it to UpdateDiskNodes
 * on the UI context. UpdateDiskNodes merges the list into the existing child nodes, keeping the
 * network node last, and starts watchers only for drives that lack one. driveWatchersLocker guards
 * DriveWatchers, which is touched from both UI and pool threads. FindCollectionNode locates or
 * creates the root node for the current collection's first directory. FadeNodeHighlight animates a
 * node's back colour from a worker thread through Invoke.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using System.Threading.Tasks;
using App;

namespace CyteNo {
  public sealed partial class MainWindow {

    /// <summary>
    /// Records network drives whose short root path prefixes the Personal folder, keyed by
    /// lower-case root, then returns only ready drives, ordered by their lower-case names.
    /// </summary>
    List<DriveInfo> LoadDrives () {
      // Every drive is listed once; network drives are filtered here, and readiness is filtered
      // only on return.
      var disks = DriveInfo.GetDrives();
      var NetworkDisks = new Dictionary<string, string>();

      // A network drive is recorded only when the Personal folder path starts with its short root
      // path, compared without case; the map goes from lower-case root to lower-case short root.
      foreach (var disk in disks.Where(_ => _.DriveType == DriveType.Network))
        if (Environment.GetFolderPath(Environment.SpecialFolder.Personal).StartsWith(Commns.ShortWindowsPath(disk.RootDirectory.FullName), StringComparison.OrdinalIgnoreCase))
          NetworkDisks.Add(disk.RootDirectory.FullName.ToLower(), Commns.ShortWindowsPath(disk.RootDirectory.FullName).ToLower());
      // The whole map is replaced under the shared lock, so readers see either the old or the new
      // set, never a half-built one.
      lock (Commns.MyDocumentDrivesLocker)
        Commns.MyDocumentDrives = NetworkDisks;
      return disks.Where(IsDriveReady).OrderBy(disk => disk.Name.ToLower(), StringComparer.Ordinal).ToList();
    }

    private void RefreshDisks (bool expand = false) {
      // The scheduler comes from the calling thread's synchronization context, so this must be
      // called on the UI thread; the continuations then run there and may touch controls.
      var taskScheduler = TaskScheduler.FromCurrentSynchronizationContext();
      Task.Factory.StartNew(() => GetDrives()).
      ContinueWith(disksTask => UpdateDiskNodes(disksTask.Result, expand), taskScheduler);

      Task.Factory.StartNew(() => Commns.GetDeviceNames()).
      ContinueWith(OnFileMenuTaskCompleted, taskScheduler);
    }

    void UpdateDiskNodes (List<DriveInfo> disks, bool expand = false) {
      // True only on the first fill; afterwards the network node is the last child and is left out
      // of every count below.
      bool networkTreeAdded = disksTreeNode.Nodes.Count <= 0;
      var drivesWatcherRequired = new List<string>();
      lock (driveWatchersLocker) {
        // Watchers whose path minus its last character equals the drives collection path are
        // removed and disposed before the merge; the drives node has no collection, and then
        // none is.
        var matching = DriveWatchers.FindAll(path =>
          path.Path.Remove(path.Path.Length - 1) == disksTreeNode.Collection?.DefaultPath
        );
        foreach (var match in matching) {
          DriveWatchers.Remove(match);
          match.Renamed -= HandleWatcherRenamed;
          match.EnableRaisingEvents = false;
          match.Dispose();
        }
      }
      // Trace: nodes C:\, D:\, network and disks C:\, E:\. At i=0 the names match, so only a
      // watcher check runs. At i=1 "e:\" sorts after "d:\", so D is removed and i stays 1. With
      // one counted node left and two disks, E is inserted at 1.
      var i = 0;
      // Merges the sorted drive list into the existing child nodes by name,
      // inserting new drives and removing vanished ones in one pass.
      while (i < disks.Count() || i < disksTreeNode.Nodes.Count - (networkTreeAdded ? 0 : 1)) {
        // Insert when there are more disks than counted nodes and i is past the counted nodes, or
        // when the disk name sorts before the node's path.
        if (disks.Count() > disksTreeNode.Nodes.Count - (networkTreeAdded ? 0 : 1) && i >= disksTreeNode.Nodes.Count - (networkTreeAdded ? 0 : 1) ||
                      disks.Count() > i && string.CompareOrdinal(disks[i].Name.ToLower(), ((HistoryTreeNode)disksTreeNode.Nodes[i]).Collection.DefaultPath.ToLower()) < 0) {
          if (disks[i].IsReady) {
            var tn = new HistoryTreeNode();
            tn.ContextMenuStrip = cmsTvFolder;
            // The image index is chosen by drive type, with a separate branch for CD, removable
            // and network drives and a default for the rest.
            if (disks[i].DriveType == DriveType.CDRom)
              tn.ImageIndex = tn.SelectedImageIndex = 9;
            else if (disks[i].DriveType == DriveType.Removable)
              tn.ImageIndex = tn.SelectedImageIndex = 12;
            else if (disks[i].DriveType == DriveType.Network)
              tn.ImageIndex = tn.SelectedImageIndex = 11;
            else
              tn.ImageIndex = tn.SelectedImageIndex = 1;
            tn.Name = disks[i].Name;
            tn.Collection = new CollectionDescriptor(disks[i].Name);
            tn.Text = tn.Collection.Name;
            disksTreeNode.Nodes.Insert(i, tn);
            // When expanding, each new node loads its folders on a pool thread.
            if (expand) {
              disksTreeNode.ExpandAll();
              Task.Factory.StartNew(() => tn.LoadFolders());
            }
            lock (driveWatchersLocker)
              if (!DriveWatchers.Exists(path =>
                path.Path == disks[i].Name
              )
              )
                drivesWatcherRequired.Add(disks[i].Name);
          }
          else {
            // A drive that is not ready is dropped from the list, and i is stepped back so the
            // same index is checked again.
            disks.RemoveAt(i);
            i--;
          }
        }
        else if (disks.Count() < disksTreeNode.Nodes.Count - (networkTreeAdded ? 0 : 1) && i >= disks.Count() ||
                          disks.Count() > i && string.CompareOrdinal(disks[i].Name.ToLower(), ((HistoryTreeNode)disksTreeNode.Nodes[i]).Collection.DefaultPath.ToLower()) > 0) {
          // The selection is cleared before the node goes, and history entries that no longer
          // resolve are then cleaned out.
          if (tvFolders.SelectedNode == disksTreeNode.Nodes[i])
            tvFolders.SelectedNode = null;
          disksTreeNode.Nodes.RemoveAt(i);
          CleanInvalidHistory();
          i--;
        }
        else {
          lock (driveWatchersLocker)
            if (!DriveWatchers.Exists(path =>
              path.Path == disks[i].Name
            )
            )
              drivesWatcherRequired.Add(disks[i].Name);
        }
        i++;
      }
      // The network node is appended after the merge, so on later calls it stays last.
      if (networkTreeAdded) {
        networkTreeNode = new HistoryTreeNode();
        networkTreeNode.SelectedImageIndex = networkTreeNode.ImageIndex = 10;
        networkTreeNode.ContextMenuStrip = browseNetworkContextMenuStrip;
        networkTreeNode.Text = UiStrings.BrowseNetwork;
        networkTreeNode.Type = FolderNodeKind.Container;
        disksTreeNode.Nodes.Add(networkTreeNode);
      }
      // The selection is restored only on the first load, and only when a collection is open.
      if (!disksLoaded &&
                  CurrentCollection != null
      )
        RefreshTreeSelection();
      disksLoaded = true;
      // Watchers are created on a pool thread; CreateDriveWatchers takes the lock itself.
      if (drivesWatcherRequired.Count > 0)
        Task.Factory.StartNew(() => CreateDriveWatchers(drivesWatcherRequired));
    }

    /// <summary>
    /// Blocks its thread for about sixteen 25 ms steps while the mix of HotTrack over the tree
    /// background fades from 0.8. The calls go through Invoke, so this runs off the UI thread. The
    /// last step sets the selected colour or the plain background.
    /// </summary>
    void FadeNodeHighlight (HistoryTreeNode node) {
      double opacity = 0.8;
      try {
        while (opacity >= 0.05) {
          System.Threading.Thread.Sleep(25);
          opacity -= 0.05;
          this.Invoke(new Action<HistoryTreeNode, Color>(SetNodeBackColor), new object[] { node, Commns.MixColors(SystemColors.HotTrack, (float)opacity, tvFolders.BackColor) });
        }
        this.Invoke(new Action<HistoryTreeNode, Color>(SetNodeBackColor), new object[] { node, tvFolders.SelectedNode == node ? SystemColors.HotTrack : tvFolders.BackColor });
      }
      catch (Exception ex) {
        Commns.ReportException(ex);
      }
    }

    void SetNodeBackColor (HistoryTreeNode treeNode, Color color) {
      treeNode.BackColor = color;
    }

    /// <summary>
    /// A path that fails to watch is skipped without stopping the rest. SynchronizingObject makes
    /// Renamed events arrive on the form's thread.
    /// </summary>
    private void CreateDriveWatchers (List<string> paths) {
      lock (driveWatchersLocker)
        try {
          foreach (var path in paths)
            try {
              var driveWatcher = new FileSystemWatcher();
              driveWatcher.Path = path;
              driveWatcher.IncludeSubdirectories = true;
              driveWatcher.SynchronizingObject = this;
              driveWatcher.Renamed += HandleWatcherRenamed;
              driveWatcher.EnableRaisingEvents = true;

              DriveWatchers.Add(driveWatcher);
            }
            catch {
            }
        }
        catch (Exception ex) {
          Commns.ReportException(ex);
        }
    }
    /// <summary>
    /// Needs a current collection with at least one entry. It first matches the exact root among
    /// drive nodes and the network node's children. It then looks for a network drive whose short
    /// root prefixes the directory. Failing both, it adds a node under the network node. The result
    /// of BuildPathNodes from that root is returned.
    /// </summary>
    HistoryTreeNode FindCollectionNode (out TreeNode rootNode) {
      var diskname = Path.GetPathRoot(CurrentCollection.Collection[0].Directory);
      rootNode = null;

      HistoryTreeNode node;
      foreach (var item in disksTreeNode.Nodes) {
        node = (HistoryTreeNode)item;
        if (node == networkTreeNode) {
          foreach (var child in node.Nodes) {
            var networkChild = (HistoryTreeNode)child;
            if (String.Equals(networkChild.Collection.Collection[0].Directory, diskname, StringComparison.OrdinalIgnoreCase)) {
              rootNode = networkChild;
              break;
            }
          }
          // The network node is last, so once its children are searched the scan ends whether or
          // not one matched.
          break;
        }
        else if (String.Equals(node.Collection.Collection[0].Directory, diskname, StringComparison.OrdinalIgnoreCase)) {
          rootNode = node;
          break;
        }
      }
      if (rootNode == null) {
        foreach (HistoryTreeNode item in disksTreeNode.Nodes) {
          if (item == networkTreeNode) break;
          else if (new DriveInfo(item.Collection.Collection[0].Directory).DriveType == DriveType.Network)
            if (CurrentCollection.Collection[0].Directory.StartsWith(Commns.ShortWindowsPath(item.Collection.Collection[0].Directory), StringComparison.OrdinalIgnoreCase)) {
              rootNode = item;
              break;
            }
        }
        if (rootNode == null) {
          var newNode = new HistoryTreeNode();
          newNode.Collection = new CollectionDescriptor(diskname);
          newNode.Name = diskname;
          newNode.Text = newNode.Collection.Name;
          newNode.SelectedImageIndex = newNode.ImageIndex = 11;
          newNode.ContextMenuStrip = cmsTvFolder;
          // Adding the first share also renames the network node and expands it.
          networkTreeNode.Text = UiStrings.Network;
          networkTreeNode.Nodes.Add(newNode);
          networkTreeNode.ExpandAll();
          rootNode = newNode;
        }
      }
      return BuildPathNodes(rootNode, CurrentCollection.Collection[0].Directory);
    }

    private void UpdateDeskNode () {
      // The desk and archive nodes show the collection name in upper case and are refilled from
      // that collection.
      deskTreeNode.Text = Desk.Name.ToUpper();
      deskTreeNode.Collection = Desk;
      PopulateCollectionNodes(Desk, deskTreeNode);
    }

    private void UpdateArchiveNode () {
      archiveTreeNode.Text = Archive.Name.ToUpper();
      archiveTreeNode.Collection = Archive;
      PopulateCollectionNodes(Archive, archiveTreeNode);
    }
  }
}
