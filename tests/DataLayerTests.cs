using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CyteNo;
using Xunit;

namespace CyteNo.Tests
{
    /// <summary>
    /// The database of tags, files and their links, used through EntityObjectContext as the
    /// program uses it, on a new database made from the program's schema.
    /// </summary>
    public sealed class DataLayerTests : IDisposable
    {
        readonly string file = Path.GetTempFileName();
        readonly string connection;

        public DataLayerTests()
        {
            connection = "provider=Mono.Data.Sqlite;Data Source=" + file;
            // The database that the build makes from the program's schema (dataModel.sql).
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.ffs_db"), file, true);
        }

        public void Dispose()
        {
            File.Delete(file);
        }

        [Fact]
        public void TaggedFileIsReadBackThroughBothEndsOfItsLinks()
        {
            long tagId;
            using (var context = new EntityObjectContext(connection))
            {
                var tag = new TagRecord { id = context.tags.Max(t => t.id) + 1, title = "work" };
                context.tags.AddObject(tag);
                context.SaveChanges();
                tagId = tag.id;
                // As when a file is tagged: the new files row is reached only through data.files.
                var link = new data { files = new files { path = "/tmp/a.txt" }, tags = context.tags.First(t => t.id == tagId) };
                context.data.AddObject(link);
                context.SaveChanges();
            }
            using (var context = new EntityObjectContext(connection))
            {
                var link = context.data.Single(d => d.files.path == "/tmp/a.txt");
                Assert.Equal("work", link.tags.title);
                Assert.Same(link, context.files.Single().data.Single());
                Assert.Same(link, context.tags.Single(t => t.id == tagId).data.Single());
            }
            var paths = new List<string> { "/tmp/a.txt" };
            List<files> found;
            using (var context = new EntityObjectContext(connection))
                found = context.files.Include("data").Where(f => paths.Any(p => p == f.path)).ToList();
            Assert.Equal(new[] { tagId }, found.Single().data.Select(d => d.tagid));
        }

        [Fact]
        public void RowsSeededWithoutIdGetStoreIdsAndNoFileInQueries()
        {
            for (int run = 0; run < 2; run++)
                using (var context = new EntityObjectContext(connection))
                    for (long n = 0; n < 2; n++)
                    {
                        if (!context.ExecuteStoreQuery<data>("SELECT * FROM [data] WHERE [DataID] = @p0", n).Any())
                            context.data.AddObject(new data { DataID = n, Extension = ".#28284" });
                        context.SaveChanges();
                    }
            var bookmark = new List<long> { 0 };
            using (var context = new EntityObjectContext(connection))
            {
                Assert.Equal(2, context.data.Select(d => d.id).Distinct().Count());
                Assert.Equal(new string[] { null }, context.data.Where(q => bookmark.Contains(q.tagid)).Select(q => q.files.path).Distinct().ToList());
            }
        }

        [Fact]
        public void LinksAndTheirEventsAreDeletedDuringAnOpenQuery()
        {
            using (var context = new EntityObjectContext(connection))
            {
                var link = new data { id = 5, files = new files { id = 7, path = "/tmp/b" }, tagid = 3 };
                context.data.AddObject(link);
                context.CriticalTimes.AddObject(new CriticalTimes { id = 1, eventtime = DateTime.Now, DataItem = link });
                context.CriticalTimes.AddObject(new CriticalTimes { id = 2, eventtime = DateTime.Now, DataItem = link });
                context.SaveChanges();
            }
            using (var context = new EntityObjectContext(connection))
            {
                Assert.Equal("/tmp/b", context.CriticalTimes.First().DataItem.files.path);
                foreach (var link in context.data.Where(d => d.files.path == "/tmp/b").ToList())
                {
                    Assert.Equal(2, link.CriticalTimesEntries.Count());
                    foreach (var time in context.CriticalTimes.Where(c => c.dataid == link.id))
                    {
                        context.CriticalTimes.DeleteObject(time);
                        context.SaveChanges();
                    }
                    context.data.DeleteObject(link);
                    context.SaveChanges();
                }
            }
            using (var context = new EntityObjectContext(connection))
                Assert.False(context.data.Any() || context.CriticalTimes.Any());
        }
    }
}
