/*
 * Lists every shared tag as a checkbox and, on OK, writes the ids of the ticked tags into either
 * the collection's included or its excluded tag list, as the constructor flag chooses. Checkbox
 * positions are matched to tags through each tag's index field, and both the initial ticking and
 * the write-back run under the shared tags lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using CyteNo.UserControls;

namespace CyteNo
{
    public sealed class SelectTags : BasicDialog
    {
        private MainWindow.CollectionDescriptor startCollection;
        private bool excluded;
        private System.ComponentModel.IContainer components;
        private CheckedListBox tagsCheckedListbox;
        private Button clearButton;

        public SelectTags(MainWindow.CollectionDescriptor cd, bool excluded)
        {
            // Both fields must be set before InitializeComponent, because it reads them to decide
            // which boxes start ticked.
            this.excluded = excluded;
            startCollection = cd;
            InitializeComponent();
        }

        protected override void OK()
        {
            lock (Commns.TagsLocker)
            {
                // Each ticked position becomes an id by finding the tag whose index equals that
                // position; First throws if no tag matches.
                if (excluded)
                    startCollection.TagsExcluded = tagsCheckedListbox.CheckedIndices.Cast<int>()
                        .Select(x => Commns.Tags.First(c => c.Item1.index == x).Item1.id).ToList();
                else
                    startCollection.Tags = tagsCheckedListbox.CheckedIndices.Cast<int>()
                        .Select(x => Commns.Tags.First(c => c.Item1.index == x).Item1.id).ToList();
            }
            Close();

        }

        private void clearButton_Click(object sender, EventArgs e)
        {
            // This only unticks the boxes; nothing is saved until OK.
            for (var i = 0; i < tagsCheckedListbox.Items.Count; i++)
                tagsCheckedListbox.SetItemChecked(i, false);
        }

        private void SelectTags_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            hlpevent.Handled = true;
            Help.ShowHelp(this, App.Localizer.GetString(145), HelpNavigator.Topic, App.Localizer.GetString(5122));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            tagsCheckedListbox = new CheckedListBox();
            clearButton = new Button();
            SuspendLayout();
            tagsCheckedListbox.CheckOnClick = true;
            lock (Commns.TagsLocker)
            {
                tagsCheckedListbox.Items.AddRange(Commns.Tags.Select(t => t.Item1.title).ToArray());
                if (excluded)
                {
                    foreach (var tagId in startCollection.TagsExcluded)
                    {
                        var tag = (int)tagId;
                        tagsCheckedListbox.SetItemChecked((int)Commns.Tags.First(c => c.Item1.id == tag).Item1.index.Value, true);
                    }
                }
                else
                {
                    foreach (var tagId in startCollection.Tags)
                    {
                        var tag = (int)tagId;
                        tagsCheckedListbox.SetItemChecked((int)Commns.Tags.First(c => c.Item1.id == tag).Item1.index.Value, true);
                    }
                }
            }
            tagsCheckedListbox.Size = new System.Drawing.Size(250, 200);
            clearButton.AutoSize = true;
            clearButton.Text = App.UiStrings.ClearAll;
            clearButton.Click += clearButton_Click;
            mainFlowLayoutPanel.Controls.AddRange(new Control[] { tagsCheckedListbox, clearButton, buttonsFlowLayoutPanel });
            Text = App.UiStrings.SelectTags;
            HelpRequested += SelectTags_HelpRequested;
            ResumeLayout(false);
        }
    }
}
