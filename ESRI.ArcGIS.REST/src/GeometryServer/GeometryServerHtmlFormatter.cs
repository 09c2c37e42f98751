/*
 * Renders the HTML description page of a geometry service: a header from the service name, a
 * breadcrumb trail, and a body holding the service description, links to the REST JSON and SOAP
 * WSDL endpoints, and the list of supported operations. WriteBody calls its three writers in a
 * fixed order. Any exception among them is turned into a RestException with HTTP 404 and a
 * "service not available" message. Every value shown comes from the request handler given to the
 * constructor.
 */
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.GeometryServer
{
    class GeometryServerHtmlFormatter : HtmlFormatter
    {
        /// <summary>
        /// Kept with the more specific handler type, because the base class is also given the
        /// handler but this class needs its geometry-service members.
        /// </summary>
        private GeometryServerRequestHandler handler;

        public GeometryServerHtmlFormatter(GeometryServerRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        protected override String Header
        {
            // The Rest_ParenDescription text is the format string: {0} takes the service name and
            // {1} the literal "GeometryServer".
            get { return String.Format(GetString("Rest_ParenDescription"), handler.GeometryServiceName, "GeometryServer"); }
        }

        protected override void WriteBody()
        {
            // A failure in any writer, including one thrown while reading a handler property, ends
            // up in the catch below, so a broken service shows as not found.
            try
            {
                WritePropertyLoc("Rest_ServiceDescription", handler.ServiceDescription);
                WriteSupportedInterfaces();
                WriteOperations();
            }
            catch
            {
                // Uses the same two arguments as Header, so the error names the service the page
                // was built for.
                string message = String.Format(GetString("Rest_ServiceNotAvailable"), handler.GeometryServiceName, "GeometryServer");
                throw new RestException(message, null, System.Net.HttpStatusCode.NotFound);
            }
        }


        private void WriteOperations()
        {
            // Each pair holds the operation's name as its first item and its display text from
            // GetString as its second; list order is the order passed to WriteSupportedOperations.
            List<System.Web.UI.Pair> operations = new List<System.Web.UI.Pair>();

            operations.Add(new System.Web.UI.Pair("project", GetString("Rest_Project")));
            operations.Add(new System.Web.UI.Pair("simplify", GetString("Rest_Simplify")));
            operations.Add(new System.Web.UI.Pair("buffer", GetString("Rest_Buffer")));
            operations.Add(new System.Web.UI.Pair("areasAndLengths", GetString("Rest_AreasAndLengths")));
            operations.Add(new System.Web.UI.Pair("lengths", GetString("Rest_Lengths")));
            operations.Add(new System.Web.UI.Pair("labelPoints", GetString("Rest_LabelPoints")));
            operations.Add(new System.Web.UI.Pair("relation", GetString("Rest_Relation")));
            operations.Add(new System.Web.UI.Pair("densify", GetString("Rest_Densify")));
            operations.Add(new System.Web.UI.Pair("distance", GetString("Rest_Distance")));
            operations.Add(new System.Web.UI.Pair("union", GetString("Rest_Union")));
            operations.Add(new System.Web.UI.Pair("intersect", GetString("Rest_Intersect")));
            operations.Add(new System.Web.UI.Pair("difference", GetString("Rest_Difference")));
            operations.Add(new System.Web.UI.Pair("cut", GetString("Rest_Cut")));
            operations.Add(new System.Web.UI.Pair("trimExtend", GetString("Rest_TrimExtend")));
            operations.Add(new System.Web.UI.Pair("offset", GetString("Rest_Offset")));
            operations.Add(new System.Web.UI.Pair("generalize", GetString("Rest_Generalize")));
            operations.Add(new System.Web.UI.Pair("autoComplete", GetString("Rest_AutoComplete")));
            operations.Add(new System.Web.UI.Pair("reshape", GetString("Rest_Reshape")));
            operations.Add(new System.Web.UI.Pair("convexHull", GetString("Rest_ConvexHull")));

            // An operation missing from the list above is not shown on the page, so a new one
            // needs its own entry there.
            WriteSupportedOperations(operations);
        }

        protected override void WriteBreadcrumbs()
        {
            BreadcrumbWriter.WriteGeometryServerBreadcrumbs(this.handler);
        }


        /// <summary>
        /// Writes the label and then two links that open in a new window: the REST link is
        /// ServicesPath/RawRestUriEncoded?f=json&amp;pretty=true and the SOAP link is
        /// SoapUrl/RawRestUriEncoded?wsdl.
        /// </summary>
        private void WriteSupportedInterfaces()
        {
            WriteLine(String.Format("<b>{0} </b>", GetString("Rest_SupportedInterfacesLabel")));
            WriteLine(
                String.Format("&nbsp;&nbsp;<a target=\"_blank\" href=\"{0}/{1}?f=json&pretty=true\">{2}</a>",
                    handler.ServicesPath, handler.RawRestUriEncoded, GetString("Rest_REST")));
            WriteLine(
                String.Format("&nbsp;&nbsp;<a target=\"_blank\" href=\"{0}/{1}?wsdl\">{2}</a>",
                    handler.SoapUrl, handler.RawRestUriEncoded, GetString("Rest_SOAP")));
            // Ends the interfaces block before WriteOperations writes its output.
            WriteBreakingLine("<br/>");
        }
    }
}
