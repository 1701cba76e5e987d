using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Timers;
using CyteNo;

namespace App
{
    internal sealed partial class ItemListView
    {
        /// <summary>
        /// Fills the tiles with the items from the first visible one after the panel was laid out
        /// again (MainWindow.LayoutItems); the scroll range follows the new number of tiles.
        /// </summary>
        internal void LoadFirstItems()
        {
            if (Commns.MW.CurrentCollection == null)
                return;
            UpdateScrollBar();
            RenderTiles();
        }

        /// <summary>
        /// Renders all tiles again once the tile metrics changed and tiles were added, and wakes
        /// the update loop for the icons and previews of the items they now show.
        /// </summary>
        internal void InitializedRenderedTilesRound()
        {
            LoadFirstItems();
            ResetUpdate();
            ContainingControl.Invalidate(true);
        }

        /// <summary>
        /// Focuses the item, scrolling it into view first, and gives its tile the input focus.
        /// </summary>
        internal void FocusOnTileRender(FileItem item)
        {
            RevealItem(item);
            ItemTile tile = item.RenderingControl;
            if (tile != null)
                tile.Focus();
        }

        internal abstract partial class FileItem
        {
            /// <summary>
            /// The icon made for dragging the item; disposed when the drag ends.
            /// </summary>
            internal Icon Icon;

            /// <summary>
            /// CollectionType.Templates marks an item registered as a New-document template.
            /// </summary>
            internal CollectionType Type;

            /// <summary>
            /// For an item in the Recycle Bin, the place it was deleted from.
            /// </summary>
            internal string FullNameDeleted;

            /// <summary>
            /// Whether a preview can be drawn for this item's format: folders always, files unless
            /// their extension is in the BlockPreviews setting. The update loop loads previews
            /// ahead only for such items (RunUpdateLoop).
            /// </summary>
            internal bool FormatDrawable
            {
                get
                {
                    return File is DirectoryInfo || !Array.Exists(Commns.ItemsC.blockedPreviews,
                        extension => extension.Trim().Length > 0 && string.Equals(extension.Trim(), File.Extension, StringComparison.OrdinalIgnoreCase));
                }
            }

            /// <summary>
            /// Stores the tag link of this item in the database (on its own thread, from AddTag).
            /// </summary>
            internal void AddTaggedFile(long tagId)
            {
                TagNotifier notifier = new TagNotifier();
                notifier.Source = this;
                notifier.tagid = tagId;
                lock (Commns.TagsLocker)
                    notifier.tag = Commns.Tags.First(notifier.IsTagIdMatch).Item1;
                notifier.AddTaggedFile();
            }

            /// <summary>
            /// Removes the tag link of this item from the database (on its own thread, from
            /// RemoveTag).
            /// </summary>
            internal void RemoveTaggedFile(long tagId)
            {
                TagRemover remover = new TagRemover();
                remover.Source = this;
                remover.tagid = tagId;
                remover.RemoveTaggedFile();
            }
        }

        /// <summary>
        /// An item for a file.
        /// </summary>
        public partial class DirectoryItem
        {
            public DirectoryItem(FileSystemInfo file) : base(file)
            {
                handler = new ItemHandler();
            }

            internal override int MaxLength { get { return 255; } }

            internal override string ToolTipString { get { return File.FullName; } }
        }

        /// <summary>
        /// An item for a folder, with the size of its files and the number of its subfolders.
        /// </summary>
        internal sealed class FolderItem : FileItem
        {
            internal long FilesSize;
            internal int DirCount;

            internal FolderItem(DirectoryInfo directory) : base(directory)
            {
                handler = new ItemHandler();
            }

            internal override int MaxLength { get { return 255; } }

            internal override string ToolTipString { get { return File.FullName; } }
        }

        /// <summary>
        /// An item in the Recycle Bin; File is the entry in the bin, FullNameDeleted the place it
        /// was deleted from.
        /// </summary>
        internal abstract class DeletedItem : FileItem
        {
            protected DeletedItem(string fullNameDeleted, FileSystemInfo file) : base(file)
            {
                FullNameDeleted = fullNameDeleted;
                handler = new ItemHandler();
            }

            internal string NameDeleted { get { return Path.GetFileName(FullNameDeleted); } }

            private DateTime? dateDeleted;

            /// <summary>
            /// When the item was deleted (sorting of the Recycle Bin view), as the Recycle Bin's
            /// detail column 2 tells it for the entry that File points at.
            /// </summary>
            internal DateTime DateDeleted
            {
                get
                {
                    if (dateDeleted == null)
                    {
                        DateTime date;
                        lock (DeletionDates)
                        {
                            // One reading of the bin serves all entries; it is read again only
                            // for an entry that came after it.
                            if (!DeletionDates.TryGetValue(File.FullName, out date))
                            {
                                ReadDeletionDates();
                                DeletionDates.TryGetValue(File.FullName, out date);
                            }
                        }
                        dateDeleted = date;
                    }
                    return dateDeleted.Value;
                }
            }

            internal override string DateString { get { return Commns.FormatDate(DateDeleted); } }

            private static readonly Dictionary<string, DateTime> DeletionDates = new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);

            private static void ReadDeletionDates()
            {
                Shell32.Shell shell = null;
                Shell32.Folder recycleBin = null;
                try
                {
                    shell = new Shell32.Shell();
                    recycleBin = shell.NameSpace(10);
                    foreach (Shell32.FolderItem entry in recycleBin.Items())
                    {
                        // An entry whose date can't be read keeps the empty date, so that it
                        // doesn't make the bin be read again.
                        DateTime date;
                        DateTime.TryParse(recycleBin.GetDetailsOf(entry, 2), out date);
                        DeletionDates[entry.Path] = date;
                    }
                }
                catch
                {
                }
                finally
                {
                    Commns.ReleaseComObject(shell, recycleBin);
                }
            }

            internal override int MaxLength { get { return 255; } }

            internal override string ToolTipString { get { return FullNameDeleted; } }
        }

        internal sealed class DirectoryListingItem : DeletedItem
        {
            internal DirectoryListingItem(string fullNameDeleted, DirectoryInfo directory) : base(fullNameDeleted, directory) { }
        }

        internal sealed class FileListingItem : DeletedItem
        {
            internal FileListingItem(string fullNameDeleted, FileInfo file) : base(fullNameDeleted, file) { }
        }

        /// <summary>
        /// Opens items: a folder as a view, a file with its program.
        /// </summary>
        internal sealed class ItemHandler
        {
            /// <summary>
            /// Opens the item the plain way: a folder as the view, a file with the program the
            /// system opens it with. Handlers.OpenPath falls back to it, off the window's thread,
            /// when the start with the edit verb fails.
            /// </summary>
            internal void Open(FileItem item)
            {
                if (item.File is DirectoryInfo)
                    Commns.MW.BeginInvoke(new Action<FileItem>(OpenSelection), item);
                else
                    Commns.OpenItem(item.File.FullName);
            }

            /// <summary>
            /// Opens the item as part of a selection (Enter, double click, the location bar): a
            /// folder becomes the view, a file starts and is recorded in the statistics.
            /// </summary>
            internal void OpenSelection(FileItem item)
            {
                string path = item.File.FullName;
                if (item.File is DirectoryInfo)
                {
                    Commns.MW.NewCurrentCollection(new MainWindow.CollectionDescriptor(path), false, false, false);
                    return;
                }
                // The watchers take a change of this file within the next seconds for the
                // opening itself (MainWindow.cs, OnItemChanged).
                Commns.ItemsC.LastOpenedFilePath = path;
                Commns.ItemsC.LastOpenedFileTime = DateTime.Now;
                Commns.OpenItem(path);
                if (!(item is DeletedItem))
                {
                    Handlers.RecordStatisticAsync(Path.GetDirectoryName(path), Path.GetFileName(path), 1);
                    item.StartIconLoad();
                }
            }

            /// <summary>
            /// Runs the default command of a template: asks for the name and place of a new
            /// document, as the New menu does, copies the template there and opens the copy for
            /// editing.
            /// </summary>
            internal void ExecuteDefaultCommand(FileItem item)
            {
                string extension = item.File.Extension;
                string title = Path.GetFileNameWithoutExtension(item.File.Name);
                using (NewFile nf = new NewFile(title + Localizer.GetString(197) + DateTime.Today.ToShortDateString().Replace("/", "-"), title, extension,
                    Commns.SystemImageListSmall.Icon(Commns.SystemImageListSmall.IconIndex(item.File.FullName, false)), false))
                {
                    if (nf.ShowDialog() != System.Windows.Forms.DialogResult.OK || nf.name.Length == 0)
                        return;
                    string target = Path.Combine(nf.DestinationPath, nf.name + extension);
                    // Set before the copy exists, so the list focuses it as soon as it appears.
                    Commns.ItemsC.FileToBeFocused = target;
                    try
                    {
                        // The New dialog has asked before an existing file is replaced.
                        File.Copy(item.File.FullName, target, true);
                        File.SetLastWriteTime(target, DateTime.Now);
                    }
                    catch (Exception ex)
                    {
                        Commns.ReportException(ex);
                        return;
                    }
                    Handlers.SetCreatedItems(new List<string> { target });
                    Handlers.OpenPathAsync(target);
                }
            }

            /// <summary>
            /// Opens the template file itself for editing.
            /// </summary>
            internal void OpenTemplate(FileItem item)
            {
                Handlers.OpenPathAsync(item.File.FullName);
            }
        }

        /// <summary>
        /// One link shown in a folder tile's preview.
        /// </summary>
        internal sealed class FileSortKey
        {
            internal FileSystemInfo fl;
            internal Size Size;
            internal int Index;

            internal FileSortKey(FileSystemInfo fl)
            {
                this.fl = fl;
            }
        }
    }

    /// <summary>
    /// The state of an item's clipboard mark.
    /// </summary>
    internal enum ClipIconKind
    {
        Null,
        None,
        inClip,
        // The update loop's name for Null: an item whose tags and clipboard state are not read yet.
        NotLoaded = Null,
    }

    internal sealed class RedrawArgs : EventArgs
    {
        internal readonly Rectangle Area;

        internal RedrawArgs(Rectangle area)
        {
            Area = area;
        }
    }

    /// <summary>
    /// Times a wink: WinkPhase runs from 0 to 1 within each wink (1 when idle), OnWink is raised
    /// at every step and OnStop after the last wink.
    /// </summary>
    internal class WinkSync
    {
        private const int StepsPerWink = 10;

        internal event EventHandler OnWink;
        internal event EventHandler OnStop;

        private readonly Timer timer = new Timer(40);
        private readonly int winks;
        private int step;
        private double winkPhase = 1D;

        internal WinkSync() : this(3) { }

        /// <summary>
        /// With 0 winks it winks until stopped.
        /// </summary>
        protected WinkSync(int winks)
        {
            this.winks = winks;
            timer.Elapsed += OnTick;
            timer.Start();
        }

        internal double WinkPhase { get { return winkPhase; } }

        private void OnTick(object sender, ElapsedEventArgs e)
        {
            // A tick already queued when the timer stopped must not start the wink again.
            if (!timer.Enabled)
                return;
            step++;
            if (winks > 0 && step >= winks * StepsPerWink)
            {
                Stop();
                return;
            }
            winkPhase = (step % StepsPerWink) / (double)StepsPerWink;
            EventHandler handler = OnWink;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        protected void Stop()
        {
            timer.Stop();
            winkPhase = 1D;
            EventHandler handler = OnStop;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// The wink shared by the items of running jobs; it winks until disposed.
    /// </summary>
    internal sealed class WinkPipeSync : WinkSync, IDisposable
    {
        internal WinkPipeSync() : base(0) { }

        public void Dispose()
        {
            Stop();
        }
    }
}
