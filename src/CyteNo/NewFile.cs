/*
 * Dialog that asks for the name and destination of a new file or folder. Drop-down index 0 is the
 * desk's default path and index 1 is the current view's default path. Further desk folders follow,
 * then further current-view folders, and destinationpaths holds them in that order, offset by 2.
 * Each selection sets DestinationPath, whether the switch-to-desk box is enabled, a name that
 * doesn't clash, and maxLength. OK validates, asks before overwriting, stores name, may switch the
 * main window to the desk, and hides with DialogResult.OK.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Media;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using CyteNo.UserControls;
using App;

namespace CyteNo
{
    public sealed class NewFile : BasicDialog
    {
        private string defaultname;
        private string extension;

        public string name;

        private List<String> destinationpaths = new List<String>();
        public string DestinationPath = "";
        private int maxLength;
        private bool isFolder;

        private ToolTip tp = new ToolTip();

        private IContainer components;
        private TextBox nameTextBox;
        private Label label1;
        private Label label2;
        private ComboBox destinationDropDown;
        private CheckBox switchToDeskCheckBox;

        public NewFile(string name, string extension, Icon icon, bool isFolder)
        {
            Text = UiStrings.New + " - " + name;
            InitializeData(name, extension, icon, isFolder);
        }

        public NewFile(string name, string title, string extension, Icon icon, bool isFolder)
        {
            Text = UiStrings.New + " - " + title;
            InitializeData(name, extension, icon, isFolder);
        }

        private void InitializeData(string name, string extension, Icon icon, bool isFolder)
        {
            this.InitializeComponent();
            this.extension = extension;
            this.Icon = icon;
            this.isFolder = isFolder;

            defaultname = nameTextBox.Text = name;
            // Capacity covers every desk entry, plus the current view's entries when it is a
            // Normal collection.
            destinationpaths.Capacity = Commns.MW.Desk.Collection.Count;
            if (Commns.MW.CurrentCollection.Type == CollectionType.Normal)
                destinationpaths.Capacity += Commns.MW.CurrentCollection.Collection.Count;
        }

        private void NewFile_Load(object sender, EventArgs e)
        {
            // Changing from the initial -1 fires destinationDropDown_SelectedIndexChanged, which
            // sets DestinationPath and maxLength before they are used below.
            destinationDropDown.SelectedIndex = 0;

            //Desk should always have precedence

            if (Commns.MW.CurrentCollection.Type == CollectionType.Normal && Commns.MW.CurrentCollection.Collection.Count > 0)
            {
                // A folder always defaults to the current view. A file does so only if some
                // current-view folder is also on the desk.
                if (isFolder)
                {
                    destinationDropDown.SelectedIndex = 1;
                }
                else
                {
                    foreach (MainWindow.DirInfo entry in Commns.MW.CurrentCollection.Collection)
                    {
                        if (Commns.FindDirIndex(entry.Directory, Commns.MW.Desk) > -1)
                        {
                            destinationDropDown.SelectedIndex = 1;
                            break;
                        }
                    }
                }
            }
            else
            {
                // Without a non-empty Normal current view, only the desk is offered.
                destinationDropDown.Enabled = false;
            }

            foreach (MainWindow.DirInfo entry in Commns.MW.Desk.Collection)
            {
                // The desk folder matching the desk's default path (case-insensitive) relabels
                // placeholder 0. Every other desk folder is appended and recorded.
                if (String.Equals(entry.Directory, Commns.MW.Desk.DefaultPath, StringComparison.OrdinalIgnoreCase))
                {
                    destinationDropDown.Items[0] = Commns.MW.Desk.Name + " - " + Commns.GetPath(entry.Directory);
                }
                else
                {
                    destinationDropDown.Items.Add(Commns.MW.Desk.Name + " - " + Commns.GetPath(entry.Directory));
                    destinationpaths.Add(entry.Directory);
                }
            }

            // Truncates the name to the maxLength set by the selection handler.
            if (nameTextBox.Text.Length > maxLength)
            {
                nameTextBox.Text = nameTextBox.Text.Substring(0, maxLength);
            }

            if (File.Exists(Path.Combine(DestinationPath, nameTextBox.Text + extension)))
            {
                nameTextBox.Text = Commns.GetNotExistingName(DestinationPath, nameTextBox.Text, extension);
            }

            nameTextBox.Focus();

            // Current-view folders are added only when the view is not the desk itself. Its
            // default folder relabels placeholder 1.
            if (Commns.MW.CurrentCollection != Commns.MW.Desk)
            {
                if (Commns.MW.CurrentCollection.Type == CollectionType.Normal)
                {
                    foreach (MainWindow.DirInfo entry in Commns.MW.CurrentCollection.Collection)
                    {
                        if (String.Equals(entry.Directory, Commns.MW.CurrentCollection.DefaultPath, StringComparison.OrdinalIgnoreCase))
                        {
                            destinationDropDown.Items[1] = UiStrings.CurrentView + " - " + Commns.GetPath(entry.Directory);
                        }
                        else
                        {
                            destinationDropDown.Items.Add(UiStrings.CurrentView + " - " + Commns.GetPath(entry.Directory));
                            destinationpaths.Add(entry.Directory);
                        }

                    }
                }
            }
        }

        protected override void OK()
        {
            // Continues only if Commns.EvaluateFullFileName accepts the text box contents. An
            // existing target needs a Yes; a No selects the text for editing.
            if (Commns.EvaluateFullFileName(isFolder, nameTextBox))
            {
                if (File.Exists(Path.Combine(DestinationPath, nameTextBox.Text + extension)))
                {
                    DialogResult dr = MessageBox.Show(UiStrings.OverwriteQuestion, UiStrings.OverwriteTitle,
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                    if (dr == DialogResult.Yes)
                    {
                        name = nameTextBox.Text;
                        PerformAction();
                    }
                    else
                    {
                        nameTextBox.SelectAll();
                    }
                }
                else
                {
                    name = nameTextBox.Text;
                    PerformAction();
                }
            }
        }

        private void nameTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            Commns.EvaluateFileName(isFolder, maxLength, sender, e);
        }

        private void PerformAction()
        {
            // DialogResult is set before Hide so the caller sees OK.
            DialogResult = DialogResult.OK;
            // The checkbox only counts when enabled, that is, for desk destinations.
            if (switchToDeskCheckBox.Enabled)
            {
                if (switchToDeskCheckBox.Checked)
                    Commns.MW.NewCurrentCollection(Commns.MW.Desk, false, false, false);
            }
            this.Hide();
        }

        private void ShowToolTip(string message, KeyPressEventArgs e)
        {
            // Marking the key handled drops the typed character. The tip shows at 90,0 for 2000 ms
            // with a beep.
            if (e != null)
                e.Handled = true;

            tp.ToolTipTitle = UiStrings.InvalidInput;
            tp.Show(message, this, 90, 0, 2000);
            SystemSounds.Beep.Play();
        }

        private void destinationDropDown_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (destinationDropDown.SelectedIndex == 0)
            {
                DestinationPath = Commns.MW.Desk.DefaultPath;
                switchToDeskCheckBox.Enabled = true;
            }
            else if (destinationDropDown.SelectedIndex == 1)
            {
                DestinationPath = Commns.MW.CurrentCollection.DefaultPath;
                switchToDeskCheckBox.Enabled = false;
            }
            else
            {
                // For example, a desk with 3 folders, one of them its default, puts its 2 extra
                // folders at indices 2 and 3, read as destinationpaths[0] and [1].
                DestinationPath = destinationpaths[destinationDropDown.SelectedIndex - 2];
                // Indices 2 to Desk.Collection.Count are desk entries, which allow switching to
                // the desk; the current view's entries after them don't.
                switchToDeskCheckBox.Enabled = destinationDropDown.SelectedIndex <= Commns.MW.Desk.Collection.Count;
            }

            // Always renamed to a name that doesn't clash in the new destination.
            nameTextBox.Text = Commns.GetNotExistingName(DestinationPath, nameTextBox.Text, extension);

            // Index 0 uses the desk's default path and every other index the current view's. For
            // example, a 7-character path with ".txt" gives 258 - 7 - 4 = 247.
            if (destinationDropDown.SelectedIndex == 0)
            {
                maxLength = 258 - Commns.MW.Desk.DefaultPath.Length - extension.Length;
            }
            else
            {
                maxLength = 258 - Commns.MW.CurrentCollection.DefaultPath.Length - extension.Length;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The drop-down starts with two placeholders, an empty entry and UiStrings.CurrentFolder,
        /// that NewFile_Load relabels. The switch-to-desk box starts checked.
        /// </summary>
        private void InitializeComponent()
        {
            this.nameTextBox = new TextBox();
            this.label1 = new Label();
            this.label2 = new Label();
            this.destinationDropDown = new ComboBox();
            this.switchToDeskCheckBox = new CheckBox();
            this.SuspendLayout();
            // 
            // nameTextBox
            // 
            this.nameTextBox.Size = new Size(308, 20);
            this.nameTextBox.TabIndex = 0;
            this.nameTextBox.KeyPress += new KeyPressEventHandler(this.nameTextBox_KeyPress);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Text = UiStrings.ItemName;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Margin = new Padding(0, 5, 0, 0);
            this.label2.Text = UiStrings.CreateItemIn;
            // 
            // destinationDropDown
            // 
            this.destinationDropDown.DropDownStyle = ComboBoxStyle.DropDownList;
            this.destinationDropDown.FormattingEnabled = true;
            this.destinationDropDown.Items.AddRange(new object[] { "", UiStrings.CurrentFolder });
            this.destinationDropDown.Size = new Size(308, 21);
            this.destinationDropDown.TabIndex = 1;
            this.destinationDropDown.SelectedIndexChanged += new EventHandler(this.destinationDropDown_SelectedIndexChanged);
            // 
            // switchToDeskCheckBox
            // 
            this.switchToDeskCheckBox.AutoSize = true;
            this.switchToDeskCheckBox.Checked = true;
            this.switchToDeskCheckBox.TabIndex = 2;
            this.switchToDeskCheckBox.Text = UiStrings.SwitchToFolder;
            this.switchToDeskCheckBox.UseVisualStyleBackColor = true;
            // 
            // NewFile
            // 
            this.mainFlowLayoutPanel.Controls.AddRange(new Control[] {
                this.label1,
                this.nameTextBox,
                this.label2,
                this.destinationDropDown,
                this.switchToDeskCheckBox,
                this.buttonsFlowLayoutPanel });
            this.Load += new EventHandler(this.NewFile_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
