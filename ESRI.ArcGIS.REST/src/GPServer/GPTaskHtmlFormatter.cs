/*
 * Renders the HTML page for one geoprocessing task, reading every value from the
 * GPTaskRequestHandler passed to the constructor. WriteBody first requires the handler's ToolInfo
 * and raises a not-found RestException when it is null. It then writes the tool's own properties,
 * one nested list per parameter through WriteGPParameterInfo, and finally the operation and
 * interface links. Title, Header, WriteBody and WriteBreadcrumbs override HtmlFormatter members,
 * and all output goes through the inherited write helpers.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Net;

using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.REST.Common;

namespace ESRI.ArcGIS.REST.GPServer
{  
  /// <summary>
  /// Handles HTML for a Geoprocessing Task resource (e.g. /GPServer/[serviceName]/[TaskName])
  /// </summary>
  internal class GPTaskHtmlFormatter : HtmlFormatter
  {
    /// <summary>
    /// The same object is handed to the base constructor; it is kept here with its concrete type so
    /// the task-specific members such as TaskName, ToolInfo and ExecutionType can be reached.
    /// </summary>
    private GPTaskRequestHandler handler;

    /// <summary>
    /// Creates a new GPTaskHtmlFormatter
    /// </summary>
    /// <param name="handler"></param>
    public GPTaskHtmlFormatter(GPTaskRequestHandler handler)
      : base(handler)
    {
      this.handler = handler;
    }


    protected override string Title
    {
      get
      {
        // The localized format string receives the task name as {0} and the service name as {1}.
        return string.Format(GetString("Rest_GPServerTitle"), handler.TaskName, handler.GPServiceName);
      }
    }

    protected override string Header
    {
      get
      {
        return string.Format("Task: {0}", handler.TaskName);
      }
    }

    protected override void WriteBody()
    {
      // Throwing here ends the body with HTTP 404 before any property is written, since every
      // later line dereferences ToolInfo.
      if (handler.ToolInfo == null)
      {
        string msg = string.Format(GetString("Rest_GPTaskNotAvailable"), handler.TaskName);
        throw new RestException(msg, null, HttpStatusCode.NotFound);
      }

      WritePropertyLoc("Rest_DisplayName", handler.ToolInfo.DisplayName);
      WritePropertyLoc("Rest_Category", handler.ToolInfo.Category);
      // The help value fills both the href and the link text, so the raw URL is shown as its own
      // label and opens in a new window.
      WritePropertyLoc("Rest_HelpURL", string.Format("<a target=\"_blank\" href=\"{0}\">{0}<a/>", handler.ToolInfo.Help));

      // Enum.GetName prints the member name, e.g. esriExecutionTypeAsynchronous, rather than the
      // numeric value.
      WritePropertyLoc("Rest_ExecutionType", Enum.GetName(typeof(esriExecutionType), handler.ExecutionType));

      // An empty value writes only the label; the parameter list that follows serves as its
      // content.
      WritePropertyLoc("Rest_Parameters", "");
      WriteLine("<ul>");
      foreach (GPParameterInfo parameterInfo in handler.ToolInfo.ParameterInfo)
      {
        WriteGPParameterInfo(parameterInfo);
      }
      WriteLine("</ul>");

      WriteSupportedOperations();
    }

    private void WriteSupportedOperations()
    {
      List<Pair> ops = new List<Pair>();

      // Only one operation is listed: asynchronous tasks offer submitJob, and every other
      // execution type offers execute.
      if (handler.ExecutionType == esriExecutionType.esriExecutionTypeAsynchronous)
      {
        ops.Add(new Pair("submitJob", GetString("Rest_SubmitJob")));
      }
      else
      {
        ops.Add(new Pair("execute", GetString("Rest_ExecuteTask")));
      }      
      WriteSupportedOperations(ops);
      WriteSupportedInterfaces();
    }

    private void WriteSupportedInterfaces()
    {
      // Write supported interfaces header
      WriteLine(String.Format("<b>{0} </b>", GetString("Rest_SupportedInterfacesLabel")));

      // REST Interface
      WriteLine(String.Format("&nbsp;&nbsp;" +
        "<a target=\"_blank\" href=\"{0}/{1}?f=json&pretty=true\">{2}</a>",
        handler.ServicesPath, handler.RawRestUriEncoded, GetString("Rest_REST")));

      WriteBreakingLine("<br/>");
    }

    /// <summary>
    /// Writes a GPParameterInfo as HTML.
    /// </summary>
    /// <param name="info">A GPParameterInfo to write</param>
    private void WriteGPParameterInfo(GPParameterInfo info)
    {
      // The name is written before the nested list opens, so each parameter appears as a heading
      // followed by its own indented properties.
      WritePropertyNoBr(GetString("Rest_Parameter"), info.Name);
      WriteLine("<ul>");
      WritePropertyNoBr(GetString("Rest_DataType"), info.DataType);
      WritePropertyNoBr(GetString("Rest_DisplayName"), info.DisplayName);

      WritePropertyNoBr(GetString("Rest_Direction"), 
        System.Enum.GetName(typeof(esriGPParameterDirection), info.Direction));
      // Default values are shown for input parameters and record sets.
      if (info.Direction == esriGPParameterDirection.esriGPParameterDirectionInput ||
        info.DataType == "GPFeatureRecordSetLayer" || info.DataType == "GPRecordSet")
        WriteGPValueProperty(GetString("Rest_DefaultValue"), info.Value);

      WritePropertyNoBr(GetString("Rest_ParameterType"), 
        System.Enum.GetName(typeof(esriGPParameterType), info.ParamType));
      WritePropertyNoBr(GetString("Rest_Category"), info.Category);

      // Write out the Choice List
      if (info.ChoiceList != null)
      {
        // The choice list is written only when present, with each choice string placed raw inside
        // an li element.
        WritePropertyNoBr(GetString("Rest_ChoiceList"), "");
        WriteLine("<ul>");
        foreach (string s in info.ChoiceList)
        {
          WriteLine(string.Format("<li>{0}</li>", s));
        }
        WriteLine("</ul>");
      }

      // Closes the ul opened after the parameter name, so each parameter's block is
      // self-contained.
      WriteBreakingLine("</ul>");
    }

    protected override void WriteBreadcrumbs()
    {
      BreadcrumbWriter.WriteGPTaskBreadcrumbs(handler);
    }


  }
}
