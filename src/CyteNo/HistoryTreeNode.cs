using System;
using System.Drawing;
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

        // Fills a drive node with nodes for its folders; runs on a worker task (RefreshDisks), so
        // the nodes must be added on the tree's thread.
        internal void LoadFolders()
        {
            throw new NotImplementedException("TODO");
        }
    }
}
