/*
 * Streams a feature layer symbol image held by the handler back as PNG. If the handler has
 * recorded errors, it clears the response and returns 404 with the first error text as the status
 * description.
 */
using System;
using System.Web;

using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.REST.FeatureServer;

namespace ESRI.ArcGIS.REST.FeatureServer
{
    class FeatureLayerSymbolImageFormatter : ResponseFormatter
    {
        internal FeatureLayerSymbolImagesRequestHandler handler;

        public FeatureLayerSymbolImageFormatter(FeatureLayerSymbolImagesRequestHandler handler) 
            : base(handler)
        {
            this.handler = handler;
        }

        protected override void WriteResponse()
        {
            HttpResponse response = this.handler.Context.Response;

            if (handler.Errors.Count > 0)
            {
                // Clearing drops anything already buffered, so only the status and its description
                // reach the client.
                handler.Context.Response.Clear();
                handler.Context.Response.StatusCode = 404;
                handler.Context.Response.StatusDescription = ((string)handler.Errors[0]);
            }
            else
            {
                // A max-age of Int32.MaxValue seconds lets clients keep the image cached for
                // practically unlimited time.
                this.Context.Response.AddHeader("Cache-Control", "max-age=2147483647");
                this.Context.Response.AddHeader("Content-Type", "image/png");
                
                this.Context.Response.OutputStream.Write(this.handler.ImageData, 0, this.handler.ImageData.Length);
            }
        }
    }
}
