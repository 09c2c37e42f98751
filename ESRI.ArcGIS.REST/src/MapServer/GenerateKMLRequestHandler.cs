/*
 * Handles the generateKml operation of a map service. The docName, layers and layerOptions query
 * parameters are captured into a document name, a refresh mode and a collection of KML parameters;
 * any other parameter goes to the base handler. QueryString serialises that collection into a
 * URL-encoded string for the formatters. A request with no query string gets the HTML form page,
 * and any other request gets a KMZ named after the document.
 */
namespace ESRI.ArcGIS.REST.MapServer
{
    using System;
    using System.Collections.Specialized;
    using System.Text;
    using System.Web;
    using ESRI.ArcGIS.ADF.ArcGISServer;

    internal class GenerateKmlRequestHandler : MapServerRequestHandler
    {
        private string docName;
        /// <summary>
        /// Default refresh mode; the nonComposite layer option switches it to onRequest.
        /// </summary>
        private string viewRefreshMode = "onStop";
        /// <summary>
        /// Starts with Composite=true from the constructor; layer options can override it and can
        /// add VectorsToRasters.
        /// </summary>
        private NameValueCollection parameters = new NameValueCollection();
        /// <summary>
        /// Null until QueryString is first read, then holds the built string.
        /// </summary>
        private string queryString;

        public GenerateKmlRequestHandler(HttpContext context, string folder, string mapServiceName)
            : base(context, folder, mapServiceName)
        {
            // A service without the KmlServer extension gets an error recorded, but the handler is
            // still constructed.
            if ( ! MapServiceInfo.Extensions.Contains("KmlServer"))
            {
                Errors.Add(GetString("Rest_GenerateKmlOperationNotSupported"));
            }
            docName = GetString("Rest_GenerateKml");

            parameters.Add("Composite", "true");
        }

        public string DocName
        {
            get { return docName; }
        }

        public string ViewRefreshMode
        {
            get { return viewRefreshMode; }
        }

        public string QueryString
        {
            get
            {
                // Built once and cached, so changes to the parameters after the first read are not
                // reflected.
                if (queryString == null)
                {
                    if (parameters.Count == 0)
                    {
                        queryString = "";
                    }
                    else
                    {
                        bool first = true;
                        StringBuilder sb = new StringBuilder();
                        UTF8Encoding UTF8Enc = new UTF8Encoding();
                        foreach (string key in parameters.Keys)
                        {
                            try
                            {
                                // Values are URL-encoded as UTF-8 and keys are not; for example,
                                // the default collection plus layers "0,2" gives
                                // "Composite=true&LayerIDs=0%2c2".
                                sb.AppendFormat("{0}{1}={2}", (first) ? "" : "&", key, HttpUtility.UrlEncode(parameters[key], UTF8Enc));
                                first = false;
                            }
                            catch { }
                        }
                        queryString = sb.ToString();
                    }
                }
                return queryString;
            }
        }

        protected override ResponseFormatter GetFormatter()
        {
            // Only whether query-string values are present decides the output, not which ones they
            // are.
            if (Context.Request.QueryString.Count == 0)
            {
                return new GenerateKmlHtmlFormatter(this);
            }
            else
            {
                return new GenerateKmlKmzFormatter(this, docName);
            }
        }

        public override string HelpPage
        {
            get { return RestConfig.Help.MapService.GenerateKml; }
        }

        public override ResponseCacheMode ResponseCacheMode
        {
            get
            {
                // Responses from this handler are never cached.
                return ResponseCacheMode.NONE;
            }
        }

        protected override void ProcessQueryParameter(string name, string value)
        {
            // Parameter names are matched case-insensitively; an empty docName keeps the localized
            // default name.
            if (String.Compare(name, "docName", true) == 0)
            {
                if (!String.IsNullOrEmpty(value))
                {
                    docName = value;
                }
            }
            else if (String.Compare(name, "layerOptions", true) == 0)
            {
                SetLayerOptions(value);
            }
            else if (String.Compare(name, "layers", true) == 0)
            {
                SetLayers(value);
            }
            else
            {
                base.ProcessQueryParameter(name, value);
            }
        }

        private void SetLayers(string value)
        {
            if (!String.IsNullOrEmpty(value))
            {
                // Set through the indexer, so a repeated layers parameter replaces the earlier
                // value.
                parameters["LayerIDs"] = value;
            }
        }

        private void SetLayerOptions(string value)
        {
            if (!String.IsNullOrEmpty(value))
            {
                // Option values are also matched case-insensitively; any other value leaves the
                // defaults unchanged.
                if (String.Compare(value, "separateImage", true) == 0)
                {
                    parameters["Composite"] = "false";
                    // separateImage turns compositing off and vectors into rasters, but keeps the
                    // default refresh mode.
                    parameters["VectorsToRasters"] = "true";
                }
                else if (String.Compare(value, "nonComposite", true) == 0)
                {
                    parameters["Composite"] = "false";
                    viewRefreshMode = "onRequest";
                }
            }
        }
    }
}
