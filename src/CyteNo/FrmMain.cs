using System;
using System.Windows.Forms;

namespace CyteNo
{
    /// <summary>
    /// A window of its own for one folder, into which the clipboard's items are pasted (the disk
    /// node's menu). It is made on the main window's thread and never shown; its
    /// handle is created at once, since the caller Invokes on it.
    /// </summary>
    internal sealed class FrmMain : Form
    {
        internal readonly string Path;
        internal readonly FolderHandlers Handlers;

        internal FrmMain(string path)
        {
            Path = path;
            Handlers = new FolderHandlers(path);
            CreateHandle();
        }

        internal sealed class FolderHandlers
        {
            private readonly string path;

            internal FolderHandlers(string path)
            {
                this.path = path;
            }

            /// <summary>
            /// Pastes the clipboard's items into the window's folder.
            /// </summary>
            internal void PasteShellObJ()
            {
                CyteNo.Handlers.Paste(true, path);
            }
        }
    }
}
