/*
 * Integer codes 0 to 8 that tell apart kinds of folder node, such as fixed, editable, pinned,
 * history or tag.
 */
namespace App {
    internal enum FolderNodeKind
    {
        
        DefaultFixedNode = 0,
        
        DefaultEditableNode = 1,
        
        PinnedNode = 2,
        
        History = 3,
        
        Contextual = 4,
        
        Container = 5,
        
        Subcollection = 6,
        
        SubHistory = 7,
        
        Tag = 8,
    }
}
