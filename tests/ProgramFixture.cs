using System;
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
        public readonly string DeskFolder = Path.Combine(Home, "Work");
        readonly Thread ui;

        public ProgramFixture()
        {
            foreach (var entry in Directory.Exists(Home) ? new DirectoryInfo(Home).GetFileSystemInfos() : new FileSystemInfo[0])
                if (entry is DirectoryInfo) ((DirectoryInfo)entry).Delete(true); else entry.Delete();
            Directory.CreateDirectory(Path.Combine(DeskFolder, "Reports"));
            File.WriteAllText(Path.Combine(DeskFolder, "notes.txt"), "first line");
            File.WriteAllText(Path.Combine(DeskFolder, "plan.csv"), "a,b");

            // The database as a first start leaves it, copied from beside the program.
            var database = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ImageResources.CompanyName, ImageResources.PathName, "data.ffs_db");
            Directory.CreateDirectory(Path.GetDirectoryName(database));
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.ffs_db"), database);

            CyteNo.Properties.Settings.Default.Desk = new MainWindow.CollectionDescriptor(DeskFolder);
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
            var end = DateTime.Now.AddMilliseconds(milliseconds);
            while (true)
            {
                bool done;
                try { done = Commns.MW != null && Commns.MW.IsHandleCreated ? Ui(condition) : false; }
                catch (InvalidOperationException) { done = false; }
                if (done) return;
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(100);
            }
        }

        /// <summary>The names of the items the current view lists.</summary>
        public string[] ListedNames()
        {
            return Ui(() => { lock (Commns.ItemsC.AllItemsLock) return Commns.ItemsC.ActiveItems.Select(i => i.File.Name).OrderBy(n => n, StringComparer.Ordinal).ToArray(); });
        }

        public void Dispose()
        {
            try { Ui(() => Window.Close()); } catch (Exception) { }
            ui.Join(10000);
        }
    }

    [CollectionDefinition("Program")]
    public sealed class ProgramCollection : ICollectionFixture<ProgramFixture> { }
}
