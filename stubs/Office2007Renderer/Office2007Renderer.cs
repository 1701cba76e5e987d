// Stand-in for the Office 2007 look renderer of menus and toolbars, which can't be had here: a
// plain ToolStripProfessionalRenderer, with the item-image drawing that subclasses override.
using System.Windows.Forms;

namespace Office2007Renderer
{
    public class Office2007Renderer : ToolStripProfessionalRenderer
    {
    }
}
