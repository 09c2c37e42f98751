// Stand-in for the outside library ESRI.ArcGIS.GISClient: the namespaces that the project imports (a namespace shows in an assembly only through a type).
namespace ESRI.ArcGIS.GISClient.Config
{
    internal static class NamespaceMarker
    {
    }
}
