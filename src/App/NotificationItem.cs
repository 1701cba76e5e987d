/*
 * Shows one notice that closes either when its timer runs out or when its optional button is
 * clicked, raising Completed in both cases. A click stops the timer and runs ButtonDelegate before
 * Completed is raised. The constructor sets up the timer but does not start it.
 */
using System;
using System.Drawing;
using System.Timers;
using System.Windows.Forms;
using CyteNo;
using CyteNo.Properties;

namespace App
{
    internal sealed class NotificationItem : IDisposable
    {
        internal bool isDisposed = false;
        internal System.Timers.Timer Timer;
        internal Icon Icon;
        internal string Text;
        internal Action ButtonDelegate;
        internal int Type;
        internal Button Button;

        internal int VerticalPostion;

        internal event EventHandler Completed;

        /// <summary>
        /// Types of notices named elsewhere.
        /// </summary>
        internal static class NotificationTypes
        {
            internal const int SelectionThanksMessage = 11;
        }

        public NotificationItem()
        {
            // AutoReset false makes Elapsed fire at most once per start, and SynchronizingObject
            // runs the handler on the thread that owns notifyBox.
            Timer = new System.Timers.Timer();
            Timer.Interval = Settings.Default.TimeToKeepMessage;
            Timer.AutoReset = false;
            Timer.SynchronizingObject = Commns.MW.notifyBox;

            Timer.Elapsed += new ElapsedEventHandler(Timer_Elapsed);
        }

        internal string ButtonText
        {
            // Each assignment replaces Button with a new auto-sized button wired to Button_Click.
            set
            {
                Button = new Button();
                Button.Text = value;
                Button.AutoSize = true;
                Button.Click += new EventHandler(Button_Click);
            }
        }

        private void Button_Click(object sender, EventArgs e)
        {
            // When Type is 100, Handlers.UndoDelegate is cleared before the action runs.
            if (Type == 100)
                Handlers.UndoDelegate = null;

            DoThingAndFinish();
        }

        private void DoThingAndFinish()
        {
            // Stopping the timer first keeps a pending Elapsed from raising Completed a second
            // time after the click.
            Timer.Stop();
            ButtonDelegate();
            Completed(this, null);
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Completed(this, null);
        }

        public void Dispose()
        {
            // Releases the timer, and the button only if ButtonText was ever set.
            isDisposed = true;
            Timer.Dispose();
            if (Button != null)
                Button.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
