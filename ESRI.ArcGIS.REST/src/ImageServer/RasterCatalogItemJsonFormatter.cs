/*
 * Writes one raster catalog item as JSON. It emits an attributes object with every field value
 * except the geometry field, then a geometry property when the fields include a point, polyline or
 * polygon. The JsonWriter is obtained once in the constructor and kept in a field so
 * WriteRasterCatalogItem can write to it. WriteJsonResponse disposes it after writing and writes
 * nothing when there is no item or there are errors.
 */
namespace ESRI.ArcGIS.REST.ImageServer
{
    using ESRI.ArcGIS.ADF.ArcGISServer;


    class RasterCatalogItemJsonFormatter : JsonFormatter
    {
        private RasterCatalogItemRequestHandler handler;
        private JsonWriter json;

        public RasterCatalogItemJsonFormatter(RasterCatalogItemRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
            this.json = GetJsonWriter();
        }

        protected override void WriteJsonResponse()
        {
            if (handler.RasterCatalogItem != null && handler.Errors.Count == 0)
            {
                using (json)
                {
                    json.StartObject();
                    WriteRasterCatalogItem(handler.RasterCatalogItem);
                    json.EndObjectIndented();
                }
            }
        }

        private void WriteRasterCatalogItem(RasterCatalogItem item)
        {
            // The index is -1 when no geometry field exists. Values are matched to fields by
            // position, so record.Values must line up with fields.FieldArray.
            int geometryIndex = RequestHandlerUtils.GetGeometryFieldIndex(item.fields);
            Record record = item.record;
            Fields fields = item.fields;

            if (geometryIndex != -1)
            {
                this.json.StartPropertyIndented("attributes");
            }
            else
            {
                this.json.StartPropertyIndented("attributes");
            }

            this.json.StartObject();
            // first tracks whether any attribute has been written yet, since the geometry field
            // can sit at index 0. With the geometry at index 0, field 1 is the one written with
            // WritePropertyIndented.
            bool first = true;
            for (int i = 0; i < fields.FieldArray.Length; i++)
            {
                string fieldName = fields.FieldArray[i].Name;
                if (i != geometryIndex)
                {
                    if (first)
                    {
                        this.json.WritePropertyIndented(fieldName, record.Values[i]);
                    }
                    else
                    {
                        this.json.AppendPropertyIndented(fieldName, record.Values[i]);
                    }
                    first = false;
                }
            }
            this.json.EndObjectIndented();
            
            // Separator before the geometry property written below.
            this.json.AddSeparator();

            if (geometryIndex != -1)
            {
                // Only PointN, PolylineN and PolygonN values are written. A null or other geometry
                // value produces no geometry property.
                if (record.Values[geometryIndex] is PointN)
                {
                    this.json.WritePointPropertyIndented("geometry", (PointN)record.Values[geometryIndex]);
                }
                else if (record.Values[geometryIndex] is PolylineN)
                {
                    this.json.WritePolylinePropertyIndented("geometry", (PolylineN)record.Values[geometryIndex]);
                }
                else if (record.Values[geometryIndex] is PolygonN)
                {
                    this.json.WritePolygonPropertyIndented("geometry", (PolygonN)record.Values[geometryIndex]);
                }
            }
        }
    }
}
