namespace CyteNo {
    using System;
    
    
    /// <summary>
    /// Values that indicate which icon the method should retrieve.
    /// </summary>
    [global::System.FlagsAttribute()]
    public enum ShellIconStateConstants
    {
        
        /// <summary>
        /// Retrieves the normal icon.
        /// </summary>
        ShellIconStateNormal = 0,

        /// <summary>
        /// Retrieves the icon for selected items.
        /// </summary>
        ShellIconStateSelected = 65536,
        
        /// <summary>
        /// Retrieves the icon for open item.
        /// </summary>
        ShellIconStateOpen = 2,
        
        /// <summary>
        /// Retrieves an icon bitmap that is not a standard size. Explorer uses this flag to request large icons from the default icon handler.
        /// </summary>
        ShellIconAddOverlays = 32,
        
        /// <summary>
        /// Retrieves an icon bitmap with a link overlay.
        /// </summary>
        ShellIconStateLinkOverlay = 32768,
    }
}
