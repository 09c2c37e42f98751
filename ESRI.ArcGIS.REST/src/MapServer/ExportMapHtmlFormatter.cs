/*
 * Builds the HTML page for a map export request: breadcrumbs, a header naming the map service, and
 * a body. The body shows the exported image with its size, extent and scale when the request
 * produced no errors, then always redraws a form prefilled with the request's raw inputs so it can
 * be edited and sent again. All page content is read from one shared ExportMapRequestHandler,
 * which holds both the submitted parameters and the export result. The constructor clears the base
 * flag emptyBodyIfErrors, and WriteBody checks Errors itself, so after a failed request the map
 * section is skipped but the form is still shown.
 */
using System.Web;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.MapServer
{
  internal class ExportMapHtmlFormatter : HtmlFormatter
  {
    /// <summary>
    /// Kept with its concrete type, beside the base class's copy, so the export-specific members
    /// (inputs, MapImage, ImageDescription, supported formats) can be read.
    /// </summary>
    private ExportMapRequestHandler handler;

    public ExportMapHtmlFormatter(ExportMapRequestHandler handler)
      : base(handler)
    {
      this.handler = handler;
      emptyBodyIfErrors = false;
    }

    protected override void WriteBreadcrumbs()
    {
      BreadcrumbWriter.WriteMapServerBreadcrumbs(handler);
    }
    
    override protected string Header {
      // The localized resource is a format pattern whose {0} receives the map service name.
      get { return string.Format(GetString("Rest_ExportMapImageMapName"), handler.MapServiceName); }
    }

    override protected void WriteBody()
    {
      // The map section needs a successful export, but the form is written in every case so the
      // caller can correct inputs after an error.
      if (Errors.Count == 0)
        WriteMap();

      WriteForm();
    }

    private void WriteForm()
    {
      // The action joins the services path with the HTML-encoded raw REST URI, so the form submits
      // back to the same export resource; with no method attribute the browser uses GET.
      WriteLine(string.Format("<form action=\"{0}/{1}\">", handler.ServicesPath, HttpUtility.HtmlEncode(handler.RawRestUri)));
      WriteLine("<table style=\"border:1px solid #000000;\">");
      WriteLine("</tr>");
      WriteLine("<tr valign=\"top\">");
      WriteLine("<td>");
      WriteLabelLoc("Rest_BoundingBox");
      WriteLine("</td>");
      // Each text box echoes the value the request arrived with, passed through
      // RestUtils.EscapeFormat, and uses the REST parameter name as its field name so a submit
      // resends it under that name.
      WriteLine(string.Format("<td><input type=\"text\" name=\"{0}\" value=\"{1}\" size=\"75\"/></td>", "bbox", RestUtils.EscapeFormat(handler.InBbox)));
      WriteLine("</tr>");
      WriteLine("<tr valign=\"top\">");
      WriteLine("<td>");
      WriteLabelLoc("Rest_BoundingBoxSpatialReference");
      WriteLine("</td>");
      WriteLine(string.Format("<td><input type=\"text\" name=\"{0}\" value=\"{1}\"/></td>", "bboxSR", RestUtils.EscapeFormat(handler.InBBoxSR)));
      WriteLine("</tr>");
      WriteLine("<tr valign=\"top\">");
      WriteLine("<td>");
      WriteLabelLoc("Rest_Layers");
      WriteLine("</td>");
      WriteLine(string.Format("<td><input type=\"text\" name=\"{0}\" value=\"{1}\"/></td>", "layers", RestUtils.EscapeFormat(handler.InLayers)));
      WriteLine("</tr>");
      WriteLine("<tr valign=\"top\">");
      WriteLine("<td>");
      WriteLabelLoc("Rest_LayerDefs");
      WriteLine("</td>");
      WriteLine(string.Format("<td><input type=\"text\" name=\"{0}\" value=\"{1}\" size=\"75\"/></td>", "layerdefs", RestUtils.EscapeFormat(handler.InLayerDefs)));
      WriteLine("</tr>");
      WriteLine("<tr valign=\"top\">");
      WriteLine("<td>");
      WriteLabelLoc("Rest_ImageSize");
      WriteLine("</td>");
      WriteLine(string.Format("<td><input type=\"text\" name=\"{0}\" value=\"{1}\"/></td>", "size", RestUtils.EscapeFormat(handler.InSize)));
      WriteLine("</tr>");
      WriteLine("<tr valign=\"top\">");
      WriteLine("<td>");
      WriteLabelLoc("Rest_ImageSpatialReference");
      WriteLine("</td>");
      WriteLine(string.Format("<td><input type=\"text\" name=\"{0}\" value=\"{1}\"/></td>", "imageSR", RestUtils.EscapeFormat(handler.InImageSR)));
      WriteLine("</tr>");
      WriteLine("<tr>");
      Write("<td>");
      Write(GetString("Rest_ImageFormat"));
      WriteLine("</td>");
      WriteLine("<td>");
      WriteLine(string.Format("<select name=\"{0}\">", "format"));

      // An option is selected when it equals the requested image format. If no format was
      // requested, the first supported one is selected instead. Example: formats [png, jpg] with
      // an empty InImageFormat selects png; with "jpg" it selects jpg.
      for (int i = 0; i < handler.SupportedImageFormats.Count; i++)
      {
        string imageFormat = handler.SupportedImageFormats[i];
        bool selected = handler.InImageFormat == imageFormat;

        if (i == 0 && string.IsNullOrEmpty(handler.InImageFormat))
          selected = true;

        WriteLine(string.Format("<option value=\"{0}\"{1}>{0}</option>", imageFormat, selected ? " selected='true'" : ""));
      }
      WriteLine("</select>");
      WriteLine("</td>");
      WriteLine("</tr>");
      WriteLine("<tr>");
      Write("<td>");
      Write(GetString("Rest_BackgroundTransparent"));
      WriteLine("</td>");
      WriteLine("<td>");
      // Both radio buttons share the name "transparent", so a submit sends a single true or false
      // value; the checked button follows handler.Transparent.
      Write(string.Format("<input type=\"radio\" name=\"{0}\" value=\"true\"{1}/>", "transparent", handler.Transparent ? " checked='true'" : ""));
      Write(GetString("Rest_Yes"));
      WriteLine("&nbsp;");
      Write(string.Format("<input type=\"radio\" name=\"{0}\" value=\"false\"{1}/>", "transparent", !handler.Transparent ? " checked='true'" : ""));
      Write(GetString("Rest_No"));
      WriteLine("</td>");
      WriteLine("</tr>");
      WriteLine("<tr valign=\"top\">");
      WriteLine("<td>");
      WriteLabelLoc("Rest_DPI");
      WriteLine("</td>");
      WriteLine(string.Format("<td><input type=\"text\" name=\"{0}\" value=\"{1}\"/></td>", "dpi", RestUtils.EscapeFormat(handler.InDPI)));
      WriteLine("</tr>");
      WriteLine("<tr>");
      Write("<td>");
      Write(GetString("Rest_TimeLabel"));
      WriteLine("</td>");
      WriteLine(string.Format("<td><input type=\"text\" name=\"time\" value=\"{0}\" size=\"50\" /></td>", RestUtils.EscapeFormat(handler.InTime)));
      WriteLine("</tr>");
      // Layer time options are multi-line, so they get an 8-row by 50-column text area instead of
      // a single-line input.
      HtmlUtils.WriteTextArea(this, "Rest_LayerTimeOptionsLabel", "layerTimeOptions", handler.InTimeOptions, "8", "50");

      #region "Format"
      WriteLine("<tr>");
      Write("<td>");
      Write(GetString("Rest_FormatLabel"));
      WriteLine(" </td>");
      WriteLine("<td>");
      WriteLine(string.Format("<select name=\"{0}\">", "f"));
      WriteLine(string.Format("<option value=\"{0}\"{1}>{2}</option>", "html", handler.Format == "html" ? " selected='true'" : "", GetString("Rest_HTML")));
      WriteLine(string.Format("<option value=\"{0}\"{1}>{2}</option>", "image", handler.Format == "image" ? " selected='true'" : "", GetString("Rest_Image")));
      // The kmz output choice is offered only when the map service's info allows KML.
      if (handler.MapServiceInfo.AllowKml)
        WriteLine(string.Format("<option value=\"{0}\"{1}>{2}</option>", "kmz", handler.Format == "kmz" ? " selected='true'" : "", GetString("Rest_KMZ")));

      WriteLine(string.Format("<option value=\"{0}\"{1}>{2}</option>", "pjson", handler.Format == "json" ? " selected='true'" : "", GetString("Rest_JSON")));

      WriteLine("</select>");
      WriteLine("</td>");
      WriteLine("</tr>");
      #endregion

      WriteLine("<tr>");
      WriteLine("<td colspan=\"2\" align=\"left\">");
      // Both buttons submit the same fields. The first uses the form's default GET, and the second
      // sets the form method to post in its onclick handler before the submit happens.
      WriteLine(string.Format("<input type=\"submit\" value=\"{0}\" />", GetString("Rest_ExportMapImageGET")));
      WriteLine(string.Format("<input type=\"submit\" value=\"{0}\" onclick=\"this.form.method='post';\"/>", GetString("Rest_ExportMapImagePOST")));
      WriteLine("</td>");
      WriteLine("</tr>");
      WriteLine("</table>");
      WriteLine("</form>");

      WriteBreakingLine();
    }

    /// <summary>
    /// Writes one labelled table row holding a text area; the value is HTML-encoded so markup in it
    /// shows as text inside the box.
    /// </summary>
    private void WriteTextArea(string label, string name, string value, string rows, string cols)
    {
      WriteLine("<tr valign=\"top\">");
      WriteLine("<td>");
      WriteLabelLoc(label);
      WriteLine("</td>");
      WriteLine(string.Format("<td><textarea name=\"{0}\" rows=\"{1}\" cols=\"{2}\">{3}</textarea></td>", name, rows, cols, HttpUtility.HtmlEncode(value)));
      WriteLine("</tr>");
    }

    /// <summary>
    /// Writes nothing when there is no MapImage. The cast requires the image extent to be an
    /// EnvelopeN and throws an InvalidCastException for any other envelope type.
    /// </summary>
    internal void WriteMap()
    {
      if (handler.MapImage != null)
      {
        EnvelopeN extent = (EnvelopeN)handler.MapImage.Extent;

        WriteLine("<table cellspacing=\"5\" border=\"0\">");
        WriteLine("<tr valign=\"top\">");
        WriteLine("<td>");

        // With an empty image URL, a box sized to the image's width and height holds an error
        // message in place of the picture.
        if (!string.IsNullOrEmpty(handler.MapImage.ImageURL))
        {
          // kind of hackish... the image returned for KMZ and PDF should not display as image in the browser.
          if (handler.Format == "html" && (handler.ImageDescription.ImageType.ImageFormat == ESRI.ArcGIS.ADF.ArcGISServer.esriImageFormat.esriImagePDF || handler.ImageDescription.ImageType.ImageFormat == ESRI.ArcGIS.ADF.ArcGISServer.esriImageFormat.esriImageKML))
          {

            // For PDF or KML output requested with f=html, a download link inside a box of the
            // image's dimensions keeps the layout the same as an inline image would.
            string imageUrl = handler.MapImage.ImageURL;
          
            WriteLine(string.Format("<div style=\"border:2px solid #000000;text-align:center;width:{0}px;height:{1}px;\"><a href=\"{2}\">{3}</a></div>",
              handler.MapImage.ImageWidth,
              handler.MapImage.ImageHeight,
              imageUrl, GetString("Rest_DownloadLink")));
          }
          else
          {
            WriteLine(string.Format("<img style=\"background-color:#000000;border:2 solid #000000;\" src=\"{0}\"/>", 
              handler.MapImage.ImageURL));
          }
        }
        else
          WriteLine(string.Format("<div style=\"border:2px solid #000000;color:#ffaaaa;width:{0}px;height:{1}px;\">{2}</div>", handler.MapImage.ImageWidth, handler.MapImage.ImageHeight, GetString("Rest_CouldNotGetImageUrl")));

        WriteLine("</td>");
        WriteLine("<td>");
        // The right-hand column lists width, height, the four extent bounds, an optional spatial
        // reference and the map scale, each built from a localized pattern with one placeholder.
        WriteBreakingLine(string.Format(GetString("Rest_WidthValue"), handler.MapImage.ImageWidth));
        WriteBreakingLine(string.Format(GetString("Rest_HeightValue"), handler.MapImage.ImageHeight));
        WriteLine(GetString("Rest_ExtentLabel"));
        WriteLine("<ul>");
        WriteBreakingLine(string.Format(GetString("Rest_XMinValue"), extent.XMin));
        WriteBreakingLine(string.Format(GetString("Rest_YMinValue"), extent.YMin));
        WriteBreakingLine(string.Format(GetString("Rest_XMaxValue"), extent.XMax));
        WriteBreakingLine(string.Format(GetString("Rest_YMaxValue"), extent.YMax));
        // The spatial reference line is written only when the extent carries one;
        // SpatialReferenceToString turns it into display text.
        if (extent.SpatialReference != null)
          WriteBreakingLine(string.Format(GetString("Rest_SpatialReferenceValue"), SpatialReferenceToString(extent.SpatialReference)));
        WriteBreakingLine();
        WriteBreakingLine("</ul>");
        WriteBreakingLine(string.Format(GetString("Rest_ScaleValue"), handler.MapImage.MapScale));
        WriteLine("</td>");
        WriteLine("</tr>");
        WriteLine("</table>");
      }
    }
  }
}
