namespace Esri.ArcGISRuntime.Mapping
{
/// <summary>
/// An immutable, and so thread-safe, viewpoint: the map location at the center of the view, the scale and the rotation.
/// </summary>
public sealed class Viewpoint
{
#region Constructors

    /// <param name="centerX">X of the center, in map units.</param>
    /// <param name="centerY">Y of the center, in map units.</param>
    /// <param name="scale">The scale, the N of 1:N.</param>
    /// <param name="rotation">The rotation of the map on screen, in degrees clockwise.</param>
    public Viewpoint(double centerX, double centerY, double scale, double rotation = 0)
    {
        CenterX = centerX;
        CenterY = centerY;
        Scale = scale;
        Rotation = rotation;
    }

#endregion Constructors

#region Properties

    public double CenterX { get; }

    public double CenterY { get; }

    public double Scale { get; }

    public double Rotation { get; }

#endregion Properties
}
}
