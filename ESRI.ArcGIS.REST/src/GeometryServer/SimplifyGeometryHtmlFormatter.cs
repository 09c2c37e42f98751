/*
 * Renders the HTML page for the simplify operation. WriteBody writes a form prefilled with the
 * handler's sr and geometries strings. When handler.OutGeometry is non-null it then writes a
 * localized count line and draws each simplified geometry according to handler.GeometryType. Here
 * the type is a plain value, so envelopes are an explicit case and there is no null branch. Types
 * outside the five listed print only the count.
 */
using System;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.GeometryServer
{
    using Geometry = ESRI.ArcGIS.ADF.ArcGISServer.Geometry;
    class SimplifyGeometryHtmlFormatter : GeometryServerHtmlFormatter
    {
        private SimplifyGeometryRequestHandler handler;

        public SimplifyGeometryHtmlFormatter(SimplifyGeometryRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
            // Set false so input errors do not suppress the body, and the form is still written
            // for correction.
            this.emptyBodyIfErrors = false;
        }

        protected override String Header
        {
            get { return String.Format(GetString("Rest_SimplifyGeometriesHeader"), handler.GeometryServiceName); }
        }

        protected override void WriteBody()
        {
            WriteLine("<form>");
            WriteLine("<table style=\"border:1px solid #000000;\">");
            WriteLine("<tr>");
            WriteLine(String.Format("<td>{0}</td>", GetString("Rest_SpatialRefLabel")));
            WriteLine(String.Format("<td><input type=\"text\" name=\"{0}\" value=\"{1}\" /></td>",
                "sr",
                RestUtils.EscapeFormat(handler.SpatialReferenceString)));
            WriteLine("</tr>");
            WriteLine("<tr valign=\"top\">");
            WriteLine(String.Format("<td>{0}</td>", GetString("Rest_GeometriesLabel")));
            // The textarea name geometries is written inline; it becomes the query parameter the
            // form sends back.
            Write("<td><textarea name=\"geometries\" rows=\"10\" cols=\"50\">");
            // Encoding keeps markup in the echoed geometries from ending the textarea.
            Write(System.Web.HttpUtility.HtmlEncode(handler.InGeometryString));
            WriteLine("</textarea></td>");
            WriteLine("</tr>");
            WriteLine("<tr>");
            WriteLine(String.Format("<td>{0}</td>", GetString("Rest_FormatLabel")));
            // The HTML option submits its localized label as f, while the JSON option sends pjson.
            WriteLine(String.Format("<td><select name=\"f\"><option>{0}</option> <option value=\"pjson\">{1}</option> </select></td>",
                GetString("Rest_HTML"), GetString("Rest_JSON")));
            WriteLine("</tr>");
            WriteLine(String.Format("<tr><td colspan=\"2\"><input type=\"submit\" value=\"{0}\" /></td></tr>", GetString("Rest_Simplify")));
            WriteLine("</table>");
            WriteLine("</form>");

            // When OutGeometry is null, only the form is written.
            Geometry[] outGeometries = handler.OutGeometry;
            if (outGeometries != null)
            {
                // The localized text is used as a second format string, so it must contain a {0}
                // placeholder for the count.
                string fstr = String.Format("&nbsp;(<i>{0}</i>)<br/>", GetString("Rest_NumSimplifiedGeometies"));
                WriteBreakingLine(String.Format(fstr, outGeometries.Length));
                // Not nullable, unlike in the cut and project formatters, so envelopes arrive
                // through their own case below.
                esriGeometryType geomType = handler.GeometryType;
                switch (geomType)
                {
                    case esriGeometryType.esriGeometryPoint:
                        foreach (Geometry geometry in outGeometries)
                        {
                            WritePoint((PointN)geometry);
                        }
                        break;
                    case esriGeometryType.esriGeometryMultipoint:
                        foreach (Geometry geometry in outGeometries)
                        {
                            WriteMultipoint((MultipointN)geometry);
                        }
                        break;
                    case esriGeometryType.esriGeometryPolyline:
                        foreach (Geometry geometry in outGeometries)
                        {
                            WritePolyline((PolylineN)geometry);
                        }
                        break;
                    case esriGeometryType.esriGeometryPolygon:
                        foreach (Geometry geometry in outGeometries)
                        {
                            WritePolygon((PolygonN)geometry);
                        }
                        break;
                    case esriGeometryType.esriGeometryEnvelope:
                        foreach (Geometry geometry in outGeometries)
                        {
                            WriteEnvelope((EnvelopeN)geometry, false);
                        }
                        break;
                    // Returning here has the same effect as break, because nothing follows the
                    // switch.
                    default:
                        return;
                }
            }
        }
    }
}
