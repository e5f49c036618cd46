/*
 * Declares user32.dll imports that find a top-level window by class or title and bring it to the
 * foreground.
 */
using System;
using System.Runtime.InteropServices;

namespace vockspace
{
    class WindowsAPI
    {
        [DllImport("user32.dll")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
