/*
 * Shows a snapshot of Commns.Tags in a list box and hands each button's action to MainWindow's own
 * tag operations. After every action it rereads the tags with FillList, so list indexes and the
 * snapshot stay in step. Which buttons are enabled depends on where the selected tag's node sits
 * among its siblings in the tree, not on the list itself.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using App;

namespace CyteNo
{
    public sealed partial class MainWindow
    {
        /// <summary>
        /// The tags window (the Tags menu entry and the TAGS node's Edit): lists Commns.Tags and
        /// runs the window's own tag actions on them, each applied at once.
        /// </summary>
        internal sealed class TagsForm : Form
        {
            private readonly ListBox tagsListBox;
            private readonly Button newButton, editButton, removeButton, upButton, downButton, closeButton;
            /// <summary>
            /// Snapshot of Commns.Tags; list box item i is tags[i], so every handler reads
            /// tags[SelectedIndex] and must refill after a change.
            /// </summary>
            private List<Tuple<TagRecord, int>> tags;

            internal TagsForm()
            {
                var mainFlowLayoutPanel = new FlowLayoutPanel { AutoSize = true, Padding = new Padding(8) };
                var buttonsFlowLayoutPanel = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.TopDown, WrapContents = false };
                SuspendLayout();

                tagsListBox = new ListBox { IntegralHeight = false, Size = new Size(200, 220), TabIndex = 0 };
                tagsListBox.SelectedIndexChanged += (sender, e) => UpdateButtons();
                newButton = new Button { AutoSize = true, Text = UiStrings.Add, UseVisualStyleBackColor = true };
                // Passes the old count, which is the new last index when one tag was added; if
                // none was added, FillList's clamp selects the last entry instead.
                newButton.Click += (sender, e) => { Commns.MW.NewTagClick(sender, e); FillList(tags.Count); };
                editButton = new Button { AutoSize = true, Text = UiStrings.EditDots, UseVisualStyleBackColor = true };
                editButton.Click += (sender, e) => EditSelectedTag();
                removeButton = new Button { AutoSize = true, Text = UiStrings.Remove, UseVisualStyleBackColor = true };
                // Refilling at the same index selects the tag that followed the removed one, or
                // the new last tag when the last was removed. Remove is only enabled with a
                // selection, so SelectedIndex is not -1 here.
                removeButton.Click += (sender, e) => { Commns.MW.RemoveTag(tags[tagsListBox.SelectedIndex].Item1.id, true); FillList(tagsListBox.SelectedIndex); };
                upButton = new Button { AutoSize = true, Text = UiStrings.MoveUp, UseVisualStyleBackColor = true };
                upButton.Click += (sender, e) => MoveSelectedTag(-1);
                downButton = new Button { AutoSize = true, Text = UiStrings.MoveDown, UseVisualStyleBackColor = true };
                downButton.Click += (sender, e) => MoveSelectedTag(1);
                closeButton = new Button { AutoSize = true, DialogResult = DialogResult.Cancel, Margin = new Padding(3, 13, 3, 3), Text = UiStrings.Close, UseVisualStyleBackColor = true };

                buttonsFlowLayoutPanel.Controls.AddRange(new Control[] { newButton, editButton, removeButton, upButton, downButton, closeButton });
                mainFlowLayoutPanel.Controls.AddRange(new Control[] { tagsListBox, buttonsFlowLayoutPanel });

                AutoScaleDimensions = new SizeF(6F, 13F);
                AutoScaleMode = AutoScaleMode.Font;
                AutoSize = true;
                AutoSizeMode = AutoSizeMode.GrowAndShrink;
                CancelButton = closeButton;
                Controls.Add(mainFlowLayoutPanel);
                FormBorderStyle = FormBorderStyle.Fixed3D;
                MaximizeBox = false;
                MinimizeBox = false;
                ShowIcon = false;
                ShowInTaskbar = false;
                StartPosition = FormStartPosition.CenterParent;
                Text = UiStrings.EditTags;
                ResumeLayout(false);
                PerformLayout();

                FillList(0);
            }

            /// <summary>
            /// Reads the tags again and selects the entry at the index (the last one when the list
            /// is shorter).
            /// </summary>
            private void FillList(int index)
            {
                // Copied under the lock so the list is built from a stable copy even if
                // Commns.Tags changes meanwhile.
                lock (Commns.TagsLocker)
                    tags = Commns.Tags.ToList();
                tagsListBox.BeginUpdate();
                tagsListBox.Items.Clear();
                tagsListBox.Items.AddRange(tags.Select(tag => tag.Item1.title).ToArray());
                tagsListBox.EndUpdate();
                // Clamps the index: 5 with three tags gives 2, -1 gives 0, and an empty list gives
                // Min(0, -1) = -1, which clears the selection.
                tagsListBox.SelectedIndex = Math.Min(Math.Max(index, 0), tags.Count - 1);
                // Called directly because setting SelectedIndex to its current value raises no
                // SelectedIndexChanged.
                UpdateButtons();
            }

            /// <summary>
            /// Offers what the TAGS node's menu offers for the tag's node: every tag can be edited,
            /// and the nodes other than the templates one can be removed and moved.
            /// </summary>
            private void UpdateButtons()
            {
                int index = tagsListBox.SelectedIndex;
                // FindTagNode may give null, which leaves only Edit possibly enabled.
                HistoryTreeNode node = index < 0 ? null : Commns.MW.FindTagNode(tags[index]);
                bool changeable = node != null && node.Collection != Commns.MW.templatesCollection;
                int nodeIndex = changeable ? node.Parent.Nodes.IndexOf(node) : -1;
                editButton.Enabled = index >= 0;
                removeButton.Enabled = changeable && node.Parent.Nodes.Count > 1;
                // Up needs position 2 or later, so a node is never moved into the first two
                // places; Down needs a sibling after it.
                upButton.Enabled = changeable && nodeIndex > 1;
                downButton.Enabled = changeable && nodeIndex < node.Parent.Nodes.Count - 1;
            }

            private void EditSelectedTag()
            {
                int index = tagsListBox.SelectedIndex;
                // Modal; the list is refilled whatever the dialog returns, since the title may
                // have changed.
                using (var form = new EditTags(tags[index]))
                    form.ShowDialog(this);
                FillList(index);
            }

            /// <summary>
            /// Moves the tag as its node's Up and Down entries do (the node, Commns.Tags and the
            /// stored order).
            /// </summary>
            private void MoveSelectedTag(int offset)
            {
                int index = tagsListBox.SelectedIndex;
                // MoveNodeByOffset works on rightClickedTVNodePermanent, so it has to be set
                // before the call.
                Commns.MW.rightClickedTVNodePermanent = Commns.MW.FindTagNode(tags[index]);
                Commns.MW.MoveNodeByOffset(offset);
                // Selects the tag's new place, e.g. index 3 moved up gives 2.
                FillList(index + offset);
            }
        }
    }
}
