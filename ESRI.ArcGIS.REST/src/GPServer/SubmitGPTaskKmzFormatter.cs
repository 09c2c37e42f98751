/*
 * Renders the result of a submitted geoprocessing task as KML or KMZ. Init validates the request,
 * letting a MatchingETagException escape and keeping any other RestException in the RestException
 * property. WriteResponse streams a synchronous job's embedded KMZ output straight to the client
 * and otherwise defers to the base writer. WriteKmlContent wraps the results in a Folder whose
 * description holds an HTML table of simple outputs and a list of job messages, followed by a
 * Folder or NetworkLink for each record or file output.
 */
namespace ESRI.ArcGIS.REST.GPServer
{
    using System;
    using System.Net;
    using System.Text;
    using System.Xml;
    using ESRI.ArcGIS.ADF.ArcGISServer;

    internal class SubmitGPTaskKmzFormatter : KmzFormatter
    {
        private SubmitGPTaskRequestHandler handler;

        public SubmitGPTaskKmzFormatter(SubmitGPTaskRequestHandler handler, string filename)
            : base(handler, filename)
        {
            this.handler = handler;
        }

        public override void Init()
        {
            base.Init();

            try
            {
                // Only the ETag match is rethrown; any other RestException is stored instead, so
                // Init still returns normally.
                handler.ValidateRequest();
            }
            catch (MatchingETagException e)
            {
                throw e;
            }
            catch (RestException e)
            {
                RestException = e;
            }
        }

        protected override void WriteResponse()
        {
            // If the execute tool outputs a KMZ then write directly to the response stream
            // instead of writing a KML.
            if (handler.ExecutionType == esriExecutionType.esriExecutionTypeSynchronous && handler.KmzEmbedded)
            {
                // Only the first result value is inspected; if it is not a GPDataFile, or has no
                // Data, control falls through to the base writer.
                var dataFile = handler.ExecuteResult.Values[0] as GPDataFile;
                if (dataFile != null && dataFile.Data != null)
                {
                    Context.Response.AddHeader("Content-Disposition", string.Format("attachment; filename=\"{0}.kmz\"", filename));
                    // Embedded transport carries the bytes in the result itself; any other
                    // transport is downloaded from Data.URL and then copied to the response.
                    if (dataFile.Data.TransportType == esriGDSTransportType.esriGDSTransportEmbedded)
                    {
                        Context.Response.OutputStream.Write(dataFile.Data.EmbeddedData, 0, dataFile.Data.EmbeddedData.Length);
                    }
                    else
                    {
                        var webClient = new WebClient();
                        var bytes = webClient.DownloadData(dataFile.Data.URL);
                        Context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    }
                    // Returning here skips base.WriteResponse, so nothing is written after the KMZ
                    // bytes.
                    return;
                }
            }

            base.WriteResponse();
        }

        protected override void WriteKmlContent(XmlTextWriter writer)
        {
            writer.WriteStartElement("Folder");
            writer.WriteElementString("name", XmlEscape(handler.ToolInfo.DisplayName));
            writer.WriteElementString("open", "1");
            writer.WriteElementString("Snippet", "");
            WriteResults(writer);
            writer.WriteEndElement();
        }
        
        private void WriteResults(XmlTextWriter writer)
        {
            // With no result, the Folder keeps just its name, open and Snippet elements.
            var result = handler.ExecuteResult;
            if (result != null)
            {
                // Description.
                writer.WriteStartElement("description");
                // CDATA keeps the HTML table and list markup literal inside the KML description.
                writer.WriteCData(GetDescription());
                writer.WriteEndElement();

                // Complex output parameters.
                for (int i = 0; i < handler.OutputParameters.Count; i++)
                {
                    // Parameters and values are paired by position, so Values needs at least as
                    // many entries as OutputParameters.
                    WriteComplexOutputParameter(writer, handler.OutputParameters[i], handler.ExecuteResult.Values[i]);
                }
            }
        }

        private string GetDescription()
        {
            var sb = new StringBuilder();

            // Parameter names and simple values.
            sb.AppendLine();
            sb.AppendLine("<table>");
            for (int i = 0; i < handler.OutputParameters.Count; i++)
            {
                string name = handler.OutputParameters[i].Name;
                // GetDescription is reached only from WriteResults after its null check on
                // ExecuteResult, so indexing Values here does not meet a null result.
                WriteSimpleOutputParameter(sb, name, handler.ExecuteResult.Values[i]);
            }
            
            sb.AppendLine("</table>");
            AppendPropertyLocNoBr("Rest_Messages", sb, "");
            // Messages.
            sb.AppendLine("<ul>");
            if (handler.ExecuteResult != null && handler.ExecuteResult.Messages != null)
            {
                foreach (var message in handler.ExecuteResult.Messages)
                {
                    sb.Append("<li>");
                    // Rest_GenericItalicValue receives the message type name as {0} and the
                    // description as {1}.
                    sb.AppendFormat(GetString("Rest_GenericItalicValue"), Enum.GetName(typeof(esriJobMessageType), message.MessageType), message.MessageDesc);
                    sb.AppendLine("</li>");
                }                
            }
            sb.AppendLine("</ul>");
            sb.AppendLine();

            return sb.ToString();
        }

        private void WriteSimpleOutputParameter(StringBuilder sb, string name, GPValue gpValue)
        {
            // Nulls and record-set values add no table row, and neither does a value whose string
            // form is null.
            if (gpValue != null && !(gpValue is GPFeatureRecordSetLayer) && !(gpValue is GPRecordSet))
            {
                // Simple value.
                string value = GPValueToString(gpValue);
                if (value != null)
                {
                    sb.AppendLine("<tr valign=\"top\">");
                    sb.AppendLine(string.Format("<td>{0}</td>", name));
                    sb.AppendLine(string.Format("<td>{0}</td>", value));
                    sb.AppendLine("</tr>");
                }
            }
        }

        protected override void WriteBreadcrumbs()
        {
            BreadcrumbWriter.WriteGPTaskBreadcrumbs(handler);
        }

        private void WriteComplexOutputParameter(XmlTextWriter writer, GPParameterInfo paramInfo, GPValue gpValue)
        {
            // Handle records first.
            var gpRecords = GPRecords.CreateGPRecords(gpValue);
            // A non-null GPRecords puts the record count in the folder name, e.g. display name
            // Roads with 12 records gives "Roads (12)". Otherwise only a GPDataFile on a feature,
            // raster or raster layer parameter writes anything.
            if (gpRecords != null)
            {
                writer.WriteStartElement("Folder");
                writer.WriteElementString("name", string.Format("{0} ({1})", XmlEscape(paramInfo.DisplayName), gpRecords.Records.Length));
                writer.WriteElementString("open", "1");
                writer.WriteElementString("Snippet", "");
                WriteGPRecords(writer, gpRecords, handler.StyleUrl);
                writer.WriteEndElement();
            }
            else if (gpValue is GPDataFile)
            {
                string dataType = paramInfo.DataType;
                if (dataType == "GPFeatureRecordSetLayer" || dataType == "GPRasterDataLayer" || dataType == "GPRasterData")
                {
                    var gpDataFile = (GPDataFile)gpValue;
                    // Network link to the file produced by the GP task.
                    // The client might not be able to render this depending on the file type, but it might be possible to use it to open
                    // an existing document (e.g. word) already available to the client.
                    writer.WriteStartElement("NetworkLink");
                    writer.WriteElementString("name", XmlEscape(paramInfo.DisplayName));
                    writer.WriteElementString("open", "1");
                    writer.WriteStartElement("Url");
                    // With onRequest, a KML client fetches the linked file only when asked, not on
                    // a timer.
                    writer.WriteElementString("viewRefreshMode", "onRequest");
                    writer.WriteElementString("href", gpDataFile.Data.URL);
                    writer.WriteEndElement(); // Url
                    writer.WriteEndElement(); // NetworkLink

                }
            }
        }

    }
}
