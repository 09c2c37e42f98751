// Stand-in for the outside library ESRI.ArcGIS.Server: the namespaces that the project imports (a namespace shows in an assembly only through a type).
namespace ESRI.ArcGIS.Server.WebServices.Rest
{
    internal static class NamespaceMarker
    {
    }
}
