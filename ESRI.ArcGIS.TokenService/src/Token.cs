using System;
using System.Configuration;
using System.Globalization;
using System.Security.Cryptography;
using System.Web;

namespace ESRI.ArcGIS.TokenService
{
    /// <summary>
    /// A token of the token service: "user:expires:?:client", encrypted with the web app's TokenKey.
    /// The client is "ip.address" or "ref.url" and binds the token to the caller's address or to
    /// the pages it is used from. A request without a token carries the anonymous user "?".
    /// </summary>
    public class Token
    {
        private const int DefaultExpirationMinutes = 60;
        private static readonly string randomKey = Guid.NewGuid().ToString("N");

        private readonly string token;
        private readonly string userName = "?";
        private readonly string clientId;
        private readonly long expires = long.MaxValue;
        private readonly bool decoded = true;
        private bool? isValid;

        /// <summary>
        /// Reads the current request's token: the "token" parameter, else the token cookie.
        /// </summary>
        public Token(bool throwOnError)
        {
            HttpRequest request = HttpContext.Current.Request;
            token = request.QueryString["token"] ?? request.Form["token"];
            if (string.IsNullOrEmpty(token))
            {
                HttpCookie cookie = request.Cookies[request.IsSecureConnection ? "agstoken2" : "agstoken"];
                token = cookie == null ? null : cookie.Value;
            }
            if (string.IsNullOrEmpty(token))
            {
                token = null;
                return;
            }
            try
            {
                string[] parts = AesEncryptor.Decrypt(Utility.UrlDecodeToken(token), Key).Split(":".ToCharArray(), 4);
                userName = parts[0];
                expires = Convert.ToInt64(parts[1], CultureInfo.InvariantCulture);
                clientId = parts[3];
            }
            catch (Exception e)
            {
                if (throwOnError)
                    throw new CryptographicException("Invalid token", e);
                decoded = false;
                userName = null;
            }
        }

        /// <summary>
        /// A new token for a user who has logged in; expiration in minutes, null for the default.
        /// </summary>
        public Token(string userName, string password, string clientId, string expiration)
        {
            this.userName = userName;
            this.clientId = clientId;
            double minutes = string.IsNullOrEmpty(expiration) ? DefaultExpirationMinutes : Convert.ToDouble(expiration, CultureInfo.InvariantCulture);
            expires = EpochMilliseconds(DateTime.UtcNow.AddMinutes(minutes));
            token = Utility.UrlEncodeToken(AesEncryptor.Encrypt(
                string.Format(CultureInfo.InvariantCulture, "{0}:{1}:?:{2}", userName, expires, clientId), Key));
        }

        public string UserName
        {
            get { return userName; }
        }

        /// <summary>
        /// The page the token is used from; by default the request's referer.
        /// </summary>
        public string Referer { get; set; }

        public bool IsValid()
        {
            if (!isValid.HasValue)
                isValid = Check();
            return isValid.Value;
        }

        /// <summary>
        /// Checks the token again, with the current Referer.
        /// </summary>
        public void Validate()
        {
            isValid = Check();
        }

        public override string ToString()
        {
            return token;
        }

        private bool Check()
        {
            if (!decoded || EpochMilliseconds(DateTime.UtcNow) >= expires)
                return false;
            if (string.IsNullOrEmpty(clientId))
                return true;
            HttpRequest request = HttpContext.Current.Request;
            if (clientId.StartsWith("ip.", StringComparison.Ordinal))
                return request.IsLocal || string.Equals(clientId.Substring(3), request.UserHostAddress, StringComparison.OrdinalIgnoreCase);
            if (clientId.StartsWith("ref.", StringComparison.Ordinal))
            {
                string referer = Referer ?? request.ServerVariables["HTTP_REFERER"];
                return !string.IsNullOrEmpty(referer) &&
                    ReferrerMatches(referer, clientId.Substring(4));
            }
            return false;
        }

        /// <summary>
        /// A referrer matches a token's allowed referrer when it is that URL (scheme left out), a
        /// path below it, or its bare host. Admin tokens bound to a referrer use the same rule.
        /// </summary>
        public static bool ReferrerMatches(string referrer, string allowed)
        {
            Uri refUri;
            if (!Uri.TryCreate(referrer, UriKind.Absolute, out refUri))
                return false;
            allowed = allowed.ToLower();
            int scheme = allowed.IndexOf("://");
            if (scheme >= 0)
                allowed = allowed.Substring(scheme + 3);
            allowed = allowed.TrimEnd('/');
            string target = (refUri.Authority + refUri.AbsolutePath).ToLower();
            return target == allowed || target.StartsWith(allowed + "/") || refUri.Host.ToLower() == allowed;
        }

        private static string Key
        {
            get { return ConfigurationManager.AppSettings["TokenKey"] ?? randomKey; }
        }

        private static long EpochMilliseconds(DateTime utc)
        {
            return (utc.Ticks - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).Ticks) / 10000L;
        }
    }
}
