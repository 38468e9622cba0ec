/*
 * Declares a one-byte-marshaled callback delegate and an interface pairing surface lock and unlock
 * requests.
 */
using System.Runtime.InteropServices;

namespace RuntimeCoreNet
{
    internal delegate void PrivateCoreGeoView_LockSurfaceRequested([MarshalAs(UnmanagedType.I1)] bool wasResized);

    internal interface ICoreCallback_GeoView_LockSurface
    {
        void LockSurfaceRequested(bool wasResized);

        void UnlockSurfaceRequested(bool wasResized);
    }
}
