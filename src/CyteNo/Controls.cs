using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using App;
using CyteNo.Properties;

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
        private bool nodeRightClickRaised;

        /// <summary>
        /// When the selected node is removed, Windows selects its next sibling, or else its parent;
        /// Mono selects the next node shown, which after a last child lies outside its parent (as
        /// the network node after a drive's folders, that asks for a folder when selected). Here
        /// the selection goes to the parent then, as on Windows.
        /// </summary>
        protected override void OnBeforeSelect(TreeViewCancelEventArgs e)
        {
            TreeNode removed = SelectedNode;
            if (e.Action == TreeViewAction.Unknown && removed != null && removed.Parent != null && !removed.Parent.Nodes.Contains(removed)
                && e.Node != removed.Parent && (e.Node == null || e.Node.Parent != removed.Parent))
            {
                e.Cancel = true;
                SelectedNode = removed.Parent;
                return;
            }
            base.OnBeforeSelect(e);
        }

        /// <summary>
        /// For a right click, Windows raises NodeMouseClick, then shows the node's menu, whose
        /// items act on the node that the click recorded, then raises MouseUp. Mono shows the menu
        /// first (WM_CONTEXTMENU comes before the mouse-up that raises NodeMouseClick), so the
        /// click is raised here before the menu, and not again after it.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == 0x7B && m.LParam.ToInt32() != -1)
            {
                Point point = PointToClient(new Point((short)m.LParam.ToInt32(), m.LParam.ToInt32() >> 16));
                TreeNode node = GetNodeAt(point);
                if (node != null)
                {
                    base.OnNodeMouseClick(new TreeNodeMouseClickEventArgs(node, MouseButtons.Right, 1, point.X, point.Y));
                    nodeRightClickRaised = true;
                }
            }
            base.WndProc(ref m);
        }

        protected override void OnNodeMouseClick(TreeNodeMouseClickEventArgs e)
        {
            if (nodeRightClickRaised && e.Button == MouseButtons.Right)
                nodeRightClickRaised = false;
            else
                base.OnNodeMouseClick(e);
        }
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
    /// A drop on it goes to the current collection's default folder, as a drop on the panel's free
    /// space does (MainWindow.HandleDragDrop), also when the tiles fill the whole panel.
    /// </summary>
    internal sealed class FolderDrop : Control
    {
        internal FolderDrop()
        {
            AllowDrop = true;
            BackColor = Commns.SidebarColor;
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
        }

        internal void AskShow()
        {
            if (!Visible)
            {
                Show();
                BringToFront();
            }
        }

        // The panel below loses the drag when the pointer moves onto this overlay, so the overlay
        // stays while the pointer is over it.
        internal void AskHide()
        {
            if (!ClientRectangle.Contains(PointToClient(MousePosition)))
                Hide();
        }

        protected override void OnDragEnter(DragEventArgs drgevent)
        {
            base.OnDragEnter(drgevent);
            Handlers.HandleDragEnter(this, drgevent, Commns.MW.CurrentCollection.DefaultPath);
            Handlers.HandleDragOver(this, ref drgevent);
        }

        protected override void OnDragOver(DragEventArgs drgevent)
        {
            base.OnDragOver(drgevent);
            Handlers.HandleDragOver(this, ref drgevent);
        }

        protected override void OnDragLeave(EventArgs e)
        {
            base.OnDragLeave(e);
            AskHide();
        }

        protected override void OnDragDrop(DragEventArgs drgevent)
        {
            base.OnDragDrop(drgevent);
            Commns.MW.HandleDragDrop(this, drgevent);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            ControlPaint.DrawBorder(e.Graphics, ClientRectangle, SystemColors.Highlight, ButtonBorderStyle.Dashed);
            TextRenderer.DrawText(e.Graphics, UiStrings.DropTo + UiStrings.Space + Commns.MW.CurrentCollection.Name, Font, ClientRectangle, SystemColors.HotTrack,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
        }
    }

    /// <summary>
    /// The menu of a drop with the right mouse button: move or copy the dropped files to the
    /// destination (MainWindow.OnMoveFilesClick / OnCopyFilesClick).
    /// </summary>
    internal sealed class DragContextMenu : ContextMenuStrip
    {
        internal string[] FilesToDrag;
        internal string Destination;

        internal DragContextMenu(IContainer container) : base(container)
        {
            Renderer = Commns.SysMenuRenderer;
            Items.Add(UiStrings.Move, null, Commns.MW.OnMoveFilesClick);
            Items.Add(UiStrings.Copy, null, Commns.MW.OnCopyFilesClick);
        }
    }

    /// <summary>
    /// The drop-downs of the command buttons (open with, send to, tags, paste into, ...). Built
    /// inside MainWindow.InitializeComponent, before the item list exists; what depends on the
    /// selection is set when a drop-down opens.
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

        private readonly ToolStripMenuItem moveToNewFolderItem, archiveFolderItem, pasteIntoItem, hiddenItem, encryptedItem;

        // The drop-downs that lead into a folder, with the number of their fixed entries and what
        // an entry does with its collection; the folder entries (Desk, Archive, the pinned
        // collections) follow the fixed ones.
        private readonly List<Tuple<ToolStripDropDownMenu, int, Action<MainWindow.CollectionDescriptor>>> folderMenus;

        internal FileMenu(IContainer container) : base(container)
        {
            foreach (ToolStripDropDownMenu dropDown in DropDowns)
                dropDown.Renderer = Commns.SysMenuRenderer;

            deleteToolStripDropDown.Items.Add(UiStrings.ToRecycleBin, null, (sender, e) => Handlers.Delete(false));
            deleteToolStripDropDown.Items.Add(UiStrings.Permanently, null, (sender, e) => Handlers.Delete(true));

            moveToNewFolderItem = new ToolStripMenuItem(UiStrings.MoveToNewFolder, null, (sender, e) => Handlers.MoveToNewFolder());
            archiveFolderItem = new ToolStripMenuItem(UiStrings.Archive, null, (sender, e) => MoveToChosenFolder(true, UiStrings.SelectArchiveSubfolder, Commns.MW.Archive.DefaultPath));
            cutToolStripDropDown.Items.AddRange(new ToolStripItem[] { moveToNewFolderItem, archiveFolderItem,
                new ToolStripMenuItem(UiStrings.AllDots, null, (sender, e) => MoveToChosenFolder(true, UiStrings.SelectFolderToMoveItems, "")),
                new ToolStripSeparator() });
            cutToolStripDropDown.Opening += OnCutOpening;

            copyToolStripDropDown.Items.AddRange(new ToolStripItem[] {
                new ToolStripMenuItem(UiStrings.AllDots, null, (sender, e) => MoveToChosenFolder(false, UiStrings.SelectFolderToCopyItems, "")),
                new ToolStripSeparator() });
            copyToolStripDropDown.Opening += OnFolderMenuOpening;

            pasteIntoItem = new ToolStripMenuItem(UiStrings.PasteIntoItem, null, (sender, e) => Handlers.Paste(true, ""));
            pasteContextMenuStrip.Items.AddRange(new ToolStripItem[] { pasteIntoItem, new ToolStripSeparator() });
            pasteContextMenuStrip.Opening += OnPasteOpening;

            extractToolStripDropDown.Items.Add(UiStrings.ExtractHere, null, (sender, e) => Handlers.ExtractZipInBackground(Commns.ItemsC.Focused.File.FullName, Commns.MW.CurrentCollection.DefaultPath, false));
            extractToolStripDropDown.Items.Add(UiStrings.ExtractAndDelete, null, (sender, e) => Handlers.ExtractZipInBackground(Commns.ItemsC.Focused.File.FullName, Commns.MW.CurrentCollection.DefaultPath, true));
            extractToolStripDropDown.Items.Add(new ToolStripSeparator());
            extractToolStripDropDown.Opening += OnFolderMenuOpening;

            folderMenus = new List<Tuple<ToolStripDropDownMenu, int, Action<MainWindow.CollectionDescriptor>>>
            {
                Tuple.Create<ToolStripDropDownMenu, int, Action<MainWindow.CollectionDescriptor>>(cutToolStripDropDown, cutToolStripDropDown.Items.Count, MoveInto),
                Tuple.Create<ToolStripDropDownMenu, int, Action<MainWindow.CollectionDescriptor>>(copyToolStripDropDown, copyToolStripDropDown.Items.Count, CopyInto),
                Tuple.Create<ToolStripDropDownMenu, int, Action<MainWindow.CollectionDescriptor>>(pasteContextMenuStrip, pasteContextMenuStrip.Items.Count, collection => Handlers.Paste(true, collection.DefaultPath)),
                Tuple.Create<ToolStripDropDownMenu, int, Action<MainWindow.CollectionDescriptor>>(extractToolStripDropDown, extractToolStripDropDown.Items.Count,
                    collection => Handlers.ExtractZipInBackground(Commns.ItemsC.Focused.File.FullName, collection.DefaultPath, Settings.Default.DeleteOnExtract))
            };

            openToolStripDropDown.Items.Add(new ToolStripMenuItem(UiStrings.OpenWith) { Enabled = false });
            openToolStripDropDown.Opening += OnOpenOpening;

            tagsToolStripDropDown.Opening += OnTagsOpening;
            BuildTagItems();

            sendToolStripDropDown.Items.Add(UiStrings.AttachToEmail, null, (sender, e) => Handlers.AttachToEmail());
            sendToolStripDropDown.Items.Add(UiStrings.CopyToZip, null, Commns.MW.CopyToZipClick);

            hiddenItem = new ToolStripMenuItem(UiStrings.HiddenCapital, null, (sender, e) => Handlers.ApplyAttributesAsync(FileAttributes.Hidden, !hiddenItem.Checked));
            encryptedItem = new ToolStripMenuItem(UiStrings.EncryptedCapital, null, (sender, e) => Handlers.ApplyAttributesAsync(FileAttributes.Encrypted, !encryptedItem.Checked));
            propertiesToolStripDropDown.Items.AddRange(new ToolStripItem[] {
                new ToolStripMenuItem(UiStrings.Properties, null, Commns.MW.ShowPropertiesClick),
                new ToolStripSeparator(), hiddenItem, encryptedItem });
            propertiesToolStripDropDown.Opening += OnPropertiesOpening;
        }

        private IEnumerable<ToolStripDropDownMenu> DropDowns
        {
            get
            {
                return new ToolStripDropDownMenu[] { openToolStripDropDown, cutToolStripDropDown, copyToolStripDropDown, pasteContextMenuStrip, deleteToolStripDropDown,
                    tagsToolStripDropDown, sendToolStripDropDown, extractToolStripDropDown, propertiesToolStripDropDown };
            }
        }

        /// <summary>
        /// Whether this menu or one of its drop-downs is open (no item tooltip is shown then).
        /// </summary>
        internal new bool Visible
        {
            get { return base.Visible || DropDowns.Any(dropDown => dropDown.Visible); }
        }

        // Rebuilds the entries that follow the sidebar's collections (ItemListView.SidebarNodes,
        // after the pinned list was replaced).
        internal void ResetMenu()
        {
            RefreshPinnedItems();
            BuildTagItems();
        }

        // Enables the folder entries whose folder can be reached now (after the drives were read:
        // a pinned folder, the Desk or the Archive may be on a drive that came or went).
        internal void SetCollectionProps()
        {
            foreach (var folderMenu in folderMenus)
                foreach (ToolStripItem entry in folderMenu.Item1.Items.Cast<ToolStripItem>().Skip(folderMenu.Item2))
                    entry.Enabled = Directory.Exists(((MainWindow.CollectionDescriptor)entry.Tag).DefaultPath);
        }

        // Takes over a changed Desk or Archive into the folder entries (their setters).
        internal void OnDeskOrArchiveChanged()
        {
            RefreshPinnedItems();
        }

        // Rebuilds the folder entries: the Desk, the Archive and the pinned collections (after
        // pinning, unpinning or reordering).
        internal void RefreshPinnedItems()
        {
            RefreshPinnedItems(folderMenus);
        }

        // Rebuilds the folder entries of the given menus, each enabled where its folder can be
        // reached now.
        private void RefreshPinnedItems(IEnumerable<Tuple<ToolStripDropDownMenu, int, Action<MainWindow.CollectionDescriptor>>> menus)
        {
            MainWindow mw = Commns.MW;
            var collections = new List<MainWindow.CollectionDescriptor> { mw.Desk, mw.Archive };
            if (Settings.Default.NodeCollectionsRoaming != null)
                collections.AddRange(Settings.Default.NodeCollectionsRoaming);
            collections.RemoveAll(collection => collection == null || collection.DefaultPath.Length == 0);
            if (mw.Archive != null)
                archiveFolderItem.Text = UiStrings.SelectFolderFromArchive;
            foreach (var folderMenu in menus)
            {
                ToolStripDropDownMenu menu = folderMenu.Item1;
                Action<MainWindow.CollectionDescriptor> act = folderMenu.Item3;
                menu.SuspendLayout();
                while (menu.Items.Count > folderMenu.Item2)
                    menu.Items[folderMenu.Item2].Dispose();
                foreach (MainWindow.CollectionDescriptor collection in collections)
                    menu.Items.Add(new ToolStripMenuItem(collection.Name, null, (sender, e) => act((MainWindow.CollectionDescriptor)((ToolStripItem)sender).Tag)) { Tag = collection, Enabled = Directory.Exists(collection.DefaultPath) });
                menu.ResumeLayout();
            }
        }

        // Rebuilds the tag entries from Commns.Tags; the scheduler is the UI thread's.
        internal void UpdateTagsInSideMenu(TaskScheduler uiScheduler)
        {
            Task.Factory.StartNew(BuildTagItems, CancellationToken.None, TaskCreationOptions.None, uiScheduler);
        }

        // One entry per tag, checked when every selected item has it; a click adds the tag to the
        // selected items, or takes it off them when all have it.
        private void BuildTagItems()
        {
            Tuple<TagRecord, int>[] tags;
            lock (Commns.TagsLocker)
                tags = Commns.Tags.ToArray();
            List<ItemListView.FileItem> selected = Commns.ItemsC == null ? new List<ItemListView.FileItem>() : Commns.ItemsC.Selected.ToList();
            tagsToolStripDropDown.SuspendLayout();
            while (tagsToolStripDropDown.Items.Count > 0)
                tagsToolStripDropDown.Items[0].Dispose();
            foreach (Tuple<TagRecord, int> tag in tags)
            {
                long id = tag.Item1.id;
                int tagged = selected.Count(item => item.Tags.Contains(id));
                var entry = new ToolStripMenuItem(tag.Item1.title) { Tag = id };
                entry.CheckState = tagged == 0 ? CheckState.Unchecked : tagged == selected.Count ? CheckState.Checked : CheckState.Indeterminate;
                entry.Click += OnTagItemClick;
                tagsToolStripDropDown.Items.Add(entry);
            }
            if (tags.Length == 0)
                tagsToolStripDropDown.Items.Add(new ToolStripMenuItem(UiStrings.NoTags) { Enabled = false });
            tagsToolStripDropDown.ResumeLayout();
        }

        private void OnTagItemClick(object sender, EventArgs e)
        {
            var entry = (ToolStripMenuItem)sender;
            long id = (long)entry.Tag;
            foreach (ItemListView.FileItem item in Commns.ItemsC.Selected.ToArray())
            {
                if (entry.CheckState == CheckState.Checked)
                    item.RemoveTag(id);
                else if (!item.Tags.Contains(id))
                    item.AddTag(id);
            }
        }

        private static void MoveInto(MainWindow.CollectionDescriptor collection)
        {
            if (collection == Commns.MW.Desk)
                Handlers.MoveToDefaultFolder(true);
            else if (collection == Commns.MW.Archive)
                Handlers.Archive();
            else
                Handlers.MoveItems(true, collection.DefaultPath);
        }

        private static void CopyInto(MainWindow.CollectionDescriptor collection)
        {
            if (collection == Commns.MW.Desk)
                Handlers.MoveToDefaultFolder(false);
            else
                Handlers.MoveItems(false, collection.DefaultPath);
        }

        private static void MoveToChosenFolder(bool move, string description, string startPath)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog { Description = description, SelectedPath = startPath })
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                    Handlers.MoveItems(move, dialog.SelectedPath);
            }
        }

        private void OnFolderMenuOpening(object sender, CancelEventArgs e)
        {
            // Unpinning and replacing a pinned collection do not tell this menu.
            RefreshPinnedItems(folderMenus.Where(folderMenu => folderMenu.Item1 == sender));
        }

        private void OnCutOpening(object sender, CancelEventArgs e)
        {
            moveToNewFolderItem.Enabled = Commns.ItemsC.Focused != null && Commns.MW.CurrentCollection.Collection.Count > 0;
            OnFolderMenuOpening(sender, e);
        }

        private void OnPasteOpening(object sender, CancelEventArgs e)
        {
            ItemListView.FileItem focused = Commns.ItemsC.Focused;
            pasteIntoItem.Visible = focused is ItemListView.FolderItem;
            if (pasteIntoItem.Visible)
                pasteIntoItem.Text = Commns.PasteToolTip(focused.File.Name);
            OnFolderMenuOpening(sender, e);
        }

        // The launch bar's programs; each opens the selected items.
        private void OnOpenOpening(object sender, CancelEventArgs e)
        {
            openToolStripDropDown.SuspendLayout();
            while (openToolStripDropDown.Items.Count > 1)
                openToolStripDropDown.Items[1].Dispose();
            foreach (SystemImageToolButton program in Commns.MW.launchBar.Items.OfType<SystemImageToolButton>())
            {
                var entry = new SystemImageMenuItem { Text = program.ToolTipText, Tag = program.Tag, Image = ImageResources.RAM, SystemImageIndex = program.SystemImageIndex };
                entry.Click += OnOpenWithClick;
                openToolStripDropDown.Items.Add(entry);
            }
            openToolStripDropDown.ResumeLayout();
        }

        private void OnOpenWithClick(object sender, EventArgs e)
        {
            string application = (string)((ToolStripItem)sender).Tag;
            foreach (ItemListView.FileItem item in Commns.ItemsC.Selected.ToArray())
            {
                // Quoted, so that a path with spaces reaches the program as one argument.
                Process.Start(application, "\"" + item.File.FullName + "\"");
            }
        }

        private void OnTagsOpening(object sender, CancelEventArgs e)
        {
            BuildTagItems();
        }

        private void OnPropertiesOpening(object sender, CancelEventArgs e)
        {
            List<ItemListView.FileItem> selected = Commns.ItemsC.Selected.ToList();
            hiddenItem.Checked = selected.Count > 0 && selected.All(item => (item.File.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden);
            encryptedItem.Checked = selected.Count > 0 && selected.All(item => (item.File.Attributes & FileAttributes.Encrypted) == FileAttributes.Encrypted);
        }
    }
}
