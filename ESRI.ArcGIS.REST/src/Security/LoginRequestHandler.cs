/*
 * Handles the login form for REST services and the admin area. The constructor either prepares an
 * HTTPS redirect when the configuration requires SSL, or reads username, password and redirect
 * target from the posted form. Validate replaces a redirect target that IsLocalRedirect rejects
 * with a default, then checks the credentials. Admin logins are checked through a server
 * connection and an admin token; other logins go through the membership provider or a Windows
 * logon. On success cookies are set and base.RedirectUrl is filled; otherwise Validate returns
 * false. GetFormatter always returns a LoginHtmlFormatter.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Runtime.InteropServices;

namespace ESRI.ArcGIS.REST.Security
{
    internal class LoginRequestHandler : RequestHandler
    {
        /// <summary>
        /// Target after a successful login. This class's RedirectUrl property returns it and hides
        /// the base property, so code holding a RequestHandler reference sees base.RedirectUrl
        /// instead.
        /// </summary>
        private string redirectUrl;
        private string username;
        private string password;
        private bool isAdminLogin;
        private bool isAccountLocked;

        public LoginRequestHandler(HttpContext context, bool isAdminLogin)
            : base(context, null)
        {
            // When the HTTPS redirect is prepared, username, password and redirect target are left
            // unset.
            if (this.RestConfig.UseSslForLoginAndAdmin && context.Request.Url.Scheme != "https")
            {
                string host = RestUtils.GetHost(context);
                int index = host.IndexOf(':');
                if (index > 0)
                {
                    host = host.Substring(0, index);
                }

                if (this.RestConfig.SslPort != 443)
                {
                    host = string.Format("{0}:{1}", host, this.RestConfig.SslPort);
                }

                base.RedirectUrl = string.Format("https://{0}{1}", host, context.Request.Url.PathAndQuery);
            }
            else
            {
                this.isAdminLogin = isAdminLogin;
                username = context.Request.Form["username"];
                password = context.Request.Form["password"];
                // A posted redirect wins; otherwise admin logins start with an empty target and
                // others with the services application path, and an empty result falls back to
                // AdminPath.
                redirectUrl = context.Request.Form["redirect"] ?? (isAdminLogin ? "" : ServicesApplicationPath);
                if (string.IsNullOrEmpty(redirectUrl))
                {
                    redirectUrl = AdminPath; // default to the Admin directory
                }
            }            
        }

        public override bool CanExecute()
        {
            return this.Errors.Count <= 0;
        }

        protected override void ProcessQueryParameter(string name, string value)
        {
            // Both redirect and ReturnUrl overwrite whatever target redirectUrl held.
            if ((string.Compare(name, "redirect", true) == 0) || (string.Compare(name, "ReturnUrl", true) == 0))
            {
                redirectUrl = value;
            }
            else
            {
                base.ProcessQueryParameter(name, value);
            }
        }

        public string UserName
        {
            get
            {
                return this.username;
            }
        }

        public string RedirectUrl
        {
            get
            {
                return this.redirectUrl;
            }
        }

        public bool IsAdminLogin
        {
            get
            {
                return this.isAdminLogin;
            }
        }

        public bool IsAccountLocked
        {
            get
            {
                return this.isAccountLocked;
            }
        }

        protected override ResponseFormatter GetFormatter()
        {
            return new LoginHtmlFormatter(this);
        }

        internal bool Validate()
        {
            // A base redirect already set means the constructor chose the HTTPS redirect, so no
            // credentials are checked.
            if (!string.IsNullOrEmpty(base.RedirectUrl))
            {
                return false;
            }

            // A rejected target is replaced by the same default the constructor uses.
            if (!IsLocalRedirect(redirectUrl))
            {
                redirectUrl = isAdminLogin ? "" : ServicesApplicationPath;
                if (string.IsNullOrEmpty(redirectUrl))
                {
                    redirectUrl = AdminPath; // default to the Admin directory
                }
            }

            if (!string.IsNullOrEmpty(this.username) && !string.IsNullOrEmpty(this.password))
            {
                if (isAdminLogin)
                {
                    return ValidateForAdminRequest();
                }
                else
                {
                    return ValidateNonAdminRequest();
                }
            }
            else
            {
                // A missing username or password removes this login's cookie from the response and
                // fails.
                this.Context.Response.Cookies.Remove(this.CookieName);
                return false;
            }
        }

        private bool IsLocalRedirect(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return false;
            }
            foreach (char c in url)
            {
                if (c < ' ' || c == '\\')
                {
                    return false;
                }
            }
            // A leading // would be read as a host name, so such URLs are rejected before the
            // relative-URL check.
            if (url.StartsWith("//"))
            {
                return false;
            }

            Uri uri;
            if (!Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out uri))
            {
                return false;
            }
            if (!uri.IsAbsoluteUri)
            {
                return true;
            }
            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
            {
                return false;
            }

            string host = RestUtils.GetHost(this.Context) ?? "";
            int index = host.IndexOf(':');
            if (index > 0)
            {
                host = host.Substring(0, index);
            }
            return string.Compare(uri.Host, this.Context.Request.Url.Host, true) == 0 ||
                string.Compare(uri.Host, host, true) == 0;
        }

        private string CookieName
        {
            get
            {
                // Admin and non-admin logins store their tokens under different cookie names.
                return isAdminLogin ? "a" : "agstoken";
            }
        }

        private string SSLCookieName
        {
            get
            {
                return "agstoken2";
            }
        }

        private bool ValidateForAdminRequest()
        {
            try
            {
                // Test for valid username and password.
                string[] tokens = this.username.Split('\\');
                ESRI.ArcGIS.ADF.Identity identity = tokens.Length == 2 ? new ESRI.ArcGIS.ADF.Identity(tokens[1], this.password, tokens[0]) : new ESRI.ArcGIS.ADF.Identity(this.username, this.password, null);
                using (ESRI.ArcGIS.ADF.Connection.AGS.AGSServerConnection agsServerConnection = new ESRI.ArcGIS.ADF.Connection.AGS.AGSServerConnection(this.RestAppConfig.RestConfig.GISServer.ServerName, identity, true))
                {
                    ESRI.ArcGIS.Server.IServerObjectAdmin4 soa4 = agsServerConnection.ServerObjectAdmin as ESRI.ArcGIS.Server.IServerObjectAdmin4;

                    bool isSecurityEnabled = soa4.IsSecurityEnabled;

                    AdminToken adminToken = new AdminToken(this.username, this);
                    bool success = false;
                    try
                    {
                        // A RestException from the token check is recorded in Errors and leaves
                        // success false.
                        success = adminToken.IsValid();
                    }
                    catch (RestException ex)
                    {
                        Errors.Add(ex.Message);
                    }

                    if (success)
                    {
                        // The cookie holds the admin token's string form, and setting
                        // base.RedirectUrl makes the HTTP handler redirect after the request.
                        Context.Response.Cookies.Add(new HttpCookie(CookieName, adminToken.ToString()));
                        base.RedirectUrl = redirectUrl;
                        return true;
                    }

                    // Reaching here means the token was not valid; the empty catch below turns
                    // this into a false result.
                    throw new Exception();
                }
            }
            catch { }
            return false;
        }

        private bool ValidateNonAdminRequest()
        {
            try
            {
                // Check credentials against the default membership provider
                // which typically will be the ArcGISRestMembershipProvider. The
                // MembershipProvider will get set to ArcGISRestMembershipProvider
                // if the ESRI.ArcGIS.Services/RestApp MembershipProvider is configured
                if (this.AuthenticateUser())
                {                   
                    // Create token generated by this web app
                    ESRI.ArcGIS.TokenService.Token token = new ESRI.ArcGIS.TokenService.Token(
                        this.username, this.password, this.TokenClientID, null
                    );
                    // Two tokens are issued, one for the application's full path and one for its
                    // SSL path, stored in separate cookies.
                    Context.Response.Cookies.Add(new HttpCookie(CookieName, token.ToString()));

                    // Create ssl token generated by this web app
                    token = new ESRI.ArcGIS.TokenService.Token(
                        this.username, this.password, this.SSLTokenClientID, null
                    );
                    Context.Response.Cookies.Add(new HttpCookie(this.SSLCookieName, token.ToString()));

                    base.RedirectUrl = redirectUrl;
                    return true;
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// With a membership provider configured, it validates there and, on failure, records
        /// whether the account is locked out. Otherwise it logs on as a Windows account and on
        /// success rewrites a name without a domain to MACHINE\name.
        /// </summary>
        private bool AuthenticateUser()
        {
            if (this.RestAppConfig.IsMembershipProviderConfigured)
            {                
                // Use the provider to authenticate the user
                bool isValidUser = Membership.ValidateUser(username, password);
                
                // Reset before each check so the lockout flag reflects only this attempt.
                isAccountLocked = false;
                if (!isValidUser)
                {
                    try
                    {
                        // See if the account is locked out.
                        MembershipUser user = Membership.GetUser(username, false /* don't update last activity date */);
                        if (user != null && user.IsLockedOut)
                        {
                            isAccountLocked = true;
                        }
                    }
                    catch { }
                }
                return isValidUser;
            } 
            else
            {        
                // Try to authenticate with a domain or local machine account
                try
                {
                    // Determine the authentication type, NT or Local
                    string domain = null;
                    string acct = username;
                    int slashIndex = username.IndexOf("\\");
                    if (slashIndex != -1)
                    {
                        domain = username.Substring(0, slashIndex);
                        acct = username.Substring(slashIndex + 1);
                    }
                    else
                    {
                        acct = username;
                    }

                    // Authenticate the user against the domain or local machine accounts
                    IntPtr tokenHandle;
                    bool success = ESRI.ArcGIS.ADF.Impersonation.LogonUser(
                        acct, password, domain,
                        ESRI.ArcGIS.ADF.Impersonation.LogonSessionType.Interactive, out tokenHandle
                    );
                    // Only the success flag is used, so the logon token handle is closed right
                    // away.
                    if (tokenHandle != IntPtr.Zero)
                    {
                        CloseHandle(tokenHandle);
                    }

                    // Change the username to match the user token used by ESRI.ArcGIS.REST.Security.Token
                    if (success && slashIndex == -1)
                    {
                        username = string.Format("{0}\\{1}", System.Environment.MachineName, username);
                    }

                    return success;
                }
                catch (Exception e) {
                    Logger.Error("Error authenticating user " + username, e);
                }
                // Exceptions during the Windows logon are logged with the username and count as a
                // failed login.
                return false;
            }
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        private string TokenClientID
        {
            get
            {
                // Token client ids are ref. followed by the application's full path;
                // SSLTokenClientID uses the SSL path the same way.
                return string.Format("ref.{0}", this.ApplicationFullPath);
            }
        }

        private string SSLTokenClientID
        {
            get
            {
                return string.Format("ref.{0}", this.SSLApplicationFullPath);
            }
        }

        public override ResponseCacheMode ResponseCacheMode
        {
            get
            {
                // Login responses are never cached.
                return ResponseCacheMode.NONE;
            }
        }
    }
}
