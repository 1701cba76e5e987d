using System.Drawing;

namespace CyteNo
{
    /// <summary>
    /// The program's pictures, icons and fixed names. The pictures are blank placeholders of the
    /// sizes the code draws them at.
    /// </summary>
    internal static class ImageResources
    {
        /// <summary>
        /// These are constants, so their values are compiled into the code that uses them.
        /// </summary>
        internal const string CompanyName = "CyteNo";
        internal const string PathName = "Desk and Archive";

        /// <summary>
        /// Each picture is a 16x16 bitmap shared by every user: 256 pixels in the default 32-bit
        /// ARGB format, 1,024 bytes, all transparent. Drawing on one or disposing it changes it
        /// everywhere it is used.
        /// </summary>
        internal static readonly Bitmap RAM = new Bitmap(16, 16);
        internal static readonly Bitmap application = new Bitmap(16, 16);
        internal static readonly Bitmap arrow_left = new Bitmap(16, 16);
        internal static readonly Bitmap arrow_lefttab = new Bitmap(16, 16);
        internal static readonly Bitmap arrow_right = new Bitmap(16, 16);
        internal static readonly Bitmap arrow_righttab = new Bitmap(16, 16);
        internal static readonly Bitmap filter = new Bitmap(16, 16);
        internal static readonly Bitmap go = new Bitmap(16, 16);
        internal static readonly Bitmap page = new Bitmap(16, 16);
        internal static readonly Bitmap reminder = new Bitmap(16, 16);
        internal static readonly Bitmap starEmpty = new Bitmap(16, 16);
        internal static readonly Bitmap notifyClose = new Bitmap(16, 16);
        internal static readonly Bitmap notifyCloseHover = new Bitmap(16, 16);
        internal static readonly Bitmap notifyClosePress = new Bitmap(16, 16);
        internal static readonly Bitmap folder = new Bitmap(16, 16);
        internal static readonly Bitmap disk = new Bitmap(16, 16);
        internal static readonly Bitmap archive = new Bitmap(16, 16);
        internal static readonly Bitmap recent = new Bitmap(16, 16);
        internal static readonly Bitmap recycle = new Bitmap(16, 16);
        internal static readonly Bitmap frequency = new Bitmap(16, 16);
        internal static readonly Bitmap items = new Bitmap(16, 16);
        internal static readonly Bitmap bookmarks = new Bitmap(16, 16);
        internal static readonly Bitmap desk = new Bitmap(16, 16);
        internal static readonly Bitmap cd = new Bitmap(16, 16);
        internal static readonly Bitmap network = new Bitmap(16, 16);
        internal static readonly Bitmap share = new Bitmap(16, 16);
        internal static readonly Bitmap usb = new Bitmap(16, 16);
        internal static readonly Bitmap folder_up = new Bitmap(16, 16);
        internal static readonly Bitmap folderLook = new Bitmap(16, 16);
        internal static readonly Bitmap page2 = new Bitmap(16, 16);
        internal static readonly Bitmap calendar = new Bitmap(16, 16);
        internal static readonly Bitmap pin = new Bitmap(16, 16);
        internal static readonly Bitmap contextual = new Bitmap(16, 16);
        internal static readonly Bitmap old = new Bitmap(16, 16);
        internal static readonly Bitmap bullet = new Bitmap(16, 16);
        internal static readonly Bitmap tag = new Bitmap(16, 16);

        /// <summary>
        /// Each icon comes from its own Blank() call, so the three hold separate handles.
        /// </summary>
        internal static readonly Icon undo = Blank();
        internal static readonly Icon check = Blank();
        internal static readonly Icon folder_icon = Blank();

        /// <summary>
        /// GetHicon makes an icon handle with its own copy of the pixels, so the bitmap can be
        /// disposed as soon as the handle exists.
        /// </summary>
        private static Icon Blank()
        {
            using (Bitmap bitmap = new Bitmap(16, 16))
                return Icon.FromHandle(bitmap.GetHicon());
        }
    }
}
