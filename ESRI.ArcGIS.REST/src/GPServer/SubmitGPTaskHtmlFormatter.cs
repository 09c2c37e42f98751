/*
 * Renders the HTML page that runs a geoprocessing task: a form with one entry box per input
 * parameter, the spatial-reference environment fields and a format selector, followed by the
 * result and messages of a synchronous run. Init validates the request through the shared
 * SubmitGPTaskRequestHandler. It lets a MatchingETagException through but stores any
 * RestException, which WriteBody rethrows before writing anything. All values come from that
 * handler: earlier user inputs are echoed back into the fields, and output parameters are paired
 * with ExecuteResult.Values by index.
 */
namespace ESRI.ArcGIS.REST.GPServer
{
    #region Namespaces

    using System;
    using System.Runtime.Serialization.Json;
    using System.Security;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Web;
    using System.Web;
    using System.Xml.XPath;
    using ESRI.ArcGIS.ADF.Connection.AGS;
    using ESRI.ArcGIS.ADF.ArcGISServer;
    using ESRI.ArcGIS.Server;
    using ESRI.ArcGIS.ADF.Connection.Local;
    #endregion
    #region Submit GP Task HTML Formatter Handler Class
    internal class SubmitGPTaskHtmlFormatter : HtmlFormatter
    {
        /// <summary>
        /// Typed copy of the handler passed to the base, kept to reach GP-specific members such as
        /// ToolInfo, ExecuteResult and UserInputsStr.
        /// </summary>
        private SubmitGPTaskRequestHandler handler;

        public SubmitGPTaskHtmlFormatter(SubmitGPTaskRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
            // Turned off here; WriteBody deals with Errors itself by leaving out only the result
            // section when Errors is non-empty.
            this.emptyBodyIfErrors = false;
        }
        public override void Init()
        {
            base.Init();
            try
            {
                // Validation failures arrive as exceptions; the catches below decide which ones
                // propagate now and which wait for WriteBody.
                handler.ValidateRequest();
            }
            catch (ESRI.ArcGIS.ADF.ArcGISServer.MatchingETagException)
            {
                // Rethrown unchanged so the ETag match is not turned into a formatter error.
                throw;
            }
            catch (RestException restException)
            {
                // Set as GP output exception instead
                this.RestException = restException;
            }
        }

        /// <summary>
        /// The caption depends on IsAsyncRequest, and the task name fills the {0} slot of the
        /// localized string.
        /// </summary>
        protected override string Header
        {
            get
            {
                if (handler.IsAsyncRequest)
                {
                    return string.Format(GetString("Rest_SubmitJobTaskName"), handler.TaskName);
                }
                else
                {
                    return string.Format(GetString("Rest_ExecuteTaskName"), handler.TaskName);
                }
            }
        }

        protected override void WriteBody()
        {
            if (RestException != null)
            {
                // Parameter exceptions are kept until now so that the
                // correct error status page is shown.
                throw RestException;
            }
            // The action is ServicesPath and RawRestUri joined by a slash, both attribute-encoded,
            // e.g. "/rest/services" and "GP/Task/execute" give "/rest/services/GP/Task/execute";
            // with no method attribute the form submits as GET.
            WriteLine(string.Format("<form action=\"{0}/{1}\">",
                HttpUtility.HtmlAttributeEncode(handler.ServicesPath), HttpUtility.HtmlAttributeEncode(handler.RawRestUri)));

            WriteLine("<table>");


            // Input parameter entry boxes
            foreach (GPParameterInfo param in handler.ToolInfo.ParameterInfo)
            {
                // Called for every parameter, but only input-direction parameters produce rows.
                WriteParameterInput(param);
            }

            // Common environment settings
            WriteLine("<tr><td>");
            WriteLine("<table style=\"border:1px solid #000;\">");
            WriteLine(string.Format("<tr><td colspan=\"2\">{0}</td></tr>", GetString("Rest_EnvironmentOptions")));

            WriteLine("<tr valign=\"top\">");
            WriteLine(string.Format("<td>{0} </td>", GetString("Rest_OutputSpatialReferenceLabel")));
            // Pre-filled with the submitted outSR text so a re-rendered page keeps the user's
            // entry.
            WriteLine(string.Format("<td><input type=\"text\" name=\"{0}\" value=\"{1}\" /></td>",
                "env:outSR", RestUtils.EscapeFormat(handler.OutSrStr)));
            WriteLine("</tr>");

            WriteLine("<tr valign=\"top\">");
            WriteLine(string.Format("<td>{0} </td>", GetString("Rest_ProcessSpatialRefLabel")));
            WriteLine(string.Format("<td><input type=\"text\" name=\"{0}\" value=\"{1}\" /></td>",
                "env:processSR", RestUtils.EscapeFormat(handler.OutProcessStr)));
            WriteLine("</tr>");

            // Format
            WriteLine("<tr>");
            WriteLine(string.Format("<td>{0} </td>", GetString("Rest_FormatLabel")));
            WriteLine("<td>");
            WriteLine("<select name=\"f\">");
            // Each option is marked selected by comparing its value with handler.Format.
            WriteLine(string.Format("<option value=\"{0}\"{1}>{2}</option>",
                "html", handler.Format == "html" ? " selected='true'" : "", GetString("Rest_HTML")));
            // The KMZ option is offered only when the service allows KML.
            if (handler.GPServiceInfo.AllowKml)
            {
                WriteLine(string.Format("<option value=\"{0}\"{1}>{2}</option>",
                    "kmz", handler.Format == "kmz" ? " selected='true'" : "", GetString("Rest_KMZ")));
            }
            // This option submits "pjson" but is preselected when Format is "json".
            WriteLine(string.Format("<option value=\"{0}\"{1}>{2}</option>",
                "pjson", handler.Format == "json" ? " selected='true'" : "", GetString("Rest_JSON")));
            // AMF is offered only for synchronous services.
            if (handler.ExecutionType == esriExecutionType.esriExecutionTypeSynchronous)
            {
                WriteLine(string.Format("<option value=\"{0}\"{1}>{2}</option>",
                    "amf", handler.Format == "amf" ? " selected='true'" : "", GetString("Rest_AMF")));
            }
            WriteLine("</select>");
            WriteLine("</td>");
            WriteLine("</tr>");

            WriteLine("</table>");
            WriteLine("</td></tr>");

            WriteBreakingLine("</table>");

            // The button captions follow ExecutionType, while Header follows IsAsyncRequest.
            string getCaption = (handler.ExecutionType == esriExecutionType.esriExecutionTypeAsynchronous) ?
                GetString("Rest_SubmitJobGET") : GetString("Rest_ExecuteTaskGET");
            string postCaption = (handler.ExecutionType == esriExecutionType.esriExecutionTypeAsynchronous) ?
                GetString("Rest_SubmitJobPOST") : GetString("Rest_ExecuteTaskPOST");
            WriteLine(string.Format("<input type=\"submit\" value=\"{0}\" />", getCaption));
            // Both buttons submit the same form; this one switches the form method to post just
            // before submitting.
            WriteLine(string.Format("<input type=\"submit\" value=\"{0}\" onclick=\"this.form.method='post';\"/>", postCaption));
            WriteLine("</form>");

            // If it is a sync task with a valid execute result, write the
            // result here. For async job, it is handled by formatters for job.
            if (!handler.IsAsyncRequest &&
                handler.ExecuteResult != null && this.Errors.Count == 0)
            {
                // Results are written before the messages.
                WriteTaskResult();
                WriteTaskMessages();
            }
        }

        /// <summary>
        /// The messages heading is always written; the list appears only when ExecuteResult has a
        /// Messages collection.
        /// </summary>
        private void WriteTaskMessages()
        {
            WritePropertyLoc("Rest_Messages", "");
            if (handler.ExecuteResult != null &&
                handler.ExecuteResult.Messages != null)
            {
                WriteLine("<ul>");
                foreach (var msg in handler.ExecuteResult.Messages)
                {
                    WriteJobMessage(msg);
                }
                WriteLine("</ul>");
            }
        }

        private void WriteTaskResult()
        {
            // Output parameters
            WritePropertyLoc("Rest_Results", "");
            // Output i is read from ExecuteResult.Values[i], so Values needs at least as many
            // entries as OutputParameters, in the same order.
            for (int i = 0; i < handler.OutputParameters.Count; i++)
            {
                WriteLine("<ul>");
                WriteLabel(handler.OutputParameters[i].Name);
                WriteBreakingLine("<ul>");
                WriteOutputParameter(handler.ExecuteResult.Values[i]);
                WriteBreakingLine("</ul>");
                WriteBreakingLine("</ul>");
            }
        }

        /// <summary>
        /// The feature layer type is tested first, then record sets; any other value is written as
        /// a single labelled value.
        /// </summary>
        private void WriteOutputParameter(GPValue parameter)
        {
            if (parameter is GPFeatureRecordSetLayer)
                WriteOutputFeatureRecordSetLayerResultParameter(parameter as GPFeatureRecordSetLayer);
            else if (parameter is GPRecordSet)
                WriteOutputRecordSet(parameter as GPRecordSet);
            else
                WriteGPValueProperty(GetString("Rest_Value"), parameter);
        }

        private void WriteOutputRecordSet(GPRecordSet gpRecordSet)
        {
            // Past the transfer limit only a notice is written, with no records.
            if (gpRecordSet.ExceededTransferLimit)
            {
                WriteBreakingLine(GetString("Rest_ExceedededTransferLimit"));
            }
            else
            {
                RecordSet resultRecordSet = gpRecordSet.RecordSet;
                // Formatted twice: the first pass inserts the localized text, which must itself
                // hold a {0} slot for the count, e.g. "Records: {0}" with 3 records becomes
                // "&nbsp;<i>Records: 3</i><br/>".
                string numRecordsMsg = string.Format("&nbsp;<i>{0}</i><br/>", GetString("Rest_NumRecords"));
                if (resultRecordSet != null && resultRecordSet.Records != null)
                {
                    WriteBreakingLine(string.Format(numRecordsMsg, resultRecordSet.Records.Length));
                    // The final -1 means no geometry column is passed for a plain record set.
                    WriteRecords(resultRecordSet, -1, resultRecordSet.Fields.FieldArray.Length, -1);
                }
                else
                {
                    // A missing record set or record array is reported as zero records.
                    WriteBreakingLine(string.Format(numRecordsMsg, 0));
                }
            }
        }

        private void WriteOutputFeatureRecordSetLayerResultParameter(GPFeatureRecordSetLayer layer)
        {
            if (layer.ExceededTransferLimit)
            {
                WriteBreakingLine(GetString("Rest_ExceedededTransferLimit"));
            }
            else
            {
                esriGeometryType geomType;
                SpatialReference sr;
                int geomColIndex;
                // The geometry type, spatial reference and geometry column index come from the
                // record set's fields; type and SR are written only when that lookup succeeds.
                bool gotGeometry = GPUtils.GetGeomFromFields(layer.RecordSet, out geomType, out sr, out geomColIndex);
                if (gotGeometry)
                {
                    WritePropertyLoc("Rest_GeometryType", Enum.GetName(typeof(esriGeometryType), geomType));
                    WritePropertyLoc("Rest_SpatialReference", SpatialReferenceToString(sr));
                }
                // Unlike a plain record set, nothing at all is written here when there are no
                // records, not even a zero count.
                if (layer.RecordSet != null && layer.RecordSet.Records != null)
                {
                    string numRecordsMsg = string.Format("&nbsp;<i>{0}</i><br/>", GetString("Rest_NumRecords"));
                    WriteBreakingLine(string.Format(numRecordsMsg, layer.RecordSet.Records.Length));
                    // The geometry column index found above is passed on to WriteRecords.
                    WriteRecords(layer.RecordSet, -1, layer.RecordSet.Fields.FieldArray.Length, geomColIndex);
                }
            }
        }

        /// <summary>
        /// Writes two rows per input parameter: a label row showing DisplayName (or Name when
        /// empty) with the data type in italics, then an entry row.
        /// </summary>
        private void WriteParameterInput(GPParameterInfo param)
        {
            if (param.Direction == esriGPParameterDirection.esriGPParameterDirectionInput)
            {
                WriteLine("<tr valign=\"top\">");
                WriteLine("<td>");

                WriteLine(string.Format("{0} (<i>{1}</i>)",
                    !string.IsNullOrEmpty(param.DisplayName) ? param.DisplayName : param.Name,
                    param.DataType));
                WriteLine("</td>");
                WriteLine("</tr>");

                WriteLine("<tr>");
                WriteLine("<td>");
                // Record-set inputs get a 5x50 textarea for their JSON; other types get a
                // single-line text box.
                if (param.Value is GPFeatureRecordSetLayer || param.Value is GPRecordSet)
                {
                    WriteLine(string.Format("<textarea name=\"{0}\" rows=\"5\" cols=\"50\">{1}</textarea>",
                        param.Name, RestUtils.EncodeHtml(GetParamValue(param.Name))));
                }
                else
                {
                    // The value sits in single quotes and is encoded with RestUtils.EncodeHtml.
                    WriteLine(string.Format("<input type=\"text\" name=\"{0}\" size=\"50\" value='{1}' />",
                        param.Name, RestUtils.EncodeHtml(GetParamValue(param.Name))));
                }
                WriteLine("</td>");
                WriteLine("</tr>");
            }
        }

        /// <summary>
        /// Returns the raw text the user submitted for this parameter, or "" when none was given,
        /// so the form echoes earlier input.
        /// </summary>
        private string GetParamValue(string paramName)
        {
            string value = "";
            if (handler.UserInputsStr.ContainsKey(paramName))
            {
                value = handler.UserInputsStr[paramName];
            }
            return value;
        }

        protected override void WriteBreadcrumbs()
        {
            BreadcrumbWriter.WriteGPTaskBreadcrumbs(handler);
        }
    }

    #endregion
}
