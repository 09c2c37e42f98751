// Stand-in for the outside library ESRI.ArcGIS.GlobeCore: the namespaces that the project imports (a namespace shows in an assembly only through a type).
namespace ESRI.ArcGIS.GlobeCore
{
    internal static class NamespaceMarker
    {
    }
}
