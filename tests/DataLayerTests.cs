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
    }
}
