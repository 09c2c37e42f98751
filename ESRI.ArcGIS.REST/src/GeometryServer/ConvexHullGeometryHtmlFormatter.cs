/*
 * Renders the HTML page for the convex hull operation. The page is a form with the spatial
 * reference, the input geometries and the output format, followed by the handler's result geometry
 * when one exists. The handler holds both the echoed inputs and the computed result, so a
 * submitted form redisplays what was sent.
 */
namespace ESRI.ArcGIS.REST.GeometryServer
{
    using ESRI.ArcGIS.ADF.ArcGISServer;

    internal class ConvexHullGeometryHtmlFormatter : GeometryServerHtmlFormatter
    {
        private ConvexHullGeometryRequestHandler handler;

        public ConvexHullGeometryHtmlFormatter(ConvexHullGeometryRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
            this.emptyBodyIfErrors = false;
        }

        protected override string Header
        {
            get
            {
                return string.Format( GetString("Rest_ConvexHullHeader"), handler.GeometryServiceName);
            }
        }

        protected override void WriteBody()
        {
            WriteLine("<form>");
            WriteLine("<table style=\"border:1px solid #000000;\">");

            //
            // Spatial reference
            //
            WriteLine("<tr>");
            WriteLine(string.Format("<td>{0}</td>", GetString("Rest_SpatialRefLabel")));
            // The spatial reference text goes through RestUtils.EscapeFormat before it is placed
            // in the value attribute.
            WriteLine(string.Format("<td><input type=\"text\" name=\"sr\" value=\"{0}\" /></td>", RestUtils.EscapeFormat(handler.SpatialReferenceString)));
            WriteLine("</tr>");

            //
            //  Geometries
            //
            WriteLine("<tr valign=\"top\">");
            WriteLine(string.Format("<td>{0}</td>", GetString("Rest_GeometriesLabel")));
            Write(string.Format("<td><textarea name=\"{0}\" rows=\"10\" cols=\"50\">", "geometries"));
            // The geometry text is HTML-encoded so it can sit inside the textarea without closing
            // it early.
            Write(System.Web.HttpUtility.HtmlEncode(handler.InGeometriesString));
            WriteLine("</textarea></td>");
            WriteLine("</tr>");

            //
            // Format
            //
            WriteLine("<tr>");
            WriteLine(string.Format("<td>{0}</td>", GetString("Rest_FormatLabel")));
            // The first option has no value attribute, so a browser submits its displayed text as
            // f; only the second option sends pjson.
            WriteLine(string.Format("<td><select name=\"f\"><option>{0}</option>" 
                            +  " <option value=\"pjson\">{1}</option>"
                            +  " </select></td>", GetString("Rest_HTML"), GetString("Rest_JSON")));
            WriteLine("</tr>");

            WriteLine(string.Format("<tr><td colspan=\"2\"><input type=\"submit\" value=\"{0}\" /></td></tr>", GetString("Rest_ConvexHull")));
            WriteLine("</table>");
            WriteLine("</form>");

            Geometry results = handler.Result;

            // No result means nothing is written below the form.
            if (results != null)
            {
                // With no geometry type on the handler, the result must be an EnvelopeN for this
                // cast to succeed.
                if (!handler.GeometryType.HasValue)
                {
                    // Treat it as an envelope
                    WriteEnvelope( (EnvelopeN)results, false );
                }
                else
                {
                    // Otherwise the base class draws the result according to its own geometry
                    // type.
                    WriteGeometry( results );
                }
            }

        }
    }
}
