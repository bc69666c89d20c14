using System;
using System.Runtime.InteropServices;

namespace Ixtelin.Daltevia.Common
{
    /// <summary>
    /// Win32 calls used to message the host window.
    /// </summary>
    public static class Interop
    {
        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);
    }
}
