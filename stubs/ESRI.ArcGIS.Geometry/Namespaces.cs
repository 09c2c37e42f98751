// Stand-in for the outside library ESRI.ArcGIS.Geometry: the namespaces that the project imports (a namespace shows in an assembly only through a type).
namespace ESRI.ArcGIS.Geometry
{
    internal static class NamespaceMarker
    {
    }
}
