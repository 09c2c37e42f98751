// Stand-in for the outside library ESRI.ArcGIS.WebServices.TileReader: the namespaces that the project imports (a namespace shows in an assembly only through a type).
namespace ESRI.ArcGIS.WebServices
{
    internal static class NamespaceMarker
    {
    }
}
