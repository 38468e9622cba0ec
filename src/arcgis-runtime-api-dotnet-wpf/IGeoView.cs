/*
 * An empty internal interface: implementing it adds no members to a type.
 */
namespace Esri.ArcGISRuntime.UI.Controls
{
internal interface IGeoView
{
}
}
