// Stand-in for the outside library ESRI.ArcGIS.DataSourcesGDB: the namespace that the project imports (a namespace shows in an assembly only through a type).
namespace ESRI.ArcGIS.DataSourcesGDB
{
    internal static class NamespaceMarker
    {
    }
}
