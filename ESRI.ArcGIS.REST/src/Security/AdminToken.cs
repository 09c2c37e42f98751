/*
 * Creates, encodes and checks encrypted admin tokens. A token is the string
 * "username:expiry:?:clientID" encrypted with the application's admin key and URL-encoded. The
 * expiry is in milliseconds since 1970 (UTC), and the password is never written into it.
 * FromString decodes a token without checking it. IsValid then asks the GIS server whether the
 * user is an admin and checks that the token has not expired and that the client ID's IP address
 * or referrer matches the current request.
 */
using System;
using System.Web;
using System.Net;
using System.Web.SessionState;
using System.Globalization;
using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.ADF.Connection.AGS;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Server;
using ESRI.ArcGIS.TokenService;

namespace ESRI.ArcGIS.REST.Security
{
    class AdminToken
    {
        private string username;
        private string password;
        private string clientID;
        private string expirationTimeInMinutes;
        private string expirationTimeSinceEpoch;
        private string token;
        private RequestHandler handler;
        /// <summary>
        /// Caches the result of IsValid, so the server lookup and the client checks run once per
        /// instance.
        /// </summary>
        private bool? isValid = null;

        // constructor for generating valid admin token
        internal AdminToken(string username, RequestHandler handler)
        {
            this.username = username;
            this.handler = handler;
            clientID = string.Format("ref.{0}", handler.AdminFullPath);
            // The default expiration period is turned into a whole number of minutes, stored as a
            // string.
            expirationTimeInMinutes = Convert.ToInt64(ExpirationPeriod.Default).ToString();
            expirationTimeSinceEpoch = GetDateString(expirationTimeInMinutes);
        }

        // constructor for generating valid admin token
        internal AdminToken(string username, string password, string clientID, string validTokenTimeInMinutes, RequestHandler handler)
        {
            this.username = username;
            this.password = password;
            this.clientID = clientID;
            this.expirationTimeInMinutes = validTokenTimeInMinutes;
            this.handler = handler;
            expirationTimeSinceEpoch = GetDateString(expirationTimeInMinutes);
        }

        // constructor used when decoding a token which has the correct format
        // so do not to do any validation
        private AdminToken()
        {
        }

        /// <summary>
        /// Returns null when decryption or splitting fails, for example with the wrong key or fewer
        /// than four parts. The expiry and client are not checked here.
        /// </summary>
        internal static AdminToken FromString(string token)
        {
            try
            {
                HttpContext context = HttpContext.Current;
                RestAppConfig appConfig = RestUtils.GetRestAppConfig(context);
                AdminToken tk = new AdminToken();
                tk.token = token;
                string decryptedToken = AesEncryptor.Decrypt(Utility.UrlDecodeToken(token), appConfig.AdminKey);
                // With a limit of 4, "user1:1700000000000:?:ref.a:b" keeps "ref.a:b" whole as the
                // client ID.
                string[] parts = decryptedToken.Split(
                    ":".ToCharArray(),
                    4    // limit the number of part to ignore any : in values in the end
                    );
                tk.username = parts[0];
                tk.expirationTimeSinceEpoch = parts[1];
                // Ignore password
                tk.clientID = parts[3];
                return tk;
            }
            catch
            {
                return null;
            }
        }

        public string UserName
        {
            get { return username; }
        }

        public override string ToString()
        {
            // The encoded string is built once and cached. A token read by FromString returns its
            // original text.
            if (token == null)
            {
                HttpContext context = HttpContext.Current;
                RestAppConfig appConfig = RestUtils.GetRestAppConfig(context);
                // The expiry is recalculated from the current time when the token is first
                // encoded, not taken from the value computed in the constructor.
                string expireTime = GetDateString(expirationTimeInMinutes);
                // username:expires_epoch:?:clientid
                string decryptedToken = string.Format("{0}:{1}:?:{2}", username, expireTime, clientID);
                token = Utility.UrlEncodeToken(AesEncryptor.Encrypt(decryptedToken, appConfig.AdminKey));
            }
            return token;
        }

        internal bool IsValid()
        {
            try
            {
                // isValid is set to false before any check, so an early return or an exception
                // leaves a cached false.
                if (isValid.HasValue)
                    return isValid.Value;
                isValid = false;
                if (!AdminToken.IsAdminToken(username))
                    return false;
                if (!string.IsNullOrEmpty(clientID))
                {
                    // An expired token matches neither branch and stays invalid. An empty client
                    // ID, or a prefix other than "ip." or "ref.", is also invalid.
                    if (clientID.StartsWith("ip.") &&
                        GetEpochTime(DateTime.Now) < Convert.ToInt64(expirationTimeSinceEpoch))
                    {
                        // A local request passes whatever the IP in the token. Otherwise
                        // "ip.10.0.0.5" must match the caller's address, ignoring case.
                        isValid = HttpContext.Current.Request.IsLocal || clientID.ToLower() == ("ip." + HttpContext.Current.Request.UserHostAddress.ToLower());
                        if (!(bool)isValid)
                        {
                            throw new RestException("Invalid ip", null, HttpStatusCode.BadRequest);
                        }
                    }
                    else if (clientID.StartsWith("ref.") &&
                        GetEpochTime(DateTime.Now) < Convert.ToInt64(expirationTimeSinceEpoch))
                    {
                        string referrer = HttpContext.Current.Request.ServerVariables["HTTP_REFERER"];
                        // Valid only when the request has a referrer and it matches the part of
                        // the client ID after "ref.".
                        isValid = (!string.IsNullOrEmpty(referrer) &&
                            Token.ReferrerMatches(referrer, clientID.Substring("ref.".Length)));
                        if (!(bool)isValid)
                        {
                            throw new RestException("Invalid referer", null, HttpStatusCode.BadRequest);
                        }
                    }
                }
            }
            catch(Exception e)
            {
                throw e;
            }
            return (bool) isValid;
        }
        
        /// <summary>
        /// Returns false and logs an error if the lookup fails for any reason, including a null
        /// username.
        /// </summary>
        public static bool IsAdminToken(string username)
        {
            try
            {
                int slash = username.IndexOf(@"\");
                string name = null;
                if (slash >= 0)
                {
                    name = username;                // qualified name
                }
                else
                {
                    name = string.Format(@"{0}\{1}", Environment.MachineName, username);   // qualify the name
                }
                RestAppConfig appConfig = RestUtils.GetRestAppConfig(HttpContext.Current);            
                string serverName = appConfig.RestConfig.GISServer.ServerName;
                bool isAdmin;
                using (AGSServerConnection conn = new AGSServerConnection(serverName, RestUtils.GetIdentity(), true, true))
                {
                    IServerObjectAdmin7 serverObjectAdmin = (IServerObjectAdmin7)conn.ServerObjectAdmin;
                    isAdmin = serverObjectAdmin.IsAdminUser(name);
                }
                if (!isAdmin)
                    Logger.Append(username + " is not an Admin user.", LogPriority.WARN);
                return isAdmin;
            }
            catch (Exception)
            {
                Logger.Append("Unable to determine if the user is an admin", LogPriority.ERROR);
                return false;
            }
        }

        private static string GetDateString(string validTokenTime)
        {
            // For example, "60" gives the epoch milliseconds of one hour from now. The text is
            // parsed with the invariant culture, so a decimal point always means "."
            double vt = Convert.ToDouble(validTokenTime, CultureInfo.InvariantCulture);
            DateTime dateTime = DateTime.Now.AddMinutes(vt);
            return Convert.ToString(GetEpochTime(dateTime));
        }

        private static long GetEpochTime(DateTime dt)
        {
            DateTime d1970 = new DateTime(1970, 1, 1, 0, 0, 0);
            DateTime d2 = dt.ToUniversalTime();
            TimeSpan ts = d2 - d1970;
            // Ticks are 100 ns, so dividing by 10,000 gives milliseconds since 1970-01-01 UTC.
            long ret = ts.Ticks / 10000L;
            return ret;
        }
    }
}
