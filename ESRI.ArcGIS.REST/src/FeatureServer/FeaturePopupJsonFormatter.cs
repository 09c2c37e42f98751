using System.Net;

using ESRI.ArcGIS.ADF.Nas.REST;
using ESRI.ArcGIS.ADF.Web.Common.Application;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Server;

using ESRI.ArcGIS.GISClient;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.GlobeCore;

#if !ARCGIS_9_3
using ESRI.ArcGIS.ADF.Web.DataSources.ArcGISServer;
using ESRI.ArcGIS.ADF.Web.DataSources;
using ESRI.ArcGIS.ADF.MapServer.Serialization.Json;
#else
using ESRI.ArcGIS.ADF.MapServer.Serialization.Json;
#endif

namespace ESRI.ArcGIS.REST.FeatureServer
{
  internal class FeaturePopupJsonFormatter : JsonFormatter
  {
    private FeaturePopupRequestHandler handler;

    public FeaturePopupJsonFormatter(FeaturePopupRequestHandler handler)
      : base(handler)
    {
      this.handler = handler;
    }

    public override void Init()
    {
      base.Init();
      handler.ExecuteRequest();
    }

    protected override void WriteJsonResponse()
    {
      if (handler.Errors.Count > 0 || handler.PopupString == null) //if the popup content is null throw an exception too
      {
        throw new RestException(GetString("Rest_CanNotFindFeature"), null, HttpStatusCode.BadRequest);
      }

      using (var json = GetJsonWriter())
      {
        json.StartObject();
        json.WritePropertyIndented("htmlPopupType", handler.HTMLPopupType);
        json.AppendPropertyIndented("content", handler.PopupString);

        json.EndObjectIndented();
      }
    }
  }
}
