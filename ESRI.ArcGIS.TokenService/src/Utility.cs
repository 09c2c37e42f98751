using System;
using System.Web;
using System.Web.Security;

namespace ESRI.ArcGIS.TokenService
{
    /// <summary>
    /// Helpers shared by the token service and the web apps that accept its tokens.
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// The user and the roles that the role provider gives: "user;role1,role2". An unknown user
        /// is "?".
        /// </summary>
        public static string GetUserInfo(string userName)
        {
            if (string.IsNullOrEmpty(userName))
                userName = "?";
            string roles = string.Empty;
            if (userName != "?" && Roles.Enabled)
            {
                try
                {
                    roles = string.Join(",", Roles.GetRolesForUser(userName));
                }
                catch (Exception)
                {
                }
            }
            return userName + ";" + roles;
        }

        /// <summary>
        /// The user that the web server authenticated for this request, as GetUserInfo(string).
        /// </summary>
        public static string GetUserInfo(HttpContext context)
        {
            if (context == null || context.User == null || !context.User.Identity.IsAuthenticated)
                return GetUserInfo((string)null);
            return GetUserInfo(context.User.Identity.Name);
        }

        /// <summary>
        /// Makes an encrypted token safe for a URL or a cookie.
        /// </summary>
        public static string UrlEncodeToken(string token)
        {
            return token.Replace('+', '-').Replace('/', '_').Replace('=', '.');
        }

        public static string UrlDecodeToken(string token)
        {
            return token.Replace('-', '+').Replace('_', '/').Replace('.', '=');
        }
    }
}
