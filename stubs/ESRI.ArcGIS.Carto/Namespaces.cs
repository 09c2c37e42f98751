// Stand-in for the outside library ESRI.ArcGIS.Carto: the namespaces that the project imports (a namespace shows in an assembly only through a type).
namespace ESRI.ArcGIS.Carto
{
    internal static class NamespaceMarker
    {
    }
}
