/*
 * Builds the folder tree's collection nodes and manages the launch bar of shortcut buttons.
 * PopulateCollectionNodes splits a joined collection into one child node per directory through
 * CreateSubcollectionNode, and DisambiguateNodeTexts later adds a path-based suffix to the text of
 * like-named single-directory siblings. FindNodeForPath and BuildPathNodes hang intermediate
 * directory nodes under a parent node, down to the current collection's directory.
 * LoadDesktopShortcuts reads the user and all-users desktop folders through a COM object created
 * from a ProgID and returns buttons and pinned nodes, which ApplyLoadedShortcuts installs.
 * AddLaunchbarShortcut and RemoveLaunchbarShortcut move to the UI thread first, then keep
 * Commns.ItemsC.LaunchbarShortcuts and the bar's buttons in step.
 */
using CyteNo.Properties;
using App;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace CyteNo
{
  public sealed partial class MainWindow : Form 
  {
    /// <summary>
    /// Children are built only when the descriptor joins more than one directory. A
    /// single-directory descriptor leaves tn with no children once the clear has run.
    /// </summary>
    private void PopulateCollectionNodes(CollectionDescriptor descriptorToUse, TreeNode tn)
    {
      tn.Nodes.Clear();
      var subcollectionNodes = new List<HistoryTreeNode>();

      if(descriptorToUse.Collection.Count > 1)
      {
        // Each DirInfo becomes its own node and takes tn's sort type. CreateSubcollectionNode
        // casts tn to HistoryTreeNode, so tn must be one.
        subcollectionNodes.AddRange(descriptorToUse.Collection.Select(dirinfo => this.CreateSubcollectionNode(dirinfo, tn)).ToList());

        foreach( HistoryTreeNode n in subcollectionNodes )
        {
          // Ensures that like-named collections are distinguished
          List<HistoryTreeNode> similarCollections = subcollectionNodes.Where(node => node.Collection.Collection.Count == 1 && String.Equals(n.Collection.Name, node.Collection.Name, StringComparison.OrdinalIgnoreCase)).ToList();
          // For example, two single-directory nodes both named Docs, under different parents, each
          // get the name plus a suffix built from their DefaultPath. A name that matches only
          // itself keeps its plain text.
          if(similarCollections.Count() > 1)
          {
            foreach(var c in similarCollections)
            {
              // Text is rebuilt from the name rather than appended to, so each node shows the
              // suffix once, however many passes of the outer loop find it a match.
              c.Text = c.Collection.Name + StringLookup.GetString(1532) + Commns.ExtraFileName( c.Collection.DefaultPath ) + StringLookup.GetString(1537);
            }
          }

        }

        // Nodes are attached only after their texts are settled.
        tn.Nodes.AddRange(subcollectionNodes.ToArray());
      }
    }

    /// <summary>
    /// Re-runs the naming over nodes already under tn. Matches found as j are recorded in found so
    /// they are not scanned again as i. Node i is reset to its plain name when nothing matches, so
    /// the suffix goes away once a duplicate is gone.
    /// </summary>
    void DisambiguateNodeTexts(TreeNode tn)
    {
      try
      {
        List<int> found = new List<int>();
        // When the old-history node is a child, both loops stop one position earlier, so the final
        // child is left out of the comparison.
        int oldHistoryCount = !tn.Nodes.Contains(OldHistoryTreeNode) ? 0 : 1;

        // i stops before the last candidate, which has nothing after it to compare with; it is
        // still reached as j. With three nodes and no old-history node, i runs 0 to 1 and j
        // reaches 2.
        for(int i = 0; i < tn.Nodes.Count - 1 - oldHistoryCount; ++i)
        {
          // A child that is not a HistoryTreeNode throws on the cast, and its text is left
          // unchanged.
          try
          {
            if(((HistoryTreeNode)tn.Nodes[i]).Collection.Collection.Count == 1 && !found.Contains(i))
            {
              var duplicateFound = false;
              for(int j = i + 1; j < tn.Nodes.Count - oldHistoryCount; ++j)
              {
                if(((HistoryTreeNode)tn.Nodes[j]).Collection.Collection.Count == 1)
                {
                  if(string.Equals(((HistoryTreeNode)tn.Nodes[i]).Collection.Name, ((HistoryTreeNode)tn.Nodes[j]).Collection.Name, StringComparison.OrdinalIgnoreCase))
                  {
                    // The same name with the same path is not treated as a duplicate, because a
                    // path suffix could not tell the two apart.
                    if(!string.Equals(((HistoryTreeNode)tn.Nodes[i]).Collection.DefaultPath, ((HistoryTreeNode)tn.Nodes[j]).Collection.DefaultPath, StringComparison.OrdinalIgnoreCase))
                    {
                      tn.Nodes[j].Text = ((HistoryTreeNode)tn.Nodes[j]).Collection.Name + StringLookup.GetString(1532) + Commns.ExtraFileName( ((HistoryTreeNode)tn.Nodes[j]).Collection.DefaultPath ) + StringLookup.GetString(1537);
                      duplicateFound = true;
                      found.Add(j);
                    }
                  }
                }
              }
              if(!duplicateFound)
                tn.Nodes[i].Text = ((HistoryTreeNode)tn.Nodes[i]).Collection.Name;
              else
                tn.Nodes[i].Text = ((HistoryTreeNode)tn.Nodes[i]).Collection.Name + StringLookup.GetString(1532) + Commns.ExtraFileName( ((HistoryTreeNode)tn.Nodes[i]).Collection.DefaultPath ) + StringLookup.GetString(1537);
            }
          } catch {}
        }
        
        // The last child is never an i in the loop, so an empty text there falls back to its
        // collection name.
        if(tn.Nodes.Count > 0)
        {
          if(tn.Nodes[tn.Nodes.Count - 1].Text.Length == 0)
            tn.Nodes[tn.Nodes.Count - 1].Text = ((HistoryTreeNode)tn.Nodes[tn.Nodes.Count - 1]).Collection.Name;
        }
      } catch {}
    }
    
    /// <summary>
    /// Wraps one DirInfo in a new single-directory descriptor named by Commns.DirectoryDisplayName.
    /// The image index depends on whether the DirInfo includes directories.
    /// </summary>
    private HistoryTreeNode CreateSubcollectionNode(DirInfo dirinfo, TreeNode tn)
    {
      var htn = new HistoryTreeNode();
      htn.ContextMenuStrip = this.cmsTvFolder;

      var c = new CollectionDescriptor(new List<DirInfo> { dirinfo }, dirinfo.Directory, Commns.DirectoryDisplayName(dirinfo.Directory), false, -1 );
      c.SortType = ((HistoryTreeNode)tn).Collection.SortType;
      
      htn.Collection = c;
      htn.Text = c.Name;
      // Name holds the full directory path, which FindNodeForPath compares against the current
      // collection's directory.
      htn.ToolTipText =  htn.Name  = dirinfo.Directory;
      htn.Type = FolderNodeKind.Subcollection;
      
      if(!dirinfo.IncludeDirectories)
        htn.ImageIndex = htn.SelectedImageIndex = 15;
      else
        htn.ImageIndex = htn.SelectedImageIndex = 20;

      return htn;
    }
    
    //  Tuple is of form of  collectiontonode, selectednodeindex
    private Tuple<HistoryTreeNode, int> FindNodeForPath(TreeNode parentNode, string path)
    {
      // Returns parentNode with index 0 when it matches the current collection. Returns null when
      // the current collection is joined. Otherwise it builds path nodes only when parentNode is a
      // single directory that includes directories and already has a child named after the current
      // directory.
      TreeNode collectionToUse = null;

      if(MatchesCurrentCollection(parentNode))
      {
        return new Tuple<HistoryTreeNode, int>((HistoryTreeNode)parentNode, 0 );
      }
      
      if(CurrentCollection.Collection.Count > 1)
        return null; // We don't add shallow copies of collection nodes if the current node is a joined collection
      
      if(((HistoryTreeNode)parentNode).Collection.Collection.Count == 1)
      {
        if(parentNode.Nodes.Cast<HistoryTreeNode>().Any(n => n.Name == CurrentCollection.Collection[0].Directory ))
        {
          if(((HistoryTreeNode)parentNode).Collection.Collection[0].IncludeDirectories)
            collectionToUse = parentNode;
        }
      }

      // selectedIndex stays -1 unless one of parentNode's directories equals path exactly. The ==
      // comparison is case-sensitive.
      int selectedIndex = -1;
      if(((HistoryTreeNode)parentNode).Collection.Collection.Exists(c => c.Directory == path))
        selectedIndex = 0;
      
      if(collectionToUse != null)
        return new Tuple<HistoryTreeNode, int>( BuildPathNodes(collectionToUse, CurrentCollection.Collection[0].Directory), selectedIndex );

      return null;
    }
      
    /// <summary>
    /// Walks up from the current directory with DirectoryInfo.Parent, stacking paths until it
    /// reaches collectionToUse's directory (case-insensitive) or a root. For collection C:\A and
    /// current C:\A\B\C the stack is C:\A\B\C, C:\A\B, C:\A.
    /// </summary>
    private HistoryTreeNode BuildPathNodes(TreeNode collectionToUse, string path)
    {
      if(collectionToUse == null)
        return null;
      
      var stackofnodes = new List<string> { CurrentCollection.Collection[0].Directory };
      var nodeToReturn = collectionToUse;

      while(!string.Equals(stackofnodes.Last(), ((HistoryTreeNode)collectionToUse).Collection.Collection[0].Directory, StringComparison.OrdinalIgnoreCase))
      {
        if(new DirectoryInfo(stackofnodes.Last()).Parent == null)
          break;
        
        stackofnodes.Add(new DirectoryInfo(stackofnodes.Last()).Parent.FullName);
      }

      // Starting at Count - 2 skips the top entry, which collectionToUse already represents. In
      // the example, i = 1 adds B and i = 0 adds C.
      for(int i = stackofnodes.Count - 2; i >= 0; --i)
      {
        var nodeToAdd = new HistoryTreeNode();
        nodeToAdd.ContextMenuStrip = this.cmsTvFolder;
        nodeToAdd.Collection = new CollectionDescriptor(stackofnodes[i]);
        
        // Intermediate nodes are greyed. Only the i = 0 node, the current directory, keeps the
        // default colour and is returned.
        if(i > 0)
          nodeToAdd.OriginalForeColor = SystemColors.ControlDark;
        
        nodeToAdd.Text = Path.GetFileName(stackofnodes[i]);
        
        if(i > 0)
          nodeToAdd.SelectedImageIndex = nodeToAdd.ImageIndex = 13;
        else
        {
          nodeToReturn = nodeToAdd;
          // The returned node's image follows the current collection. A single directory without
          // subdirectories gets one image; looking-through gets another and sets the same flag on
          // the new descriptor.
          if(CurrentCollection.Collection.Count == 1 && !CurrentCollection.Collection[0].IncludeDirectories)
          {
            nodeToAdd.ImageIndex = nodeToAdd.SelectedImageIndex = 15;
          }
          else if(CurrentCollection.LookingThrough)
          {
            nodeToAdd.Collection.LookingThrough = true;
            nodeToAdd.ImageIndex = nodeToAdd.SelectedImageIndex = 14;
          }
        }
        
        // Every created node is added directly under collectionToUse as a sibling, not nested
        // inside the previous one.
        collectionToUse.Nodes.Add(nodeToAdd);
      }

      return (HistoryTreeNode)nodeToReturn;
    }

    /// <summary>
    /// Returns buttons for file shortcuts and pinned nodes for folder shortcuts. Targets that fit
    /// neither case are skipped.
    /// </summary>
    private Tuple<SystemImageToolButton[], HistoryTreeNode[]> LoadDesktopShortcuts()
    {
      var launchbarItems = new List<SystemImageToolButton>();
      var pinnedNodes = new List<HistoryTreeNode>();

      try
      {
        // Two lazy enumerations with the same file pattern, user desktop first and then all-users,
        // so buttons keep that order.
        var desktopShortcutLists = new List<IEnumerable<FileInfo>> {
          new DirectoryInfo(this.DesktopPath).EnumerateFiles( StringLookup.GetString(1540) ), 
          new DirectoryInfo(this.DesktopPathAllUsers).EnumerateFiles( StringLookup.GetString(1540) ) };
        
        // This is only an initial capacity; Add grows the lists past it.
        pinnedNodes.Capacity = launchbarItems.Capacity = desktopShortcutLists.Count + 1;
        Type shellType = null;
        object shellObject = null;
        
        try
        {
          // GetTypeFromProgID returns null for an unregistered ProgID, and passing null to
          // CreateInstance raises the ArgumentNullException handled below.
          shellType = Type.GetTypeFromProgID( StringLookup.GetString(1551) );
          shellObject = Activator.CreateInstance( shellType );
        }
        catch(ArgumentNullException)
        {
          MessageBox.Show( UiStrings.WindowsScriptHosting, UiStrings.Error, MessageBoxButtons.OK, MessageBoxIcon.Error );
          Process.Start( StringLookup.GetString(1578) );
          Application.Exit();
        }

        // SelectMany flattens both desktop lists into one sequence, keeping their order.
        var shortcutFiles = desktopShortcutLists.SelectMany( allDirs => AsFileEnumerable(allDirs) );
        
        foreach(var shortcutFile in shortcutFiles)
        {
          // Late-bound reflection calls: a method named by a looked-up string is invoked with the
          // shortcut's full path, and a property of the result gives the target path.
          var RealPathInfo = shellType.InvokeMember( StringLookup.GetString(1685), System.Reflection.BindingFlags.Instance|System.Reflection.BindingFlags.Public|System.Reflection.BindingFlags.InvokeMethod, null, shellObject, new object[] { shortcutFile.FullName } );
          var realPath = (string)RealPathInfo.GetType().InvokeMember( StringLookup.GetString(1714), System.Reflection.BindingFlags.Instance|System.Reflection.BindingFlags.Public|System.Reflection.BindingFlags.GetProperty, null, RealPathInfo, null );
          
          // An empty target, or an existing non-directory file whose path ends with the looked-up
          // suffix, becomes a button built from the shortcut file itself, not from its target.
          if(realPath.Length == 0 || (File.Exists(realPath) && (File.GetAttributes(realPath) & FileAttributes.Directory) != FileAttributes.Directory && realPath.EndsWith( StringLookup.GetString(407), StringComparison.OrdinalIgnoreCase)))
          {
            launchbarItems.Add( this.CreateLaunchbarItem( shortcutFile.FullName ) );
            continue;
          }
          
          if(Directory.Exists(realPath))
          {
            if((File.GetAttributes(realPath) & FileAttributes.Directory) == FileAttributes.Directory)
            {
              // Folders already shown as sidebar nodes are not pinned a second time.
              if(!Commns.ItemsC.SidebarNodes.Exists( c => c.DefaultPath == realPath ))
              {
                bool lockTaken = false;
                try
                {
                  // Passing lockTaken by ref lets the finally block release the lock only if it
                  // was acquired. The restricted-list check and the pinning run under the lock.
                  System.Threading.Monitor.Enter( this.restrictedNodesLocker, ref lockTaken );
                  if(!Settings.Default.NodeCollectionsRestricted.Exists( c => c == realPath ))
                  {
                    var cd = new CollectionDescriptor( realPath );
                    // The node is named after the shortcut file, not the target folder. A shortcut
                    // named Projects gives a node named Projects.
                    cd.Name = Path.GetFileNameWithoutExtension(shortcutFile.FullName);
                    pinnedNodes.Add( this.PinCollection( cd ) );
                  }
                }
                finally
                {
                  if(lockTaken) System.Threading.Monitor.Exit( this.restrictedNodesLocker );
                }
              }
            }
          }
        }
      }
      catch(Exception ex)
      {
        // Any failure ends the scan, and the items gathered so far are still returned.
        Commns.ReportException(ex);
      }
      return new Tuple<SystemImageToolButton[], HistoryTreeNode[]>( launchbarItems.ToArray(), pinnedNodes.ToArray() );
    }
    
    private void ApplyLoadedShortcuts(Tuple<SystemImageToolButton[], HistoryTreeNode[]> collectionAndShortcuts)
    {
      // Existing buttons are disposed before being cleared so their resources are released.
      // Disposing an item takes it out of the bar, so the bar is walked from its end.
      for(int ix = this.launchBar.Items.Count - 1; ix >= 0; --ix)
      {
        this.launchBar.Items[ix].Dispose();
      }

      // The dictionary is emptied after the bar is cleared; buttons loaded here are not entered
      // into it.
      this.launchBar.Items.Clear();
      this.launchBar.Items.AddRange(collectionAndShortcuts.Item1);
      Commns.ItemsC.LaunchbarShortcuts.Clear();

      this.pinnedTreeNode.Nodes.AddRange(collectionAndShortcuts.Item2);
      
      // Appends rather than replaces, so applying the same result twice adds its collections
      // twice.
      Settings.Default.NodeCollectionsRoaming.AddRange(collectionAndShortcuts.Item2.Select(node => GetNodeCollection(node)));
    }

    /// <summary>
    /// Invoke is synchronous, so the method has finished its work on the UI thread before a
    /// background caller continues.
    /// </summary>
    internal void AddLaunchbarShortcut(string path, string target = "")
    {
      if(this.InvokeRequired)
      {
        this.Invoke(new Action<string, string>(AddLaunchbarShortcut), new object[] { path, target });
        return;
      }

      if(!Commns.ItemsC.LaunchbarShortcuts.Any(shortcut => shortcut.Key == path))
      {
        // An empty target means the target is resolved from the shortcut file.
        string resolved = target.Length == 0 ? Commns.GetShortcutTarget(path) : target;

        if(!Commns.ItemsC.LaunchbarShortcuts.Contains(new KeyValuePair<string, string>(path, resolved)))
        {
          // A shortcut that targets this application's own executable gets no button.
          if(!resolved.Equals(Application.ExecutablePath, StringComparison.OrdinalIgnoreCase))
          {
            Commns.ItemsC.LaunchbarShortcuts.Add(path, resolved);
            this.launchBar.Items.Insert(0, this.CreateLaunchbarItem(path));
          }
        }
      }
    }

    /// <summary>
    /// Tag holds the shortcut path, which the click handler, RemoveLaunchbarShortcut and
    /// LastShortcutClick all read back.
    /// </summary>
    private SystemImageToolButton CreateLaunchbarItem(string path)
    {
      var item = new SystemImageToolButton();
      item.Image = ImageResources.RAM;
      // The icon index comes from the system small image list, and its second argument depends on
      // whether the path starts with a looked-up prefix.
      item.SystemImageIndex = Commns.SystemImageListSmall.IconIndex(path, !path.StartsWith(StringLookup.GetString(1445), StringComparison.Ordinal));
      item.DisplayStyle = ToolStripItemDisplayStyle.Image;
      item.Tag = path;
      item.ToolTipText = Path.GetFileNameWithoutExtension(path);
      item.Overflow = ToolStripItemOverflow.AsNeeded;
      item.Click += LaunchbarItemClick;
      return item;
    }

    /// <summary>
    /// Removes the dictionary entry, then every button whose Tag equals path.
    /// </summary>
    internal void RemoveLaunchbarShortcut(string path)
    {
      if(this.InvokeRequired)
      {
        this.Invoke(new Action<string>(RemoveLaunchbarShortcut), new object[] { path });
        return;
      }

      if(Commns.ItemsC.LaunchbarShortcuts.Any(shortcut => shortcut.Key == path))
        Commns.ItemsC.LaunchbarShortcuts.Remove(path);

      // ToList collects the matches first, so the Items collection is not changed while it is
      // being enumerated.
      var itemsToRemove = this.launchBar.Items.Cast<ToolStripItem>().Where(item => (item.Tag as string) == path).ToList();
      foreach(var item in itemsToRemove)
      {
        this.launchBar.Items.Remove(item);
      }
    }

    /// <summary>
    /// Handles right-clicks only. LastShortcut is set to the first item IsItemSelected reports, and
    /// LastShortcutClick reads it later.
    /// </summary>
    private void LaunchBarMouseDown(object sender, MouseEventArgs e)
    {
      if(e.Button != MouseButtons.Right)
        return;

      this.LastShortcut = this.launchBar.Items.Cast<ToolStripItem>().Where(item => IsItemSelected(item)).FirstOrDefault();

      if(this.LastShortcut == null)
      {
        this.visibleToolbarsContextMenu.Show(this.launchBar, e.Location);
        return;
      }

      this.launchBarContextMenuStrip.Show(this.launchBar, e.Location);
    }

    /// <summary>
    /// Rendered must hold at least one element. Focus goes back to it after the item is opened.
    /// </summary>
    private void LaunchbarItemClick(object sender, EventArgs e)
    {
      Commns.OpenItem((string)((ToolStripButton)sender).Tag);
      if(Commns.ItemsC.Rendered[0].Visible)
        Commns.ItemsC.Rendered[0].Focus();
    }

    /// <summary>
    /// Deletes the shortcut file, then takes its entry and button out of the bar.
    /// </summary>
    private void LastShortcutClick(object sender, EventArgs e)
    {
      if(this.LastShortcut != null)
      {
        Handlers.DeletePathsAsync(new string[] { (string)this.LastShortcut.Tag }, true, true, false);
        this.RemoveLaunchbarShortcut(this.LastShortcut.Tag.ToString());
      }
    }

    /// <summary>
    /// Records which item opened the dropdown, so later handlers can tell where the new-document
    /// menu was opened from.
    /// </summary>
    private void NewDocumentDropDownOpening(object sender, EventArgs e)
    {
      this.newDocumentSender = this.newDocumentToolStripDropDownMenu.OwnerItem;
    }
  }
}
