using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using App;

namespace CyteNo
{
    public static partial class Handlers
    {
        // Selectors made once from method groups when first needed (for the drop effects).
        private static Func<string, string> DestinationRootSelector, PathKeySelector;
        private static Func<string, bool> IsExcludedPath, IsUnmovablePath;

        /// <summary>
        /// Packs files into a zip archive on its own thread.
        /// </summary>
        private sealed class ZipJob
        {
            public string ZipFilePath;
            public string[] files;

            public void ThreadStart()
            {
                CopyFilesWithShell(ZipFilePath, files);
            }
        }

        /// <summary>
        /// Unpacks a zip archive on its own thread.
        /// </summary>
        private sealed class ExtractJob
        {
            public string ZipFilePath;
            public string DestinationPath;
            public bool delete;

            public void ThreadStart()
            {
                ExtractZipWithShell(ZipFilePath, DestinationPath, delete);
            }
        }

        /// <summary>
        /// Makes a desktop shortcut for a dropped link on its own thread.
        /// </summary>
        private sealed class PathJob
        {
            public string path;

            public void ThreadStart()
            {
                ExportToDesktopPdf(path);
            }
        }

        /// <summary>
        /// Pastes the clipboard's items into a folder on its own thread.
        /// </summary>
        private sealed class PasteRequest
        {
            public bool into;
            public string folder;

            public void PasteThread()
            {
                PasteFilesFiltered(folder, into, Commns.ItemsC.ClipboardCut, Commns.ItemsC.ClipboardItems.ToArray());
            }
        }

        /// <summary>
        /// Moves the selected items into the new folder NewestItemName on its own thread.
        /// </summary>
        private sealed class RenameJob
        {
            public string NewestItemName;

            public void NewItemThread()
            {
                ArchiveWithRetry(Commns.ItemsC.Selected.ToArray(), NewestItemName, Commns.MW.CurrentCollection.DefaultPath);
            }
        }

        /// <summary>
        /// Archives the selected items on its own thread.
        /// </summary>
        private sealed class ArchiveSelection
        {
            public List<ItemListView.FileItem> Selected;

            public void ArchiveThread()
            {
                ArchiveItemsWithUndo(Selected.ToArray());
            }
        }

        /// <summary>
        /// A mail with attached files, handed to the mail program.
        /// </summary>
        private sealed class NameEncodingReport
        {
            private readonly List<string> files = new List<string>();

            public void AddFile(string path)
            {
                files.Add(path);
            }

            // Opens the mail program's new-mail window with the subject, the body and the added
            // files attached, through the desktop's xdg-email, and waits until it is done as the
            // mail dialog would; returns "" on success, else the error text to show.
            public string SendMailPopup(string subject, string body)
            {
                var arguments = new StringBuilder();
                if (subject.Length > 0)
                    arguments.Append(" --subject ").Append(QuoteArgument(subject));
                if (body.Length > 0)
                    arguments.Append(" --body ").Append(QuoteArgument(body));
                foreach (string file in files)
                    arguments.Append(" --attach ").Append(QuoteArgument(file));
                try
                {
                    // xdg-email writes why it failed on the error output it shares with the
                    // program; its exit code only tells whether it did.
                    using (Process process = Process.Start(new ProcessStartInfo("xdg-email", arguments.ToString().TrimStart()) { UseShellExecute = false }))
                    {
                        process.WaitForExit();
                        return process.ExitCode == 0 ? "" : UiStrings.Error;
                    }
                }
                catch (Exception e)
                {
                    return e.Message;
                }
            }

            private static string QuoteArgument(string argument)
            {
                return "\"" + argument.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
            }
        }
    }

    public sealed partial class MainWindow
    {
        /// <summary>
        /// Applies the rename or move of a path to the stored paths, on its own thread.
        /// </summary>
        private sealed class PathChangeArgs
        {
            public string oldpath;
            public string path;
            public bool dirChange;
            public MainWindow owner;

            public void Run()
            {
                owner.RenameItemPath(oldpath, path, dirChange);
            }
        }
    }
}
