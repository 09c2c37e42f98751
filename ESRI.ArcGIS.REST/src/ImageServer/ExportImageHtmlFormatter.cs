/*
 * Renders the HTML page for an image service's exportImage operation. WriteBody shows the exported
 * image with a properties caption only when the handler holds a result and no errors were
 * recorded, and it always writes the request form afterwards. WriteForm rebuilds every field from
 * the handler's echoed inputs (the In... properties) or from its GeoImageDescription, and marks
 * the current choice in each select list. GetPropertiesText builds the caption's width, height,
 * extent, spatial reference and scale as an HTML fragment.
 */
using System;
using System.Text;


using ESRI.ArcGIS.ADF.ArcGISServer;
using System.Web;
using ESRI.ArcGIS.REST.Common;


namespace ESRI.ArcGIS.REST.ImageServer
{
  /// <summary>
  /// Format exportImage HTML responses.
  /// </summary>
  internal class ExportImageHtmlFormatter : HtmlFormatter
  {
    /// <summary>
    /// Kept with its concrete type for the export-specific inputs, result image and
    /// GeoImageDescription.
    /// </summary>
    private ExportImageRequestHandler handler;

    public ExportImageHtmlFormatter(ExportImageRequestHandler handler)
      : base(handler)
    {
      this.handler = handler;
      emptyBodyIfErrors = false;
    }

    protected override void WriteBreadcrumbs()
    {
      BreadcrumbWriter.WriteImageServerBreadcrumbs(handler);
    }

    protected override string Header
    {
      get
      {
        // The localized format string receives the service name as {0}.
        return string.Format(GetString("Rest_ExportImageImageName"), handler.ServiceName);
      }
    }

    protected override void WriteBody()
    {
      // Display the exported image
      if (handler.ImageResult != null && Errors.Count == 0)
      {
        // GeoImageDescription supplies the displayed size here and is read again by
        // GetPropertiesText, so it must be non-null whenever ImageResult is.
        DisplayImage(handler.ImageResult, handler.ImageFormat, handler.GeoImageDescription.Width,
          handler.GeoImageDescription.Height, GetPropertiesText());
      }

      // Display form
      WriteForm();
    }

    private void WriteForm()
    {
      // The action is built from ServicesPath and the unencoded RawRestUri, so both submit buttons
      // send the form back to this same operation.
      WriteLine(string.Format("<form action=\"{0}/{1}\">", handler.ServicesPath, handler.RawRestUri));
      WriteLine("<table style=\"border:1px solid #000000;\">");
      WriteLine("</tr>");

      // Each text field follows one row pattern: a localized label cell, then an input named after
      // the request parameter and prefilled with the escaped value the request carried.
      WriteLine("<tr valign=\"top\">");
      // Label column
      WriteLine("<td>");
      WriteLabelLoc("Rest_BoundingBox");
      WriteLine("</td>");

      // Value column
      WriteLine(String.Format("<td><input type=\"text\" name=\"{0}\" value=\"{1}\" size=\"75\"/></td>", "bbox", RestUtils.EscapeFormat(handler.InBboxStr)));
      WriteLine("</tr>");

      WriteLine("<tr valign=\"top\">");
      // Label column
      WriteLine("<td>");
      WriteLabelLoc("Rest_BoundingBoxSpatialReference");
      WriteLine("</td>");

      // Value column
      WriteLine(String.Format("<td><input type=\"text\" name=\"{0}\" value=\"{1}\" size=\"75\"/></td>", "bboxSR", RestUtils.EscapeFormat(handler.InBboxSRStr)));
      WriteLine("</tr>");

      WriteLine("<tr valign=\"top\">");
      // Label column
      WriteLine("<td>");
      WriteLabelLoc("Rest_ImageSize");
      WriteLine("</td>");

      // Value column
      WriteLine(String.Format("<td><input type=\"text\" name=\"{0}\" value=\"{1}\"/></td>", "size", RestUtils.EscapeFormat(handler.InSize)));
      WriteLine("</tr>");

      WriteLine("<tr valign=\"top\">");
      // Label column
      WriteLine("<td>");
      WriteLabelLoc("Rest_ImageSpatialReference");
      WriteLine("</td>");

      // Value column
      WriteLine(String.Format("<td><input type=\"text\" name=\"{0}\" value=\"{1}\" size=\"75\"/></td>", "imageSR", RestUtils.EscapeFormat(handler.InImageSR)));
      WriteLine("</tr>");

      // Time
      WriteLine("<tr valign=\"top\">");
      // Label column
      WriteLine("<td>");
      WriteLabelLoc("Rest_Time");
      WriteLine("</td>");
      // Value column
      WriteLine(String.Format("<td><input type=\"text\" name=\"{0}\" value=\"{1}\" size=\"50\"/></td>",
        "time", RestUtils.EscapeFormat(handler.InTime)));
      WriteLine("</tr>");


      WriteLine("<tr>");
      // Label column
      Write("<td>");
      Write(GetString("Rest_ImageFormat"));
      WriteLine("</td>");
      // Value column
      WriteLine("<td>");
      WriteLine(string.Format("<select name=\"{0}\">", "format"));
      // Only formats reported by the handler are offered, and an option is selected when it equals
      // the requested format exactly, with case counting.
      for (int i = 0; i < handler.SupportedImageFormats.Count; i++)
      {
        string image = handler.SupportedImageFormats[i];
        bool match = handler.InImageFormat == image;
        // Additionally, if InImageFormat is not specified, we'll default JPGPNG to true
        if (image.ToLower() == "jpgpng" &&
          string.IsNullOrEmpty(handler.InImageFormat))
        {
          // When no format was requested, jpgpng in any letter case is preselected; for example,
          // an empty InImageFormat with the list [png, JPGPNG] selects JPGPNG. If no option is
          // marked, the browser shows the first one.
          match = true;
        }
        WriteLine(string.Format("<option value=\"{0}\"{1}>{0}</option>",
          image, (match == true) ? " selected='true'" : ""));
      }
      WriteLine("</select>");
      WriteLine("</td>");
      WriteLine("</tr>");


      WriteLine("<tr>");
      // Label column
      Write("<td>");
      Write(GetString("Rest_PixelType"));
      WriteLine("</td>");
      // Value column
      WriteLine("<td>");
      WriteLine(string.Format("<select name=\"{0}\">", "pixelType"));

      // The pixel type list is fixed, with each code paired to one rstPixelType member and
      // selected when it matches handler.PixelType; for example, PT_FLOAT selects F32.
      WriteLine(String.Format("<option value=\"{0}\"{1}>{0}</option>",
        "C128", (handler.PixelType == rstPixelType.PT_DCOMPLEX) ? " selected='true'" : ""));
      WriteLine(String.Format("<option value=\"{0}\"{1}>{0}</option>",
        "C64", (handler.PixelType == rstPixelType.PT_COMPLEX) ? " selected='true'" : ""));
      WriteLine(String.Format("<option value=\"{0}\"{1}>{0}</option>",
        "F32", (handler.PixelType == rstPixelType.PT_FLOAT) ? " selected='true'" : ""));
      WriteLine(String.Format("<option value=\"{0}\"{1}>{0}</option>",
        "F64", (handler.PixelType == rstPixelType.PT_DOUBLE) ? " selected='true'" : ""));
      WriteLine(String.Format("<option value=\"{0}\"{1}>{0}</option>",
        "S16", (handler.PixelType == rstPixelType.PT_SHORT) ? " selected='true'" : ""));
      WriteLine(String.Format("<option value=\"{0}\"{1}>{0}</option>",
        "S32", (handler.PixelType == rstPixelType.PT_LONG) ? " selected='true'" : ""));
      WriteLine(String.Format("<option value=\"{0}\"{1}>{0}</option>",
        "S8", (handler.PixelType == rstPixelType.PT_CHAR) ? " selected='true'" : ""));
      WriteLine(String.Format("<option value=\"{0}\"{1}>{0}</option>",
        "U1", (handler.PixelType == rstPixelType.PT_U1) ? " selected='true'" : ""));
      WriteLine(String.Format("<option value=\"{0}\"{1}>{0}</option>",
        "U16", (handler.PixelType == rstPixelType.PT_USHORT) ? " selected='true'" : ""));
      WriteLine(String.Format("<option value=\"{0}\"{1}>{0}</option>",
        "U2", (handler.PixelType == rstPixelType.PT_U2) ? " selected='true'" : ""));
      WriteLine(String.Format("<option value=\"{0}\"{1}>{0}</option>",
        "U32", (handler.PixelType == rstPixelType.PT_ULONG) ? " selected='true'" : ""));
      WriteLine(String.Format("<option value=\"{0}\"{1}>{0}</option>",
        "U4", (handler.PixelType == rstPixelType.PT_U4) ? " selected='true'" : ""));
      WriteLine(String.Format("<option value=\"{0}\"{1}>{0}</option>",
        "U8", (handler.PixelType == rstPixelType.PT_UCHAR) ? " selected='true'" : ""));
      WriteLine(String.Format("<option value=\"{0}\"{1}>{0}</option>",
        "UNKNOWN", (handler.PixelType == rstPixelType.PT_UNKNOWN) ? " selected='true'" : ""));
      WriteLine("</select>");
      WriteLine("</td>");
      WriteLine("</tr>");

      // no data
      WriteLine("<tr valign=\"top\">");
      // Label column
      WriteLine("<td>");
      // The noData field falls back to GeoImageDescription.NoData when the request gave no value.
      // The cast to object lets the conditional mix that value with the escaped string, and the
      // fallback is written without RestUtils.EscapeFormat.
      WriteLabelLoc("Rest_NoData");
      WriteLine("</td>");

      // Value column
      WriteLine(String.Format("<td><input type=\"text\" name=\"{0}\" value=\"{1}\"/></td>", "noData",
        string.IsNullOrEmpty(handler.InNoData) ? (object)handler.GeoImageDescription.NoData : RestUtils.EscapeFormat(handler.InNoData)));
      WriteLine("</tr>");

      // interpolation
      WriteLine("<tr>");
      // Label column
      Write("<td>");
      Write(GetString("Rest_Interpolation"));
      WriteLine("</td>");
      // Value column
      WriteLine("<td>");
      WriteLine(string.Format("<select name=\"{0}\">", "interpolation"));
      // The four resampling choices are preselected from the description's Interpolation rather
      // than from an echoed request string.
      WriteLine(String.Format("<option value=\"{0}\"{1}>{0}</option>",
      "RSP_BilinearInterpolation", (handler.GeoImageDescription.Interpolation == rstResamplingTypes.RSP_BilinearInterpolation) ? " selected='true'" : ""));
      WriteLine(String.Format("<option value=\"{0}\"{1}>{0}</option>" ,
      "RSP_CubicConvolution", (handler.GeoImageDescription.Interpolation == rstResamplingTypes.RSP_CubicConvolution) ? " selected='true'" : ""));
      WriteLine(String.Format("<option value=\"{0}\"{1}>{0}</option>" ,
      "RSP_Majority", (handler.GeoImageDescription.Interpolation == rstResamplingTypes.RSP_Majority) ? " selected='true'" : ""));
      WriteLine(String.Format("<option value=\"{0}\"{1}>{0}</option>" ,
      "RSP_NearestNeighbor", (handler.GeoImageDescription.Interpolation == rstResamplingTypes.RSP_NearestNeighbor) ? " selected='true'" : ""));
      WriteLine("</select>");
      WriteLine("</td>");
      WriteLine("</tr>");

      // compression quality
      WriteLine("<tr valign=\"top\">");
      // Label column
      WriteLine("<td>");
      WriteLabelLoc("Rest_CompressionQuality");
      WriteLine("</td>");

      // Value column
      WriteLine(String.Format("<td><input type=\"text\" name=\"{0}\" value=\"{1}\"/></td>",
        "compressionQuality", RestUtils.EscapeFormat(handler.InCompressionQuality)));
      WriteLine("</tr>");



      // BandIDs
      WriteLine("<tr valign=\"top\">");
      // Label column
      WriteLine("<td>");
      WriteLabelLoc("Rest_BandIDs");
      WriteLine("</td>");

      // Value column
      WriteLine(String.Format("<td><input type=\"text\" name=\"{0}\" value=\"{1}\"/></td>", "bandIds", RestUtils.EscapeFormat(handler.InBandIDs)));
      WriteLine("</tr>");

      // MosaicRule
      WriteLine("<tr valign=\"top\">");
      // Label column
      WriteLine("<td>");
      WriteLabelLoc("Rest_MosaicRule");
      WriteLine("</td>");

      // Value column
      Write(string.Format("<td><textarea  name=\"{0}\" rows=\"5\" cols=\"55\">", "mosaicRule"));
      // Mosaic and rendering rules are free multi-line text, so they use HTML-encoded textareas
      // written on one line each, so that no stray newline enters the value.
      Write(HttpUtility.HtmlEncode(handler.InMosaicRuleString));
      WriteLine("</textarea></td>");

      // RenderingRule
      WriteLine("<tr valign=\"top\">");
      // Label column
      WriteLine("<td>");
      WriteLabelLoc("Rest_RenderingRule");
      WriteLine("</td>");

      // Value column
      Write(string.Format("<td><textarea  name=\"{0}\" rows=\"5\" cols=\"55\">", "renderingRule"));
      Write(HttpUtility.HtmlEncode(handler.InRenderingRuleString));
      WriteLine("</textarea></td>");


      WriteLine("<tr>");
      // Label column
      Write("<td>");
      Write(GetString("Rest_FormatLabel"));
      WriteLine(" </td>");
      // Value column
      WriteLine("<td>");
      WriteLine(string.Format("<select name=\"{0}\">", "f"));
      WriteLine(string.Format("<option value=\"{0}\"{1}>{2}</option>", "html", 
        (handler.Format == "html") ? " selected='true'" : "", GetString("Rest_HTML")));
      WriteLine(string.Format("<option value=\"{0}\"{1}>{2}</option>", "image", 
        (handler.Format == "image") ? " selected='true'" : "", GetString("Rest_Image")));

      // The kmz output option is offered only when the service allows KML.
      if (handler.ImageServiceRestInfo.AllowKml)
      {
        WriteLine(string.Format("<option value=\"{0}\"{1}>{2}</option>", "kmz", 
        (handler.Format == "kmz") ? " selected='true'" : "", GetString("Rest_KMZ")));
      }
      WriteLine(string.Format("<option value=\"{0}\"{1}>{2}</option>", "pjson",
        (handler.Format == "json") ? " selected='true'" : "", GetString("Rest_JSON")));

      WriteLine("</select>");
      WriteLine("</td>");
      WriteLine("</tr>");

      WriteLine("<tr>");
      WriteLine("<td colspan=\"2\" align=\"left\">");
      WriteLine(string.Format("<input type=\"submit\" value=\"{0}\" />", GetString("Rest_ExportMapImageGET")));
      // Both buttons submit the same fields: the first uses the form's default GET, and the second
      // switches the method to post in the browser just before submitting.
      WriteLine(string.Format("<input type=\"submit\" value=\"{0}\" onclick=\"this.form.method='post';\"/>", GetString("Rest_ExportMapImagePOST")));
      WriteLine("</td>");
      WriteLine("</tr>");
      WriteLine("</table>");
      WriteLine("</form>");
      WriteBreakingLine();
    }

    private string GetPropertiesText()
    {
      // The capacity of 256 only presizes the builder; it grows as the caption needs.
      StringBuilder propertiesBuilder = new StringBuilder(256);
      // The cast requires the description's Extent to be an EnvelopeN, whose XMin, YMin, XMax and
      // YMax fill the extent list below.
      EnvelopeN extent = (EnvelopeN)handler.GeoImageDescription.Extent;

      // Width  
      propertiesBuilder.AppendFormat(GetString("Rest_WidthValue"), handler.GeoImageDescription.Width);
      propertiesBuilder.Append("<br/>");

      // Height      
      propertiesBuilder.AppendFormat(GetString("Rest_HeightValue"), handler.GeoImageDescription.Height);
      propertiesBuilder.Append("<br/>");

      // Extent
      propertiesBuilder.AppendLine(GetString("Rest_ExtentLabel"));
      propertiesBuilder.AppendLine("<ul>");
      // Each coordinate goes through its own localized format string, followed by a line break.
      propertiesBuilder.AppendFormat(GetString("Rest_XMinValue"), extent.XMin);
      propertiesBuilder.Append("<br/>\n");
      propertiesBuilder.AppendFormat(GetString("Rest_YMinValue"), extent.YMin);
      propertiesBuilder.Append("<br/>\n");
      propertiesBuilder.AppendFormat(GetString("Rest_XMaxValue"), extent.XMax);
      propertiesBuilder.Append("<br/>\n");
      propertiesBuilder.AppendFormat(GetString("Rest_YMaxValue"), extent.YMax);
      propertiesBuilder.Append("<br/>\n");

      // SpatialReference
      if (extent.SpatialReference != null)
      {
        // The spatial reference line is left out when the extent carries none.
        propertiesBuilder.AppendFormat(GetString("Rest_SpatialReferenceValue"),
          SpatialReferenceToString(extent.SpatialReference));
        propertiesBuilder.Append("<br/>\n");
      }
      propertiesBuilder.AppendLine("<br/>");
      // The scale comes from the handler, not from the image description.
      propertiesBuilder.AppendFormat(GetString("Rest_MapScaleValue"), handler.Scale);

      propertiesBuilder.AppendLine("</ul>");
      propertiesBuilder.Append("<br/>\n");

      return propertiesBuilder.ToString();
    }
  }
}
