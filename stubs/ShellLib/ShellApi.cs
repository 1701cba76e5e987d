// Stand-in for ShellLib's ShellApi (the Windows shell's ShellExecuteEx), which can't be had here.
// Opens the file as the desktop does, through Process.Start with UseShellExecute (xdg-open on
// Mono).
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace ShellLib
{
    public class ShellApi
    {
        [Flags]
        public enum ShellExecuteMaskFlags : uint
        {
            SEE_MASK_INVOKEIDLIST = 0x0000000C
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SHELLEXECUTEINFO
        {
            public UInt32 cbSize;
            public ShellExecuteMaskFlags fMask;
            public string lpVerb;
            public string lpFile;
            public int nShow;
        }

        /// <summary>Returns false when the file can't be opened.</summary>
        public static bool ShellExecuteExW(ref SHELLEXECUTEINFO lpExecInfo)
        {
            try
            {
                using (Process.Start(new ProcessStartInfo(lpExecInfo.lpFile) { UseShellExecute = true, Verb = lpExecInfo.lpVerb }))
                    return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
