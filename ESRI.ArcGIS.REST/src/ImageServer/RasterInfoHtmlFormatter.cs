/*
 * Renders one raster's info as an HTML page: breadcrumbs, a header naming the raster ID, the
 * raster's properties, and a link to the same resource as JSON. All data comes from the
 * RasterInfoRequestHandler given to the constructor, which the formatter keeps for each write
 * step. The body reads handler.RasterInfo before checking Errors, so an error recorded during that
 * read suppresses the property list and the link.
 */
using System;
using ESRI.ArcGIS.ADF.ArcGISServer;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;
using System.Web;
using System.Web.UI;

namespace ESRI.ArcGIS.REST.ImageServer
{
  internal class RasterInfoHtmlFormatter : HtmlFormatter
  {
    private RasterInfoRequestHandler handler;
    
    public RasterInfoHtmlFormatter(RasterInfoRequestHandler handler)
      : base(handler)
    {
      this.handler = handler;
      // Keeps the body so the breadcrumbs and header still render when errors exist.
      this.emptyBodyIfErrors = false;
    }

    protected override void WriteBreadcrumbs()
    {
      BreadcrumbWriter.WriteRasterInfoBreadcrumbs(handler);
    }

    protected override string Header
    {
      // The raster ID fills the placeholder in the localized header text.
      get { return string.Format(GetString("Rest_RasterInfoAndID"), handler.rasterID); }
    }

    protected override void WriteBody()
    {
      // Raster info is fetched first and written only when there are no errors, since RasterInfo may be unusable then.
      RasterInfo rasterInfo = handler.RasterInfo;
      if (Errors.Count == 0)
      {
        WriteRasterInfo(rasterInfo);
        WriteSupportedInterfaces();
      }
    }

    private void WriteRasterInfo(RasterInfo rasterInfo)
    {
      // Origin is written as a label with an empty value, and its geometry follows as the value.
      WritePropertyNoBr(GetString("Rest_Origin"), "");
      WriteGeometry(rasterInfo.Origin);
      WritePropertyLoc("Rest_BlockWidth", rasterInfo.BlockWidth.ToString());
      WritePropertyLoc("Rest_BlockHeight", rasterInfo.BlockHeight.ToString());
      WritePropertyLoc("Rest_PixelSizeX", rasterInfo.PixelSizeX.ToString());
      WritePropertyLoc("Rest_PixelSizeY", rasterInfo.PixelSizeY.ToString());
      // The as cast yields null when the extent is not an EnvelopeN, so that case reaches
      // WriteExtentPropertyLoc as null.
      WriteExtentPropertyLoc("Rest_Extent", rasterInfo.Extent as EnvelopeN);
      WritePropertyLoc("Rest_BandCount", rasterInfo.BandCount.ToString());
      WritePropertyLoc("Rest_PixelType", rasterInfo.PixelType.ToString());
      WritePropertyLoc("Rest_FirstPyramidLevel", rasterInfo.FirstPyramidLevel.ToString());
      WritePropertyLoc("Rest_MaxPyramidLevel", rasterInfo.MaximumPyramidLevel.ToString());
    }

    private void WriteSupportedInterfaces()
    {
      // The label is written before the link on the same logical row, and the line break after
      // them ends the section.
      WriteLine(String.Format("<b>{0} </b>", GetString("Rest_SupportedInterfacesLabel"))); 

      // Links to the same resource as pretty-printed JSON, opened in a new window.
      WriteLine(String.Format("&nbsp;&nbsp;<a target=\"_blank\" href=\"{0}/{1}?f=json&pretty=true\">{2}</a>",
                               handler.ServicesPath, handler.RawRestUriEncoded, GetString("Rest_REST")));

      WriteBreakingLine("<br/>");
    }
  }
}
