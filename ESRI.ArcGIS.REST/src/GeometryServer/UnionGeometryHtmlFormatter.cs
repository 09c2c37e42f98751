/*
 * Renders the HTML page for the geometry service's union operation. The page is a GET form with
 * the spatial reference and geometry list echoed from the handler, followed by the union result
 * when the handler has one.
 */
using System.Web;

using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.GeometryServer
{
    class UnionGeometryHtmlFormatter : GeometryServerHtmlFormatter
    {
        private UnionGeometryRequestHandler handler;

        public UnionGeometryHtmlFormatter(UnionGeometryRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
            // Cleared before rendering, so the base formatter's errors check reads false rather
            // than its default.
            emptyBodyIfErrors = false;
        }

        protected override string Header
        {
            get
            {
                return string.Format(GetString("Rest_UnionHeader"), handler.GeometryServiceName);
            }
        }

        protected override void WriteBody()
        {
            WriteLine("<form>");
            WriteLine("<table style=\"border:1px solid #000000;\">");

            WriteLine("<tr>");
            WriteLine(string.Format("<td>{0}</td>", GetString("Rest_SpatialRefLabel")));
            WriteLine(string.Format("<td><input type=\"text\" name=\"sr\" value=\"{0}\" /></td>", RestUtils.EscapeFormat(handler.SpatialReferenceString)));
            WriteLine("</tr>");

            WriteLine("<tr valign=\"top\">");
            WriteLine(string.Format("<td>{0}</td>", GetString("Rest_GeometriesLabel")));
            Write(string.Format("<td><textarea name=\"{0}\" rows=\"10\" cols=\"50\">", "geometries"));
            // The geometry JSON is HTML-encoded to keep it inside the textarea.
            Write(HttpUtility.HtmlEncode(handler.InGeometriesString));
            WriteLine("</textarea></td>");
            WriteLine("</tr>");

            WriteLine("<tr>");
            WriteLine(string.Format("<td>{0}</td>", GetString("Rest_FormatLabel")));
            WriteLine(string.Format("<td><select name=\"f\"><option>{0}</option> <option value=\"pjson\">{1}</option> </select></td>", GetString("Rest_HTML"), GetString("Rest_JSON")));
            WriteLine("</tr>");

            WriteLine(string.Format("<tr><td colspan=\"2\"><input type=\"submit\" value=\"{0}\" /></td></tr>", GetString("Rest_Union")));

            WriteLine("</table>");
            WriteLine("</form>");

            ESRI.ArcGIS.ADF.ArcGISServer.Geometry geometry = handler.Result;
            if (geometry != null)
            {
                // With no GeometryType, the result is cast to EnvelopeN and written as an
                // envelope. Otherwise WriteGeometry renders it.
                if (!handler.GeometryType.HasValue)
                    WriteEnvelope((EnvelopeN)geometry, false);
                else
                    WriteGeometry(geometry);
            }
        }

    }
}
