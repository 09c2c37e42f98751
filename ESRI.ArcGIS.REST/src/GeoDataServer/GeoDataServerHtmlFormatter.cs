/*
 * Renders the HTML page for a GeoDataServer service: a header with the service name, the
 * description, the workspace type, linked lists of versions and replicas, and a row of links to
 * the interfaces the service exposes. WriteBody reads the handler's GeoDataServiceInfo once and
 * passes it to GetVersions and GetReplicas, which turn each entry into an anchor under the
 * service's REST path. When the info is present but a list comes back empty, a placeholder message
 * is written instead. WriteSupportedInterfaces runs last, so the interface links always end the
 * body.
 */
using System.Collections.Generic;

using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.GeoDataServer
{
    class GeoDataServerHtmlFormatter : HtmlFormatter
    {
        /// <summary>
        /// The same handler passed to the base class, kept with its concrete type so service name,
        /// paths and service info can be read directly.
        /// </summary>
        private GeoDataServerRequestHandler handler;

        public GeoDataServerHtmlFormatter(GeoDataServerRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        protected override string Header
        {
            get
            {
                // The localized format receives the service name and the literal type
                // "GeoDataServer" as its two arguments.
                return string.Format(GetString("Rest_ParenDescription"), handler.ServiceName, "GeoDataServer");
            }
        }

        protected override void WriteBody()
        {

            WritePropertyLoc("Rest_ServiceDescription", handler.ServiceDescription);

            // Without service info, only the description and the interface links are written.
            GeoDataServiceInfo si = handler.GeoDataServiceInfo;
            if (si != null)
            {
                // Writes the enum member's name rather than its numeric value.
                WritePropertyLoc("Rest_WorkspaceType", System.Enum.GetName(typeof(esriWorkspaceType), si.WorkspaceType));

                // An empty list still writes the Versions label, with an empty value and an italic
                // notice under it.
                List<string> versions = GetVersions(si);
                if (versions.Count > 0)
                {
                    WriteListPropertyLoc("Rest_Versions", versions);
                }
                else
                {
                    WritePropertyLoc("Rest_Versions", "");
                    WriteLine("<ul>");
                    WriteLine(string.Format("<i>{0}</i>", GetString("Rest_NoVersionsAvailable")));
                    WriteLine("</ul>");
                }
                List<string> replicas = GetReplicas(si);
                if (replicas.Count > 0)
                {
                    WriteListPropertyLoc("Rest_Replicas", replicas);
                }
                else
                {
                    WritePropertyLoc("Rest_Replicas", "");
                    WriteLine("<ul>");
                    WriteLine(string.Format("<i>{0}</i>", GetString("Rest_NoReplicasAvailable")));
                    WriteLine("</ul>");
                }
            }

            // List the supported interfaces at the bottom.
            WriteSupportedInterfaces();
        }

        /// <summary>
        /// Builds one anchor per version in the form ServicesPath/RawRestUriEncoded/versions/name,
        /// using the HTML-encoded name as both the last path segment and the link text. Returns an
        /// empty list when Versions is null or empty.
        /// </summary>
        private List<string> GetVersions(GeoDataServiceInfo si)
        {
            List<string> list = new List<string>();
            if (si.Versions != null && si.Versions.Length > 0)
            {
                string href;
                foreach (GPVersionInfo v in si.Versions)
                {
                    string versionName = RestUtils.EncodeHtml(v.VersionName);
                    href = string.Format("<a href=\"{0}/{1}/{2}/{3}\">{4}</a> ", 
                        handler.ServicesPath, handler.RawRestUriEncoded, "versions", versionName, versionName);
                    // The comparison uses the raw version name, not the encoded one, so it must
                    // match DefaultWorkingVersion exactly; the matching anchor is wrapped in the
                    // localized default-version format.
                    if (v.VersionName == si.DefaultWorkingVersion)
                    {
                        list.Add(string.Format(GetString("Rest_DefaultWorkingVersionValue"), href));
                    }
                    else
                    {
                        list.Add(href);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Same link scheme as GetVersions under the "replicas" segment, with no entry singled out.
        /// </summary>
        private List<string> GetReplicas(GeoDataServiceInfo si)
        {
            List<string> list = new List<string>();
            if (si.Replicas != null && si.Replicas.Length > 0)
            {
                string href;
                foreach (GPReplica r in si.Replicas)
                {
                    string replicaName = RestUtils.EncodeHtml(r.Name);
                    href = string.Format("<a href=\"{0}/{1}/{2}/{3}\">{4}</a> ",
                        handler.ServicesPath, handler.RawRestUriEncoded, "replicas", replicaName, replicaName);
                    list.Add(href);
                }
            }
            return list;
        }

        protected override void WriteBreadcrumbs()
        {
            BreadcrumbWriter.WriteGeoDataServerBreadcrumbs(handler);
        }

        /// <summary>
        /// Writes the REST and SOAP links unconditionally and adds a WMS, WFS or WCS
        /// GetCapabilities link only for each of those exact names that appears in the Extensions
        /// list.
        /// </summary>
        private void WriteSupportedInterfaces()
        {
            // A null URL means the standard was not found in Extensions, and the matching link is
            // skipped below.
            string wmsUrl = null;
            string wfsUrl = null;
            string wcsUrl = null;

            // Note that the GeoDataServer only supports the Extensions property to determine if
            // standards are enabled/disabled. The other properties, such as WMSEnabled, do not
            // have valid values and should not be used.
            foreach (string ext in handler.GeoDataServiceInfo.Extensions)
            {
                if (ext == "WMSServer")
                {
                    // The OGC links use SoapUrl as their base, not ServicesPath; for example, WMS
                    // becomes
                    // SoapUrl/RawRestUriEncoded/WMSServer?request=GetCapabilities&service=WMS.
                    wmsUrl = string.Format("{0}/{1}/{2}?request=GetCapabilities&service=WMS",
                        handler.SoapUrl, handler.RawRestUriEncoded, "WMSServer"); ;
                }
                else if (ext == "WFSServer")
                {
                    wfsUrl = string.Format("{0}/{1}/{2}?request=GetCapabilities&service=WFS",
                        handler.SoapUrl, handler.RawRestUriEncoded, "WFSServer"); ;
                }
                else if (ext == "WCSServer")
                {
                    wcsUrl = string.Format("{0}/{1}/{2}?request=GetCapabilities&service=WCS",
                        handler.SoapUrl, handler.RawRestUriEncoded, "WCSServer"); ;
                }
            }

            WriteLine(string.Format("<b>{0} </b>", GetString("Rest_SupportedInterfacesLabel")));
            // The REST link points back at this resource with f=json&pretty=true, and the SOAP
            // link appends ?wsdl to the SOAP URL.
            WriteLine(string.Format("&nbsp;&nbsp;<a target=\"_blank\" href=\"{0}/{1}?f=json&pretty=true\">{2}</a>",
                handler.ServicesPath, handler.RawRestUriEncoded, GetString("Rest_REST")));
            WriteLine(string.Format("&nbsp;&nbsp;<a target=\"_blank\" href=\"{0}/{1}?wsdl\">{2}</a>",
                handler.SoapUrl, handler.RawRestUriEncoded, GetString("Rest_SOAP")));

            if (wmsUrl != null)
                WriteLine(string.Format("&nbsp;&nbsp;<a target=\"_blank\" href=\"{0}\">{1}</a>",
                wmsUrl, GetString("Rest_WMS")));

            if (wfsUrl != null)
                WriteLine(string.Format("&nbsp;&nbsp;<a target=\"_blank\" href=\"{0}\">{1}</a>",
                wfsUrl, GetString("Rest_WFS")));

            if (wcsUrl != null)
                WriteLine(string.Format("&nbsp;&nbsp;<a target=\"_blank\" href=\"{0}\">{1}</a>",
               wcsUrl, GetString("Rest_WCS")));

            WriteBreakingLine("<br/>");
        }
    }
}
