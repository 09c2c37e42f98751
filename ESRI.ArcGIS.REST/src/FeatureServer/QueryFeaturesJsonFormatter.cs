/*
 * Writes the JSON answer of a feature query. The query runs in Init, and only when the handler
 * says it can execute. The response then takes one of three forms: pre-serialized bytes from the
 * handler copied to the output (optionally pretty-printed), a count object, or an object ID list.
 */
using System.Net;
using System.Text;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.REST.Catalog;

namespace ESRI.ArcGIS.REST.FeatureServer
{
    internal class QueryFeaturesJsonFormatter : JsonFormatter
    {
        QueryFeaturesRequestHandler handler;

        public QueryFeaturesJsonFormatter(QueryFeaturesRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        public override void Init()
        {
            base.Init();
            if (handler.CanExecute())
            {
                handler.ExecuteQuery();
            }
        }

        protected override void WriteJsonResponse()
        {
            if (handler.Errors.Count > 0)
            {
                // Any error recorded on the handler becomes a 400 response carrying a generic
                // message.
                throw new RestException(GetString("Rest_CanNotPerformQuery"), null, HttpStatusCode.BadRequest);
            }

            if (handler.responseData != null)
            {
                Context.Response.ContentType = "text/plain";
                // Pretty output needs a round trip: the bytes are decoded as UTF-8, re-indented by
                // PrettifyJson using the handler's Indent, and then encoded again.
                if (handler.Pretty)
                {
                    string prettyData = JsonWriter.PrettifyJson(0, handler.Indent, Encoding.UTF8.GetString(handler.responseData));
                    byte[] data = Encoding.UTF8.GetBytes(prettyData);
                    Context.Response.OutputStream.Write(data, 0, data.Length);
                }
                else
                {
                    Context.Response.OutputStream.Write(handler.responseData, 0, handler.responseData.Length);
                }
                return;
            }

            using (JsonWriter writer = GetJsonWriter())
            {
                if (handler.result.resultType == FeatureLayerRequestHandler.queryResultType.count)
                {
                    writer.StartObject();
                    // The count is cast to double before it is written.
                    writer.WriteProperty("count", (double)handler.result.resultCount);
                    writer.EndObject();
                    return;
                }

                DataObjectTable table = handler.FeatureServiceInfo.GetDataObjectTable(handler.TableID);
                // Object ID results name the table's object ID field and list the IDs. A result
                // type other than count or objectIDs writes nothing inside the writer.
                if (handler.result.resultType == FeatureLayerRequestHandler.queryResultType.objectIDs)
                {
                    writer.StartObject();
                    writer.WritePropertyIndented("objectIdFieldName", table.OIDPropName);
                    writer.AppendArrayProperty<int>("objectIds", handler.result.resultIDs, false);
                    writer.EndObject();
                    return;
                }
            }
        }
    }
}
