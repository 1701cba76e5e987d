namespace CyteNo {
    /// <summary>
    /// System Image List Size.
    /// </summary>
    public enum SysImageListSize
    {
        
        /// <summary>
        /// Icon size is 32x32 pixels.
        /// </summary>
        largeIcons = 0,
        
        /// <summary>
        /// Icon size is 16x16 pixels.
        /// </summary>
        smallIcons = 1,
        
        /// <summary>
        /// Icon size is 48x48 pixels.
        /// </summary>
        extraLargeIcons = 2,
    }
}
