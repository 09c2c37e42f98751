using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Configuration;
using System.Security.Principal;
using System.Web.Security;
using System.Web;
using ESRI.ArcGIS.TokenService;

namespace ESRI.ArcGIS.REST.Security
{
    /// <summary>
    /// Represents an http filter for determing whether a user can access an admin, service, or tile resource.  
    /// For services and tiles, the permissions are based on the ArcGIS server's permissions model.
    /// </summary>
    internal class SecurityFilter
    {
        /// <summary>
        /// Performs the necessary work to determine whether access to a resource is authorized.  If the user is authorized to 
        /// access a service, an optional HTTP session cookie (.ASPXAUTH) is created which contains the user's name and roles.  
        /// If the user's role membership changes, the new roles are not updated within the cookie, therefore the user will have to 
        /// log off and back on again (which will regenerate the cookie).
        /// </summary>
        /// <param name="context">http context for the current request</param>
        public static void DoFilter(HttpContext context)
        {
            // Disable Outgoing caching
            RestRequest rreq = RestRequest.GetRestRequest(context);
            RequestType reqType = rreq.RequestType;

            // Admin access will always require a token. The ability to disable security will not 
            // apply to gaining admin access.  Admin permissions will use roles/users defined in
            // ADF's web.config file.
            if (reqType == RequestType.admin)
            {
                // Admin requests are never cached and are checked before the configuration is
                // read. Turning security off therefore never opens the admin pages.
                context.Response.Cache.SetCacheability(System.Web.HttpCacheability.NoCache);

                DoAdminFilter(context, rreq);
                return;
            }

            RestAppConfig config = RestUtils.GetRestAppConfig(context);
            // With no configuration, or with security disabled, every non-admin request passes
            // with no check and no cache header.
            if (config == null || !config.SecurityEnabled)
                return;

            if (reqType == RequestType.tile)
            {
                DoTileFilter(context, rreq, config);
            }
            else
            {
                // Don't allow transparent proxies or servers to cache this response because multiple 
                // users can be logged in but return different responses.  A simple browser refresh when the 
                // users are switched would cause the resource to be retrieved from cache if it is allowed
                context.Response.Cache.SetCacheability(System.Web.HttpCacheability.Private);

                // Requests that are neither tiles nor services only get the private cache header
                // and are not checked.
                if (reqType == RequestType.services)
                {
                    // If token is being used, grab related information which identifies the user.
                    // When token is not required, anyone can access the REST API and resources unless
                    // IIS authentication has been enabled. 
                    if (config.RequireToken)
                        DoServiceFilterToken(context, rreq);
                    else
                        DoServiceFilterIIS(context, rreq);
                }                
            }
        }

        /// <summary>
        /// Performs the work to determine whether admin access is allowed.  Admin token must exist for access.
        /// </summary>
        /// <param name="context">The http context for the current request</param>
        /// <param name="rreq">The REST request</param>
        private static void DoAdminFilter(HttpContext context, RestRequest rreq)
        {
            // Admin filter requirements:
            // - must allow access to generateToken resource.  otherwise, we have a deadlock scenario.
            // - if admin token exists, is valid, and authorized to resource then allow access
            // - if token exists but access not allowed or has expired, clear out token

            string adminResource = string.Empty;
            if (rreq.UriTokens.Count > 0)
            {
                adminResource = rreq.UriTokens[rreq.UriTokens.Count - 1];
                // These resources must stay reachable without an admin token, because they are how
                // a token is obtained. Only the last path segment is compared, and case is
                // ignored.
                if (string.Compare(adminResource, "generateToken", true) == 0 || string.Compare(adminResource, "login", true) == 0 || string.Compare(adminResource, "logout", true) == 0)
                {
                    return;
                }
            }

            string format = rreq.Format;
            AdminToken atoken = RestUtils.GetAdminToken(context.Request);
            if (atoken != null)
            {
                Boolean tokenIsValid = false;
                try
                {
                    // An exception from IsValid counts as an invalid token, so the token is
                    // cleared below instead of failing the request.
                    tokenIsValid = atoken.IsValid();
                }
                catch (RestException)
                {}

                if (tokenIsValid)
                    return;

                RestUtils.ClearToken("a");
            }

            // Non-html requests get a 401 and html requests are sent to the admin login page. A
            // non-html "clear" request with no valid token gets neither and passes through.
            if (format != "html" && string.Compare(adminResource, "clear", true) != 0)
            {
                throw new HttpException(401, RestUtils.GetString("Rest_UnauthorizedAccess"));
            }
            else if (format == "html")
            {
                // if token is invalid, redirect to login.  
                string redirectUrl = string.Format("{0}/{1}/{2}?{3}={4}",
                    context.Request.ApplicationPath,
                    "admin",
                    "login",
                    "redirect",
                    GetLoginRedirectUrl(context));

                context.Response.Redirect(redirectUrl);
                // End stops any further processing of this request once the redirect has been
                // written.
                context.Response.End();
            }
        }

        /// <summary>
        /// Validates the token that the client passes on the URL or in the HTTP header starting at index 4.  If invalid, 
        /// the token prefix will be removed from the URL name.  For JSON requests, 
        /// an exception will be thrown.  For Html request, the user will be automatically redirected to the Login page.
        /// </summary>
        /// <param name="context">The http context for the current request</param>
        /// <param name="rreq">The REST request</param>
        private static void DoServiceFilterToken(HttpContext context, RestRequest rreq)
        {
            string format = rreq.Format;
            ESRI.ArcGIS.TokenService.Token token = null;
            try
            {
                // If the token cannot be built, the stored token is cleared, the request is
                // flagged invalidToken, and token stays null. The request then falls through to
                // the anonymous check.
                token = new ESRI.ArcGIS.TokenService.Token(false);
            }
            catch (Exception)
            {
                RestUtils.ClearToken("agstoken");
                context.Items["invalidToken"] = true;
            }

            // If token is null, then make sure the anonymous user has acccess.  This situation happens when token 
            // exists but has not been validated (see ESRI.ArcGIS.TokenService.IToken.IsValid()). 
            if (token != null)
            {
                // Store token for later use.  The asynchronous IIS cache invalidation might have issues
                // such as when a user resets the password.  Passing the token along the chain allows us
                // to capture that token and ignore erroneous errors.
                context.Items.Add("token", token); 

                // Retain this here.  The ADF gets confused if we attempt to 
                // do this in the RestUtils.GetRestRequest method. 
                if (rreq.Format == "html" && !token.IsValid())
                {
                    string referer = context.Request.ServerVariables["HTTP_REFERER"];
                    string appHost = RestUtils.GetHost(context);
                    Uri reqUrl = context.Request.Url;
                    // When there is no referer or the request reached a different host than the
                    // configured one, the referer is rebuilt on the configured host. The request's
                    // scheme and path are kept.
                    if (string.IsNullOrEmpty(referer) || reqUrl.Host != appHost)
                    {
                        if (reqUrl.Host == appHost)
                        {
                            token.Referer = context.Request.Url.ToString();
                        }
                        else
                        {
                            token.Referer = string.Format("{0}://{1}{2}", 
                                reqUrl.Scheme,
                                appHost,
                                reqUrl.PathAndQuery);
                        }

                        // We must call Validate here to support SSL redirection 
                        // by retrieving an updated token that is SSL enabled.
                        token.Validate();
                    }
                    else if (referer.Contains("http:") 
                        && context.Request.Url.Scheme != "http")
                    {
                        // We got a token that is not SSL enabled from the Login page
                        // so we must refresh it by calling Validate.
                        token.Referer = referer.Replace(
                            "http:", "https:");
                        token.Validate();
                    }
                }

                // Validity is checked again because Validate above may have replaced the token.
                if (!token.IsValid())
                {
                    RestUtils.ClearToken("agstoken");
                    context.Items["invalidToken"] = true;
                }
                else if(token.UserName != "?")
                {
                    // get the user's current roles.  If roles change, they must log back
                    // in to refresh their roles in the session cookie.
                    CommaDelimitedStringCollection roleCollection = new CommaDelimitedStringCollection();
                    try
                    {
                        string[] roles = Roles.GetRolesForUser(token.UserName);
                        if (roles.Length > 0)
                            roleCollection.AddRange(roles);
                        else
                            roleCollection.Add("@");   // add dummy role.  
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Could not retrieve roles for user " + token.UserName, ex);
                    }

                    // Roles travel as one comma-joined string, such as "Editors,Viewers".
                    // IsAuthorized splits it again on commas for the principal.
                    if (IsAuthorized(token.UserName, roleCollection.ToString(), rreq, context, true))
                        return;

                    // A denied token user is only flagged here; no status code is set and no
                    // redirect is made.
                    context.Items["unauthorized"] = true;
                    return;
                }
            }

            // a request to validate a token will look similar to the following:
            // http://<rest_web_app>/validateToken?token=<token_value>&f=html&_ts=1251994191622
            // since there is no change in behavior for that resource, no need to do anything here.
            CheckForAnonymousAccess(context, rreq, format, true);
        }

        /// <summary>
        /// Obtains the user information from IIS via the AGSSecurity HTTP module.
        /// </summary>
        /// <param name="context">The http context for the current http request</param>
        /// <param name="rreq">The REST request</param>
        private static void DoServiceFilterIIS(HttpContext context, RestRequest rreq)
        {
            string format = rreq.Format;

            // Check for IIS authorization
            string userInfo = ESRI.ArcGIS.TokenService.Utility.GetUserInfo(context);

            // An empty value or one starting with "?" means no IIS user, and the request goes to
            // the anonymous check.
            if (!string.IsNullOrEmpty(userInfo) && !userInfo.StartsWith("?"))
            {
                // IIS authentication is enabled.  Need to extract the user and roles from
                // the string returned from the Utility.GetUserInfo() call.  It is in the form 
                // userName;roles
                int index = userInfo.IndexOf(";");
                // Without a ';', or with an empty name before it, the request is also treated as
                // anonymous.
                if (index > 0)
                {
                    string roles = userInfo.Substring(index + 1);
                    // "@" keeps a user with no roles from being refused by the empty-roles check
                    // in IsAuthorized.
                    if (string.IsNullOrEmpty(roles))  // has to be something for security checks later on                     
                        roles = "@";
                    
                    if (IsAuthorized(userInfo.Substring(0, index), roles, rreq, context, false))
                        return;

                    // JSON clients get a flagged error. Other clients get a bare 401, so the
                    // browser can prompt for credentials.
                    if (rreq.Format == "json")
                    {
                        // If requesting  JSON, write a json_unauthorized_request message
                        context.Items["unauthorized"] = true;
                        return;
                    }
                    else
                    {
                        // Browsers will know what to do with the 401 and present the
                        // authentication dialog using their known authentication type.
                        context.Response.StatusCode = 401;
                        return;
                    }
                }
            }

            // IIS authentication is not enabled.  Nothing to do here except check for anonymous access.
            CheckForAnonymousAccess(context, rreq, format, false);
        }

        /// <summary>
        /// Checks for anonymous access to the resource requested.  If anonymous access is not allowed, 
        /// the user will be prompted for credentials via the existing authentication mechanism.
        /// </summary>
        /// <param name="context">The http context for the current http request</param>
        /// <param name="rreq">The REST request</param>
        /// <param name="format">The current format.  json or html</param>
        /// <param name="usingToken">If true, authentication is achieved via tokens</param>
        private static void CheckForAnonymousAccess(HttpContext context, RestRequest rreq, string format, bool usingToken)
        {
            bool allow = false;
            try
            {
                // Anonymous access is checked with "?" as both the user and the role. A failure is
                // logged and counts as a denial.
                allow = IsAuthorized("?", "?", rreq, context, usingToken);
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to authorize anonymous user.", ex);
            }

            if (allow)
                return;

            // Both json and pjson get a flagged error instead of a redirect or a 401.
            if (format == "json" || format == "pjson")
            {
                context.Items["unauthorized"] = true;
                return;
            }

            if (usingToken)
            {
                // Else, if requesting services/*/[MapServer | GeocodeServer | ImageServer | NAServer | GlobeServer] 
                // or services/*/[MapServer | GlobeServer]/tile/*  resource, redirect
                // to the login page.
                string redirectUrl = string.Format("{0}/{1}?{2}={3}",
                    context.Request.ApplicationPath,
                    "login",
                    "redirect",
                    GetLoginRedirectUrl(context));

                context.Response.Redirect(redirectUrl);
                context.Response.End();
            }
            else
                context.Response.StatusCode = 401;
        }

        /// <summary>
        /// Convenience method for constructing a URL that can be used to redirect the 
        /// user to the login page and then back to their desired URL on a login success 
        /// scenario.
        /// </summary>
        /// <param name="context">The http context for the current http request</param>
        static private string GetLoginRedirectUrl(HttpContext context)
        {
            string appHost = RestUtils.GetHost(context);
            Uri reqUrl = context.Request.Url;
            string scheme = reqUrl.Scheme;

            //If login was invoked from admin portal keep SSL
            if (reqUrl.Host == appHost)
            {
                char[] trimChars = new char[] { '\\', '/', ' ' };
                string adminPath = string.Format("{0}/{1}",context.Request.ApplicationPath, "admin").TrimEnd(trimChars);
                string reqPath = reqUrl.ToString().TrimEnd(trimChars);

                if (reqPath.EndsWith(adminPath, StringComparison.CurrentCultureIgnoreCase) && RestUtils.GetRestAppConfig(context).RestConfig.UseSslForLoginAndAdmin && reqUrl.Scheme != Uri.UriSchemeHttps)
                {
                    reqPath = reqPath.Replace(Uri.UriSchemeHttp + Uri.SchemeDelimiter, Uri.UriSchemeHttps + Uri.SchemeDelimiter);
                }
                return context.Server.UrlEncode(reqPath);
            }

            // Else, use current host and scheme
            string redirectUrl = string.Format("{0}://{1}{2}",
                scheme, appHost, reqUrl.PathAndQuery);

            // urlencode param so that we can retrieve properly
            return context.Server.UrlEncode(redirectUrl);
        }

        /// <summary>
        /// Determines whether a securable object (MapServer, ImageServer, GeocodeServer, NAServer, or GlobeServer) can be accessed.
        /// This method is also used by the Catalog and ArcMap portals.  It is important to remember the mapping of privileges 
        /// to the API as shown below, since a privilege automatically implies all privileges "below" it in the mapping.
        /// 
        /// 	acquire		    	Request access to the service.
        /// 	administer			Request access to the administration properties of the service, including service stop and start 
        ///                         operations, property, data source, and security configuration.
        /// 	changePermissions	Request access to the administration properties of the service, including security configuration.
        /// 	close	    	    Close the service.
        /// 	execute	    		Request to execute the service.
        /// 	getProperties	  	Request service properties.
        /// 	open		        Open the service.
        /// 	read		        Request access to read the service definition.
        /// 	setProperties		Request setting service properties.
        /// 	start	    		Start the service.
        /// 	stop			    Stop the service.
        /// 	write			    Write to the service definition.
        /// 
        /// </summary>
        /// <param name="userName">name of user to validate against</param>
        /// <param name="roles">roles</param>
        /// <param name="rreq">The request</param>
        /// <param name="context">the http context for the current request</param>
        /// <param name="usingToken">True if user is logging in with token</param>
        /// <returns>if validation was successful</returns>
        public static Boolean IsAuthorized(string userName, string roles, RestRequest rreq, HttpContext context, bool usingToken)
        {
            if (string.IsNullOrEmpty(roles))     // too many checks for null but exit early.  Insufficient permissions.
                return false;

            string permission = rreq.Resource;   // folder and service name (e.g. \\Civic/Hydrants)
            
            // get the service objects AO to work with the security model
            try
            {
                GISServer agsServer = RestUtils.GetRestAppConfig(context).RestConfig.GISServer;
                // The server object manager is reached through the service connection account, not
                // the requesting user, so the permission check runs under one fixed identity.
                using (ESRI.ArcGIS.ADF.Connection.AGS.AGSServerConnection agsConnection = new ESRI.ArcGIS.ADF.Connection.AGS.AGSServerConnection(
                    agsServer.ServerName,
                    RestUtils.GetIdentity(),
                    RestUtils.GetUserInfo(),
                    true))    // use the service connection account to retrieve the server object manager
                {

                    ESRI.ArcGIS.Server.IPermissionsManager permissionManager = agsConnection.ServerObjectManager as ESRI.ArcGIS.Server.IPermissionsManager;
                    if (permissionManager.CheckPermission(roles, permission, "*"))
                    {
                        // If token is provided, create an optional ADF 
                        // cookie so that any future component managers also can get 
                        // the loginUsername and loginPassword from context object
                        // This will cause the cookie to change, when the roles
                        // change, but we won't detect that change.  The only way to refresh the cookie
                        // is to cause a logoff and back on.  Note, this is a change from 1.0 where
                        // we checked permissions every time against the security DB/XML manager in ArcGIS Server.
                        if (usingToken)
                        {
                            // The principal is set only for token logins. Under IIS
                            // authentication, context.User is left as IIS set it.
                            context.User =
                                new GenericPrincipal(new GenericIdentity(userName),
                                roles.Split(",".ToCharArray(),
                                StringSplitOptions.RemoveEmptyEntries));
                        }

                        return true;                         // done. the user is authorized
                    }

                    // The descendant check runs only for resources whose name contains no '.'.
                    // Access is granted when some descendant carries permissions that differ from
                    // the resource itself.
                    if (permission.IndexOf('.') == -1 && permissionManager.CheckForDescendentsWithDifferentPermissions(roles, permission, "*"))
                    {
                        if (usingToken)
                        {
                            context.User =
                                new GenericPrincipal(new GenericIdentity(userName),
                                roles.Split(",".ToCharArray(),
                                StringSplitOptions.RemoveEmptyEntries));
                        }

                        return true;  // done. the user is authorized.
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error authorizing user\r\n" + 
                    ex.StackTrace, ex);
                context.Items["invalidURL"] = true;  // any exceptions, flag as invalid url            
                return true;                                     // return true so that we can catch it later in 
                                                                 // the handler and write the error response to the client.
            }

            return false;   // user is not authorized for resource;
        }

        /// <summary>
        /// Maintains a list of users that have access to a map or globe service.  If the user is not in the
        /// list, then the user's access is check against the securable object indicated by the resource 
        /// (i.e. services/Hydrants/GlobeServer/tile/19/1/1.png is the service and  
        /// resource as the actual map name (Hydrants)).  If access is allowed, then the user is added
        /// to the list otherwise, it is not.  Map/globe services consume a lot of resources.  Therefore,
        /// we don't want users checking for access all the time. We cache the list of users so that it is
        /// performant.
        /// </summary>
        /// <param name="context">the http context for the current request</param>
        /// <param name="rreq">the REST request</param>
        /// <param name="config">the current rest handler configuration object</param>
        private static void DoTileFilter(HttpContext context, RestRequest rreq, RestAppConfig config)
        {
            string userName = null;
            if (config.RequireToken)
            {
                ESRI.ArcGIS.TokenService.Token token = new ESRI.ArcGIS.TokenService.Token(false);
                // An invalid token is checked as the anonymous user "?" rather than rejected
                // outright.
                userName = token.IsValid() ? token.UserName : "?";
            }
            else
            {
                // this is the case where we are using IIS authentication or using a
                // a browser and authenticating via the login page.  Which ever the case
                // the context will have our user.  This is either a true user or the
                // anonymous user.
                userName = context.User.Identity.Name;
            }

            AllowedUserList allowedUsers = null;
            // The list is created on the first miss and shared through the application cache under
            // allowedUsersCacheKey. Its size limit is read from config only at that point.
            if (!RestUtils.ReadFromCache(allowedUsersCacheKey, ref allowedUsers))
            {
                allowedUsers =
                    RestUtils.AddToCache(context,
                    allowedUsersCacheKey,
                    new AllowedUserList(config.RestConfig.UsersServicesCacheLimit));
            }

            // The cache key pairs the user with the resource, for example "?:Civic/Hydrants" for
            // the anonymous user. Granting one service therefore never grants another.
            string key = string.Format("{0}:{1}", userName, rreq.Resource);
            Boolean allow = false;
            // A hit returns with no call to the server, so a change in service permissions does
            // not affect this user and resource until the key is evicted from the list.
            if (allowedUsers.Contains(key))
                return;

            try
            {
                using (ESRI.ArcGIS.ADF.Connection.AGS.AGSServerConnection agsConnection =
                    new ESRI.ArcGIS.ADF.Connection.AGS.AGSServerConnection(
                    config.RestConfig.GISServer.ServerName,
                    RestUtils.GetIdentity(),   // UNC Windows user/password pair
                    true))                     // Use a service connection rather than a user connection
                {
                    ESRI.ArcGIS.Server.IPermissionsManager serverObjectManager = agsConnection.ServerObjectManager as ESRI.ArcGIS.Server.IPermissionsManager;
                
                    string userInfo = ESRI.ArcGIS.TokenService.Utility.GetUserInfo(userName);
                    // The split keeps at most two parts, so any further ';' stays inside the roles
                    // part. If userInfo has no ';', namePart[1] throws; the catch below swallows
                    // it, allow stays false, and the request is refused.
                    string[] namePart = userInfo.Split(";".ToCharArray(), 2);
                    allow = serverObjectManager.CheckPermission(namePart[1], rreq.Resource, "*");
                }
            }
            catch
            {
            }

            if (allow)
            {
                allowedUsers.Add(key);
            }
            else
            {
                // Only "json" gets the flagged error here. Every other format, pjson included,
                // gets a 401.
                if (rreq.Format == "json")
                {
                    // if the json response, set the items collections so that the DataFactory for ADF writes the pretty error response
                    context.Items["unauthorized"] = true;
                }
                else
                {
                    // else, if a browser, set the status code that will cause authentication to pop for the
                    // user.  They should get a list of non-tiled rendered map service maplet(s) for the layer in question.
                    context.Response.StatusCode = 401;
                }
            }
        }

        /// <summary>
        /// This key is shared by every request in the application, so all requests use one
        /// allowed-user list.
        /// </summary>
        private static readonly String allowedUsersCacheKey = "rest_auck";

        /// <summary>
        /// Maintains a list of users who are authorized to access a map or globe service.  If the number
        /// of users exceeds the max limit, the list is trimmed by removing the oldest user.  To tell whether the
        /// oldest user was removed, we only need to evaluate whether the user exists in the master list.  Once they've
        /// been removed from the queue, they'll be removed from the master list)
        /// </summary>
        private class AllowedUserList
        {
            /// <summary>
            /// The limit comes from UsersServicesCacheLimit and counts user-and-resource keys, not
            /// distinct users.
            /// </summary>
            public AllowedUserList(int maxNumAllowedUsers)
            {
                this.maxNumAllowedUsers = maxNumAllowedUsers;
            }

            /// <summary>
            /// Add a user to the queue. If we've exceeded the maximum number of users then deque the first
            /// user and then attempt to remove that user from the dictionary in case multiple services
            /// are set up in the web.config.  If not, we'll quickly reach the max limit with different ags:user combinations.
            /// </summary>
            /// <param name="user"></param>
            public void Add(string user)
            {
                // The queue and the dictionary are changed together under one lock on the queue.
                // Contains takes the same lock, because neither collection may be read while
                // another thread writes to it.
                lock (userQueue)
                {
                    userQueue.Enqueue(user);
                    if (userQueue.Count > maxNumAllowedUsers)
                    {                       
                        // Eviction runs before the new key is stored, and the queue never holds
                        // more than the limit once an add finishes. With a limit of 2, adding A,
                        // B, then C queues three keys, dequeues A and removes it from the
                        // dictionary, leaving B and C. A key added twice is queued twice, so
                        // evicting its older entry removes it from the dictionary while the later
                        // copy stays queued.
                        userList.Remove(userQueue.Dequeue());  
                    }
                    userList[user] = null;
                }
            }

            /// <summary>
            /// Determines wheter a user can access a service
            /// </summary>
            /// <param name="user"></param>
            /// <returns></returns>
            public bool Contains(string user)
            {
                lock (userQueue)
                {
                    return userList.ContainsKey(user);
                }
            }

            private int maxNumAllowedUsers;
            Queue<string> userQueue = new Queue<string>();
            SortedDictionary<string, object> userList = new SortedDictionary<string, object>();  // performant checking

        }

    }
}
