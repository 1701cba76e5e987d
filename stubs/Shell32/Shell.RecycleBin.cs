// Stand-in for the Windows Recycle Bin as the shell shows it, part of the Shell32.Shell stand-in:
// the freedesktop Trash (~/.local/share/Trash, files/ and info/NAME.trashinfo). Each item is the
// trashed file or folder in files/, named as it was; detail column 1 is the folder it was deleted
// from, column 2 the date it was deleted.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Shell32
{
    public partial class Shell
    {
        sealed class RecycleBin : FolderBase
        {
            protected override List<Item> List()
            {
                var items = new List<Item>();
                string trash = ShellLib.ShellFileOperation.TrashFolder;
                if (!Directory.Exists(Path.Combine(trash, "info")))
                    return items;
                foreach (string info in Directory.GetFiles(Path.Combine(trash, "info"), "*.trashinfo"))
                {
                    string stored = Path.Combine(trash, "files", Path.GetFileNameWithoutExtension(info));
                    if (!File.Exists(stored) && !Directory.Exists(stored))
                        continue;
                    string original = null;
                    DateTime deleted = DateTime.MinValue;
                    foreach (string line in File.ReadAllLines(info))
                    {
                        if (line.StartsWith("Path=", StringComparison.Ordinal))
                            original = Path.Combine(trash, Uri.UnescapeDataString(line.Substring(5)));
                        else if (line.StartsWith("DeletionDate=", StringComparison.Ordinal))
                            DateTime.TryParse(line.Substring(13), CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out deleted);
                    }
                    if (original == null)
                        continue;
                    items.Add(new Item
                    {
                        name = Path.GetFileName(original),
                        path = stored,
                        folder = Directory.Exists(stored),
                        originalFolder = Path.GetDirectoryName(original),
                        deleted = deleted
                    });
                }
                return items;
            }

            public override string GetDetailsOf(object vItem, int iColumn)
            {
                var item = (Item)vItem;
                if (iColumn == 1)
                    return item.originalFolder;
                if (iColumn == 2)
                    return item.deleted.ToString(CultureInfo.CurrentCulture);
                return "";
            }

            /// <summary>Items go to the Recycle Bin through ShellLib's delete, not through here.</summary>
            public override void CopyHere(object vItem, object vOptions)
            {
                throw new NotSupportedException();
            }
        }
    }
}
