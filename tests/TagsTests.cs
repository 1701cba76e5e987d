/*
 * Tests of pinned views, edited collections, statistics views, bookmarks, tags, the tags window,
 * tag views and reminders, all run against the one program that ProgramFixture starts. They drive
 * it through its window's controls and through hidden members reached by reflection. Window work
 * runs on the UI thread through program.Ui. Results are awaited with WaitFor, or with Until when
 * the database is checked, because the program stores and lists items on its own timing. Each test
 * makes its own folders under the test home with unique names, so links, reminders and pins left
 * by other tests are filtered out by folder. Dispose puts the Desk back after each test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CyteNo;
using Xunit;
using static CyteNo.Tests.ProgramFixture;

namespace CyteNo.Tests
{
    /// <summary>
    /// Collections and tags: pinned views, edited collections, statistics views, bookmarks, tags
    /// of items, the tags window, tag views and reminders.
    /// </summary>
    [Collection("Program")]
    public sealed class TagsTests : IDisposable
    {
        /// <summary>
        /// xUnit hands the same fixture to every class in the "Program" collection, so all these
        /// tests share one window, one settings store and one database.
        /// </summary>
        readonly ProgramFixture program;

        public TagsTests(ProgramFixture program)
        {
            this.program = program;
        }

        /// <summary>
        /// Read anew on each use from Commns.MW, so it is the window the fixture's start made.
        /// </summary>
        MainWindow Window { get { return program.Window; } }

        /// <summary>Leaves the window on the Desk, as the program starts.</summary>
        public void Dispose()
        {
            // xUnit disposes the test class instance after each test, so every test begins on the
            // Desk view whatever the one before it left open.
            program.Ui(() => Window.NewCurrentCollection(Window.Desk, false));
        }

        /// <summary>A field that the target's own class declares (each one used here is).</summary>
        static T Field<T>(object target, string name)
        {
            // Only instance fields are searched. A name that is not found gives null and throws
            // NullReferenceException, and a field of another type throws InvalidCastException.
            return (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(target);
        }

        /// <summary>The full paths that the view lists.</summary>
        string[] Listed()
        {
            // Full paths in listing order, unsorted and unlike ListedNames, so like-named files of
            // different folders stay apart. The read happens under AllItemsLock, the same lock
            // ListedNames takes.
            return program.Ui(() => { lock (Commns.ItemsC.AllItemsLock) return Commns.ItemsC.ActiveItems.Select(i => i.File.FullName).ToArray(); });
        }

        /// <summary>The visible tile that shows the item at the path, or null.</summary>
        static ItemTile TileAt(string path)
        {
            // Matched on the full path, not on the name as ProgramFixture.Tile does. A path whose
            // tile is not shown gives null.
            return Commns.ItemsC.Rendered.FirstOrDefault(t => t.Visible && t.Descriptor != null && t.Descriptor.File.FullName == path);
        }

        /// <summary>A left press and click on the item's tile: on its star, or beside it (selects it).</summary>
        void ClickTile(string path, bool star)
        {
            // The tile is found and its handlers are called on the window's thread. The folder
            // must already be shown, or a null tile throws inside the call.
            program.Ui(() =>
            {
                var tile = TileAt(path);
                // The star's point is the centre of BookmarkRectangle. With X 4 and Width 16, for
                // example, x is 4 + 16 / 2 = 12.
                var r = Window.BookmarkRectangle;
                // Off the star, the point is a third of the way across and half way down. On a 120
                // by 90 tile that is (40, 45).
                var e = star ? new MouseEventArgs(MouseButtons.Left, 1, r.X + r.Width / 2, r.Y + r.Height / 2, 0) : new MouseEventArgs(MouseButtons.Left, 1, tile.Width / 3, tile.Height / 2, 0);
                // Down, up and click are raised in the order a real left click gives them.
                Call(tile, "OnMouseDown", e);
                Call(tile, "OnMouseUp", e);
                Call(tile, "OnMouseClick", e);
            });
        }

        void Select(string path)
        {
            ClickTile(path, false);
            // The wait ends only when exactly this one item is selected, so a later command acts
            // on it alone.
            program.WaitFor(() => Commns.ItemsC.Selected.Count == 1 && Commns.ItemsC.Selected[0].File.FullName == path);
        }

        /// <summary>A right click on a sidebar node, as the mouse gives it, which opens its menu.</summary>
        void RightClick(TreeNode node)
        {
            // Click uses the tree's handle and NodePoint scrolls it, so callers run this inside
            // program.Ui.
            Click(Window.tvFolders, NodePoint(node), true);
        }

        /// <summary>Chooses a tag in the Tags drop-down of the commands bar for the selected item.</summary>
        void Tag(string path, long tagId)
        {
            // The Tags drop-down acts on the selection, so the item is selected first. Choosing a
            // tag the item already has takes that tag off, as the tags-menu test shows.
            Select(path);
            // Entries are matched by the tag id in their Tag. Last picks the last match.
            program.Ui(() => MenuClick(Window.tagsToolStripDropDownButton, e => (long)e.Tag == tagId));
        }

        long TagId(string title)
        {
            // Single throws when no tag or more than one has this title, so each test adds titles
            // that no other test uses.
            return program.Ui(() => { lock (Commns.TagsLocker) return Commns.Tags.Single(t => t.Item1.title == title).Item1.id; });
        }

        /// <summary>The stored tag links of the files in the folder, as "name:tag id".</summary>
        static string[] Links(string folder)
        {
            // ToList moves the filter into memory, where Path.GetDirectoryName can run. Only files
            // directly in the folder count, and the ordinal sort makes the result comparable:
            // "t.txt:3" and "t.txt:0" come back as "t.txt:0", "t.txt:3".
            return Database(db => db.data.ToList().Where(d => Path.GetDirectoryName(d.files.path) == folder).Select(d => Path.GetFileName(d.files.path) + ":" + d.tagid).OrderBy(l => l, StringComparer.Ordinal).ToArray());
        }

        static TagRecord StoredTag(long id)
        {
            // Gives null when the row is gone, which the tag removal test relies on.
            return Database(db => db.tags.FirstOrDefault(t => t.id == id));
        }

        /// <summary>The events of the files in the folder, once there are so many, each made due a minute ago.</summary>
        static void MakeDue(string folder, int count)
        {
            // First waits until the folder has exactly this many event rows, so that none stored
            // late escapes the change below.
            Until(() => Database(db => db.CriticalTimes.ToList().Count(c => Path.GetDirectoryName(c.DataItem.files.path) == folder) == count));
            Database(db =>
            {
                // Setting each event a minute into the past makes it due at the next check.
                // Database saves the change after the query.
                foreach (var time in db.CriticalTimes.ToList().Where(c => Path.GetDirectoryName(c.DataItem.files.path) == folder))
                    time.eventtime = DateTime.Now.AddMinutes(-1);
                // The result is unused; Database needs a function that returns a value.
                return 0;
            });
        }

        int ReminderRows(string folder)
        {
            // Only rows of this folder count, since reminders from other tests' folders may still
            // be listed.
            return program.Ui(() => Commns.ItemsC.Reminders.Count(r => Path.GetDirectoryName(r.ItemPath) == folder));
        }

        /// <summary>The folders of the pinned views among the given ones, in sidebar order, which the settings keep too.</summary>
        string[] Pinned(params string[] among)
        {
            return program.Ui(() =>
            {
                // Keeps the sidebar's order and only the given folders, since pins made by other
                // tests stay in the shared sidebar.
                var nodes = Window.pinnedTreeNode.Nodes.Cast<HistoryTreeNode>().Select(n => n.Collection.DefaultPath).Where(among.Contains).ToArray();
                // The settings list must have the same folders in the same order. This assert runs
                // on the window's thread, and Invoke passes its failure back to the test.
                Assert.Equal(nodes, CyteNo.Properties.Settings.Default.NodeCollectionsRoaming.Select(c => c.DefaultPath).Where(among.Contains));
                return nodes;
            });
        }

        HistoryTreeNode PinnedNode(string folder)
        {
            // Not wrapped in Ui: callers run it on the window's thread. It throws unless exactly
            // one pinned node has this folder.
            return Window.pinnedTreeNode.Nodes.Cast<HistoryTreeNode>().Single(n => n.Collection.DefaultPath == folder);
        }

        void Pin()
        {
            // Pins the current view through the Items button's drop-down.
            program.Ui(() => MenuClick(Window.itemsToolStripButton, e => e == Window.pinToSidebarToolStripMenuItem));
        }

        [Fact]
        public void PinnedViewsAreMovedAndUnpinnedInTheSidebar()
        {
            var one = Folder("PinOne", "a.txt");
            var two = Folder("PinTwo", "b.txt");
            program.Show(one);
            // The first folder is pinned through the Items menu; the second is pinned below
            // through the items panel's context menu.
            Pin();
            program.Show(two);
            program.Ui(() =>
            {
                // The context menu is shown and closed first, as MenuClick does with drop-downs,
                // before its pin entry is clicked.
                Window.panel2ContextMenuStrip.Show(Window.mainContainer.Panel2, 0, 0);
                Window.panel2ContextMenuStrip.Close();
                Window.pinToSidebarToolStripMenuItem1.PerformClick();
            });
            // New pins are added after the existing ones.
            Assert.Equal(new[] { one, two }, Pinned(one, two));
            // Moving the second pin up puts it before the first, in the sidebar and in the
            // settings.
            program.Ui(() => { RightClick(PinnedNode(two)); Window.upToolStripMenuItem.PerformClick(); });
            Assert.Equal(new[] { two, one }, Pinned(one, two));
            // Unpinning removes only that view.
            program.Ui(() => { RightClick(PinnedNode(one)); Window.removeToolStripMenuItemTV.PerformClick(); });
            Assert.Equal(new[] { two }, Pinned(one, two));

            // A pinned view of two like-named folders tells its folders apart, each once.
            var a = Folder(Path.Combine("PinA", "Same"));
            // Two folders named Same under different parents, joined in one view named PinSame
            // whose default path is the first.
            var b = Folder(Path.Combine("PinB", "Same"));
            program.Ui(() => Window.NewCurrentCollection(new MainWindow.CollectionDescriptor(new List<MainWindow.DirInfo> { new MainWindow.DirInfo(a, true), new MainWindow.DirInfo(b, true) }, a, "PinSame"), false));
            program.WaitFor(() => Window.CurrentCollection.Name == "PinSame");
            Pin();
            // The pinned node has a child node for each of its folders.
            var texts = program.Ui(() => PinnedNode(a).Nodes.Cast<TreeNode>().Select(n => n.Text).ToList());
            var mark = App.StringLookup.GetString(1532);
            Assert.Equal(2, texts.Distinct().Count());
            // Both texts start with "Same" followed by the lookup string, contain that string only
            // once and differ from each other, so the folders are told apart.
            Assert.All(texts, t => Assert.True(t.StartsWith("Same" + mark) && t.IndexOf(mark) == t.LastIndexOf(mark), t));
        }

        [Fact]
        public void EditedFoldersOfAPinnedViewAreShownAndKept()
        {
            var folder = Folder("EditedView", "a.txt");
            // A subfolder, so that clearing the box changes what is listed: only a.txt stays.
            Directory.CreateDirectory(Path.Combine(folder, "Sub"));
            program.Show(folder);
            Pin();
            var form = program.Dialog<SelectFolders>(() => MenuClick(Window.itemsToolStripButton, e => e == Window.editFoldersInCurrentViewToolStripMenuItem));
            program.Ui(() =>
            {
                // The folder's "Show subfolders" box is cleared.
                var mouse = new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0);
                // A click on the second column of the first row, the folder's row.
                Call(Field<DataGridView>(form, "dataGridView1"), "OnCellMouseClick", new DataGridViewCellMouseEventArgs(1, 0, 5, 5, mouse));
                Ok(form);
            });
            program.WaitFor(() => program.ListedNames().SequenceEqual(new[] { "a.txt" }));
            // The pinned node's own collection keeps the change, not just the current view.
            Assert.False(program.Ui(() => PinnedNode(folder).Collection.Collection.Single().IncludeDirectories));
            // The edited view is still pinned once.
            Assert.Equal(new[] { folder }, Pinned(folder));
        }

        [Fact]
        public void DeskIsEditedWhileTheArchiveHasNoFolder()
        {
            // The Archive and the Desk's folders are saved to restore and to compare.
            var archive = program.Ui(() => Window.Archive);
            var desk = program.Ui(() => Window.Desk.Collection.Select(d => d.Directory).ToArray());
            try
            {
                // The Archive's only folder is taken out of it through its node's menu.
                program.Ui(() => Window.rightClickedTVNodePermanent = Window.archiveTreeNode);
                var form = program.Dialog<SelectFolders>(() => Window.editToolStripMenuItem.PerformClick());
                program.Ui(() =>
                {
                    var grid = Field<DataGridView>(form, "dataGridView1");
                    // The current cell picks the folder that the remove button takes out.
                    grid.CurrentCell = grid.Rows[0].Cells[0];
                    Field<Button>(form, "removeButton").PerformClick();
                    Ok(form);
                });
                program.WaitFor(() => Window.Archive.Collection.Count == 0);
                program.Ui(() => Window.NewCurrentCollection(Window.Desk, false));
                // With the Archive empty, the Desk's folder dialog is opened and confirmed
                // unchanged.
                form = program.Dialog<SelectFolders>(() => MenuClick(Window.itemsToolStripButton, e => e == Window.editFoldersInCurrentViewToolStripMenuItem));
                program.Ui(() => Ok(form));
                program.Closed<SelectFolders>();
                // The Desk keeps the same folders in the same order.
                Assert.Equal(desk, program.Ui(() => Window.Desk.Collection.Select(d => d.Directory).ToArray()));
            }
            finally
            {
                // The Archive back, and its node, which the setter updates only after an Archive with folders.
                program.Ui(() => { Window.Archive = archive; Call(Window, "UpdateArchiveNode"); });
            }
        }

        [Fact]
        public void LookingThroughListsTheMp3FilesOfTheSubfolders()
        {
            // A txt and an mp3 in the folder and in its subfolder. Only the two mp3 files are
            // expected after looking through.
            var folder = Folder("LookThrough", "a.mp3", "a.txt");
            Folder(Path.Combine("LookThrough", "Sub"), "deep.mp3", "deep.txt");
            program.Show(folder);
            program.Ui(() => MenuClick(Window.itemsToolStripButton, e => e == Window.lookThroughFoldersToolStripMenuItem));
            program.WaitFor(() => program.ListedNames().SequenceEqual(new[] { "a.mp3", "deep.mp3" }));
        }

        [Fact]
        public void OpenedFilesAreListedInRecentAndFrequent()
        {
            // Empty files, which the desktop opens as text, with the fixture's opener.
            var folder = Folder("Opened");
            // Two empty files with an extension of their own; each open goes through the fixture's
            // opener.
            string once = Path.Combine(folder, "once.cytenotest"), twice = Path.Combine(folder, "twice.cytenotest");
            File.WriteAllBytes(once, new byte[0]);
            File.WriteAllBytes(twice, new byte[0]);
            program.Show(folder);
            // The first file is opened once and the second twice, each by a double-click after
            // selecting it.
            foreach (var path in new[] { once, twice, twice })
            {
                Select(path);
                program.Ui(() =>
                {
                    var tile = TileAt(path);
                    Call(tile, "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, tile.Width / 3, tile.Height / 2, 0));
                });
            }
            // The statistics row from the folder to the file counts two opens of the second file.
            Until(() => Database(db => db.statistics.Any(s => s.From == folder && s.To == "twice.cytenotest" && s.Frequency == 2)));
            program.ClickNode(Window.recentTreeNode);
            // Recent lists both opened files.
            program.WaitFor(() => Listed().Contains(once) && Listed().Contains(twice));
            program.ClickNode(Window.frequentTreeNode);
            // Frequent lists the file opened twice and not the one opened once.
            program.WaitFor(() => Listed().Contains(twice) && !Listed().Contains(once));
        }

        [Fact]
        public void RecentAndFrequentNodesFollowTheStatisticsOption()
        {
            // Both nodes must be among the sidebar's top-level nodes.
            Func<bool> shown = () => program.Ui(() => Window.tvFolders.Nodes.Contains(Window.recentTreeNode) && Window.tvFolders.Nodes.Contains(Window.frequentTreeNode));
            Assert.True(shown());
            // Turned off, then on again, so the option ends as the first assert found it.
            foreach (bool record in new[] { false, true })
            {
                var options = program.Dialog<Options>(() => Window.optionsToolStripMenuItem.PerformClick());
                program.Ui(() => { Field<CheckBox>(options, "historyCheckBox").Checked = record; Ok(options); });
                program.Closed<Options>();
                Assert.Equal(record, shown());
                // The stored setting follows the box.
                Assert.Equal(record, program.Ui(() => CyteNo.Properties.Settings.Default.RecordStatistics));
            }
        }

        [Fact]
        public void FolderThatItemsWereMovedToIsSuggestedOnce()
        {
            var from = Folder("MovedFrom", "m.txt");
            var to = Folder("MovedTo");
            program.Show(to);
            // The target folder is pinned and the source shown, then the file is moved by the cut
            // button's entry whose Tag is the target's view.
            Pin();
            program.Show(from);
            Select(Path.Combine(from, "m.txt"));
            program.Ui(() => MenuClick(Window.cutButton, e => e.Tag is MainWindow.CollectionDescriptor && ((MainWindow.CollectionDescriptor)e.Tag).DefaultPath == to));
            // The file is in the target and the source view is empty.
            program.WaitFor(() => File.Exists(Path.Combine(to, "m.txt")) && program.ListedNames().Length == 0);
            program.Show(to);
            program.Show(from);
            // After both folders are shown again, the contextual node offers the target exactly
            // once.
            program.WaitFor(() => Window.contextualFoldersTreeNode.Nodes.Cast<HistoryTreeNode>().Count(n => n.Collection.DefaultPath == to) == 1);
        }

        [Fact]
        public void StarredItemIsListedInBookmarksUntilItsStarIsCleared()
        {
            var folder = Folder("Starred", "a.txt", "b.txt");
            string a = Path.Combine(folder, "a.txt"), b = Path.Combine(folder, "b.txt");
            program.Show(folder);
            // Starring the item links it to the bookmark tag.
            ClickTile(a, true);
            program.ClickNode(Window.bookmarksTreeNode);
            program.WaitFor(() => Listed().Contains(a) && !Listed().Contains(b));
            // The Bookmarks view must show the item's tile before its star can be clicked there.
            program.WaitFor(() => TileAt(a) != null);
            ClickTile(a, true);
            program.WaitFor(() => !Listed().Contains(a));
            // Clearing the star in the Bookmarks view also removes the stored link, leaving no
            // link for the folder.
            Until(() => Links(folder).Length == 0);
        }

        [Fact]
        public void BookmarksViewKeepsTheOtherTagsOfItsItems()
        {
            var folder = Folder("StarredSnoozed", "t.txt");
            string t = Path.Combine(folder, "t.txt");
            program.Show(folder);
            Tag(t, 3);
            ClickTile(t, true);
            // Tag 3 and the star give two links, one to tag 0 and one to tag 3.
            Until(() => Links(folder).SequenceEqual(new[] { "t.txt:0", "t.txt:3" }));
            try
            {
                program.ClickNode(Window.bookmarksTreeNode);
                program.WaitFor(() => Listed().Contains(t));
                // Time for any store work started by opening the view; after it, both links must
                // be unchanged.
                Thread.Sleep(1000);
                Assert.Equal(new[] { "t.txt:0", "t.txt:3" }, Links(folder));
            }
            finally
            {
                // Only the star is removed; the tag 3 link stays on the file.
                program.Ui(() => Commns.CreateFileItem(t).RemoveTag(0L));
            }
        }

        [Fact]
        public void TagChosenInTheTagsMenuIsStoredAndCountedThenTakenOff()
        {
            var folder = Folder("Tagged", "c.txt");
            string c = Path.Combine(folder, "c.txt");
            // The count is the second part of the tag's entry in Commns.Tags, read under
            // TagsLocker.
            Func<int> count = () => program.Ui(() => { lock (Commns.TagsLocker) return Commns.Tags.Single(x => x.Item1.id == 3).Item2; });
            int before = count();
            program.Show(folder);
            Tag(c, 3);
            Until(() => Links(folder).SequenceEqual(new[] { "c.txt:3" }));
            Assert.Equal(before + 1, count());
            // The node text is the stored title, the lookup string, the new count and a second
            // lookup string. With a count of 4 before, for example, 5 is the number between them.
            Assert.Equal(StoredTag(3).title + App.StringLookup.GetString(1532) + (before + 1) + App.StringLookup.GetString(1537), program.Ui(() => Window.tagsTreeNode.Nodes["3"].Text));
            // Choosing the same tag again takes it off and lowers the count back.
            Tag(c, 3);
            Until(() => Links(folder).Length == 0);
            Assert.Equal(before, count());
        }

        [Fact]
        public void TagsWindowAddsRenamesMovesAndRemovesATag()
        {
            // The Tags window is opened from the app button's menu, and its new button opens the
            // edit dialog.
            var form = program.Dialog<MainWindow.TagsForm>(() => MenuClick(Window.AppButton, e => e == Window.tagsToolStripMenuItem));
            var edit = program.Dialog<EditTags>(() => Field<Button>(form, "newButton").PerformClick());
            program.Ui(() => { Field<TextBox>(edit, "nameTextBox").Text = "errands"; Ok(edit); });
            program.Closed<EditTags>();
            // The window selects the tag just added.
            program.WaitFor(() => Field<ListBox>(form, "tagsListBox").SelectedItem as string == "errands");
            long id = TagId("errands");
            edit = program.Dialog<EditTags>(() => Field<Button>(form, "editButton").PerformClick());
            program.Ui(() => { Field<TextBox>(edit, "nameTextBox").Text = "chores"; Ok(edit); });
            program.Closed<EditTags>();
            program.WaitFor(() => Field<ListBox>(form, "tagsListBox").SelectedItem as string == "chores");
            // Sidebar tag nodes are keyed by the tag id as text.
            Assert.StartsWith("chores", program.Ui(() => Window.tagsTreeNode.Nodes[id.ToString()].Text));
            Assert.Equal("chores", StoredTag(id).title);

            // The tag's place before the up button, to compare with after it.
            int place = program.Ui(() => Window.tagsTreeNode.Nodes.IndexOfKey(id.ToString()));
            program.Ui(() => Field<Button>(form, "upButton").PerformClick());
            Assert.Equal(place - 1, program.Ui(() => Window.tagsTreeNode.Nodes.IndexOfKey(id.ToString())));
            // The stored order is the order of the tags in the sidebar (the bookmark tag first).
            var order = program.Ui(() => new[] { 0L }.Concat(Window.tagsTreeNode.Nodes.Cast<TreeNode>().Select(n => long.Parse(n.Name))).ToArray());
            // The stored index field orders the ids; ToList lets the sort run in memory.
            Assert.Equal(order, Database(db => db.tags.ToList().OrderBy(x => x.index).Select(x => x.id).ToArray()));

            program.Ui(() => Field<Button>(form, "removeButton").PerformClick());
            // Removal takes the tag out of the sidebar and the tag list, and the database row goes
            // too.
            Assert.False(program.Ui(() => Window.tagsTreeNode.Nodes.ContainsKey(id.ToString()) || Commns.Tags.Any(x => x.Item1.id == id)));
            Assert.Null(StoredTag(id));
            program.Ui(() => form.Close());
            program.Closed<MainWindow.TagsForm>();
        }

        [Fact]
        public void TagChainLinksItsTagsAndATagSwitchesToTheNextTagChosen()
        {
            AddChain("draft, review, done");
            // Each tag of a chain stores the next one as nexttagid; the last has none checked
            // here.
            long draft = TagId("draft"), review = TagId("review"), done = TagId("done");
            Assert.Equal(review, StoredTag(draft).nexttagid);
            Assert.Equal(done, StoredTag(review).nexttagid);

            // The draft tag is set to switch to the done tag instead.
            program.Ui(() => RightClick(Window.tagsTreeNode.Nodes[draft.ToString()]));
            var edit = program.Dialog<EditTags>(() => Window.editToolStripMenuItem.PerformClick());
            program.Ui(() =>
            {
                var next = Field<ComboBox>(edit, "nextTagComboBox");
                // The next tag is picked by its text in the combo box.
                next.SelectedIndex = next.Items.IndexOf("done");
                Ok(edit);
            });
            Until(() => StoredTag(draft).nexttagid == done);
            // The tag list in memory is updated as well as the database.
            Assert.Equal(done, program.Ui(() => Commns.Tags.Single(x => x.Item1.id == draft).Item1.nexttagid));

            // Where the bookmark tag is the only other tag, the dialog opens, and its ticked box
            // with no tag to choose stores no switch.
            var tags = program.Ui(() => Commns.Tags.ToList());
            // Only the first entry, the bookmark tag, and the done tag stay in the list; done's
            // node is set as the right-clicked one directly.
            try
            {
                program.Ui(() => { Commns.Tags.RemoveAll(x => x != tags[0] && x.Item1.id != done); Window.rightClickedTVNodePermanent = Window.FindTagNode(Commns.Tags[1]); });
                edit = program.Dialog<EditTags>(() => Window.editToolStripMenuItem.PerformClick());
                program.Ui(() => { Field<CheckBox>(edit, "nextTagCheckBox").Checked = true; Ok(edit); });
                program.Closed<EditTags>();
            }
            finally
            {
                // The saved entries are put back in their first order.
                program.Ui(() => { Commns.Tags.Clear(); Commns.Tags.AddRange(tags); });
            }
            // -1 is what is stored for no switch.
            Assert.Equal(-1, StoredTag(done).nexttagid);
        }

        [Fact]
        public void TagEditThatIsNotStoredLeavesTheDialogOpen()
        {
            AddChain("unstored");
            long id = TagId("unstored");
            // The tag's row is gone from the database.
            Database(db => { db.tags.DeleteObject(db.tags.First(t => t.id == id)); return 0; });
            // With the row gone, the edit of the tag cannot be stored.
            program.Ui(() => Window.rightClickedTVNodePermanent = Window.FindTagNode(Commns.Tags.Single(x => x.Item1.id == id)));
            var edit = program.Dialog<EditTags>(() => Window.editToolStripMenuItem.PerformClick());
            program.Ui(() => { Field<TextBox>(edit, "nameTextBox").Text = "stored"; Ok(edit); });
            // The dialog does not end with OK, and the sidebar keeps the old name.
            Assert.True(program.Ui(() => edit.DialogResult != DialogResult.OK && Window.tagsTreeNode.Nodes[id.ToString()].Text.StartsWith("unstored")));
            // The failure is shown as a notice with the error icon.
            program.WaitFor(() => program.Messages().Any(m => m.Icon == System.Drawing.SystemIcons.Error));
            program.Ui(() => edit.Close());
            program.Closed<EditTags>();
            // Removes the tag in memory as well, using the right-clicked node that is still set.
            program.Ui(() => Window.removeToolStripMenuItemTV.PerformClick());
        }

        [Fact]
        public void TagViewListsItsItemsAndAViewLeavesOutItsExcludedTags()
        {
            var folder = Folder("TagView", "a.txt", "b.txt");
            string a = Path.Combine(folder, "a.txt"), b = Path.Combine(folder, "b.txt");
            program.Show(folder);
            // Only a gets tag 3; the tag's node view lists a and not b.
            Tag(a, 3);
            program.ClickNode(program.Ui(() => Window.tagsTreeNode.Nodes["3"]));
            program.WaitFor(() => Listed().Contains(a) && !Listed().Contains(b));

            program.Show(folder);
            string snooze = StoredTag(3).title;
            // The folder view is edited to leave out tag 3, so only the untagged b.txt stays.
            CheckViewTag("excludedTagsButton", snooze);
            program.WaitFor(() => program.ListedNames().SequenceEqual(new[] { "b.txt" }));
        }

        /// <summary>Edits the folders of the current view: in the tags window of the button the tag is checked, and both windows are confirmed.</summary>
        void CheckViewTag(string button, string tag)
        {
            // The view's folder dialog opens the tag list of the given button; the tag is checked
            // by its text and both dialogs are confirmed.
            var form = program.Dialog<SelectFolders>(() => MenuClick(Window.itemsToolStripButton, e => e == Window.editFoldersInCurrentViewToolStripMenuItem));
            var tags = program.Dialog<SelectTags>(() => Field<Button>(form, button).PerformClick());
            program.Ui(() =>
            {
                Field<CheckedListBox>(tags, "tagsCheckedListbox").SetItemChecked(Field<CheckedListBox>(tags, "tagsCheckedListbox").Items.IndexOf(tag), true);
                Ok(tags);
            });
            program.Closed<SelectTags>();
            program.Ui(() => Ok(form));
        }

        void AddChain(string names)
        {
            // The chain entry comes from the tags node's menu, so that node is right-clicked
            // first.
            program.Ui(() => RightClick(Window.tagsTreeNode));
            var chain = program.Dialog<AddTagChain>(() => Window.addTagChainToolStripMenuItem.PerformClick());
            program.Ui(() => { Field<TextBox>(chain, "enterTagsTextBox").Text = names; Ok(chain); });
            // "draft, review, done" gives "done": the last tag is the one awaited.
            string last = names.Split(',').Last().Trim();
            // Waits until that tag is both in the list and in the sidebar, so callers can find its
            // node.
            program.WaitFor(() => Commns.Tags.Any(x => x.Item1.title == last) && Window.tagsTreeNode.Nodes.ContainsKey(Commns.Tags.Single(x => x.Item1.title == last).Item1.id.ToString()));
        }

        [Fact]
        public void TagOfAChainAddedAfterARemovedTagCanBeIncludedInAView()
        {
            AddChain("gone, stays");
            program.Ui(() => { RightClick(Window.tagsTreeNode.Nodes[TagId("gone").ToString()]); Window.removeToolStripMenuItemTV.PerformClick(); });
            // A chain added after a removal must still give a tag that a view can include.
            AddChain("kept");

            var tagged = Folder("KeptItems", "k.txt");
            var view = Folder("KeptView");
            program.Show(tagged);
            Tag(Path.Combine(tagged, "k.txt"), TagId("kept"));
            program.Show(view);
            // The empty view includes the tag, so it lists the file from the other folder.
            CheckViewTag("tagsButton", "kept");
            program.WaitFor(() => program.ListedNames().SequenceEqual(new[] { "k.txt" }));
        }

        [Fact]
        public void DueRemindersAreListedDismissedAndPostponedAndASnoozeEnds()
        {
            var folder = Folder("Reminders", "r1.txt", "r2.txt", "s.txt");
            string r1 = Path.Combine(folder, "r1.txt"), r2 = Path.Combine(folder, "r2.txt"), s = Path.Combine(folder, "s.txt");
            program.Show(folder);
            // Two items get tag 2 and one gets tag 3; all three get event rows made due.
            Tag(r1, 2);
            Tag(r2, 2);
            Tag(s, 3);
            Until(() => Links(folder).SequenceEqual(new[] { "r1.txt:2", "r2.txt:2", "s.txt:3" }));
            MakeDue(folder, 3);
            // What the window's minute timer runs.
            Window.CheckTagEvents();
            // The check gives reminder rows for the two tag 2 items and shows the reminder button.
            program.WaitFor(() => ReminderRows(folder) == 2 && Window.reminderToolStripButton.Available);
            // The tag 3 link is gone once its event has come due.
            Until(() => Links(folder).SequenceEqual(new[] { "r1.txt:2", "r2.txt:2" }));

            program.Ui(() => Window.reminderToolStripButton.PerformClick());
            Assert.True(program.Ui(() => Window.RemindersPanel.Visible));
            // Rows are found by the file name in their first cell.
            Action<string> chooseRow = name => program.Ui(() =>
            {
                var grid = Window.remindersDataGridView;
                grid.CurrentCell = grid.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells[0].Value == name).Cells[0];
            });
            chooseRow("r1.txt");
            program.Ui(() => Window.dismissButton.PerformClick());
            // Dismissing takes off r1's tag and its row.
            Until(() => Links(folder).SequenceEqual(new[] { "r2.txt:2" }));
            Assert.Equal(1, ReminderRows(folder));

            chooseRow("r2.txt");
            var change = program.Dialog<ChangeDateTime>(() => Window.postponeButton.PerformClick());
            var later = DateTime.Now.AddDays(2);
            // The picker is set two days on; once confirmed, the row leaves the due list.
            program.Ui(() => { Field<DateTimePicker>(change, "picker").Value = later; Ok(change); });
            program.WaitFor(() => ReminderRows(folder) == 0);
            // Compared in the "g" format, which has no seconds, so the stored time must match to
            // the minute.
            Assert.Equal(later.ToString("g"), Database(db => db.CriticalTimes.ToList().Single(c => c.DataItem.files.path == r2).eventtime.Value.ToString("g")));
        }

        [Fact]
        public void ReminderComesAfterItsFolderWasShownAgain()
        {
            var folder = Folder("ReminderKept", "k.txt");
            program.Show(folder);
            // The item is tagged, then another folder and this one are shown, which reads and
            // stores its tags again.
            Tag(Path.Combine(folder, "k.txt"), 2);
            Until(() => Links(folder).Length == 1);
            // Showing the items again reads and stores their tags again.
            program.Show(Folder("ReminderKeptElsewhere"));
            program.Show(folder);
            // Exactly one event row must remain after the tags are stored again, and it still
            // gives a reminder.
            MakeDue(folder, 1);
            Window.CheckTagEvents();
            program.WaitFor(() => ReminderRows(folder) == 1);
        }
    }
}
