// Page-side declarations of the Manager web app that its code-behind names: the application class
// that the pages' ApplicationInstance properties cast to, and the namespaces that only appear in
// the pages' using lines.
namespace ASP
{
    /// <summary>
    /// The Manager web app's application class as the pages' ApplicationInstance names it.
    /// </summary>
    public class global_asax : System.Web.HttpApplication
    {
    }
}

namespace ESRI.ArcGIS.Manager.Web { }
namespace ESRI.ArcGIS.Manager.Web.SeamlessPage { }
namespace ESRI.ArcGIS.Manager.Web.Diagnostics { }
namespace ESRI.ArcGIS.Manager.Web.Security { }
namespace ESRI.ArcGIS.Manager.Web.Theme { }
namespace ESRI.ArcGIS.Manager.Common.Model.ViewModel { }
namespace ESRI.ArcGIS.Manager.Resources { }
