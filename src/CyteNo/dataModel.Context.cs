namespace CyteNo {
    using System.Data.Objects;
    using System.Data.EntityClient;
    
    /// <summary>
    /// Root context for the archive index; exposes one lazily created set per table, and every set
    /// and AddTo method must use the same entity set name as the model.
    /// </summary>
    public sealed class EntityObjectContext : ObjectContext {
        #region Constructors
        
        /// <summary>
        /// Initializes a new EntityObjectContext object using the connection string found in the 'EntityObjectContext' section of the application configuration file.
        /// </summary>
        public EntityObjectContext() : 
                base("name=EntityObjectContext", "EntityObjectContext") {
            // Lazy loading lets navigation properties such as files.data or
            // data.CriticalTimesEntries load on first access, which needs the context to still be
            // open at that point.
            this.ContextOptions.LazyLoadingEnabled = true;
        }
        
        /// <summary>
        /// Initialize a new EntityObjectContext object.
        /// </summary>
        public EntityObjectContext(string connectionString) : 
                base(connectionString, "EntityObjectContext") {
            this.ContextOptions.LazyLoadingEnabled = true;
        }
        
        /// <summary>
        /// Initialize a new EntityObjectContext object.
        /// </summary>
        public EntityObjectContext(EntityConnection connection) : 
                base(connection, "EntityObjectContext") {
            this.ContextOptions.LazyLoadingEnabled = true;
        }
        #endregion

        #region ObjectSet Properties
        
        public ObjectSet<CriticalTimes> CriticalTimes {
            get {
                // The set is created on first use and cached, so repeated reads return the same
                // ObjectSet for this context.
                if ((_CriticalTimes == null)) {
                    _CriticalTimes = base.CreateObjectSet<CriticalTimes>("CriticalTimes");
                }
                return _CriticalTimes;
            }
        }
        private ObjectSet<CriticalTimes> _CriticalTimes;
        
        public ObjectSet<data> data {
            get {
                if ((_data == null)) {
                    _data = base.CreateObjectSet<data>("data");
                }
                return _data;
            }
        }
        private ObjectSet<data> _data;
        
        public ObjectSet<files> files {
            get {
                if ((_files == null)) {
                    _files = base.CreateObjectSet<files>("files");
                }
                return _files;
            }
        }
        private ObjectSet<files> _files;
        
        public ObjectSet<statistics> statistics {
            get {
                if ((_statistics == null)) {
                    _statistics = base.CreateObjectSet<statistics>("statistics");
                }
                return _statistics;
            }
        }
        private ObjectSet<statistics> _statistics;
        
        /// <summary>
        /// The property is named tags but holds TagRecord entities, so the entity set name passed
        /// on creation has to stay "tags" rather than follow the type name.
        /// </summary>
        public ObjectSet<TagRecord> tags {
            get {
                if ((_tags == null)) {
                    // The string must match the entity set name in the model; a mismatch fails
                    // only at run time when the set is first used.
                    _tags = base.CreateObjectSet<TagRecord>("tags");
                }
                return _tags;
            }
        }
        private ObjectSet<TagRecord> _tags;
        
        public ObjectSet<CustomOrder> CustomOrder {
            get {
                if ((_CustomOrder == null)) {
                    _CustomOrder = base.CreateObjectSet<CustomOrder>("CustomOrder");
                }
                return _CustomOrder;
            }
        }
        private ObjectSet<CustomOrder> _CustomOrder;
        #endregion

        #region AddTo Methods
        
        /// <summary>
        /// Deprecated Method for adding a new object to the CriticalTimes EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToCriticalTimes(CriticalTimes criticalTimes) {
            // The object is tracked as Added and is written to the database only when SaveChanges
            // runs.
            base.AddObject("CriticalTimes", criticalTimes);
        }
        
        /// <summary>
        /// Deprecated Method for adding a new object to the data EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddTodata(data data) {
            base.AddObject("data", data);
        }
        
        /// <summary>
        /// Deprecated Method for adding a new object to the files EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddTofiles(files files) {
            base.AddObject("files", files);
        }
        
        /// <summary>
        /// Deprecated Method for adding a new object to the statistics EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddTostatistics(statistics statistics) {
            base.AddObject("statistics", statistics);
        }
        
        /// <summary>
        /// Deprecated Method for adding a new object to the tags EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddTotags(TagRecord tags) {
            // The set name is "tags" while the parameter type is TagRecord, matching the tags
            // property above.
            base.AddObject("tags", tags);
        }
        
        /// <summary>
        /// Deprecated Method for adding a new object to the CustomOrder EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToCustomOrder(CustomOrder customOrder) {
            base.AddObject("CustomOrder", customOrder);
        }
        #endregion
    }
}
