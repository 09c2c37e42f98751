using System;
using ESRI.ArcGIS.Manager.Framework;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// Checks an account against this machine's Administrators group.
    /// </summary>
    internal static class AdminPrivilegeHelper
    {
        /// <summary>
        /// False for a null identity or an account that cannot log on.
        /// </summary>
        public static bool IsUserInBuildInAdminGroup(FIPSCompliantIdentity identity)
        {
            if (identity == null)
                return false;
            try
            {
                bool isAdmin;
                IntPtr token = WindowsTokenProvider.GetWindowsTokenForUser(identity.UserName, identity.Domain, identity.Password, out isAdmin);
                WindowsTokenProvider.ReleaseWindowsToken(token);
                return isAdmin;
            }
            catch
            {
                return false;
            }
        }
    }
}
