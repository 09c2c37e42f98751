// Stand-in for the outside library ESRI.ArcGIS.Geodatabase: the namespaces that the project imports (a namespace shows in an assembly only through a type).
namespace ESRI.ArcGIS.Geodatabase
{
    internal static class NamespaceMarker
    {
    }
}
