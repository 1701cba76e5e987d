using System;
using System.Collections.Generic;
using System.Xml.Serialization;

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

        // Records the collection now shown in this tab as its newest history entry, with a node
        // for it under the tab's node (MainWindow.3, NewCurrentCollection).
        internal void ApplyCurrentCollection(MainWindow.CollectionDescriptor collection)
        {
            throw new NotImplementedException("TODO");
        }

        // Puts a collection back at the end of the history, with its node (MainWindow.4,
        // TrimBackHistory, moving entries back from the cumulation tab).
        internal void AddNewCollectionDescriptor(MainWindow.CollectionDescriptor collection)
        {
            throw new NotImplementedException("TODO");
        }

        // Brings the tab's node texts and the collection of its node in line with the history
        // after entries were cut off (MainWindow.4, TrimForwardHistory).
        internal void CollectionHistory()
        {
            throw new NotImplementedException("TODO");
        }

        // Points the tab's node at the current history entry after one was removed (MainWindow.15).
        internal void UpdateParentNode()
        {
            throw new NotImplementedException("TODO");
        }
    }
}
