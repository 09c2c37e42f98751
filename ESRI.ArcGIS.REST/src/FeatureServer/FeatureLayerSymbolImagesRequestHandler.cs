/*
 * Serves one named symbol image of a feature layer. The constructor looks the bytes up through
 * FeatureServiceInfo, and when nothing is found it records an invalid-URL error. That error makes
 * CanExecute return false and leaves ImageData null. Writing the response goes to
 * FeatureLayerSymbolImageFormatter, which gets this handler and so reaches ImageName and
 * ImageData.
 */
using System;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;
using System.Web;

namespace ESRI.ArcGIS.REST.FeatureServer
{
  /// <summary>
  /// Represents a request to get symbol images for a feature layer.
  /// </summary>
  internal class FeatureLayerSymbolImagesRequestHandler : FeatureLayerRequestHandler
  {
    //private variables
    private string imageName;
    private byte[] imageData;

    internal FeatureLayerSymbolImagesRequestHandler(HttpContext context, string folder,
      string mapServiceName, int layerID, string imageName)
      : base(context, folder, mapServiceName, layerID)
    {
      this.imageName = imageName;

      // The lookup runs once, in the constructor, so the properties below only return the stored
      // bytes.
      this.imageData = FeatureServiceInfo.GetSymbolImageData(imageName);

      if (this.imageData == null)
      {
        Errors.Add(GetString("Rest_InvalidURL"));
      }
    }

    public string ImageName
    {
      get
      {
        return imageName;
      }
    }

    public byte[] ImageData
    {
      get
      {
        return this.imageData;
      }
    }

    protected override ResponseFormatter GetFormatter()
    {
      return new FeatureLayerSymbolImageFormatter(this);
    }

    public override string HelpPage
    {
      get { return RestConfig.Help.FeatureService.FeatureLayer; }
    }

    /// <summary>
    /// This is false as soon as any error exists, for example the missing-image error added in the
    /// constructor.
    /// </summary>
    public override bool CanExecute()
    {
      return Errors.Count <= 0;
    }
  }
}
