using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CyteNo;
using Xunit;

namespace CyteNo.Tests
{
    /// <summary>
    /// Starts the program once for the tests of its window, through its own Main on a UI thread,
    /// in the home folder that test.runsettings gives the test run. Before the start the Desk is
    /// pointed, through the settings, at a folder the fixture makes.
    /// </summary>
    public sealed class ProgramFixture : IDisposable
    {
        public static readonly string Home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        // The desktop's program for text files and mail links (through xdg-open and xdg-email):
        // it writes how it was started and what it was given to this file.
        public static readonly string Opened = Path.Combine(Home, "opened.log");
        public static readonly string Opener = Path.Combine(Home, "opener");
        readonly Thread ui;

        public ProgramFixture()
        {
            var deskFolder = Path.Combine(Home, "Work");
            foreach (var entry in Directory.Exists(Home) ? new DirectoryInfo(Home).GetFileSystemInfos() : new FileSystemInfo[0])
                if (entry is DirectoryInfo) ((DirectoryInfo)entry).Delete(true); else entry.Delete();
            Directory.CreateDirectory(Path.Combine(deskFolder, "Reports"));
            File.WriteAllText(Path.Combine(deskFolder, "notes.txt"), "first line");
            File.WriteAllText(Path.Combine(deskFolder, "plan.csv"), "a,b");
            File.WriteAllText(Opener, "#!/bin/sh\necho \"$0 $@\" >> " + Opened + "\n");
            System.Diagnostics.Process.Start("chmod", "+x " + Opener).WaitForExit();
            Directory.CreateDirectory(Path.Combine(Home, ".local/share/applications"));
            File.WriteAllText(Path.Combine(Home, ".local/share/applications/opener.desktop"), "[Desktop Entry]\nType=Application\nName=Opener\nExec=" + Opener + " %u\n");
            Directory.CreateDirectory(Path.Combine(Home, ".config"));
            File.WriteAllText(Path.Combine(Home, ".config/mimeapps.list"), "[Default Applications]\ntext/plain=opener.desktop\nx-scheme-handler/mailto=opener.desktop\n");

            // The database as a first start leaves it, copied from beside the program.
            var database = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ImageResources.CompanyName, ImageResources.PathName, "data.ffs_db");
            Directory.CreateDirectory(Path.GetDirectoryName(database));
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.ffs_db"), database);

            CyteNo.Properties.Settings.Default.Desk = new MainWindow.CollectionDescriptor(deskFolder);
            // Checked for updates today, so a test run asks no server.
            CyteNo.Properties.Settings.Default.LastUpdateCheck = DateTime.Today;
            CyteNo.Properties.Settings.Default.Save();

            var main = typeof(MainWindow).Assembly.GetType("App.ApplicationStartup").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
            ui = new Thread(() => main.Invoke(null, null));
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            for (int i = 0; i < 600 && !Commns.isInitialized; i++) Thread.Sleep(100);
        }

        public MainWindow Window { get { return Commns.MW; } }

        /// <summary>Runs the action on the window's thread.</summary>
        public void Ui(Action action)
        {
            Window.Invoke(action);
        }

        public T Ui<T>(Func<T> function)
        {
            return (T)Window.Invoke(function);
        }

        /// <summary>Waits until the condition, checked on the window's thread, holds.</summary>
        public void WaitFor(Func<bool> condition, int milliseconds = 20000)
        {
            Until(() =>
            {
                try { return Commns.MW != null && Commns.MW.IsHandleCreated ? Ui(condition) : false; }
                catch (InvalidOperationException) { return false; }
            }, milliseconds);
        }

        /// <summary>Waits, off the window's thread, until the condition (a database read, say) holds.</summary>
        public static void Until(Func<bool> condition, int milliseconds = 20000)
        {
            for (var end = DateTime.Now.AddMilliseconds(milliseconds); !condition(); Thread.Sleep(100))
                Assert.True(DateTime.Now < end, "timed out");
        }

        /// <summary>The names of the items the current view lists.</summary>
        public string[] ListedNames()
        {
            return Ui(() => { lock (Commns.ItemsC.AllItemsLock) return Commns.ItemsC.ActiveItems.Select(i => i.File.Name).OrderBy(n => n, StringComparer.Ordinal).ToArray(); });
        }

        /// <summary>Opens the folder as the program opens a folder it names (OpenOriginalFolder), and waits until it lists these names.</summary>
        public void Open(string folder, params string[] names)
        {
            Ui(() => Window.NewCurrentCollection(new MainWindow.CollectionDescriptor(folder), false));
            WaitFor(() => ListedNames().SequenceEqual(names.OrderBy(n => n, StringComparer.Ordinal)));
        }

        /// <summary>Opens the folder with all its entries, and waits until it is the view and each entry has its visible tile.</summary>
        public string Show(string folder)
        {
            var names = Directory.GetFileSystemEntries(folder).Select(Path.GetFileName).ToArray();
            Open(folder, names);
            WaitFor(() => Window.CurrentCollection.DefaultPath == folder && Commns.ItemsC.Rendered.Count(t => t.Visible && t.Descriptor != null) == names.Length);
            return folder;
        }

        /// <summary>The visible tile that shows the item of this name, or null.</summary>
        internal static ItemTile Tile(string name)
        {
            return Commns.ItemsC.Rendered.FirstOrDefault(t => t.Visible && t.Descriptor != null && t.Descriptor.File.Name == name);
        }

        /// <summary>Starts the action, which opens a modal dialog, and returns the dialog once it is shown.</summary>
        public T Dialog<T>(Action action) where T : Form
        {
            var before = Ui(() => Application.OpenForms.OfType<T>().ToList());
            Window.BeginInvoke(action);
            WaitFor(() =>
            {
                var forms = Application.OpenForms.OfType<T>().ToList();
                return forms.Count > before.Count && forms.Last().Visible && !before.Contains(forms.Last());
            });
            return Ui(() => Application.OpenForms.OfType<T>().Last());
        }

        /// <summary>Waits until the dialogs of the type are closed and done with.</summary>
        public void Closed<T>() where T : Form
        {
            WaitFor(() => !Application.OpenForms.OfType<T>().Any());
        }

        /// <summary>Presses the dialog's OK button (its accept button).</summary>
        public static void Ok(Form form)
        {
            ((Button)form.AcceptButton).PerformClick();
        }

        /// <summary>Opens the drop-down (which sets its entries up) and clicks the entry.</summary>
        public static void MenuClick(ToolStripDropDownItem owner, Func<ToolStripItem, bool> which)
        {
            owner.ShowDropDown();
            var entry = owner.DropDownItems.Cast<ToolStripItem>().Last(which);
            owner.HideDropDown();
            entry.PerformClick();
        }

        /// <summary>Clicks a sidebar node, as the mouse does.</summary>
        public void ClickNode(TreeNode node)
        {
            Ui(() =>
            {
                Window.tvFolders.SelectedNode = node;
                Call(Window, "OnFoldersAfterSelect", Window.tvFolders, new TreeViewEventArgs(node, TreeViewAction.ByMouse));
            });
        }

        /// <summary>
        /// Scrolls the sidebar node into view from the top and returns the point where the tree's
        /// own hit test finds it: under Mono a node's Bounds can lag behind the rows above it.
        /// </summary>
        public static System.Drawing.Point NodePoint(TreeNode node)
        {
            node.TreeView.TopNode = node.TreeView.Nodes[0];
            node.EnsureVisible();
            int x = node.Bounds.X + 2;
            return new System.Drawing.Point(x, Enumerable.Range(0, node.TreeView.ClientSize.Height).First(y => node.TreeView.GetNodeAt(x, y) == node));
        }

        /// <summary>The notices that the notice box holds.</summary>
        internal List<App.NotificationItem> Messages()
        {
            return (List<App.NotificationItem>)typeof(CyteNo.UserControls.NotificationBox).GetField("Messages", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Window.notifyBox);
        }

        /// <summary>A new folder under the test home with the given entries in it (an entry ending in / is a folder, any other a file).</summary>
        public static string Folder(string name, params string[] entries)
        {
            var folder = Path.Combine(Home, name);
            Directory.CreateDirectory(folder);
            foreach (var entry in entries)
                if (entry.EndsWith("/")) Directory.CreateDirectory(Path.Combine(folder, entry));
                else File.WriteAllText(Path.Combine(folder, entry), entry);
            return folder;
        }

        /// <summary>Calls the target's method of this name, hidden or not (an On... method as its window does for the event).</summary>
        public static object Call(object target, string method, params object[] args)
        {
            return target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(target, args);
        }

        /// <summary>A mouse click on the control at the point, as its window would get it.</summary>
        public static void Click(Control control, System.Drawing.Point point, bool right = false)
        {
            var position = (IntPtr)((point.Y << 16) | point.X);
            foreach (int message in right ? new[] { 0x204, 0x205 } : new[] { 0x201, 0x202 })
                Call(control, "WndProc", Message.Create(control.Handle, message, (IntPtr)(message % 2 == 1 ? 0 : right ? 2 : 1), position));
        }

        /// <summary>A key pressed in the control, as its window would get it.</summary>
        public static void Press(Control control, Keys key)
        {
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { new KeyEventArgs(key) });
        }

        /// <summary>Runs the query on the program's database, under its lock, and saves what it changed.</summary>
        public static T Database<T>(Func<EntityObjectContext, T> query)
        {
            lock (Commns.EOCLocker)
                using (var context = new EntityObjectContext(Commns.EntityConnectionString))
                {
                    var result = query(context);
                    context.SaveChanges();
                    return result;
                }
        }

        public void Dispose()
        {
            try { Window.BeginInvoke(new Action(Window.Close)); } catch (Exception) { }
            ui.Join(10000);
        }
    }

    [CollectionDefinition("Program")]
    public sealed class ProgramCollection : ICollectionFixture<ProgramFixture> { }
}
