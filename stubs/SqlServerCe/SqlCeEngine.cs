// Stand-in for SQL Server Compact's SqlCeEngine (System.Data.SqlServerCe), which doesn't exist
// here: the database is the SQLite file named by the connection string's Data Source, and Compact
// is SQLite's VACUUM on that file.
using System.Data.Common;
using System.Data.Objects;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeEngine
    {
        readonly string connectionString;

        public SqlCeEngine(string connectionString)
        {
            this.connectionString = connectionString;
        }

        /// <summary>
        /// Compacts the database in place, as a null destination asks. Of the store connection
        /// string's keys only the Data Source is stood in for; another key (an entity
        /// connection's provider, say, which SQL Server Compact doesn't know either) fails.
        /// </summary>
        public void Compact(string destConnectionString)
        {
            foreach (string key in new DbConnectionStringBuilder { ConnectionString = connectionString }.Keys)
                if (!string.Equals(key, "Data Source", StringComparison.OrdinalIgnoreCase))
                    throw new ArgumentException("Unknown connection option in connection string: " + key + ".");
            if (destConnectionString != null)
                throw new NotSupportedException("Only compaction in place is stood in for.");
            using (var context = new ObjectContext(connectionString, null))
                context.ExecuteStoreCommand("VACUUM");
        }
    }
}
