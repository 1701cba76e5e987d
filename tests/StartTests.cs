using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using CyteNo;
using Xunit;

namespace CyteNo.Tests
{
    [Collection("Program")]
    public sealed class StartTests
    {
        readonly ProgramFixture program;

        public StartTests(ProgramFixture program)
        {
            this.program = program;
        }

        [Fact]
        public void DeskShowsTheItemsOfItsFolderAsTiles()
        {
            program.WaitFor(() => program.ListedNames().Length == 3);
            Assert.Equal(new[] { "Reports", "notes.txt", "plan.csv" }, program.ListedNames());
            program.WaitFor(() => Commns.ItemsC.Rendered.Count(t => t.Visible && t.Descriptor != null) == 3);
            Assert.True(program.Ui(() => program.Window.CurrentCollection.Name == program.Window.Desk.Name));
        }

        [Fact]
        public void FirstStartMakesItsDataFolderAndDatabaseFromTheShippedOne()
        {
            var home = Path.Combine(ProgramFixture.Home, "FirstStart");
            // The update check of a first start asks this machine, where nothing answers: the
            // setting in the program's config file points it there.
            var config = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CyteNo.exe.config");
            File.WriteAllText(config, Regex.Replace(File.ReadAllText(config), "<value>http[^<]*</value>", "<value>http://127.0.0.1:9/</value>"));
            var start = new ProcessStartInfo("mono", "CyteNo.exe") { WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory, UseShellExecute = false };
            start.EnvironmentVariables["HOME"] = home;
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(home, ".config");
            start.EnvironmentVariables["XDG_DATA_HOME"] = Path.Combine(home, ".local", "share");
            var database = Path.Combine(home, ".local", "share", ImageResources.CompanyName, ImageResources.PathName, "data.ffs_db");
            long[] tags = null;
            data[] seeded = null;
            List<string> bookmarked = null;
            var bookmark = new List<long> { 0 };
            using (var process = Process.Start(start))
            {
                // Read once the program has stored the last data row it seeds (DataID 3).
                for (int i = 0; i < 300 && tags == null; i++)
                {
                    Thread.Sleep(100);
                    try
                    {
                        using (var context = new EntityObjectContext("provider=Mono.Data.Sqlite;Data Source=" + database))
                            if (context.data.Any(d => d.DataID == 3))
                            {
                                seeded = context.data.OrderBy(d => d.DataID).ToArray();
                                // The query of the Bookmarks view (the bookmark tag is 0).
                                bookmarked = context.data.Where(q => bookmark.Contains(q.tagid)).Select(q => q.files.path).Distinct().ToList();
                                tags = context.tags.Select(t => t.id).OrderBy(id => id).ToArray();
                            }
                    }
                    catch (Exception) { }
                }
                process.Kill();
            }
            Assert.Equal(new long[] { 0, 1, 2, 3 }, tags);
            // A data row for each built-in tag, each seeded once and added without an id: the store gives each its own.
            Assert.Equal(new long[] { 0, 1, 2, 3 }, seeded.Select(d => d.DataID));
            Assert.Equal(4, seeded.Select(d => d.id).Distinct().Count());
            // The template's row (DataID 1) is marked as a template.
            Assert.True(seeded[1].Template);
            // The seeded rows have no file: the Bookmarks view's query gets a null path from them.
            Assert.Equal(new string[] { null }, bookmarked);
        }

        [Fact]
        public void UpdateCheckShowsANoticeForANewerVersionOnly()
        {
            // The update server's stand-in, served on this machine, and the setting pointed at it.
            var served = Path.Combine(ProgramFixture.Home, "UpdateServer");
            Directory.CreateDirectory(served);
            foreach (var file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdateServer")))
                File.Copy(file, Path.Combine(served, Path.GetFileName(file)), true);
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            using (var server = Process.Start(new ProcessStartInfo("python3", "-m http.server " + port + " --bind 127.0.0.1 --directory " + served) { UseShellExecute = false }))
                try
                {
                    ProgramFixture.Until(() => { try { using (new TcpClient("127.0.0.1", port)) return true; } catch (SocketException) { return false; } });
                    CyteNo.Properties.Settings.Default["UpdateServer"] = "http://127.0.0.1:" + port + "/";
                    Func<int> notices = () => program.Messages().Count(m => m.Button != null && m.Button.Text == App.UiStrings.Download);
                    int before = program.Ui(notices);

                    // The program's own version: no notice.
                    var version = typeof(MainWindow).Assembly.GetName().Version;
                    var latest = Path.Combine(served, "latest.info");
                    var newer = File.ReadAllText(latest);
                    File.WriteAllText(latest, Regex.Replace(Regex.Replace(newer, "<Platform>[0-9]+<", "<Platform>" + version.Major + "<"), "<PlatformMinor>[0-9]+<", "<PlatformMinor>" + version.Minor + "<"));
                    ProgramFixture.Call(program.Window, "CheckForUpdates");
                    Assert.Equal(before, program.Ui(notices));

                    // The newer version of the stand-in: the notice with its download button.
                    File.WriteAllText(latest, newer);
                    ProgramFixture.Call(program.Window, "CheckForUpdates");
                    Assert.Equal(before + 1, program.Ui(notices));
                }
                finally
                {
                    server.Kill();
                }
        }
    }
}
