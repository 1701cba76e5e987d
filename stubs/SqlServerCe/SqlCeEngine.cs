// Stand-in for SQL Server Compact's SqlCeEngine (System.Data.SqlServerCe), which doesn't exist
// here: the database is the SQLite file named by the connection string's Data Source, and Compact
// is SQLite's VACUUM on that file.
using System.Data.EntityClient;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeEngine
    {
        readonly string store;

        public SqlCeEngine(string connectionString)
        {
            store = EntityConnection.ToStore(connectionString);
        }

        /// <summary>
        /// Compacts the database in place; the program names the same database as destination.
        /// </summary>
        public void Compact(string connectionString)
        {
            using (var connection = new SqliteConnection(store))
            {
                connection.Open();
                using (var command = new SqliteCommand("VACUUM", connection))
                    command.ExecuteNonQuery();
            }
        }
    }
}
