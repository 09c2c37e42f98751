/*
 * Builds a KML document that describes one geoprocessing job, using data read from the
 * GPJobRequestHandler passed to the constructor. Init first lets the base class initialize, then
 * reads the job status and turns any errors collected on the handler into a 500 RestException.
 * WriteKmlContent writes a Document holding a single Folder named after the tool and its job
 * status. For a succeeded job, that folder gets a results folder and an inputs folder. Each of
 * those holds one NetworkLink per parameter, pointing back at that parameter's KMZ endpoint under
 * the same job. A collapsed messages folder follows, whatever the job status.
 */
using System;
using System.Text;
using System.Collections.Generic;
using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.ADF.Local;
using ESRI.ArcGIS.ADF.Web.Geometry;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.Server;
using System.Net;
using System.Xml;
using System.Web;

namespace ESRI.ArcGIS.REST.GPServer
{
	internal class GPJobKmlFormatter : KmzFormatter
  {
    private GPJobRequestHandler handler;

    public GPJobKmlFormatter(GPJobRequestHandler handler, string filename): base(handler, filename)
    {
      this.handler = handler;
    }

    public override void Init()
    {
      base.Init();
      esriJobStatus jobStatus = handler.JobStatus;

      // If there were any errors getting job status, return 500 Internal Server Error
      if (handler.Errors.Count > 0)
      {
        // The handler's errors are dropped and replaced by a single RestException that names the
        // task and job and carries status 500.
        handler.Errors.Clear();

        String msg = String.Format(GetString("Rest_UnableToGetJobStatus"), handler.TaskName, handler.JobID);
        this.RestException = new RestException(msg, null, HttpStatusCode.InternalServerError);
      }
    }

    protected override void WriteKmlContent(XmlTextWriter writer)
    {
      writer.WriteStartElement("Document");
      // The document name has the form "DisplayName (label)", with the label coming from the
      // localized Rest_JobDetails string.
      writer.WriteElementString("name", String.Format("{0} ({1})", XmlEscape(handler.ToolInfo.DisplayName), GetString("Rest_JobDetails")));
      writer.WriteElementString("open", "1");
      writer.WriteStartElement("Folder");
      // Pairs the tool's display name with the enum member name of the job status, for example
      // "Buffer (esriJobSucceeded)".
      writer.WriteElementString("name", String.Format("{0} ({1})", XmlEscape(handler.ToolInfo.DisplayName), esriJobStatus.GetName(typeof(esriJobStatus), handler.JobStatus)));
      writer.WriteElementString("open", "1");
      // The Snippet shows the job ID under the folder name.
      writer.WriteElementString("Snippet", handler.JobID);

      // Result and input links are written only for a succeeded job, while messages are attempted
      // for every status.
      if (handler.JobStatus == esriJobStatus.esriJobSucceeded)
      {
        WriteResults(writer);
      }

      WriteMessages(writer);

      // Closes the tool Folder and then the Document, in the reverse order of how they were
      // opened.
      writer.WriteEndElement();
      writer.WriteEndElement();
    }
    
    private void WriteResults(XmlTextWriter writer)
    {
      WriteResultParameters(writer);
      WriteInputs(writer);
    }

    private void WriteResultParameters(XmlTextWriter writer)
    {
      List<ESRI.ArcGIS.ADF.ArcGISServer.GPParameterInfo> validParameters = handler.OutputParameters;

      if (validParameters.Count > 0)
      {
        String outParamUrlFormat = null;
        // For example, path "/rest/services", service "Tools", task "Buffer" and job "j1" give
        // "/rest/services/Tools/GPServer/Buffer/jobs/j1/results".
        string baseUrl = string.Format("{0}/{1}/{2}/{3}/{4}/{5}/{6}", handler.ServicesApplicationPath, handler.GPServiceName, "GPServer", handler.TaskName, "jobs", handler.JobID, "results");

        writer.WriteStartElement("Folder");
        writer.WriteElementString("name", GetString("Rest_Results"));
        writer.WriteElementString("open", "1");
        writer.WriteElementString("Snippet", "");

        foreach (ESRI.ArcGIS.ADF.ArcGISServer.GPParameterInfo paramInfo in validParameters)
        {
          writer.WriteStartElement("NetworkLink");
          // name
          writer.WriteElementString("name", XmlEscape(paramInfo.DisplayName));
          writer.WriteElementString("open", "1");

          // Url
          writer.WriteStartElement("Url");
          writer.WriteElementString("viewRefreshMode", "onRequest");
          // With a result map service name set, feature set and raster data outputs link to
          // "<base>/<param>/kml/mapImage.kmz". Every other output, and every output when no result
          // map service name is set, links to "<base>/<param>?f=kmz".
          if (!string.IsNullOrEmpty(handler.ResultMapServerName))
          {
            if (paramInfo.DataType == "GPFeatureRecordSetLayer" ||
                paramInfo.DataType == "GPRasterDataLayer")
            {
              // Output MapImageLayer in KML format
              outParamUrlFormat = baseUrl + "/{0}/kml/mapImage.kmz";
            }
            else
              outParamUrlFormat = baseUrl + "/{0}?f=kmz";
          }
          else
            outParamUrlFormat = baseUrl + "/{0}?f=kmz";

          // The URL-encoded parameter name replaces the {0} placeholder, so a parameter named "Out
          // Lines" becomes an encoded path segment after "results/".
          String outParamUrl = String.Format(outParamUrlFormat, RestUtils.UrlEncode(paramInfo.Name));
          writer.WriteElementString("href", outParamUrl);
          writer.WriteElementString("viewFormat", "");
          writer.WriteEndElement();

          writer.WriteEndElement();
        }
        writer.WriteEndElement();
      }
    }

    private void WriteInputs(XmlTextWriter writer)
    {
      List<ESRI.ArcGIS.ADF.ArcGISServer.GPParameterInfo> validParameters = handler.InputParameters;

      if (validParameters.Count > 0)
      {
        // The doubled braces survive this first Format as a literal {0}, giving
        // "…/jobs/j1/inputs/{0}?f=kmz", which is filled once per parameter below.
        String inParamUrlFormat = string.Format("{0}/{1}/{2}/{3}/{4}/{5}/{6}/{{0}}?f={7}", handler.ServicesApplicationPath, handler.GPServiceName, "GPServer", handler.TaskName, "jobs", handler.JobID, "inputs", "kmz");
        
        writer.WriteStartElement("Folder");
        writer.WriteElementString("name", GetString("Rest_Inputs"));
        // The inputs folder starts collapsed, unlike the open results folder.
        writer.WriteElementString("open", "0");
        writer.WriteElementString("Snippet", "");
                
        foreach (ESRI.ArcGIS.ADF.ArcGISServer.GPParameterInfo paramInfo in validParameters)
        {
          writer.WriteStartElement("NetworkLink");
          // name
          writer.WriteElementString("name", XmlEscape(paramInfo.DisplayName));

          // Url
          writer.WriteStartElement("Url");
          writer.WriteElementString("viewRefreshMode", "onRequest");
          String inParamUrl = String.Format(inParamUrlFormat, RestUtils.UrlEncode(paramInfo.Name));
          writer.WriteElementString("href", inParamUrl);
          writer.WriteElementString("viewFormat", "");
          writer.WriteEndElement();

          writer.WriteEndElement();
        }
        writer.WriteEndElement();
      }
    }

    private void WriteMessages(XmlTextWriter writer)
    {
      ESRI.ArcGIS.ADF.ArcGISServer.JobMessage[] messages = handler.JobMessages;

      // The Snippet below indexes the last message, so this check also keeps that index from
      // running on a null or empty array.
      if (messages != null && messages.Length > 0)
      {
        writer.WriteStartElement("Folder");
        writer.WriteElementString("name", GetString("Rest_JobMessages"));
        writer.WriteElementString("open", "0");
        // Shows the text of the most recent message as the folder's one-line summary.
        writer.WriteElementString("Snippet", messages[messages.Length-1].MessageDesc);
        writer.WriteStartElement("description");
        // The HTML list goes into CDATA so its tags reach the KML client unescaped.
        writer.WriteCData(GetMessagesDescription());
        writer.WriteEndElement();
        writer.WriteEndElement();
      }
    }

    /// <summary>
    /// Builds an HTML unordered list with one item per job message. Each item is formatted through
    /// the localized Rest_GenericItalicValue pattern, using the message type's enum name and the
    /// message text.
    /// </summary>
    private string GetMessagesDescription()
    {
      StringBuilder desc = new StringBuilder();

      desc.AppendLine();
      desc.AppendLine("<ul>");
      foreach (ESRI.ArcGIS.ADF.ArcGISServer.JobMessage message in handler.JobMessages)
      {
        desc.Append("<li>");
        desc.AppendFormat(GetString("Rest_GenericItalicValue"), esriJobMessageType.GetName(typeof(esriJobMessageType), message.MessageType), message.MessageDesc);
        desc.AppendLine("</li>");
      }
      desc.AppendLine("</ul>");
      desc.AppendLine();

      return desc.ToString();
    }

    /// <summary>
    /// Writes nothing for a null value, a feature record set layer or a record set. Otherwise it
    /// appends a two-cell HTML table row (name, value) to sb, but only when GPValueToString returns
    /// non-null.
    /// </summary>
    private void WriteSimpleOutputParameter(StringBuilder sb, String name, GPValue gpValue)
    {
      if (gpValue == null ||
          gpValue is GPFeatureRecordSetLayer ||
          gpValue is GPRecordSet)
        return;

      String value = GPValueToString(gpValue);

      if (value != null)
      {
        sb.AppendLine("<tr valign=\"top\">");
        sb.AppendLine(String.Format("<td>{0}</td>", name));
        sb.AppendLine(String.Format("<td>{0}</td>", value));
        sb.AppendLine("</tr>");
      }
    }
    
    protected override void WriteBreadcrumbs()
    {
      BreadcrumbWriter.WriteGPTaskBreadcrumbs(handler);
    }
  }
}
