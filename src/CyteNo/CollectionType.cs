/*
 * Marks a collection as normal or as a Recycle, Frequent, Recent or Templates collection.
 */
namespace CyteNo {
    public enum CollectionType
    {
        
        Normal = 0,
        
        Recycle = 1,
        
        Frequent = 2,
        
        Recent = 3,
        
        Templates = 4,
    }
}
