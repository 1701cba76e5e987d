// Stand-in for the Windows API Code Pack's shell objects (Microsoft.WindowsAPICodePack.Shell),
// which can't be had here: file-system folders and files by their parsing name. Windows libraries
// and other virtual shell folders ("::{...}") don't exist here, so opening one fails as it does
// where a library is missing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.WindowsAPICodePack.Shell
{
    public class ShellObject : IDisposable
    {
        public string ParsingName { get; private set; }

        public string Name { get; private set; }

        internal ShellObject(string parsingName)
        {
            ParsingName = parsingName;
            Name = Path.GetFileName(parsingName);
        }

        public static ShellObject FromParsingName(string parsingName)
        {
            if (Directory.Exists(parsingName))
                return new ShellFileSystemFolder(Path.GetFullPath(parsingName));
            if (File.Exists(parsingName))
                return new ShellObject(Path.GetFullPath(parsingName));
            throw new FileNotFoundException(null, parsingName);
        }

        public void Dispose()
        {
        }
    }

    public abstract class ShellContainer : ShellObject, IEnumerable<ShellObject>
    {
        internal ShellContainer(string parsingName) : base(parsingName)
        {
        }

        public IEnumerator<ShellObject> GetEnumerator()
        {
            return Directory.GetFileSystemEntries(ParsingName).Select(FromParsingName).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public abstract class ShellFolder : ShellContainer
    {
        internal ShellFolder(string parsingName) : base(parsingName)
        {
        }
    }

    public class ShellFileSystemFolder : ShellFolder
    {
        internal ShellFileSystemFolder(string parsingName) : base(parsingName)
        {
        }
    }

    /// <summary>A Windows library: none exists here, so Load fails.</summary>
    public sealed class ShellLibrary : ShellContainer, IEnumerable<ShellFileSystemFolder>
    {
        ShellLibrary(string name) : base(name)
        {
        }

        public static ShellLibrary Load(string libraryName, bool isReadOnly)
        {
            throw new FileNotFoundException(null, libraryName);
        }

        public string DefaultSaveFolder
        {
            get { return null; }
        }

        public new IEnumerator<ShellFileSystemFolder> GetEnumerator()
        {
            return Enumerable.Empty<ShellFileSystemFolder>().GetEnumerator();
        }
    }
}
