/*
 * Renders the HTML page for the reverse geocode operation. The page is a form that echoes the
 * current location, search distance, output spatial reference and format, followed by the address
 * found when the request carried parameters. The request handler supplies every value shown: the
 * parsed inputs, the service info and the result property set. WriteBody draws the form, then
 * calls WriteReverseGeocodeResults only when no errors were recorded and a query string is
 * present.
 */
namespace ESRI.ArcGIS.REST.GeocodeServer
{
    using ESRI.ArcGIS.ADF.ArcGISServer;
    using System;

    internal class ReverseGeocodeHtmlFormatter : GeocodeServerHtmlFormatter
    {
        /// <summary>
        /// The same object passed to the base constructor, kept with its concrete type so the
        /// reverse-geocode properties can be read.
        /// </summary>
        private ReverseGeocodeRequestHandler handler;

        public ReverseGeocodeHtmlFormatter(ReverseGeocodeRequestHandler handler) : base(handler)
        {
            this.handler = handler;
            // Clears the inherited flag; WriteBody does its own Errors check before writing any
            // results.
            this.emptyBodyIfErrors = false;
        }

        protected override string Title
        {
            get
            {
                // The localized resource is a format string whose {0} receives the geocode service
                // name.
                return string.Format(GetString("Rest_RevGeocodeTitle"), handler.GeocodeServiceName);
            }
        }

        protected override string Header
        {
            get
            {
                return string.Format( GetString("Rest_RevGeocodeHeader"), handler.GeocodeServiceName);
            }
        }

        protected override void WriteBody()
        {
            // Without service info or the reverse geocode capability, the body stays empty: no
            // form and no results.
            if (this.handler.Info == null || !this.handler.Info.SupportsReverseGeocodeCapability)
                return;
            WriteLine("<form>");
            WriteLine("<table style=\"border:1px solid #000000;\">");

            WriteLine(string.Format("<tr><td colspan=\"2\"><b>{0} </b></td></tr>", GetString("Rest_RevGeocodeLabel")));

            WriteLine("<tr>");
            // Echoed values are HTML-encoded so that quotes or angle brackets in the request
            // cannot break out of the value attribute.
            WriteLine(string.Format("<td>Location:</td><td><input type=\"text\" name=\"location\" value=\"{0}\" size=\"50\" /></td>", Context.Server.HtmlEncode(handler.Location)));
            WriteLine("</tr>");
            
            WriteLine("<tr>");
            WriteLine(string.Format("<td>{0}</td>", GetString("Rest_SearchDistanceLabel")));
            WriteLine("<td>");
            // A missing or empty distance shows as 0 in the box; any other value is HTML-encoded
            // before it is echoed.
            WriteLine(String.Format("<input type=\"text\" name=\"distance\" value=\"{0}\" size=\"5\" />", String.IsNullOrEmpty(handler.DistanceQS) ? "0" : Context.Server.HtmlEncode(handler.DistanceQS)));
            WriteLine("&nbsp;" + GetString("Rest_Meters"));
            WriteLine("</td>");
            WriteLine("</tr>");

            WriteLine("<tr>");
            Write("<td>"); Write(GetString("Rest_SpatialReference")); WriteLine(" </td>");
            WriteLine(String.Format("<td><input type=\"text\" name=\"outSR\" size=\"50\" value=\"{0}\" /></td>", Context.Server.HtmlEncode(handler.outSRString)));
            WriteLine("</tr>");

            WriteLine("<tr>");
            Write("<td>"); Write(GetString("Rest_FormatLabel")); WriteLine(" </td>");
            WriteLine("<td>");
            WriteLine("<select name=\"f\">");
            WriteLine(String.Format("<option value=\"{0}\"{1}>{2}</option>", "html", handler.Format == "html" ? " selected='true'" : "", GetString("Rest_HTML")));
            // Info is known to be non-null here because of the early return at the top. The KMZ
            // choice appears only when the service allows KML.
            if (handler.Info.AllowKml)
                WriteLine(String.Format("<option value=\"{0}\"{1}>{2}</option>", "kmz", handler.Format == "kmz" ? " selected='true'" : "", GetString("Rest_KMZ")));
            WriteLine(String.Format("<option value=\"{0}\"{1}>{2}</option>", "pjson", handler.Format == "json" ? " selected='true'" : "", GetString("Rest_JSON")));
            WriteLine("</select>");
            WriteLine("</td>");
            WriteLine("</tr>");

            WriteLine("<tr><td colspan=\"2\">");
            WriteLine("<input type=\"submit\" value=\"Find\" />");
            WriteLine("</td></tr>");

            WriteLine("</table>");
            WriteLine("</form>");

            // A first visit with no query string gets the form alone. Results are drawn only for a
            // request that has parameters and no recorded errors.
            if (Errors.Count == 0 && handler.Context.Request.QueryString.Count > 0)
            {
                 WriteReverseGeocodeResults();
            }
        }
        
        private void WriteReverseGeocodeResults()
        {
            // Nothing is written when there is no result or the result has no property array.
            if (handler.Results != null && handler.Results.PropertyArray != null)
            {
                PropertySetProperty[] properties = handler.Results.PropertyArray;
                PropertySetProperty prop;
                int idxLocation = -1;

                WriteLine(string.Format("<b>{0}</b>", GetString("Rest_RevGeocodeAddressLabel")));
                WriteLine("<ul>");
                for (int i = 0; i < properties.Length; i++)
                {
                    prop = properties[i];
                    // Point values are kept out of the address list and only their index is
                    // remembered for the location section. If several properties hold points, the
                    // last one wins.
                    if (prop.Value is PointN)
                    {
                        idxLocation = i;
                    }
                    else
                    {
                        // A null value prints as an empty string after its key.
                        WriteBreakingLine(string.Format("<i>{0}</i>: {1}", prop.Key, prop.Value ?? ""));
                    }
                }
                WriteLine("</ul>");

                // idxLocation stays -1 when no property held a PointN, so the whole location
                // section, including X, Y and spatial reference, is skipped.
                if (idxLocation != -1)
                {
                    PointN location = (PointN)properties[idxLocation].Value;

                    WriteLine(string.Format("<b>{0}</b>", GetString("Rest_RevGeocodeLocationLabel")));
                    WriteLine("<ul>");
                    WriteBreakingLine(string.Format("{0} {1}", GetString("Rest_XLabel"), location.X));
                    WriteBreakingLine(string.Format("{0} {1}", GetString("Rest_YLabel"), location.Y));
                    
                    WriteSpatialReference(location.SpatialReference);

                    WriteLine("</ul>");
                }
            }
        }
    }
}
