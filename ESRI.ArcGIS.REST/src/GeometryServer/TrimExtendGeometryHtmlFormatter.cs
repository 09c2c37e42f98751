/*
 * Renders the HTML page for the trim/extend operation. The page is a form for the spatial
 * reference, the polylines to change, the line to trim or extend them to, the extendHow flag and
 * the output format, followed by the resulting polylines. Each input is read back from the
 * handler, and results are listed only when the handler holds a result array.
 */
namespace ESRI.ArcGIS.REST.GeometryServer
{
    using ESRI.ArcGIS.ADF.ArcGISServer;
    using System;


    internal class TrimExtendGeometryHtmlFormatter : GeometryServerHtmlFormatter
    {
        private TrimExtendGeometryRequestHandler handler;

        public TrimExtendGeometryHtmlFormatter(TrimExtendGeometryRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
            this.emptyBodyIfErrors = false;
        }

        protected override string Header
        {
            get
            {
                return string.Format( GetString("Rest_TrimExtendHeader"), handler.GeometryServiceName);
            }
        }


        protected override void WriteBody()
        {
            WriteLine("<form>");
            WriteLine("<table style=\"border:1px solid #000000;\">");

            //
            // Spatial reference
            //
            WriteLine( "<tr>" );
            WriteLine(string.Format("<td>{0}</td>", GetString("Rest_SpatialRefLabel")));
            WriteLine(string.Format("<td><input type=\"text\" name=\"sr\" value=\"{0}\" /></td>", RestUtils.EscapeFormat(handler.SpatialReferenceString)));
            WriteLine("</tr>");

            //
            //  Polyline Set
            //
            WriteLine("<tr valign=\"top\">");
            WriteLine(string.Format("<td>{0}</td>", GetString("Rest_InPolylinesLabel")));
            Write(String.Format("<td><textarea name=\"{0}\" rows=\"10\" cols=\"50\">", "polylines"));
            // Both textareas HTML-encode their echoed text so that geometry content cannot close
            // the element early.
            Write(System.Web.HttpUtility.HtmlEncode(handler.InPolylinesString));
            WriteLine("</textarea></td>");
            WriteLine("</tr>");

            WriteLine("<tr valign=\"top\">");
            WriteLine(string.Format("<td>{0}</td>", GetString("Rest_TrimExtendLineLabel")));
            Write(String.Format("<td><textarea name=\"{0}\" rows=\"10\" cols=\"50\">", "trimExtendTo"));
            Write(System.Web.HttpUtility.HtmlEncode(handler.TrimExtendToString));
            WriteLine("</textarea></td>");
            WriteLine("</tr>");

            //
            // Extend How flag
            //
            WriteLine("<tr>");
            WriteLine(string.Format("<td>{0}</td>", GetString("Rest_ExtendHowLabel")));
            // ExtendHow is nullable; it is echoed as its numeric text, or left blank when unset.
            WriteLine(string.Format("<td><input type=\"text\" name=\"{0}\" value=\"{1}\" /></td>", "extendHow", handler.ExtendHow.HasValue ? handler.ExtendHow.Value.ToString() : ""));
            WriteLine("</tr>");

            //
            // Format
            //
            WriteLine("<tr>");
            WriteLine(string.Format("<td>{0}</td>", GetString("Rest_FormatLabel")));
            WriteLine(string.Format("<td><select name=\"f\"><option>{0}</option>"
                            +  " <option value=\"pjson\">{1}</option>"
                            +  " </select></td>", GetString("Rest_HTML"), GetString("Rest_JSON")));
            WriteLine("</tr>");

            WriteLine(string.Format("<tr><td colspan=\"2\"><input type=\"submit\" value=\"{0}\" /></td></tr>", GetString("Rest_TrimExtend")));
            WriteLine("</table>");
            WriteLine("</form>");

            Polyline[] results = handler.Results;
            PolylineN polyN;

            if (results != null)
            {
                // A count line comes first, e.g. three results print a count of 3, followed by
                // each polyline in array order.
                WriteBreakingLine(string.Format("&nbsp;(<i># Result Polylines: {0}</i>)<br/>", results.Length));

                foreach (Polyline polyG in results)
                {
                    // Each element is cast to PolylineN for WritePolyline; every element must be a
                    // PolylineN for the cast to succeed.
                    polyN = (PolylineN)polyG;
                    WritePolyline(polyN);
                }
            }
        }
    }
}
