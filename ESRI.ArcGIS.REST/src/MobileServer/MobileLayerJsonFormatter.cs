/*
 * Writes one mobile layer's description as a JSON object: id, name, type, description, geometry
 * type, scales, extent, data and class names, display field and fields. If errors were already
 * recorded, nothing is written. A missing layer becomes a BadRequest RestException that names the
 * requested layer id.
 */
namespace ESRI.ArcGIS.REST.MobileServer
{
    using ESRI.ArcGIS.ADF.ArcGISServer;
    using System;
    using System.Net;

    internal class MobileLayerJsonFormatter : JsonFormatter
    {
        private MobileLayerRequestHandler handler;

        public MobileLayerJsonFormatter(MobileLayerRequestHandler handler) : base(handler)
        {
            this.handler = handler;
        }

        
        protected override void WriteJsonResponse()
        {
            if(handler.Errors.Count > 0)
            {
                // This returns silently, so this method adds no body at all.
                return;
            }

            MobileLayerInfo layerInfo = handler.LayerInfo;
            if (layerInfo == null)
            {
                string msg = string.Format(GetString("Rest_ErrorLayerNotFound"), handler.LayerID);
                throw new RestException(msg, null, System.Net.HttpStatusCode.BadRequest);
            }

            using (JsonWriter json = GetJsonWriter())
            {                
                json.StartObject();

                // The first property uses Write and every later one uses Append, which keeps the
                // object's properties in sequence.
                json.WritePropertyIndented("id", layerInfo.LayerID);
                json.AppendPropertyIndented("name", layerInfo.Name);
                json.AppendPropertyIndented("type", layerInfo.LayerType);
                json.AppendPropertyIndented("description", layerInfo.Description);

                // The geometry type is written as the enum member's name. Enum.GetName returns
                // null for a value the enum does not define.
                string geometryType = Enum.GetName(typeof(esriGeometryType), layerInfo.GeometryType);
                json.AppendPropertyIndented("geometryType", geometryType);
                json.AppendPropertyIndented("minScale", layerInfo.MinScale);
                json.AppendPropertyIndented("maxScale", layerInfo.MaxScale);            
                // Extent must be an EnvelopeN. Any other type makes this cast throw
                // InvalidCastException.
                json.AppendExtentProperty("extent", (EnvelopeN)layerInfo.Extent);
                json.AppendPropertyIndented("dataType", layerInfo.DataType);
                json.AppendPropertyIndented("featureDatasetName", layerInfo.FeatureDatasetName);
                json.AppendPropertyIndented("featureClassName", layerInfo.FeatureClassName);
                json.AppendPropertyIndented("displayField", layerInfo.DisplayField);
                json.AppendFieldsProperty("fields", layerInfo.Fields);

                json.EndObjectIndented();
            }
        }
    }
}
