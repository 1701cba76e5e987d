// Stand-in for Entity Framework 4's ObjectContext (System.Data.Objects), which can't run here. It
// keeps each entity set's rows in memory, answers LINQ with LINQ to Objects, and writes the
// changes to the SQLite file named by the connection string's Data Source (Mono.Data.Sqlite).
// Tables and columns are the entity set and property names; a navigation property follows the
// foreign key that the store's schema declares between the two tables.
using System.Collections.Generic;
using System.Data.EntityClient;
using System.Data.Objects.DataClasses;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Mono.Data.Sqlite;

namespace System.Data.Objects
{
    public sealed class ObjectContextOptions
    {
        public bool LazyLoadingEnabled { get; set; }
    }

    public class ObjectContext : IDisposable
    {
        static readonly Dictionary<Tuple<Type, Type>, PropertyInfo> foreignKeys = new Dictionary<Tuple<Type, Type>, PropertyInfo>();
        readonly Dictionary<Type, EntityTable> tables = new Dictionary<Type, EntityTable>();
        readonly List<EntityObject> added = new List<EntityObject>();
        bool setsFound;
        internal bool Disposed;

        public ObjectContext(string connectionString, string defaultContainerName)
            : this(new EntityConnection(connectionString), defaultContainerName)
        {
        }

        /// <summary>
        /// The container name is ignored in this stub and set names come only from CreateObjectSet,
        /// whereas Entity Framework uses the container to resolve entity set names.
        /// </summary>
        public ObjectContext(EntityConnection connection, string defaultContainerName)
        {
            Connection = connection;
            ContextOptions = new ObjectContextOptions();
        }

        public EntityConnection Connection { get; private set; }

        public ObjectContextOptions ContextOptions { get; private set; }

        public ObjectSet<TEntity> CreateObjectSet<TEntity>(string entitySetName) where TEntity : class
        {
            EntityTable table;
            if (!tables.TryGetValue(typeof(TEntity), out table))
                tables[typeof(TEntity)] = table = new EntityTable(entitySetName, typeof(TEntity));
            return new ObjectSet<TEntity>(this, table);
        }

        /// <summary>
        /// The set name is ignored and the table is found by the entity's type, whereas Entity
        /// Framework resolves the entity set from the name it is given.
        /// </summary>
        public void AddObject(string entitySetName, object entity)
        {
            Table(entity.GetType());
            Add((EntityObject)entity);
        }

        /// <summary>
        /// Writes deletes, inserts (an object reachable only through a navigation property of an
        /// added object too, and the principal before the row that refers to it) and updates in
        /// one transaction. A key left at 0 is taken from the store.
        /// </summary>
        public int SaveChanges()
        {
            var pending = new Queue<EntityObject>(added.Concat(tables.Values.SelectMany(t => t.Rows)));
            while (pending.Count > 0)
                foreach (EntityReference end in pending.Dequeue().References())
                    if (end.Assigned != null && end.Assigned.State == EntityState.Detached)
                    {
                        Table(end.Assigned.GetType());
                        Add(end.Assigned);
                        pending.Enqueue(end.Assigned);
                    }
            var inserted = new List<EntityObject>();
            var stored = tables.Values.SelectMany(t => t.Rows).ToList();
            // A failing statement here surfaces as the SqliteException itself, unlike Entity
            // Framework, which wraps store errors during SaveChanges in an UpdateException.
            int count = Run(connection =>
            {
                using (SqliteTransaction transaction = connection.BeginTransaction())
                {
                    int written = 0;
                    foreach (EntityObject entity in stored.Where(e => e.State == EntityState.Deleted))
                    {
                        EntityTable table = Table(entity.GetType());
                        written += Execute(connection, "DELETE FROM [" + table.Name + "] WHERE [" + table.Key.Name + "] = @p0", table.Key.GetValue(entity));
                    }
                    foreach (EntityObject entity in added.ToList())
                        written += Insert(connection, entity, inserted);
                    foreach (EntityObject entity in stored.Where(e => e.State != EntityState.Deleted))
                    {
                        SetForeignKeys(entity, connection);
                        if (entity.State == EntityState.Modified)
                            written += Update(connection, entity);
                    }
                    transaction.Commit();
                    return written;
                }
            });
            foreach (EntityObject entity in stored)
            {
                EntityTable table = Table(entity.GetType());
                if (entity.State == EntityState.Deleted)
                {
                    table.Rows.Remove(entity);
                    table.ByKey.Remove(table.Key.GetValue(entity));
                    entity.State = EntityState.Detached;
                }
                else
                    entity.State = EntityState.Unchanged;
            }
            foreach (EntityObject entity in inserted)
            {
                EntityTable table = Table(entity.GetType());
                table.Rows.Add(entity);
                table.ByKey[table.Key.GetValue(entity)] = entity;
                entity.State = EntityState.Unchanged;
            }
            added.Clear();
            return count;
        }

        /// <summary>
        /// Runs the SQL as given, with the parameters as @p0, @p1 ..., and fills one TElement
        /// per row, setting the property of each column's name. The objects are not tracked.
        /// </summary>
        public IEnumerable<TElement> ExecuteStoreQuery<TElement>(string commandText, params object[] parameters)
        {
            // Returns a List that may be enumerated again, whereas Entity Framework's ObjectResult
            // can be enumerated only once; the {0} placeholders that Entity Framework accepts are
            // not rewritten here.
            return Read(typeof(TElement), commandText, parameters).Cast<TElement>().ToList();
        }

        public int ExecuteStoreCommand(string commandText, params object[] parameters)
        {
            // Values bind only as @p0, @p1 and so on; the {0} placeholders that Entity Framework
            // accepts in the command text are passed to SQLite unchanged.
            return Run(connection => Execute(connection, commandText, parameters));
        }

        public void Dispose()
        {
            Disposed = true;
        }

        internal void Add(EntityObject entity)
        {
            entity.Context = this;
            entity.State = EntityState.Added;
            added.Add(entity);
        }

        internal void Delete(EntityObject entity)
        {
            if (entity.State == EntityState.Added)
            {
                added.Remove(entity);
                entity.State = EntityState.Detached;
            }
            else
                entity.State = EntityState.Deleted;
        }

        internal EntityTable Table(Type type)
        {
            EntityTable table;
            if (!tables.TryGetValue(type, out table) && !setsFound)
            {
                // The derived context's ObjectSet properties create the sets with their names.
                setsFound = true;
                foreach (PropertyInfo set in GetType().GetProperties())
                    if (set.PropertyType.IsGenericType && set.PropertyType.GetGenericTypeDefinition() == typeof(ObjectSet<>))
                        set.GetValue(this);
                tables.TryGetValue(type, out table);
            }
            if (table == null)
                throw new InvalidOperationException(type.Name + " is not an entity type of " + GetType().Name + ".");
            return table;
        }

        /// <summary>
        /// The rows stored in the table (loaded with the first use), including those deleted but
        /// not yet saved, as a copy that SaveChanges may change under.
        /// </summary>
        internal List<EntityObject> Rows(EntityTable table)
        {
            Load(table);
            return table.Rows.ToList();
        }

        void Load(EntityTable table)
        {
            if (!table.Loaded)
            {
                foreach (EntityObject row in Read(table.Type, "SELECT * FROM [" + table.Name + "]", new object[0]))
                {
                    object key = table.Key.GetValue(row);
                    if (table.ByKey.ContainsKey(key))
                        continue;
                    row.Context = this;
                    row.State = EntityState.Unchanged;
                    table.ByKey[key] = row;
                    table.Rows.Add(row);
                }
                table.Loaded = true;
            }
        }

        /// <summary>The row that the dependent's foreign key names, or null.</summary>
        internal EntityObject Principal(EntityObject dependent, Type principalType)
        {
            object key = ForeignKey(dependent.GetType(), principalType).GetValue(dependent);
            EntityTable table = Table(principalType);
            EntityObject row = null;
            Load(table);
            if (key != null)
                table.ByKey.TryGetValue(key, out row);
            return row;
        }

        /// <summary>The rows of dependentType whose foreign key names the principal.</summary>
        internal IEnumerable<EntityObject> Dependents(EntityObject principal, Type dependentType)
        {
            PropertyInfo foreignKey = ForeignKey(dependentType, principal.GetType());
            object key = Table(principal.GetType()).Key.GetValue(principal);
            return Rows(Table(dependentType)).Where(row => Equals(foreignKey.GetValue(row), key));
        }

        /// <summary>Loads the collection named by path on every row, as Include asks.</summary>
        internal void Include(List<EntityObject> rows, Type type, string path)
        {
            PropertyInfo navigation = type.GetProperty(path);
            Type dependentType = navigation.PropertyType.GetGenericArguments()[0];
            PropertyInfo foreignKey = ForeignKey(dependentType, type);
            ILookup<object, EntityObject> byKey = Rows(Table(dependentType)).ToLookup(row => foreignKey.GetValue(row));
            PropertyInfo key = Table(type).Key;
            foreach (EntityObject row in rows)
                ((RelatedEnd)navigation.GetValue(row)).Fill(byKey[key.GetValue(row)]);
        }

        /// <summary>
        /// The dependent's property that holds the principal's key: the column of the foreign key
        /// that the store declares from the dependent's table to the principal's. It is read on
        /// the given connection, or else on a new one.
        /// </summary>
        PropertyInfo ForeignKey(Type dependentType, Type principalType, SqliteConnection connection = null)
        {
            var pair = Tuple.Create(dependentType, principalType);
            PropertyInfo foreignKey;
            lock (foreignKeys)
                if (foreignKeys.TryGetValue(pair, out foreignKey))
                    return foreignKey;
            Func<SqliteConnection, string> read = open =>
            {
                using (SqliteCommand command = Command(open, "SELECT [from] FROM pragma_foreign_key_list(@p0) WHERE [table] = @p1",
                    new object[] { Table(dependentType).Name, Table(principalType).Name }))
                    return command.ExecuteScalar() as string;
            };
            string column = connection == null ? Run(read) : read(connection);
            foreignKey = column == null ? null : dependentType.GetProperty(column);
            if (foreignKey == null)
                throw new InvalidOperationException("No relationship between " + dependentType.Name + " and " + principalType.Name + ".");
            lock (foreignKeys)
                foreignKeys[pair] = foreignKey;
            return foreignKey;
        }

        void SetForeignKeys(EntityObject entity, SqliteConnection connection)
        {
            foreach (EntityReference end in entity.References())
                if (end.Assigned != null)
                {
                    PropertyInfo foreignKey = ForeignKey(entity.GetType(), end.Assigned.GetType(), connection);
                    object key = Table(end.Assigned.GetType()).Key.GetValue(end.Assigned);
                    if (!Equals(foreignKey.GetValue(entity), key))
                        foreignKey.SetValue(entity, key);
                }
        }

        int Insert(SqliteConnection connection, EntityObject entity, List<EntityObject> inserted)
        {
            if (entity.State != EntityState.Added || inserted.Contains(entity))
                return 0;
            inserted.Add(entity);
            int written = 0;
            foreach (EntityReference end in entity.References())
                if (end.Assigned != null)
                    written += Insert(connection, end.Assigned, inserted);
            SetForeignKeys(entity, connection);
            EntityTable table = Table(entity.GetType());
            bool storeKey = Equals(table.Key.GetValue(entity), Activator.CreateInstance(table.Key.PropertyType));
            PropertyInfo[] columns = table.Columns.Where(c => !storeKey || c != table.Key).ToArray();
            written += Execute(connection, "INSERT INTO [" + table.Name + "] (" + string.Join(", ", columns.Select(c => "[" + c.Name + "]")) +
                ") VALUES (" + string.Join(", ", columns.Select((c, i) => "@p" + i)) + ")", columns.Select(c => c.GetValue(entity)).ToArray());
            if (storeKey)
                using (SqliteCommand command = Command(connection, "SELECT last_insert_rowid()", new object[0]))
                    table.Key.SetValue(entity, Convert.ChangeType(command.ExecuteScalar(), table.Key.PropertyType, CultureInfo.InvariantCulture));
            return written;
        }

        int Update(SqliteConnection connection, EntityObject entity)
        {
            EntityTable table = Table(entity.GetType());
            PropertyInfo[] columns = table.Columns.Where(c => c != table.Key).Concat(new[] { table.Key }).ToArray();
            return Execute(connection, "UPDATE [" + table.Name + "] SET " + string.Join(", ", columns.Take(columns.Length - 1).Select((c, i) => "[" + c.Name + "] = @p" + i)) +
                " WHERE [" + table.Key.Name + "] = @p" + (columns.Length - 1), columns.Select(c => c.GetValue(entity)).ToArray());
        }

        List<object> Read(Type type, string commandText, object[] parameters)
        {
            return Run(connection =>
            {
                var rows = new List<object>();
                try
                {
                    using (SqliteCommand command = Command(connection, commandText, parameters))
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        PropertyInfo[] properties = Enumerable.Range(0, reader.FieldCount).Select(i => type.GetProperty(reader.GetName(i))).ToArray();
                        while (reader.Read())
                        {
                            object row = Activator.CreateInstance(type);
                            for (int i = 0; i < properties.Length; i++)
                            {
                                PropertyInfo property = properties[i];
                                object value = reader.GetValue(i);
                                Type valueType = property == null ? null : Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                                if (property == null || !property.CanWrite || (value is DBNull && valueType == property.PropertyType && valueType.IsValueType))
                                    continue;
                                property.SetValue(row, value is DBNull ? null : Convert.ChangeType(value, valueType, CultureInfo.InvariantCulture));
                            }
                            rows.Add(row);
                        }
                    }
                }
                catch (SqliteException e)
                {
                    throw new EntityCommandExecutionException(e.Message, e);
                }
                return rows;
            });
        }

        static int Execute(SqliteConnection connection, string commandText, params object[] parameters)
        {
            using (SqliteCommand command = Command(connection, commandText, parameters))
                return command.ExecuteNonQuery();
        }

        static SqliteCommand Command(SqliteConnection connection, string commandText, object[] parameters)
        {
            var command = new SqliteCommand(commandText, connection);
            for (int i = 0; i < parameters.Length; i++)
                command.Parameters.Add(new SqliteParameter("@p" + i, parameters[i] ?? DBNull.Value));
            return command;
        }

        T Run<T>(Func<SqliteConnection, T> work)
        {
            if (Disposed)
                throw new ObjectDisposedException(GetType().Name);
            var connection = new SqliteConnection(Connection.StoreConnectionString);
            using (connection)
            {
                try
                {
                    connection.Open();
                }
                catch (Exception e)
                {
                    throw new EntityException(e.Message, e);
                }
                return work(connection);
            }
        }
    }

    /// <summary>One entity set of a context: its table's name, key and columns, and its rows.</summary>
    internal sealed class EntityTable
    {
        internal readonly string Name;
        internal readonly Type Type;
        internal readonly PropertyInfo Key;
        internal readonly PropertyInfo[] Columns;
        internal readonly List<EntityObject> Rows = new List<EntityObject>();
        internal readonly Dictionary<object, EntityObject> ByKey = new Dictionary<object, EntityObject>();
        internal bool Loaded;

        internal EntityTable(string name, Type type)
        {
            Name = name;
            Type = type;
            Columns = type.GetProperties().Where(p => p.IsDefined(typeof(EdmScalarPropertyAttribute), false)).ToArray();
            Key = Columns.First(p => ((EdmScalarPropertyAttribute)p.GetCustomAttributes(typeof(EdmScalarPropertyAttribute), false)[0]).EntityKeyProperty);
        }
    }
}
