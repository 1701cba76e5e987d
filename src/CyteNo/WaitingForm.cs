using System;
using System.Windows.Forms;

namespace CyteNo
{
    /// <summary>
    /// The modal "please wait" window shown while old bookmarks are imported into the database.
    /// </summary>
    internal sealed class WaitingForm : Form
    {
        // Imports the old bookmarks.bin / pinned.bin of the roaming profile (MainWindow.5, on the
        // first start) and closes itself when done; ItemListView.InitializeDatabase shows it too.
        internal WaitingForm()
        {
            throw new NotImplementedException("TODO");
        }
    }
}
