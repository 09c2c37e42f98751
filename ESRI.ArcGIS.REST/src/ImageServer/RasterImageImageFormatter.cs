/*
 * Streams a rendered raster image back, with a content type chosen from the handler's requested
 * image format. When the handler produced no image, it raises a 500 whose message is the first
 * recorded error.
 */
using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.ADF.ArcGISServer;

using ESRI.ArcGIS.REST.ImageServer;

namespace ESRI.ArcGIS.REST.ImageServer
{
    class RasterImageImageFormatter : ResponseFormatter
    {
        RasterImageRequestHandler handler;

        public RasterImageImageFormatter(RasterImageRequestHandler handler) : base(handler)
        {
            this.handler = handler;
        }

        protected override void WriteResponse()
        {
            if (handler.ImageResult == null)
                throw new RestException(handler.Errors[0], null, System.Net.HttpStatusCode.InternalServerError);
            Context.Response.OutputStream.Write(handler.ImageResult.ImageData, 0, handler.ImageResult.ImageData.Length);
            Context.Response.ContentType = GetContentType(handler.imageFormat);
        }

        /// <summary>
        /// Maps each handled format to its MIME type. PNG and PNG24 share image/png, PS and AI
        /// share application/postscript, and any other format yields an empty string; for example,
        /// esriImageJPG gives image/jpeg.
        /// </summary>
        string GetContentType(esriImageFormat imageFormat)
        {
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
                    return "image/png";
                case esriImageFormat.esriImagePS:
                case esriImageFormat.esriImageAI:
                    return "application/postscript";
                case esriImageFormat.esriImageSVG:
                    return "image/svg+xml";
                case esriImageFormat.esriImageTIFF:
                    return "image/tiff";
                default:
                    return "";
            }
        }
    }
}
