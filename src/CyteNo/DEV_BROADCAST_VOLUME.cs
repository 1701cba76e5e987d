/*
 * Win32 volume broadcast record; its sequential layout lets it be marshaled from unmanaged memory.
 */
namespace CyteNo {
    using System.Runtime.InteropServices;
    
    
    [StructLayout(LayoutKind.Sequential)]
    public struct DEV_BROADCAST_VOLUME {
        
        public int dbcv_size;
        
        public int dbcv_devicetype;
        
        public int dbcv_reserved;
        
        /// <summary>
        /// Bit n stands for drive letter A plus n, so 0x4 means C.
        /// </summary>
        public int dbcv_unitmask;
    }
}
