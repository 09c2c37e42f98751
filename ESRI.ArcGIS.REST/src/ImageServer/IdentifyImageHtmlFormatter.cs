/*
 * Renders the HTML page for an image-service identify request: a form that echoes the caller's
 * inputs and, once a request has actually been submitted, the identify result below it. The result
 * comes from the handler's IdentifyResult property, which runs the identify on its first access.
 * Output is produced in document order through the base formatter's Write helpers, with localized
 * labels looked up by key.
 */
using System;
using System.Web;
using ESRI.ArcGIS.REST.ImageServer;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.ImageServer
{
    internal class IdentifyImageHtmlFormatter : HtmlFormatter
    {
        private IdentifyImageRequestHandler handler;

        public IdentifyImageHtmlFormatter(IdentifyImageRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
            // emptyBodyIfErrors is turned off for this page. WriteBody writes the form even when
            // errors exist and skips only the results.
            emptyBodyIfErrors = false;
        }
        protected override void WriteBreadcrumbs()
        {
            BreadcrumbWriter.WriteImageServerBreadcrumbs(handler);
        }
        override protected String Header
        {
            get
            {
                return String.Format(GetString("Rest_IdentifyImageImageName"), handler.ServiceName);
            }
        }

        protected override void WriteBody()
        {
            WriteForm();

            if (Errors.Count == 0)
            {
                // Results appear only for a POST or for a GET with at least one query-string
                // entry, so opening the page with no parameters shows just the empty form.
                if (handler.Context.Request.HttpMethod == "POST" ||
                   (handler.Context.Request.HttpMethod == "GET" && handler.Context.Request.QueryString.Count > 0))
                {
                    ImageServerIdentifyResult result = handler.IdentifyResult;
                    
                    WriteIdentifyResults(result);
                }
            }
        }

        private void WriteIdentifyResults(ImageServerIdentifyResult result)
        {
            // Only the first entry of the result's property set is used. Its value is listed only
            // when it is a string array; otherwise the Values list receives null.
            PropertySetProperty property = null;
            if (result != null && result.Properties != null)
            {
                property = result.Properties.PropertyArray[0];
            }

            if (Errors.Count == 0)
            {
                // A null result prints a "no results found" note instead of the fields.
                if (result == null)
                {
                    Write("<i>");
                    Write(GetString("Rest_NoResultsFound"));
                    WriteLine("</i>");
                }
                else
                {
                    WritePropertyLocNoBoldNoBr("Rest_ObjectID", result.OID.ToString());
                    WritePropertyLocNoBoldNoBr("Rest_Name", result.Name);
                    WritePropertyLocNoBoldNoBr("Rest_Value", result.Value);
                    WriteLabelLoc("Rest_Location");
                    // The location is written as a point only if it is a PointN; any other
                    // geometry type reaches WritePoint as null.
                    WritePoint("Rest_Point", result.Location as PointN);
                    WritePropertyLocNoBoldNoBr("Rest_Properties", "");
                    Write("<ul>");
                    WriteArrayPropertyNoBoldNoBrLoc("Rest_Values", property == null ? null : property.Value as string[]);
                    Write("</ul>");
                    WriteCatalogItems(result.CatalogItems);
                    WriteArrayPropertyNoBoldNoBrLoc("Rest_CatalogItemVisibilities", result.CatalogItemVisibilities);
                }
            }
        }

        private void WriteCatalogItems(RecordSet recordSet)
        {
            // A missing record set prints the no-results text in place of the catalog items.
            if (recordSet == null)
            {
                WritePropertyLocNoBoldNoBr("Rest_CatalogItems", GetString("Rest_NoResultsFound"));
                return;
            }
            Fields fields = recordSet.Fields;
            Record[] records = recordSet.Records;

            // Records are written only when both fields and records exist, preceded by a count
            // line; for example, three records give "# of records: 3". The geometry field index
            // and the field count are passed on to WriteRecords.
            if (fields != null && records != null)
            {
                int geometryFieldIndex = RequestHandlerUtils.GetGeometryFieldIndex(fields);
                WritePropertyLocNoBold("Rest_CatalogItems", String.Format("# of records: {0}", records.Length));
                WriteRecords(recordSet, -1, fields.FieldArray.Length, geometryFieldIndex);
            }
        }
        private void WriteForm()
        {
            // The form submits back to the same REST resource, and each input is prefilled with
            // the caller's previous raw text. That text is HTML-encoded so it is shown literally
            // inside the textarea.
            WriteLine(String.Format("<form action=\"{0}/{1}\">", handler.ServicesPath, handler.RawRestUri));
            WriteLine("<table style=\"border:1px solid #000000;\">");

            WriteLine("</tr>");
            // Geometry
            WriteLine("<tr valign=\"top\">");
            Write("<td>");
            WriteLabelLoc("Rest_Geometry");
            WriteLine("</td>");
            Write("<td><textarea name=\"geometry\" rows=\"5\" cols=\"55\">");
            Write(HttpUtility.HtmlEncode(handler.InGeometryString));
            WriteLine("</textarea></td>");
            WriteLine("<tr>");

            //geometryType
            WriteLine("<tr valign=\"top\">");
            Write("<td>");
            WriteLabelLoc("Rest_GeometryType");
            WriteLine("</td>");
            WriteLine("<td>");
            // Only point and polygon are offered, the two types the handler can build; the current
            // choice is marked as selected.
            WriteLine("<select name=\"geometryType\">");
            WriteLine(String.Format("<option value=\"esriGeometryPoint\"{0}>{1}</option>",
                (handler.InGeometryType == esriGeometryType.esriGeometryPoint) ? " selected='true'" : "", GetString("Rest_Point")));
            WriteLine(String.Format("<option value=\"esriGeometryPolygon\"{0}>{1}</option>",
                (handler.InGeometryType == esriGeometryType.esriGeometryPolygon) ? " selected='true'" : "", GetString("Rest_Polygon")));
            WriteLine("</select>");
            WriteLine("</td>");
            WriteLine("</tr>");

            // mosaicRule
            WriteLine("<tr valign=\"top\">");
            WriteLine("<td>");
            WriteLabelLoc("Rest_MosaicRule");
            WriteLine("</td>");
            Write(String.Format("<td><textarea  name=\"{0}\" rows=\"5\" cols=\"55\">", "mosaicRule"));
            Write(HttpUtility.HtmlEncode(handler.InMosaicRuleString));
            WriteLine("</textarea></td>");
            
            // PixelSize
            HtmlUtils.WriteTextInput(this, "Rest_PixelSize", "pixelSize", handler.InPixelSizeString, "30");



            WriteLine("<tr>");
            Write("<td>");
            Write(GetString("Rest_FormatLabel"));
            WriteLine(" </td>");
            WriteLine("<td>");
            // The format list submits html or pjson, and pjson is marked as selected when the
            // handler's Format is json.
            WriteLine(String.Format("<select name=\"{0}\">", "f"));
            WriteLine(String.Format("<option value=\"{0}\"{1}>{2}</option>", "html",
                (handler.Format == "html") ? " selected='true'" : "", GetString("Rest_HTML")));
            WriteLine(String.Format("<option value=\"{0}\"{1}>{2}</option>", "pjson",
                (handler.Format == "json") ? " selected='true'" : "", GetString("Rest_JSON")));
            WriteLine("</select>");
            WriteLine("</td>");
            WriteLine("</tr>");

            WriteLine("<tr>");
            WriteLine("<td colspan=\"2\" align=\"left\">");
            WriteLine(String.Format("<input type=\"submit\" value=\"{0}\" />", GetString("Rest_IdentifyMapImageGET")));
            // The first button submits with the form's default GET method; the second switches the
            // method to POST just before submitting.
            WriteLine(String.Format("<input type=\"submit\" value=\"{0}\" onclick=\"this.form.method='post';\"/>", GetString("Rest_IdentifyMapImagePOST")));
            WriteLine("</td>");
            WriteLine("</tr>");

            WriteLine("</table>");
            WriteLine("</form>");
            WriteBreakingLine();
            
        }
    }
}
