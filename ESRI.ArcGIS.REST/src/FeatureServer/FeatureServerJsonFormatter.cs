/*
 * Writes the JSON description of a feature service. The output holds its description, then a
 * layers array built from the graphic feature layers and a tables array built from the data object
 * tables, and each entry carries only id and name. Nothing is written if the handler already has
 * errors. Any exception while reading service info or writing is reported as a NotFound
 * service-unavailable error.
 */
using System.Web;

using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.Server;

namespace ESRI.ArcGIS.REST.FeatureServer
{
	internal class FeatureServerJsonFormatter : JsonFormatter
	{
        private FeatureServerRequestHandler handler;

        public FeatureServerJsonFormatter(FeatureServerRequestHandler handler)
            : base(handler)
        {
            JsonWriter.PrependString = CurrentVersionString;
            this.handler = handler;
        }

        protected override void WriteJsonResponse()
        {
            if (handler.Errors.Count > 0)
            {
                return;
            }

            using (JsonWriter json = GetJsonWriter())
            {
                try
                {
                    FeatureServiceInfo info = handler.FeatureServiceInfo;
                    json.StartObject();
                    json.WritePropertyIndented("serviceDescription", info.Description);

                    WriteTables(json, info.GraphicFeatureLayers, "layers");
                    WriteTables(json, info.DataObjectTables, "tables");

                    json.EndObjectIndented();
                }
                catch
                {
                    // A bare catch maps every failure here to a 404 that names the service and
                    // FeatureServer.
                    string msg = string.Format(
                        GetString("Rest_ServiceNotAvailable"),
                        handler.FeatureServiceName, "FeatureServer"
                    );
                    throw new RestException(msg, null, System.Net.HttpStatusCode.NotFound);
                }
            }
        }

        private void WriteTables(
            JsonWriter json, DataObjectTable[] tables, string arrayPropertyName
        )
        {
            json.StartAppendPropertyIndented(arrayPropertyName);
            // Only the first entry opens with StartObjectIndented and later ones use the append
            // form, so for two tables the second is started with StartAppendObjectIndented.
            bool firstTable = true;
            json.StartArray();
            // An empty or null table array still produces an empty JSON array under the property name.
            foreach (DataObjectTable t in tables ?? new DataObjectTable[0])
            {
                if (firstTable)
                {
                    json.StartObjectIndented();
                }
                else
                {
                    json.StartAppendObjectIndented();
                }
                firstTable = false;
                
                // id is written first and name is appended after it.
                json.WritePropertyIndented("id", t.ID);
                json.AppendPropertyIndented("name", t.Name);

                json.EndObjectIndented();
            }
            json.EndArrayIndented();
        }
	}
}
