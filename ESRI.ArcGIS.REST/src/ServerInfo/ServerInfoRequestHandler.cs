/*
 * Gathers the server-information data in its constructor and exposes it through read-only
 * properties. It records the configured version, whether token security applies, and the token
 * service URL when it does. These values do not change after construction, and ResponseCacheMode
 * reports STATIC.
 */
using System;
using System.Web;

namespace ESRI.ArcGIS.REST.ServerInfo
{
    class ServerInfoRequestHandler : RequestHandler
    {
        private bool isTokenBasedSecurity = false;
        /// <summary>
        /// The "10.0" start value is always replaced in the constructor by
        /// RestConfig.CurrentVersion.
        /// </summary>
        private string serverVersion = "10.0";
        /// <summary>
        /// Stays empty unless token security applies.
        /// </summary>
        private string tokenServicesUrl = string.Empty;

        public ServerInfoRequestHandler(HttpContext context)
            : base(context, string.Empty)
        {
            serverVersion = RestConfig.CurrentVersion;
            // Token security counts as on only when security is enabled and a token is required.
            // If either is false, the result is false.
            isTokenBasedSecurity = RestAppConfig.SecurityEnabled && RestAppConfig.RequireToken;
            if (isTokenBasedSecurity)
            {
                tokenServicesUrl = RestAppConfig.TokenServiceURL;
            }
        }

        public override bool CanExecute()
        {
            // The constructor adds no errors itself, so this is true unless the base class
            // recorded one.
            return Errors.Count <= 0;
        }

        protected override ResponseFormatter GetFormatter()
        {
            switch (Format)
            {
                case Constants.FORMAT_HTML:
                    return new ServerInfoHtmlFormatter(this);
                case Constants.FORMAT_JSON:
                    return new ServerInfoJsonFormatter(this);
                default:
                    // Unknown formats get the HTML formatter with an invalid-format exception
                    // attached.
                    return new ServerInfoHtmlFormatter(this) { RestException = RequestHandlerUtils.GetInvalidFormatException() };
            }
        }

        public override string HelpPage
        {
            get { return RestConfig.Help.ServerInfo.ServerInfo; }
        }

        public override ResponseCacheMode ResponseCacheMode
        {
            get
            {
                // Suits a response whose fields are fixed at construction.
                return ResponseCacheMode.STATIC;
            }
        }


        public string ServerVersion
        {
            get
            {
                return serverVersion;
            }
        }

        public bool IsTokenBasedSecurity
        {
            get
            {
                return isTokenBasedSecurity;
            }
        }

        public string TokenServicesUrl
        {
            get
            {
                return tokenServicesUrl;
            }
        }
    }
}
