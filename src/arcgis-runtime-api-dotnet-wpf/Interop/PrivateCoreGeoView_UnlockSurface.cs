/*
 * Callback delegate that marshals its flag as a one-byte boolean.
 */
using System.Runtime.InteropServices;

namespace RuntimeCoreNet
{
    internal delegate void PrivateCoreGeoView_UnlockSurfaceRequested([MarshalAs(UnmanagedType.I1)] bool wasResized);
}
