using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using App;

namespace CyteNo
{
    /// <summary>
    /// A node of the sidebar tree that stands for a collection.
    /// </summary>
    public sealed class HistoryTreeNode : TreeNode
    {
        internal MainWindow.CollectionDescriptor Collection;
        internal FolderNodeKind Type;

        /// <summary>
        /// The colour the node returns to after a highlight.
        /// </summary>
        internal Color OriginalForeColor = SystemColors.WindowText;

        public HistoryTreeNode()
        {
        }

        /// <summary>
        /// Fills a drive node with a node for each visible folder in it, named by its path as the
        /// path nodes of RefreshTreeSelection are. It runs on a worker task (UpdateDiskNodes), so
        /// the folders are read here and their nodes are made and added on the window's thread.
        /// </summary>
        internal void LoadFolders()
        {
            DirectoryInfo[] folders;
            try
            {
                folders = new DirectoryInfo(Collection.DefaultPath).EnumerateDirectories().Where(Commns.ItemsC.IsItemVisible).ToArray();
            }
            catch (Exception ex)
            {
                Commns.ReportException(ex, false);
                return;
            }
            Commns.MW.BeginInvoke(new Action<DirectoryInfo[]>(AddFolderNodes), new object[] { folders });
        }

        private static HistoryTreeNode CreateFolderNode(DirectoryInfo folder)
        {
            var node = new HistoryTreeNode();
            node.Collection = new MainWindow.CollectionDescriptor(folder.FullName);
            node.Name = folder.FullName;
            node.Text = node.Collection.Name;
            node.ContextMenuStrip = Commns.MW.cmsTvFolder;
            return node;
        }

        private void AddFolderNodes(DirectoryInfo[] folders)
        {
            Nodes.AddRange(folders.Where(folder => !Nodes.ContainsKey(folder.FullName)).Select(CreateFolderNode).ToArray());
        }
    }
}
