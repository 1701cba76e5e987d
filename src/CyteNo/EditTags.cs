/*
 * Runs a dialog that edits one tag record. The constructor builds every control from the record's
 * stored values and from the shared tag list, which it reads under Commns.TagsLocker. OK copies
 * the control values back into the same record and writes them to the database under
 * Commns.EOCLocker. The next-tag combo box is filled from the shared list after filtering and
 * sorting it. OK rebuilds that list in the same way to turn the selected position back into a tag
 * id, so both places must keep the same filter and order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using App;
using CyteNo.UserControls;
using System.Data.Objects;

namespace CyteNo
{
    public sealed class EditTags : BasicDialog {
		/// <summary>
		/// This is the record being edited. OK changes it in place, and the same instance is then
		/// passed to the main window.
		/// </summary>
		internal TagRecord TagToEdit;
		/// <summary>
		/// This is the second item of the constructor's tuple. It is only stored here and handed
		/// back unchanged to OnTagChanged.
		/// </summary>
		private readonly int tagCount;

		private IContainer components;
		private Label label1;
		private TextBox nameTextBox;
		private Label label2;
		private ColorPickerButton colorButton;
		private CheckBox showReminderCheckBox;
		private CheckBox autoRemoveTagCheckBox;
		private FlowLayoutPanel timePeriodFlowLayoutPanel;
		private Label timePeriodLabel;
		private NumericUpDown timePeriodValueNumericUpDown;
		private ComboBox timePeriodComboBox;
		private FlowLayoutPanel nextTagFlowLayoutPanel;
		private CheckBox nextTagCheckBox;
		private ComboBox nextTagComboBox;
		private Label autoNextTagLabel;
		private ComboBox autoNextTagComboBox;

        public EditTags(Tuple<TagRecord, int> tag) {
            TagToEdit = tag.Item1;
            
			tagCount = tag.Item2;
			
            //items
            colorButton = new ColorPickerButton();
            timePeriodFlowLayoutPanel = new FlowLayoutPanel();
            nextTagFlowLayoutPanel = new FlowLayoutPanel();
            // The two panels come from BasicDialog. Layout stays suspended while controls are
            // added, so the form is not laid out again after each one; it resumes at the end of
            // the constructor.
            mainFlowLayoutPanel.SuspendLayout();
            buttonsFlowLayoutPanel.SuspendLayout();
            SuspendLayout();

            label1 = new Label { AutoSize = true, Text = UiStrings.Name };
            // The name can be edited only when the record id is above 1, so ids 0 and 1 keep their
            // title.
            nameTextBox = new TextBox {
                Enabled = TagToEdit.id > 1,
                Size = new Size(179, 20),
                TabIndex = 1,
                Text = TagToEdit.title
			};
            // The OK button is disabled while the name is empty and enabled again as soon as one
            // character is typed.
            nameTextBox.TextChanged += (sender, eventArgs) => okButton.Enabled = nameTextBox.TextLength > 0;
            label2 = new Label { AutoSize = true, Text = UiStrings.Color };

			int? colorR = TagToEdit.colorr,
				 colorG = TagToEdit.colorg,
				 colorB = TagToEdit.colorb;

			// The colour is applied only when all three channels are stored. Otherwise the button
			// keeps its default BackColor, and OK will then save that colour. Color.FromArgb
			// throws if a channel is outside 0 to 255.
			if (colorR.HasValue && colorG.HasValue && colorB.HasValue)
        		colorButton.BackColor = Color.FromArgb(TagToEdit.colorr.Value, TagToEdit.colorg.Value,TagToEdit.colorb.Value);
        	colorButton.TabIndex = 3;
            
			showReminderCheckBox = new CheckBox { AutoSize = true, Checked = TagToEdit.reminder ?? false, Text = UiStrings.ReminderOnTimeExpiry};
			// All three checkbox handlers use one rule: the time-period row is enabled while at
			// least one of the three options is ticked. This lambda refers to checkboxes that are
			// created further down, which works because it runs only when the event fires.
			showReminderCheckBox.CheckedChanged += (sender, e) => timePeriodFlowLayoutPanel.Enabled = (showReminderCheckBox.Checked || autoRemoveTagCheckBox.Checked || nextTagCheckBox.Checked);

            autoRemoveTagCheckBox = new CheckBox { AutoSize = true, Checked = TagToEdit.snooze ?? false, Text = UiStrings.AutoRemoveTag };

			autoRemoveTagCheckBox.CheckedChanged += (sender, e) => timePeriodFlowLayoutPanel.Enabled = (showReminderCheckBox.Checked || autoRemoveTagCheckBox.Checked || nextTagCheckBox.Checked);

        	bool isNextTagAvailable;

        	// This is true only if the stored next-tag id matches a tag in the shared list. A null
        	// id never matches.
        	lock (Commns.TagsLocker) isNextTagAvailable = Commns.Tags.Any(item => item.Item1.id == TagToEdit.nexttagid);

			nextTagCheckBox = new CheckBox {
				Anchor = AnchorStyles.Bottom,
				AutoSize = true,
				Checked = isNextTagAvailable && TagToEdit.nexttagid != null && TagToEdit.nexttagid > 0,
				Margin = new Padding(0, 0, 0, 3),
				Text = UiStrings.AutoSwitchTag
			};

            nextTagCheckBox.CheckedChanged += (sender, e) => timePeriodFlowLayoutPanel.Enabled = (showReminderCheckBox.Checked || autoRemoveTagCheckBox.Checked || nextTagCheckBox.Checked);
			nextTagComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };

			lock (Commns.TagsLocker) {
				// The list drops the first entry of the shared list and the tag being edited, then
				// sorts by index. With tags A (first), B, C and the edited tag B, the box holds
				// only C.
				nextTagComboBox.Items.AddRange(Commns.Tags.Skip(1).Where(item => item.Item1.id != TagToEdit.id).OrderBy(item => item.Item1.index).Select(item => item.Item1.title).ToArray());
				// Maps the stored next-tag id to a position in the same filtered and ordered list
				// used to fill the combo box, so the list order here must match the one above.
				// When no usable next tag is set, the first entry, if there is one, is selected.
				nextTagComboBox.SelectedIndex = TagToEdit.nexttagid != null && TagToEdit.nexttagid > 0 && isNextTagAvailable
																		? Commns.Tags.Skip(1).Where(item => item.Item1.id != TagToEdit.id).OrderBy(item => item.Item1.index).ToList().IndexOf(Commns.Tags.First(item => item.Item1.id == TagToEdit.nexttagid.Value)) : (nextTagComboBox.Items.Count > 0 ? 0 : -1);
			}
			
			// Choosing an entry ticks the switch box. SelectedIndex is set above before this
			// handler is attached, so the initial selection does not tick it.
			nextTagComboBox.SelectedIndexChanged += (sender, eventArgs) => nextTagCheckBox.Checked = true;
			
			autoNextTagLabel = new Label {
				Anchor = AnchorStyles.Bottom,
				AutoSize = true,
				Margin = new Padding(0, 0, 0, 3),
				Text = UiStrings.When
			};

			autoNextTagComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
			autoNextTagComboBox.Items.AddRange(new[] { UiStrings.TagIsRemoved, UiStrings.EventIsTriggered });
			autoNextTagComboBox.Size = new Size(150, 0);
			// Position 1 means the switch happens on an event and position 0 means it happens when
			// the tag is removed. OK maps SelectedIndex == 1 back to autotagonevent.
			autoNextTagComboBox.SelectedIndex = TagToEdit.autotagonevent != null && TagToEdit.autotagonevent.Value ? 1 : 0;

			nextTagFlowLayoutPanel.AutoSize = true;
			nextTagFlowLayoutPanel.Controls.AddRange(new Control[] { nextTagCheckBox, nextTagComboBox, autoNextTagLabel, autoNextTagComboBox });
			nextTagFlowLayoutPanel.FlowDirection = FlowDirection.LeftToRight;
			
            timePeriodLabel = new Label { Anchor = AnchorStyles.Bottom, AutoSize = true, Margin = new Padding(0, 0, 0, 3), Text = UiStrings.DefaultTimeToActivateEvents };
            // A stored period outside 1 to 100 makes NumericUpDown throw, and a missing one shows
            // 1.
            timePeriodValueNumericUpDown = new NumericUpDown { AutoSize = true, Minimum = 1, Maximum = 100, Value = TagToEdit.periodvalue ?? 1 };
            timePeriodComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Size = new Size(100, 0) };
            timePeriodComboBox.Items.AddRange(new object[] {UiStrings.Hours, UiStrings.Days, UiStrings.Months, UiStrings.Years});
			// tagperiod is stored as a position in the Hours, Days, Months, Years list, so 2 means
			// Months. A value above 3 throws here.
			timePeriodComboBox.SelectedIndex = TagToEdit.tagperiod != null ? TagToEdit.tagperiod.Value : 0;
            timePeriodFlowLayoutPanel.AutoSize = true;
            timePeriodFlowLayoutPanel.Controls.AddRange(new Control[] {
				timePeriodLabel,
				timePeriodValueNumericUpDown,
				timePeriodComboBox });
			// The enabled state starts from the same rule the handlers apply later.
			timePeriodFlowLayoutPanel.Enabled = showReminderCheckBox.Checked || autoRemoveTagCheckBox.Checked || nextTagCheckBox.Checked;
        	timePeriodFlowLayoutPanel.FlowDirection = FlowDirection.LeftToRight;

            mainFlowLayoutPanel.Controls.AddRange(new Control[] {
				label1,
				nameTextBox,
				label2,
				colorButton,
				showReminderCheckBox,
				autoRemoveTagCheckBox,
				nextTagFlowLayoutPanel,
				timePeriodFlowLayoutPanel,
				buttonsFlowLayoutPanel });

            Text = UiStrings.EditTag;
            HelpRequested += (sender, eventArgs) => {
				// Marking the event handled stops it from being passed on to parent controls after
				// the help topic opens.
				eventArgs.Handled = true;
				Help.ShowHelp(this, "help.chm", HelpNavigator.Topic, "efinestrapdsredit.htm");
			};

            mainFlowLayoutPanel.ResumeLayout(false);
            mainFlowLayoutPanel.PerformLayout();
            buttonsFlowLayoutPanel.ResumeLayout(false);
            ResumeLayout(false);
        }

        /// <summary>
        /// Copies the dialog values into the in-memory record, writes them to the database, then
        /// notifies the main window with the record and its original count. A failed write of a
        /// stored tag is shown instead, and the dialog stays open.
        /// </summary>
        protected override void OK() {
            TagToEdit.title = nameTextBox.Text;
            TagToEdit.colorr = colorButton.BackColor.R;
            TagToEdit.colorg = colorButton.BackColor.G;
            TagToEdit.colorb = colorButton.BackColor.B;
            TagToEdit.reminder = showReminderCheckBox.Checked;
            TagToEdit.snooze = autoRemoveTagCheckBox.Checked;
			TagToEdit.periodvalue = (int)timePeriodValueNumericUpDown.Value;
			// The selected unit is stored as its position, for example Days becomes 1.
			TagToEdit.tagperiod = (byte)timePeriodComboBox.SelectedIndex;

			// A ticked box with no tag to choose sets no switch.
			if (nextTagCheckBox.Checked && nextTagComboBox.SelectedIndex > -1) {
				// The chosen tag is taken from the list the combo box was filled from.
				lock (Commns.TagsLocker) TagToEdit.nexttagid = Commns.Tags.Skip(1).Where(item => item.Item1.id != TagToEdit.id).OrderBy(item => item.Item1.index).ElementAt(nextTagComboBox.SelectedIndex).Item1.id;
				TagToEdit.autotagonevent = autoNextTagComboBox.SelectedIndex == 1;
			} else {
				// -1 is written when no switch is set. autotagonevent is updated only when a
				// switch is chosen, so otherwise it keeps its old value.
				TagToEdit.nexttagid = -1;
			}

			// EOCLocker serialises database access.
			lock (Commns.EOCLocker) {
				using (var eoc = new EntityObjectContext(Commns.EntityConnectionString)) {
					try
					{
						// First throws when no row has this id. That is how an unsaved tag reaches
						// the catch block below.
						var DatabaseTag = eoc.tags.First(item => item.id == TagToEdit.id);
						DatabaseTag.colorr = TagToEdit.colorr;
						DatabaseTag.colorg = TagToEdit.colorg;
						DatabaseTag.colorb = TagToEdit.colorb;
						DatabaseTag.title = TagToEdit.title;
						DatabaseTag.reminder = TagToEdit.reminder;
						DatabaseTag.snooze = TagToEdit.snooze;
						DatabaseTag.periodvalue = TagToEdit.periodvalue;
						DatabaseTag.tagperiod = TagToEdit.tagperiod;

						// This uses the same condition as the in-memory update above, so the
						// database row matches the record.
						if (nextTagCheckBox.Checked && nextTagComboBox.SelectedIndex > -1) {
							DatabaseTag.nexttagid = TagToEdit.nexttagid;
							DatabaseTag.autotagonevent = autoNextTagComboBox.SelectedIndex == 1;
						} else {
							DatabaseTag.nexttagid = -1;
						}
						eoc.SaveChanges();
					}
					catch (Exception ex)
					{
						// A new tag has no row yet (NewTagClick stores it once the dialog reports
						// OK). For a listed tag the failure is shown and the dialog stays open.
						lock (Commns.TagsLocker)
							if (Commns.Tags.Any(item => item.Item1.id == TagToEdit.id)) {
								Commns.ReportException(ex);
								return;
							}
					}
				}
			}

        	// This is reached after a successful save, or after a failed one for a tag that is not
        	// in the shared list.
        	DialogResult = DialogResult.OK;
			// Runs once the changes are saved, or for a new tag, which is not stored yet.
			Commns.MW.OnTagChanged(new Tuple<TagRecord, int>(TagToEdit, tagCount));
            Close();
        }

        protected override void Dispose(bool disposing) {
            // The container is disposed only on an explicit dispose. During finalisation only the
            // base class runs.
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }
    }
}
