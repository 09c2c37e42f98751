/*
 * Handles an image service's download-rasters operation. The constructor turns away any service
 * whose capabilities string lacks "Download" with a 400. ProcessQueryParameter keeps each raw
 * parameter string for echoing. It parses rasterIds and geometryType at once, but it only stores
 * the clip geometry text. That text is parsed later, in GetGeometry, when DownloadResults is first
 * read, so it can use the geometry type parsed earlier. Only then is the proxy's Download called.
 * Errors added at any step stop the download.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;
using System.Web;
using System.Web.UI;
using System.Web.Script.Serialization;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.ImageServer
{
    using Geometry = ESRI.ArcGIS.ADF.ArcGISServer.Geometry;
  internal class DownloadImageRequestHandler : ImageServerRequestHandler
  {
    //internal variables
    internal string inRasterIDsString;
    internal string inClipGeometryString;
    internal string inGeometryTypeString;
    internal string inRasterFormatString;
    /// <summary>
    /// This stays null unless a rasterIds parameter parses. Without it, DownloadResults never calls
    /// Download.
    /// </summary>
    internal FIDSet rasterFIDSet = null;
    internal Geometry clipGeometry;
    internal esriGeometryType geometryType;
    /// <summary>
    /// It starts as true, so a geometry sent without a geometryType is parsed as a bounding-box
    /// string.
    /// </summary>
    private bool isEnvelope = true;

    //private variables
    private ImageServerDownloadResult[] downloadResults = null;

    public DownloadImageRequestHandler(HttpContext context, string folder, string imageServiceName)
      : base(context, folder, imageServiceName)
    {
      string capabilities = ImageServiceRestInfo.Capabilities;
      // A case-sensitive substring test. A null or empty capabilities string is also rejected.
      if (String.IsNullOrEmpty(capabilities) || !capabilities.Contains("Download"))
      {
        throw new RestException("Download Rasters operation not supported for this service.", new Exception(), HttpStatusCode.BadRequest);
      }
    }

    protected override ResponseFormatter GetFormatter()
    {
      switch (Format)
      {
        case "html":
          return new DownloadImageHtmlFormatter(this);
        case "json":
          return new DownloadImageJsonFormatter(this);
      }
      // Any format other than "html" or "json" falls back to the HTML formatter, which carries an
      // invalid-format exception.
      return new DownloadImageHtmlFormatter(this) { RestException = RequestHandlerUtils.GetInvalidFormatException() };
    }

    public override string HelpPage
    {
      get { return RestConfig.Help.ImageService.DownloadImage; }
    }

    public override ResponseCacheMode ResponseCacheMode
    {
      get { return ResponseCacheMode.NONE; }
    }

    protected override void ProcessQueryParameter(string name, string value)
    {
      if (String.Compare(name, "rasterIds", true) == 0)
      {
        inRasterIDsString = value;
        rasterFIDSet = RequestHandlerUtils.GetFIDSet("rasterIds", value, this, false);
        // If the count is over the limit (for example 21 IDs against a maximum of 20), an error is
        // recorded. The FID set is still kept, but the error blocks DownloadResults.
        if (rasterFIDSet != null && rasterFIDSet.FIDArray.Length > ImageServiceInfo.MaxDownloadImageCount)
        {
          Errors.Add("Error downloading rasters.");
          return;
        }
      }
      else if (String.Compare(name, "geometryType", true) == 0)
      {
        inGeometryTypeString = value;
        // GetGeometryType also sets isEnvelope through its out parameter, and GetGeometry relies
        // on that.
        geometryType = RequestHandlerUtils.GetGeometryType("geometryType", value, this, out isEnvelope);
      }
      else if (String.Compare(name, "geometry", true) == 0)
      {
        inClipGeometryString = value;
      }
      else if (String.Compare(name, "format", true) == 0)
      {
        inRasterFormatString = value;
      }
      else
      {
        base.ProcessQueryParameter(name, value);
      }
    }

    private void GetGeometry()
    {
      if (string.IsNullOrEmpty(inClipGeometryString))
      {
        clipGeometry = null;
        return;
      }

      // For types other than envelope or polygon, clipGeometry is left as it is and no error is
      // added.
      if (!isEnvelope && geometryType != esriGeometryType.esriGeometryPolygon)
      {
        return;
      }

      // The clip geometry is read in the service extent's spatial reference, or with none when the
      // extent is null.
      EnvelopeN extent = (EnvelopeN)ImageServiceInfo.Extent;
      SpatialReference spatialReference = extent == null ? null : extent.SpatialReference;

      try
      {
        if (isEnvelope)
        {
          // Envelopes arrive as a bbox-style string and go through RestUtils.GetBBox after
          // trimming.
          clipGeometry = RestUtils.GetBBox(inClipGeometryString.Trim(), spatialReference);
          return;
        }

        JavaScriptSerializer json = new JavaScriptSerializer();
        // Polygons arrive as JSON. If the JSON is not an object, `as` yields null, and that null
        // is passed on to GetGeometry.
        Dictionary<string, object> dict = json.DeserializeObject(inClipGeometryString) as Dictionary<string, object>;
        clipGeometry = RestUtils.GetGeometry(dict, geometryType, spatialReference);
      }
      catch
      {
        // Any parse failure in either branch becomes an invalid-value error for "geometry".
        Errors.Add(String.Format(GetString("Rest_InvalidParameterValue2"), "geometry"));
      }
    }

    internal ImageServerDownloadResult[] DownloadResults
    {
      get
      {
        // Computed once per request; a null result (no raster IDs, or errors) is recomputed on each read.
        if (downloadResults == null)
        {
          GetGeometry();
          // Errors from parameter parsing or from GetGeometry make this return null before any
          // proxy is opened.
          if (Errors.Count > 0)
            return null;

          using (ImageServerProxy proxy = GetProxy())
          {
            // Without rasterIds the proxy is still opened, but downloadResults stays null.
            if (rasterFIDSet != null)
            {
              downloadResults = proxy.Download(rasterFIDSet, clipGeometry, inRasterFormatString);
            }
          }
        }

        return downloadResults;
      }
    }
  }
}
