// Stand-in for the outside library ESRI.ArcGIS.ADF: the namespaces that the project imports (a namespace shows in an assembly only through a type).
namespace ESRI.ArcGIS.ADF.Connection
{
    /// <summary>
    /// Each namespace in this stub holds only this empty internal class, so a using directive for
    /// it compiles but no public type can be reached through it, unlike ESRI.ArcGIS.ADF, whose
    /// namespaces carry public classes.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}

namespace ESRI.ArcGIS.ADF.Connection.Local
{
    internal static class NamespaceMarker
    {
    }
}

namespace ESRI.ArcGIS.ADF.Local
{
    internal static class NamespaceMarker
    {
    }
}

namespace ESRI.ArcGIS.ADF.ArcMap.Serialization
{
    internal static class NamespaceMarker
    {
    }
}

namespace ESRI.ArcGIS.ADF.CachedMapServer
{
    internal static class NamespaceMarker
    {
    }
}

namespace ESRI.ArcGIS.ADF.MapServer
{
    internal static class NamespaceMarker
    {
    }
}

namespace ESRI.ArcGIS.ADF.MapServer.Serialization.Json
{
    internal static class NamespaceMarker
    {
    }
}

namespace ESRI.ArcGIS.ADF.Nas.REST
{
    internal static class NamespaceMarker
    {
    }
}

namespace ESRI.ArcGIS.ADF.Nas.REST.CachedMapServer
{
    internal static class NamespaceMarker
    {
    }
}

namespace ESRI.ArcGIS.ADF.Nas.REST.GPServer
{
    internal static class NamespaceMarker
    {
    }
}

namespace ESRI.ArcGIS.ADF.Nas.REST.GeocodeServer
{
    internal static class NamespaceMarker
    {
    }
}

namespace ESRI.ArcGIS.ADF.Nas.REST.MapServer
{
    internal static class NamespaceMarker
    {
    }
}

namespace ESRI.ArcGIS.ADF.Nas.REST.MobileServer
{
    internal static class NamespaceMarker
    {
    }
}

namespace ESRI.ArcGIS.ADF.Web
{
    internal static class NamespaceMarker
    {
    }
}

namespace ESRI.ArcGIS.ADF.Web.Common.Application
{
    internal static class NamespaceMarker
    {
    }
}

namespace ESRI.ArcGIS.ADF.Web.Common.Utility
{
    internal static class NamespaceMarker
    {
    }
}

namespace ESRI.ArcGIS.ADF.Web.DataSources.AGS
{
    internal static class NamespaceMarker
    {
    }
}

namespace ESRI.ArcGIS.ADF.Web.DataSources.ArcGISServer
{
    internal static class NamespaceMarker
    {
    }
}

namespace ESRI.ArcGIS.ADF.Web.DataSources.Graphics
{
    internal static class NamespaceMarker
    {
    }
}

namespace ESRI.ArcGIS.ADF.Web.DataSources.SOM
{
    internal static class NamespaceMarker
    {
    }
}

namespace ESRI.ArcGIS.ADF.Web.Display.Drawing
{
    internal static class NamespaceMarker
    {
    }
}

namespace ESRI.ArcGIS.ADF.Web.Display.Renderer
{
    internal static class NamespaceMarker
    {
    }
}

namespace ESRI.ArcGIS.ADF.Web.Display.Symbol
{
    internal static class NamespaceMarker
    {
    }
}

namespace ESRI.ArcGIS.ADF.Web.Geometry
{
    internal static class NamespaceMarker
    {
    }
}

namespace ESRI.ArcGIS.ADF.Web.UI.WebControls
{
    internal static class NamespaceMarker
    {
    }
}

namespace ESRI.ArcGIS.Common.Logging
{
    internal static class NamespaceMarker
    {
    }
}
