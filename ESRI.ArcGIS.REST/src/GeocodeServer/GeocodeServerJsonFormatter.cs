/*
 * Serializes a geocode service's description to JSON. The handler supplies the service description
 * and its cached GeocodeServiceInfo. WriteJsonResponse emits one object holding the address,
 * candidate and intersection-candidate field lists, the spatial reference and the locator
 * properties.
 */
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.GeocodeServer
{
    internal class GeocodeServerJsonFormatter : JsonFormatter
    {
        private GeocodeServerRequestHandler handler;

        public GeocodeServerJsonFormatter(GeocodeServerRequestHandler handler)
            : base(handler)
        {
            JsonWriter.PrependString = CurrentVersionString;
            this.handler = handler;
        }

        protected override void WriteJsonResponse()
        {
            // Nothing is written when the handler recorded errors, such as the service info
            // failing to load in its constructor, because Info would then be null.
            if (Handler.Errors.Count > 0)
                return;

            GeocodeServiceInfo info = handler.Info;
            using (JsonWriter writer = GetJsonWriter())
            {
                writer.StartObject();
                writer.WritePropertyIndented("serviceDescription", handler.ServiceDescription);
                writer.AppendFieldsProperty("addressFields", info.AddressFields, true);

                // The single-line address field is optional; when the locator has none, the
                // property is left out entirely rather than written as null.
                Field singleLineAddressField = handler.Info.SingleLineAddressField;
                if (singleLineAddressField != null)
                    writer.AppendFieldProperty("singleLineAddressField", singleLineAddressField, true, false, false);

                writer.AppendFieldsProperty("candidateFields", info.CandidateFields, true);
                writer.AppendFieldsProperty("intersectionCandidateFields", info.IntersectionCandidateFields, true);
                writer.AppendSpatialReferenceProperty("spatialReference", info.SpatialReference);
                writer.AppendPropertySetProperty("locatorProperties", info.LocatorProperties);
                writer.EndObjectIndented();
            }
        }
    }
}
