/*
 * Exposes the Win32 GetDoubleClickTime call, which returns the system double-click interval in
 * milliseconds.
 */
using System.Runtime.InteropServices;

namespace Esri.ArcGISRuntime.UI
{
    internal static class User32Interop
    {
        [DllImport("user32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
        internal static extern int GetDoubleClickTime();
    }
}
