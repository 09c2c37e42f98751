// The namespaces that the Manager's code imports without using anything from them (a namespace
// shows in another assembly only through a type).
namespace ESRI.ArcGIS.ServerManager
{
}

namespace ESRI.ArcGIS.Manager.Persistence
{
}

namespace ESRI.ArcGIS.Manager.HelperClasses
{
}

namespace ESRI.ArcGIS.Manager.ServerManager.Wizards
{
    internal static class NamespaceMarker
    {
    }
}

namespace ESRI.ArcGIS.Manager.ServerManager.ServerManagerUtility
{
    internal static class NamespaceMarker
    {
    }
}
