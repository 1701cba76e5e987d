using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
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
            internal enum Effect { Roll, Slide, Center, Blend }

            private const int AW_HOR_POSITIVE = 0x1, AW_HOR_NEGATIVE = 0x2, AW_VER_POSITIVE = 0x4, AW_VER_NEGATIVE = 0x8;
            private const int AW_CENTER = 0x10, AW_HIDE = 0x10000, AW_ACTIVATE = 0x20000, AW_SLIDE = 0x40000, AW_BLEND = 0x80000;

            [DllImport("user32.dll")]
            private static extern bool AnimateWindow(IntPtr hWnd, int time, int flags);

            /// <summary>
            /// Shows a hidden control or hides a shown one with the effect, over msec milliseconds;
            /// angle gives the direction of a roll or slide in degrees (0 = left to right, 90 = top
            /// to bottom).
            /// </summary>
            internal static void Animate(Control control, Effect effect, int msec, int angle)
            {
                int flags = effect == Effect.Slide ? AW_SLIDE : effect == Effect.Center ? AW_CENTER : effect == Effect.Blend ? AW_BLEND : 0;
                if (control.Visible)
                {
                    flags |= AW_HIDE;
                    angle += 180;
                }
                else if (control.TopLevelControl == control)
                    flags |= AW_ACTIVATE;
                angle %= 360;
                if (effect == Effect.Roll || effect == Effect.Slide)
                    flags |= angle < 90 || angle >= 270 ? AW_HOR_POSITIVE : AW_HOR_NEGATIVE;
                if (effect == Effect.Roll || effect == Effect.Slide)
                    flags |= angle > 0 && angle < 180 ? AW_VER_POSITIVE : angle > 180 ? AW_VER_NEGATIVE : 0;
                try
                {
                    AnimateWindow(control.Handle, msec, flags);
                }
                catch (Exception) { }
                control.Visible = !control.Visible;
            }
        }

        // Shows the reminders panel for the given reminders at the screen point (MainWindow.13,
        // the "show" button of one reminder row).
        internal static void ShowRemindersTemporarily(List<LogEntry> reminders, Point location)
        {
            throw new NotImplementedException("TODO");
        }

        // Puts the selected items (or the given paths) on the clipboard as a file drop with the cut
        // or copy drop effect, and records them in ItemsC.ClipboardItems / ClipboardCut.
        internal static void CutCopy(bool cut)
        {
            throw new NotImplementedException("TODO");
        }

        internal static void CutCopy(bool cut, string[] paths)
        {
            throw new NotImplementedException("TODO");
        }

        // Sends the path to the Recycle Bin (PrepareFilesAsync).
        internal static void MoveToCycleBin(string path)
        {
            throw new NotImplementedException("TODO");
        }

        // Starts the inline rename (F2) of the item on its tile: sets ItemsC.Renamed and shows the
        // edit box.
        internal static void InitializeRename(ItemListView.FileItem item)
        {
            throw new NotImplementedException("TODO");
        }

        // Registers the file as a New-document template (tag 1) and returns its item, whose Type is
        // CollectionType.Templates (MainWindow.8, "add template" dialog).
        internal static ItemListView.FileItem AddFileAsTemplate(string path)
        {
            throw new NotImplementedException("TODO");
        }

        // The next event time of the tag from its tagperiod / periodvalue (TagNotifier stores it as
        // CriticalTimes.eventtime).
        internal static DateTime? NearestTime(TagRecord tag)
        {
            throw new NotImplementedException("TODO");
        }

        // Reads a Desktop.ini and returns the folder it stands for ("" when none).
        internal static string HtoIC(string iniPath)
        {
            throw new NotImplementedException("TODO");
        }

        // Whether a path that the file watchers report belongs in the current collection's view.
        internal static bool IsItemVisibleOnCollection(string path)
        {
            throw new NotImplementedException("TODO");
        }

        // The target path of a .lnk shortcut, "" when the file is no shortcut or has no target.
        internal static string getTargetPath(string path)
        {
            throw new NotImplementedException("TODO");
        }

        // Whether the path is a special shell location that must not be moved or archived
        // (perhaps the reverse of Handlers.IsInDocumentDrive).
        internal static bool IsSpecialLocation(string path)
        {
            throw new NotImplementedException("TODO");
        }

        // Whether the path is on read-only or optical media (left out of moves, Handlers.7).
        internal static bool IsReadOnly(string path)
        {
            throw new NotImplementedException("TODO");
        }

        // Unclear: called when the Desk or the Archive changes, before their nodes are rebuilt
        // (MainWindow.4).
        internal static void kill_mlt()
        {
            throw new NotImplementedException("TODO");
        }

        // Unclear: the Tools entry of the application menu (MainWindow.14).
        internal static void ShowTools()
        {
            throw new NotImplementedException("TODO");
        }

        // Unclear: called after the e-mail collecting thread is started (Handlers.4).
        internal static void FinishCommand()
        {
            throw new NotImplementedException("TODO");
        }

        // Reads the names of the devices (drives); its continuation refreshes the file menu
        // (MainWindow.beccba…, RefreshDisks).
        internal static void GetDeviceNames()
        {
            throw new NotImplementedException("TODO");
        }

        // KeyPress filter of the NewFile name box: refuses characters not allowed in a file (or
        // folder) name and past maxLength, sets e.Handled; true when the key is accepted.
        internal static bool EvaluateFileName(bool isFolder, int maxLength, object sender, KeyPressEventArgs e)
        {
            throw new NotImplementedException("TODO");
        }

        // Checks the whole name in the NewFile text box (invalid characters, only dots, empty,
        // length), may correct it and tell why; true when the name can be used.
        internal static bool EvaluteFullFileName(bool isFolder, TextBox textBox)
        {
            throw new NotImplementedException("TODO");
        }

        // The display form of a directory in the NewFile destination list.
        internal static string GetPath(string directory)
        {
            throw new NotImplementedException("TODO");
        }

        // The parent folder's name, shown in brackets after a node name that two nodes share.
        internal static string ExtraFileName(string path)
        {
            return Path.GetFileName(Path.GetDirectoryName(path));
        }

        // The name of a folder picked in the folder dialog, special folders under their shell name.
        internal static string SpecialNameFS(string path)
        {
            throw new NotImplementedException("TODO");
        }

        // The folder name to show, honouring LocalizedResourceName of its Desktop.ini.
        internal static string GetIniFriendlyName(string path)
        {
            throw new NotImplementedException("TODO");
        }

        // A path written for a notice text (MainWindow.4, archive change notice).
        internal static string PathWithSmallIcon(string path)
        {
            throw new NotImplementedException("TODO");
        }

        // A long path shortened for display in a notice (PathCompactPathEx-like).
        internal static string ShortenPath(string path)
        {
            throw new NotImplementedException("TODO");
        }
    }
}
