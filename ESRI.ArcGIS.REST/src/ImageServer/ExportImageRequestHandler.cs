/*
 * Handles the image service exportImage operation. ProcessQueryParameter keeps each raw query
 * value for echoing and parses it into a typed field. GetFormatter picks an HTML, JSON, image or
 * KMZ formatter and sets the cache mode to match. The ImageResult property then builds the
 * GeoImageDescription from the parsed fields, fills gaps from the service extent and the 400×400
 * defaults, and calls the image server proxy once. Servers at version 9.31 or later use
 * ExportScaledImage, whose returned extent and scale are copied back, and older servers use
 * ExportImage.
 */
using System.Collections.Generic;
using ESRI.ArcGIS.ADF.ArcGISServer;
using System.Net;
using System;
using System.Web;

namespace ESRI.ArcGIS.REST.ImageServer
{
  internal class ExportImageRequestHandler : ImageServerRequestHandler
  {
    /// <summary>
    /// The default image is 400 by 400 pixels, applied in the constructor and again when no size
    /// parameter arrives.
    /// </summary>
    private const int defaultHeight = 400;
    private const int defaultWidth = 400;
    #region Input Variables
    private List<string> imageFormats;
    private string inBboxStr;
    private string inBboxSRStr;
    private string inImageSRStr;
    private string inPixelTypeStr;
    private string inMosaicRuleStr;
    private string inRenderingRuleStr;
    private string inNoDataStr;
    private string inCompressionQualityStr;
    private string inSizeStr;
    private string inBandIDsStr;
    private string inImageFormatStr;
    private string inTimeStr;
    private string inInterpolationStr;
    #endregion Input Variables

    #region Request Variables
    private double scale;
    /// <summary>
    /// Default format; GetImageResult changes it to PNG for overview-type services.
    /// </summary>
    private esriImageFormat imageFormat = esriImageFormat.esriImageJPGPNG;
    private SpatialReference bboxSR;
    private SpatialReference imageSR;
    /// <summary>
    /// Left null when no bbox is sent; GetImageResult then uses the service Extent.
    /// </summary>
    internal ESRI.ArcGIS.ADF.ArcGISServer.EnvelopeN boundingBox;
    private int[] size;
    /// <summary>
    /// Seeded in the constructor from the service's pixel type, and replaced if a pixelType
    /// parameter is given.
    /// </summary>
    private rstPixelType? pixelType;
    private object noData;
    private rstResamplingTypes? interpolation;
    private int? compressionQuality;
    private int[] bandIds;
    private MosaicRule mosaicRule;
    private RenderingRule renderingRule;
    private TimeValue tv = null;
    private ESRI.ArcGIS.ADF.ArcGISServer.ImageResult imageResult;
    /// <summary>
    /// Created along with the handler and filled by GetImageResult; after a 9.31+ export, its
    /// Extent holds the extent returned by the server.
    /// </summary>
    private GeoImageDescription geoImageDesc = new GeoImageDescription();
    #endregion Request Variables
    #region Output Variable
    /// <summary>
    /// Reset on every GetFormatter call, so it reads NONE until GetFormatter has run and is DYNAMIC
    /// only for the "image" format.
    /// </summary>
    private ResponseCacheMode cacheMode = ResponseCacheMode.NONE;
    #endregion Output Variable
    #region Public Properties
    public ESRI.ArcGIS.ADF.ArcGISServer.ImageResult ImageResult
    {
      get
      {
        // Built on the first read and reused afterwards, so parameters must already be processed
        // by then.
        if (imageResult == null)
        {
          imageResult = GetImageResult();
        }
        return imageResult;
      }

    }

    /// <summary>
    /// Reads pixelType.Value, which throws InvalidOperationException if pixelType holds no value.
    /// </summary>
    public rstPixelType PixelType
    {
      get { return pixelType.Value; }
      set { pixelType = value; }
    }
    public string InMosaicRuleString
    {
      get { return inMosaicRuleStr; }
    }
    public string InRenderingRuleString
    {
      get { return inRenderingRuleStr; }
    }
    public double Scale
    {
      get { return scale; }
    }
    public SpatialReference ImageSR
    {
      get { return imageSR; }
      set { imageSR = value; }
    }
    public GeoImageDescription GeoImageDescription
    {
      get { return geoImageDesc; }
    }
    public esriImageFormat ImageFormat
    {
      get { return imageFormat; }
    }
    public MosaicRule MosaicRule
    {
      get { return mosaicRule; }
    }
    public string InBboxSRStr
    {
      get { return inBboxSRStr; }
    }
    public string InBboxStr
    {
      get { return inBboxStr; }
    }
    public string InSize
    {
      get { return inSizeStr; }
    }
    public string InImageSR
    {
      get { return inImageSRStr; }
    }
    public string InTime
    {
      get { return inTimeStr; }
    }
    public string InNoData
    {
      get { return inNoDataStr; }
    }
    public string InCompressionQuality
    {
      get { return inCompressionQualityStr; }
    }
    public string InBandIDs
    {
      get { return inBandIDsStr; }
    }
    public string InImageFormat
    {
      get { return inImageFormatStr; }
    }
    public List<string> SupportedImageFormats
    {
      get { return imageFormats; }
    }
    #endregion Public Properties


    public ExportImageRequestHandler(HttpContext context, string folder, string imageServiceName)
      : base(context, folder, imageServiceName)
    {
      geoImageDesc.Width = defaultWidth;
      geoImageDesc.Height = defaultHeight;
      pixelType = ImageServiceInfo.PixelType;
      imageFormats = new List<string>();
      // Format names exposed through SupportedImageFormats.
      imageFormats.AddRange(new string[] { "png", "png8", "png24", "jpg", "bmp", "gif", "tiff", "jpgpng" });
    }


    protected override ResponseFormatter GetFormatter()
    {
      cacheMode = ResponseCacheMode.NONE;
      switch (Format)
      {
        case "html":
          return new ExportImageHtmlFormatter(this);
        case "json":
          return new ExportImageJsonFormatter(this);
        case "pjson":
          return new ExportImageJsonFormatter(this);
        case "image":
          cacheMode = ResponseCacheMode.DYNAMIC;
          return new ExportImageImageFormatter(this);
        case "kmz":
          cacheMode = ResponseCacheMode.NONE;
          // Spaces and slashes in the service name become underscores, so "Folder/My Image" is
          // passed as "Folder_My_Image".
          return new ExportImageKmzFormatter(this, this.ServiceName.Replace(' ', '_').Replace('/', '_'));
      }
      return new ExportImageHtmlFormatter(this) { RestException = RequestHandlerUtils.GetInvalidFormatException() };

    }

    public override string HelpPage
    {
      get
      {
        return this.RestConfig.Help.ImageService.ExportImage;
      }
    }

    public override ResponseCacheMode ResponseCacheMode
    {
      get { return cacheMode; }
    }


    /// <summary>
    /// Names are matched case-insensitively, and each raw string is saved before parsing so it can
    /// be echoed even when parsing fails.
    /// </summary>
    protected override void ProcessQueryParameter(string name, string value)
    {
      if (String.Compare(name, "bbox", true) == 0)
      {
        inBboxStr = value;
        boundingBox = RequestHandlerUtils.GetBoundingBox("bbox", value, this);
        return;
      }
        
      if (String.Compare(name, "bboxSR", true) == 0)
      {
        inBboxSRStr = value;
        bboxSR = RequestHandlerUtils.GetSpatialReference("bboxSR", value, this, false);
        return;
      }
      if (String.Compare(name, "imageSR", true) == 0)
      {
        inImageSRStr = value;
        imageSR = RequestHandlerUtils.GetSpatialReference("imageSR", value, this, false);
        return;
      }
      if (String.Compare(name, "size", true) == 0)
      {
        inSizeStr = value;
        size = GetSize(value);
        return;
      }
      if (String.Compare(name, "time", true) == 0)
      {
        inTimeStr = value;
        tv = RequestHandlerUtils.GetTime("time", value, this);
        return;
      }

      if (String.Compare(name, "format", true) == 0)
      {
        inImageFormatStr = value;
        imageFormat = GetImageFormat(value);
        return;
      }
      if (String.Compare(name, "pixelType", true) == 0)
      {
        inPixelTypeStr = value;
        pixelType = GetPixelType(value);
        return;
      }
      if (String.Compare(name, "interpolation", true) == 0)
      {
        inInterpolationStr = value;
        interpolation = GetInterpolation(value);
        return;
      }
      if (String.Compare(name, "compressionQuality", true) == 0)
      {
        inCompressionQualityStr = value;
        compressionQuality = GetCompressionQuality(value);
        return;
      }
      if (String.Compare(name, "noData", true) == 0)
      {
        inNoDataStr = value;
        noData = GetNoData(value);
        return;
      }

      if (String.Compare(name, "bandIds", true) == 0)
      {
        inBandIDsStr = value;
        bandIds = GetIntegerIds(value);
        return;
      }
      if (String.Compare(name, "mosaicRule", true) == 0)
      {
        inMosaicRuleStr = value;
        mosaicRule = GetMosaicRuleFromJson(value);
        return;
      }
      if (String.Compare(name, "renderingRule", true) == 0)
      {
        inRenderingRuleStr = value;
        renderingRule = GetRenderingRuleFromJson(value);
        return;
      }
      base.ProcessQueryParameter(name, value);
    }

    private ESRI.ArcGIS.ADF.ArcGISServer.ImageResult GetImageResult()
    {
      // export
      boundingBox = (boundingBox == null) ? this.Extent : boundingBox;
      // The bounding box's spatial reference is always set, taking bboxSR when given and otherwise
      // the service extent's spatial reference.
      boundingBox.SpatialReference = bboxSR == null ? Extent.SpatialReference : bboxSR;
      geoImageDesc.Extent = boundingBox;
      if (size == null)
      {
        geoImageDesc.Width = defaultWidth;
        geoImageDesc.Height = defaultHeight;
      }
      else
      {
        // size[0] is used as the width and size[1] as the height.
        geoImageDesc.Width = size[0];
        geoImageDesc.Height = size[1];
      }
      // Without imageSR, the output uses the service extent's spatial reference.
      geoImageDesc.SpatialReference = imageSR == null ? this.Extent.SpatialReference : imageSR;

      if (pixelType != null)
      {
        // Each optional value also sets its matching Specified flag, because the proxy object uses
        // those flags to decide whether the value is sent.
        geoImageDesc.PixelType = pixelType.Value;
        geoImageDesc.PixelTypeSpecified = true;
      }

      geoImageDesc.NoData = noData;

      if (interpolation != null)
      {
        geoImageDesc.Interpolation = interpolation.Value;
        geoImageDesc.InterpolationSpecified = true;
      }
      if (compressionQuality != null)
      {
        geoImageDesc.CompressionQualitySpecified = true;
        geoImageDesc.CompressionQuality = compressionQuality.Value;
      }
      geoImageDesc.BandIDs = bandIds;

      // An empty MosaicRule is created when none was given, so that the time value (possibly null)
      // can still be attached.
      if (mosaicRule == null)
      {
        mosaicRule = new MosaicRule();        
      }
      mosaicRule.TimeValue = tv;
      geoImageDesc.MosaicRule = mosaicRule;
      geoImageDesc.RenderingRule = renderingRule;

      ImageType it = new ImageType();
      // The "image" format asks for the image bytes in the response, and every other format asks
      // for a URL.
      it.ImageReturnType = (Format == "image") ? esriImageReturnType.esriImageReturnMimeData : esriImageReturnType.esriImageReturnURL;
      // Only the default JPGPNG is replaced on overview services; the field itself changes, so
      // ImageFormat reports PNG afterwards.
      if (ImageServiceInfo.ServiceSourceType == esriImageServiceSourceType.esriImageServiceSourceTypeOverview && imageFormat == esriImageFormat.esriImageJPGPNG)
      {
        imageFormat = esriImageFormat.esriImagePNG;
      }
      it.ImageFormat = imageFormat;
      using (ESRI.ArcGIS.ADF.ArcGISServer.ImageServerProxy proxy = GetProxy())
      {
        MapImage res = null;
        if (Version >= 9.31)
        {
          try
          {
            res = proxy.ExportScaledImage(geoImageDesc, it);
          }
          catch (Exception ex)
          {
            // Any proxy failure becomes an HTTP 500 RestException carrying the original message.
            throw new RestException(ex.Message
              , null, HttpStatusCode.InternalServerError);
          }
          // The server's extent and scale are written back, so formatters that read
          // GeoImageDescription.Extent or Scale after ImageResult see the exported values.
          geoImageDesc.Extent = res.Extent;
          scale = res.MapScale;
          return new ESRI.ArcGIS.ADF.ArcGISServer.ImageResult()
          {
            ImageData = res.ImageData,
            ImageURL = res.ImageURL,
            ImageHeight = res.ImageHeight,
            ImageWidth = res.ImageWidth,
            ImageDPI = res.ImageDPI,
            ImageType = res.ImageType
          };
        }
        else
        {
          // On this path, Scale stays 0 and the extent stays as requested.
          return proxy.ExportImage(geoImageDesc, it);
        }
      }        
    }
  }
}
