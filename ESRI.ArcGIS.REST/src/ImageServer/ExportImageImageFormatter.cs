/*
 * Writes the exported image straight to the HTTP response as raw bytes, taking its data and type
 * from the export request handler's ImageResult.
 */
using System;
using System.Web;

using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.ImageServer
{
    class ExportImageImageFormatter : ResponseFormatter 
    {
        private ExportImageRequestHandler handler;

        public ExportImageImageFormatter(ExportImageRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        protected override void WriteResponse()
        {
            ImageResult result = handler.ImageResult;
            // A max-age of 86400 seconds lets clients cache the image for one day; the content
            // type comes from ImageType.
            Context.Response.AddHeader("Cache-Control", "max-age=86400");
            Context.Response.AddHeader("Content-Type", result.ImageType);
            Context.Response.OutputStream.Write(result.ImageData, 0, result.ImageData.Length);
        }

    } // -- class ExportImageImageFormatter
} // -- namespace ESRI.ArcGIS.REST.ImageServer
