using System;
using System.IO;
using ESRI.ArcGIS.ADF.ArcGISServer;
using System.Web;

namespace ESRI.ArcGIS.REST.ImageServer
{
    /// <summary>
    /// RasterThumbnailHtmlFormatter class is responsible for responding to a Raster Thumbnail
    /// request and writing relevant output to the response stream in HTML format.
    /// </summary>
    class RasterThumbnailHtmlFormatter : HtmlFormatter
    {
            
         private RasterThumbnailRequestHandler handler;
        
        public RasterThumbnailHtmlFormatter(RasterThumbnailRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
            this.emptyBodyIfErrors = false;
        }
     
        /// <summary>
        /// Write the thumbnail image data to the response stream.
        /// </summary>
        protected override void WriteResponse()
        {
            // Replaces the whole HTML response. With errors or no thumbnail nothing is written.
            if (Errors.Count == 0)
            {
                if (handler.Thumbnail != null)
                {

                    string imageType = handler.Thumbnail.ImageType;

                    MemoryStream ms = new MemoryStream(handler.Thumbnail.ImageData);

                    // The content type comes from the thumbnail's own ImageType.
                    handler.Context.Response.ContentType = imageType;

                    ms.WriteTo(handler.Context.Response.OutputStream);
                }
            }
        }

        /// <summary>
        /// The thumbnail is written as an image, not HTML - so unsupported interface
        /// </summary>
        protected override void WriteBody()
        {
            // WriteResponse never calls the base, so the HTML body and breadcrumbs are never
            // written.
            throw new InvalidOperationException();
        }

        /// <summary>
        /// The thumbnail is written as an image, not HTML - so unsupported interface
        /// </summary>
        protected override void WriteBreadcrumbs()
        {
            throw new InvalidOperationException();
        }
    }
}
