// Stand-in for the Windows API Code Pack's shell objects (Microsoft.WindowsAPICodePack.Shell),
// which can't be had here. Windows libraries and other virtual shell folders ("::{...}") don't
// exist here, so opening one fails as it does where a library is missing.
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

        internal ShellObject()
        {
        }

        /// <summary>The program only asks for virtual folders ("::{...}"), and none exists here.</summary>
        public static ShellObject FromParsingName(string parsingName)
        {
            throw new FileNotFoundException(null, parsingName);
        }

        public void Dispose()
        {
        }
    }

    public abstract class ShellContainer : ShellObject, IEnumerable<ShellObject>
    {
        public IEnumerator<ShellObject> GetEnumerator()
        {
            return Enumerable.Empty<ShellObject>().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public abstract class ShellFolder : ShellContainer
    {
    }

    /// <summary>A Windows library: none exists here, so Load fails.</summary>
    public sealed class ShellLibrary : ShellContainer
    {
        public static ShellLibrary Load(string libraryName, bool isReadOnly)
        {
            throw new FileNotFoundException(null, libraryName);
        }

        public string DefaultSaveFolder
        {
            get { return null; }
        }
    }
}
