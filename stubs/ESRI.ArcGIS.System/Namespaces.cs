// Stand-in for the outside library ESRI.ArcGIS.System: the namespaces that the project imports (a namespace shows in an assembly only through a type).
namespace ESRI.ArcGIS.esriSystem
{
    internal static class NamespaceMarker
    {
    }
}
