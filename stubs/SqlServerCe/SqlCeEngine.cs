// Stand-in for SQL Server Compact's SqlCeEngine (System.Data.SqlServerCe), which doesn't exist
// here: the database is the SQLite file named by the connection string's Data Source, and Compact
// is SQLite's VACUUM on that file.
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
        /// Compacts the database in place; the program names the same database as destination.
        /// </summary>
        public void Compact(string connectionString)
        {
            using (var context = new ObjectContext(this.connectionString, null))
                context.ExecuteStoreCommand("VACUUM");
        }
    }
}
