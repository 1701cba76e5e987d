/*
 * A dialog with a single date-time picker, started at the given time. Its format joins the current
 * culture's short date and short time patterns, so both parts can be edited. Time reads the picker
 * after the dialog closes.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using CyteNo.UserControls;

namespace CyteNo
{
    /// <summary>
    /// Asks for a new date and time of a tag event.
    /// </summary>
    internal sealed class ChangeDateTime : BasicDialog
    {
        private readonly DateTimePicker picker = new DateTimePicker();

        internal DateTime Time { get { return picker.Value; } }

        internal ChangeDateTime(DateTime time)
        {
            picker.Format = DateTimePickerFormat.Custom;
            picker.CustomFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern + " " + CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;
            picker.Value = time;
            mainFlowLayoutPanel.Controls.Add(picker);
            // The buttons panel is added after the picker, so it follows the picker in the flow
            // layout.
            mainFlowLayoutPanel.Controls.Add(buttonsFlowLayoutPanel);
            Text = App.UiStrings.SelectNewTime;
        }

        /// <summary>
        /// Setting OK before Close makes ShowDialog return OK; PostponeReminders only moves events
        /// in that case.
        /// </summary>
        protected override void OK()
        {
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
