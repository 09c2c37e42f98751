/*
 * Produces a KML NetworkLink for one raster output parameter of a geoprocessing job. Init checks
 * that the parameter value can be read and records a 500 RestException when it cannot.
 * WriteKmlContent builds a result URL under the handler's result map service name and reads the
 * geographic initial and full extents through an ExportMapRequestHandler. The initial extent sets
 * the LookAt camera, and the full extent sets the Region the link is active in. The Url refreshes
 * shortly after the client view stops, with the client's bounding box and pixel size substituted
 * into the query.
 */
using System;
using System.Globalization;
using System.Net;
using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.ADF.Web;
using ESRI.ArcGIS.ADF.Web.Geometry;
using ESRI.ArcGIS.Server;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using System.Xml;
using System.Web;

namespace ESRI.ArcGIS.REST.GPServer
{
  internal class GPRasterParamKmzFormatter : KmzFormatter
  {
    private GPParameterRequestHandler handler;

	public GPRasterParamKmzFormatter(GPParameterRequestHandler handler, string filename): base(handler, filename)
	{
      this.handler = handler;
	}

    public override void Init()
    {
      GPValue value = null;
      // Any exception from reading the parameter is swallowed, so a failed read and a missing
      // value both leave value null and lead to the same error.
      try
      {
        value = handler.Parameter;
      }
      catch
      {
      }
      finally
      {
        if (value == null)
        {
          String msg = String.Format(GetString("Rest_GPParamNotAvailable"), handler.ParamName, handler.JobID);
          this.RestException = new RestException(msg, null, HttpStatusCode.InternalServerError);
        }
      }
    }

    protected override void WriteKmlContent(XmlTextWriter writer)
    {
      // The segments are the services path, the result map service name, "GPServer", the encoded
      // task name, "jobs", the job ID, "results" and the encoded parameter name.
      String href = String.Format("{0}/{1}/{2}/{3}/{4}/{5}/{6}/{7}", handler.ServicesApplicationPath, handler.ResultMapServerName, "GPServer", RestUtils.UrlEncode(handler.TaskName), "jobs", handler.JobID, "results", RestUtils.UrlEncode(handler.ParamName));
      // The bracketed tokens are KML view placeholders that the client replaces with its current
      // view bounds and pixel size. The box and image use WKID 4326, and the incoming query string
      // is appended after them.
      String viewFormat = string.Format("f=kmz&bboxSR=4326&imageSR=4326&transparent=true&bbox=[bboxWest],[bboxSouth],[bboxEast],[bboxNorth]&size=[horizPixels],[vertPixels]&{0}", base.Context.Request.QueryString.ToString());
      // Use map server extent
      MapServer.ExportMapRequestHandler exportHandler = new MapServer.ExportMapRequestHandler(handler);
      EnvelopeN initialExtent = exportHandler.MapInfo.GeogInitialExtent;
      EnvelopeN fullExtent = exportHandler.MapInfo.GeogFullExtent;

      writer.WriteStartElement("NetworkLink");
      writer.WriteElementString("open", "1");
      // name
      writer.WriteElementString("name", XmlEscape(handler.ParameterInfo.DisplayName));

      // LookAt
      writer.WriteStartElement("LookAt");
      // The camera centers on the initial extent, so XMin -120 and XMax -100 give longitude -110.
      // InvariantCulture keeps '.' as the decimal separator.
      writer.WriteElementString("longitude", ((initialExtent.XMin + initialExtent.XMax) / 2).ToString(CultureInfo.InvariantCulture));
      writer.WriteElementString("latitude", ((initialExtent.YMin + initialExtent.YMax) / 2).ToString(CultureInfo.InvariantCulture));
      // The range scales with the extent width in degrees: a width of 20 gives 20 * 65000 =
      // 1300000.
      writer.WriteElementString("range", (((initialExtent.XMax - initialExtent.XMin) * 65000)).ToString(CultureInfo.InvariantCulture));
      writer.WriteEndElement();

      // Region
      writer.WriteStartElement("Region");
      writer.WriteStartElement("LatLonAltBox");
      // bbox
      writer.WriteElementString("north", fullExtent.YMax.ToString(CultureInfo.InvariantCulture));
      writer.WriteElementString("south", fullExtent.YMin.ToString(CultureInfo.InvariantCulture));
      writer.WriteElementString("east", fullExtent.XMax.ToString(CultureInfo.InvariantCulture));
      writer.WriteElementString("west", fullExtent.XMin.ToString(CultureInfo.InvariantCulture));
      writer.WriteEndElement();

      // LOD
      writer.WriteStartElement("Lod");
      // Falls back to 128 minimum pixels and -1 maximum pixels when the handler gives no
      // level-of-detail values.
      writer.WriteElementString("minLodPixels", (handler.MinLodPixels == null ? 128 : handler.MinLodPixels).ToString());
      writer.WriteElementString("maxLodPixels", (handler.MaxLodPixels == null ? -1 : handler.MaxLodPixels).ToString());
      writer.WriteEndElement();

      writer.WriteEndElement();

      // Url
      writer.WriteStartElement("Url");
      // The client refetches 2 seconds after the view stops moving.
      writer.WriteElementString("viewRefreshMode", "onStop");
      writer.WriteElementString("viewRefreshTime", "2");
      writer.WriteElementString("href", href);
      writer.WriteElementString("viewFormat", viewFormat);
      writer.WriteEndElement();

      writer.WriteEndElement();
    }

    protected override void WriteBreadcrumbs()
    {
      BreadcrumbWriter.WriteGPParameterBreadcrumbs(handler);
    }
  } 
}
