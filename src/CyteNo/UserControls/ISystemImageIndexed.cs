namespace CyteNo.UserControls {
    /// <summary>
    /// Implemented by items that draw their icon from the shared system image list.
    /// </summary>
    public interface ISystemImageIndexed {
        
        /// <summary>
        /// Sets / Gets the image list index from the system image list, of the object (or the default if no icon is set).
        /// </summary>
        int SystemImageIndex { get; set; }
    }
}
