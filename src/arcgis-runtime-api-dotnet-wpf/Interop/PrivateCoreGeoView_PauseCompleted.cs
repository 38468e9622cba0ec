/*
 * Parameterless delegate type used for the pause-completed callback.
 */
namespace RuntimeCoreNet
{
    internal delegate void PrivateCoreGeoView_PauseCompleted();
}
