/*
 * Handles requests for one named version of a geodata service. It keeps the version name taken
 * from the request, resolves it lazily against the service's version list, and picks an HTML or
 * JSON formatter from the requested format. The formatters read VersionName and VersionInfo back
 * from this handler.
 */
using ESRI.ArcGIS.ADF.Web;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.GeoDataServer
{
    internal class GeoDataVersionRequestHandler : GeoDataServerRequestHandler
    {
        #region Private Members

        private string versionName;
        /// <summary>
        /// Cached after the first successful lookup; while no version matches it stays null, and
        /// every read repeats the search.
        /// </summary>
        private GPVersionInfo versionInfo;

        #endregion

        #region Constructors

        public GeoDataVersionRequestHandler(System.Web.HttpContext context, string folder, string serviceName, string versionName)
            : base(context, folder, serviceName)
        {
            this.versionName = versionName;
        }

        #endregion

        #region Public Parameters

        public string VersionName
        {
            get { return versionName; }
        }

        public GPVersionInfo VersionInfo
        {
            get
            {
                if (versionInfo == null && this.GeoDataServiceInfo != null && this.GeoDataServiceInfo.Versions != null)
                {
                    foreach (GPVersionInfo info in this.GeoDataServiceInfo.Versions)
                    {
                        // Uses exact, case-sensitive string equality, and the first matching entry
                        // wins.
                        if (info.VersionName == versionName)
                        {
                            versionInfo = info; break;
                        }
                    }
                }
                return versionInfo;
            }
        }

        #endregion

        protected override ResponseFormatter GetFormatter()
        {
            switch (Format)
            {
                case "html":
                    return new GeoDataVersionHtmlFormatter(this);
                case "json":
                    return new GeoDataVersionJsonFormatter(this);
                default:
                    // An unrecognized format still renders HTML, but with the invalid-format
                    // exception attached for the formatter to report.
                    return new GeoDataVersionHtmlFormatter(this) { RestException = RequestHandlerUtils.GetInvalidFormatException() };
            }
        }

        public override string HelpPage
        {
            get  { return RestConfig.Help.GeoDataService.GeoDataVersion; }
        }

        
    }
}
