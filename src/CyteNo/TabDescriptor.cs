using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using App;

namespace CyteNo
{
    /// <summary>
    /// A browsing tab: the collections visited in it, the last one being the current one. Tabs are
    /// kept in the settings (LastTabs), so only the history and the flags are serialised.
    /// </summary>
    public sealed class TabDescriptor
    {
        public List<MainWindow.CollectionDescriptor> History = new List<MainWindow.CollectionDescriptor>();
        public DateTime LastAccess = DateTime.Now;
        public bool isGrouped;

        /// <summary>
        /// The tab's node under HISTORY: it shows the current entry, and its children the older
        /// entries, newest first (as MainWindow.CreateTabNode builds it).
        /// </summary>
        [XmlIgnore]
        public HistoryTreeNode TreeNode;

        public TabDescriptor()
        {
        }

        internal TabDescriptor(MainWindow.CollectionDescriptor collection)
        {
            SetCollection(collection);
        }

        [XmlIgnore]
        public MainWindow.CollectionDescriptor CurrentHistory
        {
            get { return History.Count > 0 ? History[History.Count - 1] : null; }
        }

        /// <summary>
        /// Starts the tab's history with the collection.
        /// </summary>
        internal void SetCollection(MainWindow.CollectionDescriptor collection)
        {
            History = new List<MainWindow.CollectionDescriptor> { collection };
            LastAccess = DateTime.Now;
        }

        /// <summary>
        /// Records the collection now shown in this tab as its newest entry, so that back returns
        /// to the one shown before. The same place shown again replaces its entry instead of
        /// repeating it.
        /// </summary>
        internal void ApplyCurrentCollection(MainWindow.CollectionDescriptor collection)
        {
            LastAccess = DateTime.Now;
            if (CurrentHistory == collection)
            {
                History[History.Count - 1] = collection;
                ShowCurrentEntry();
            }
            else
                AddNewCollectionDescriptor(collection);
        }

        /// <summary>
        /// Puts a collection at the end of the history. The entry that was current becomes the
        /// first child of the tab's node, and the node shows the new one.
        /// </summary>
        internal void AddNewCollectionDescriptor(MainWindow.CollectionDescriptor collection)
        {
            if (CurrentHistory != null && TreeNode != null)
                TreeNode.Nodes.Insert(0, CreateEntryNode(CurrentHistory));
            History.Add(collection);
            ShowCurrentEntry();
        }

        /// <summary>
        /// Lets the tab's node show the current entry, after entries were added or cut off.
        /// </summary>
        internal void ShowCurrentEntry()
        {
            if (TreeNode == null || CurrentHistory == null)
                return;
            TreeNode.Text = CurrentHistory.Name;
            TreeNode.Collection = CurrentHistory;
        }

        /// <summary>
        /// Builds the tab's node again from the entries that still lead somewhere. CleanInvalidHistory
        /// calls it before it removes an entry whose folders are all gone (a folder list without
        /// folders or tags), so such entries are left out already.
        /// </summary>
        internal void UpdateParentNode()
        {
            if (TreeNode == null)
                return;
            List<MainWindow.CollectionDescriptor> entries = History.Where(IsLiveEntry).ToList();
            if (entries.Count == 0)
                return;
            TreeNode.Nodes.Clear();
            for (int i = entries.Count - 2; i >= 0; i--)
                TreeNode.Nodes.Add(CreateEntryNode(entries[i]));
            TreeNode.Text = entries[entries.Count - 1].Name;
            TreeNode.Collection = entries[entries.Count - 1];
        }

        private static bool IsLiveEntry(MainWindow.CollectionDescriptor collection)
        {
            return collection.Type != CollectionType.Normal || collection.Collection.Count > 0 || collection.Tags.Count > 0;
        }

        private static HistoryTreeNode CreateEntryNode(MainWindow.CollectionDescriptor collection)
        {
            var node = new HistoryTreeNode();
            node.Collection = collection;
            node.ContextMenuStrip = Commns.MW.cmsTvFolder;
            node.SelectedImageIndex = node.ImageIndex = 20;
            node.Text = collection.Name;
            node.Type = FolderNodeKind.SubHistory;
            return node;
        }
    }
}
