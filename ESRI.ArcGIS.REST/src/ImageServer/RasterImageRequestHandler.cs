/*
 * Handles an image-service request for one raster, identified by its ID. ProcessQueryParameter
 * keeps each recognized parameter both as its raw string and as a parsed value, and GetFormatter
 * picks an HTML, JSON or image formatter. The ImageResult property lazily builds a
 * GeoImageDescription from the parsed values and calls ExportScaledImage. A lock-raster mosaic
 * rule limits the export to this raster. A missing bbox, spatial reference or size falls back to
 * the raster's extent, that extent's spatial reference, or 400 by 400 pixels. Only the image
 * format turns on dynamic response caching.
 */
using System;
using System.Web;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.ImageServer
{
    internal class RasterImageRequestHandler : RasterCatalogItemRequestHandler
    {
        /// <summary>
        /// Chosen by GetFormatter and exposed through the ResponseCacheMode property.
        /// </summary>
        private ResponseCacheMode cacheMode = ResponseCacheMode.NONE;
        private const int defaultHeight = 400;
        private const int defaultWidth = 400;
        /// <summary>
        /// The raw query strings as received, kept alongside the parsed fields below.
        /// </summary>
        internal string inBBoxString;
        internal string inSizeString;
        internal string inImageSRString;
        internal string inBBoxSRString;
        internal string inFormatString;
        internal string inPixelTypeString = "U8"; //default
        internal string inNoDataString;
        internal string inInterpolationString;
        internal string inCompressionQualityString;
        internal string inBandIdsString;
        /// <summary>
        /// The parsed counterparts. They stay null or unset when a parameter is absent, and
        /// GetRasterImage then uses defaults; imageFormat starts as PNG.
        /// </summary>
        internal EnvelopeN boundingBox;
        internal GeoImageDescription geoImageDesc;
        internal ESRI.ArcGIS.ADF.ArcGISServer.SpatialReference boundingBoxSR;
        internal ESRI.ArcGIS.ADF.ArcGISServer.SpatialReference imageSR;
        internal int[] size;
        internal esriImageFormat imageFormat;
        internal rstPixelType? pixelType;
        internal object noData;
        internal rstResamplingTypes? interpolation;
        internal int? compressionQuality;
        internal int[] bandIds;
        /// <summary>
        /// Holds the result of GetRasterImage after the first successful read of ImageResult.
        /// </summary>
        internal ImageResult imageResult;

        public RasterImageRequestHandler(HttpContext context, string folder, string imageServiceName, int rasterID)
            : base(context, folder, imageServiceName, rasterID)
        {
            imageFormat = esriImageFormat.esriImagePNG;
            geoImageDesc = new GeoImageDescription();
        }

        #region properties

        internal QueryFilter ImageQueryFilter
        {
            get
            {
                return null;
            }
        }

        #endregion

        #region methods

        /// <summary>
        /// cacheMode is reset on every call and set to DYNAMIC only for the image format. An
        /// unrecognized format still returns the HTML formatter, but with the invalid-format
        /// exception set on it.
        /// </summary>
        protected override ResponseFormatter GetFormatter()
        {
            cacheMode = ResponseCacheMode.NONE;
            switch (Format)
            {
                case "html":
                    return new RasterImageHtmlFormatter(this);
                case "json":
                    return new RasterImageJsonFormatter(this);
                case "image":
                    cacheMode = ResponseCacheMode.DYNAMIC;
                    return new RasterImageImageFormatter(this);
                default:
                    return new RasterImageHtmlFormatter(this) { RestException = RequestHandlerUtils.GetInvalidFormatException() };
            }
        }

        public override string HelpPage
        {
            get { return RestConfig.Help.ImageService.RasterImage; }
        }

        /// <summary>
        /// Returns the mode chosen by the most recent GetFormatter call, and NONE before that call.
        /// </summary>
        public override ResponseCacheMode ResponseCacheMode
        {
            get
            {
                return this.cacheMode;
            }
        }

        #region initiation

        /// <summary>
        /// Parameter names are matched ignoring case. Each recognized name stores the raw string
        /// and its parsed value, then returns; any other name is passed on to the base class.
        /// </summary>
        protected override void ProcessQueryParameter(string name, string value)
        {
            if (string.Compare(name, "bbox", true) == 0)
            {
                inBBoxString = value;
                boundingBox = RequestHandlerUtils.GetBoundingBox("bbox", value, this);
                return;
            }
            else if (string.Compare(name, "bboxSR", true) == 0)
            {
                inBBoxSRString = value;
                boundingBoxSR = RequestHandlerUtils.GetSpatialReference("bboxSR", value, this, false);
                return;
            }
            else if (string.Compare(name, "imageSR", true) == 0)
            {
                //value is either the name or the wkid of imageSR
                inImageSRString = value;
                imageSR = RequestHandlerUtils.GetSpatialReference("imageSR", value, this, false);
                return;
            }
            else if (string.Compare(name, "size", true) == 0)
            {
                // "width,height"
                inSizeString = value;
                size = GetSize(value);
                return;
            }
            else if (string.Compare(name, "format", true) == 0)
            {
                inFormatString = value;
                imageFormat = GetImageFormat(value);
                return;
            }
            else if (string.Compare(name, "pixelType", true) == 0)
            {
                inPixelTypeString = value;
                pixelType = GetPixelType(value);
                return;
            }
            else if (string.Compare(name, "interpolation", true) == 0)
            {
                inInterpolationString = value;
                interpolation = GetInterpolation(value);
                return;
            }
            else if (string.Compare(name, "compressionQuality", true) == 0)
            {
                inCompressionQualityString = value;
                compressionQuality = GetCompressionQuality(value);
                return;
            }
            else if (string.Compare(name, "noData", true) == 0)
            {
                inNoDataString = value;
                noData = GetNoData(value);
                return;
            }
            else if (string.Compare(name, "bandIds", true) == 0)
            {
                inBandIdsString = value;
                bandIds = GetIntegerIds(value);
                return;
            }
            base.ProcessQueryParameter(name, value);
        }

        #endregion

        private ImageResult GetRasterImage()
        {
            ImageResult ret = null;

            // A missing bbox falls back to RasterExtent, and a missing bboxSR falls back to the
            // raster extent's spatial reference.
            boundingBox = boundingBox ?? RasterExtent;
            boundingBox.SpatialReference = boundingBoxSR ?? RasterExtent.SpatialReference;

            geoImageDesc.Extent = (ADF.ArcGISServer.Envelope)boundingBox;
            // size holds the width and then the height. For example, size=800,600 gives Width 800
            // and Height 600; with no size given, the output is 400 by 400.
            if (size == null)
            {
                geoImageDesc.Width = defaultWidth;
                geoImageDesc.Height = defaultHeight;
            }
            else
            {
                geoImageDesc.Width = size[0];
                geoImageDesc.Height = size[1];
            }
            geoImageDesc.SpatialReference = imageSR ?? RasterExtent.SpatialReference;
            // Optional settings are copied only when they were supplied, so the description keeps
            // its own values otherwise. noData and bandIds are assigned even when they are null.
            if (pixelType.HasValue) { geoImageDesc.PixelType = pixelType.Value; }
            geoImageDesc.NoData = noData;
            if (interpolation.HasValue) { geoImageDesc.Interpolation = interpolation.Value; }
            if (compressionQuality.HasValue) { geoImageDesc.CompressionQuality = compressionQuality.Value; }
            geoImageDesc.BandIDs = bandIds;

            // The lock-raster mosaic method together with LockRasterID confines the export to this
            // handler's single raster.
            ADF.ArcGISServer.MosaicRule mr = new ESRI.ArcGIS.ADF.ArcGISServer.MosaicRule();
            mr.MosaicMethod = ESRI.ArcGIS.ADF.ArcGISServer.esriMosaicMethod.esriMosaicLockRaster;
            mr.LockRasterID = rasterID.ToString();
            geoImageDesc.MosaicRule = mr;

            ImageType imageType = new ImageType();
            // The image format asks for the image bytes inline (MIME data); every other format
            // asks for a URL to the exported image.
            imageType.ImageReturnType = (Format == "image") ? esriImageReturnType.esriImageReturnMimeData : esriImageReturnType.esriImageReturnURL;
            imageType.ImageFormat = imageFormat;

            using (ImageServerProxy imageServerProxy = GetProxy())
            {
                try
                {
                    MapImage mapImage = imageServerProxy.ExportScaledImage(geoImageDesc, imageType);
                    // The extent returned by the server replaces the requested one, so later
                    // readers of geoImageDesc see the extent that was actually produced.
                    geoImageDesc.Extent = mapImage.Extent;
                    return new ImageResult() { ImageData = mapImage.ImageData, ImageURL = mapImage.ImageURL, ImageHeight = mapImage.ImageHeight, ImageWidth = mapImage.ImageWidth, ImageDPI = mapImage.ImageDPI };
                }
                catch (MatchingETagException ex)
                {
                    // An ETag match is passed on to the caller instead of being logged as a
                    // failure.
                    throw ex;
                }
                catch (Exception ex)
                {
                    // Any other failure is logged and recorded in Errors, and the method then
                    // returns null.
                    Logger.Append(ex.StackTrace, LogPriority.ERROR);
                    Errors.Add("Unable to get raster image");
                }
            }
            return ret;
        }

        /// <summary>
        /// Performs the export on first read. A failed export returns null, which is not kept, so a
        /// later read tries the export again.
        /// </summary>
        public ImageResult ImageResult 
        {
            get 
            {
                if (imageResult == null)
                {
                    imageResult = GetRasterImage();
                }
                return imageResult;
            }
        }
        #endregion
    }
}
