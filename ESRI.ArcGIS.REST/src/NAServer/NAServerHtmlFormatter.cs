/*
 * Renders the HTML page of a network analysis service: a description line, three titled link lists
 * for route, service-area and closest-facility layers, and the supported interface links. Layer
 * links are built from the handler's services path and encoded REST path plus each layer name.
 */
using System;
using System.Collections.Generic;
using System.Web;
using ESRI.ArcGIS.ADF.ArcGISServer;


namespace ESRI.ArcGIS.REST.NAServer
{
    internal class NAServerHtmlFormatter : HtmlFormatter
    {
        
        NAServerRequestHandler handler;
        public NAServerHtmlFormatter(NAServerRequestHandler handler) : base(handler) 
        {
            this.handler = handler;

        }
        protected override string Header
        {
            get { return  String.Format(GetString("Rest_ParenDescription"), handler.NAServiceName, "NAServer"); }
            
        }

        protected override void WriteBody()
        {
            WriteLine(String.Format(GetString("Rest_ServiceDescriptionValue"), handler.ServiceDescription));

            WriteLayerList(handler.RouteLayers, GetString("Rest_RouteLayers"), "routeLayers");
            WriteLayerList(handler.ServiceAreaLayers, GetString("Rest_ServiceAreaLayers"), "serviceAreaLayers");
            WriteLayerList(handler.ClosestFacilityLayers, GetString("Rest_ClosestFacilityLayers"), "closestFacilityLayers");

            WriteSupportedInterfaces();
        }

        /// <summary>
        /// The id argument becomes the id of the ul element. Layer names are URL-encoded in the
        /// link target but shown unchanged as link text. An empty list still writes the heading and
        /// an empty ul.
        /// </summary>
        private void WriteLayerList(List<string> layerNames, string title, string id)
        {
            Write("<h3>");
            WriteLabel(title);
            WriteLine("</h3>");

            WriteLine(String.Format("<ul id='{0}'>", id));
            foreach (string layerName in layerNames)
            {
                WriteLine(String.Format("<li><a href=\"{0}/{1}/{2}\">{3}</a></li>",
                    handler.ServicesPath, handler.RawRestUriEncoded, RestUtils.UrlEncode(layerName), layerName));
            }
            WriteLine("</ul>");
        }
        protected override void WriteBreadcrumbs()
        {
            BreadcrumbWriter.WriteNAServerBreadcrumbs(handler);
        }

        /// <summary>
        /// The SOAP path is built from the service name followed by MapServer and NAServer, not
        /// from the REST path that the REST link uses.
        /// </summary>
        private void WriteSupportedInterfaces()
        {
            string soapUrl = String.Format("{0}/{1}/{2}", handler.NAServiceName, "MapServer", "NAServer");

            WriteLine(String.Format("<b>{0} </b>", GetString("Rest_SupportedInterfacesLabel")));
            WriteLine(String.Format("&nbsp;&nbsp;<a target=\"_blank\" href=\"{0}/{1}?f=json&pretty=true\">{2}</a>", handler.ServicesPath, handler.RawRestUriEncoded, GetString("Rest_REST")));
            WriteLine(String.Format("&nbsp;&nbsp;<a target=\"_blank\" href=\"{0}/{1}?wsdl\">{2}</a>", handler.SoapUrl, soapUrl, GetString("Rest_SOAP")));
            WriteBreakingLine("<br/>");
        }
	}
}
