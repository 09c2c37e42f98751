/*
 * Renders the HTML page of a geoprocessing service: its description, a linked list of tasks, the
 * execution type, the result map server name, and links to the JSON and WSDL forms of the same
 * resource. Title and header both format the service name with the literal "GPServer". Breadcrumbs
 * come from the shared breadcrumb writer.
 */
using System;

namespace ESRI.ArcGIS.REST.GPServer
{
  internal class GPServerHtmlFormatter : HtmlFormatter
  {
    private GPServerRequestHandler handler;

    public GPServerHtmlFormatter(GPServerRequestHandler handler) : base(handler)
    {
      this.handler = handler;
    }

    protected override string Title
    {
      get 
      { 
        return string.Format(GetString("Rest_GPServerTitle"),
          handler.GPServiceName, "GPServer");
      }
    }

    protected override string Header
    {
      get 
      { 
        return string.Format(GetString("Rest_ParenDescription"),
          handler.GPServiceName, "GPServer");
      }
    }

    protected override void WriteBody()
    {
      WritePropertyLoc("Rest_ServiceDescription", handler.ServiceDescription);
      WriteBreakingLine(string.Format("<b>{0} </b>", GetString("Rest_TasksLabel")));
      WriteLine("<ul>");
      foreach(ESRI.ArcGIS.ADF.ArcGISServer.GPToolInfo tool in handler.Tasks)
      {
        // Each task link is the service path plus the tool's display name, which is also the link
        // text.
        WriteLine(string.Format("<li><a href=\"{0}/{1}\">{1}</a></li>",
          handler.ServicesPath + "/" + handler.RawRestUriEncoded, tool.DisplayName));
      }
      WriteLine("</ul>");

      // Enum.GetName gives the member name, or null when the value matches no member of
      // esriExecutionType.
      WritePropertyLoc("Rest_ExecutionType",
        Enum.GetName(typeof(ESRI.ArcGIS.ADF.ArcGISServer.esriExecutionType), handler.ExecutionType));
      WritePropertyLoc("Rest_ResultMapServerName", handler.ResultMapServerName);

      WriteSupportedInterfaces();
    }

    protected override void WriteBreadcrumbs()
    {
      BreadcrumbWriter.WriteGPServerBreadcrumbs(handler);
    }

    private void WriteSupportedInterfaces() 
    {
      WriteLine(string.Format("<b>{0} </b>", GetString("Rest_SupportedInterfacesLabel")));
      // Both links address the same resource: the first through ServicesPath as pretty JSON, the
      // second through SoapUrl with ?wsdl.
      WriteLine(string.Format("&nbsp;&nbsp;<a target=\"_blank\" href=\"{0}/{1}?f=json&pretty=true\">{2}</a>",
        handler.ServicesPath, handler.RawRestUriEncoded, GetString("Rest_REST")));
      WriteLine(string.Format("&nbsp;&nbsp;<a target=\"_blank\" href=\"{0}/{1}?wsdl\">{2}</a>",
        handler.SoapUrl, handler.RawRestUriEncoded, GetString("Rest_SOAP")));
      WriteBreakingLine("<br/>");
    }
  }
}
