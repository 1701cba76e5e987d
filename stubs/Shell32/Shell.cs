// Stand-in for the Windows shell's Shell object (Shell32.Shell, IShellDispatch), which can't be
// had here. NameSpace opens a folder, a zip file (Shell.Zip.cs) or the Recycle Bin
// (Shell.RecycleBin.cs, the freedesktop Trash), through the Folder, FolderItem and FolderItems
// interfaces of src/Shell32/Shell32.Api.cs. Work is done at once: CopyHere returns when done.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Shell32
{
    public partial class Shell
    {
        /// <summary>
        /// A folder path, a zip file, or the Recycle Bin (10 or its parsing name); null for
        /// anything else, as the shell does.
        /// </summary>
        public Folder NameSpace(object vDir)
        {
            string path = vDir as string;
            if (Equals(vDir, 10) || string.Equals(path, "::{645FF040-5081-101B-9F08-00AA002F954E}", StringComparison.OrdinalIgnoreCase))
                return new RecycleBin();
            if (path == null)
                return null;
            if (Directory.Exists(path))
                return new DirectoryFolder(Path.GetFullPath(path));
            if (ZipFolder.IsZip(path))
                return new ZipFolder(Path.GetFullPath(path));
            return null;
        }

        sealed class Item : FolderItem
        {
            internal string name;
            internal string path;
            internal bool folder;
            internal ZipFolder zip;
            internal string originalFolder;
            internal DateTime deleted;

            internal static Item Of(string path)
            {
                return new Item { name = System.IO.Path.GetFileName(path), path = path, folder = Directory.Exists(path) };
            }

            public string Name
            {
                get { return name; }
                set { throw new NotSupportedException(); }
            }

            public string Path { get { return path; } }

            public bool IsLink
            {
                get { throw new NotSupportedException(); }
            }

            public bool IsFolder { get { return folder; } }

            public bool IsFileSystem { get { return zip == null; } }
        }

        sealed class ItemList : FolderItems
        {
            readonly List<Item> items;

            internal ItemList(List<Item> items)
            {
                this.items = items;
            }

            public int Count { get { return items.Count; } }

            public IEnumerator GetEnumerator()
            {
                return items.GetEnumerator();
            }
        }

        abstract class FolderBase : Folder
        {
            protected abstract List<Item> List();

            public FolderItems Items()
            {
                return new ItemList(List());
            }

            public FolderItem ParseName(string bName)
            {
                return List().FirstOrDefault(item => item.name == bName);
            }

            public abstract void CopyHere(object vItem, object vOptions);

            public virtual string GetDetailsOf(object vItem, int iColumn)
            {
                return "";
            }
        }

        sealed class DirectoryFolder : FolderBase
        {
            readonly string path;

            internal DirectoryFolder(string path)
            {
                this.path = path;
            }

            protected override List<Item> List()
            {
                return Directory.GetFileSystemEntries(path).Select(Item.Of).ToList();
            }

            /// <summary>
            /// The detail columns that the previews read of a file: an image's dimensions,
            /// "width x height" (column 31, or 26 on systems before Vista), read from the file;
            /// "" for any other column or file.
            /// </summary>
            public override string GetDetailsOf(object vItem, int iColumn)
            {
                var item = (Item)vItem;
                if ((iColumn == 31 || iColumn == 26) && !item.folder)
                    try
                    {
                        using (var stream = File.OpenRead(item.path))
                        using (var image = System.Drawing.Image.FromStream(stream, false, false))
                            return image.Width + " x " + image.Height;
                    }
                    catch (ArgumentException)
                    {
                        // Not an image.
                    }
                return "";
            }

            /// <summary>Unpacks an item of a zip folder into this folder, replacing what is there.</summary>
            public override void CopyHere(object vItem, object vOptions)
            {
                var item = (Item)vItem;
                if (item.zip == null)
                    throw new NotSupportedException();
                item.zip.Extract(item.name, path);
            }
        }
    }
}
