using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;

namespace CyteNo
{
    /// <summary>
    /// The shell's system image list: the icon index of a path, the icon at an index, and drawing
    /// an icon into a device context.
    /// </summary>
    internal sealed class SystemImageList
    {
        private const int SHGFI_SYSICONINDEX = 0x4000, SHGFI_LARGEICON = 0x0, SHGFI_SMALLICON = 0x1, SHGFI_USEFILEATTRIBUTES = 0x10;
        private const int FILE_ATTRIBUTE_NORMAL = 0x80, FILE_ATTRIBUTE_DIRECTORY = 0x10;
        private const int ILD_TRANSPARENT = 0x1;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SHGetFileInfo(string pszPath, int dwFileAttributes, ref SHFILEINFO psfi, int cbFileInfo, int uFlags);

        [DllImport("comctl32.dll")]
        private static extern IntPtr ImageList_GetIcon(IntPtr himl, int i, int flags);

        [DllImport("comctl32.dll")]
        private static extern bool ImageList_Draw(IntPtr himl, int i, IntPtr hdcDst, int x, int y, int fStyle);

        private readonly SysImageListSize size;
        private IntPtr handle;

        internal SystemImageList(SysImageListSize size)
        {
            this.size = size;
        }

        /// <summary>
        /// The index of the path's icon. With forceLoadFromDisk the file itself is read; otherwise
        /// its name alone decides (a name without an extension counts as a folder).
        /// </summary>
        internal int IconIndex(string path, bool forceLoadFromDisk)
        {
            SHFILEINFO info = new SHFILEINFO();
            int flags = SHGFI_SYSICONINDEX | (size == SysImageListSize.smallIcons ? SHGFI_SMALLICON : SHGFI_LARGEICON);
            int attributes = 0;
            if (!forceLoadFromDisk)
            {
                flags |= SHGFI_USEFILEATTRIBUTES;
                attributes = Path.HasExtension(path) ? FILE_ATTRIBUTE_NORMAL : FILE_ATTRIBUTE_DIRECTORY;
            }
            IntPtr list = SHGetFileInfo(path, attributes, ref info, Marshal.SizeOf(info), flags);
            if (list != IntPtr.Zero)
                handle = list;
            return info.iIcon;
        }

        internal Icon Icon(int index)
        {
            IntPtr hIcon = ImageList_GetIcon(handle, index, ILD_TRANSPARENT);
            return hIcon == IntPtr.Zero ? null : System.Drawing.Icon.FromHandle(hIcon);
        }

        internal void DrawImage(IntPtr hdc, int index, int x, int y)
        {
            ImageList_Draw(handle, index, hdc, x, y, ILD_TRANSPARENT);
        }
    }
}
