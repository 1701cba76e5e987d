// Stand-in for the Windows shell's compressed (zip) folders, part of the Shell32.Shell stand-in:
// a zip file opened with NameSpace lists its top-level entries, CopyHere packs files and folders
// into it, and a folder's CopyHere of its items unpacks them (System.IO.Compression).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Shell32
{
    public partial class Shell
    {
        sealed class ZipFolder : FolderBase
        {
            readonly string path;

            internal ZipFolder(string path)
            {
                this.path = path;
            }

            /// <summary>An empty file, or one that starts as a zip archive does.</summary>
            internal static bool IsZip(string path)
            {
                if (!File.Exists(path))
                    return false;
                var head = new byte[4];
                using (var stream = File.OpenRead(path))
                {
                    int read = stream.Read(head, 0, 4);
                    return read == 0 || (read == 4 && head[0] == 'P' && head[1] == 'K' &&
                        ((head[2] == 3 && head[3] == 4) || (head[2] == 5 && head[3] == 6)));
                }
            }

            static string EntryName(ZipArchiveEntry entry)
            {
                return entry.FullName.Replace('\\', '/');
            }

            protected override List<Item> List()
            {
                var items = new List<Item>();
                if (new FileInfo(path).Length == 0)
                    return items;
                using (var archive = ZipFile.OpenRead(path))
                {
                    foreach (string name in archive.Entries.Select(EntryName))
                    {
                        int slash = name.IndexOf('/');
                        string top = slash < 0 ? name : name.Substring(0, slash);
                        if (top.Length > 0 && !items.Any(item => item.name == top))
                            items.Add(new Item { name = top, path = Path.Combine(path, top), folder = slash >= 0, zip = this });
                    }
                }
                return items;
            }

            /// <summary>Packs the file or folder at the path vItem, replacing entries of the same name.</summary>
            public override void CopyHere(object vItem, object vOptions)
            {
                // vOptions is ignored in this stub, so an entry of the same name is always
                // replaced without asking; the shell's Folder.CopyHere reads copy flags from this
                // argument.
                string source = Path.GetFullPath((string)vItem);
                string name = Path.GetFileName(source);
                using (var archive = new ZipArchive(new FileStream(path, FileMode.Open, FileAccess.ReadWrite), ZipArchiveMode.Update))
                {
                    foreach (var entry in archive.Entries.Where(e => EntryName(e) == name || EntryName(e).StartsWith(name + "/", StringComparison.Ordinal)).ToList())
                        entry.Delete();
                    Pack(archive, source, name);
                }
            }

            void Pack(ZipArchive archive, string source, string entryName)
            {
                if (source == path)
                    return;
                if (!Directory.Exists(source))
                {
                    archive.CreateEntryFromFile(source, entryName);
                    return;
                }
                var entries = Directory.GetFileSystemEntries(source).Where(e => e != path).ToList();
                if (entries.Count == 0)
                    archive.CreateEntry(entryName + "/");
                foreach (string entry in entries)
                    Pack(archive, entry, entryName + "/" + Path.GetFileName(entry));
            }

            /// <summary>Unpacks the top-level entry NAME (a file or a folder) into TARGET.</summary>
            internal void Extract(string name, string target)
            {
                target = Path.GetFullPath(target);
                using (var archive = ZipFile.OpenRead(path))
                {
                    foreach (var entry in archive.Entries)
                    {
                        string entryName = EntryName(entry);
                        if (entryName != name && !entryName.StartsWith(name + "/", StringComparison.Ordinal))
                            continue;
                        string file = Path.GetFullPath(Path.Combine(target, entryName.Replace('/', Path.DirectorySeparatorChar)));
                        // An entry that would land outside the target is left out.
                        if (!file.StartsWith(target + Path.DirectorySeparatorChar, StringComparison.Ordinal))
                            continue;
                        if (entryName.EndsWith("/", StringComparison.Ordinal))
                        {
                            Directory.CreateDirectory(file);
                            continue;
                        }
                        Directory.CreateDirectory(Path.GetDirectoryName(file));
                        entry.ExtractToFile(file, true);
                    }
                }
            }
        }
    }
}
