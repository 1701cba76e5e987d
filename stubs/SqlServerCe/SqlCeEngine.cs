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
        /// Compacts the database in place, as a null destination asks. An entity connection
        /// string (its provider key) fails, as SQL Server Compact doesn't know the key either.
        /// </summary>
        public void Compact(string destConnectionString)
        {
            if (new DbConnectionStringBuilder { ConnectionString = connectionString }.ContainsKey("provider"))
                throw new ArgumentException("Unknown connection option in connection string: provider.");
            if (destConnectionString != null)
                throw new NotSupportedException("Only compaction in place is stood in for.");
            using (var context = new ObjectContext(connectionString, null))
                context.ExecuteStoreCommand("VACUUM");
        }
    }
}
