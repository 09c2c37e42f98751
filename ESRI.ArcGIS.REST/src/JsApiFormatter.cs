using System;
using System.Web;
using System.ServiceModel.Syndication;

using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.ADF.Nas.REST;
using ESRI.ArcGIS.ADF.Nas.REST.MapServer;
using ESRI.ArcGIS.ADF.Nas.REST.CachedMapServer;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.ADF.Web.Geometry;
using ESRI.ArcGIS.ADF.Web.DataSources.ArcGISServer;
using ESRI.ArcGIS.ADF.Web.DataSources.Graphics;
using ESRI.ArcGIS.ADF.Web.DataSources;
using ESRI.ArcGIS.ADF.Web.Display.Symbol;
using ESRI.ArcGIS.ADF.Web.Display.Drawing;
using ESRI.ArcGIS.ADF.Web.Display.Renderer;
using ESRI.ArcGIS.ADF.Web;
using ESRI.ArcGIS.ADF.Web.UI.WebControls;
using ESRI.ArcGIS.ADF.Web.Common.Utility;
using ESRI.ArcGIS.GISClient;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.GlobeCore;

#if !ARCGIS_9_3
using ESRI.ArcGIS.ADF.CachedMapServer;
using ESRI.ArcGIS.ADF.MapServer.Serialization.Json;
#else
#endif

namespace ESRI.ArcGIS.REST
{
  internal abstract class JsApiFormatter : HtmlFormatter
  {
    public JsApiFormatter(RequestHandler handler)
      : base(handler)
    {
    }

    protected override void WriteResponse()
    {
      WriteLine("<!DOCTYPE html PUBLIC \"-//W3C//DTD HTML 4.01//EN\" \"http://www.w3.org/TR/html4/strict.dtd\">");
      WriteLine("<html>");
      WriteLine("<head>");
      WriteHead();
      WriteLine("</head>");
      WriteBodyStartTag();

      WriteLine("<table style=\"width:100%\">");
      WriteLine("<tr>");
      WriteLine("<td>");
      WriteNavigationSection();
      WriteLine("</td>");
      WriteLine("</tr>");
      WriteLine("</table>");

      try
      {
        if (RestException != null)
        {
          WriteRestException(RestException);
          Handler.SuppressETag = true;
        }
        else if (Errors.Count > 0 && emptyBodyIfErrors)
        {
          WriteErrors(Errors);
          Errors.Clear();
        }
        else
        {
          WriteBodySection();
        }
      }
      catch (MatchingETagException ex)
      {
        throw ex;
      }
      catch (RestException rex)
      {
        WriteRestException(rex);
        Handler.SuppressETag = true;
      }
      catch (Exception e)
      {
        Errors.Add(e.Message);
      }

      if (Errors.Count > 0)
      {
        WriteErrors(Errors);
      }

      WriteBodyEndTag();

      WriteLine("</html>");
    }

    protected override void WriteBreadcrumbs()
    {
      WriteLine(Title);
    }
  }
}
