/*
 * Writes the result of an image service identify as JSON. It gives the object id, name, value and
 * location, then a properties object built from the first entry of the result's property set, then
 * the catalog items as a feature set, then the catalog item visibilities. Nothing is written when
 * the result is null or errors were recorded. WriteCatalogItems renders the record set: it finds
 * the object id and geometry fields in the field list and emits each record as a geometry plus an
 * attributes object.
 */
using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.ADF.ArcGISServer;

using ESRI.ArcGIS.REST.ImageServer;

namespace ESRI.ArcGIS.REST.ImageServer
{
    class IdentifyImageJsonFormatter : JsonFormatter
    {
        IdentifyImageRequestHandler handler;

        public IdentifyImageJsonFormatter(IdentifyImageRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        protected override void WriteJsonResponse()
        {
            ImageServerIdentifyResult identifyResult = handler.IdentifyResult;


            PropertySetProperty propertySetProperty = null;

            if (identifyResult != null && identifyResult.Properties != null)
            {
                // Only the first entry of the property array is used; its key becomes the name of
                // a string array inside the properties object.
                propertySetProperty = identifyResult.Properties.PropertyArray[0];
            }


            if (identifyResult != null && handler.Errors.Count == 0)
            {
                using (JsonWriter json = GetJsonWriter())
                {
                    json.StartObject();

                    json.WritePropertyIndented("objectId", identifyResult.OID);
                    json.AppendPropertyIndented("name", identifyResult.Name);
                    json.AppendPropertyIndented("value", identifyResult.Value);

                    json.AddSeparator();

                    json.WritePointPropertyIndented("location", identifyResult.Location as PointN, true);

                    if (propertySetProperty != null)
                    {
                        json.StartAppendPropertyIndented("properties");
                        json.StartObjectIndented();
                        json.WriteArrayProperty<string>((string)propertySetProperty.Key, propertySetProperty.Value as string[], true);
                        json.EndObjectIndented();
                    }
                    else
                    {
                        // Without a property entry the key is still written, with a null value.
                        json.AppendNullProperty("properties");
                    }

                    WriteCatalogItems(json, identifyResult.CatalogItems);

                    json.AppendArrayProperty<double>("catalogItemVisibilities", identifyResult.CatalogItemVisibilities, /*write last element*/false);

                    json.EndObjectIndented();
                }
            }
        }

        private void WriteCatalogItems(JsonWriter json, RecordSet items)
        {
            // A null record set still yields a catalogItems key, set to null, so the key is
            // present either way.
            if (items == null)
            {
                json.AppendNullPropertyIndented("catalogItems");
                return;
            }

            json.StartAppendPropertyIndented("catalogItems");
            json.StartObjectIndented();

            // write the catalog items
            Fields fields = items.Fields;
            Record[] records = items.Records;
            // When either the fields or the records are null, catalogItems is written as an empty
            // object.
            if (fields != null && records != null)
            {
                string objectIdField = RequestHandlerUtils.GetObjectIDField(fields);
                int geometryFieldIndex = RequestHandlerUtils.GetGeometryFieldIndex(fields);
                // The geometry field supplies the spatial reference and geometry type for the
                // whole feature set. Its index is skipped when attributes are written.
                Field geometryField = fields.FieldArray[geometryFieldIndex];

                json.WritePropertyIndented("objectIdFieldName", objectIdField);
                json.AppendSpatialReferenceProperty("spatialReference", geometryField.GeometryDef.SpatialReference);

                json.AppendPropertyIndented("geometryType", geometryField.GeometryDef.GeometryType);

                json.StartAppendPropertyIndented("features");
                json.StartArrayIndented();

                // The first feature is opened with StartObjectIndented and every later one with
                // StartAppendObjectIndented, so only the first element is started differently.
                bool startArray = true;
                foreach (Record record in records)
                {
                    if (startArray)
                    {
                        json.StartObjectIndented();
                        startArray = false;
                    }
                    else
                    {
                        json.StartAppendObjectIndented();
                    }

                    json.WriteGeometry("geometry", record.Values[geometryFieldIndex], false, false);

                    json.StartAppendPropertyIndented("attributes");
                    json.StartObjectIndented();

                    // Each value except the geometry becomes an attribute keyed by the field at
                    // the same position in FieldArray. Index 0 uses WritePropertyIndented and the
                    // others use AppendPropertyIndented. For example, with the geometry at index 2
                    // of four fields, indexes 0, 1 and 3 become attributes.
                    for (int value = 0; value < record.Values.Length; value++)
                    {
                        if (value != geometryFieldIndex)
                        {
                            if (value == 0)
                            {
                                json.WritePropertyIndented(fields.FieldArray[value].Name, record.Values[value]);
                            }
                            else
                            {
                                json.AppendPropertyIndented(fields.FieldArray[value].Name, record.Values[value]);
                            }
                        }
                    }

                    // The first call closes the attributes object and the second closes the
                    // feature.
                    json.EndObjectIndented();
                    json.EndObjectIndented();
                }

                json.EndArrayIndented();
            }

            json.EndObjectIndented();
        }
    }
}
