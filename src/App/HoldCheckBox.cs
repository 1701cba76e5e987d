/*
 * A check box that raises HoldClick when the left button stays pressed for the system hover time.
 * A press starts a one-shot timer and a release stops it. The tick fires only if no drag selection
 * was recorded since the press. While unchecked and not active, it paints a blank box.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Commns=CyteNo.Commns;

namespace App
{
    sealed class HoldCheckBox : CheckBox
    {
        internal HoldCheckBox()
        {
            // The hold delay matches the system mouse hover time.
            timer.Interval = SystemInformation.MouseHoverTime;
            timer.Tick += new EventHandler(Timer_Tick);
        }

        bool activestate;
        /// <summary>
        /// Setting the value repaints, since it decides which look OnPaint uses.
        /// </summary>
        internal bool ActiveState
        {
            get { return activestate; }
            set
            {
                activestate = value;
                this.Invalidate();
            }
        }

        private EventHandler holdClick;
        internal event EventHandler HoldClick
        {
            add { holdClick += value; }
            remove { holdClick -= value; }
        }

        private Timer timer = new Timer();

        void Timer_Tick(object sender, EventArgs e)
        {
            // Fires only if the left button is still down and DragSelectStart, cleared on press,
            // is still null.
            if (Control.MouseButtons == MouseButtons.Left && Commns.ItemsC.DragSelectStart == null) holdClick(this, new EventArgs());

            // The timer is stopped after one tick, so a single press fires at most once.
            timer.Stop();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing) timer.Dispose();
        }

        protected override void OnMouseDown(MouseEventArgs mevent)
        {
            base.OnMouseDown(mevent);

            // Cleared so that only a drag selection started during this press blocks the hold.
            Commns.ItemsC.DragSelectStart = null;

            if (mevent.Button == MouseButtons.Left)
            {
                // Stopping first restarts the countdown from the full interval.
                timer.Stop();
                timer.Start();
            }
        }
        protected override void OnMouseUp(MouseEventArgs mevent)
        {
            base.OnMouseUp(mevent);

            timer.Stop();
        }

        protected override void OnPaint(PaintEventArgs pevent)
        {
            if (Checked || ActiveState)
            {
                base.OnPaint(pevent);
            }
            else
            {
                pevent.Graphics.Clear(SystemColors.Window);
                // The size is reduced by 2 because DrawRectangle covers one pixel past its width
                // and height, which keeps the border inside the control.
                pevent.Graphics.DrawRectangle(SystemPens.ControlLight, new Rectangle(new Point(0, 0), new Size(Width - 2, Height - 2)));
            }
        }
    }
}
