using System;
using System.Windows.Forms;

namespace CyteNo
{
    /// <summary>
    /// The cache of item icons (32 pixels, UniqueIcons) and the file-type names and categories of
    /// extensions.
    /// </summary>
    internal static class IconsCollection
    {
        internal static ImageList UniqueIcons = new ImageList();

        /// <summary>
        /// The UniqueIcons index of the icon shown for items whose own icon is not known.
        /// </summary>
        internal static int DefaultItemIndex;

        /// <summary>
        /// The system image list index of the folder icon.
        /// </summary>
        internal static int FolderIconIndex;

        // Empties the icon cache (MainWindow.3, on refresh); the default icons must stay usable.
        internal static void Clear()
        {
            throw new NotImplementedException("TODO");
        }

        // Loads the fixed icons into UniqueIcons and sets DefaultItemIndex and FolderIconIndex
        // (MainWindow.6, InitializeLayout).
        internal static void LoadExtraIcons()
        {
            throw new NotImplementedException("TODO");
        }

        // The icon index of a path; ItemListView.2 compares it with GetorSetIconIndex's index, the
        // menus use it as the SystemImageIndex of a menu item.
        internal static int GetIconIndex(string path, bool forceLoadFromDisk)
        {
            throw new NotImplementedException("TODO");
        }

        // The UniqueIcons index of the path's icon, adding the icon when it is not there yet; Item2
        // tells whether it was added now (ItemListView.2, UpdateItemIcon).
        internal static Tuple<int, bool> GetorSetIconIndex(string path)
        {
            throw new NotImplementedException("TODO");
        }

        // The readable name of a file type (".txt" -> its type name), for menus and sorting.
        internal static string GetFileTypeName(string extension)
        {
            throw new NotImplementedException("TODO");
        }

        // The category of an extension: one of Commns.FileTypesArray (UiStrings.Images, Music,
        // Videos, ...) or another name for uncategorised types.
        internal static string GetMimeFromExtension(string extension)
        {
            throw new NotImplementedException("TODO");
        }
    }
}
