using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.ADF.Connection.AGS;
using ESRI.ArcGIS.Server;

namespace ESRI.ArcGIS.Manager.Framework
{
    /// <summary>
    /// Checks an account against the GIS server's administrators (the agsadmin group).
    /// </summary>
    public static class AGSAdminAuthHelper
    {
        /// <summary>
        /// True when the account logs on to the GIS server on this host and the server counts it
        /// as an administrator; false for a bad logon or an unreachable server.
        /// </summary>
        public static bool IsUserIn_agsadmin_Group(string userName, string domain, string password, string somHost)
        {
            try
            {
                using (AGSServerConnection connection = new AGSServerConnection(somHost, new Identity(userName, password, domain), true))
                {
                    IServerObjectAdmin7 admin = connection.ServerObjectAdmin as IServerObjectAdmin7;
                    return admin != null && admin.IsAdminUser(string.IsNullOrEmpty(domain) ? userName : domain + "\\" + userName);
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
