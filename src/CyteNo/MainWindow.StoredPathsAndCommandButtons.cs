/*
 * Keeps the item database and the main window's command toolbar in step with the user's actions.
 * RenameItemPath rewrites stored paths in the files and statistics tables after a file or folder
 * rename, under Commns.EOCLocker, and then refreshes the matching list item. UpdateRecentMenuItem
 * carries the same rename into the first submenu under MTNewDocument. CompactDatabaseOnClose takes
 * FormClosed arguments; it saves settings and either compacts the database after taking a backup,
 * or restores the backup when the database file is missing. GlobalSelectedChanged rebuilds the
 * status text, tooltips and the visible and enabled state of the toolbar buttons from the current
 * selection and collection type.
 */
using System;
using System.Data.EntityClient;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using System.Windows.Forms;
namespace CyteNo
{
    public sealed partial class MainWindow : Form
    {
        /// <summary>
        /// Rewrites stored paths from oldPath to path. A file rename moves its files row and any
        /// statistics rows that refer to it. A folder rename moves every row lying under the
        /// folder.
        /// </summary>
        void RenameItemPath(string oldPath, string path, bool IsFolder)
        {
            try
            {
                // Nothing is rewritten unless Commns.Exists reports the new path.
                if (Commns.Exists(path))
                {
                    // Database errors are swallowed by the inner catch, so only a failure from
                    // Commns.Exists reaches Commns.ReportException.
                    try
                    {
                        string oldFrom = Path.GetDirectoryName(oldPath);
                        string oldTo = Path.GetFileName(oldPath);
                        // The trailing backslash keeps a folder such as C:\AB from matching when
                        // C:\A is renamed.
                        string oldPrefix = oldPath + @"\";
                        // The lock serializes this context with other code that locks EOCLocker,
                        // including the compaction done on close.
                        lock (Commns.EOCLocker)
                            using (EntityObjectContext context = new EntityObjectContext(Commns.EntityConnectionString))
                            {
                                bool Found;
                                if (!IsFolder)
                                {
                                    files file = context.files.FirstOrDefault(p => p.path == oldPath);
                                    Found = false;
                                    string From = Path.GetDirectoryName(path);
                                    string To = Path.GetFileName(path);
                                    if (file != null)
                                    {
                                        file.path = path;
                                        Found = true;
                                    }
                                    // Statistics rows are matched in two forms: a directory in
                                    // From with a file name in To, or a full path in From or To.
                                    // Every form is updated.
                                    foreach (statistics stat in context.statistics.Where(statistics => (statistics.From == oldFrom) && (statistics.To == oldTo)))
                                    {
                                        stat.From = From;
                                        stat.To = To;
                                    }
                                    foreach (statistics stat in context.statistics.Where(statistics => statistics.From == oldPath))
                                    {
                                        stat.From = path;
                                    }
                                    foreach (statistics stat in context.statistics.Where(statistics => statistics.To == oldPath))
                                    {
                                        stat.To = path;
                                    }
                                }
                                else
                                {
                                    // Found is true when at least one file row lies under the
                                    // folder. This count runs as its own query before the rows are
                                    // rewritten.
                                    Found = (from xf in context.files
                                             where xf.path.StartsWith(oldPrefix)
                                             select xf).Count() > 0;
                                    foreach (files file in from xf in context.files
                                                           where xf.path.StartsWith(oldPrefix)
                                                           select xf)
                                    {
                                        // Swaps the prefix and keeps the rest of the path. For
                                        // oldPath C:\A and path C:\B, C:\A\x.txt gives
                                        // Substring(5) = "x.txt", so the result is C:\B\x.txt.
                                        file.path = path + @"\" + file.path.Substring(oldPath.Length + 1);
                                    }
                                    foreach (statistics stat in context.statistics.Where(statistics => statistics.From.StartsWith(oldPrefix)))
                                    {
                                        stat.From = path + @"\" + stat.From.Substring(oldPath.Length + 1);
                                    }
                                    foreach (statistics stat in context.statistics.Where(statistics => statistics.To.StartsWith(oldPrefix)))
                                    {
                                        stat.To = path + @"\" + stat.To.Substring(oldPath.Length + 1);
                                    }
                                }
                                // One SaveChanges commits all rewrites together. If it throws, the
                                // inner catch skips the list refresh.
                                context.SaveChanges();
                                if (Found)
                                {
                                    lock (Commns.ItemsC.AllItemsLock)
                                    {
                                        // oldFrom + "\" + oldTo rebuilds oldPath, so this finds
                                        // the list entry still keyed by the old full name.
                                        App.ItemListView.FileItem item = Commns.ItemsC.AllItems.Find(CI => CI.File.FullName == oldFrom + @"\" + oldTo);
                                        if (item != null)
                                        {
                                            // Clearing the clip icon and calling ResetUpdate
                                            // refreshes the item under the shared AllItemsLock.
                                            item.ClipIcon = App.ClipIconKind.Null;
                                            Commns.ItemsC.ResetUpdate();
                                        }
                                    }
                                }
                            }
                    }
                    catch { }
                }
            }
            catch (Exception ex) { Commns.ReportException(ex); }
        }

        /// <summary>
        /// Searches only the submenu of the first item under MTNewDocument, matching entries whose
        /// Name equals the old path.
        /// </summary>
        void UpdateRecentMenuItem(string oldpath, string path)
        {
            // The cast throws if that first dropdown item is not a ToolStripMenuItem.
            ToolStripItem first = MTNewDocument.DropDownItems.Count > 0 ? ((ToolStripMenuItem)MTNewDocument.DropDownItems[0]).DropDownItems.Cast<ToolStripItem>().FirstOrDefault(p => p.Name == oldpath) : null;
            if (first != null)
            {
                // Text shows just the file name, while Tag and Name hold the full path, so a later
                // rename can find this entry by Name again.
                first.Text = Path.GetFileName(path);
                first.Tag = path;
                first.Name = path;
            }
        }

        void CompactDatabaseOnClose(object sender, FormClosedEventArgs e)
        {
            // Settings are saved before the compaction attempt, so the saved time is stored even
            // if compaction fails.
            Properties.Settings.Default.PropertiesSavedTime = DateTime.Now;
            Properties.Settings.Default.Save();
            try
            {
                // Compacts when more than 15 days have passed since the last compaction. With the
                // last compaction 20 days ago, TotalDays is 20 and the branch runs.
                if ((DateTime.Now - Properties.Settings.Default.LastDatabaseCompactTime).TotalDays > 15)
                {
                    // The backup is overwritten with the current database before compacting.
                    File.Copy(Path.Combine(Commns.DatabasePath, "data.ffs_db"), Path.Combine(Commns.DatabasePath, "BackupItems.sdf"), true);
                    lock (Commns.EOCLocker)
                    {
                        string cs;
                        using (EntityObjectContext context = new EntityObjectContext(Commns.EntityConnectionString))
                        {
                            // SqlCeEngine needs the store connection string, which is read from
                            // the open entity context's store connection.
                            cs = ((EntityConnection)context.Connection).StoreConnection.ConnectionString;
                        }
                        SqlCeEngine engine = new SqlCeEngine(cs);
                        // No destination compacts the database in place.
                        engine.Compact(null);
                    }
                    // The timestamp moves only after a successful compaction. Any exception falls
                    // into the empty catch, so the next close tries again.
                    Properties.Settings.Default.LastDatabaseCompactTime = DateTime.Now;
                    Properties.Settings.Default.Save();
                }
                else
                {
                    // The backup stands in only for a database file that is gone; a database in
                    // place holds newer data than the backup and is kept.
                    if (File.Exists(Path.Combine(Commns.DatabasePath, "BackupItems.sdf")) && !File.Exists(Path.Combine(Commns.DatabasePath, "data.ffs_db")))
                    {
                        File.Copy(Path.Combine(Commns.DatabasePath, "BackupItems.sdf"), Path.Combine(Commns.DatabasePath, "data.ffs_db"), true);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Recomputes the status text and toolbar state from Commns.ItemsC and CurrentCollection.
        /// SuspendLayout and ResumeLayout batch the many property changes.
        /// </summary>
        public void GlobalSelectedChanged()
        {
            if (SelectedTab != null)
            {
                SelectedTab.LastAccess = DateTime.Now;
            }
            commandsToolbar.SuspendLayout();
            string items;
            // With a selection, the status checkbox is checked only when every active item is
            // selected.
            if (Commns.ItemsC.Selected.Count() > 0)
            {
                items = Commns.ItemsC.SelectedDescription;
                lock (Commns.ItemsC.AllItemsLock)
                    statusText.Checked = Commns.ItemsC.Selected.Count() == Commns.ItemsC.ActiveItems.Count;
            }
            else
            {
                string itemStr;
                // The plural label is used for zero items as well as for more than one.
                if (Commns.ItemsC.ActiveItems.Count > 1 || Commns.ItemsC.ActiveItems.Count == 0) itemStr = App.UiStrings.Items;
                else itemStr = App.UiStrings.Item;
                statusText.CheckState = CheckState.Unchecked;
                items = Commns.ItemsC.ActiveItems.Count + " " + itemStr;
                // Counts items that are loaded but not active. With 10 in AllItems and 7 active,
                // the text reads "7 Items (3 hidden)".
                if (Commns.ItemsC.AllItems.Count > Commns.ItemsC.ActiveItems.Count)
                {
                    items += " (" + (Commns.ItemsC.AllItems.Count - Commns.ItemsC.ActiveItems.Count) + " hidden)";
                }
            }
            // On OS versions whose major number is below 6, status text longer than 15 characters
            // is padded with three spaces on each side.
            if (Environment.OSVersion.Version.Major < 6 && items.Length > 15)
            {
                items = "   " + items + "   ";
            }
            statusText.Text = items;
            // The delete tooltip says "permanently" when any selected item is excluded from the
            // recycle bin or the recycle collection is shown.
            if (!Commns.ItemsC.Selected.Any(IsExcludedFromRecycleBin) && Commns.MW.CurrentCollection.Type != CollectionType.Recycle)
            {
                DeleteButton.ToolTipText = string.Format(App.UiStrings.DeleteToolTip, App.UiStrings.ToRecycleBin);
            }
            else
            {
                DeleteButton.ToolTipText = string.Format(App.UiStrings.DeleteToolTip, App.UiStrings.Permanently);
            }
            if (CurrentCollection.Type != CollectionType.Recycle)
            {
                completeButton.Visible = DeleteButton.Visible = toolStripSeparator2.Visible = cutButton.Visible = copyButton.Visible = pasteButton.Visible = toolStripSeparator3.Visible = openButton.Visible = emailButton.Visible = tagsToolStripDropDownButton.Visible = propertiesButton.Visible = editAsNewItemButton.Visible = true;
                restoreButton.Visible = openOriginalLocation.Visible = false;
                // Every button except paste, status, filter and reminder is enabled only when
                // something is selected. The lines below then override individual buttons.
                foreach (ToolStripItem button in commandsToolbar.Items)
                {
                    if (button != pasteButton && button != statusText && button != filterToolStripButton && button != reminderToolStripButton)
                    {
                        button.Enabled = Commns.ItemsC.Selected.Count > 0;
                    }
                }
                openOriginalLocation.Visible = false;
                restoreButton.Visible = false;
                // Paste needs clipboard items plus either a non-empty collection or a single
                // selected folder.
                pasteButton.Enabled = Commns.ItemsC.ClipboardItems.Count > 0 &&
                    (CurrentCollection.Collection.Count > 0 || Commns.ItemsC.Selected.Count == 1 && Commns.ItemsC.Selected[0] is App.ItemListView.FolderItem);
                if (!pasteButton.Enabled)
                {
                    pasteButton.ToolTipText = App.UiStrings.Paste;
                }
                else if (CurrentCollection.Collection.Count > 0 && Commns.ItemsC.Selected.Count > 0)
                {
                    // The tooltip names the first selected item when the collection has entries
                    // and something is selected; otherwise it names the collection.
                    pasteButton.ToolTipText = Commns.PasteToolTip(Commns.ItemsC.Selected[0].File.Name);
                }
                else
                {
                    pasteButton.ToolTipText = Commns.PasteToolTip(CurrentCollection.Name);
                }
                if (Commns.ItemsC.Selected.Count > 0)
                {
                    // Delete and cut are disabled when any selected item is read-locked.
                    DeleteButton.Enabled = cutButton.Enabled = !Commns.ItemsC.Selected.Any(IsPathReadLocked);
                    // Edit-as-new applies only to a focused file whose extension is not .mkv,
                    // .avi, .asf or .flv.
                    editAsNewItemButton.Enabled = Commns.ItemsC.Focused != null &&
                                                  Commns.ItemsC.Focused.File is FileInfo
                                                  && !Commns.ItemsC.Focused.File.Extension.Equals(@".mkv", StringComparison.OrdinalIgnoreCase)
                                                  && !Commns.ItemsC.Focused.File.Extension.Equals(@".avi", StringComparison.OrdinalIgnoreCase)
                                                  && !Commns.ItemsC.Focused.File.Extension.Equals(@".asf", StringComparison.OrdinalIgnoreCase)
                                                  && !Commns.ItemsC.Focused.File.Extension.Equals(@".flv", StringComparison.OrdinalIgnoreCase);
                }
                // Extract is shown only for a focused .rar in a non-empty collection with a
                // selection.
                extractButton.Visible = Commns.ItemsC.Focused != null && String.Equals(Commns.ItemsC.Focused.File.Extension, @".rar", StringComparison.OrdinalIgnoreCase) &&
                                        CurrentCollection.Collection.Count > 0 && Commns.ItemsC.Selected.Count > 0;
            }
            else
            {
                // The recycle view keeps only delete, restore and open-original-location, all
                // enabled only when something is selected.
                completeButton.Visible = toolStripSeparator2.Visible = cutButton.Visible = copyButton.Visible = pasteButton.Visible = toolStripSeparator3.Visible = openButton.Visible = emailButton.Visible = tagsToolStripDropDownButton.Visible = propertiesButton.Visible = editAsNewItemButton.Visible = false;
                DeleteButton.Visible = restoreButton.Visible = openOriginalLocation.Visible = true;
                restoreButton.Enabled = openOriginalLocation.Enabled = DeleteButton.Enabled = Commns.ItemsC.Selected.Count > 0;
            }
            // The status tooltip offers select-all until every active item is selected, then
            // offers deselect-all.
            if (Commns.ItemsC.Selected.Count() < Commns.ItemsC.ActiveItems.Count)
            {
                statusText.ToolTipText = App.UiStrings.SelectAllTooltip;
            }
            else
            {
                statusText.ToolTipText = App.UiStrings.DeselectAllTooltip;
            }
            filterToolStripButton.Enabled = true;
            // The filter shows as checked when a file type or extension filter is set, or when
            // hidden items exist while the Hidden setting is off.
            filterToolStripButton.Checked = CurrentCollection.FileTypeIndex > -1 || CurrentCollection.ActiveExtension.Length > 0 || (!Properties.Settings.Default.Hidden && Commns.ItemsC.AllItems.Exists(ShouldSkipHidden));
            commandsToolbar.ResumeLayout();
        }
    }
}
