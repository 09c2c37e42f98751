// Stand-in for the outside library ESRI.ArcGIS.DataSourcesRaster: the namespace that the project imports (a namespace shows in an assembly only through a type).
namespace ESRI.ArcGIS.DataSourcesRaster
{
    internal static class NamespaceMarker
    {
    }
}
