using System;
using System.Drawing;
using System.Windows.Forms;
using App;

namespace CyteNo
{
    /// <summary>
    /// The modal "please wait" window shown while old bookmarks are imported (at the start of
    /// the main window and in ItemListView.InitializeDatabase).
    /// </summary>
    internal sealed class WaitingForm : Form
    {
        internal WaitingForm()
        {
            SuspendLayout();
            Controls.Add(new Label { AutoSize = true, Padding = new Padding(16), Text = UiStrings.ImportingData });
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            ControlBox = false;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// Neither caller does work while the window is shown, and no code reads the old bookmark
        /// files, so there is nothing to wait for: the window closes as soon as it is shown.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            Close();
        }
    }
}
