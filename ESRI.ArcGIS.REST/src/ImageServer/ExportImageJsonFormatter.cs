/*
 * Writes the export-image result as a JSON object: image URL, width, height, the extent from the
 * handler's GeoImageDescription, and scale. Nothing is written when there is no ImageResult or the
 * handler has recorded errors.
 */
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.ImageServer
{
    class ExportImageJsonFormatter : JsonFormatter
    {
        private ExportImageRequestHandler handler;

        public ExportImageJsonFormatter(ExportImageRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        protected override void WriteJsonResponse()
        {
            ImageResult result = handler.ImageResult;
            if (result != null && handler.Errors.Count == 0)
            {
                using (JsonWriter json = GetJsonWriter())
                {
                    json.StartObjectIndented();
                    json.WritePropertyIndented("href", result.ImageURL);
                    json.AppendPropertyIndented("width", result.ImageWidth);
                    json.AppendPropertyIndented("height", result.ImageHeight);
                    // The extent is cast to EnvelopeN, so the description's Extent must be of that
                    // type.
                    json.AppendExtentProperty("extent", (EnvelopeN)handler.GeoImageDescription.Extent);
                    json.AppendPropertyIndented("scale", handler.Scale);
                    json.EndObjectIndented();
                }
            }
        }
    }
}
