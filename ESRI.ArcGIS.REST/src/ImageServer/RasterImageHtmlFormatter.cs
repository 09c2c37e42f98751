/*
 * Renders the HTML page for a raster image request. The header shows the raster ID. When an image
 * result exists and there are no errors, the page shows the image along with its size, extent and
 * spatial reference. A form is always written after that, prefilled from the handler's raw input
 * strings, so the user can change values and resubmit. Reading handler.ImageResult in WriteBody is
 * what draws on the handler's geoImageDesc and imageFormat for the display.
 */
using System.Text;
using ESRI.ArcGIS.ADF.ArcGISServer;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;
using System.Web;
using System.Web.UI;

namespace ESRI.ArcGIS.REST.ImageServer
{
  internal class RasterImageHtmlFormatter : HtmlFormatter
  {
    private RasterImageRequestHandler handler;
    
    public RasterImageHtmlFormatter(RasterImageRequestHandler handler)
      : base(handler)
    {
      this.handler = handler;
      // Set to false here. WriteBody itself skips the image when Errors is non-empty, but it still
      // writes the form.
      this.emptyBodyIfErrors = false;
    }

    protected override void WriteBreadcrumbs()
    {
      BreadcrumbWriter.WriteRasterImageBreadcrumbs(handler);
    }

    protected override string Header
    {
      get { return string.Format(GetString("Rest_RasterImageAndID"), handler.rasterID); }
    }

    protected override void WriteBody()
    {
      // Both checks are needed: a null result, or a result that comes with errors, shows only the
      // form.
      if (handler.ImageResult != null && Errors.Count == 0)
      {
        DisplayImage(handler.ImageResult, handler.imageFormat,
          handler.geoImageDesc.Width, handler.geoImageDesc.Height, GetPropertiesText());
      }

      WriteForm();
    }

    private void WriteForm()
    {
      WriteLine("<form>");
      WriteLine("<table class='formTable' style=\"border:1px solid #000000;\">");

      HtmlUtils.WriteTextInput(this, "Rest_BoundingBox", "bbox", handler.inBBoxString, "50");
      HtmlUtils.WriteTextInput(this, "Rest_BoundingBoxSpatialReference", "bboxSR", handler.inBBoxSRString, "50");
      HtmlUtils.WriteTextInput(this, "Rest_ImageSize", "size", handler.inSizeString, "20");
      HtmlUtils.WriteTextInput(this, "Rest_ImageSpatialReference", "imageSR", handler.inImageSRString, "50");
      HtmlUtils.WriteImageFormatCombo(this, "Rest_ImageFormat", "format", handler.inFormatString);

      // The same array serves as both display text and submitted values, so the option shown
      // equals the value sent.
      string[] pixelTypeValues = new string[] { "U1", "U2", "U4", "U8", "U16", "U32", "S8", "S16", "S32", "F32", "F64", "C64", "C128", "UNKNOWN" };

      HtmlUtils.WriteCombo(this, "Rest_PixelType", "pixelType", pixelTypeValues, pixelTypeValues, handler.inPixelTypeString);
      HtmlUtils.WriteTextInput(this, "Rest_NoData", "noData", handler.inNoDataString, "50");
      string[] interpValues = new string[] { "RSP_BilinearInterpolation", "RSP_CubicConvolution", "RSP_Majority", "RSP_NearestNeighbor" };
      HtmlUtils.WriteCombo(this, "Rest_Interpolation", "interpolation", interpValues, interpValues, handler.inInterpolationString);
      HtmlUtils.WriteTextInput(this, "Rest_CompressionQuality", "compressionQuality", handler.inCompressionQualityString, "50");
      HtmlUtils.WriteTextInput(this, "Rest_BandIDs", "bandIds", handler.inBandIdsString, "50");
      // The two arrays pair up by position: HTML with HTML, PJSON with JSON, IMAGE with IMAGE. The
      // entry matching handler.Format is the one selected.
      HtmlUtils.WriteCombo(this, "Rest_Format", "f", new string[] { "HTML", "PJSON", "IMAGE" },
        new string[] { "HTML", "JSON", "IMAGE" }, this.handler.Format);
      // The submit button spans both table columns, and its label comes from the resource strings.
      WriteLine(string.Format("<tr><td colspan='2' align='left'><input type='submit' value='{0}' /></td></tr>", GetString("Rest_GenerateRasterImage")));

      WriteLine("</table>");
      WriteLine("</form>");
    }
    
    private string GetPropertiesText()
    {
      StringBuilder infoBuf = new StringBuilder(256);
      // The extent is cast to EnvelopeN to read XMin, YMin, XMax, YMax and the spatial reference.
      EnvelopeN geoImageEnvelope = (EnvelopeN)handler.geoImageDesc.Extent;
      infoBuf.AppendFormat(GetString("Rest_WidthValue"), handler.geoImageDesc.Width);
      infoBuf.Append("<br/>");
      infoBuf.AppendFormat(GetString("Rest_HeightValue"), handler.geoImageDesc.Height);
      infoBuf.Append("<br/>");
      infoBuf.AppendLine(GetString("Rest_ExtentLabel"));
      infoBuf.AppendLine("<ul>");
      infoBuf.AppendFormat(GetString("Rest_XMinValue"), geoImageEnvelope.XMin);
      infoBuf.Append("<br/>\n");
      infoBuf.AppendFormat(GetString("Rest_YMinValue"), geoImageEnvelope.YMin);
      infoBuf.Append("<br/>\n");
      infoBuf.AppendFormat(GetString("Rest_XMaxValue"), geoImageEnvelope.XMax);
      infoBuf.Append("<br/>\n");
      infoBuf.AppendFormat(GetString("Rest_YMaxValue"), geoImageEnvelope.YMax);
      infoBuf.Append("<br/>\n");

      // The spatial-reference line appears only when the envelope carries one.
      if (geoImageEnvelope.SpatialReference != null)
      {
        infoBuf.AppendFormat(GetString("Rest_SpatialReferenceValue"), SpatialReferenceToString(geoImageEnvelope.SpatialReference));
        infoBuf.Append("<br/>\n");
      }

      // The extent lines sit inside a ul element that has no li items, and the text ends with a
      // closing break.
      infoBuf.AppendLine("<br/>");
      infoBuf.AppendLine("</ul>");
      infoBuf.Append("<br/>\n");
      return infoBuf.ToString();
    }
  }
}
