using ESRI.ArcGIS.Manager.Framework;

namespace ESRI.ArcGIS.Manager.Security
{
    /// <summary>
    /// The security state of a web application of the instance.
    /// </summary>
    public interface ISecurityHelper
    {
        bool IsSecurityEnabled(ISite site);

        bool HasPermissions(ISite site);
    }
}
