/*
 * Builds the About dialog in code, without a designer. A two-column table holds label and value
 * pairs: the product name beside the assembly's name, then the version label beside the assembly
 * version. The OK button sits under the values. The form sizes itself to the table and cannot be
 * resized. Because the button is both the accept and the cancel button, Enter and Escape each
 * close the dialog with OK.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using App;

namespace CyteNo
{
    /// <summary>
    /// The About dialog: the program's name and version, as the assembly gives them.
    /// </summary>
    internal sealed class AboutBox : Form
    {
        internal AboutBox()
        {
            AssemblyName assembly = Assembly.GetExecutingAssembly().GetName();
            var mainTableLayoutPanel = new TableLayoutPanel { AutoSize = true, ColumnCount = 2, Padding = new Padding(8) };
            // The top margin of 13 sets the button apart from the rows above it.
            var okButton = new Button { Anchor = AnchorStyles.Right, AutoSize = true, DialogResult = DialogResult.OK, Margin = new Padding(3, 13, 3, 3), Text = UiStrings.OK, UseVisualStyleBackColor = true };
            // Layout is suspended while the controls and form properties are set; ResumeLayout and
            // PerformLayout then lay the form out once at the end.
            SuspendLayout();

            mainTableLayoutPanel.Controls.Add(new Label { AutoSize = true, Text = UiStrings.ProductName }, 0, 0);
            mainTableLayoutPanel.Controls.Add(new Label { AutoSize = true, Text = assembly.Name }, 1, 0);
            mainTableLayoutPanel.Controls.Add(new Label { AutoSize = true, Text = UiStrings.Version }, 0, 1);
            mainTableLayoutPanel.Controls.Add(new Label { AutoSize = true, Text = assembly.Version.ToString() }, 1, 1);
            mainTableLayoutPanel.Controls.Add(okButton, 1, 2);

            AcceptButton = okButton;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            CancelButton = okButton;
            Controls.Add(mainTableLayoutPanel);
            FormBorderStyle = FormBorderStyle.Fixed3D;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = UiStrings.AboutWindowTitle;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
