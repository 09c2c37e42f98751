/*
 * Writes the network analysis service's metadata as a JSON object. It holds the service
 * description and the route, service area and closest facility layer names taken from the request
 * handler. The JsonWriter prefix is set to the current version string when the formatter is built.
 */
using System.Web;
using System.Web.Script.Serialization;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.NAServer
{
    internal class NAServerJsonFormatter : JsonFormatter
    {
        private NAServerRequestHandler handler;
        public NAServerJsonFormatter(NAServerRequestHandler handler) : base(handler)
        {
            this.handler = handler;
            // Set in the constructor, before WriteJsonResponse creates any writer.
            JsonWriter.PrependString = CurrentVersionString;
        }

        protected override void WriteJsonResponse()
        {
            // The using block disposes the writer once the closing brace has been written.
            using (JsonWriter writer = GetJsonWriter())
            {
                writer.StartObject();
                writer.WritePropertyIndented("serviceDescription", handler.ServiceDescription);
                writer.AppendArrayProperty<string>("routeLayers", handler.RouteLayers, true);
                writer.AppendArrayProperty<string>("serviceAreaLayers", handler.ServiceAreaLayers, true);
                writer.AppendArrayProperty<string>("closestFacilityLayers", handler.ClosestFacilityLayers, true);
                writer.EndObjectIndented();
            }
        }
    }
}
