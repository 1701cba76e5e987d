using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Media;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using App;

namespace CyteNo
{
    internal static partial class Commns
    {
        /// <summary>
        /// Animated showing and hiding of controls.
        /// </summary>
        internal static class Util
        {
            internal enum Effect { Roll }

            private const int AW_HOR_POSITIVE = 0x1, AW_HOR_NEGATIVE = 0x2, AW_VER_POSITIVE = 0x4, AW_VER_NEGATIVE = 0x8;
            private const int AW_HIDE = 0x10000, AW_ACTIVATE = 0x20000;

            [DllImport("user32.dll")]
            private static extern bool AnimateWindow(IntPtr hWnd, int time, int flags);

            /// <summary>
            /// Shows a hidden control or hides a shown one with the effect, over msec milliseconds;
            /// angle gives the direction of the roll in degrees (0 = left to right, 90 = top to
            /// bottom).
            /// </summary>
            internal static void Animate(Control control, Effect effect, int msec, int angle)
            {
                int flags = 0;
                if (control.Visible)
                {
                    flags |= AW_HIDE;
                    angle += 180;
                }
                else if (control.TopLevelControl == control)
                    flags |= AW_ACTIVATE;
                angle %= 360;
                flags |= angle < 90 || angle >= 270 ? AW_HOR_POSITIVE : AW_HOR_NEGATIVE;
                flags |= angle > 0 && angle < 180 ? AW_VER_POSITIVE : angle > 180 ? AW_VER_NEGATIVE : 0;
                AnimateWindow(control.Handle, msec, flags);
                control.Visible = !control.Visible;
            }
        }

        private static ToolTip nameHint;

        /// <summary>
        /// Postpones the reminders (the Postpone button of the reminders panel): the event-time
        /// dialog opens at the screen point on the tag's default time from now; on OK the events
        /// move to the chosen time and leave the list until then.
        /// </summary>
        internal static void PostponeReminders(List<LogEntry> reminders, Point location)
        {
            Tuple<TagRecord, int> tag;
            lock (TagsLocker)
                tag = Tags.FirstOrDefault(t => t.Item1.id == reminders[0].Tagid);
            using (ChangeDateTime changeTime = new ChangeDateTime(tag != null ? NearestTime(tag.Item1).Value : DateTime.Now))
            {
                changeTime.StartPosition = FormStartPosition.Manual;
                changeTime.Location = location;
                if (changeTime.ShowDialog(MW) != DialogResult.OK)
                    return;
                lock (EOCLocker)
                    using (EntityObjectContext context = new EntityObjectContext(EntityConnectionString))
                    {
                        foreach (LogEntry reminder in reminders)
                            foreach (CriticalTimes time in context.CriticalTimes.Where(c => c.id == reminder.Eventid))
                                time.eventtime = changeTime.Time;
                        context.SaveChanges();
                    }
                foreach (LogEntry reminder in reminders)
                    MW.RemoveReminderRow(reminder);
            }
        }

        /// <summary>
        /// Cut or copy of the selected items (the focused one when none is selected).
        /// </summary>
        internal static void CutCopy(bool cut)
        {
            Handlers.SelectFocusedIfEmpty();
            if (ItemsC.Selected.Count > 0)
                CutCopy(cut, FilesToData());
        }

        /// <summary>
        /// Puts the paths on the clipboard as Explorer does, a file drop with the drop effect
        /// (2, move, for a cut; 5, copy and link, for a copy) under the name the clipboard reader
        /// of the main window looks for, and takes them as the items to paste.
        /// </summary>
        internal static void CutCopy(bool cut, string[] paths)
        {
            if (MW.InvokeRequired)
            {
                MW.Invoke(new Action<bool, string[]>(CutCopy), cut, paths);
                return;
            }
            DataObject data = new DataObject(DataFormats.FileDrop, paths);
            data.SetData(StringLookup.GetString(1874), new MemoryStream(BitConverter.GetBytes(cut ? 2 : 5)));
            try
            {
                Clipboard.SetDataObject(data, true);
            }
            catch (ExternalException ex)
            {
                ReportException(ex);
            }
            ItemsC.ClipboardCut = cut;
            ItemsC.ClipboardItems = paths.ToList();
            // The clip marks are read again for every item, as after a clipboard change.
            lock (ItemsC.AllItemsLock)
                foreach (ItemListView.FileItem item in ItemsC.AllItems)
                    item.ClipIcon = ClipIconKind.Null;
            ItemsC.ResetUpdate();
            MW.GlobalSelectedChanged();
        }

        /// <summary>
        /// Starts the inline rename (F2) of the item: an edit box over its tile, beside the icon.
        /// Enter renames (when the name is valid), Escape cancels, leaving the box renames a valid
        /// name. ItemsC.Renamed is the item while the box is open.
        /// </summary>
        internal static void InitializeRename(ItemListView.FileItem item)
        {
            if (ItemsC.Renamed != null)
                return;
            ItemsC.RevealItem(item);
            ItemTile tile = item.RenderingControl;
            if (tile == null)
                return;
            bool isFolder = item.File is DirectoryInfo, done = false;
            string oldPath = item.File.FullName;
            TextBox box = new TextBox();
            box.Text = item.File.Name;
            int left = MW.IconRectangle.Right + (int)(4 * DpiXratio);
            box.SetBounds(left, MW.IconRectangle.Top, Math.Max(tile.ClientSize.Width - left - (int)(4 * DpiXratio), 20), box.Height);
            Action<bool, bool> finish = (rename, keepFocus) =>
            {
                if (done)
                    return;
                done = true;
                string newName = box.Text;
                ItemsC.Renamed = null;
                tile.Controls.Remove(box);
                tile.BeginInvoke(new Action(box.Dispose));
                if (keepFocus)
                    tile.Focus();
                if (rename && !string.Equals(newName, item.File.Name, StringComparison.Ordinal))
                {
                    string newPath = Path.Combine(Path.GetDirectoryName(oldPath), newName);
                    if (Handlers.RenameDirectory(oldPath, newPath, true) == 0 && item.File.FullName == oldPath)
                        MW.UpdateItemPath(item, oldPath, newPath);
                }
            };
            box.KeyPress += (sender, e) => EvaluateFileName(isFolder, item.MaxLength, sender, e);
            box.KeyDown += (sender, e) =>
            {
                if (e.KeyCode == Keys.Enter)
                {
                    e.SuppressKeyPress = true;
                    if (EvaluateFullFileName(isFolder, box))
                        finish(true, true);
                }
                else if (e.KeyCode == Keys.Escape)
                {
                    e.SuppressKeyPress = true;
                    finish(false, true);
                }
            };
            box.Leave += (sender, e) => finish(EvaluateFullFileName(isFolder, box), false);
            ItemsC.Renamed = item;
            tile.Controls.Add(box);
            box.BringToFront();
            box.Focus();
            // A file's extension stays out of the selection, as in Explorer.
            int stem = Path.GetFileNameWithoutExtension(box.Text).Length;
            box.Select(0, isFolder || stem == 0 ? box.TextLength : stem);
        }

        /// <summary>
        /// The item of a file chosen as a New-document template; the caller tags it as one.
        /// </summary>
        internal static ItemListView.FileItem AddFileAsTemplate(string path)
        {
            ItemListView.FileItem item = CreateFileItem(path);
            item.Type = CollectionType.Templates;
            return item;
        }

        /// <summary>
        /// The time the tag's event comes next: now plus periodvalue (1 when unset) hours, days,
        /// months or years, as tagperiod 0, 1, 2 or 3 chooses in the tag editor.
        /// </summary>
        internal static DateTime? NearestTime(TagRecord tag)
        {
            int value = tag.periodvalue ?? 1;
            switch (tag.tagperiod ?? 0)
            {
                case 1:
                    return DateTime.Now.AddDays(value);
                case 2:
                    return DateTime.Now.AddMonths(value);
                case 3:
                    return DateTime.Now.AddYears(value);
                default:
                    return DateTime.Now.AddHours(value);
            }
        }

        /// <summary>
        /// The folder that a Desktop.ini describes, which is the folder holding it; "" when there
        /// is no such file.
        /// </summary>
        internal static string GetIniFolder(string iniPath)
        {
            return File.Exists(iniPath) ? Path.GetDirectoryName(iniPath) : "";
        }

        /// <summary>
        /// Whether an existing path that the file watchers report belongs in the current view: it
        /// is not hidden by the hidden and system file settings, and it lies in one of the
        /// collection's folders (any path for a collection without folders, and the Recycle Bin).
        /// </summary>
        internal static bool IsItemVisibleOnCollection(string path)
        {
            if (!ItemsC.IsItemVisible(ToFileSystemInfo(path)))
                return false;
            MainWindow.CollectionDescriptor collection = MW.CurrentCollection;
            return collection.Type == CollectionType.Recycle || collection.Collection.Count == 0 ||
                collection.Collection.Exists(d => IsInDirectory(path, d.Directory));
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int readlink(string path, byte[] buffer, int size);

        private static readonly Guid ShellLinkClassId = new Guid("00021401-0000-0000-C000-000000000046");

        /// <summary>
        /// The target of a shortcut: a symbolic link's target, or the local path that a shell link
        /// (.lnk) file holds in its LinkInfo; "" when the path is neither or names no local target.
        /// </summary>
        internal static string GetShortcutTarget(string path)
        {
            try
            {
                if ((File.GetAttributes(path) & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint)
                {
                    byte[] target = new byte[4096];
                    int length = readlink(path, target, target.Length);
                    if (length > 0)
                        return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(path), Encoding.UTF8.GetString(target, 0, length)));
                }
                using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
                {
                    // The header: its size (0x4C), the class id and the flags; bit 0 tells that an
                    // item id list follows the header, bit 1 that the LinkInfo follows.
                    if (reader.BaseStream.Length < 0x4C || reader.ReadInt32() != 0x4C || new Guid(reader.ReadBytes(16)) != ShellLinkClassId)
                        return "";
                    int flags = reader.ReadInt32();
                    reader.BaseStream.Position = 0x4C;
                    if ((flags & 1) != 0)
                        reader.BaseStream.Position += reader.ReadUInt16() + 2;
                    if ((flags & 2) == 0)
                        return "";
                    long linkInfo = reader.BaseStream.Position;
                    reader.ReadInt32();
                    int headerSize = reader.ReadInt32(), infoFlags = reader.ReadInt32();
                    reader.ReadInt32();
                    int basePath = reader.ReadInt32();
                    reader.ReadInt32();
                    int suffix = reader.ReadInt32();
                    // Bit 0: there is a volume and a local base path; the path suffix follows it.
                    if ((infoFlags & 1) == 0)
                        return "";
                    if (headerSize >= 0x24)
                    {
                        int basePathUnicode = reader.ReadInt32(), suffixUnicode = reader.ReadInt32();
                        if (basePathUnicode != 0)
                            return ReadLinkString(reader, linkInfo + basePathUnicode, true) + ReadLinkString(reader, linkInfo + suffixUnicode, true);
                    }
                    return ReadLinkString(reader, linkInfo + basePath, false) + ReadLinkString(reader, linkInfo + suffix, false);
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// A zero-ended string of a shell link at the position, in the system code page or UTF-16.
        /// </summary>
        private static string ReadLinkString(BinaryReader reader, long position, bool unicode)
        {
            reader.BaseStream.Position = position;
            List<byte> bytes = new List<byte>();
            for (byte[] unit = reader.ReadBytes(unicode ? 2 : 1); unit.Length > 0 && unit.Any(b => b != 0); unit = reader.ReadBytes(unicode ? 2 : 1))
                bytes.AddRange(unit);
            return (unicode ? Encoding.Unicode : Encoding.Default).GetString(bytes.ToArray());
        }

        /// <summary>
        /// Whether the path lies outside the drives of the user's documents (a removable, network
        /// or other drive): items there are copied, not moved, by default.
        /// </summary>
        internal static bool IsSpecialLocation(string path)
        {
            return !Handlers.IsInDocumentDrive(path);
        }

        /// <summary>
        /// Whether the path can't be changed: it is on optical media or marked read-only.
        /// </summary>
        internal static bool IsReadOnly(string path)
        {
            try
            {
                if (new DriveInfo(Path.GetPathRoot(path)).DriveType == DriveType.CDRom)
                    return true;
            }
            catch (ArgumentException) { }
            return Exists(path) && (File.GetAttributes(path) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly;
        }

        /// <summary>
        /// Called when the Desk or the Archive was replaced, before their nodes are rebuilt.
        /// Commns keeps nothing taken from them (IsDeskCollection reads MW.Desk each time; the
        /// watchers belong to the main window, which rebuilds them with the view), so there is
        /// nothing left to drop here.
        /// </summary>
        internal static void OnDeskOrArchiveReplaced()
        {
        }

        /// <summary>
        /// Submit feedback: a new message in the mail program, titled as a bug report.
        /// </summary>
        internal static void SendFeedback()
        {
            OpenItem("mailto:?subject=" + Uri.EscapeDataString(UiStrings.BugReportTitle));
        }

        /// <summary>
        /// Ends a command whose work goes on in its own thread (the e-mail sending). The thread
        /// takes the selection and reports its own errors, so nothing is left to do here.
        /// </summary>
        internal static void FinishCommand()
        {
        }

        /// <summary>
        /// The background step of a drive refresh whose continuation refreshes the file menu. The
        /// drive-dependent state (MyDocumentDrives) is read by the drive task that runs beside it
        /// (LoadDrives), and nothing reads device names, so nothing more is read here.
        /// </summary>
        internal static void GetDeviceNames()
        {
        }

        /// <summary>
        /// KeyPress filter of a name box: a character that a file or folder name can't hold, or
        /// one past maxLength, is refused with a hint; editing keys pass. True when accepted.
        /// </summary>
        internal static bool EvaluateFileName(bool isFolder, int maxLength, object sender, KeyPressEventArgs e)
        {
            TextBox box = (TextBox)sender;
            if (char.IsControl(e.KeyChar))
                return true;
            if (Array.IndexOf(Path.GetInvalidFileNameChars(), e.KeyChar) >= 0)
            {
                e.Handled = true;
                ShowNameHint(box, UiStrings.WrongCharacthersInItemName);
                return false;
            }
            if (box.TextLength - box.SelectionLength >= maxLength)
            {
                e.Handled = true;
                SystemSounds.Beep.Play();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks the whole name in the box: it must not be empty nor hold characters a name
        /// can't hold; a folder name loses its trailing dots (as Windows drops them) and must not
        /// be dots only. The box tells why. True when the name can be used.
        /// </summary>
        internal static bool EvaluateFullFileName(bool isFolder, TextBox textBox)
        {
            string name = textBox.Text;
            if (name.Trim().Length == 0)
            {
                ShowNameHint(textBox, UiStrings.NameCannotBeEmpty);
                return false;
            }
            if (name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                ShowNameHint(textBox, UiStrings.WrongCharacthersInItemName);
                return false;
            }
            if (isFolder && name.EndsWith(".", StringComparison.Ordinal))
            {
                if (name.Trim('.', ' ').Length == 0)
                {
                    ShowNameHint(textBox, UiStrings.FolderContainsOnlyDots);
                    return false;
                }
                textBox.Text = name.TrimEnd('.');
                ShowNameHint(textBox, UiStrings.DotsRemoved);
            }
            return true;
        }

        private static void ShowNameHint(TextBox box, string message)
        {
            if (nameHint == null)
                nameHint = new ToolTip { ToolTipTitle = UiStrings.InvalidInput };
            nameHint.Show(message, box, 0, box.Height, 2000);
            SystemSounds.Beep.Play();
        }

        /// <summary>
        /// A destination folder as the New dialog lists it.
        /// </summary>
        internal static string GetPath(string directory)
        {
            return ShortenPath(directory);
        }

        // The parent folder's name, shown in brackets after a node name that two nodes share.
        internal static string ExtraFileName(string path)
        {
            return Path.GetFileName(Path.GetDirectoryName(path));
        }

        /// <summary>
        /// The name of a folder picked in the folder dialog: the name its Desktop.ini gives it, as
        /// the special folders have, else its own.
        /// </summary>
        internal static string FolderFriendlyName(string path)
        {
            return GetIniFriendlyName(path);
        }

        /// <summary>
        /// The folder name to show: LocalizedResourceName of the folder's Desktop.ini when it is
        /// plain text (an "@" reference to a resource needs the shell), else the folder name.
        /// </summary>
        internal static string GetIniFriendlyName(string path)
        {
            string ini = Path.Combine(path, "desktop.ini"), section = "", name = "";
            if (File.Exists(ini))
                foreach (string line in File.ReadAllLines(ini).Select(l => l.Trim()))
                {
                    if (line.StartsWith("[", StringComparison.Ordinal))
                        section = line.Trim('[', ']');
                    else if (section.Equals(".ShellClassInfo", StringComparison.OrdinalIgnoreCase) && line.StartsWith("LocalizedResourceName=", StringComparison.OrdinalIgnoreCase))
                        name = line.Substring(line.IndexOf('=') + 1).Trim();
                }
            return name.Length > 0 && name[0] != '@' ? name : DirectoryDisplayName(path);
        }

        /// <summary>
        /// A folder as a notice names it. A notice draws text only, so the small icon is left out
        /// and the path is shortened.
        /// </summary>
        internal static string PathForNotice(string path)
        {
            return ShortenPath(path);
        }

        private const int ShortPathLength = 50;

        /// <summary>
        /// A long path shortened to ShortPathLength characters for display: the beginning and the
        /// last part stay, "..." stands for what is cut between them.
        /// </summary>
        internal static string ShortenPath(string path)
        {
            if (path.Length <= ShortPathLength)
                return path;
            string last = Path.DirectorySeparatorChar + Path.GetFileName(path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
            int keep = ShortPathLength - 3 - last.Length;
            return keep > 0 ? path.Substring(0, keep) + "..." + last : "..." + last.Substring(last.Length - (ShortPathLength - 3));
        }
    }
}
