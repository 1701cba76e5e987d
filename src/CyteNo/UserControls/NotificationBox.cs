/*
 * Shows a stack of notification messages, newest first, each with an optional icon and button.
 * Adding a message first removes older messages of the same type, then relays out. DrawingJob
 * gives each message a vertical position and sets the box height, and Paint draws from those
 * positions. A message is removed when it signals completion, if the focus condition holds.
 * Hovering over the box or a message button, focus entering the box, or the box moving pauses all
 * timers, and leaving resumes them. Minimized mode shrinks the box to an icon and a count, and the
 * close button clears every message.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using App;

using D = CyteNo;
using C = CyteNo.Commns;
using UI = CyteNo.UserControls;

namespace CyteNo.UserControls {
   public sealed class NotificationBox : UserControl {
      /// <summary>
      /// Index 0 is the newest message, and layout stacks messages from top to bottom in this
      /// order.
      /// </summary>
      List<NotificationItem> Messages = new List<NotificationItem>();

      public NotificationBox() {
         InitializeComponent();
         // For example, a DPI ratio of 1.5 gives 6 pixels.
         spacingVertical = (int)(4 * C.DpiYratio);
      }

      private bool isMouseOverClose, isMouseClicked;

      /// <summary>
      /// Width changes only on a real change. The resulting SizeChanged relays out, and the
      /// minimized width of 80 is not DPI-scaled.
      /// </summary>
      internal bool Minimized {
         get { return minimized; }
         set {
            if(minimized != value) {
               minimized = value;
               if(!value) Width = (int)(385 * C.DpiXratio);
               else Width = 80;
            }
         }
      }
      bool minimized;
      /// <summary>
      /// Set when the minimized box is clicked. The next time the box becomes invisible, it is
      /// cleared and ToggleNotificationBox is called again.
      /// </summary>
      internal bool EnforceLarge;
      /// <summary>
      /// Holds the box height as it was just before the most recent removal.
      /// </summary>
      internal int PreviousHeight;
      internal EventHandler AfterHide;

      Rectangle closeButtonRectangle;
      int spacingVertical;

      private System.ComponentModel.IContainer components;

      /// <summary>
      /// Empty text is dropped before any marshalling. A Type of 0 never replaces anything, 100
      /// also clears types 4, 9 and 2, and any other type replaces messages of the same type.
      /// </summary>
      internal void AddMessage(NotificationItem message) {
         if(message.Text.Length == 0) {
            return;
         }

         if(InvokeRequired) {
            Invoke(new Action<NotificationItem>(AddMessage), message);
         }
         else {
            if(message.Type != 0) {
               if(message.Type == 100) {
                  RemoveByType(new int[] { 100, 4, 9, 2 });
               }
               else {
                  RemoveByType(message.Type);
               }
            }

            if(message.Button != null) {
               message.Button.MouseEnter += Button_MouseEnter;
               message.Button.MouseLeave += Button_MouseLeave;
            }
            message.Completed += StopTimerAndHide;
            // Inserted at the front, so the newest message is laid out at the top.
            Messages.Insert(0, message);

            DrawingJob();

            if(Messages.Count == 1) {
               if(!this.Visible) { //"not" is a hack to avoid animation glitches
                  C.Util.Animate(this, C.Util.Effect.Roll, 100, 0);
               }
            }

            // The message timer starts only after layout and any show animation.
            message.Timer.Start();
         }
      }
       /// <summary>
       /// Example at a DPI ratio of 1: top starts at 21. A text 20 pixels high still takes 32,
       /// giving 53. The spacing is added twice, giving 61, and the height becomes 65. With a 23
       /// pixel button, the button sits at 53, top becomes 88 and then 92, and the height becomes
       /// 96.
       /// </summary>
       void DrawingJob() {
         if(!Minimized) {
            var top = (int)(21 * C.DpiYratio);
            var g = this.CreateGraphics();
            foreach(var m in Messages) {
               m.VerticalPostion = top;

               // Width - 47 matches the text rectangle that Paint draws from x 41, so measuring
               // and drawing wrap the same way.
               var b = (int)g.MeasureString(m.Text, SystemFonts.MessageBoxFont, Width - 47).Height;
               if(b < 32)
                  top += 32;
               else
                  top += b;

               if(m.Button != null) {
                  Controls.Add(m.Button);
                  // Each button is right-aligned 6 pixels from the edge, directly below its
                  // message text.
                  m.Button.Location = new Point(Width - m.Button.Width - 6, top);
                  top += m.Button.Height + 12;
               }
               else top += spacingVertical;

               top += spacingVertical;
            }
            Height = top + spacingVertical;
            g.Dispose();
         }
         else {
            // Buttons leave the control while minimized; they are added back on the next full
            // layout.
            Controls.Clear();
            Height = 40;
         }

         if(Messages.Count > 0) {
            if(!this.Visible) {
               C.Util.Animate(this, C.Util.Effect.Roll, 150, 0);
            }
            else {
               this.Refresh(); //painting uses VerticalPostion, hence the Refresh is required when removing a message
            }
         }
      }
       /// <summary>
       /// Timers of disposed messages are skipped in both pause and resume.
       /// </summary>
       void StopAllTimers() {
         foreach(var m in Messages) {
            if(!m.isDisposed) {
               m.Timer.Stop();
            }
         }
      }
       void StartAllTimers() {
         foreach(var m in Messages) {
            if(!m.isDisposed) {
               m.Timer.Start();
            }
         }
      }

      private void Button_MouseEnter(object sender, EventArgs e) {
         StopAllTimers();
      }
      private void Button_MouseLeave(object sender, EventArgs e) {
         StartAllTimers();
      }
      private void NotificationBox_Enter(object sender, EventArgs e) {
         StopAllTimers();
      }
      private void NotificationBox_MouseEnter(object sender, EventArgs e) {
         StopAllTimers();
      }
      private void NotificationBox_MouseLeave(object sender, EventArgs e) {
         StartAllTimers();
      }
      private void NotificationBox_Leave(object sender, EventArgs e) {
         StartAllTimers();
      }
      private void NotificationBox_MouseMove(object sender, MouseEventArgs e) {
         // Repaints the close area only when the hover state flips, not on every move.
         var b = closeButtonRectangle.Contains(e.Location);
         if(b != isMouseOverClose) {
            isMouseOverClose = b;
            Invalidate(closeButtonRectangle);
         }
      }

      private void NotificationBox_Paint(object sender, PaintEventArgs e) {

         if(!minimized) {
            // The border is redrawn only when the clip touches an edge, so small inner
            // invalidations, such as the close button's, skip it.
            if(e.ClipRectangle.X == 0 || e.ClipRectangle.Y == 0 || e.ClipRectangle.X + e.ClipRectangle.Width >= Width || e.ClipRectangle.Y + e.ClipRectangle.Height > Height)
               e.Graphics.DrawRectangle(SystemPens.ControlDarkDark, 0, 0, Width - 1, Height - 1);

            foreach(var m in Messages) {
               // A message is drawn only if its separator, 3 pixels above its position, lies at or
               // below the clip's top.
               if(m.VerticalPostion - 3 >= e.ClipRectangle.Y) {
                  if(e.ClipRectangle.IntersectsWith(new Rectangle(5, m.VerticalPostion - 3, Width - 10, 1)))
                     e.Graphics.DrawLine(SystemPens.ControlDarkDark, new Point(5, m.VerticalPostion - 3), new Point(Width - 5, m.VerticalPostion - 3));
                  if(e.ClipRectangle.IntersectsWith(new Rectangle(41, m.VerticalPostion, Width - 47, Height)))
                     e.Graphics.DrawString(m.Text, SystemFonts.MessageBoxFont, SystemBrushes.WindowText, new Rectangle(41, m.VerticalPostion, Width - 47, Height));
                  if(m.Icon != null)
                     if(e.ClipRectangle.IntersectsWith(new Rectangle(3, m.VerticalPostion, m.Icon.Width, m.Icon.Height)))
                        e.Graphics.DrawIcon(m.Icon, 3, m.VerticalPostion);
               }
            }
         }
         else {
            // Minimized mode shows only an information icon and the message count.
            e.Graphics.DrawIcon(SystemIcons.Information, 3, 4);
            e.Graphics.DrawString(Messages.Count.ToString(), SystemFonts.MessageBoxFont, SystemBrushes.WindowText, new Point(40, 4));
         }

         // Normal, hover and pressed images are chosen from isMouseOverClose and isMouseClicked.
         if(e.ClipRectangle.IntersectsWith(closeButtonRectangle)) {
            if(!isMouseOverClose) {
               e.Graphics.DrawImage(ImageResources.notifyClose, closeButtonRectangle.Location);
            }
            else {
               if(!isMouseClicked) {
                  e.Graphics.DrawImage(ImageResources.notifyCloseHover, closeButtonRectangle.Location);
               }
               else {
                  e.Graphics.DrawImage(ImageResources.notifyClosePress, closeButtonRectangle.Location);
               }
            }
         }
      }

      private void NotificationBox_MouseDown(object sender, MouseEventArgs e) {
         if(isMouseOverClose) {
            isMouseClicked = true;
            Invalidate(closeButtonRectangle);
         }
         else {
            // A click on the body of the minimized box, not on the close button, asks for the
            // large view.
            if(minimized) { //maximize
               EnforceLarge = true;
               C.MW.ToggleNotificationBox();
            }
         }
      }
      /// <summary>
      /// A mouse up after a press on the close button clears all messages.
      /// </summary>
      private void NotificationBox_MouseUp(object sender, MouseEventArgs e) {
         if(isMouseClicked)
            ClearMessages();
      }
      internal void RemoveByType(int type) { RemoveByType(new int[] { type }); }
      /// <summary>
      /// The i-- step rechecks the slot that the removal shifted down. For types [4,4,1] with 4
      /// removed, both 4s go; without it, the second 4 would be skipped.
      /// </summary>
      internal void RemoveByType(int[] type) {
         for(int i = 0; i < Messages.Count; i++) {
            if(type.Contains(Messages[i].Type)) {
               RemoveMessage(Messages[i]);
               i--;
            }
         }
      }
      internal void ClearMessages() {
         isMouseClicked = false;
         isMouseOverClose = false;
         // Every message is disposed before the list empties. AfterHide is raised only if the box
         // was visible.
         Messages.ForEach(m => m.Dispose());
         Messages.Clear();

         if(this.Visible) {
            C.Util.Animate(this, C.Util.Effect.Roll, 150, 0);
            this.AfterHide(this, null);
         }
      }

      /// <summary>
      /// Each timer restarts from its full interval.
      /// </summary>
      internal void RestartTimers() {
         for(int i = Messages.Count - 1; i >= 0; i--) {
            Messages[i].Timer.Stop();
            Messages[i].Timer.Start();
         }
      }

      private void NotificationBox_LocationChanged(object sender, EventArgs e) {
         StopAllTimers();
      }

      /// <summary>
      /// Both relayout and the close button's position follow the new width; the button sits 3
      /// pixels in from the top right corner at its DPI-scaled size. It is placed before the
      /// relayout, whose repaint draws it.
      /// </summary>
      private void NotificationBox_SizeChanged(object sender, EventArgs e) {
         closeButtonRectangle = new Rectangle(Width - (int)(ImageResources.notifyClose.Width * C.DpiXratio) - 3, 3, (int)(ImageResources.notifyClose.Width * C.DpiXratio), (int)(ImageResources.notifyClose.Height * C.DpiYratio));
         DrawingJob();
      }

      private void NotificationBox_VisibleChanged(object sender, EventArgs e) {
         if(!this.Visible) {
            if(EnforceLarge) {
               EnforceLarge = false;
               C.MW.ToggleNotificationBox();
            }
         }
      }
      /// <summary>
      /// If the focus condition fails, the timer restarts, so the message stays one more interval
      /// and is then tried again.
      /// </summary>
      private void StopTimerAndHide(object notification, EventArgs e) {
         if(C.MW.ContainsFocus && C.ItemsC.Renamed == null) { //only when focused and not inline editing
            RemoveMessage((NotificationItem)notification);
         }
         else {
            if(!((NotificationItem)notification).isDisposed) {
               ((NotificationItem)notification).Timer.Start();
            }
         }
      }

      void RemoveMessage(NotificationItem message) {
         // Recorded before removal and relayout change the height.
         PreviousHeight = Height;

         if(message.Button != null) {
            Controls.Remove(message.Button);
         }

         Messages.Remove(message);
         message.Dispose();
         message = null;

         if(Messages.Count > 0) {
            // With no messages left there is no relayout; the animation hides the box instead.
            // AfterHide is raised in both cases.
            DrawingJob();
         }
         else {
            if(this.Visible) {
               C.Util.Animate(this, C.Util.Effect.Roll, 150, 0);
            }
         }
         AfterHide(this, null); //this.Height changes after hiding      
      }

      internal static class NotificationType {
         internal const int Warning = 12;
      }

      /// <summary>
      /// Withdraws the messages of the type, which a change makes out of date: AddTag and
      /// RemoveTag call it with 19, the type of the notice of a tag's coming event, before they
      /// change an item's tags. Calls from other threads are marshalled to the UI thread.
      /// </summary>
      internal void Notify(int type) {
         if(InvokeRequired) {
            Invoke(new Action<int>(Notify), type);
            return;
         }
         RemoveByType(type);
      }

      /// <summary>
      /// Goes through AddMessage, so the same empty-text check, type replacement and thread
      /// marshalling apply.
      /// </summary>
      internal void ShowError(string message) {
         var n = new NotificationItem();
         n.Icon = SystemIcons.Error;
         n.Text = message;
         AddMessage(n);
      }

      protected override void Dispose(bool disposing) {
         if(disposing && components != null) {
            components.Dispose();
         }
         base.Dispose(disposing);
      }

      /// <summary>
      /// Double buffering lets the Refresh after each relayout repaint without flicker; every
      /// mouse, focus, size and paint handler is wired here.
      /// </summary>
      private void InitializeComponent() {
         components = new System.ComponentModel.Container();
         this.AutoScaleMode = AutoScaleMode.Font;
         this.DoubleBuffered = true;
         this.Width = 380;
         this.Enter += new EventHandler(NotificationBox_Enter);
         this.Leave += new EventHandler(NotificationBox_Leave);
         this.LocationChanged += new EventHandler(NotificationBox_LocationChanged);
         this.MouseDown += new MouseEventHandler(NotificationBox_MouseDown);
         this.MouseEnter += new EventHandler(NotificationBox_MouseEnter);
         this.MouseLeave += new EventHandler(NotificationBox_MouseLeave);
         this.MouseMove += new MouseEventHandler(NotificationBox_MouseMove);
         this.MouseUp += new MouseEventHandler(NotificationBox_MouseUp);
         this.Paint += new PaintEventHandler(NotificationBox_Paint);
         this.SizeChanged += new EventHandler(NotificationBox_SizeChanged);
         this.VisibleChanged += new EventHandler(NotificationBox_VisibleChanged);
      }
   }
}
