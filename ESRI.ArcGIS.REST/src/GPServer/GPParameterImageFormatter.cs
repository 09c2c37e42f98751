/*
 * Renders a GP job output parameter as a map image. It builds an export-map helper from the
 * parameter request handler and finds the map layer that matches the parameter. It then sets that
 * layer's SourceID to the job ID and makes it visible. Finally it streams the helper's image bytes
 * to the response and sets a MIME type derived from the image format.
 */
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.GPServer
{
  class GPParameterImageFormatter : ResponseFormatter
  {
    GPParameterRequestHandler handler;

    public GPParameterImageFormatter(GPParameterRequestHandler handler)
      : base(handler)
    {
      this.handler = handler;
    }

    protected override void WriteResponse()
    {
      MapServer.ExportMapRequestHandler helper = new MapServer.ExportMapRequestHandler(handler);
      MapLayerInfo layerInfo = RestUtils.GetLayerInfoByName(helper.MapLayerInfos, handler.ParameterInfo.Name);
      // The layer is first looked up by the parameter's Name, and only if that finds nothing is
      // the DisplayName tried.
      if (layerInfo == null)
        layerInfo = RestUtils.GetLayerInfoByName(helper.MapLayerInfos, handler.ParameterInfo.DisplayName);

      LayerDescription layerDesc = RestUtils.GetLayerDescriptionById(helper.MapDescription.LayerDescriptions, layerInfo.LayerID);
      // The layer description is changed here, before helper.MapImage is read further down.
      layerDesc.SourceID = handler.JobID;
      layerDesc.Visible = true;
      


      Context.Response.OutputStream.Write(helper.MapImage.ImageData, 0, helper.MapImage.ImageData.Length);
      Context.Response.ContentType = GetContentType(helper.ImageDescription.ImageType.ImageFormat);
    }


    /// <summary>
    /// Maps the export image format to a MIME type: PNG and PNG24 both give image/png, PS and AI
    /// both give application/postscript, and any unlisted format gives an empty string.
    /// </summary>
    private string GetContentType(esriImageFormat imageFormat)
    {
        switch (imageFormat)
        {            
            case esriImageFormat.esriImageBMP:
                return "image/bmp";             
            case esriImageFormat.esriImageGIF:
                return "image/gif";             
            case esriImageFormat.esriImageJPG:
                return "image/jpeg";             
            case esriImageFormat.esriImagePDF:
                return "application/pdf";             
            case esriImageFormat.esriImagePNG:
            case esriImageFormat.esriImagePNG24:
                return "image/png";             
            case esriImageFormat.esriImagePS:
            case esriImageFormat.esriImageAI:
                return "application/postscript";             
            case esriImageFormat.esriImageSVG:
                return "image/svg+xml";             
            case esriImageFormat.esriImageTIFF:
                return "image/tiff";             
            default:
                return "";
        }
    }
  }
}
