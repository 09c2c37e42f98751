/*
 * Writes the JSON reply to an image-server download request: a "rasterFiles" array with one object
 * per download result, holding its id (the URI), file size and raster IDs. Nothing is written when
 * the handler has errors or no results.
 */
using System;

using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.ImageServer
{
    class DownloadImageJsonFormatter : JsonFormatter
    {
        private DownloadImageRequestHandler handler;

        public DownloadImageJsonFormatter(DownloadImageRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        protected override void WriteJsonResponse()
        {
            // Puts a separator before every element except the first, so the array has no leading
            // or trailing comma.
            bool isFirst = true;

            if (handler.Errors.Count == 0 && handler.DownloadResults != null)
            {
                using (JsonWriter json = GetJsonWriter())
                {
                    json.StartObject();

                    json.StartPropertyIndented("rasterFiles");
                    
                    json.StartArrayIndented();
                    
                    foreach (ImageServerDownloadResult dr in handler.DownloadResults)
                    {
                        if (isFirst)
                        {
                            isFirst = false;
                        }
                        else
                        {
                            json.AddSeparator();
                        }

                        json.StartObjectIndented();
                        // The "id" property carries the result's URI, not a numeric identifier.
                        json.WritePropertyIndented("id", dr.URI);
                        json.AppendPropertyIndented("size", dr.FileSize);
                        // For example, a result for rasters 4 and 7 gets "rasterIds" written as
                        // the array [4,7].
                        json.AppendArrayProperty<Int32>("rasterIds", dr.RasterIDs, false);
                        json.EndObjectIndented();
                    }

                    json.EndArrayIndented();
                    json.EndObjectIndented();
                }
            }
        }
    }
}
