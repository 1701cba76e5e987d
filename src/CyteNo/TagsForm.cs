using System;
using System.Windows.Forms;

namespace CyteNo
{
    /// <summary>
    /// The dialog that manages all tags (the Tags entry of the menus).
    /// </summary>
    internal sealed class TagsForm : Form
    {
        // Lists Commns.Tags with their colours and counts and lets the user add, edit (EditTags),
        // chain (AddTagChain), reorder and remove tags.
        internal TagsForm()
        {
            throw new NotImplementedException("TODO");
        }
    }
}
