/*
 * Wraps a top-level window found by its exact title, so that it can be passed wherever WinForms
 * expects an IWin32Window, such as the owner of a dialog.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace PST_Mover_for_Outlook
{
    internal class OutlookWin32Window : IWin32Window
    {
        private IntPtr _windowsHandle = IntPtr.Zero;
        public IntPtr Handle
        {
            get
            {
                return _windowsHandle;
            }
        }

        public OutlookWin32Window(string caption)
        {
            // Passing null as the class name matches a window of any class. FindWindow returns
            // zero when no window has this caption, and Handle then stays IntPtr.Zero.
            _windowsHandle = FindWindow(null, caption);
        }

        [DllImport("user32")]
        private static extern IntPtr FindWindow(String lpClassName, String lpWindowName);
    }
}
