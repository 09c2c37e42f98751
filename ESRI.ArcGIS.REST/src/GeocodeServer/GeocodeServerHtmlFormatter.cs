/*
 * Renders the HTML description page of a geocode service. The localized header is built from the
 * service name. The body lists the service description, the address fields, the single-line
 * address field when there is one, the candidate and intersection-candidate fields, the spatial
 * reference and the locator properties, then REST and SOAP links and the geocode operations the
 * service supports. Nearly everything is read from the request handler stored at construction,
 * mostly from its Info object. Any exception raised while writing the body is replaced by a
 * not-found RestException that names the service.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Net;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.GeocodeServer
{
    internal class GeocodeServerHtmlFormatter : HtmlFormatter
    {
        /// <summary>
        /// This is the same object passed to the base constructor, kept with its concrete type so
        /// the geocode-specific members can be read.
        /// </summary>
        GeocodeServerRequestHandler handler;

        public GeocodeServerHtmlFormatter(GeocodeServerRequestHandler handler) : base(handler) 
        {
            this.handler = handler;

        }
        protected override string Header
        {
            // Rest_ParenDescription is used as a format string that takes the service name and the
            // fixed type label GeocodeServer.
            get { return String.Format(GetString("Rest_ParenDescription"), handler.GeocodeServiceName, "GeocodeServer"); }
        }
        protected override void WriteBody()
        {
            try
            {
                WritePropertyLoc("Rest_ServiceDescription", handler.ServiceDescription);

                GeocodeServiceInfo info = handler.Info;

                WriteFieldsPropertyLoc("Rest_AddressFields", info.AddressFields, true, false, false, false);

                // The single-line field is optional; when it is null the whole section is left
                // out.
                Field singleLineField = handler.Info.SingleLineAddressField;
                if (singleLineField != null)
                {
                    // Wrapped in a one-element Fields so the same field-table writer used for the
                    // address fields can render it.
                    Fields singleLineFields = new Fields();
                    singleLineFields.FieldArray = new Field[] { singleLineField };
                    WriteFieldsPropertyLoc("Rest_SingleLineAddressField", singleLineFields, true, false, false, false);
                }

                WriteFieldsPropertyLoc("Rest_CandidateFields", info.CandidateFields);
                // Intersection candidate fields are written only when the locator allows
                // intersections.
                if (info.AllowIntersectionCandidateFields)
                {
                    WriteFieldsPropertyLoc("Rest_IntersectionCandidateFields", info.IntersectionCandidateFields);
                }


                // Spatial Reference
                WriteBreakingLine(String.Format("<b>{0} </b>{1}<br/>", GetString("Rest_SpatialReferenceLabel"), SpatialReferenceToString(handler.Info.SpatialReference)));


                // Locator Properties
                WriteLine(String.Format("<b>{0}</b>", GetString("Rest_LocatorPropertiesLabel")));
                WriteLine("<ul id='locatorPropList'>");
                PropertySetProperty[] locProps = info.LocatorProperties.PropertyArray;
                // A null property array gives an empty list element rather than an exception.
                if (locProps != null)
                {
                    foreach (PropertySetProperty p in locProps)
                    {
                        Write("<li>");
                        Write(String.Format(GetString("Rest_GenericBoldDescription2"), p.Key, p.Value));
                        WriteLine("</li>");
                    }
                }
                WriteLine("</ul>");


                WriteSupportedInterfaces();
                WriteSupportedOperations();

            }
            catch
            {
                // Any failure in the sections above, whatever its cause, is reported as the
                // service being unavailable with HTTP 404, and the original exception is dropped.
                string errorString = String.Format(GetString("Rest_ServiceNotAvailable"), handler.GeocodeServiceName, "GeocodeServer");
                throw new RestException(errorString, null, HttpStatusCode.NotFound);
            }
            
        }
        protected override void WriteBreadcrumbs()
        {
            BreadcrumbWriter.WriteGeocodeServerBreadcrumbs(handler);
        }

        //"<b>Supported Interface: </b>"
        // "&nbsp;&nbsp;<a href="http://localhost/arcgis/rest/services/salt_lake_city_geocoding_service/GeocodeServer?f=json&pretty=true">REST</a><br/>"
        // "&nbsp;&nbsp;<a href="http://localhost/arcgis/rest/services/salt_lake_city_geocoding_service/GeocodeServer?wsdl">SOAP</a><br/>" +
        // "<br/>\n");

        private void WriteSupportedInterfaces()
        {
            WriteLine(String.Format("<b>{0} </b>", GetString("Rest_SupportedInterfacesLabel")));
            // The REST link points back at this same resource with f=json and pretty=true; the
            // SOAP link uses the handler's SOAP URL with the same encoded path.
            WriteLine(String.Format("&nbsp;&nbsp;<a target=\"_blank\" href=\"{0}/{1}?f=json&pretty=true\">{2}</a>", handler.ServicesPath, handler.RawRestUriEncoded, GetString("Rest_REST")));
            WriteLine(String.Format("&nbsp;&nbsp;<a target=\"_blank\" href=\"{0}/{1}?wsdl\">{2}</a>", handler.SoapUrl, handler.RawRestUriEncoded, GetString("Rest_SOAP")));
            WriteBreakingLine("<br/>");

        }

        private void WriteSupportedOperations()
        {
            // Each Pair holds the operation's relative path and its localized label. With neither
            // capability the list is empty and is still handed to the base writer.
            List<Pair> ops = new List<Pair>();
            
            if (handler.Info.SupportsGeocodeCapability)
            {
                ops.Add(new Pair("findAddressCandidates", GetString("Rest_FindAddressCandidates")));
            }

            if (handler.Info.SupportsReverseGeocodeCapability)
            {
                ops.Add(new Pair("reverseGeocode", GetString("Rest_ReverseGeocode")));
            }
        
            WriteSupportedOperations(ops);

        }
    } 
}
