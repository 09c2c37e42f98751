/*
 * Writes a raster image export result as JSON with href, width, height, extent and scale. Output
 * happens only when the handler's ImageResult is non-null and no errors were recorded; otherwise
 * nothing is written. The writer is created in the constructor and disposed by the using block
 * when the response is written.
 */
using System.Linq;

namespace ESRI.ArcGIS.REST.ImageServer
{
  class RasterImageJsonFormatter : JsonFormatter
  {
    private RasterImageRequestHandler handler;
    private JsonWriter json; 

    public RasterImageJsonFormatter(RasterImageRequestHandler handler)
      : base(handler)
    {
        this.handler = handler;
        // Created once per formatter and disposed at the end of WriteJsonResponse, so
        // WriteJsonResponse can write only once.
        json = GetJsonWriter();
    }

    protected override void WriteJsonResponse()
    {
        if ((handler.ImageResult != null) && (handler.Errors.Count == 0))
        {
            using (json)
            {
                json.StartObject();
                json.WritePropertyIndented("href", handler.ImageResult.ImageURL);
                json.AppendPropertyIndented("width", handler.ImageResult.ImageWidth);
                json.AppendPropertyIndented("height", handler.ImageResult.ImageHeight);

                // save the specified extent from geoImageDesc and append it.
                json.AppendExtentProperty("extent", handler.geoImageDesc.Extent as ESRI.ArcGIS.ADF.ArcGISServer.EnvelopeN);
                // The value written under "scale" is the result's ImageDPI.
                json.AppendPropertyIndented("scale", handler.ImageResult.ImageDPI);
                json.EndObjectIndented();
            }
        }

    }
  }
}
