// Namespaces of the framework that the code imports but takes no type from.
namespace ESRI.ArcGIS.Manager.Framework.Web.UI
{
    internal static class NamespaceMarker
    {
    }
}

namespace ESRI.ArcGIS.Manager.Framework.Web.TabbedPanelControl
{
    internal static class NamespaceMarker
    {
    }
}

namespace ESRI.ArcGIS.Manager.Framework.WebControls
{
    internal static class NamespaceMarker
    {
    }
}
