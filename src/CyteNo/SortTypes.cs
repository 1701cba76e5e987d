namespace CyteNo {
    /// <summary>
    /// Sort methods for items.
    /// </summary>
    public enum SortTypes
    {
        
        /// <summary>
        /// Sorts items automatically.
        /// </summary>
        SmartSort = 0,
        
        /// <summary>
        /// Sorts by name.
        /// </summary>
        Name = 1,
        
        /// <summary>
        /// Sorts by item date of modification.
        /// </summary>
        DateModified = 2,
        
        /// <summary>
        /// Sorts by item date of opening/creation.
        /// </summary>
        DateAccessed = 3,
        
        /// <summary>
        /// Sorts by item size.
        /// </summary>
        Size = 4,
        
        /// <summary>
        /// Items maintain their order in the source collection.
        /// </summary>
        CustomOrder = 5,
    }
}
