/*
 * Handles the main window's toolbar toggles, the sizing of the tile list and the clicks from its
 * menus and folder tree. On a resize, LayoutItems fits the pool of reusable tiles in
 * Commns.ItemsC.Rendered to the panel height and shows the scroll bar when the active items
 * outnumber the tiles. It also rebuilds the two hover bitmaps and recomputes the shared rectangles
 * and link positions that each tile then reads in SetLinksDisplayMetrics. The click handlers
 * mostly pass straight to Handlers or Commns. The tag handlers hold Commns.EOCLocker while writing
 * to the database and Commns.TagsLocker while touching the shared tag list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.EntityClient;
using System.Data.SqlServerCe;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using MSCOM = Microsoft.WindowsAPICodePack.Shell.PropertySystem;
using System.Windows.Forms.VisualStyles;
using System.Collections.Concurrent;
using System.Xml.Serialization;
using App;
namespace CyteNo
{
    public sealed partial class MainWindow : Form
    {
        #region Toolbars
        /// <summary>
        /// One chained assignment copies the clicked item's Checked state into the setting, the
        /// toolbar's visibility and both menu items, so none of them can disagree. The filter and
        /// reminder buttons then move to whichever toolbar is showing, so they stay reachable.
        /// </summary>
        private void ToggleCommandsToolbar(object sender, EventArgs e)
        {
            Properties.Settings.Default.ContextToolbarVisible = commandsToolbar.Visible = commandsBarToolStripMenuItem.Checked = commandsBarToolStripMenuItem1.Checked = ((ToolStripMenuItem)sender).Checked;
            if (!Properties.Settings.Default.ContextToolbarVisible)
            {
                commandsToolbar.Items.Remove(filterToolStripButton);
                commandsToolbar.Items.Remove(reminderToolStripButton);
                mainToolbar.Items.Add(filterToolStripButton);
                mainToolbar.Items.Add(reminderToolStripButton);
            }
            else
            {
                mainToolbar.Items.Remove(filterToolStripButton);
                mainToolbar.Items.Remove(reminderToolStripButton);
                // statusText is taken out and added back after the two buttons so that it stays
                // the last item on the commands toolbar.
                commandsToolbar.Items.Remove(statusText);
                commandsToolbar.Items.Add(filterToolStripButton);
                commandsToolbar.Items.Add(reminderToolStripButton);
                commandsToolbar.Items.Add(statusText);
            }
            Commns.RestartPropertiesSaveTimer();
        }
        private void ToggleLaunchBar(object sender, EventArgs e)
        {
            // Layout is suspended around the visibility change and then performed once, so the
            // docked controls are arranged a single time after the launch bar appears or
            // disappears.
            this.SuspendLayout();
            Properties.Settings.Default.LaunchBarVisible = launchBar.Visible = launchBarToolStipMenuItem1.Checked = launchBarToolStipMenuItem.Checked = ((ToolStripMenuItem)sender).Checked;
            this.ResumeLayout();
            this.PerformLayout();
            Commns.RestartPropertiesSaveTimer();
        }
        private void OnResizeLayout(object sender, EventArgs e)
        {
            LayoutItems(false);
        }
        /// <summary>
        /// With force set, the tile pool, scroll bar, folder drop and hover bitmaps are left alone;
        /// only the tile widths and the shared metrics are recomputed. FilterPanel and the notify
        /// box are placed even when no item controller exists yet.
        /// </summary>
        private void LayoutItems(bool force)
        {
            FilterPanel.Location = new Point(mainContainer.Panel2.Width - FilterPanel.Width, 0);
            LayoutNotifyBox();
            if (Commns.ItemsC == null)
            {
                return;
            }
            int mainClientWidth;
            mainClientWidth = mainContainer.Panel2.Width;
            if (Commns.ItemsC.ActiveItems != null)
            {
                // Space for the scroll bar is reserved when all active items stacked are taller
                // than the container. For example, 20 items at height 40 with spacing 2 need 840
                // pixels, which is more than a 700 pixel container, so the client width loses the
                // scroll bar's width.
                if (Commns.ItemsC.ActiveItems.Count * (Commns.ItemHeight + Commns.ItemSpacing) > mainContainer.Size.Height)
                {
                    mainClientWidth -= ItemsScrollBar.Size.Width;
                }
            }
            var redraw = false;
            if (!force)
            {
                this.SuspendLayout();
                {
                    itemTilesFlowLayoutPanel.SuspendLayout();
                    // The pool target is floor(panel height / (item height + spacing)) + 1. For
                    // example, 700 / 42 = 16.67, which floors to 16, so the target is 17 tiles,
                    // and the extra tile covers a partly visible row. New tiles copy the size of
                    // Rendered[0], so the pool must already hold one tile. redraw records that
                    // fresh tiles need initializing.
                    while (Commns.ItemsC.Rendered.Count < Math.Floor((double)mainContainer.Panel2.Height / (Commns.ItemHeight + Commns.ItemSpacing)) + 1)
                    {
                        var i = new ItemTile()
                        {
                            Visible = false,
                            Size = Commns.ItemsC.Rendered[0].Size
                        };
                        Commns.ItemsC.Rendered.Add(i);
                        itemTilesFlowLayoutPanel.Controls.Add(i);
                        redraw = true;
                    }
                    // Surplus tiles are removed from the end of the pool and disposed, since each
                    // one is a control that owns a window handle.
                    while (Commns.ItemsC.Rendered.Count > Math.Floor((double)mainContainer.Panel2.Height / (Commns.ItemHeight + Commns.ItemSpacing)) + 1)
                    {
                        var i = Commns.ItemsC.Rendered[Commns.ItemsC.Rendered.Count - 1];
                        Commns.ItemsC.Rendered.Remove(i);
                        itemTilesFlowLayoutPanel.Controls.Remove(i);
                        i.Dispose();
                    }

                    // Rendered.Count - 1 leaves out the spare tile. With 17 tiles, the scroll bar
                    // appears once there are 17 or more active items.
                    if (Commns.ItemsC.ActiveItems.Count > Commns.ItemsC.Rendered.Count - 1)
                    {
                        ItemsScrollBar.Size = new Size(ItemsScrollBar.Size.Width, mainContainer.Panel2.Height);
                        ItemsScrollBar.Visible = true;
                    }
                    else
                    {
                        ItemsScrollBar.Visible = false;
                    }
                    // Runs only after the pool has reached its final size, so the first items are
                    // loaded into the final set of tiles.
                    Commns.ItemsC.LoadFirstItems();
                }

                // MainSplitterMoved is called here only when the window state differs from
                // previousWindowState, such as after a maximize or restore.
                if (WindowState != previousWindowState)
                {
                    MainSplitterMoved(ItemsScrollBar, null);
                }
                int folderDropHeight;
                // The folder drop is a third of the panel height, raised to at least 250
                // DPI-scaled pixels and then capped at the panel height. For example, a 600 pixel
                // panel gives 200, which is raised to 250, while a 200 pixel panel gives 250,
                // which is capped to 200. It is then centred vertically.
                folderDropHeight = mainContainer.Panel2.Height / 3;
                if (folderDropHeight < 250 * Commns.DpiYratio)
                {
                    folderDropHeight = (int)(250 * Commns.DpiYratio);
                }
                if (folderDropHeight > mainContainer.Panel2.Height)
                {
                    folderDropHeight = mainContainer.Panel2.Height;
                }
                folderDrop.Size = new Size((int)(300 * Commns.DpiXratio), folderDropHeight);
                folderDrop.Location = new Point(mainClientWidth - 302, (mainContainer.Panel2.Height - folderDropHeight) / 2);
                // Both overlays are brought above the tiles so the tiles do not cover them.
                folderDrop.BringToFront();
                notifyBox.BringToFront();
                // One elliptical gradient fills both hover bitmaps, with its colours swapped
                // between them. The ellipse is twice the item height and its centre sits at the
                // bottom middle, so only its upper half lands in the filled strip. The selected
                // bitmap goes from the window colour at the centre to MouseOverColor at the rim,
                // and the plain bitmap goes the other way.
                Commns.MouseOverBitmap = new Bitmap(mainClientWidth, Commns.ItemHeight, PixelFormat.Format32bppArgb);
                Commns.SelectedMouseOverBitmap = new Bitmap(mainClientWidth, Commns.ItemHeight, PixelFormat.Format32bppArgb);
                GraphicsPath path = new GraphicsPath();
                path.AddEllipse(new Rectangle(new Point(0, 0), new Size(mainClientWidth, Commns.ItemHeight * 2)));
                PathGradientBrush pthGrBrush = new PathGradientBrush(path);
                pthGrBrush.CenterPoint = new PointF((float)(mainClientWidth / 2), Commns.ItemHeight);
                pthGrBrush.CenterColor = SystemColors.Window;
                pthGrBrush.SurroundColors = new Color[] { Commns.MouseOverColor };
                Graphics gr = Graphics.FromImage(Commns.SelectedMouseOverBitmap);
                gr.FillRectangle(pthGrBrush, new Rectangle(0, 0, mainClientWidth, Commns.ItemHeight));
                gr.Dispose();
                gr = Graphics.FromImage(Commns.MouseOverBitmap);
                pthGrBrush.SurroundColors = new Color[] { SystemColors.Window };
                pthGrBrush.CenterColor = Commns.MouseOverColor;
                gr.FillRectangle(pthGrBrush, new Rectangle(0, 0, mainClientWidth, Commns.ItemHeight));
                gr.Dispose();
                pthGrBrush.Dispose();
                path.Dispose();
                itemTilesFlowLayoutPanel.ResumeLayout();
                this.ResumeLayout();
            }
            // This runs even when force is set. Tiles are resized only when their width differs,
            // which avoids needless layout passes.
            foreach (ItemTile tile in Commns.ItemsC.Rendered)
            {
                if (tile.Size.Width != mainClientWidth)
                {
                    tile.Size = new Size(mainClientWidth, Commns.ItemHeight);
                }
            }
            // The text area is 40% of the client width minus 75 scaled pixels, with a floor of
            // 200. For example, width 1000 gives 400 - 75 = 325, while width 600 gives 165, which
            // is raised to 200.
            MaxTextBoxWidth = (int)(mainClientWidth * 0.4 - 75 * Commns.DpiXratio);
            if (MaxTextBoxWidth < 200 * Commns.DpiXratio)
            {
                MaxTextBoxWidth = (int)(200 * Commns.DpiXratio);
            }
            // The preview starts 75 scaled pixels right of the text area and ends 3 pixels from
            // the right edge. The section-break variant stops 40 pixels sooner, which leaves room
            // for the 40-wide BeginningOfSectionRectangle. At width 1000 with text 325, the
            // preview starts at X 400 and is 597 wide, and the section-break variant is 557 wide.
            PreviewRectangle = new Rectangle(new Point((int)(MaxTextBoxWidth + 75 * Commns.DpiXratio), (int)(2 * Commns.DpiYratio)), new Size((int)(mainClientWidth - MaxTextBoxWidth - 78 * Commns.DpiXratio), (int)(Commns.ItemHeight - 4 * Commns.DpiYratio)));
            PreviewRectangleSectionBreak = new Rectangle(new Point((int)(MaxTextBoxWidth + 75 * Commns.DpiXratio), (int)(2 * Commns.DpiYratio)), new Size((int)(mainClientWidth - MaxTextBoxWidth - 118 * Commns.DpiXratio), (int)(Commns.ItemHeight - 4 * Commns.DpiYratio)));
            BeginningOfSectionRectangle = new Rectangle((int)(mainClientWidth - 40 * Commns.DpiXratio), 0, (int)(40 * Commns.DpiXratio), Commns.ItemHeight);
            BeginningOfSectionTextRectangle = new Rectangle((int)(mainClientWidth - 37 * Commns.DpiXratio), (int)(3 * Commns.DpiYratio), (int)(31 * Commns.DpiXratio), (int)(Commns.ItemHeight - 6 * Commns.DpiYratio));
            // The three RAM signs step left from the preview's X position by 20, 35 and 50 scaled
            // pixels, each drawn at the RAM image's scaled size.
            RamSign1Rectangle = new Rectangle((int)(PreviewRectangle.X - 20 * Commns.DpiXratio), (int)(25 * Commns.DpiYratio), (int)(ImageResources.RAM.Width * Commns.DpiXratio), (int)(ImageResources.RAM.Height * Commns.DpiYratio));
            RamSign2Rectangle = new Rectangle((int)(PreviewRectangle.X - 35 * Commns.DpiXratio), (int)(25 * Commns.DpiYratio), (int)(ImageResources.RAM.Width * Commns.DpiXratio), (int)(ImageResources.RAM.Height * Commns.DpiYratio));
            RamSign3Rectangle = new Rectangle((int)(PreviewRectangle.X - 50 * Commns.DpiXratio), (int)(25 * Commns.DpiYratio), (int)(ImageResources.RAM.Width * Commns.DpiXratio), (int)(ImageResources.RAM.Height * Commns.DpiYratio));
            // Link columns are floor((preview width - 20) / LinkWidth), and the maximum links are
            // VerticalItems times the columns. For example, (597 - 20) / 100 = 5.77 gives 5
            // columns, so 3 rows give 15 links.
            int linkColumns = (int)Math.Floor((double)((PreviewRectangle.Width - 20 * Commns.DpiXratio) / Commns.LinkWidth));
            int linkColumnsSectionBreak = (int)Math.Floor((double)((PreviewRectangleSectionBreak.Width - 20 * Commns.DpiYratio) / Commns.LinkWidth));
            Commns.MaxLinksCurrentSize = Commns.VerticalItems * linkColumns;
            Commns.MaxLinksCurrentSizeSectionBreak = Commns.VerticalItems * linkColumnsSectionBreak;
            // All MaxLinks positions are filled column by column. k counts rows until it reaches
            // VerticalItems - 1, then resets while j moves one column right, and each column step
            // is LinkWidth plus 10 scaled pixels. With 3 rows, i values 0 to 2 fill column 0 and i
            // = 3 starts column 1.
            int j = 0, k = 0;
            Commns.ItemsC.RectangleLocations.Clear();
            for (int i = 0; i < Commns.MaxLinks; i++)
            {
                Commns.ItemsC.RectangleLocations.Add(new System.Drawing.Point(PreviewRectangle.X + j * ((int)(10 * Commns.DpiXratio) + Commns.LinkWidth), (int)(2 * Commns.DpiYratio) + k * ((int)Math.Floor((double)Commns.DialogSmallFont.Height))));
                if (k == Commns.VerticalItems - 1)
                {
                    k = 0;
                    j++;
                    continue;
                }
                k++;
            }
            // This must follow the rectangle and link calculations, since each tile reads those
            // shared values.
            foreach (ItemTile tile in Commns.ItemsC.Rendered)
            {
                tile.SetLinksDisplayMetrics();
            }
            // Before initialization nothing is refreshed. When new tiles were added, they are
            // initialized and the method returns instead of invalidating the panel.
            if (Commns.isInitialized)
            {
                if (redraw)
                {
                    Commns.ItemsC.InitializedRenderedTilesRound();
                    return;
                }
                mainContainer.Panel2.Invalidate(true);
            }
        }
        /// <summary>
        /// topExcess is the height taken by the items from FirstVisibleControl to the end. Only the
        /// part of the clip rectangle above that line is filled with ControlLight. For example,
        /// height 42 with 10 items and first visible 4 gives 252, so a clip from 200 to 400 is
        /// filled from 200 to 252.
        /// </summary>
        private void PaintPanelBackground(object sender, PaintEventArgs e)
        {
            if (Commns.ItemsC != null)
            {
                if (CurrentCollection != null)
                {
                    int topExcess = (Commns.ItemHeight + Commns.ItemSpacing) *
                            (Commns.ItemsC.ActiveItems.Count - CurrentCollection.FirstVisibleControl);
                    if (e.ClipRectangle.Y < topExcess)
                    {
                        var goal = (e.ClipRectangle.Y + e.ClipRectangle.Height <= topExcess) ? e.ClipRectangle.Y +
                            e.ClipRectangle.Height : topExcess;
                        e.Graphics.FillRectangle(SystemBrushes.ControlLight,
                            new Rectangle(e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle.Width,
                            goal - e.ClipRectangle.Y));
                    }
                }
            }
        }
        #endregion
        #region Menu
        private void ArchiveClick(object sender, EventArgs e)
        {
            Handlers.Archive();
        }
        private void CutClick(object sender, EventArgs e)
        {
            Commns.CutCopy(true);
        }
        private void CopyClick(object sender, EventArgs e)
        {
            Commns.CutCopy(false);
        }
        /// <summary>
        /// When the current collection is empty, the tile for Selected[0] is focused first, so
        /// Selected must hold an item. The empty state is also passed as Paste's first argument.
        /// </summary>
        private void PasteClick(object sender, EventArgs e)
        {
            if (CurrentCollection.Collection.Count == 0)
            {
                Commns.ItemsC.FocusOnTileRender(Commns.ItemsC.Selected[0]);
            }
            Handlers.Paste(CurrentCollection.Collection.Count == 0, "");
        }
        private void OpenClick(object sender, EventArgs e)
        {
            Handlers.OpenSelection();
        }
        private void EmailClick(object sender, EventArgs e)
        {
            Handlers.AttachToEmail();
        }
        internal void CopyToZipClick(object sender, EventArgs e)
        {
            Handlers.ArchiveSelectedItems();
        }
        private void ExtractClick(object sender, EventArgs e)
        {
            // Holding Shift inverts the DeleteOnExtract setting. If the setting is true and Shift
            // is held, the archive is kept.
            bool deleteAfterExtract = Properties.Settings.Default.DeleteOnExtract != (ModifierKeys == Keys.Shift);
            Handlers.ExtractZipInBackground(Commns.ItemsC.Focused.File.FullName, Commns.MW.CurrentCollection.DefaultPath, deleteAfterExtract);
        }

        /// <summary>
        /// For a tag node, the node's Name must hold the id of a tag in Commns.Tags, since First
        /// throws when nothing matches. Any other node kind edits the collection that the node
        /// holds.
        /// </summary>
        private void EditTagOrCollection(object sender, EventArgs e)
        {
            if (rightClickedTVNodePermanent.Type == FolderNodeKind.Tag)
            {
                Tuple<TagRecord, int> TagToEdit;
                lock (Commns.TagsLocker)
                {
                    TagToEdit = Commns.Tags.First<Tuple<TagRecord, int>>(tag => tag.Item1.id.ToString() == rightClickedTVNodePermanent.Name);
                }
                EditTags form = new EditTags(TagToEdit);
                form.ShowDialog();
                form.Dispose();
            }
            else
            {
                ShowEditCollectionDialog(rightClickedTVNodePermanent.Collection);
            }
        }
        #endregion
        #region Main
        /// <summary>
        /// A left click on empty tree space clears the selection, while a click on a node clears
        /// the keyboard-navigation flag. In both cases focus moves to the first tile when it is
        /// visible.
        /// </summary>
        private void TreeMouseUp(object sender, MouseEventArgs e)
        {
            nodeToolTipTimer.Stop();
            rightClickedTVNode = null;
            if (e.Button == MouseButtons.Left)
            {
                if (tvFolders.GetNodeAt(e.Location) != null)
                {
                    tvFoldersKeyboardNavigation = false;
                }
                else
                {
                    Handlers.SelectAll(false);
                }
                if (Commns.ItemsC.Rendered[0].Visible)
                {
                    Commns.ItemsC.Rendered[0].Focus();
                }
            }
        }
        /// <summary>
        /// The pin item is disabled and shown checked for the desk, archive, bookmarks and
        /// templates collections and for any collection whose type is not Normal. Otherwise the
        /// check shows whether the current collection is among the sidebar nodes.
        /// </summary>
        private void PinMenuOpening(object sender, CancelEventArgs e)
        {
            pinCurrentItemsListToolStripMenuItem.Enabled = CurrentCollection != Desk && CurrentCollection != Archive && CurrentCollection != bookmarksCollection &&
                CurrentCollection != templatesCollection && CurrentCollection.Type == CollectionType.Normal;
            if (!pinCurrentItemsListToolStripMenuItem.Enabled)
            {
                pinCurrentItemsListToolStripMenuItem.Checked = true;
                return;
            }
            pinCurrentItemsListToolStripMenuItem.Checked = Commns.ItemsC.SidebarNodes.Exists(m => m == CurrentCollection);
        }
        private void ClearSelectionClick(object sender, MouseEventArgs e)
        {
            Handlers.SelectAll(false);
            if (Commns.ItemsC.Rendered[0].Visible)
            {
                Commns.ItemsC.Rendered[0].Focus();
            }
        }
        private void DeleteClick(object sender, EventArgs e)
        {
            // Items are deleted permanently when Shift is held or when the current collection is a
            // recycle collection.
            Handlers.Delete(ModifierKeys == Keys.Shift || Commns.MW.CurrentCollection.Type == CollectionType.Recycle);
        }

        internal void ShowPropertiesClick(object sender, EventArgs e)
        {
            // SelectFocusedIfEmpty runs before FilesToData so that the data object can hold the
            // focused item when nothing is selected. The focused item is preferred, with
            // Selected[0] as the fallback.
            Handlers.SelectFocusedIfEmpty();
            Handlers.ShowItemProperties(new DataObject(DataFormats.FileDrop, Commns.FilesToData()), Commns.ItemsC.Focused ?? Commns.ItemsC.Selected[0]);
        }
        private void OpenItemClick(object sender, EventArgs e)
        {
            Handlers.OpenPathAsync(Commns.ItemsC.Focused.File.FullName);
        }
        private void RestoreClick(object sender, EventArgs e)
        {
            Handlers.RestoreSelectedInBackground();
        }
        private void OpenOriginalLocationClick(object sender, EventArgs e)
        {
            Handlers.OpenOriginalFolder();
        }
        private void CollectionMenuItemClick(object sender, EventArgs e)
        {
            // The Checked state that PinMenuOpening set decides the action. An unchecked item pins
            // the current collection and selects the returned tree node, while a checked item
            // unpins it.
            if (!((ToolStripMenuItem)sender).Checked)
            {
                tvFolders.SelectedNode = PinCollection(CurrentCollection);
            }
            else
            {
                UnpinCollection(CurrentCollection);
            }
        }
        private void ManageTagsClick(object sender, EventArgs e)
        {
            TagsForm form = new TagsForm();
            form.ShowDialog();
            form.Dispose();
        }
        private void NewTagClick(object sender, EventArgs e)
        {
            TagRecord newtag = new TagRecord();
            lock (Commns.TagsLocker)
            {
                // The new id and index are one past the current maxima, read under TagsLocker. Max
                // throws if the tag list is empty.
                newtag.id = Commns.Tags.Select(x => x.Item1.id).Max() + 1;
                newtag.index = Commns.Tags.Select(x => x.Item1.index).Max() + 1;
            }
            newtag.title = UiStrings.NewTag;
            var rand = new Random();
            // NextDouble is in [0, 1), so multiplying by 256 and truncating to byte gives each
            // colour channel a value from 0 to 255.
            newtag.colorr = (byte)(rand.NextDouble() * 256);
            newtag.colorg = (byte)(rand.NextDouble() * 256);
            newtag.colorb = (byte)(rand.NextDouble() * 256);
            EditTags form = new EditTags(new Tuple<TagRecord, int>(newtag, 0));          
            if (form.ShowDialog() == DialogResult.OK)
            {
                bool lockTaken = false;
                try
                {
                    // The lockTaken flag lets the finally block release EOCLocker only if it was
                    // actually acquired.
                    Monitor.Enter(Commns.EOCLocker, ref lockTaken);
                    using (var eoc = new EntityObjectContext(Commns.EntityConnectionString))
                    {
                        try
                        {
                            eoc.tags.AddObject(form.TagToEdit);
                            eoc.SaveChanges();
                            // The shared list, tree and side menu are updated only after
                            // SaveChanges returns. A failed save jumps to the catch and leaves
                            // them untouched.
                            lock (Commns.TagsLocker)
                            {
                                Commns.Tags.Add(new Tuple<TagRecord,int>( form.TagToEdit, 0));
                            }
                            tagsTreeNode.Nodes.Add(CreateTagTreeNode(new Tuple<TagRecord, int>(form.TagToEdit, 0)));
                            fileMenu.UpdateTagsInSideMenu(TaskScheduler.FromCurrentSynchronizationContext());
                        }
                        catch { }
                    }
                }
                finally
                {
                    // Ensure that the lock is released.
                    if (lockTaken)
                    {
                        Monitor.Exit(Commns.EOCLocker);
                    }
                }
            }
        }

        private void AddTagsClick(object sender, EventArgs e)
        {
            AddTagChain form = new AddTagChain();
            lock (Commns.TagsLocker)
            {
                // Maxid is read under TagsLocker so that the chain numbers its new ids above every
                // existing one.
                form.Maxid = Commns.Tags.Max(x => x.Item1.id);
            }
            form.ShowDialog();
            foreach (var tag in form.NewTags)
            {
                // Each tag is saved in its own context and its own lock acquisition. A failed save
                // skips only that tag, and the rest are still added.
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(Commns.EOCLocker, ref lockTaken);
                    using (var eoc = new EntityObjectContext(Commns.EntityConnectionString))
                    {
                        try
                        {
                            eoc.tags.AddObject(tag.Item1);
                            eoc.SaveChanges();
                            lock (Commns.TagsLocker)
                            {
                                Commns.Tags.Add(tag);
                            }
                            tagsTreeNode.Nodes.Add(CreateTagTreeNode(tag));
                        }
                        catch { }
                    }
                }
                finally
                {
                    // Ensure that the lock is released.
                    if (lockTaken)
                    {
                        Monitor.Exit(Commns.EOCLocker);
                    }
                }
            }
            form.Dispose();
            // The chain numbers its tags' places from the highest id; after a removed tag they
            // are set to the tags' places in the list again, which SelectTags reads.
            SaveTagOrder();
        }
        private void BrowseFolderClick(object sender, EventArgs e)
        {
            FolderBrowserDialog dlg = new FolderBrowserDialog();
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                // The chosen folder is pinned without selecting its tree node, unlike in
                // CollectionMenuItemClick.
                PinCollection(new CollectionDescriptor(dlg.SelectedPath));
            }
            dlg.Dispose();
        }
        internal void UpdateStatisticsNodes()
        {
            if (Properties.Settings.Default.RecordStatistics)
            {
                // The recent and frequent nodes live at positions 3 and 4, and frequentTreeNode's
                // presence stands as the test for both. The two RemoveAt(3) calls take out index 3
                // and then the node that has shifted into it from index 4.
                if (!tvFolders.Nodes.Contains(frequentTreeNode))
                {
                    tvFolders.Nodes.Insert(3, recentTreeNode);
                    tvFolders.Nodes.Insert(4, frequentTreeNode);
                }
            }
            else if (tvFolders.Nodes.Contains(frequentTreeNode))
            {
                tvFolders.Nodes.RemoveAt(3);
                tvFolders.Nodes.RemoveAt(3);
            }
        }
        #endregion
    }
}
