/*
 * Writes the globe service's JSON description: one object that holds the handler's service
 * description and its layer nodes, with the layers serialized by the writer's AppendGlobeLayers.
 */
using ESRI.ArcGIS.ADF.Web;
using ESRI.ArcGIS.ADF.Web.DataSources.AGS;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.GlobeServer
{
    internal class GlobeServerJsonFormatter : JsonFormatter
    {
        private GlobeServerRequestHandler handler;

        public GlobeServerJsonFormatter(GlobeServerRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        protected override void WriteJsonResponse()
        {
            using (JsonWriter w = GetJsonWriter())
            {
                w.StartObject();
                w.WritePropertyIndented("serviceDescription", handler.ServiceDescription);
                w.AppendGlobeLayers("layers", handler.LayerNodes);
                w.EndObjectIndented();
            }
        }
    }
}
