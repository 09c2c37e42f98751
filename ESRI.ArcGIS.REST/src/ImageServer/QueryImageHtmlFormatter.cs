/*
 * Renders the HTML query page of an image service: a form echoing the submitted parameters,
 * followed, once a query has run, by its result. WriteBody always writes the form, then shows one
 * of three results chosen by the processed flags: a count, a list of object IDs, or records with
 * their attributes and optional geometry. Each object ID links to its item under the image service
 * URL, which the constructor derives from the request URL. Results are written only when no errors
 * have been recorded.
 */
namespace ESRI.ArcGIS.REST.ImageServer
{
    using System;
    using System.Collections.Generic;
    using System.Web;
    using ESRI.ArcGIS.ADF.ArcGISServer;

    internal class QueryImageHtmlFormatter : HtmlFormatter
    {
        private QueryImageRequestHandler handler;
        /// <summary>
        /// HTML-attribute-encoded once here, so every link written later uses it as it is.
        /// </summary>
        private string imageServerURL;

        public QueryImageHtmlFormatter(QueryImageRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
            // The parent URL is found by cutting the raw URL at the last '/' before any query string, so
            // ".../ImageServer/query" becomes ".../ImageServer"; OBJECTID links are built relative
            // to it.
            imageServerURL = HttpUtility.HtmlAttributeEncode(handler.RawUrl.Substring(0, handler.RawUrl.Split('?')[0].LastIndexOf('/')));
            // Cleared here; the result branches below check Errors themselves before writing
            // anything.
            emptyBodyIfErrors = false;
        }

        protected override void WriteBreadcrumbs()
        {
            BreadcrumbWriter.WriteImageServerBreadcrumbs(handler);
        }

        protected override String Header
        {
            get
            {
                // The localized header receives the service name as its {0}.
                return String.Format(GetString("Rest_QueryImageImageName"), handler.ServiceName);
            }
        }

        protected override void WriteBody()
        {
            // The form is written first, so it appears even when no query runs.
            WriteForm();

            // Stops after the form when the request carries no parameters or the handler cannot
            // run the query.
            if (!handler.HasParams) return;
            if (!handler.CanExecute()) return;

            // A GET needs at least one query-string value; any POST qualifies.
            if ((handler.Context.Request.HttpMethod == "GET" && handler.Context.Request.QueryString.Count > 0) ||
                (handler.Context.Request.HttpMethod == "POST"))
            {
                // returnCountOnly takes precedence over returnIdsOnly, and records are shown only
                // when both are false.
                if (handler.ProcessedParams.returnCountOnly)
                {
                    // A negative count is not shown.
                    if (handler.ResultAsCount >= 0 && Errors.Count == 0)
                    {
                        Write("Count: " + handler.ResultAsCount + "<br/>");
                    }
                }
                else if (handler.ProcessedParams.returnIdsOnly)
                {
                    if (handler.ResultAsIds != null && Errors.Count == 0)
                    {
                        WriteFIDSet(handler.ResultAsIds);
                    }
                }
                else
                {
                    if (handler.ResultAsRecords != null && Errors.Count == 0)
                    {
                        WriteRecordsResult(handler.ResultAsRecords);
                    }
                }
            }
        }

        private void WriteForm()
        {
            WriteLine("<form>");
            WriteLine("<table class='formTable' style=\"border:1px solid #000000;\">");
            HtmlUtils.WriteTextInput(this, "Rest_ObjectIds", "objectIds", handler.RawParams.objectIds, "50");
            HtmlUtils.WriteTextInput(this, "Rest_Where", "where", handler.RawParams.where, "50");
            HtmlUtils.WriteTextInput(this, "Rest_Time", "time", handler.RawParams.time, "50");
            HtmlUtils.WriteTextArea(this, "Rest_InputGeometry", "geometry", handler.RawParams.geometry, "5", "40");
            HtmlUtils.WriteGeometryTypeCombo(this, handler.RawParams.geometryType);
            HtmlUtils.WriteTextInput(this, "Rest_InputSpatialReference", "inSR", handler.RawParams.inSR, "75");
            HtmlUtils.WriteSpatialRelCombo(this, handler.RawParams.spatialRel);
            HtmlUtils.WriteTextInput(this, "Rest_OutFields", "outFields", handler.RawParams.outFields, "50");
            HtmlUtils.WriteYesNoRadio(this, "Rest_ReturnGeometry", "returnGeometry", handler.ProcessedParams.returnGeometry);
            HtmlUtils.WriteTextInput(this, "Rest_OutputSpatialReference", "outSR", handler.RawParams.outSR, "75");
            HtmlUtils.WriteYesNoRadio(this, "Rest_ReturnCountOnly", "returnCountOnly", handler.ProcessedParams.returnCountOnly);
            HtmlUtils.WriteYesNoRadio(this, "Rest_ReturnIDsOnly", "returnIdsOnly", handler.ProcessedParams.returnIdsOnly);
            HtmlUtils.WriteFormatCombo(this, handler.Format);
            WriteLine(String.Format("<tr><td colspan='2' align='left'><input type='submit' value='{0}' /></td></tr>", GetString("Rest_QueryFeatures")));
            WriteLine("</table>");
            WriteLine("</form>");
        }

        private void WriteRecordsResult(RecordSet records)
        {
            Record[] reocordsArray = records.Records;
            RecordSetInfo r = new RecordSetInfo(records);
            String[] fieldNames = r.fieldNames;
            List<int> attributeIndices = r.attributeFieldIndices; // will have all fields

            int objectIDFieldIndex = r.objectIDFieldIndex;
            int geometryFieldIndex = r.geometryFieldIndex;
            // OBJECTID is removed so it is not repeated among the attributes, since it is written
            // as a link instead; List.Remove drops only the first occurrence and does nothing if
            // the index is absent.
            attributeIndices.Remove(objectIDFieldIndex); // remove OBJECTID from list of indices to be returned - we have to do that since all the fields are already selected

            WriteBreakingLine(String.Format("<i>#records:{0}</i>", reocordsArray.Length));
            foreach (Record rec in reocordsArray)
            {
                // The object ID value is unboxed directly, so it has to be a boxed int.
                int objID = (int)rec.Values[objectIDFieldIndex];
                WriteLine("<ul>");
                WriteBreakingLine(String.Format("OBJECTID: <a href=\"{0}/{1}\">{2}</a>", imageServerURL, objID, objID));
                foreach (int fldi in attributeIndices)
                {
                    // Field values are HTML-encoded; field names are inserted as they are.
                    WriteBreakingLine(String.Format(GetString("Rest_GenericValue"), fieldNames[fldi], HttpUtility.HtmlEncode(Convert.ToString(rec.Values[fldi]))));
                }
                WriteBreakingLine();

                if (handler.ProcessedParams.returnGeometry)
                {
                    // The geometry value is read only when returnGeometry is set.
                    Object geometryAsObject = rec.Values[geometryFieldIndex];
                    WriteGeometry(geometryAsObject);
                }
                WriteLine("</ul>");
            }
        }

        private void WriteFIDSet(FIDSet ids)
        {
            // The field name comes from the service info, not from the result set.
            String oidFieldName = handler.ImageServiceRestInfo.ObjectIDFieldName;
            int[] oids = ids.FIDArray;

            WriteBreakingLine(String.Format("Object ID Field Name: {0}<br/>", oidFieldName));
            WriteBreakingLine(String.Format("<i># Object IDs:{0}</i><br/>", oids.Length));

            WriteBreakingLine("Object IDs:");
            for (int i = 0; i < oids.Length; i++)
            {
                // A comma goes before every ID except the first, giving for example "3, 7, 9".
                if (i != 0) { Write(", "); }
                WriteLine(String.Format("<a href=\"{0}/{1}\">{2}</a>", imageServerURL, oids[i], oids[i]));
            }
        }
    }
}
