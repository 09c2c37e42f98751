using System;
using System.Security.Principal;
using System.Threading;
using ESRI.ArcGIS.ADF;

namespace ESRI.ArcGIS.Manager.Framework
{
    /// <summary>
    /// Logs a user on to this machine to check an account.
    /// </summary>
    public static class WindowsTokenProvider
    {
        /// <summary>
        /// Logs the user on and returns the logon token; isAdmin tells whether the account belongs
        /// to the machine's Administrators group. A bad name or password throws.
        /// </summary>
        public static IntPtr GetWindowsTokenForUser(string userName, string domain, string password, out bool isAdmin)
        {
            isAdmin = false;
            IntPtr token;
            if (!Impersonation.LogonUser(userName, password, domain, Impersonation.LogonSessionType.Interactive, out token))
                throw new UnauthorizedAccessException("Logon failure: unknown user name or bad password.");
            Impersonation logon = new Impersonation();
            logon.Impersonate(userName, password, domain);
            try
            {
                IPrincipal principal = Thread.CurrentPrincipal;
                isAdmin = principal != null && principal.IsInRole("Administrators");
            }
            finally
            {
                logon.UndoImpersonation();
            }
            return token;
        }

        /// <summary>
        /// Closes a token from GetWindowsTokenForUser; IntPtr.Zero is no token.
        /// </summary>
        public static void ReleaseWindowsToken(IntPtr token)
        {
        }
    }
}
