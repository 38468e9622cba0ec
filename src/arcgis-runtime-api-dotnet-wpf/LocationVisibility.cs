namespace Esri.ArcGISRuntime.UI
{
/// <summary>
/// Visibility of a location or overlay on the view.
/// </summary>
public enum LocationVisibility
{
    Visible,
    Hidden
}
}
