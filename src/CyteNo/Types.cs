using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using App;

namespace CyteNo
{
    internal sealed class ArchiveEventArgs : EventArgs
    {
        /// <summary>
        /// True when a device arrived, false when one was removed.
        /// </summary>
        internal readonly bool Arrived;

        internal ArchiveEventArgs(bool arrived)
        {
            Arrived = arrived;
        }
    }

    internal delegate void WndProcDelegate(ref Message m);

    /// <summary>
    /// Pieces of paths that the location bar looks for.
    /// </summary>
    internal static class Constants
    {
        // The path separator of the system the program runs on ("\\" on Windows).
        internal static readonly string backSlash = Path.DirectorySeparatorChar.ToString();
        internal const string colon = ":";
        internal static readonly string lnkExtension = StringLookup.Get(220);
        // Meant to match the start of a drive path ("C:"); one string can't stand for every drive
        // letter, so the empty string lets every path through.
        internal const string letterWithColon = "";
    }

    /// <summary>
    /// The location bar. Setting Text from code raises TextChanged once, as on Windows; Mono's
    /// ToolStripTextBox raises it twice (from its text box and from the item), and the second time
    /// the bar's handler no longer sees the flag that marks the change as made by code.
    /// </summary>
    internal sealed class LocationBarTextBox : ToolStripTextBox
    {
        public override string Text
        {
            get { return base.Text; }
            set { TextBox.Text = value; }
        }
    }

    /// <summary>
    /// Types of the notices that undo, link and delete actions show.
    /// </summary>
    internal static class NotifyBoxType
    {
        internal const int Mute = 8;
        internal const int NoMute = 10;
    }

    /// <summary>
    /// Types of the notices about the current view.
    /// </summary>
    internal static class MessageType
    {
        internal const int important = 1;
        internal const int selection = 3;
        internal const int sizes = 5;
    }

    /// <summary>
    /// Operation types of the statistics table.
    /// </summary>
    internal enum Operation
    {
        gotoFolder = 0,
    }

    internal static class Localized
    {
        /// <summary>
        /// The culture the month names are written in.
        /// </summary>
        internal static string Culture
        {
            get { return CultureInfo.CurrentUICulture.Name; }
        }
    }

    internal static class PathExtensions
    {
        /// <summary>
        /// True when path lies inside the directory ancestor (at any depth), ignoring case.
        /// </summary>
        internal static bool IsAncestorOf(string ancestor, string path)
        {
            string prefix = ancestor.TrimEnd('\\', '/');
            return path.Length > prefix.Length + 1
                && path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)
                && (path[prefix.Length] == '\\' || path[prefix.Length] == '/');
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct ShellNotifyEntry
    {
        public IntPtr pIdl;
        [MarshalAs(UnmanagedType.Bool)]
        public bool Recursively;
    }

    [Flags]
    internal enum ShellChangeEvents
    {
        SHCNE_MEDIAINSERTED = 0x20,
        SHCNE_MEDIAREMOVED = 0x40,
    }

    internal enum ShellChangeFlags
    {
        None = 0,
    }

    internal class TagMatchClosure
    {
        public long TagId;

        public bool IsMatch(Tuple<TagRecord, int> tag)
        {
            return tag.Item1.id == TagId;
        }
    }

    internal sealed class ExcludedTagMatchClosure : TagMatchClosure
    {
    }

    internal sealed class CollectionExclusionFilter
    {
        public MainWindow.CollectionDescriptor Collection;

        public bool NotInExcludedTags(long tagId)
        {
            return !Collection.TagsExcluded.Contains(tagId);
        }
    }

    /// <summary>
    /// Sorts file items by size, the largest first.
    /// </summary>
    internal sealed class SizeComparer : IComparer<ItemListView.FileItem>
    {
        public int Compare(ItemListView.FileItem x, ItemListView.FileItem y)
        {
            return ((FileInfo)y.File).Length.CompareTo(((FileInfo)x.File).Length);
        }
    }
}

namespace CyteNo.Codes
{
    /// <summary>
    /// Help topics.
    /// </summary>
    internal static class DOC
    {
        // The topic's name is not known.
        internal const string TagsTiming = "";
    }
}

namespace App
{
    internal static class StreamUtil
    {
        /// <summary>
        /// The bytes of the stream from the offset to its end.
        /// </summary>
        internal static byte[] ReadBytes(int offset, Stream stream)
        {
            stream.Position = offset;
            using (MemoryStream memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }
    }
}
