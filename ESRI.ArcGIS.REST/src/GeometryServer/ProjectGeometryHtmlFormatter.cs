/*
 * Renders the HTML page for the geometry service's project operation: a form with inSR, outSR,
 * geometries and f fields filled from the handler's current request values, followed by the
 * projected geometries when the handler has any. The form has no method or action attribute, so a
 * browser submits it by GET to the current URL. Header and WriteBody are both overridden, so the
 * parent's description, interface links and operation list are not written. Breadcrumbs still come
 * from the inherited WriteBreadcrumbs. Each output geometry is cast to the concrete class matching
 * the handler's geometry type, and any other concrete class makes that cast throw.
 */
using System;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.GeometryServer
{
    using Geometry = ESRI.ArcGIS.ADF.ArcGISServer.Geometry;
    class ProjectGeometryHtmlFormatter : GeometryServerHtmlFormatter
    {
        /// <summary>
        /// Shadows the parent's handler field with the project-specific type, so the result members
        /// such as OutGeometry and GeometryType can be read.
        /// </summary>
        private ProjectGeometryRequestHandler handler;

        public ProjectGeometryHtmlFormatter(ProjectGeometryRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
            this.emptyBodyIfErrors = false;
        }

        protected override String Header
        {
            get { return String.Format(GetString("Rest_ProjectHeader"), handler.GeometryServiceName); }
        }

        protected override void WriteBody()
        {
            WriteLine("<form>");
            WriteLine("<table style=\"border:1px solid #000000;\">");
            WriteLine("<tr>");
            WriteLine(String.Format("<td>{0}</td>", GetString("Rest_InSpatialRefWKIDLabel")));
            WriteLine(String.Format("<td><input type=\"text\" name=\"inSR\" value=\"{0}\" /></td>",
                RestUtils.EscapeFormat(handler.InSpatialReferenceString)));
            WriteLine("</tr>");
            WriteLine("<tr>");
            WriteLine(String.Format("<td>{0}</td>", GetString("Rest_OutSpatialRefWKIDLabel")));
            WriteLine(String.Format("<td><input type=\"text\" name=\"outSR\" value=\"{0}\" /></td>",
                RestUtils.EscapeFormat(handler.OutSpatialReferenceString)));
            WriteLine("</tr>");
            WriteLine("<tr valign=\"top\">");
            WriteLine(String.Format("<td>{0}</td>", GetString("Rest_GeometriesLabel")));
            Write(String.Format("<td><textarea name=\"{0}\" rows=\"10\" cols=\"50\">", "geometries"));
            // HTML encoding keeps characters such as < or & in the submitted geometry JSON from
            // ending the textarea or being read as markup.
            Write(System.Web.HttpUtility.HtmlEncode(handler.InGeometryString));         
            WriteLine("</textarea></td>");
            WriteLine("</tr>");
            WriteLine("<tr>");
            WriteLine(String.Format("<td>{0}</td>", GetString("Rest_FormatLabel")));
            // The first option has no value attribute, so the browser submits its visible text,
            // the Rest_HTML string, as f; the second submits "pjson".
            WriteLine(String.Format("<td><select name=\"f\"><option>{0}</option> <option value=\"pjson\">{1}</option> </select></td>",
                GetString("Rest_HTML"), GetString("Rest_JSON")));            
            WriteLine("</tr>"); 
            WriteLine(String.Format("<tr><td colspan=\"2\"><input type=\"submit\" value=\"{0}\" /></td></tr>", GetString("Rest_Project")));                              
            WriteLine("</table>");
            WriteLine("</form>");

            Geometry[] outGeometries = handler.OutGeometry;
            // A null result means nothing has been projected yet, so only the form is shown.
            if (outGeometries != null)
            {                
                // For example, three projected geometries give "(# project geometries: 3)" above
                // the list.
                WriteBreakingLine(String.Format("&nbsp;(<i># project geometries: {0}</i>)<br/>", outGeometries.Length));
                // With no geometry type, every result is treated as an envelope; the return then
                // skips the typed switch.
                if (handler.GeometryType == null)
                {
                    foreach (Geometry geometry in outGeometries)
                    {
                        WriteEnvelope((EnvelopeN)geometry, false);
                    }
                    return;
                }
                switch (handler.GeometryType.Value)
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
                    // Types other than the four above get only the count line and no geometry
                    // listing.
                    default:
                        return;
                }
            }
        }
    }
}
