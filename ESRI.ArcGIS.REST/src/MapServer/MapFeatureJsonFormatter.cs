/*
 * Writes a single map feature as JSON under a feature property. Init runs the handler's request
 * before anything is written. WriteJsonResponse requires exactly one record and throws a
 * BadRequest cannot-find-feature error otherwise. The record is then written using the geometry
 * field index and the list of remaining attribute indices.
 */
using System.Web;
using System.Collections.Generic;
using System.Net;

using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.MapServer
{
    internal class MapFeatureJsonFormatter : JsonFormatter
    {
        private MapFeatureRequestHandler handler;

        public MapFeatureJsonFormatter(MapFeatureRequestHandler handler)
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
            // Errors, a missing result, no records or more than one record are all reported the
            // same way, as a feature that cannot be found.
            if (handler.Errors.Count > 0 || handler.result == null ||
                handler.result.recordSet.Records == null || handler.result.recordSet.Records.Length != 1)
            {
                throw new RestException(GetString("Rest_CanNotFindFeature"), null, HttpStatusCode.BadRequest);
            }

            using (JsonWriter json = GetJsonWriter())
            {
                RecordSet recordSet = handler.result.recordSet;
                Record record = recordSet.Records[0];
                Field[] fields = recordSet.Fields.FieldArray;
                int geomIndex = RequestHandlerUtils.GetGeometryFieldIndex(recordSet.Fields);
                List<int> attIndices = RestUtils.GetAttributeIndices(fields, geomIndex);
                
                json.StartObject();
                json.StartPropertyIndented("feature");
                json.WriteRecord(record, fields, attIndices, geomIndex);
                json.EndObjectIndented();
            }
        }
    }
}
