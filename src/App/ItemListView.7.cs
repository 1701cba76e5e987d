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
        // Fills the tiles with the first items after the panel was laid out again
        // (MainWindow.12, LayoutItems).
        internal void LoadFirstItems()
        {
            throw new NotImplementedException("TODO");
        }

        // Brings the tiles in line with changed tile metrics (MainWindow.12, after the tile sizes
        // were recomputed).
        internal void InitializedRenderedTilesRound()
        {
            throw new NotImplementedException("TODO");
        }

        // Focuses the item once a tile shows it, scrolling it into view first (MainWindow.12).
        internal void FocusOnTileRender(FileItem item)
        {
            throw new NotImplementedException("TODO");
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

            // Whether a preview can be drawn for this item's format; the update loop loads
            // previews only for such items (ItemListView.2).
            internal bool FormatDrawable
            {
                get { throw new NotImplementedException("TODO"); }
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
        internal sealed class DirectoryItem2 : FileItem
        {
            internal long FilesSize;
            internal int DirCount;

            internal DirectoryItem2(DirectoryInfo directory) : base(directory)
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

            // When the item was deleted (sorting of the Recycle Bin view).
            internal DateTime DateDeleted
            {
                get { throw new NotImplementedException("TODO"); }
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
            // Opens the item the plain way; Handlers.OpenPath falls back to it when the shell
            // start fails.
            internal void Open(FileItem item)
            {
                throw new NotImplementedException("TODO");
            }

            // Opens the item as part of a selection (Enter, double click): a folder becomes the
            // view, a file starts and is recorded in the statistics.
            internal void OpenSelection(FileItem item)
            {
                throw new NotImplementedException("TODO");
            }

            // Runs the default command of the item (template menu, "edit as new item").
            internal void ExecuteDefaultCommand(FileItem item)
            {
                throw new NotImplementedException("TODO");
            }

            // Opens the template file itself for editing.
            internal void OpenTemplate(FileItem item)
            {
                throw new NotImplementedException("TODO");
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
        NotLoaded,
        inClip,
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
