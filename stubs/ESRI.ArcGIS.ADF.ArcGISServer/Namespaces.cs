// Stand-in for the outside library ESRI.ArcGIS.ADF.ArcGISServer: the namespaces that the project imports (a namespace shows in an assembly only through a type).
namespace ESRI.ArcGIS.ADF.ArcGISServer.Reflection
{
    internal static class NamespaceMarker
    {
    }
}
