/*
 * Writes one globe layer as a JSON object. If the handler found no layer node, it throws a 400
 * RestException naming the requested layer ID.
 */
namespace ESRI.ArcGIS.REST.GlobeServer
{
  internal class GlobeServerLayerJsonFormatter : JsonFormatter
  {
    private GlobeLayerRequestHandler handler;
    
    public GlobeServerLayerJsonFormatter(GlobeLayerRequestHandler handler)
      : base(handler)
    {
      this.handler = handler;
    }

    protected override void WriteJsonResponse()
    {
      if (handler.LayerNode == null)
      {
        string msg = string.Format(GetString("Rest_ErrorLayerNotFound"),
          handler.LayerID);
        throw new RestException(msg, null, System.Net.HttpStatusCode.BadRequest);
      }
      
      using(JsonWriter jWriter = GetJsonWriter())
      {
        jWriter.StartObject();
        jWriter.WriteGlobeLayer(handler.LayerNode);
        jWriter.EndObjectIndented();
      }
    }
  }
}
