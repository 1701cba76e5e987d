using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using App;
using CyteNo;
using Xunit;
using static CyteNo.Tests.ProgramFixture;

namespace CyteNo.Tests
{
    /// <summary>
    /// The view and the window: sorting, the filter panel, selection, the item tiles, notices,
    /// toolbars, options, drives, closing and the About box.
    /// </summary>
    [Collection("Program")]
    public sealed class ViewTests : IDisposable
    {
        readonly ProgramFixture program;

        public ViewTests(ProgramFixture program)
        {
            this.program = program;
        }

        MainWindow Window { get { return program.Window; } }

        /// <summary>Each test leaves the window on the Desk, where the program starts.</summary>
        public void Dispose()
        {
            program.Ui(() => Window.NewCurrentCollection(Window.Desk, false, false, false));
        }

        /// <summary>The control of the form with the text, at any depth.</summary>
        static T Find<T>(Control parent, string text) where T : Control
        {
            foreach (Control control in parent.Controls)
            {
                if (control is T && control.Text == text) return (T)control;
                var inner = Find<T>(control, text);
                if (inner != null) return inner;
            }
            return null;
        }

        /// <summary>A left click on the notice box at the point: the mouse moved there, pressed and let go.</summary>
        void ClickNotices(int x, int y)
        {
            program.Ui(() =>
            {
                var at = new MouseEventArgs(MouseButtons.Left, 1, x, y, 0);
                Call(Window.notifyBox, "OnMouseMove", at);
                Call(Window.notifyBox, "OnMouseDown", at);
                Call(Window.notifyBox, "OnMouseUp", at);
            });
        }

        string[] Order()
        {
            return program.Ui(() => { lock (Commns.ItemsC.AllItemsLock) return Commns.ItemsC.ActiveItems.Select(i => i.File.Name).ToArray(); });
        }

        [Fact]
        public void SortMenuOrdersTheItemsAndMarksDateSections()
        {
            var folder = Folder("Sort", "a.txt", "b.txt", "c.txt");
            Directory.CreateDirectory(Path.Combine(folder, "d"));
            File.WriteAllText(Path.Combine(folder, "a.txt"), new string('x', 300));
            File.WriteAllText(Path.Combine(folder, "c.txt"), new string('x', 50));
            File.SetLastWriteTime(Path.Combine(folder, "a.txt"), DateTime.Now.AddDays(-400));
            File.SetLastWriteTime(Path.Combine(folder, "c.txt"), DateTime.Now.AddDays(-1));
            Directory.SetLastWriteTime(Path.Combine(folder, "d"), DateTime.Now.AddDays(-40));
            program.Open(folder, "a.txt", "b.txt", "c.txt", "d");
            program.Ui(() => Window.dateModifiedToolStripMenuItem.PerformClick());
            program.WaitFor(() => Order().SequenceEqual(new[] { "b.txt", "c.txt", "d", "a.txt" }));
            // Date headers: the newest item starts Today, the one of 400 days ago a section of last year or older.
            program.WaitFor(() => Commns.ItemsC.ActiveItems[0].BeginningOfSection == DateRange.Today && Commns.ItemsC.ActiveItems[3].BeginningOfSection >= DateRange.LastYear);
            program.Ui(() => Window.sizeToolStripMenuItem.PerformClick());
            program.WaitFor(() => Order().SequenceEqual(new[] { "a.txt", "c.txt", "b.txt", "d" }));
            program.Ui(() => Window.nameToolStripMenuItem.PerformClick());
            program.WaitFor(() => Order().SequenceEqual(new[] { "d", "a.txt", "b.txt", "c.txt" }));
            // Smart sort of the folder's files alone, listed from the oldest to the newest, all
            // changed in the last days: by date modified, the newest first.
            var files = new DirectoryInfo(folder).EnumerateFiles().ToList();
            for (int i = 0; i < files.Count; i++)
                files[i].LastWriteTime = DateTime.Now.AddDays(i - files.Count);
            program.Ui(() => Window.NewCurrentCollection(new MainWindow.CollectionDescriptor(new List<MainWindow.DirInfo> { new MainWindow.DirInfo(folder, false) }, folder, "Sort"), false));
            program.WaitFor(() => Order().SequenceEqual(files.Select(f => f.Name).Reverse()) && Commns.ItemsC.SortType == SortTypes.DateModified);
        }

        [Fact]
        public void FilterPanelShowsOneTypeOrExtensionAndHiddenFiles()
        {
            var folder = Folder("Filter", "a.txt", "b.png", "c.zip", ".h.txt");
            Directory.CreateDirectory(Path.Combine(folder, "d"));
            program.Open(folder, "a.txt", "b.png", "c.zip", "d");
            program.Ui(() => Window.filterToolStripButton.PerformClick());
            program.WaitFor(() => Window.FilterPanel.Visible && Window.fileTypesListBox.Items.Contains(UiStrings.Images));
            program.Ui(() => Window.fileTypesListBox.SelectedItem = UiStrings.Images);
            program.WaitFor(() => program.ListedNames().SequenceEqual(new[] { "b.png" }));
            // A file of a new type joins the list meanwhile, and Images stays the chosen entry.
            File.WriteAllText(Path.Combine(folder, "e.mp3"), "");
            program.WaitFor(() => Window.fileTypesListBox.Items.Contains(UiStrings.Music));
            Assert.Equal(UiStrings.Images, program.Ui(() => Window.fileTypesListBox.SelectedItem));
            File.Delete(Path.Combine(folder, "e.mp3"));
            program.Ui(() => Window.fileTypesListBox.SelectedIndex = 0);
            program.WaitFor(() => program.ListedNames().Length == 4);
            // The extensions of all types are listed in the menu of the file-types button.
            program.WaitFor(() => Window.fileTypeContextMenuStrip.Items.Count == 3);
            program.Ui(() => Window.fileTypesButton.PerformClick());
            program.WaitFor(() => Window.fileTypeContextMenuStrip.Visible);
            program.Ui(() => Window.fileTypeContextMenuStrip.Items.Cast<ToolStripItem>().First(i => (string)i.Tag == ".ZIP").PerformClick());
            program.WaitFor(() => program.ListedNames().SequenceEqual(new[] { "c.zip" }));
            program.Ui(() => Window.fileTypeContextMenuStrip.Items.Cast<ToolStripItem>().First(i => (string)i.Tag == ".ZIP").PerformClick());
            program.WaitFor(() => program.ListedNames().Length == 4);
            // Selecting all while the hidden file is left out gives a notice whose button clears the filters.
            program.Ui(() => { Window.notifyBox.ClearMessages(); Window.statusText.PerformClick(); });
            ClickNotices(30, 30);
            program.Ui(() => Find<Button>(Window.notifyBox, UiStrings.ClearAllFilters).PerformClick());
            program.WaitFor(() => program.ListedNames().Contains(".h.txt") && Window.showHiddenFilesCheckBox.Checked);
            program.Ui(() => Window.showHiddenFilesCheckBox.Checked = false);
            program.WaitFor(() => !program.ListedNames().Contains(".h.txt"));
            program.Ui(() => Window.filterPanelCloseButton.PerformClick());
            Assert.False(program.Ui(() => Window.FilterPanel.Visible));
        }

        [Fact]
        public void SelectionSetsTheStatusTextAndTheCommandButtons()
        {
            var folder = Folder("Select", "a.txt", "b.txt");
            Directory.CreateDirectory(Path.Combine(folder, "c"));
            program.Open(folder, "a.txt", "b.txt", "c");
            program.Ui(() => Call(Tile("a.txt"), "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 200, 10, 0)));
            program.WaitFor(() => Window.statusText.Text.EndsWith("1 " + UiStrings.Item + " " + UiStrings.Selected) && Window.DeleteButton.Enabled && Window.editAsNewItemButton.Enabled);
            program.Ui(() => Window.statusText.PerformClick());
            program.WaitFor(() => Window.statusText.Text.EndsWith("3 " + UiStrings.Items + " " + UiStrings.Selected) && Window.statusText.Checked);
            program.Ui(() => { Window.itemsToolStripButton.ShowDropDown(); Window.selectAllToolStripMenuItem.PerformClick(); });
            program.WaitFor(() => Window.statusText.Text == "3 " + UiStrings.Items && !Window.DeleteButton.Enabled && !Window.copyButton.Enabled);

            // A shift-click on the item of the last tile, the partly shown one, selects the range up to it.
            var names = Enumerable.Range(10, 12).Select(i => "r" + i + ".txt").ToArray();
            program.Open(Folder("SelectRange", names), names);
            program.WaitFor(() => Commns.ItemsC.Rendered.Last().Descriptor != null);
            program.Ui(() => Call(Commns.ItemsC.Rendered[0], "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 200, 10, 0)));
            program.Ui(() => Handlers.SelectRange(Commns.ItemsC.Rendered.Last().Descriptor));
            program.WaitFor(() => Commns.ItemsC.Selected.Count == Commns.ItemsC.Rendered.Count);
        }

        [Fact]
        public void TilesShowPreviewsAndFollowTheScrollBar()
        {
            var names = Enumerable.Range(10, 80).Select(i => "f" + i + ".txt").ToArray();
            var folder = Folder("Tiles", names);
            Directory.CreateDirectory(Path.Combine(folder, "a", "inner"));
            File.WriteAllText(Path.Combine(folder, "f10.txt"), "first line\r\nsecond");
            using (var image = new System.Drawing.Bitmap(40, 30)) image.Save(Path.Combine(folder, "b.png"), System.Drawing.Imaging.ImageFormat.Png);
            program.Open(folder, names.Concat(new[] { "a", "b.png" }).ToArray());
            // The update loop loads the previews of the tiles: a text file's first lines, an image's size, a folder's items.
            program.WaitFor(() => "first line\r\nsecond".Equals(Tile("f10.txt")?.Descriptor.Preview));
            program.WaitFor(() => "40 x 30\r\n".Equals(Tile("b.png")?.Descriptor.Preview));
            program.WaitFor(() => (Tile("a")?.Descriptor.Preview as System.Collections.Generic.List<ItemListView.FileSortKey>)?.Count == 1);
            // The pool's tiles take the items from the scroll bar's position, one step down, one up, or a jump.
            foreach (var position in new[] { 10, 11, 10 })
                program.WaitFor(() =>
                {
                    if (Window.ItemsScrollBar.Value != position) Window.ItemsScrollBar.Value = position;
                    return Commns.ItemsC.Rendered[0].Descriptor == Commns.ItemsC.ActiveItems[position] && Commns.ItemsC.Rendered[1].Descriptor == Commns.ItemsC.ActiveItems[position + 1];
                });
            // The tiles are highlighted while the item panel has the focus.
            program.Ui(() => Window.locationBarToolStrip.Focus());
            program.WaitFor(() => Commns.ItemsC.Rendered.All(t => t.BackColor == System.Drawing.SystemColors.Control));
            program.Ui(() => Commns.ItemsC.Rendered[0].Focus());
            program.WaitFor(() => Commns.ItemsC.Rendered.All(t => t.BackColor == Commns.MouseOverColor));
        }

        [Fact]
        public void ItemsStayAtHandWhileTheUpdateLoopWorksOutOfSight()
        {
            // Far more items than tiles: the update loop goes on to the items out of sight, and
            // waits the longer the further they are.
            var names = Enumerable.Range(0, 600).Select(i => "g" + i + ".txt").ToArray();
            program.Open(Folder("OutOfSight", names), names);
            System.Threading.Thread.Sleep(2000);
            var waited = new System.Diagnostics.Stopwatch();
            for (int i = 0; i < 10; i++, System.Threading.Thread.Sleep(100))
                program.Ui(() => { waited.Start(); lock (Commns.ItemsC.AllItemsLock) waited.Stop(); });
            Assert.True(waited.ElapsedMilliseconds < 500, "the items were held for " + waited.ElapsedMilliseconds + " ms");
        }

        [Fact]
        public void NoticesOfferTheirButtonRunOutAndMinimise()
        {
            var box = Window.notifyBox;
            bool clicked = false;
            var notice = program.Ui(() => new NotificationItem { Text = "a", ButtonText = "b", ButtonDelegate = () => clicked = true });
            program.Ui(() =>
            {
                box.ClearMessages();
                CyteNo.Properties.Settings.Default.MinimizeNotifications = true;
                Window.SetMinimizeNotifications();
                box.AddMessage(notice);
            });
            Assert.True(program.Ui(() => box.Visible && box.Minimized && !box.Controls.Contains(notice.Button)));
            // A click on the small box shows it large, with its notices and their buttons.
            ClickNotices(30, 30);
            Assert.True(program.Ui(() => box.Visible && !box.Minimized && box.Controls.Contains(notice.Button)));
            program.Ui(() => notice.Button.PerformClick());
            Assert.True(clicked);
            Assert.True(program.Ui(() => !box.Visible && box.Minimized));
            // A notice goes when its time is out.
            notice = program.Ui(() => new NotificationItem { Text = "c" });
            program.Ui(() => { notice.Timer.Interval = 200; box.AddMessage(notice); });
            program.WaitFor(() => !box.Visible && notice.isDisposed);
            // The close button clears all notices.
            program.Ui(() => { box.AddMessage(new NotificationItem { Text = "d" }); box.AddMessage(new NotificationItem { Text = "e" }); });
            ClickNotices(program.Ui(() => box.Width) - 8, 8);
            Assert.False(program.Ui(() => box.Visible));
            program.Ui(() => CyteNo.Properties.Settings.Default.MinimizeNotifications = false);

            // The close button is drawn where a click finds it, also after a change of width alone.
            var close = typeof(CyteNo.UserControls.NotificationBox).GetField("closeButtonRectangle", BindingFlags.NonPublic | BindingFlags.Instance);
            var drawn = new List<object>();
            PaintEventHandler paint = (sender, e) => drawn.Add(close.GetValue(box));
            var hit = program.Ui(() =>
            {
                Window.SetMinimizeNotifications();
                box.AddMessage(new NotificationItem { Text = "f" });
                box.Paint += paint;
                box.Width -= 20;
                box.Paint -= paint;
                var now = close.GetValue(box);
                box.Width += 20;
                box.ClearMessages();
                return now;
            });
            Assert.NotEmpty(drawn);
            Assert.All(drawn, at => Assert.Equal(hit, at));
        }

        [Fact]
        public void ToolbarsToggleAndTheSplitterIsKept()
        {
            var settings = CyteNo.Properties.Settings.Default;
            program.Ui(() => Window.commandsBarToolStripMenuItem.PerformClick());
            Assert.True(program.Ui(() => !Window.commandsToolbar.Visible && !settings.ContextToolbarVisible && !Window.commandsBarToolStripMenuItem1.Checked
                && Window.filterToolStripButton.Owner == Window.mainToolbar && Window.reminderToolStripButton.Owner == Window.mainToolbar));
            program.Ui(() => Window.commandsBarToolStripMenuItem1.PerformClick());
            Assert.True(program.Ui(() => Window.commandsToolbar.Visible && settings.ContextToolbarVisible && Window.commandsBarToolStripMenuItem.Checked
                && Window.filterToolStripButton.Owner == Window.commandsToolbar && Window.commandsToolbar.Items[Window.commandsToolbar.Items.Count - 1] == Window.statusText));
            bool launchBar = program.Ui(() => Window.launchBar.Visible);
            program.Ui(() => Window.launchBarToolStipMenuItem.PerformClick());
            Assert.True(program.Ui(() => Window.launchBar.Visible == !launchBar && settings.LaunchBarVisible == !launchBar && Window.launchBarToolStipMenuItem1.Checked == !launchBar));
            program.Ui(() => Window.launchBarToolStipMenuItem.PerformClick());
            Assert.Equal(launchBar, program.Ui(() => Window.launchBar.Visible));
            program.Ui(() => Window.mainContainer.SplitterDistance += 20);
            Assert.Equal(program.Ui(() => (int)(Window.mainContainer.SplitterDistance / Commns.DpiXratio)), settings.SplitterPosition);
        }

        [Fact]
        public void OptionsAreTakenOverAndSaved()
        {
            var settings = CyteNo.Properties.Settings.Default;
            var options = program.Dialog<Options>(Window.optionsToolStripMenuItem.PerformClick);
            program.Ui(() =>
            {
                Find<CheckBox>(options, UiStrings.DeleteZipOnExtract).Checked = true;
                Find<CheckBox>(options, UiStrings.AlwaysMinimizeNotifications).Checked = true;
                Ok(options);
            });
            program.Closed<Options>();
            Assert.True(program.Ui(() => settings.DeleteOnExtract && settings.MinimizeNotifications && Window.notifyBox.Minimized && Window.extractButton.Text == UiStrings.ExtractAndDelete));
            // The changed settings are saved a moment later: a new reading of them has the values
            // (a reading while the file is being written finds it unfinished).
            program.WaitFor(() => { try { return new CyteNo.Properties.Settings().DeleteOnExtract; } catch (System.Configuration.ConfigurationErrorsException) { return false; } });
            program.Ui(() =>
            {
                settings.DeleteOnExtract = settings.MinimizeNotifications = false;
                Window.ApplyDeleteOnExtract();
                Window.SetMinimizeNotifications();
            });
        }

        [Fact]
        public void DeviceChangeRefreshesTheDrivesNode()
        {
            // The drives' nodes before: the node of "/" is gone, and a drive that is no longer
            // mounted has its node among them, in the order of the names.
            var drives = program.Ui(() => Window.disksTreeNode.Nodes.Cast<TreeNode>().Where(n => n.Name.StartsWith("/")).Select(n => n.Name).ToList());
            program.Ui(() =>
            {
                Window.disksTreeNode.Nodes.RemoveByKey("/");
                Window.disksTreeNode.Nodes.Insert(drives.Count(d => string.CompareOrdinal(d, "/gone") < 0) - 1, new HistoryTreeNode { Name = "/gone", Collection = new MainWindow.CollectionDescriptor("/gone") });
            });
            // The system's message that a volume arrived (DBT_DEVICEARRIVAL, a volume's header).
            var header = System.Runtime.InteropServices.Marshal.AllocHGlobal(12);
            System.Runtime.InteropServices.Marshal.WriteInt32(header, 4, 2);
            program.Ui(() => Call(Window, "WndProc", Message.Create(Window.Handle, 0x219, (IntPtr)0x8000, header)));
            // The drive's node is back, with a node for each of its folders, and the gone drive's node is taken off.
            program.WaitFor(() => Window.disksTreeNode.Nodes.Cast<TreeNode>().Any(n => n.Name == "/" && n.Nodes.ContainsKey("/tmp")));
            Assert.Equal(drives, program.Ui(() => Window.disksTreeNode.Nodes.Cast<TreeNode>().Where(n => n.Name.StartsWith("/")).Select(n => n.Name).ToList()));
            System.Runtime.InteropServices.Marshal.FreeHGlobal(header);
        }

        [Fact]
        public void ClosingSavesTheSettingsAndCompactsTheDatabase()
        {
            program.Ui(() => Window.launchBarToolStipMenuItem.PerformClick());
            bool launchBar = program.Ui(() => Window.launchBar.Visible);
            // What the window does once it is closed (Exit, Alt+F4), without ending the program here.
            program.Ui(() => Call(Window, "OnFormClosed", new FormClosedEventArgs(CloseReason.UserClosing)));
            var saved = new CyteNo.Properties.Settings();
            Assert.Equal(launchBar, saved.LaunchBarVisible);
            Assert.Equal(DateTime.Today, saved.LastDatabaseCompactTime.Date);
            Assert.True(File.Exists(Path.Combine(Commns.DatabasePath, "BackupItems.sdf")));
            // A close within the 15 days writes no copy of the backup into the working folder.
            string working = Environment.CurrentDirectory, folder = Folder("Working");
            Environment.CurrentDirectory = folder;
            program.Ui(() => Call(Window, "OnFormClosed", new FormClosedEventArgs(CloseReason.UserClosing)));
            Environment.CurrentDirectory = working;
            Assert.Empty(Directory.GetFileSystemEntries(folder));
            program.Ui(() => Window.launchBarToolStipMenuItem.PerformClick());
        }

        [Fact]
        public void AboutBoxShowsTheVersion()
        {
            var about = program.Dialog<AboutBox>(Window.aboutToolStripMenuItem.PerformClick);
            Assert.NotNull(program.Ui(() => Find<Label>(about, typeof(MainWindow).Assembly.GetName().Version.ToString())));
            program.Ui(() => Ok(about));
            program.Closed<AboutBox>();
        }
    }
}
