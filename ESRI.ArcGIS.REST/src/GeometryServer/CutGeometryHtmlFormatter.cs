/*
 * Renders the HTML page for the cut operation of a geometry service. WriteBody first writes a form
 * whose fields are prefilled from the handler's echoed sr, target and cutter strings, so a
 * submitted page shows the user's input again. It then reads handler.Results. When results exist
 * it prints their count, draws each geometry with a method chosen by handler.GeometryType, and
 * finally writes the cut indices. The handler must have taken in its parameters before WriteBody
 * runs, since every value shown comes from it.
 */
using System;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.GeometryServer
{
    using Geometry = ESRI.ArcGIS.ADF.ArcGISServer.Geometry;
    class CutGeometryHtmlFormatter : GeometryServerHtmlFormatter
    {
        /// <summary>
        /// Held as the cut-specific type so WriteBody can read the target, cutter and result
        /// members.
        /// </summary>
        private CutGeometryRequestHandler handler;

        public CutGeometryHtmlFormatter(CutGeometryRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
            // Set false so errors in the inputs do not suppress the body, and the form still
            // appears with the values to correct.
            this.emptyBodyIfErrors = false;
        }

        protected override String Header
        {
            get { return String.Format(GetString("Rest_CutHeader"), handler.GeometryServiceName); }
        }

        protected override void WriteBody()
        {
            // The form has no action or method, so the browser submits it by GET to the current
            // URL and each field name below becomes a query parameter.
            WriteLine("<form>");
            WriteLine("<table style=\"border:1px solid #000000;\">");
            WriteLine("<tr>");
            WriteLine(String.Format("<td>{0}</td>", GetString("Rest_SpatialRefLabel")));
            WriteLine(String.Format("<td><input type=\"text\" name=\"{0}\" value=\"{1}\" /></td>",
                "sr",
                RestUtils.EscapeFormat(handler.SpatialReferenceString)));
            WriteLine("</tr>");
            WriteLine("<tr valign=\"top\">");
            WriteLine(String.Format("<td>{0}</td>", GetString("Rest_TargetLabel")));
            Write(String.Format("<td><textarea name=\"{0}\" rows=\"10\" cols=\"50\">", "target"));
            // HTML-encoding the echoed target keeps markup inside it, such as a closing textarea
            // tag, from ending the element early; the cutter below is encoded the same way.
            Write(System.Web.HttpUtility.HtmlEncode(handler.InGeometryString));
            WriteLine("</textarea></td>");
            WriteLine("</tr>");
            WriteLine("<tr valign=\"top\">");
            WriteLine(String.Format("<td>{0}</td>", GetString("Rest_CutterLabel")));
            Write(String.Format("<td><textarea name=\"{0}\" rows=\"10\" cols=\"50\">", "cutter"));
            Write(System.Web.HttpUtility.HtmlEncode(handler.CutterString));
            WriteLine("</textarea></td>");
            WriteLine("</tr>");
            WriteLine("<tr>");
            WriteLine(String.Format("<td>{0}</td>", GetString("Rest_FormatLabel")));
            // The HTML option has no value attribute, so choosing it submits its localized label
            // text as f; only the JSON option sends the fixed value pjson.
            WriteLine(String.Format("<td><select name=\"f\"><option>{0}</option> <option value=\"pjson\">{1}</option> </select></td>",
                GetString("Rest_HTML"), GetString("Rest_JSON")));
            WriteLine("</tr>");
            WriteLine(String.Format("<tr><td colspan=\"2\"><input type=\"submit\" value=\"{0}\" /></td></tr>", GetString("Rest_Cut")));
            WriteLine("</table>");
            WriteLine("</form>");

            Geometry[] results = handler.Results;
            // Results are only shown once the cut has run; a null result leaves only the form and
            // the indices line.
            if (results != null)
            {
                // The count line is written even for an empty array, which prints a count of 0 and
                // no shapes.
                WriteBreakingLine(String.Format("&nbsp;(<i># Cut geometries: {0}</i>)<br/>", results.Length));
                // A null type sends every result to WriteEnvelope, so each element must then be an
                // EnvelopeN for the cast to succeed.
                if (handler.GeometryType == null)
                {
                    foreach (Geometry geometry in results)
                    {
                        WriteEnvelope((EnvelopeN)geometry, false);
                    }
                }
                else
                {
                    switch (handler.GeometryType.Value)
                    {
                        // Each case casts every result to one concrete class, so the array is
                        // expected to hold a single geometry type.
                        case esriGeometryType.esriGeometryPolyline:
                            foreach (Geometry geometry in results)
                            {
                                WritePolyline((PolylineN)geometry);
                            }
                            break;
                        case esriGeometryType.esriGeometryPolygon:
                            foreach (Geometry geometry in results)
                            {
                                WritePolygon((PolygonN)geometry);
                            }
                            break;
                        // Cutting yields only polylines or polygons; any other type prints just
                        // the count.
                        default:
                            break;
                    }
                }
            }           

           
            // Written whether or not results exist.
            WriteArrayPropertyLoc("Rest_CutIndices", handler.CutIndexResults);
        }
    }
}
