/*
 * Returns a single feature as JSON. Init executes the handler's query, and WriteJsonResponse
 * writes a "feature" object holding the first result's attributes and, for a GraphicFeatureLayer
 * table, its geometry. Handler errors become a 400 query error.
 */
using System.Net;
using System.Web;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.FeatureServer
{
    internal class FeatureJsonFormatter : JsonFormatter
    {
        private FeatureRequestHandler handler;

        public FeatureJsonFormatter(FeatureRequestHandler handler) : base(handler) { this.handler = handler; }

        public override void Init()
        {
            base.Init();
            handler.ExecuteRequest();
        }

        protected override void WriteJsonResponse()
        {
            if (handler.Errors.Count > 0)
            {
                throw new RestException(GetString("Rest_CanNotPerformQuery"), null, HttpStatusCode.BadRequest);
            }

            using (JsonWriter jsonWriter = GetJsonWriter())
            {
                DataObjectTable dataObjectTable = handler.FeatureServiceInfo.GetDataObjectTable(handler.TableID);
                DataObject[] dataObjects = handler.result.resultFeatures;
                // Only the first returned feature is written.
                DataObject dataObject = dataObjects[0];

                // A null result from this cast means the table is not a feature layer, so only
                // attributes are written and no geometry.
                GraphicFeatureLayer graphicFeatureLayer = dataObjectTable as GraphicFeatureLayer;

                jsonWriter.StartObject();
                jsonWriter.StartPropertyIndented("feature");
                jsonWriter.StartObjectIndented();

                jsonWriter.WritePropertySetProperty("attributes", dataObject.Properties);
                if (graphicFeatureLayer != null)
                {
                    // The cast to GraphicFeature depends on a GraphicFeatureLayer table returning
                    // GraphicFeature objects.
                    jsonWriter.WriteGeometry("geometry", ((GraphicFeature)dataObject).Geometry, true, false, false);
                }
                jsonWriter.EndObjectIndented();
                jsonWriter.EndObjectIndented();
            }
        }
    }
}
