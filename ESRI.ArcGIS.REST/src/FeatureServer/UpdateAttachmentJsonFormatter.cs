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
#endif

namespace ESRI.ArcGIS.REST.FeatureServer
{
  internal class UpdateAttachmentJsonFormatter : JsonFormatter
  {
    private UpdateAttachmentRequestHandler handler;
    private RestException restException;

    public UpdateAttachmentJsonFormatter(UpdateAttachmentRequestHandler handler)
      : base(handler)
    {
      this.handler = handler;
    }

    public override void Init()
    {
      try
      {
        base.Init();
        if (handler.CanExecute())
        {
          handler.ExecuteRequest( );
        }
      }
      catch (RestException rex)
      {
        restException = rex;
      }
    }

    protected override void WriteJsonResponse()
    {
      if (restException != null)
      {
        throw restException;
      }
      if (handler.Errors.Count > 0)
      {
        throw new RestException(GetString("Rest_CanNotUpdateAttachment"), null, HttpStatusCode.BadRequest);
      }
      using (var json = GetJsonWriter())
      {
        json.StartObject();
        AddFeaturesJsonFormatter.WriteEditResults(json, handler.updateAttachmentResults, "updateAttachmentResult", false);
        json.EndObject();
      }
    }
  }
}
