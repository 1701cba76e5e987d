using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using App;
using Microsoft.Win32;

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
        /// The UniqueIcons index of the icon shown for items whose own icon is not known (the
        /// first that LoadExtraIcons adds).
        /// </summary>
        internal const int DefaultItemIndex = 0;

        /// <summary>
        /// The system image list index of the folder icon.
        /// </summary>
        internal static int FolderIconIndex;

        /// <summary>
        /// The UniqueIcons index of the icon shown for folders whose own icon is not known (the
        /// second that LoadExtraIcons adds).
        /// </summary>
        private const int defaultFolderIndex = 1;

        private static readonly SystemImageList LargeIcons = new SystemImageList(SysImageListSize.largeIcons);
        private static readonly object IconsLock = new object();

        /// <summary>
        /// The UniqueIcons index of each path asked for since the last Clear, and of each icon
        /// source: the extension for most files, the path itself for folders and for the files
        /// that carry their own icon.
        /// </summary>
        private static readonly Dictionary<string, int> PathIndices = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, int> SourceIndices = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private static readonly string[] OwnIconExtensions = { ".exe", ".ico", Constants.lnkExtension, ".cur", ".ani", ".url" };

        /// <summary>
        /// The category of the extensions the registry tells nothing of, by the perceived types
        /// that Windows gives them.
        /// </summary>
        private static readonly Dictionary<string, string[]> PerceivedTypes = new Dictionary<string, string[]>
        {
            { "image", new[] { ".bmp", ".dib", ".gif", ".jpg", ".jpeg", ".jpe", ".jfif", ".png", ".tif", ".tiff", ".ico", ".wmf", ".emf", ".webp" } },
            { "audio", new[] { ".mp3", ".wav", ".wma", ".aac", ".m4a", ".flac", ".ogg", ".oga", ".opus", ".mid", ".midi", ".aif", ".aiff" } },
            { "video", new[] { ".avi", ".mp4", ".m4v", ".mkv", ".mov", ".mpg", ".mpeg", ".wmv", ".webm", ".flv", ".3gp", ".ogv" } },
            { "system", new[] { ".dll", ".sys", ".drv", ".ini", ".inf", ".cpl", ".ocx", ".msc" } },
            { "compressed", new[] { StringLookup.SafeString(1523), ".rar", ".7z", ".gz", ".tgz", ".tar", ".bz2", ".xz", ".cab", ".z" } },
            { "application", new[] { ".exe", ".com", ".bat", ".cmd", ".msi", ".scr" } }
        };

        // Empties the icon cache (on a refresh of the view); the default icons must stay usable.
        internal static void Clear()
        {
            lock (IconsLock)
            {
                UniqueIcons.Images.Clear();
                PathIndices.Clear();
                SourceIndices.Clear();
                LoadExtraIcons();
            }
        }

        /// <summary>
        /// Puts the default icons of a file and of a folder first in UniqueIcons, and finds the
        /// folder icon of the system image list.
        /// </summary>
        internal static void LoadExtraIcons()
        {
            lock (IconsLock)
            {
                if (UniqueIcons.Images.Count > 0)
                    return;
                UniqueIcons.Images.Add(ImageResources.page);
                UniqueIcons.Images.Add(ImageResources.folder);
                FolderIconIndex = Commns.SystemImageListSmall.IconIndex(Path.GetTempPath(), true);
            }
        }

        /// <summary>
        /// The system image list index of the path's icon (see SystemImageList.IconIndex).
        /// </summary>
        internal static int GetIconIndex(string path, bool forceLoadFromDisk)
        {
            return Commns.SystemImageListSmall.IconIndex(path, forceLoadFromDisk);
        }

        /// <summary>
        /// The UniqueIcons index of the path's icon. Item2 is true the first time the path is
        /// asked for since the last Clear: the item then takes the index. An icon that the system
        /// image list does not give is the default of a file or a folder.
        /// </summary>
        internal static Tuple<int, bool> GetorSetIconIndex(string path)
        {
            lock (IconsLock)
            {
                int index;
                if (PathIndices.TryGetValue(path, out index))
                    return new Tuple<int, bool>(index, false);
                LoadExtraIcons();
                bool isFolder = Directory.Exists(path);
                string extension = Path.GetExtension(path);
                string source = isFolder || OwnIconExtensions.Contains(extension, StringComparer.OrdinalIgnoreCase) ? path : extension;
                if (!SourceIndices.TryGetValue(source, out index))
                {
                    Icon icon = LargeIcons.Icon(LargeIcons.IconIndex(path, true));
                    if (icon != null)
                    {
                        UniqueIcons.Images.Add(icon);
                        index = UniqueIcons.Images.Count - 1;
                    }
                    else
                        index = isFolder ? defaultFolderIndex : DefaultItemIndex;
                    SourceIndices[source] = index;
                }
                PathIndices[path] = index;
                return new Tuple<int, bool>(index, true);
            }
        }

        /// <summary>
        /// The readable name of a file type, from the registry as Windows keeps it (the class that
        /// the extension names); the extension itself when the registry has none.
        /// </summary>
        internal static string GetFileTypeName(string extension)
        {
            string typeName = ClassesRootValue(ClassesRootValue(extension, ""), "");
            return string.IsNullOrEmpty(typeName) ? extension : typeName;
        }

        /// <summary>The string value of a key under HKEY_CLASSES_ROOT; null where there is none.</summary>
        static string ClassesRootValue(string key, string name)
        {
            if (string.IsNullOrEmpty(key))
                return null;
            using (RegistryKey registryKey = Registry.ClassesRoot.OpenSubKey(key))
                return registryKey == null ? null : registryKey.GetValue(name) as string;
        }

        /// <summary>
        /// The category of an extension, one of the type filters of Commns.FileTypesArray: from
        /// the extension's perceived type in the registry, else from the perceived types that
        /// Windows gives the common extensions; "" for a type of no category.
        /// </summary>
        internal static string GetMimeFromExtension(string extension)
        {
            string perceivedType = ClassesRootValue(extension, App.Localizer.GetString(30622))
                ?? PerceivedTypes.FirstOrDefault(p => p.Value.Contains(extension, StringComparer.OrdinalIgnoreCase)).Key;
            switch ((perceivedType ?? "").ToLowerInvariant())
            {
                case "image":
                    return UiStrings.Images;
                case "audio":
                    return UiStrings.Music;
                case "video":
                    return UiStrings.Videos;
                case "system":
                    return UiStrings.System;
                case "compressed":
                    return UiStrings.Compressed;
                case "application":
                    return UiStrings.Applications;
                default:
                    return "";
            }
        }
    }
}
