using System;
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
            using (var process = Process.Start(start))
            {
                for (int i = 0; i < 300 && tags == null; i++)
                {
                    Thread.Sleep(100);
                    try
                    {
                        using (var context = new EntityObjectContext("provider=Mono.Data.Sqlite;Data Source=" + database))
                            tags = context.tags.Select(t => t.id).OrderBy(id => id).ToArray();
                    }
                    catch (Exception) { }
                }
                process.Kill();
            }
            Assert.Equal(new long[] { 0, 1, 2, 3 }, tags);
        }
    }
}
