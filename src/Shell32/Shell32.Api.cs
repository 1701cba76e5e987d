/*
 * Embedded COM interop views of the Windows Shell automation Folder, FolderItem and FolderItems
 * interfaces, matched by GUID through TypeIdentifier instead of a referenced interop assembly. A
 * Folder gives its children as FolderItems, or one child by name as a FolderItem, whose properties
 * report name, path and kind. Each DispId mirrors the dispatch id the shell type library gives
 * that member.
 */
namespace Shell32 {
    using System.Reflection;
    using System.Runtime.InteropServices;
    
    
    [TypeIdentifierAttribute()]
    [DefaultMemberAttribute("Title")]
    [GuidAttribute("BBCBDE60-C3FF-11CE-8350-444553540000")]
    [ComImportAttribute()]
    public interface Folder {
        
        [return: MarshalAsAttribute(UnmanagedType.Interface)]
        [DispIdAttribute(1610743812)]
        FolderItems Items();
        
        [return: MarshalAsAttribute(UnmanagedType.Interface)]
        [DispIdAttribute(1610743813)]
        FolderItem ParseName([InAttribute()] [MarshalAsAttribute(UnmanagedType.BStr)] string bName);
        
        /// <summary>
        /// vItem is marshaled as a VARIANT, so either a path string or a shell item object fits;
        /// vOptions may be left out.
        /// </summary>
        [DispIdAttribute(1610743816)]
        void CopyHere([InAttribute()] [MarshalAsAttribute(UnmanagedType.Struct)] object vItem, [OptionalAttribute()] [InAttribute()] [MarshalAsAttribute(UnmanagedType.Struct)] object vOptions);
        
        /// <summary>
        /// iColumn picks which detail column of vItem comes back as text.
        /// </summary>
        [return: MarshalAsAttribute(UnmanagedType.BStr)]
        [DispIdAttribute(1610743817)]
        string GetDetailsOf([InAttribute()] [MarshalAsAttribute(UnmanagedType.Struct)] object vItem, [InAttribute()] int iColumn);
    }
    
    [TypeIdentifierAttribute()]
    [DefaultMemberAttribute("Name")]
    [GuidAttribute("FAC32C80-CBE4-11CE-8350-444553540000")]
    [ComImportAttribute()]
    public interface FolderItem {
        
        /// <summary>
        /// DispId 0 makes Name the default value, in line with DefaultMember.
        /// </summary>
        string Name {
            [DispIdAttribute(0)]
            [return: MarshalAsAttribute(UnmanagedType.BStr)]
            get;
            [DispIdAttribute(0)]
            [param: InAttribute()]
            [param: MarshalAsAttribute(UnmanagedType.BStr)]
            set;
        }
        
        string Path {
            [DispIdAttribute(1610743812)]
            [return: MarshalAsAttribute(UnmanagedType.BStr)]
            get;
        }
        
        [DispIdAttribute(1610743815)]
        bool IsLink { get; }
        
        [DispIdAttribute(1610743816)]
        bool IsFolder { get; }
        
        [DispIdAttribute(1610743817)]
        bool IsFileSystem { get; }
    }
    
    [TypeIdentifierAttribute()]
    [GuidAttribute("744129E0-CBE5-11CE-8350-444553540000")]
    [ComImportAttribute()]
    public interface FolderItems : System.Collections.IEnumerable {
        
        [DispIdAttribute(1610743808)]
        int Count { get; }
        
        /// <summary>
        /// DispId -4 is the standard new-enum id, so foreach over FolderItems draws on the shell's
        /// own enumerator.
        /// </summary>
        [DispIdAttribute(-4)]
        new System.Collections.IEnumerator GetEnumerator();
    }
}
