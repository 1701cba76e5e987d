using System;
using System.Windows.Forms;

namespace CyteNo
{
    /// <summary>
    /// A window of its own for one folder, into which the clipboard's items are pasted in the
    /// background (the disk node's menu, MainWindow.13).
    /// </summary>
    internal sealed class FrmMain : Form
    {
        internal readonly string Path;
        internal readonly FolderHandlers Handlers;

        // Opens the folder window for the path (created on a worker task; its handle is needed
        // for the Invoke that follows).
        internal FrmMain(string path)
        {
            throw new NotImplementedException("TODO");
        }

        internal sealed class FolderHandlers
        {
            // Pastes the clipboard's items into the window's folder.
            internal void PasteShellObJ()
            {
                throw new NotImplementedException("TODO");
            }
        }
    }
}
