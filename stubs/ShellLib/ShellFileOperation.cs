// Stand-in for ShellLib's ShellFileOperation (a wrapper of the Windows shell's SHFileOperation),
// which can't be had here. Copies, moves, renames and deletes with System.IO; a delete with
// FOF_ALLOWUNDO goes to the freedesktop Trash, which is the Recycle Bin here. A target that
// exists is asked about, as the shell asks, unless FOF_NOCONFIRMATION or FOF_RENAMEONCOLLISION is
// set: replacing it replaces a file and merges a folder.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace ShellLib
{
    public class ShellFileOperation
    {
        public enum FileOperations
        {
            FO_MOVE = 0x0001,
            FO_COPY = 0x0002,
            FO_DELETE = 0x0003
        }

        [Flags]
        public enum ShellFileOperationFlags
        {
            FOF_SILENT = 0x0004,
            FOF_RENAMEONCOLLISION = 0x0008,
            FOF_NOCONFIRMATION = 0x0010,
            FOF_ALLOWUNDO = 0x0040,
            FOF_WANTNUKEWARNING = 0x4000
        }

        public FileOperations Operation;
        public ShellFileOperationFlags OperationFlags;
        public IntPtr OwnerWindow;
        public string[] SourceFiles;
        public string[] DestFiles;

        /// <summary>
        /// Runs the operation on every source; DestFiles[i] is the full target path of SourceFiles[i].
        /// Returns false when any item failed, or when the question on a target that exists was
        /// cancelled, which stops the operation there.
        /// </summary>
        public bool DoOperation()
        {
            bool ok = true;
            for (int i = 0; i < SourceFiles.Length; i++)
            {
                try
                {
                    string source = Path.GetFullPath(SourceFiles[i]);
                    if (!File.Exists(source) && !Directory.Exists(source))
                    {
                        ok = false;
                        continue;
                    }
                    if (Operation == FileOperations.FO_DELETE)
                    {
                        if ((OperationFlags & ShellFileOperationFlags.FOF_ALLOWUNDO) != 0)
                            MoveToTrash(source);
                        else
                            Remove(source);
                        continue;
                    }
                    string target = Path.GetFullPath(DestFiles[i]);
                    if (string.Equals(source, target, StringComparison.Ordinal))
                        continue;
                    if (target.StartsWith(source + Path.DirectorySeparatorChar, StringComparison.Ordinal))
                    {
                        // A folder can't go into itself.
                        ok = false;
                        continue;
                    }
                    if ((OperationFlags & ShellFileOperationFlags.FOF_RENAMEONCOLLISION) != 0)
                        target = FreeName(target);
                    else if ((OperationFlags & ShellFileOperationFlags.FOF_NOCONFIRMATION) == 0 && (File.Exists(target) || Directory.Exists(target)))
                    {
                        DialogResult answer = MessageBox.Show(Control.FromHandle(OwnerWindow), "\"" + Path.GetFileName(target) + "\" already exists in " + Path.GetDirectoryName(target) + ". Replace it?",
                            "Replace", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                        if (answer == DialogResult.Cancel)
                            return false;
                        if (answer == DialogResult.No)
                            continue;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    if (Operation == FileOperations.FO_COPY)
                        Copy(source, target);
                    else
                        Move(source, target);
                }
                catch (Exception)
                {
                    ok = false;
                }
            }
            return ok;
        }

        /// <summary>"name (2).ext", "name (3).ext", ... until the path is free.</summary>
        static string FreeName(string path)
        {
            string dir = Path.GetDirectoryName(path);
            bool isDir = Directory.Exists(path);
            string stem = isDir ? Path.GetFileName(path) : Path.GetFileNameWithoutExtension(path);
            string ext = isDir ? "" : Path.GetExtension(path);
            for (int n = 2; File.Exists(path) || Directory.Exists(path); n++)
                path = Path.Combine(dir, stem + " (" + n + ")" + ext);
            return path;
        }

        static void Copy(string source, string target)
        {
            if (File.Exists(source))
            {
                File.Copy(source, target, true);
                return;
            }
            Directory.CreateDirectory(target);
            foreach (string entry in Directory.GetFileSystemEntries(source))
                Copy(entry, Path.Combine(target, Path.GetFileName(entry)));
        }

        static void Move(string source, string target)
        {
            if (File.Exists(source))
            {
                if (File.Exists(target))
                    File.Delete(target);
                // Directory.Move renames a file in one step, which watchers see as a rename;
                // Mono's File.Move links and unlinks, seen as a create and a delete.
                try
                {
                    Directory.Move(source, target);
                }
                catch (IOException)
                {
                    File.Move(source, target);
                }
            }
            else if (Directory.Exists(target))
            {
                // Merge into the existing folder.
                foreach (string entry in Directory.GetFileSystemEntries(source))
                    Move(entry, Path.Combine(target, Path.GetFileName(entry)));
                Directory.Delete(source, false);
            }
            else
            {
                try
                {
                    Directory.Move(source, target);
                }
                catch (IOException)
                {
                    // Another file system: copy, then delete.
                    Copy(source, target);
                    Directory.Delete(source, true);
                }
            }
            ForgetTrashInfo(source);
        }

        static void Remove(string path)
        {
            if (File.Exists(path))
                File.Delete(path);
            else
                Directory.Delete(path, true);
            ForgetTrashInfo(path);
        }

        internal static string TrashFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Trash"); }
        }

        /// <summary>
        /// Moves the item into Trash/files and writes Trash/info/NAME.trashinfo with its original
        /// path and the deletion date, as the freedesktop Trash specification lays down.
        /// </summary>
        static void MoveToTrash(string path)
        {
            string files = Path.Combine(TrashFolder, "files");
            string info = Path.Combine(TrashFolder, "info");
            Directory.CreateDirectory(files);
            Directory.CreateDirectory(info);
            string name = Path.GetFileName(path);
            string infoFile = null;
            for (int n = 1; infoFile == null; n++)
            {
                string candidate = n == 1 ? name : name + "." + n;
                string candidateInfo = Path.Combine(info, candidate + ".trashinfo");
                if (File.Exists(Path.Combine(files, candidate)) || Directory.Exists(Path.Combine(files, candidate)))
                    continue;
                try
                {
                    // CreateNew reserves the name, so two deletes can't take the same one.
                    using (var writer = new StreamWriter(new FileStream(candidateInfo, FileMode.CreateNew)))
                    {
                        writer.Write("[Trash Info]\nPath=" + string.Join("/", path.Split('/').Select(Uri.EscapeDataString)) +
                            "\nDeletionDate=" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture) + "\n");
                    }
                    name = candidate;
                    infoFile = candidateInfo;
                }
                catch (IOException) when (File.Exists(candidateInfo))
                {
                }
            }
            try
            {
                Move(path, Path.Combine(files, name));
            }
            catch
            {
                File.Delete(infoFile);
                throw;
            }
        }

        /// <summary>An item that leaves Trash/files takes its .trashinfo with it.</summary>
        static void ForgetTrashInfo(string path)
        {
            if (string.Equals(Path.GetDirectoryName(path), Path.Combine(TrashFolder, "files"), StringComparison.Ordinal))
                File.Delete(Path.Combine(TrashFolder, "info", Path.GetFileName(path) + ".trashinfo"));
        }
    }
}
