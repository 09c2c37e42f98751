/*
 * Renders the HTML description page of a feature service. The page holds a View In link, the
 * service description, linked lists of feature layers and of tables, and links to the REST and
 * SOAP interfaces. All content comes from the handler's FeatureServiceInfo and configuration, and
 * the body is left empty when errors are present.
 */
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.REST.Utilities;
using System.Web;

namespace ESRI.ArcGIS.REST.FeatureServer
{
    internal class FeatureServerHtmlFormatter : HtmlFormatter
    {
        private FeatureServerRequestHandler handler;

        public FeatureServerHtmlFormatter(FeatureServerRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        protected override string Header
        {
            get { return string.Format(GetString("Rest_ParenDescription"), handler.FeatureServiceName, "FeatureServer"); }
        }

        protected override void WriteBreadcrumbs()
        {
            BreadcrumbWriter.WriteFeatureServerBreadcrumbs(handler);
        }

        protected override void WriteBody()
        {
            // Returning here on errors means WriteBody never reads FeatureServiceInfo for a failed
            // request.
            if (Errors.Count > 0)
                return;

            WriteViewInOptions();

            WriteLine(string.Format(GetString("Rest_ServiceDescriptionValue"), handler.FeatureServiceInfo.Description));

            //Feature Layers
            Write("<br><br><b>");
            WriteLine(GetString("Rest_FeatureLayersLabel"));
            Write("</b>");

            WriteTables(handler.FeatureServiceInfo.GraphicFeatureLayers);

            //Tables
            Write("<br><br><b>");
            WriteLine(GetString("Rest_TablesLabel"));
            Write("</b>");

            WriteTables(handler.FeatureServiceInfo.DataObjectTables);

            //Supported Interfaces
            WriteLine(string.Format("<b>{0} </b>", GetString("Rest_SupportedInterfacesLabel")));
            WriteLine(string.Format("&nbsp;&nbsp;<a target=\"_blank\" href=\"{0}/{1}?f=pjson\">{2}</a>", handler.ServicesPath, handler.RawRestUriEncoded, GetString("Rest_REST")));
            // The SOAP resource path is the service name followed by MapServer/FeatureServer, for
            // example Parcels/MapServer/FeatureServer, and ?wsdl is appended in the link.
            string soapResource = string.Format("{0}/{1}/{2}", handler.FeatureServiceName, "MapServer", "FeatureServer");
            WriteLine(string.Format("&nbsp;&nbsp;<a target=\"_blank\" href=\"{0}/{1}?wsdl\">{2}</a>", handler.SoapUrl, soapResource, GetString("Rest_SOAP")));
        }
        private void WriteViewInOptions()
        {
            WriteLine(string.Format("<b>{0} </b>", GetString("Rest_ViewInLabel")));
            // The View In link appears only when security is off or the service allows KML, and
            // then only if an ArcGISDotCOM address is configured.
            if (!handler.RestAppConfig.SecurityEnabled || handler.FeatureServiceInfo.AllowKML)
            {
                if (!string.IsNullOrEmpty(handler.RestConfig.JsApi.ArcGISDotCOM))
                {
                    string url = string.Format("{0}/{1}", handler.ServicesApplicationPath, handler.RawRestUri);
                    url = HttpUtility.UrlEncode(url);
                    // The service URL is URL-encoded so that it travels as a single query value;
                    // source is always sd.
                    string arcGISDotCOM = string.Format("{0}?url={1}&source={2}", handler.RestConfig.JsApi.ArcGISDotCOM, url, HttpUtility.UrlEncode("sd"));
                    WriteLine(string.Format("&nbsp;&nbsp;<a href=\"{0}\" target=\"_blank\">{1}</a>", arcGISDotCOM, GetString("Rest_ArcGISDotCOM")));
                }
            }
            WriteBreakingLine("<br/>");

        }

        private void WriteTables(DataObjectTable[] tables)
        {
            WriteLine("<ul>");
            string content;

            // A null table array is treated as empty, which leaves an empty list.
            foreach (DataObjectTable table in tables ?? new DataObjectTable[0])
            {
                // The table ID is used twice, in the link path and in parentheses, so ID 3 named
                // Parcels gives a link to .../3 labelled Parcels followed by (3).
                content = string.Format("<li><a href=\"{0}/{1}/{2}\">{3}</a> ({2})</li>",
                    handler.ServicesPath,
                    handler.RawRestUriEncoded,
                    table.ID,
                    table.Name);

                WriteLine(content);
            }
            WriteLine("</ul>");
        }
    }
}
