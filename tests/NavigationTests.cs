/*
 * Drives the one running program window that the Program collection shares, so each test builds
 * its own folders under the test home, navigates, and then waits for the view before it asserts.
 * Every touch of a control goes through program.Ui, which runs it on the window's thread, and
 * every check after a navigation is a WaitFor on ListedNames, CurrentCollection or focus, because
 * the program fills the view after the call returns. State carries from test to test in that
 * window, so tests undo toggles and remove the tabs they add where they can. Go, ClickNode and Key
 * feed input the way the window would get it, and Current reads where the view now is.
 */
using System;
using System.IO;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using App;
using CyteNo;
using Xunit;
using static CyteNo.Tests.ProgramFixture;

namespace CyteNo.Tests
{
    /// <summary>
    /// Navigation: the location bar, the filter text, the sidebar, back and forward, tabs, the
    /// built-in views, refresh and the window's keys.
    /// </summary>
    [Collection("Program")]
    public sealed class NavigationTests
    {
        /// <summary>
        /// The same fixture instance serves every class in the Program collection, so the program
        /// is started only once for all of them.
        /// </summary>
        readonly ProgramFixture program;

        public NavigationTests(ProgramFixture program)
        {
            this.program = program;
        }

        /// <summary>
        /// This is read anew on each use, as the fixture's Window property returns Commns.MW.
        /// </summary>
        MainWindow Window { get { return program.Window; } }

        /// <summary>A new folder under the test home with the given files in it (named apart from other tests' folders).</summary>
        static string Folder(string name, params string[] files)
        {
            // The Nav prefix keeps these folders apart from those of other classes in the same
            // home: Folder("Refresh", "a.txt") makes Home/NavRefresh holding a.txt, and the file's
            // text is its own name.
            return ProgramFixture.Folder("Nav" + name, files);
        }

        /// <summary>Clicks the sidebar node.</summary>
        void ClickNode(Func<TreeNode> node, bool right = false)
        {
            // The node is passed as a function so that it is looked up on the window's thread,
            // after the earlier steps have added it. The click goes as mouse messages to the point
            // that NodePoint finds, and afterwards the sidebar is scrolled back to its first node.
            program.Ui(() =>
            {
                Click(Window.tvFolders, NodePoint(node()), right);
                Window.tvFolders.TopNode = Window.tvFolders.Nodes[0];
            });
        }

        /// <summary>A key pressed in the window, as its key preview gets it.</summary>
        void Key(Keys key)
        {
            // Press raises OnKeyDown on the window itself, so it reaches the window's own key
            // handling and not that of a focused child.
            program.Ui(() => Press(Window, key));
        }

        /// <summary>Types the text into the location bar and presses Enter (J1).</summary>
        void Go(string text)
        {
            // The location bar takes focus first, so it is the focused control when the text is
            // set and Enter arrives in its inner TextBox.
            program.Ui(() =>
            {
                Window.locationBarToolStrip.Focus();
                Window.locationBarToolStrip.Text = text;
                Press(Window.locationBarToolStrip.TextBox, Keys.Enter);
            });
        }

        /// <summary>
        /// For a collection of exactly one folder this is that folder's directory, which can be
        /// compared with a path from Folder. For any other collection it is the collection's name.
        /// </summary>
        string Current { get { return program.Ui(() => Window.CurrentCollection.Collection.Count == 1 ? Window.CurrentCollection.Collection[0].Directory : Window.CurrentCollection.Name); } }

        [Fact]
        public void LocationBarOpensTheTypedFolder()
        {
            var folder = Folder("LocationBar", "a.txt", "b.txt");
            Go(folder);
            program.WaitFor(() => program.ListedNames().SequenceEqual(new[] { "a.txt", "b.txt" }));
            Assert.Equal(folder, Current);
            // Text that is no path opens the first item it filters.
            Folder(Path.Combine("LocationBar", "Inner"));
            Go(ProgramFixture.Home);
            program.WaitFor(() => program.ListedNames().Contains("NavLocationBar"));
            // The lowercase text still leaves NavLocationBar as the only match, so the filter does
            // not depend on letter case.
            program.Ui(() => Window.locationBarToolStrip.TextBox.Text = "navlocationb");
            program.WaitFor(() => program.ListedNames().SequenceEqual(new[] { "NavLocationBar" }));
            program.Ui(() => Press(Window.locationBarToolStrip.TextBox, Keys.Enter));
            program.WaitFor(() => program.ListedNames().SequenceEqual(new[] { "Inner", "a.txt", "b.txt" }));
            Assert.Equal(folder, Current);
            // A path that leads nowhere leaves the view and warns.
            Go(Path.Combine(folder, "missing"));
            // There is no wait here: a path that does not exist must leave the view where it
            // already is.
            Assert.Equal(folder, Current);
            Assert.Contains(UiStrings.ItemNotExist, program.Ui(() => program.Messages().Select(n => n.Text).ToList()));
        }

        [Fact]
        public void TypedTextFiltersTheListAndClearingShowsAllAgain()
        {
            Go(Folder("Filter", "report.txt", "notes.txt", "reply.doc"));
            program.WaitFor(() => program.ListedNames().Length == 3);
            // A key typed in the list starts the text in the location bar.
            program.Ui(() => Commns.ItemsC.Rendered[0].Focus());
            program.WaitFor(() => Commns.ItemsC.Rendered[0].Focused);
            // Typing r keeps reply.doc and report.txt and drops notes.txt, which has no r in its
            // name.
            program.Ui(() => Call(Window, "OnKeyPress", new KeyPressEventArgs('r')));
            program.WaitFor(() => program.ListedNames().SequenceEqual(new[] { "reply.doc", "report.txt" }));
            Assert.True(program.Ui(() => Window.locationBarToolStrip.Focused));
            // Both words must match: reply.doc has rep but no txt, so report.txt is the only name
            // left.
            program.Ui(() => Window.locationBarToolStrip.TextBox.Text = "rep txt");
            program.WaitFor(() => program.ListedNames().SequenceEqual(new[] { "report.txt" }));
            program.Ui(() => Window.clearButton.PerformClick());
            program.WaitFor(() => program.ListedNames().Length == 3);
        }

        [Fact]
        public void SidebarNodesOpenTheirCollections()
        {
            var folder = Folder("Sidebar");
            Go(Folder(Path.Combine("Sidebar", "Inner"), "a.txt"));
            program.WaitFor(() => program.ListedNames().SequenceEqual(new[] { "a.txt" }));
            // The path of the folder stands under its drive in the sidebar.
            ClickNode(() => Window.disksTreeNode.Nodes["/"].Nodes.Cast<HistoryTreeNode>().Single(n => n.Text == "NavSidebar"));
            program.WaitFor(() => program.ListedNames().SequenceEqual(new[] { "Inner" }));
            Assert.Equal(folder, Current);
            ClickNode(() => Window.archiveTreeNode);
            program.WaitFor(() => Window.CurrentCollection == Window.Archive);
            // After the click, the archive node must also be the tree's selected node.
            Assert.Same(program.Ui(() => Window.archiveTreeNode), program.Ui(() => Window.tvFolders.SelectedNode));
            // A node moved to with the keys opens once the keys rest, or at once on Return.
            foreach (var enter in new[] { false, true })
            {
                // The first pass moves to bookmarks and waits for the keys to rest. The second
                // pass moves to the archive and presses Return.
                var node = enter ? Window.archiveTreeNode : Window.bookmarksTreeNode;
                program.Ui(() =>
                {
                    // Setting this private field marks the move as keyboard navigation. The
                    // after-select handler is then called with ByKeyboard, as the tree would call
                    // it.
                    typeof(MainWindow).GetField("tvFoldersKeyboardNavigation", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(Window, true);
                    Window.tvFolders.SelectedNode = node;
                    Call(Window, "OnFoldersAfterSelect", Window.tvFolders, new TreeViewEventArgs(node, TreeViewAction.ByKeyboard));
                    if (enter) Press(Window.tvFolders, Keys.Return);
                });
                program.WaitFor(() => Window.CurrentCollection == node.Collection);
            }
            // Auto collapse turned on while no node is selected folds the drives.
            program.Ui(() =>
            {
                Window.tvFolders.SelectedNode = null;
                Window.autoCollapseToolStripMenuItem.PerformClick();
            });
            Assert.False(program.Ui(() => Window.disksTreeNode.IsExpanded));
            // A second click undoes the toggle, so later tests in the same window start with the
            // setting as before.
            program.Ui(() => Window.autoCollapseToolStripMenuItem.PerformClick());
        }

        [Fact]
        public void BackAndForwardReturnToThePlacesBefore()
        {
            var parent = Folder("BackForward", "top.txt");
            Go(parent);
            program.WaitFor(() => program.ListedNames().SequenceEqual(new[] { "top.txt" }));
            // The child is opened by typing its path, which puts it in a tab of its own, as the
            // comment below relies on.
            Go(Folder(Path.Combine("BackForward", "Child"), "inner.txt"));
            program.WaitFor(() => program.ListedNames().SequenceEqual(new[] { "inner.txt" }));
            // The child opened in a tab of its own: back and forward go from tab to tab.
            program.Ui(() => Window.tsBack.PerformClick());
            program.WaitFor(() => program.ListedNames().SequenceEqual(new[] { "Child", "top.txt" }));
            Assert.Equal(parent, Current);
            program.Ui(() => Window.tsForward.PerformClick());
            program.WaitFor(() => program.ListedNames().SequenceEqual(new[] { "inner.txt" }));
            // A folder opened from the bookmarks stays in their tab: back goes back in it, and the
            // history menu lists the place left, to go forward to again.
            ClickNode(() => Window.bookmarksTreeNode);
            program.WaitFor(() => Window.CurrentCollection == Window.bookmarksCollection);
            Go(parent);
            program.WaitFor(() => program.ListedNames().SequenceEqual(new[] { "Child", "top.txt" }));
            program.Ui(() => Window.tsBack.PerformClick());
            program.WaitFor(() => Window.CurrentCollection == Window.bookmarksCollection);
            // The entry is chosen by a Tag that equals the boxed double 0.1. Clicking it goes
            // forward to the parent folder again, as the wait after it shows.
            program.Ui(() => Window.historyContextMenuStrip.Items.Cast<ToolStripItem>().First(i => 0.1.Equals(i.Tag)).PerformClick());
            program.WaitFor(() => program.ListedNames().SequenceEqual(new[] { "Child", "top.txt" }));
            // Back again, with the tab left out of the recently used tabs (as a Ctrl+selection
            // leaves it): the places it went back from stand in for it, and back goes to the tab before.
            program.Ui(() => Window.tsBack.PerformClick());
            program.WaitFor(() => Window.CurrentCollection == Window.bookmarksCollection);
            var tab = program.Ui(() => Window.SelectedTab);
            // The tab is taken out of the most recently used list before Back is pressed, so Back
            // has to fall back to another tab.
            program.Ui(() => { Window.TabsMRU.Remove(tab); Window.tsBack.PerformClick(); });
            program.WaitFor(() => Window.SelectedTab != tab && Window.CurrentCollection != Window.bookmarksCollection);
            // The tab left behind is removed so that later tests do not meet it.
            program.Ui(() => Window.RemoveTab(tab));
            // A tab used before this one that shows nothing yet is not offered in the history menu.
            program.Ui(() =>
            {
                // An empty TabDescriptor is put into the linked list right after the selected
                // tab's node. The finally block takes it out again even if
                // UpdateBackForwardButtons throws.
                var empty = Window.TabsMRU.AddAfter(Window.TabsMRU.Find(Window.SelectedTab), new TabDescriptor());
                try { Window.UpdateBackForwardButtons(); }
                finally { Window.TabsMRU.Remove(empty); }
            });
            // The menu must hold no separator, which the test takes to mean that no entry was
            // offered for the empty tab.
            Assert.Empty(program.Ui(() => Window.historyContextMenuStrip.Items.OfType<ToolStripSeparator>().ToList()));
        }

        [Fact]
        public void BackAndForwardKeysDoNothingWithNowhereToGo()
        {
            var folder = Folder("Nowhere", "a.txt");
            Go(folder);
            program.WaitFor(() => program.ListedNames().SequenceEqual(new[] { "a.txt" }));
            // The other tabs closed: this one, with one place, is all there is, and back would go
            // back inside it, as on a first start.
            program.Ui(() =>
            {
                // Closing every tab but the selected one leaves one tab with one place in it. The
                // buttons are then updated to match.
                Window.Tabs.Where(t => t != Window.SelectedTab).ToList().ForEach(Window.RemoveTab);
                Window.UpdateBackForwardButtons();
                // Clearing the private backToTab field stops Back from going to another tab.
                typeof(MainWindow).GetField("backToTab", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(Window, false);
            });
            Assert.False(program.Ui(() => Window.tsBack.Enabled || Window.tsForward.Enabled));
            program.Ui(() =>
            {
                // Backspace is pressed with a tile focused, and Alt+Left and Alt+Right go through
                // ProcessCmdKey with an empty Message. None of them may change the folder or its
                // listing.
                Commns.ItemsC.Rendered[0].Focus();
                Press(Window, Keys.Back);
                Window.locationBarToolStrip.Focus();
                Call(Window, "ProcessCmdKey", new Message(), Keys.Left | Keys.Alt);
                Call(Window, "ProcessCmdKey", new Message(), Keys.Right | Keys.Alt);
            });
            Assert.Equal(folder, Current);
            Assert.Equal(new[] { "a.txt" }, program.ListedNames());
        }

        [Fact]
        public void FoldersOpenInTabsThatSwitchAndClose()
        {
            var first = Folder("TabOne", "one.txt");
            Go(first);
            program.WaitFor(() => program.ListedNames().SequenceEqual(new[] { "one.txt" }));
            var tab = program.Ui(() => Window.SelectedTab);
            var second = Folder("TabTwo", "two.txt");
            Go(second);
            program.WaitFor(() => program.ListedNames().SequenceEqual(new[] { "two.txt" }));
            // Going to a second folder opened it in a new tab, so the selected tab is no longer
            // the first one.
            Assert.NotSame(tab, program.Ui(() => Window.SelectedTab));
            ClickNode(() => tab.TreeNode);
            program.WaitFor(() => program.ListedNames().SequenceEqual(new[] { "one.txt" }));
            Assert.Same(tab, program.Ui(() => Window.SelectedTab));
            // A right click on the tab's node opens the sidebar's context menu. The wait holds
            // until both the menu and its remove entry are visible.
            ClickNode(() => tab.TreeNode, true);
            program.WaitFor(() => Window.cmsTvFolder.Visible && Window.removeToolStripMenuItemTV.Visible);
            program.Ui(() => Window.removeToolStripMenuItemTV.PerformClick());
            program.WaitFor(() => program.ListedNames().SequenceEqual(new[] { "two.txt" }));
            Assert.False(program.Ui(() => Window.Tabs.Contains(tab) || Window.tabbedHistoryTreeNode.Nodes.Contains(tab.TreeNode)));
            // The tabs kept for the next start follow.
            var kept = program.Ui(() => CyteNo.Properties.Settings.Default.LastTabs.Select(t => t.CurrentHistory.DefaultPath).ToList());
            Assert.Contains(second, kept);
            Assert.DoesNotContain(first, kept);
        }

        [Fact]
        public void TabsLeftWithTheSameHistoryWhenAFolderIsGoneAreKeptOnce()
        {
            var folder = Folder("Kept", "k.txt");
            var inner = Folder(Path.Combine("Kept", "Gone"));
            // A tab that went on from the folder into its subfolder, and before it a tab of the folder alone.
            var further = new TabDescriptor(new MainWindow.CollectionDescriptor(folder));
            further.ApplyCurrentCollection(new MainWindow.CollectionDescriptor(inner));
            var same = new TabDescriptor(new MainWindow.CollectionDescriptor(folder));
            // Both tabs are inserted at index 0, so the same tab comes before the further tab.
            program.Ui(() => { Window.AddTab(0, further); Window.AddTab(0, same); });
            // Deleting Gone leaves the further tab with the same history as the other, and after
            // the cleanup only one of the two may remain.
            Directory.Delete(inner);
            program.Ui(() => Window.CleanInvalidHistory());
            Assert.Single(program.Ui(() => Window.Tabs.Where(t => t == further || t == same).ToList()));
            // The further tab is removed if it is the one still there.
            program.Ui(() => Window.Tabs.Where(t => t == further).ToList().ForEach(Window.RemoveTab));
        }

        [Fact]
        public void IdleTabsAreGroupedUnderOldAndThenClosed()
        {
            // Each of the eight folders is opened by typing its path, so each opens its own tab,
            // and that tab is recorded.
            var tabs = Enumerable.Range(0, 8).Select(i =>
            {
                Go(Folder("Idle" + i, i + ".txt"));
                program.WaitFor(() => program.ListedNames().SequenceEqual(new[] { i + ".txt" }));
                return program.Ui(() => Window.SelectedTab);
            }).ToList();
            program.Ui(() =>
            {
                // Tab 0 has been idle for a day and tab 1 for forty minutes; the other six were
                // just used.
                tabs[0].LastAccess = DateTime.Now.AddDays(-1);
                tabs[1].LastAccess = DateTime.Now.AddMinutes(-40);
                // The timer's OnTick is called directly so the grouping runs now instead of on the
                // timer's interval.
                Call(Window.tabsGroupingTimer, "OnTick", EventArgs.Empty);
            });
            Assert.True(program.Ui(() => tabs[1].isGrouped && Window.OldHistoryTreeNode.Nodes.Contains(tabs[1].TreeNode) && Window.tabbedHistoryTreeNode.Nodes.Contains(Window.OldHistoryTreeNode)));
            // Tab 0, idle for a day, is closed, and tabs 2 to 7 stay ungrouped.
            Assert.False(program.Ui(() => Window.Tabs.Contains(tabs[0]) || tabs.Skip(2).Any(t => t.isGrouped)));
            // Tabs 1 to 6 are removed, which leaves tab 7, the current one.
            program.Ui(() => tabs.Skip(1).Take(6).ToList().ForEach(Window.RemoveTab));
        }

        [Fact]
        public void BuiltInViewsListTheArchiveAndDesk()
        {
            var archive = program.Ui(() => Window.Archive.DefaultPath);
            // Ctrl+Shift+A opens the archive view.
            Key(Keys.A | Keys.Control | Keys.Shift);
            program.WaitFor(() => Window.CurrentCollection == Window.Archive);
            // The archive folder's entries are sorted in the same ordinal order that ListedNames
            // uses, so the two sequences can be compared as they stand.
            Assert.Equal(Directory.EnumerateFileSystemEntries(archive).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal), program.ListedNames());
            Key(Keys.BrowserHome);
            // BrowserHome opens the Desk, which the fixture points at its Work folder of Reports,
            // notes.txt and plan.csv.
            program.WaitFor(() => program.ListedNames().SequenceEqual(new[] { "Reports", "notes.txt", "plan.csv" }));
        }

        [Fact]
        public void RefreshReadsTheFolderAgainAndClearsTheSelection()
        {
            var folder = Folder("Refresh", "a.txt");
            Go(folder);
            program.WaitFor(() => program.ListedNames().SequenceEqual(new[] { "a.txt" }));
            program.Ui(() => Commns.ItemsC.ActiveItems[0].Selected = true);
            // b.txt is written behind the program's back, so only a fresh read of the folder can
            // list it.
            File.WriteAllText(Path.Combine(folder, "b.txt"), "");
            Key(Keys.F5);
            program.WaitFor(() => program.ListedNames().SequenceEqual(new[] { "a.txt", "b.txt" }));
            // After F5 lists b.txt, the selection made before the refresh must be empty.
            Assert.Empty(program.Ui(() => Commns.ItemsC.Selected.ToList()));
        }

        [Fact]
        public void TabMovesTheFocusBetweenItemsAndSidebar()
        {
            Go(Folder("Focus", "a.txt"));
            program.WaitFor(() => program.ListedNames().SequenceEqual(new[] { "a.txt" }));
            program.Ui(() => Commns.ItemsC.Rendered[0].Focus());
            program.WaitFor(() => Commns.ItemsC.Rendered[0].Focused);
            // ProcessCmdKey returning true shows that the window handled Tab itself.
            Assert.True(program.Ui(() => (bool)Call(Window, "ProcessCmdKey", new Message(), Keys.Tab)));
            program.WaitFor(() => Window.tvFolders.Focused);
            program.Ui(() => Call(Window, "ProcessCmdKey", new Message(), Keys.Tab | Keys.Shift));
            // Shift+Tab brings the focus back from the sidebar to the first tile.
            program.WaitFor(() => Commns.ItemsC.Rendered[0].Focused);
        }
    }
}
