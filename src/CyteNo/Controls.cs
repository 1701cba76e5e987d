using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Forms;
using App;

namespace CyteNo
{
    /// <summary>
    /// The panel that holds the item tiles.
    /// </summary>
    internal sealed class ItemTilesPanel : FlowLayoutPanel
    {
    }

    /// <summary>
    /// The sidebar tree of collections.
    /// </summary>
    internal sealed class FolderTreeView : TreeView
    {
    }

    /// <summary>
    /// The file-type list of the filter panel.
    /// </summary>
    internal sealed class FileTypeListBox : ListBox
    {
        /// <summary>
        /// Set while the list is walked with the keyboard.
        /// </summary>
        internal bool KeyboardNavigation;
    }

    /// <summary>
    /// The pop-up that previews an item.
    /// </summary>
    internal sealed class PreviewBox : ToolTip
    {
        internal PreviewBox(IContainer container) : base(container)
        {
        }
    }

    /// <summary>
    /// The drop target shown beside the tiles while something is dragged over a folder collection.
    /// </summary>
    internal sealed class FolderDrop : Control
    {
        internal void AskShow()
        {
            if (!Visible)
            {
                Show();
                BringToFront();
            }
        }

        internal void AskHide()
        {
            Hide();
        }
    }

    /// <summary>
    /// The menu of a drop with the right mouse button: move or copy the dropped files to the
    /// destination.
    /// </summary>
    internal sealed class DragContextMenu : ContextMenuStrip
    {
        internal string[] FilesToDrag;
        internal string Destination;

        internal DragContextMenu(IContainer container) : base(container)
        {
            Items.Add(UiStrings.Move, null, (sender, e) => Handlers.MoveItems(true, Destination, FilesToDrag, false));
            Items.Add(UiStrings.Copy, null, (sender, e) => Handlers.MoveItems(false, Destination, FilesToDrag, false));
        }
    }

    /// <summary>
    /// The drop-downs of the command buttons (open with, send to, tags, paste into, ...).
    /// </summary>
    internal sealed class FileMenu : ContextMenuStrip
    {
        internal ToolStripDropDownMenu openToolStripDropDown = new ToolStripDropDownMenu();
        internal ToolStripDropDownMenu cutToolStripDropDown = new ToolStripDropDownMenu();
        internal ToolStripDropDownMenu copyToolStripDropDown = new ToolStripDropDownMenu();
        internal ContextMenuStrip pasteContextMenuStrip = new ContextMenuStrip();
        internal ToolStripDropDownMenu deleteToolStripDropDown = new ToolStripDropDownMenu();
        internal ToolStripDropDownMenu tagsToolStripDropDown = new ToolStripDropDownMenu();
        internal ToolStripDropDownMenu sendToolStripDropDown = new ToolStripDropDownMenu();
        internal ToolStripDropDownMenu extractToolStripDropDown = new ToolStripDropDownMenu();
        internal ToolStripDropDownMenu propertiesToolStripDropDown = new ToolStripDropDownMenu();

        internal FileMenu(IContainer container) : base(container)
        {
        }

        // Rebuilds the drop-downs for the current selection (ItemListView.3, after the selection
        // changed).
        internal void ResetMenu()
        {
            throw new NotImplementedException("TODO");
        }

        // Sets the entries that depend on the current collection (after the drives were read).
        internal void SetCollectionProps()
        {
            throw new NotImplementedException("TODO");
        }

        // Enables the entry that changes the Desk back (after the Desk or the Archive changed).
        internal void EnableChangeDeskback()
        {
            throw new NotImplementedException("TODO");
        }

        // Rebuilds the entries for the pinned collections (after pinning or unpinning).
        internal void RefreshPinnedItems()
        {
            throw new NotImplementedException("TODO");
        }

        // Rebuilds the tag entries from Commns.Tags; the scheduler is the UI thread's.
        internal void UpdateTagsInSideMenu(TaskScheduler uiScheduler)
        {
            throw new NotImplementedException("TODO");
        }
    }
}
