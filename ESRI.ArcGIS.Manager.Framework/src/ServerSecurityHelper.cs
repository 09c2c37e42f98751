using System;
using System.Web;
using ESRI.ArcGIS.ADF.Connection.AGS;
using ESRI.ArcGIS.Server;

namespace ESRI.ArcGIS.Manager.Framework
{
    /// <summary>
    /// The security state of the GIS server the user has logged on to (Session["ArcGISServer"]).
    /// </summary>
    public static class ServerSecurityHelper
    {
        /// <summary>
        /// A connection to the logged-on GIS server; none gives NoSOMConnectionException.
        /// </summary>
        internal static AGSServerConnection Connect()
        {
            HttpContext context = HttpContext.Current;
            string host = context == null || context.Session == null ? null : context.Session["ArcGISServer"] as string;
            if (string.IsNullOrEmpty(host))
                throw new NoSOMConnectionException();
            try
            {
                return new AGSServerConnection(host, null, true);
            }
            catch (Exception ex)
            {
                throw new NoSOMConnectionException(ex.Message, ex);
            }
        }

        public static bool IsSecurityEnabled()
        {
            using (AGSServerConnection connection = Connect())
                return ((IServerObjectAdmin4)connection.ServerObjectAdmin).IsSecurityEnabled;
        }

        /// <summary>
        /// True when some principal is granted the folder (or the service "name.type" in it).
        /// </summary>
        public static bool HasPermissions(string folder, string service)
        {
            string resource = string.IsNullOrEmpty(folder) || folder == "/" ? string.Empty : folder.Trim('/');
            if (!string.IsNullOrEmpty(service))
                resource = resource.Length == 0 ? service : resource + "/" + service;
            using (AGSServerConnection connection = Connect())
                return ((IPermissionsManager)connection.ServerObjectAdmin).GetPrincipalsWithPermissionOnResource(resource, "*").Length > 0;
        }
    }
}
