/*
 * Serves the thumbnail of a single raster catalog item identified by rasterID. GetFormatter picks
 * an HTML or JSON formatter, and that formatter reads Thumbnail. Thumbnail asks the image server
 * proxy for the item's thumbnail and caches it. Failures are logged with a stack trace and
 * reported through a fixed error message, while MatchingETagException escapes. RasterThumbNail
 * only pairs a record with its fields.
 */
using System;
using System.Linq;
using System.Web;
using ESRI.ArcGIS.ADF.ArcGISServer;


namespace ESRI.ArcGIS.REST.ImageServer
{
  class RasterThumbnailRequestHandler : RasterCatalogItemRequestHandler
  {
    internal ESRI.ArcGIS.ADF.ArcGISServer.ImageResult thumbnail;
    public RasterThumbnailRequestHandler(HttpContext context, string folder, string imageServiceName,int rasterID) :base(context,folder,imageServiceName,rasterID)
    {
      // rasterID is an inherited field, assigned here again after the base constructor runs.
      this.rasterID = rasterID;
    }
    protected override ResponseFormatter GetFormatter()
    {
      switch (Format)
      {
        case "html":
          return new RasterThumbnailHtmlFormatter(this);
        case "json":
          return new RasterThumbnailJsonFormatter(this);
      }
      // Any format other than "html" or "json" gets an HTML formatter carrying the invalid-format
      // exception.
      return new RasterThumbnailHtmlFormatter(this) { RestException = RequestHandlerUtils.GetInvalidFormatException() };
    }
    #region Public Properties
    public override string HelpPage
    {
      get
      {
        return this.RestConfig.Help.ImageService.RasterThumbnail;
      }
    }
    public override ResponseCacheMode ResponseCacheMode
    {
      get { return ResponseCacheMode.DYNAMIC; }
    }

    #endregion Public Properties

  #region Request Processing Variables
    internal ESRI.ArcGIS.ADF.ArcGISServer.ImageResult Thumbnail
    {
      get
      {
        try 
        {
          // The thumbnail is cached only after a successful call; after a failure it stays null,
          // so each later read retries and adds another error.
          if (thumbnail == null)
          {
            using (ESRI.ArcGIS.ADF.ArcGISServer.ImageServerProxy proxy = GetProxy())
            {
              thumbnail = proxy.GetThumbnail(rasterID);
            }
          }
        }
        catch (MatchingETagException ex)
        {
            throw ex;
        }
        catch (Exception e)
        {
          // The full stack trace goes only to the log, and the client sees a fixed message.
          this.Logger.Append(e.StackTrace, LogPriority.ERROR);
          this.Errors.Add("Unable to get raster thumbnail");
        }
        return thumbnail;
      }
    }
  #endregion Request Processing Variables
  }
  /// <summary>
  /// Holds a record together with its fields and has no behavior of its own.
  /// </summary>
  class RasterThumbNail
  {
    internal ESRI.ArcGIS.ADF.ArcGISServer.Record record;
    internal ESRI.ArcGIS.ADF.ArcGISServer.Fields fields;
    internal RasterThumbNail(ESRI.ArcGIS.ADF.ArcGISServer.Record record, ESRI.ArcGIS.ADF.ArcGISServer.Fields fields)
    {
      this.fields = fields;
      this.record = record;
    }
  }
}
