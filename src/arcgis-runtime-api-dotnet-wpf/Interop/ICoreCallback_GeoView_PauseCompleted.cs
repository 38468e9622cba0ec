/*
 * Declares a single callback raised when a pause request has completed.
 */
namespace RuntimeCoreNet
{
    internal interface ICoreCallback_GeoView_PauseCompleted
    {
        void PauseCompleted();
    }
}
