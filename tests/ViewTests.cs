using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using App;
using CyteNo;
using Xunit;

namespace CyteNo.Tests
{
    [Collection("Program")]
    public sealed class ViewTests
    {
        readonly ProgramFixture program;

        public ViewTests(ProgramFixture program)
        {
            this.program = program;
            if (!System.Diagnostics.Trace.Listeners.OfType<System.Diagnostics.TextWriterTraceListener>().Any()) { System.Diagnostics.Trace.Listeners.Add(new System.Diagnostics.TextWriterTraceListener("/tmp/tui/trace.log")); System.Diagnostics.Trace.AutoFlush = true; }
        }

        MainWindow Window { get { return program.Window; } }

        static string Folder(string name, params string[] files)
        {
            var folder = Path.Combine(ProgramFixture.Home, name);
            Directory.CreateDirectory(folder);
            foreach (var file in files) File.WriteAllText(Path.Combine(folder, file), file);
            return folder;
        }

        /// <summary>Calls the control's On... method, as its window does for the event.</summary>
        static void Raise(Control control, string method, EventArgs e)
        {
            typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });
        }

        ItemTile Tile(string name)
        {
            return Commns.ItemsC.Rendered.First(t => t.Visible && t.Descriptor != null && t.Descriptor.File.Name == name);
        }

        void Go(string folder, params string[] names)
        {
            program.Ui(() => Window.NewCurrentCollection(new MainWindow.CollectionDescriptor(folder), false, false, false));
            program.WaitFor(() => program.ListedNames().SequenceEqual(names.OrderBy(n => n, StringComparer.Ordinal)));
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
            Go(folder, "a.txt", "b.txt", "c.txt", "d");
            program.Ui(() => Window.dateModifiedToolStripMenuItem.PerformClick());
            program.WaitFor(() => Order().SequenceEqual(new[] { "b.txt", "c.txt", "d", "a.txt" }));
            program.WaitFor(() => Commns.ItemsC.ActiveItems[0].BeginningOfSection == DateRange.Today);
            Console.WriteLine(string.Join(",", program.Ui(() => Commns.ItemsC.ActiveItems.Select(i => i.BeginningOfSection.ToString()).ToArray())));
            program.Ui(() => Window.sizeToolStripMenuItem.PerformClick());
            program.WaitFor(() => Order().SequenceEqual(new[] { "a.txt", "c.txt", "b.txt", "d" }));
            program.Ui(() => Window.nameToolStripMenuItem.PerformClick());
            program.WaitFor(() => Order().SequenceEqual(new[] { "d", "a.txt", "b.txt", "c.txt" }));
        }

        [Fact]
        public void FilterPanelShowsOneTypeOrExtensionAndHiddenFiles()
        {
            var folder = Folder("Filter", "a.txt", "b.png", "c.zip", ".h.txt");
            Directory.CreateDirectory(Path.Combine(folder, "d"));
            Go(folder, "a.txt", "b.png", "c.zip", "d");
            program.Ui(() => Window.filterToolStripButton.PerformClick());
            program.WaitFor(() => Window.FilterPanel.Visible && Window.fileTypesListBox.Items.Contains(UiStrings.Images));
            Console.WriteLine(string.Join("|", program.Ui(() => Window.fileTypesListBox.Items.Cast<string>().ToArray())));
            program.Ui(() => Window.fileTypesListBox.SelectedItem = UiStrings.Images);
            program.WaitFor(() => program.ListedNames().SequenceEqual(new[] { "b.png" }));
            program.Ui(() => Window.fileTypesListBox.SelectedIndex = 0);
            program.WaitFor(() => program.ListedNames().Length == 4);
            program.Ui(() => Window.fileTypesButton.PerformClick());
            program.WaitFor(() => Window.fileTypeContextMenuStrip.Visible);
            Console.WriteLine(string.Join("|", program.Ui(() => Window.fileTypeContextMenuStrip.Items.Cast<ToolStripItem>().Select(i => i.Tag + "=" + i.Text).ToArray())));
            program.Ui(() => Window.fileTypeContextMenuStrip.Items.Cast<ToolStripItem>().First(i => (string)i.Tag == ".ZIP").PerformClick());
            program.WaitFor(() => program.ListedNames().SequenceEqual(new[] { "c.zip" }));
            program.Ui(() => Window.fileTypeContextMenuStrip.Items.Cast<ToolStripItem>().First(i => (string)i.Tag == ".ZIP").PerformClick());
            program.WaitFor(() => program.ListedNames().Length == 4);
            program.Ui(() => Window.showHiddenFilesCheckBox.Checked = true);
            program.WaitFor(() => program.ListedNames().Contains(".h.txt"));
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
            Go(folder, "a.txt", "b.txt", "c");
            program.Ui(() => Raise(Tile("a.txt"), "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 200, 10, 0)));
            program.WaitFor(() => Window.statusText.Text.EndsWith("1 " + UiStrings.Item + " " + UiStrings.Selected) && Window.DeleteButton.Enabled && Window.editAsNewItemButton.Enabled);
            program.Ui(() => Window.statusText.PerformClick());
            program.WaitFor(() => Window.statusText.Text.EndsWith("3 " + UiStrings.Items + " " + UiStrings.Selected) && Window.statusText.Checked);
            program.Ui(() => { Window.itemsToolStripButton.ShowDropDown(); Window.selectAllToolStripMenuItem.PerformClick(); });
            program.WaitFor(() => Window.statusText.Text == "3 " + UiStrings.Items && !Window.DeleteButton.Enabled && !Window.copyButton.Enabled);
        }
    }
}
