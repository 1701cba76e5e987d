/*
 * Creates a native vertical Win32 scrollbar as a child of a given control and attaches it to this
 * NativeWindow. The window is placed far outside the parent's client area, so it exists without
 * showing. A failed creation raises Win32Exception with the error code read right after the call.
 * A NullReferenceException from the call is rethrown as OutOfMemoryException.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace CyteNo
{
    public sealed class NativeScrollBar : NativeWindow
    {
        private const int WS_CHILD = 0x40000000;
        private const int WS_VISIBLE = 0x10000000;
        private const int SBS_HORZ = 0x0000;
        private const int SBS_VERT = 0x0001;

        /// <summary>
        /// SetLastError = true lets Marshal.GetLastWin32Error report the error from this call.
        /// </summary>
        [DllImport("USER32.DLL", EntryPoint = "CreateWindowEx", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr CreateWindowEx(int exStyle, string className, string windowName, int style,
                                                    int x, int y, int width, int height, HandleRef parent,
                                                    HandleRef menu, HandleRef instance, [MarshalAs(UnmanagedType.AsAny)] object param);

        [DllImport("KERNEL32.DLL", EntryPoint = "GetModuleHandle", CharSet = CharSet.Auto)]
        private static extern IntPtr GetModuleHandle(string moduleName);

        /// <summary>
        /// Reading parent.Handle forces the parent's window handle to be created if it does not
        /// exist yet.
        /// </summary>
        public NativeScrollBar(Control parent)
        {
            //create scrollbar window
            CreateParams CreateScrollParams = new CreateParams();
            CreateScrollParams.Caption = String.Empty;
            CreateScrollParams.ClassName = "SCROLLBAR";
            // At -1000,-1000 a 100x100 window lies wholly outside the parent's visible area, even
            // though WS_VISIBLE is set.
            CreateScrollParams.X = -1000;
            CreateScrollParams.Y = -1000;
            CreateScrollParams.Height = 100;
            CreateScrollParams.Width = 100;
            CreateScrollParams.Parent = parent.Handle;
            CreateScrollParams.Style = WS_CHILD | WS_VISIBLE | SBS_VERT;

            // Passing null returns the handle of the running executable's module, which is used as
            // the window instance.
            IntPtr instance = GetModuleHandle(null);
            IntPtr hWnd = IntPtr.Zero;
            int lastError = 0;

            // Try/catch needed because of known CLR bug that throws a 
            // NullReferenceException
            try
            {
                hWnd = CreateWindowEx(
                    CreateScrollParams.ExStyle, CreateScrollParams.ClassName,
                    CreateScrollParams.Caption, CreateScrollParams.Style,
                    CreateScrollParams.X, CreateScrollParams.Y,
                    CreateScrollParams.Width, CreateScrollParams.Height,
                    new HandleRef(CreateScrollParams, CreateScrollParams.Parent),
                    new HandleRef(null, IntPtr.Zero),
                    new HandleRef(null, instance),
                    CreateScrollParams.Param
                    );
                // Read at once, before any other call can overwrite the thread's last error.
                lastError = Marshal.GetLastWin32Error();
            }
            catch (NullReferenceException)
            {
                // Wrapping the CLR bug manually by catching the exception and turn into 
                // an OutOfMemoryException rather than crashing the app
                throw new OutOfMemoryException("Scrollbar creation raised a NullReferenceException");
            }

            if (hWnd == IntPtr.Zero)
            {
                throw new Win32Exception(lastError, "Scrollbar creation failed");
            }

            // From here on, the window's messages pass through this NativeWindow.
            AssignHandle(hWnd);
        }
    }
}
