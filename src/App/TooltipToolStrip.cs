/*
 * Replaces the strip's built-in item tooltips with its own hover logic. Moving onto another item,
 * or farther than the system hover size, restarts a timer set to the system hover time. When the
 * timer ticks, the hovered item's tooltip text, or the strip's own ToolTipText over empty space,
 * is shown just below or above the cursor. Clicks and mouse-ups hide a filter panel unless they
 * land on the filter button. Tooltip must be assigned before mouse events arrive, because most
 * handlers use it unchecked.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CyteNo;
using C = CyteNo.Commns;


namespace App {
    sealed class TooltipToolStrip : ToolStrip {
        // Declare Variables
        private ToolStripItem mouseOverItem;
        private Point mouseOverPoint;
        readonly Timer timer = new Timer();
        internal ToolTip Tooltip;
        internal int ToolTipInterval = 4000;
        internal string ToolTipText;

        public TooltipToolStrip() {
            timer.Enabled = false;
            timer.Interval = SystemInformation.MouseHoverTime;
            timer.Tick += OnTimerTick;
            // Turned off so the built-in item tooltips do not appear beside the ones shown on the
            // timer tick.
            ShowItemToolTips = false;
        }

        protected override void OnMouseMove(MouseEventArgs mea) {
            base.OnMouseMove(mea);

            var item = GetItemAt(mea.Location);
            // If the hover size is 4 by 4, a move from (10,10) to (13,12) on the same item keeps
            // the countdown running, while a move to (15,10) restarts it.
            if(mouseOverItem != item || Math.Abs(mouseOverPoint.X - mea.X) > SystemInformation.MouseHoverSize.Width
               || Math.Abs(mouseOverPoint.Y - mea.Y) > SystemInformation.MouseHoverSize.Height) {
                mouseOverItem = item;
                mouseOverPoint = mea.Location;
                Tooltip.Hide(this);
                timer.Stop();
                // Stop then Start resets the countdown, so a tooltip appears only after the mouse
                // rests for a full interval.
                timer.Start();
            }
        }

        protected override void OnMouseClick(MouseEventArgs e) {
            base.OnMouseClick(e);
            var it = GetItemAt(e.Location);
            if(it != null) {
                Tooltip.Hide(this);
                if(it != C.MW.filterToolStripButton) {
                    C.MW.FilterPanel.Hide();
                }
            }
            else {
                Handlers.SelectAll(false);
            }
        }

        protected override void OnMouseUp(MouseEventArgs mea) {
            base.OnMouseUp(mea);
            var it = GetItemAt(mea.Location);
            // A null item also differs from the filter button, so a mouse-up over empty strip
            // space hides the panel too.
            if(it != C.MW.filterToolStripButton) {
                C.MW.FilterPanel.Hide();
            }
        }

        protected override void OnMouseLeave(EventArgs e) {
            base.OnMouseLeave(e);
            timer.Stop();
            Tooltip.Hide(this);
            // The far-off point and the null item make the next move onto the strip count as new
            // and restart the timer.
            mouseOverPoint = new Point(-50, -50);
            mouseOverItem = null;
        }

        void OnTimerTick(object sender, EventArgs e) {
            // Stopped first so that each hover shows at most one tooltip.
            timer.Stop();

            try {
                Point location;
                Screen s = Screen.FromPoint(Control.MousePosition);
                // The tooltip normally goes below the cursor's drawn area. If it would pass the
                // screen bottom by the 5 pixel margin, it goes above instead. For example, with a
                // 32 pixel cursor, hotspot Y 0, mouse Y 1060 and a 1080 screen: 1060+32+5 is more
                // than 1080, so it is placed at Y 1028.
                if((Control.MousePosition.Y +
                  Cursor.Current.Size.Height -
                  Cursor.Current.HotSpot.Y + 5) > s.Bounds.Bottom) {
                    location =
                      this.PointToClient(new Point(Control.MousePosition.X,
                        Control.MousePosition.Y -
                        Cursor.Current.Size.Height +
                        Cursor.Current.HotSpot.Y
                        ));
                }
                else {
                    location =
                      this.PointToClient(new Point(Control.MousePosition.X,
                        Control.MousePosition.Y +
                        Cursor.Current.Size.Height -
                        Cursor.Current.HotSpot.Y
                        ));
                }
                if(mouseOverItem == null) {
                    if(ToolTipText != null && ToolTipText.Length > 0) {
                        Tooltip.Show(ToolTipText, this, location, ToolTipInterval);
                    }
                }
                else {
                    // Drop-down and split buttons get a tooltip only while their drop-down is
                    // closed; every other item qualifies.
                    if(!(mouseOverItem is ToolStripDropDownButton ||
                         mouseOverItem is ToolStripSplitButton) ||
                        (((mouseOverItem is ToolStripDropDownButton) &&
                          !((ToolStripDropDownButton)mouseOverItem).DropDown.Visible) ||
                         ((mouseOverItem is ToolStripSplitButton) &&
                          !((ToolStripSplitButton)mouseOverItem).DropDown.Visible))) {
                        if(mouseOverItem.ToolTipText != null && mouseOverItem.ToolTipText.Length > 0 && Tooltip != null) {
                            Tooltip.Show(mouseOverItem.ToolTipText, this, location, ToolTipInterval);
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// The strip owns both the timer and Tooltip and disposes them only on explicit disposal.
        /// </summary>
        protected override void Dispose(bool disposing) {
            base.Dispose(disposing);
            if(disposing) {
                timer.Dispose();
                Tooltip.Dispose();
            }
        }
    }
}
