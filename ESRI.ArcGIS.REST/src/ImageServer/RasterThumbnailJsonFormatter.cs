/*
 * JSON formatter for raster thumbnail requests. The writer is created in the constructor and
 * disposed by WriteJsonResponse, which writes an object only when the handler has a raster catalog
 * item and no errors. WriteRasterThumbNail writes one record as an object with an optional
 * geometry property followed by an attributes object.
 */
using ESRI.ArcGIS.ADF.ArcGISServer;
using System.Web;
using System.Security;
using System.Xml.Serialization;
using System.Diagnostics.CodeAnalysis;

namespace ESRI.ArcGIS.REST.ImageServer
{
  /// <summary>
  /// Formatter for RasterThumbnail information, in Json format
  /// </summary>
  internal class RasterThumbnailJsonFormatter : JsonFormatter
  {
    private RasterThumbnailRequestHandler handler;
    private JsonWriter json;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="handler">Request handler</param>
    public RasterThumbnailJsonFormatter(RasterThumbnailRequestHandler handler)
      : base(handler)
    {
      this.handler = handler;
      json = GetJsonWriter();
    }

    protected override void WriteJsonResponse()
    {
      // With no catalog item or with any error, nothing is written.
      if (handler.RasterCatalogItem != null && handler.Errors.Count == 0)
      {
        using (this.json)
        {
          json.StartObject();
          json.EndObjectIndented();
        }
      }
    }

    private void WriteRasterThumbNail(RasterThumbNail item)
    {
      // Returns -1 when the fields hold no geometry column, in which case no geometry property is
      // written.
      int shapeIdx = RequestHandlerUtils.GetGeometryFieldIndex(item.fields);
      Record record = item.record;
      Fields fields = item.fields;

      json.StartObjectIndented();

      // Write geometry
      if (shapeIdx != -1)
      {
        // Only point, polyline and polygon values are written; any other geometry type writes no
        // geometry property.
        if ((record.Values as object[])[shapeIdx] is PointN)
          json.WritePointPropertyIndented("geometry", (record.Values as object[])[shapeIdx] as PointN);
        else if ((record.Values as object[])[shapeIdx] is PolylineN)
          json.WritePolylinePropertyIndented("geometry", (record.Values as object[])[shapeIdx] as PolylineN);
        else if ((record.Values as object[])[shapeIdx] is PolygonN)
          json.WritePolygonPropertyIndented("geometry", (record.Values as object[])[shapeIdx] as PolygonN);
      }

      // Write attributes
      if (shapeIdx != -1)
        json.StartAppendPropertyIndented("attributes");
      else
        json.StartPropertyIndented("attributes");

      json.StartObject();
      // first tracks the first field actually written, since the shape column is skipped and may
      // sit at index 0. For fields [Shape, Name, Id], Name is written with WritePropertyIndented
      // and Id with AppendPropertyIndented.
      bool first = true;
      for (int i = 0; i < fields.FieldArray.Length; i++)
      {
        string fieldName = fields.FieldArray[i].Name;
        if (i != shapeIdx)
        {
          if (first)
            json.WritePropertyIndented(fieldName, (record.Values as object[])[i]);
          else
            json.AppendPropertyIndented(fieldName, (record.Values as object[])[i]);
          first = false;
        }
      }
      json.EndObjectIndented();
    }
  }
}
