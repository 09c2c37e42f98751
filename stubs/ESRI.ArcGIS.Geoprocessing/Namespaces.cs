// Stand-in for the outside library ESRI.ArcGIS.Geoprocessing: the namespace that the project imports (a namespace shows in an assembly only through a type).
namespace ESRI.ArcGIS.Geoprocessing
{
    internal static class NamespaceMarker
    {
    }
}
