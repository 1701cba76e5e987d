/*
 * Items that carry a system image index get their image painted from the small system image list
 * at the item's image rectangle, with an Office-style renderer or the system renderer. Two item
 * types carry such an index, and a menu item variant closes its parent strip after each click.
 */
using System;
using System.Windows.Forms;
using UI = CyteNo.UserControls;
using C = CyteNo.Commns;

namespace App {
    sealed class SystemImageOfficeRenderer : Office2007Renderer.Office2007Renderer {
        protected override void OnRenderItemImage(ToolStripItemImageRenderEventArgs e){
            // The base method is never called, so items without a system image index get no image.
            // The device context is released in every case, and any drawing exception is
            // swallowed.
            if(e.Item is UI.ISystemImageIndexed) {
                IntPtr hdc = e.Graphics.GetHdc();
                try {
                    C.SystemImageListSmall.DrawImage(hdc, ((UI.ISystemImageIndexed)e.Item).SystemImageIndex, e.ImageRectangle.X, e.ImageRectangle.Y);
                }
                catch { }
                finally { e.Graphics.ReleaseHdc(hdc); }
            }
        }
     }

    /// <summary>
    /// Image drawing here matches the Office-style renderer above.
    /// </summary>
    sealed class SystemImageToolStripRenderer : ToolStripSystemRenderer {
        protected override void OnRenderItemImage(ToolStripItemImageRenderEventArgs e) {
            if(e.Item is UI.ISystemImageIndexed) {
                IntPtr hdc = e.Graphics.GetHdc();
                try {
                    C.SystemImageListSmall.DrawImage(hdc, ((UI.ISystemImageIndexed)e.Item).SystemImageIndex, e.ImageRectangle.X, e.ImageRectangle.Y);
                }
                catch { }
                finally { e.Graphics.ReleaseHdc(hdc); }
            }
         }
    }
   sealed class SystemImageMenuItem : ToolStripMenuItem, UI.ISystemImageIndexed {
      public int SystemImageIndex { get; set; }
   }
   sealed class SystemImageToolButton : ToolStripButton, UI.ISystemImageIndexed {
      public int SystemImageIndex { get; set; }
   }
   sealed class AutoCloseMenuItem : ToolStripMenuItem {
       internal ToolStripDropDown DropDownBackup;
       protected override void OnClick(EventArgs e) {
           base.OnClick(e);
           // Hides the containing strip or drop-down once the click handlers have run.
           this.Parent.Hide();
       }
   }
}
