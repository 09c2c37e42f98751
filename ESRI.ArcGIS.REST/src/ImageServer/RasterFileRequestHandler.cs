/*
 * Handles a raster file download request for an image service. The constructor rejects, with a
 * 400, any service whose capabilities lack "Download". The id query parameter is captured, and
 * FileURL asks the image server proxy for that id's file URL on first read and keeps it. Responses
 * are HTML or JSON, fall back to HTML carrying an invalid format error, and are not cached.
 */
using System;
using System.IO;
using System.Net;
using System.Web;

using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.REST.ImageServer;

namespace ESRI.ArcGIS.REST.ImageServer
{
    class RasterFileRequestHandler : ImageServerRequestHandler
    {
        internal string inIDString;
        internal string fileURL;
        public RasterFileRequestHandler(HttpContext context, string folder, string imageServiceName)
            : base(context, folder, imageServiceName)
        {
            string capabilities = this.ImageServiceRestInfo.Capabilities;
            // This is a case-sensitive substring test, so any capabilities string that contains
            // "Download" passes.
            if (string.IsNullOrEmpty(capabilities) || !capabilities.Contains("Download"))
                throw new RestException(
                    "Raster File requests not supported for this service", new Exception(), HttpStatusCode.BadRequest);

        }
        protected override ResponseFormatter GetFormatter()
        {
            switch (Format)
            {
                case "html":
                    return new RasterFileHtmlFormatter(this);
                case "json":
                    return new RasterFileJsonFormatter(this);
            }

            return new RasterFileHtmlFormatter(this) { RestException = RequestHandlerUtils.GetInvalidFormatException() };
        }

        public override string HelpPage
        {
            get
            {
                return RestConfig.Help.ImageService.RasterFile;
            }
        }

        public override ResponseCacheMode ResponseCacheMode
        {
            get
            {
                return ResponseCacheMode.NONE;
            }
        }

        protected override void ProcessQueryParameter(string name, string value)
        {
            // The name is matched ignoring case, so "ID" or "Id" also set the id; every other
            // parameter goes to the base handler.
            if (String.Compare(name, "id", /*ignoreCase*/true) == 0)
            {
                this.inIDString = value;
            }
            else
            {
                base.ProcessQueryParameter(name, value);
            }
        }
        internal string FileURL
        {
            get
            {
                // The URL is fetched once per handler; a null or empty result is requested again
                // on the next read.
                if (string.IsNullOrEmpty(this.fileURL))
                {
                    using (ImageServerProxy imageServerProxy = GetProxy())
                    {
                        ImageServerDownloadResult downloadResult = new ImageServerDownloadResult();
                        // The raw id string from the query is passed to the proxy as the download
                        // result's URI.
                        downloadResult.URI = this.inIDString;
                        this.fileURL = imageServerProxy.GetFile(downloadResult);
                    }
                }
                return this.fileURL;
            }
        }
    }
}
