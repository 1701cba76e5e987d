// Stand-in for Entity Framework 4's EntityConnection (System.Data.EntityClient), its exceptions
// (System.Data) and its System.Data.Entity namespace. The connection only carries the connection
// string: "provider=Mono.Data.Sqlite;Data Source=<database file>".
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.EntityClient
{
    public sealed class EntityConnection
    {
        public EntityConnection(string connectionString)
        {
            ConnectionString = connectionString;
            var given = new DbConnectionStringBuilder { ConnectionString = connectionString };
            object file;
            given.TryGetValue("Data Source", out file);
            StoreConnectionString = new SqliteConnectionStringBuilder { DataSource = file as string, FailIfMissing = true }.ConnectionString;
        }

        public string ConnectionString { get; private set; }

        /// <summary>The SQLite connection string for the file that the Data Source names.</summary>
        internal string StoreConnectionString { get; private set; }

        /// <summary>A connection to that file, not opened.</summary>
        public DbConnection StoreConnection { get { return new SqliteConnection(StoreConnectionString); } }
    }
}

namespace System.Data
{
    /// <summary>The store could not be reached.</summary>
    [Serializable]
    public class EntityException : DataException
    {
        public EntityException()
        {
        }

        public EntityException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>A query failed in the store.</summary>
    [Serializable]
    public sealed class EntityCommandExecutionException : EntityException
    {
        public EntityCommandExecutionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>The model does not match its mapping; the stand-in has no mapping to fail.</summary>
    [Serializable]
    public sealed class MappingException : EntityException
    {
    }
}

namespace System.Data.Entity
{
    // The program only imports this namespace.
}
