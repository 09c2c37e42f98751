/*
 * Sends the exported map image to the HTTP client. When the handler has recorded no errors, the
 * image bytes are written to the output stream, with a one-day cache header and a content type
 * chosen from the requested image format. Otherwise the response is cleared and a 404 status is
 * set, with the first recorded error as its description.
 */
using System;
using System.Web;
using System.Web.Script.Serialization;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.MapServer
{
    class ExportMapImageFormatter : ResponseFormatter
    {
        private ExportMapRequestHandler handler;
        public ExportMapImageFormatter(ExportMapRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        /// <summary>
        /// The image format, image bytes and errors are all read from the handler that this
        /// formatter was built with.
        /// </summary>
        protected override void WriteResponse()
        {           
            if (handler.Errors.Count <= 0)
            {
                // 86400 seconds is 24 hours.
                Context.Response.AddHeader("Cache-Control", "max-age=86400");
                Context.Response.AddHeader("Content-Type", GetContentType(handler.ImageDescription.ImageType.ImageFormat));
                Context.Response.OutputStream.Write(handler.MapImage.ImageData,0,handler.MapImage.ImageData.Length);
            }
            else
            {
                handler.Context.Response.Clear();
                handler.Context.Response.StatusCode = 404;
                // Only the first error becomes the status description; any further errors are not
                // written.
                handler.Context.Response.StatusDescription = handler.Errors[0];
            }
        }

        private string GetContentType(esriImageFormat imageFormat)
        {
            // PNG24 and PNG32 share the PNG type, and AI shares the PostScript type.
            switch (imageFormat)
            {
                case esriImageFormat.esriImageBMP:
                    return "image/bmp";
                case esriImageFormat.esriImageGIF:
                    return "image/gif";
                case esriImageFormat.esriImageJPG:
                    return "image/jpeg";
                case esriImageFormat.esriImagePDF:
                    return "application/pdf";
                case esriImageFormat.esriImagePNG:
                case esriImageFormat.esriImagePNG24:
                case esriImageFormat.esriImagePNG32:
                    return "image/png";
                case esriImageFormat.esriImagePS:
                case esriImageFormat.esriImageAI:
                    return "application/postscript";
                case esriImageFormat.esriImageSVG:
                    return "image/svg+xml";
                case esriImageFormat.esriImageTIFF:
                    return "image/tiff";
                default:
                    // Formats not listed here get an empty Content-Type value.
                    return "";
            }
        }
    }
}
