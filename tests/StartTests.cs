using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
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
            // The seeded rows have no file: the Bookmarks view's query gets a null path from them.
            Assert.Equal(new string[] { null }, bookmarked);
        }
    }
}
