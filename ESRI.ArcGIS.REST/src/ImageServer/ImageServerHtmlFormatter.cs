/*
 * Renders the root HTML page of an image service from the ImageServerRequestHandler. WriteBody
 * writes, in this order, the view-in links, a footprint KMZ link, the service's descriptive and
 * statistical properties, the supported interface links and the operation list. Link URLs join
 * handler.ServicesPath or handler.SoapUrl with the encoded RawRestUri. Which links and operations
 * appear depends on the handler's extensions, KML permission, security setting, configured script
 * API URLs, TIFF pixel type flag and capabilities string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using System.Web.UI;

using ESRI.ArcGIS.ADF.ArcGISServer;
using System.Web;
using ESRI.ArcGIS.REST.Common;


namespace ESRI.ArcGIS.REST.ImageServer
{
  /// <summary>
  /// Handles HTML responses for ImageServer REST resources.
  /// </summary>
  internal class ImageServerHtmlFormatter : HtmlFormatter
  {
    /// <summary>
    /// Kept with its concrete type for the image-service members such as ImageServiceInfo and
    /// ImageServiceRestInfo.
    /// </summary>
    private ImageServerRequestHandler handler;

    public ImageServerHtmlFormatter(ImageServerRequestHandler handler)
      : base(handler)
    {
      this.handler = handler;
    }

    protected override string Header
    {
      get
      {
        // {0} is the service name and {1} the literal service type ImageServer.
        return string.Format(GetString("Rest_ParenDescription"), handler.ServiceName, "ImageServer");
      }
    }

    /// <summary>
    /// Output order follows the calls below; enum properties print their member names, and the
    /// standard deviation row reads handler.StandardVariationValues.
    /// </summary>
    protected override void WriteBody()
    {
      // Write View In options
      WriteViewInOptions();

      // Write View footprint in Google Earth option
      WriteViewFootprintOption();

      // ServiceDescription
      WritePropertyLoc("Rest_ServiceDescription", handler.ServiceDescription);
      
      // Name
      WritePropertyLoc("Rest_Name", handler.Name);
      
      // Description
      WritePropertyLoc("Rest_Description", handler.Description);
      
      // Extent property
      WriteExtentPropertyLoc("Rest_Extent", handler.Extent);

      // TimeInfo property
      WriteTimeInfoPropertyLoc("Rest_TimeInfo", handler.ImageServiceInfo.TimeExtent);

      // PixelSizeX
      WritePropertyLoc("Rest_PixelSizeX", handler.PixelSizeX.ToString());

      // PixelSizeY
      WritePropertyLoc("Rest_PixelSizeY", handler.PixelSizeY.ToString());

      // BandCount
      WritePropertyLoc("Rest_BandCount", handler.BandCount.ToString());

      // PixelType
      WritePropertyLoc("Rest_PixelType", System.Enum.GetName(typeof(rstPixelType), handler.PixelType));

      // MinPixelSize
      WritePropertyLoc("Rest_MinPixelSize", handler.MinPixelSize.ToString());

      // MaxPixelSize
      WritePropertyLoc("Rest_MaxPixelSize", handler.MaxPixelSize.ToString());

      // CopyrightText
      WritePropertyLoc("Rest_CopyrightText", handler.CopyrightText);

      // ServiceDataType
      WritePropertyLoc("Rest_ServiceDataType", System.Enum.GetName(typeof(esriImageServiceDataType), handler.ServiceDataType));

      // MinValues
      WriteArrayPropertyLoc("Rest_MinValues", handler.MinValues);

      // MaxValues
      WriteArrayPropertyLoc("Rest_MaxValues", handler.MaxValues);

      // MeanValues
      WriteArrayPropertyLoc("Rest_MeanValues", handler.MeanValues);

      // StandardDeviationValues
      WriteArrayPropertyLoc("Rest_StandardDeviationValues", handler.StandardVariationValues);
      
      // ObjectIDField
      WritePropertyLoc("Rest_ObjectIDField", handler.ImageServiceRestInfo.ObjectIDFieldName);

      // Fields
      WriteFieldsPropertyLoc("Rest_Fields", handler.ImageServiceRestInfo.Fields);

      // Write the supported interfaces.
      WriteSupportedInterfaces();

      // Write the operations available.
      WriteOperations();
    }

    protected override void WriteBreadcrumbs()
    {
      BreadcrumbWriter.WriteImageServerBreadcrumbs(handler);
    }

    private void WriteSupportedInterfaces()
    {
      string wmsUrl = null;
      string wfsUrl = null;
      string wcsUrl = null;

      // Only the three named extensions produce links; any other extension name is ignored.
      foreach (string ext in handler.Extensions)
      {
        if (ext == "WMSServer")
        {
          // GetCapabilities URLs are rooted at the SOAP URL, e.g.
          // SoapUrl/rawUri/WMSServer?request=GetCapabilities&service=WMS.
          wmsUrl = string.Format("{0}/{1}/{2}?request=GetCapabilities&service=WMS", handler.SoapUrl, handler.RawRestUriEncoded, ext);
        }
        else if (ext == "WFSServer")
        {
          wfsUrl = string.Format("{0}/{1}/{2}?request=GetCapabilities&service=WFS", handler.SoapUrl, handler.RawRestUriEncoded, ext);
        }
        else if (ext == "WCSServer")
        {
          wcsUrl = string.Format("{0}/{1}/{2}?request=GetCapabilities&service=WCS", handler.SoapUrl, handler.RawRestUriEncoded, ext);
        }
      }

      // Write supported interfaces header
      WriteLine(String.Format("<b>{0} </b>", GetString("Rest_SupportedInterfacesLabel")));

      // REST Interface
      WriteLine(String.Format("&nbsp;&nbsp;" +
        "<a target=\"_blank\" href=\"{0}/{1}?f=json&pretty=true\">{2}</a>",
        handler.ServicesPath, handler.RawRestUriEncoded, GetString("Rest_REST")));

      // SOAP Endpoint
      WriteLine(String.Format("&nbsp;&nbsp;" +
        "<a target=\"_blank\" href=\"{0}/{1}?wsdl\">{2}</a>",
        handler.SoapUrl, handler.RawRestUriEncoded, GetString("Rest_SOAP")));

      // Each extension link is written only when its extension was found above.
      if (wmsUrl != null)
      {
        // WMS Endpoint
        WriteLine(String.Format("&nbsp;&nbsp;" +
          "<a target=\"_blank\" href=\"{0}\">{1}</a>",
          wmsUrl, GetString("Rest_WMS")));
      }

      if (wfsUrl != null)
      {
        // WFS Endpoint
        WriteLine(String.Format("&nbsp;&nbsp;" +
          "<a target=\"_blank\" href=\"{0}\">{1}</a>",
          wfsUrl, GetString("Rest_WFS")));
      }

      if (wcsUrl != null)
      {
        // WCS Endpoint
        WriteLine(String.Format("&nbsp;&nbsp;" +
          "<a target=\"_blank\" href=\"{0}\">{1}</a>",
          wcsUrl, GetString("Rest_WCS")));
      }

      WriteBreakingLine("<br/>");
    }

    private void WriteViewInOptions()
    {
      // Write View in header
      WriteLine(String.Format("<b>{0} </b>", GetString("Rest_ViewInLabel")));

      // ArcMap link
      string location = null;
      // Pass the target version to generate a 9.3 lyr.
      location = string.Format("{0}/{1}?f={2}", handler.ServicesPath, handler.RawRestUriEncoded, "lyr") + "&v=9.3";

      // This layer-file link asks for f=lyr with v=9.3 appended as the target version.
      WriteLine(String.Format("&nbsp;&nbsp;" +
        "<a href=\"{0}\">{1}</a>",
        location, GetString("Rest_ArcMap")));

      // Google Earth link
      if (handler.ImageServiceRestInfo.AllowKml)
      {
        // The KMZ image link is shown only when the service allows KML.
        location = string.Format("{0}/{1}/kml/{2}",
          handler.ServicesPath, handler.RawRestUriEncoded, "image.kmz");
        WriteLine(String.Format("&nbsp;&nbsp;" +
          "<a href=\"{0}\">{1}</a>",
          location, GetString("Rest_GoogleEarth")));
      }

      // ArcGIS JS API Link              
      if (!string.IsNullOrEmpty(handler.RestConfig.JsApi.ArcGIS))
      {
        // Check to see if the JsApi is 1.2 or higher, if it is, we'll display the link        
        string[] args = handler.RestConfig.JsApi.ArcGIS.Split(new char[] { '=', '/' });
        // The version is the last piece after splitting the configured URL on '=' and '/', so
        // .../arcgis/?v=1.4 yields 1.4. A tail that does not parse, or a version below 1.2, hides
        // the link.
        double jsApiVer;
        // Don't show the JsApi link when the pixel type requires TIFF
        if (double.TryParse(args[args.Length - 1], out jsApiVer) && jsApiVer >= 1.2 && handler.PixelTypeTiff == false)
        {
          location = string.Format("{0}/{1}?f={2}", handler.ServicesPath, handler.RawRestUriEncoded, "jsapi");
          WriteLine(String.Format("&nbsp;&nbsp;" +
              "<a href=\"{0}\" target=\"_blank\">{1}</a>",
              location, GetString("Rest_ArcGIS_JSAPI")));
        }
      }

      // Online Map (ArcGIS.com) link
      if (handler.RestAppConfig.SecurityEnabled == false || handler.ImageServiceRestInfo.AllowKml)
      {
        // The online map link needs either security turned off or KML allowed, and it also needs a
        // configured viewer URL.
        if (!string.IsNullOrEmpty(handler.RestConfig.JsApi.ArcGISDotCOM))
        {
          // Built from ServicesApplicationPath and the unencoded RawRestUri, then URL-encoded as a
          // whole into a single url query value.
          string url = string.Format("{0}/{1}", handler.ServicesApplicationPath, handler.RawRestUri);

          // Encode the service URL for the query string
          url = HttpUtility.UrlEncode(url);
          location = string.Format("{0}?url={1}&source={2}", handler.RestConfig.JsApi.ArcGISDotCOM,
            url, HttpUtility.UrlEncode("sd"));
          WriteLine(String.Format("&nbsp;&nbsp;" +
            "<a href=\"{0}\" target=\"_blank\">{1}</a>",
            location, GetString("Rest_ArcGISDotCOM")));
        }
      }


      WriteBreakingLine("<br/>");
    }

    private void WriteViewFootprintOption()
    {
      // Write View footprint in Google Earth
      WriteLine(String.Format("<b>{0} </b>", GetString("Rest_ViewFootprintInLabel")));
      // The footprint link is written unconditionally and asks the service itself for f=kmz.
      string location = string.Format("{0}/{1}?f={2}",
          handler.ServicesPath, handler.RawRestUriEncoded, "kmz");
      WriteLine(String.Format("&nbsp;&nbsp;" +
        "<a href=\"{0}\">{1}</a>",
        location, GetString("Rest_GoogleEarth")));

      WriteBreakingLine("<br/>");
    }

    private void WriteOperations()
    {
      List<Pair> ops = new List<Pair>();
      string capabilities = handler.ImageServiceRestInfo.Capabilities;

      EnvelopeN extent = (EnvelopeN)handler.ImageServiceInfo.Extent;

      // Invariant culture keeps decimal points in the bbox whatever the server locale; for
      // example, an extent of 0, 0, 100.5, 50 gives exportImage?bbox=0,0,100.5,50.
      string exportOpId = string.Format(CultureInfo.InvariantCulture, "{0}?bbox={1},{2},{3},{4}",
        "exportImage", extent.XMin, extent.YMin, extent.XMax, extent.YMax);
      // Services with four or more bands get bandIds=0,1,2 appended, so the sample link requests
      // three bands.
      if (handler.ImageServiceInfo.BandCount >= 4)
      {
        exportOpId += "&bandIds=0,1,2";
      }
      if (handler.PixelTypeTiff)
      {
        // Show the link with format=tiff
        exportOpId += "&format=tiff";
      }
      ops.Add(new Pair(exportOpId, GetString("Rest_ExportImage")));

      // Capabilities is matched by substring, so query and download appear when Catalog or
      // Download occurs anywhere in it, and a null string shows neither. Identify is always added,
      // giving the order exportImage, optional query, identify, optional download.
      if (capabilities != null)
      {
        if (capabilities.Contains("Catalog"))
        {
          string opId = string.Format(CultureInfo.InvariantCulture, "{0}", "query");
          ops.Add(new Pair(opId, GetString("Rest_Query")));
        }
      }

      string opIdIdentify = string.Format(CultureInfo.InvariantCulture, "{0}", "identify");
      ops.Add(new Pair(opIdIdentify, GetString("Rest_Identify")));

      if (capabilities != null)
      {
        if (capabilities.Contains("Download"))
        {
          string opId = string.Format(CultureInfo.InvariantCulture, "{0}", "download");
          ops.Add(new Pair(opId, GetString("Rest_Download")));
        }
      }

      // write list of supported operations.
      WriteSupportedOperations(ops);

    }
  }
}
