/*
 * Writes the raster properties of a catalog item as an indented JSON object, with the origin
 * geometry, block and pixel sizes, extent, band count, pixel type and pyramid levels in a fixed
 * order. The JSON writer is taken once in the constructor and disposed after the object is
 * written. Nothing is written when the handler has no catalog item or has recorded errors.
 */
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.ImageServer
{
    class RasterInfoJsonFormatter : JsonFormatter
    {
        private RasterInfoRequestHandler handler;
        private JsonWriter json;

        public RasterInfoJsonFormatter(RasterInfoRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;

            json = GetJsonWriter();
        }

        protected override void WriteJsonResponse()
        {
            // RasterInfo is read only when a catalog item is present; otherwise info stays null
            // and the response body is left empty.
            RasterInfo info = handler.RasterCatalogItem != null ? handler.RasterInfo : null;
            if (info != null && handler.Errors.Count == 0)
            {
                // The using disposes the writer taken in the constructor, so each formatter
                // instance writes one response.
                using (json)
                {
                    json.StartObject();
                    WriteRasterInfo(info);
                    json.EndObjectIndented();
                }
            }
        }

        private void WriteRasterInfo(RasterInfo info)
        {
            json.WriteGeometry("origin", info.Origin, false, false);
            json.AppendPropertyIndented("blockWidth", info.BlockWidth);
            json.AppendPropertyIndented("blockHeight", info.BlockHeight);
            json.AppendPropertyIndented("pixelSizeX", info.PixelSizeX);
            json.AppendPropertyIndented("pixelSizeY", info.PixelSizeY);
            // The extent is passed only as an EnvelopeN; for any other envelope type the cast
            // gives null.
            json.AppendExtentProperty("extent", info.Extent as EnvelopeN);
            json.AppendPropertyIndented("bandCount", info.BandCount);
            json.AppendPropertyIndented("pixelType", info.PixelType);
            json.AppendPropertyIndented("firstPyramidLevel", info.FirstPyramidLevel);
            json.AppendPropertyIndented("maxPyramidLevel", info.MaximumPyramidLevel);
        }
    }
}
