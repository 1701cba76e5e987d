namespace CyteNo {
    using System;
    
    
    /// <summary>
    /// Constants to draw image state.
    /// </summary>
    [global::System.FlagsAttribute()]
    public enum ImageListDrawStateConstants
    {
        
        /// <summary>
        /// The image is drawn by using its colors. If the previous state for this item was ILD_SELECTED or ILS_ALPHA, the new item is blended with the system highlight color. 
        /// </summary>
        ILS_NORMAL = 0,
        
        /// <summary>
        /// Adds a suggested visual for active elements. For example, this value adds a glow effect below the icon, to suggest that the end user is pointing to it. This value is available beginning with Windows XP.
        /// </summary>
        ILS_GLOW = 1,
        
        /// <summary>
        /// Adds a drop shadow effect below icons for selected items. This value is available beginning with Windows XP.
        /// </summary>
        ILS_SHADOW = 2,
        
        /// <summary>
        /// Saturates the icon by increasing each color component of the RGB triplet for each pixel in the icon by 10 percent to a maximum value of 255. This value is available beginning with Windows XP.
        /// </summary>
        ILS_SATURATE = 4,
        
        /// <summary>
        /// If the alpha channel is not used, setting this value makes the image transparent, using a constant alpha value of 127 (50% transparency). If the alpha channel is used, the image alpha values are modified to 50% transparency. This value is available beginning with Windows XP.
        /// </summary>
        ILS_ALPHA = 8,
    }
}
