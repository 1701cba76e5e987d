using System;
using System.Windows.Forms;

namespace CyteNo
{
    /// <summary>
    /// The About dialog.
    /// </summary>
    internal sealed class AboutBox : Form
    {
        // Shows the program's name, version and copyright (UiStrings.Copyright).
        internal AboutBox()
        {
            throw new NotImplementedException("TODO");
        }
    }
}
