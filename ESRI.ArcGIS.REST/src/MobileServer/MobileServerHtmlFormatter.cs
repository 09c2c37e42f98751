/*
 * Renders the HTML description page of a mobile service. It writes the service and map properties
 * from the handler, a linked list of layers, the extents, and the units, then links to the REST
 * form and, when available, the SOAP WSDL.
 */
using System;
using System.Web;

using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.MobileServer
{
    class MobileServerHtmlFormatter : HtmlFormatter
    {
        private MobileServerRequestHandler handler;

        public MobileServerHtmlFormatter(MobileServerRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        protected override string Header
        {
            get
            {
                return string.Format(GetString("Rest_ParenDescription"), handler.ServiceName, "MobileServer");
            }
        }

        protected override void WriteBody()
        {
            // When there are errors, the body stays empty.
            if (Errors.Count > 0)
                return;

            MobileMapInfo info    = handler.MapInfo;
            MobileServiceInfo mobileServiceInfo = handler.ServiceInfo;

            WritePropertyLoc("Rest_ServiceDescription", mobileServiceInfo.ServiceDescription);
            WritePropertyLoc("Rest_MapName", handler.MapName);

            // The Layers label gets an empty value, and the list follows it, even when there are
            // no layer infos.
            WritePropertyLoc("Rest_Layers", "");
            WriteLine("<ul id='mapLayerList'>");
            if (handler.MapLayerInfos != null)
                WriteLayers(handler.MapLayerInfos);
            WriteLine("</ul>");

            WritePropertyLoc("Rest_Description", info.Description);
            WritePropertyLoc("Rest_SpatialReference", SpatialReferenceToString(info.SpatialReference));
            // Both extents are cast to EnvelopeN before they are written.
            WriteExtentPropertyLoc("Rest_InitialExtent", (EnvelopeN)info.Extent);
            WriteExtentPropertyLoc("Rest_FullExtent", (EnvelopeN)info.FullExtent);
            WritePropertyLoc("Rest_Units", Enum.GetName(typeof(esriUnits), info.Units));

            WriteSupportedInterfaces();
        }

        protected override void WriteBreadcrumbs()
        {
            BreadcrumbWriter.WriteMobileServerBreadcrumbs(handler);
        }

        private void WriteSupportedInterfaces()
        {
            WriteLine(string.Format("<b>{0} </b>", GetString("Rest_SupportedInterfacesLabel")));
            WriteLine(string.Format("&nbsp;&nbsp;<a target=\"_blank\" href=\"{0}/{1}?f=json&pretty=true\">{2}</a>", handler.ServicesPath, handler.RawRestUriEncoded, GetString("Rest_REST")));
            // The SOAP link appears only when SoapUrl is set. It points to
            // SoapUrl/ServiceName/MapServer/MobileServer?wsdl.
            if (!string.IsNullOrEmpty(handler.SoapUrl))
            {
                string mapUrl = string.Format("{0}/{1}/{2}", handler.ServiceName, "MapServer", "MobileServer");
                WriteLine(string.Format("&nbsp;&nbsp;<a target=\"_blank\" href=\"{0}/{1}?wsdl\">{2}</a>", handler.SoapUrl, mapUrl, GetString("Rest_SOAP")));
            }
            WriteBreakingLine("<br/>");
        }

        private void WriteLayers(MobileLayerInfo[] nodes)
        {
            foreach(MobileLayerInfo node in nodes)
            {
                // Each layer links to ServicesPath/RawRestUriEncoded/LayerID. For example, layer 2
                // links to ".../2", and its id is repeated through Rest_ParentheticInfo.
                this.Write(string.Format("<li><a href=\"{0}/{1}/{2}\">{3}</a> ", handler.ServicesPath, handler.RawRestUriEncoded, node.LayerID, node.Name));
                this.Write(string.Format(GetString("Rest_ParentheticInfo"), node.LayerID));
                WriteLine("</li>");
            }
        }

    }
}
