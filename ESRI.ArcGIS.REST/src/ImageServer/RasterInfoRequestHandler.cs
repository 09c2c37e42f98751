/*
 * Handles getRasterInfo for one raster of an image service. It extends the catalog item handler,
 * so its constructor inherits the check that rejects services without the Catalog capability.
 * GetFormatter picks an HTML or JSON formatter. The RasterInfo property fetches the raster's
 * information through the image server proxy on first read and caches it in rasterInfo for the
 * formatters.
 */
using System;
using System.Web;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.REST.Logging;

namespace ESRI.ArcGIS.REST.ImageServer
{
    #region Request Handler
    /// <summary>
    /// This class is used to handle requests to the getRasterInfo operations
    /// </summary>
    internal class RasterInfoRequestHandler : RasterCatalogItemRequestHandler
    {
        internal RasterInfo rasterInfo;

        public RasterInfoRequestHandler(HttpContext context, string folder, string imageServiceName, int rasterID)
            : base(context, folder, imageServiceName, rasterID)
        {
            this.rasterID = rasterID;
        }

        protected override ResponseFormatter GetFormatter()
        {
            switch (this.Format)
            {
                case "html":
                    return new RasterInfoHtmlFormatter(this);
                case "json":
                    return new RasterInfoJsonFormatter(this);
            }
            // Unknown formats still get the HTML formatter, carrying the exception from
            // RequestHandlerUtils.GetInvalidFormatException.
            var formatter = new RasterInfoHtmlFormatter(this);
            formatter.RestException = RequestHandlerUtils.GetInvalidFormatException();
            return formatter;
        }

        public override string HelpPage
        {
            get
            {
                return RestConfig.Help.ImageService.RasterInfo;
            }
        }

        public override ResponseCacheMode ResponseCacheMode
        {
            get
            {
                return ResponseCacheMode.DYNAMIC;
            }
        }

        /// <summary>
        /// This function wraps around GetRasterInfo to get the raster information for the specified raster
        /// </summary>
        internal RasterInfo RasterInfo
        {
            get
            {
                try
                {
                    // Only a null field triggers a fetch, so after a failure the next read tries
                    // the server again.
                    if (this.rasterInfo == null)
                    {
                        using (ImageServerProxy proxy = GetProxy())
                        {
                            this.rasterInfo = proxy.GetRasterInfo(this.rasterID);
                        }
                    }
                }
                catch (MatchingETagException exc)
                {
                    throw exc;
                }
                catch (Exception e)
                {
                    // Other failures log the stack trace, add a fixed message to Errors and fall
                    // through to return null.
                    Logger.Append(e.StackTrace, LogPriority.ERROR);
                    Errors.Add("Unable to get raster information");
                }
                return this.rasterInfo;
            }
        }
    }
    #endregion
}
