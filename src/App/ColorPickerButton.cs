/*
 * A button that shows a color as its background; clicking opens a color dialog seeded with that
 * color and keeps the choice.
 */
using System;
using System.Windows.Forms;

namespace App
{
    sealed class ColorPickerButton : Button
    {
        internal ColorPickerButton()
        {
            // Lets BackColor show instead of the visual style.
            UseVisualStyleBackColor = false;
            Click += new EventHandler(ColorPickerButton_Click);
        }

        void ColorPickerButton_Click(object sender, EventArgs e)
        {
            var dialog = new ColorDialog();
            dialog.Color = BackColor;

            // The result is ignored; on cancel the dialog's Color keeps the seeded value, so
            // BackColor is unchanged.
            dialog.ShowDialog();

            BackColor = dialog.Color;

            dialog.Dispose();
        }
    }
}
