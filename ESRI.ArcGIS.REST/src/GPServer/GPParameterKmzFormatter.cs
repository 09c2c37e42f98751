/*
 * Builds a KMZ response for one output parameter of a geoprocessing job. Init tries to fetch the
 * parameter and stores a 500 RestException when it cannot be had. WriteResponse then either
 * streams an embedded KMZ data file as a download or falls back to the base KMZ path, which calls
 * WriteKmlContent. That content is one of three things: a map rendered through the map-export KMZ
 * formatter, a folder of the parameter's records, or a single folder describing the value as text.
 */
using System;
using System.Web;
using System.Xml;
using ESRI.ArcGIS.ADF.ArcGISServer;
using System.Net;
using REST = ESRI.ArcGIS.REST;

namespace ESRI.ArcGIS.REST.GPServer
{
  internal class GPParameterKmzFormatter : KmzFormatter
  {
    private delegate void WriteXmlGeometry(XmlTextWriter writer, object geom);

    private GPParameterRequestHandler handler;
    public GPParameterKmzFormatter(GPParameterRequestHandler handler, string filename)
      : base(handler, filename)
    {
      this.handler = handler;
    }

    public override void Init()
    {
      GPValue parameter = null;
      try
      {
        // The getter may throw; the exception is swallowed so the finally block can decide on a
        // null check alone.
        parameter = handler.Parameter;
      }
      catch
      { }
      finally
      {
        if (parameter == null)
        {
          string msg = String.Format(GetString("Rest_GPParamNotAvailable"), handler.ParamName, handler.JobID);
          RestException = new RestException(msg, null, HttpStatusCode.InternalServerError);
        }
      }
    }

    protected override void WriteResponse()
    {
      // Write out datasets directly
      if (handler.KmzEmbedded && handler.Parameter is GPDataFile)
      {
        GPDataFile dataFile = handler.Parameter as GPDataFile;
        // The stored bytes are written unchanged, with a .kmz name built from the constructor's
        // filename.
        Context.Response.AddHeader("Content-Disposition", String.Format("attachment; filename=\"{0}.kmz\"", filename));
        Context.Response.OutputStream.Write(dataFile.Data.EmbeddedData, 0, dataFile.Data.EmbeddedData.Length);
      }
      else
      {
        base.WriteResponse();
      }
    }

    protected override void WriteKmlContent(XmlTextWriter writer)
    {
      GPValue parameter = handler.Parameter;

      bool displayMap = ShouldReturnImage(); // Should we render an image?

      // Records are built only when no image is rendered, so the two output paths never both
      // apply.
      GPRecords records = displayMap ? null : GPRecords.CreateGPRecords(parameter);

      string foldername = XmlEscape(handler.ParameterInfo.DisplayName);
      if (records != null)
        foldername = String.Format("{0} ({1})", foldername, records.Records.Length);

      writer.WriteStartElement("Document");
      writer.WriteElementString("name", foldername);
      writer.WriteElementString("open", "1");
      writer.WriteElementString("Snippet", "");

      if (records != null)
        WriteGPRecords(writer, records, handler.StyleUrl);

      if (displayMap)
      {
        // The map export is driven by this GP parameter handler, so the map comes from the
        // handler's result map service.
        REST.MapServer.ExportMapRequestHandler exportMapHandler = new REST.MapServer.ExportMapRequestHandler(handler);
        REST.MapServer.ExportMapKmzFormatter formatter = new REST.MapServer.ExportMapKmzFormatter(exportMapHandler, "nofile");
        formatter.WriteMap(writer);
      }
      else if (records == null)
      {
        // Used when there is neither an image nor records, for example a plain string or number
        // value.
        writer.WriteStartElement("Folder");
        writer.WriteElementString("name", XmlEscape(handler.ParameterInfo.DisplayName));
        writer.WriteStartElement("description");
        writer.WriteCData(String.Format(GetString("Rest_GenericBoldDescription"), GetString("Rest_Value"), GPValueToString(parameter)));
        writer.WriteEndElement();
        writer.WriteEndElement();
      }

      writer.WriteEndElement();
    }


    /// <summary>
    /// Renders an image only when a result map service name is set and the parameter is a feature
    /// record set layer or a raster data layer. Any other data type gets records or text.
    /// </summary>
    private bool ShouldReturnImage()
    {
      if (string.IsNullOrEmpty(handler.ResultMapServerName))
        return false;

      string paramType = handler.ParameterInfo.DataType;
      if (paramType != "GPFeatureRecordSetLayer" && paramType != "GPRasterDataLayer")
        return false;

      return true;
    }

    protected override void WriteBreadcrumbs()
    {
      BreadcrumbWriter.WriteGPParameterBreadcrumbs(handler);
    }
  }
}
