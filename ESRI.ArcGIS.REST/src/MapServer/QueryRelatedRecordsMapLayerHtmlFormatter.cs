using System;
using System.Web;
using System.ServiceModel.Syndication;

using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.ADF.Nas.REST;
using ESRI.ArcGIS.ADF.Nas.REST.GeocodeServer;
using ESRI.ArcGIS.ADF.Nas.REST.MapServer;
using ESRI.ArcGIS.ADF.Nas.REST.CachedMapServer;
using ESRI.ArcGIS.ADF.Web.Geometry;
using ESRI.ArcGIS.ADF.Web.DataSources.ArcGISServer;
using ESRI.ArcGIS.ADF.Web.DataSources;
using ESRI.ArcGIS.GISClient;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.GlobeCore;

#if !ARCGIS_9_3
using ESRI.ArcGIS.ADF.CachedMapServer;
using ESRI.ArcGIS.ADF.Web.Display.Drawing;
using ESRI.ArcGIS.ADF.Web.Display.Renderer;
using ESRI.ArcGIS.ADF.MapServer.Serialization.Json;
using ESRI.ArcGIS.ADF.MapServer;
#else
using ESRI.ArcGIS.ADF.Web.Display.Drawing;
using ESRI.ArcGIS.ADF.Web.Display.Renderer;
using ESRI.ArcGIS.ADF.MapServer.Serialization.Json;
using ESRI.ArcGIS.ADF.Web.DataSources.Graphics;
#endif


namespace ESRI.ArcGIS.REST.MapServer
{
  internal class QueryRelatedRecordsMapLayerHtmlFormatter : MapLayerHtmlFormatter
  {
    private QueryRelatedRecordsMapLayerRequestHandler handler;

    public QueryRelatedRecordsMapLayerHtmlFormatter(QueryRelatedRecordsMapLayerRequestHandler handler) : base(handler)
    {
      this.handler = handler;
      emptyBodyIfErrors = false;
    }

    protected override string Title
    {
      get
      {
        return string.Format(GetString("Rest_QueryValue"), handler.LayerName);
      }
    }

    protected override string Header
    {
      get
      {
        return string.Format(GetString("Rest_QueryRelatedRecordsHeader"), handler.LayerName, handler.MapServiceName);
      }
    }

    protected override void WriteBody()
    {
      if (!handler.MapServiceInfo.SupportsQueryCapability)
        return;

      WriteLine(string.Format("<form action=\"{0}/{1}\">", handler.ServicesPath, handler.RawRestUri));
      WriteLine("<table style=\"border:1px solid #000000;\" >");
      
      WriteLine("<tr>");
      WriteLine(string.Format("<td>{0}</td>", GetString("Rest_ObjectIdsLabel")));
      WriteLine(string.Format("<td><input type=\"text\" name=\"objectIds\" value=\"{0}\" align=\"left\" size=75% /></td>", 
        !String.IsNullOrEmpty(handler.ObjectIdsString) ? HttpUtility.HtmlEncode(handler.ObjectIdsString) : ""));
      WriteLine("</tr>");
      WriteLine("<tr>");
      WriteLine(string.Format("<td>{0}</td>", GetString("Rest_RelationshipIdLabel")));
      WriteLine(string.Format("<td><input type=\"text\" name=\"relationshipId\" value=\"{0}\" /></td>", 
        (handler.RelationshipId != null && handler.RelationshipId.HasValue) ? handler.RelationshipId.Value.ToString() : ""));
      WriteLine("</tr>");
      WriteLine("<tr>");
      WriteLine(string.Format("<td>{0}</td>", GetString("Rest_DefinitionExpressionLabel")));
      WriteLine(string.Format("<td><input type=\"text\" name=\"definitionExpression\" value=\"{0}\" size=75%/></td>", 
        !String.IsNullOrEmpty(handler.QueryDefinitionExpressionString) ? RestUtils.EscapeFormat(handler.QueryDefinitionExpressionString) : ""));
      WriteLine("</tr>");
      WriteLine("<tr>");
      Write("<td>");
      Write(GetString("Rest_ReturnGeometryLabel"));
      WriteLine("</td>");
      WriteLine("<td>");
      Write(string.Format("<input type=\"radio\" name=\"returnGeometry\" value=\"true\"{0}/>", handler.ReturnGeometry ? " checked='true'" : ""));
      Write(GetString("Rest_Yes"));
      WriteLine("&nbsp;");
      Write(string.Format("<input type=\"radio\" name=\"returnGeometry\" value=\"false\"{0}/>", !handler.ReturnGeometry ? " checked='true'" : ""));
      Write(GetString("Rest_No"));
      WriteLine("</td>");
      WriteLine("</tr>");

      HtmlUtils.WriteTextInput(this, "Rest_MaxAllowableOffset", "maxAllowableOffset", handler.InMaxAllowableOffsetString, "30");
      WriteLine("<tr>");
      WriteLine(string.Format("<td>{0}</td>", GetString("Rest_OutputSpatialRefWKIDLabel")));
      WriteLine(string.Format("<td><input type=\"text\" name=\"outSR\" value=\"{0}\" size=75%/></td>", 
        handler.OutSR != null ? RestUtils.EscapeFormat(handler.OutSRString) : ""));
      WriteLine("</tr>");
      WriteLine("<tr>");
      WriteLine(string.Format("<td>{0}</td>", GetString("Rest_OutFieldsLabel")));
      WriteLine(string.Format("<td><input type=\"text\" name=\"outFields\" value=\"{0}\" size=75%/></td>", 
        !String.IsNullOrEmpty(handler.OutFields) ? HttpUtility.HtmlEncode(handler.OutFields) : ""));
      WriteLine("</tr>");

      WriteLine("<tr>");
      WriteLine(string.Format("<td>{0}</td>", GetString("Rest_FormatLabel")));
      WriteLine("<td><select name=\"f\">");
      WriteLine(string.Format("<option value=\"{0}\"{1}>{2}</option>", "html", handler.Format == "html" ? " selected='true'" : "", GetString("Rest_HTML")));
      WriteLine(string.Format("<option value=\"{0}\"{1}>{2}</option>", "pjson", handler.Format == "json" ? " selected='true'" : "", GetString("Rest_JSON")));
      WriteLine(string.Format("<option value=\"{0}\"{1}>{2}</option>", "amf", handler.Format == "amf" ? " selected='true'" : "", GetString("Rest_AMF")));
      WriteLine("</select></td>");
      WriteLine("</tr>");

      WriteLine("<tr>");
      WriteLine("<td colspan=\"2\">");
      WriteLine(string.Format("<input type=\"submit\" value=\"{0}\"/>", GetString("Rest_QueryRelatedRecordsGET")));
      WriteLine(string.Format("<input type=\"submit\" value=\"{0}\" onclick=\"this.form.method='post';\"/>", GetString("Rest_QueryRelatedRecordsPOST")));
      WriteLine("</td>");
      WriteLine("</tr>");
      WriteLine("</table>");
      WriteLine("</form>");
      if (Errors.Count == 0 && ((handler.Context.Request.HttpMethod == "GET" && handler.Context.Request.QueryString.Count > 0) || handler.Context.Request.HttpMethod == "POST"))
      {
        RelatedRecordSet results = handler.QueryResultsAsRecordSet;
        WriteQueryResults(results);
      }
    }

    private void WriteQueryResults(RelatedRecordSet results)
    {
      if (results != null && Handler.Errors.Count == 0)
      {
        if (results.RelatedRecordGroups == null || results.RelatedRecordGroups.Length == 0)
        {
          Write("<i>");
          Write(GetString("Rest_NoResultsFound"));
          WriteLine("</i>");
          return;
        }
        Write("<i>");
        Write(string.Format(GetString("Rest_RelatedRecordGroupsValue"), results.RelatedRecordGroups.Length));
        WriteBreakingLine("</i><br/>");
        WriteRelatedRecordsGroup(results, handler.GeometryFieldIndex, handler.AttributeIndices);
      }
    }
  }
}
