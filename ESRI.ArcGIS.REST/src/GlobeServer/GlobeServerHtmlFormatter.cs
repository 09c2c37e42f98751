/*
 * Renders the HTML page of a globe service: view-in links for the f=lyr and f=nmf formats, the
 * service description, a nested list of layers, and links to the JSON and WSDL forms. The layer
 * list mirrors the LayerNode tree, which WriteLayers walks recursively.
 */
using System.Collections.Generic;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.GlobeServer
{
  internal class GlobeServerHtmlFormatter : HtmlFormatter
  {

    private GlobeServerRequestHandler handler;

    public GlobeServerHtmlFormatter(GlobeServerRequestHandler handler)
      : base(handler)
    {
      this.handler = handler;
    }

    protected override string Header
    {
      get
      {
        return string.Format(GetString("Rest_ParenDescription"),
          handler.ServiceName, "GlobeServer");
      }
    }

    protected override void WriteBody()
    {
      WriteViewInOptions();

      WriteLine(string.Format(
          GetString("Rest_ServiceDescriptionValue"),
          handler.ServiceDescription));

      WriteLine(string.Format("<h3>{0}</h3>", GetString("Rest_LayersLabel")));

      WriteLine("<ul id='globeLayerList'>");

      // With no layer nodes, an empty list element is still written.
      if (handler.LayerNodes != null)
      {
        WriteLayers(handler.LayerNodes);
      }

      WriteLine("</ul>");

      WriteSupportedInterfaces();
    }

    /// <summary>
    /// Depth-first: each node is written before its children, which get a nested list only when
    /// there are any, so the recursion goes as deep as the tree. Each link is
    /// ServicesPath/RawRestUriEncoded/LayerID.
    /// </summary>
    private void WriteLayers(List<LayerNode> nodes)
    {
      GlobeLayerInfo gli;
      foreach (LayerNode ln in nodes)
      {
        gli = ln.GlobeLayerInfo;
        Write(string.Format("<li><a href=\"{0}/{1}/{2}\">{3}</a> ",
          new object[] { handler.ServicesPath, handler.RawRestUriEncoded, gli.LayerID, gli.Name }));
        Write(string.Format(GetString("Rest_ParentheticInfo"), gli.LayerID));
        WriteLine("</li>");

        if (ln.Children.Count > 0)
        {
          WriteLine("<ul>");
          WriteLayers(ln.Children);
          WriteLine("</ul>");
        }
      }
    }

    protected override void WriteBreadcrumbs()
    {
      BreadcrumbWriter.WriteGlobeServerBreadcrumbs(handler);
    }

    private void WriteSupportedInterfaces()
    {
      WriteLine(string.Format("<b>{0} </b>", GetString("Rest_SupportedInterfacesLabel")));
      
      WriteLine(string.Format("&nbsp;&nbsp;<a target=\"_blank\" href=\"{0}/{1}?f=json&pretty=true\">{2}</a>",
        handler.ServicesPath, handler.RawRestUriEncoded, GetString("Rest_REST")));

      WriteLine(string.Format("&nbsp;&nbsp;<a target=\"_blank\" href=\"{0}/{1}?wsdl\">{2}</a>",
        handler.SoapUrl, handler.RawRestUriEncoded, GetString("Rest_SOAP")));

      WriteBreakingLine("<br/>");
    }

    private void WriteViewInOptions()
    {
      WriteLine(string.Format("<b>{0} </b>", GetString("Rest_ViewInLabel")));
      string url = null;

      // The view-in links appear only when the service has a SOAP URL; the trailing break is
      // written either way.
      if (!string.IsNullOrEmpty(handler.SoapUrl))
      {
        url = string.Format("{0}/{1}?f={2}",
          handler.ServicesPath, handler.RawRestUriEncoded, "lyr");
        
        // Only when security is disabled does the link get the extra v parameter.
        if (!handler.RestAppConfig.SecurityEnabled)
        {
          url += "&v=9.2";
        }

        WriteLine(string.Format("&nbsp;&nbsp;<a href=\"{0}\">{1}</a>",
          url, GetString("Rest_ArcGlobe")));

        // The second link reuses url with f=nmf and is offered only when the service info allows
        // KML.
        if (handler.GlobeServiceInfo.AllowKml)
        {
          url = string.Format("{0}/{1}?f={2}", 
            handler.ServicesPath, handler.RawRestUriEncoded, 
            "nmf");
          WriteLine(string.Format("&nbsp;&nbsp;<a href=\"{0}\">{1}</a>",
            url, GetString("Rest_ArcGIS_Explorer")));
        }
      }
      WriteBreakingLine("<br/>");
    }
  }
}
