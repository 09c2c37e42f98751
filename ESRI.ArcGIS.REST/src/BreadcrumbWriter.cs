/*
 * Writes an HTML trail of breadcrumb links into the HTTP response, one anchor per level from the
 * services root down to the resource being shown. The writers chain: the folder writer emits Home
 * and the folder links and returns a StringBuilder holding the href built so far. Service writers
 * append "/name/Type", and item writers append "/item" to that same builder, each writing a link
 * whose href is the accumulated path. Because the builder is shared and changed in place, a child
 * writer must call its parent first and then append. The GP job and parameter writers take their
 * hrefs from the raw request URL instead.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Web;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.REST.ImageServer;
using ESRI.ArcGIS.REST.MapServer;
using ESRI.ArcGIS.REST.FeatureServer;
using ESRI.ArcGIS.REST.GeometryServer;
using ESRI.ArcGIS.REST.GeocodeServer;
using ESRI.ArcGIS.REST.GPServer;
using ESRI.ArcGIS.REST.GeoDataServer;
using ESRI.ArcGIS.REST.GlobeServer;

namespace ESRI.ArcGIS.REST
{
  class BreadcrumbWriter
  {

    #region WriteBreadcrumbs Methods (public)

    /// <summary>
    /// Write the page header, which can include "breadcrumbs" showing the user
    /// where they are in relation to the rest of the services 
    /// available in the site hierarchy.
    /// </summary>
    public static StringBuilder WriteFolderBreadcrumbs(RequestHandler handler)
    {
      // Add the Home breadcrumb. 
      StringBuilder sb = new StringBuilder(handler.GetServicesPath("/"));
      // The Home link is written on every trail, first. Its href is the services path for "/",
      // while the folder links below restart from GetServicesPath() with no argument.
      handler.Context.Response.Write(string.Format("<a href=\"{0}\">{1}</a> ", sb, handler.GetString("Rest_Home")));

      // An empty folder name or "/" writes no folder links, so the returned builder still holds
      // the Home href and service links extend that.
      if (!string.IsNullOrEmpty(handler.FolderName) && handler.FolderName != "/")
      {
        sb = new StringBuilder(handler.GetServicesPath());
        // Leading, trailing or doubled slashes give empty entries, for example "/a/b/" splits to
        // "", "a", "b", "".
        string[] c = handler.FolderName.Split(new char[] { '/' });

        for (int i = 0; i < c.Length; i++)
        {
          // Empty entries are skipped so hrefs get no "//" and no blank links are written.
          if (c[i] == "") { continue; }
          // The href accumulates, so for folder "a/b" the links point to .../a and then .../a/b.
          sb.AppendFormat("/{0}", RestUtils.UrlEncode(c[i]));
          // Only the display text is HTML-encoded here; the href is built from URL-encoded
          // segments.
          handler.Context.Response.Write(string.Format("> <a href=\"{0}\">{1}</a> ", sb, HttpUtility.HtmlEncode(c[i])));
        }
      }
      // The builder returned is the href of the deepest folder, which the service writers extend.
      return sb;
    }

    /// <summary>
    /// Write breadcrumbs for the Administration page.
    /// </summary>
    public static void WriteAdminBreadcrumbs(RequestHandler handler)
    {
      // The admin trail is a single link with no separator and no folder links.
      handler.Context.Response.Write(string.Format("<a href=\"{0}\">{1}</a>", handler.AdminPath, handler.GetString("Rest_Admin")));
    }

    /// <summary>
    /// Returns the builder ending at ".../name/MapServer" so the layer, legend, feature and SOE
    /// writers can append to it.
    /// </summary>
    public static StringBuilder WriteMapServerBreadcrumbs(MapServer.MapServerRequestHandler handler)
    {
      StringBuilder sb = WriteFolderBreadcrumbs(handler);
      WriteServerHref(sb, handler.Context, handler.MapServiceName, "MapServer");
      return sb;
    }

    public static StringBuilder WriteFeatureServerBreadcrumbs(FeatureServer.FeatureServerRequestHandler handler)
    {
      StringBuilder sb = WriteFolderBreadcrumbs(handler);
      WriteServerHref(sb, handler.Context, handler.FeatureServiceName, "FeatureServer");
      return sb;
    }

    public static StringBuilder WriteFeatureLayerBreadcrumbs(FeatureServer.FeatureLayerRequestHandler handler)
    {
      // The layer link uses TableID as the path segment and the table's name as its text.
      StringBuilder sb = WriteFeatureServerBreadcrumbs(handler);
      // Without FeatureServiceInfo no layer link is written, and the returned href still ends at
      // the service.
      if (handler.FeatureServiceInfo != null)
      {
        string dsName = handler.FeatureServiceInfo.GetDataObjectTable(handler.TableID).Name;
        WriteServiceItem(sb, handler.Context, handler.TableID.ToString(), dsName);
      }
      return sb;
    }

    public static StringBuilder WriteFeatureBreadcrumbs(FeatureServer.FeatureRequestHandler handler)
    {
      // The feature ID is used both as the path segment and as the link text.
      StringBuilder sb = WriteFeatureLayerBreadcrumbs(handler);

      return WriteServiceItem(sb, handler.Context, handler.featureID.ToString());
    }

    public static StringBuilder WriteAttachmentsBreadcrumbs(FeatureServer.AttachmentsRequestHandler handler)
    {
      StringBuilder sb = WriteFeatureBreadcrumbs(handler);
      // The path segment is the fixed "attachments", but the link text is the localized string.
      return WriteServiceItem(sb, handler.Context, "attachments", RestUtils.GetString("Rest_AttachmentInfos"));
    }

    public static StringBuilder WriteFeatureHtmlPopupBreadcrumbs(FeatureServer.FeaturePopupRequestHandler handler)
    {
      StringBuilder sb = WriteFeatureBreadcrumbs(handler);
      return WriteServiceItem(sb, handler.Context, "htmlPopup");
    }

    /// <summary>
    /// Returns nothing, so no further items can be chained after the geocode service link.
    /// </summary>
    public static void WriteGeocodeServerBreadcrumbs(GeocodeServer.GeocodeServerRequestHandler handler)
    {
      StringBuilder sb = WriteFolderBreadcrumbs(handler);
      WriteServerHref(sb, handler.Context, handler.GeocodeServiceName, "GeocodeServer");
    }

    public static StringBuilder WriteMapLayerBreadcrumbs(MapServer.MapLayerRequestHandler handler)
    {
      StringBuilder sb = WriteMapServerBreadcrumbs(handler);
      // A link is written for either a map layer or a standalone table, using LayerID as the
      // segment and LayerName as the text.
      if (handler.MapLayerInfo != null || handler.StandAloneTableInfo != null)
      {
        sb = WriteServiceItem(sb, handler.Context, handler.LayerID.ToString(), handler.LayerName);
      }
      return sb;
    }

    public static StringBuilder WriteMapLegendBreadcrumbs(MapServer.MapLegendRequestHandler handler)
    {
      StringBuilder sb = WriteMapServerBreadcrumbs(handler);
      return WriteServiceItem(sb, handler.Context, "legend", RestUtils.GetString("Rest_Legend"));
    }

    public static StringBuilder WriteMapFeatureBreadcrumbs(MapServer.MapFeatureRequestHandler handler)
    {
      StringBuilder sb = WriteMapLayerBreadcrumbs(handler);
      return WriteServiceItem(sb, handler.Context, handler.featureID.ToString());
    }

    public static StringBuilder WriteMapAttachmentsBreadcrumbs(MapAttachmentsRequestHandler handler)
    {
      StringBuilder sb = WriteMapFeatureBreadcrumbs(handler);
      return WriteServiceItem(sb, handler.Context, "attachments");
    }

    public static StringBuilder WriteMapHtmlPopupBreadcrumbs(MapFeaturePopupRequestHandler handler)
    {
      StringBuilder sb = WriteMapFeatureBreadcrumbs(handler);
      return WriteServiceItem(sb, handler.Context, "htmlPopup");
    }

    public static void WriteRasterCatalogItemBreadcrumbs(RasterCatalogItemRequestHandler handler)
    {
      StringBuilder sb = WriteImageServerBreadcrumbs(handler);
      WriteServiceItem(sb, handler.Context, handler.rasterID.ToString());
    }

    /// <summary>
    /// Writes two links after the service: the raster ID, then "info" beneath it. WriteServiceItem
    /// returns the same builder, so the reassignment only keeps the chain explicit.
    /// </summary>
    public static void WriteRasterInfoBreadcrumbs(RasterInfoRequestHandler handler)
    {
      StringBuilder sb = WriteImageServerBreadcrumbs(handler);
      sb = WriteServiceItem(sb, handler.Context, handler.rasterID.ToString());
      WriteServiceItem(sb, handler.Context, "info", RestUtils.GetString("Rest_RasterInfo"));
    }

    public static void WriteRasterImageBreadcrumbs(RasterImageRequestHandler handler)
    {
      StringBuilder sb = WriteImageServerBreadcrumbs(handler);
      sb = WriteServiceItem(sb, handler.Context, handler.rasterID.ToString());
      WriteServiceItem(sb, handler.Context, "image", RestUtils.GetString("Rest_RasterImage"));
    }

    public static StringBuilder WriteNAServerBreadcrumbs(NAServer.NAServerRequestHandler handler)
    {
      StringBuilder sb = WriteFolderBreadcrumbs(handler);
      WriteServerHref(sb, handler.Context, handler.NAServiceName, "NAServer");
      return sb;
    }

    /// <summary>
    /// The layer name serves as both the path segment and the link text.
    /// </summary>
    internal static void WriteNAServerLayerBreadcrumbs(NAServer.NAServerLayerRequestHandler handler)
    {
      StringBuilder sb = WriteNAServerBreadcrumbs(handler);
      WriteServiceItem(sb, handler.Context, handler.LayerName);
    }

    internal static StringBuilder WriteSOEBreadcrumb(SOE.SOERESTRequestHandler handler)
    {
      StringBuilder sb = WriteMapServerBreadcrumbs(handler);
      // "/exts" goes into the href without a link of its own, so the SOE link points to
      // ".../MapServer/exts/SOEName".
      sb.Append("/exts");
      sb = WriteServiceItem(sb, handler.Context, handler.SOEName);
      if (handler.RequestedResourceInfo != null)
      {
        // Each pair adds one link in enumeration order, each nested under the previous one. Pairs
        // with an empty key are skipped.
        foreach (KeyValuePair<string, string> kvPair in handler.RequestedResourceInfo)
        {
          if (!string.IsNullOrEmpty(kvPair.Key))
          {
            if (string.IsNullOrEmpty(kvPair.Value))
            {
              sb = WriteServiceItem(sb, handler.Context, kvPair.Key);
            }
            else
            {
              // With a value, the item path is "key/value" and the text is "key: value"; for
              // example, key "rows" and value "3" give text "rows: 3".
              StringBuilder valueHRef = new StringBuilder(kvPair.Key);
              valueHRef.Append('/').Append(kvPair.Value);
              sb = WriteServiceItem(sb, handler.Context, valueHRef.ToString(), string.Format("{0}: {1}", kvPair.Key, kvPair.Value));
            }
          }
        }
      }
      return sb;
    }

    internal static StringBuilder WriteGPServerBreadcrumbs(GPServer.GPServerRequestHandler handler)
    {
      StringBuilder sb = WriteFolderBreadcrumbs(handler);
      WriteServerHref(sb, handler.Context, handler.GPServiceName, "GPServer");
      return sb;
    }


    internal static StringBuilder WriteGPTaskBreadcrumbs(GPServer.GPTaskRequestHandler handler)
    {
      StringBuilder sb = WriteGPServerBreadcrumbs(handler);
      WriteServiceItem(sb, handler.Context, handler.TaskName);
      return sb;
    }

     

    internal static void WriteGPJobBreadcrumbs(GPServer.GPJobRequestHandler handler)
    {
      WriteGPTaskBreadcrumbs(handler);
      // The job href is the raw URL cut just after the first occurrence of the job ID, for example
      // ".../jobs/j1/results/out" becomes ".../jobs/j1".
      string gpJobUrl = handler.RawUrl.Substring(0, handler.RawUrl.IndexOf(handler.JobID) + handler.JobID.Length);
      handler.Context.Response.Write(string.Format("> <a href=\"{0}\">{1}</a> ", RestUtils.UrlEncode(gpJobUrl), HttpUtility.HtmlEncode(handler.JobID)));
    }

    internal static void WriteGPParameterBreadcrumbs(GPServer.GPParameterRequestHandler handler)
    {
      WriteGPJobBreadcrumbs(handler);
      // The parameter link's href is the whole raw request URL, and its text is the parameter
      // name.
      handler.Context.Response.Write(string.Format("> <a href=\"{0}\">{1}</a> ", RestUtils.UrlEncode(handler.RawUrl), HttpUtility.HtmlEncode(handler.ParamName)));
    }

    /// <summary>
    /// Keeps only the text after the last '/', so "folder/svc" becomes "svc"; with no '/',
    /// LastIndexOf returns -1 and the whole name is kept. It appends "/svc/MapServer" to the href
    /// and writes the link text "svc (MapServer)".
    /// </summary>
    private static void WriteServerHref(StringBuilder href, HttpContext context, string serviceName, string serviceType)
    {
      string s = serviceName.Substring(serviceName.LastIndexOf('/') + 1);
      href.AppendFormat("/{0}/{1}", HttpUtility.UrlEncode(s), serviceType);
      context.Response.Write(string.Format("> <a href=\"{0}\">{1} ({2})</a> ", href, HttpUtility.HtmlEncode(s), serviceType));
    }
    /// <summary>
    /// Uses the item both as the path segment and as the link text.
    /// </summary>
    private static StringBuilder WriteServiceItem(StringBuilder href, HttpContext context, string item)
    {
      return WriteServiceItem(href, context, item, item);
    }
    /// <summary>
    /// Changes the caller's builder in place and returns it, so a caller that ignores the result
    /// still has the extended href.
    /// </summary>
    private static StringBuilder WriteServiceItem(StringBuilder href, HttpContext context, string item, string displayName)
    {
      href.AppendFormat("/{0}", RestUtils.UrlEncode(item));
      context.Response.Write(string.Format("> <a href=\"{0}\">{1}</a> ", href, HttpUtility.HtmlEncode(displayName)));
      return href;
    }

    /// <summary>
    /// Returns nothing, so the trail ends at the geometry service link.
    /// </summary>
    internal static void WriteGeometryServerBreadcrumbs(GeometryServer.GeometryServerRequestHandler handler)
    {
      StringBuilder sb = WriteFolderBreadcrumbs(handler);
      WriteServerHref(sb, handler.Context, handler.GeometryServiceName, "GeometryServer");
    }

    internal static StringBuilder WriteImageServerBreadcrumbs(ImageServerRequestHandler handler)
    {
      StringBuilder sb = WriteFolderBreadcrumbs(handler);
      WriteServerHref(sb, handler.Context, handler.ServiceName, "ImageServer");
      return sb;
    }

    internal static StringBuilder WriteGlobeServerBreadcrumbs(GlobeServerRequestHandler handler)
    {
      StringBuilder sb = WriteFolderBreadcrumbs(handler);
      WriteServerHref(sb, handler.Context, handler.ServiceName, "GlobeServer");
      return sb;
    }

    /// <summary>
    /// The layer link is written only when LayerInfo is set.
    /// </summary>
    internal static void WriteGlobeLayerBreadcrumbs(GlobeLayerRequestHandler handler)
    {
      StringBuilder sb = WriteGlobeServerBreadcrumbs(handler);
      if (handler.LayerInfo != null)
      {
        WriteServiceItem(sb, handler.Context, handler.LayerID.ToString(), handler.LayerName);
      }
    }

    internal static StringBuilder WriteGeoDataServerBreadcrumbs(GeoDataServerRequestHandler handler)
    {
      StringBuilder sb = WriteFolderBreadcrumbs(handler);
      WriteServerHref(sb, handler.Context, handler.ServiceName, "GeoDataServer");
      return sb;
    }

    /// <summary>
    /// The version link's path is "versions/&lt;name&gt;" and its text is just the name; an empty
    /// name adds no link.
    /// </summary>
    internal static void WriteGeoDataVersionBreadcrumbs(GeoDataVersionRequestHandler handler)
    {
      StringBuilder sb = WriteGeoDataServerBreadcrumbs(handler);
      if (!string.IsNullOrEmpty(handler.VersionName))
      {
        WriteServiceItem(sb, handler.Context, string.Format("{0}/{1}", "versions", handler.VersionName), handler.VersionName);
      }
    }

    internal static void WriteGeoDataReplicaBreadcrumbs(GeoDataReplicaRequestHandler handler)
    {
      StringBuilder sb = WriteGeoDataServerBreadcrumbs(handler);
      if (!string.IsNullOrEmpty(handler.ReplicaName))
      {
        // The replica link follows the same pattern, with the segment "replicas/<name>".
        WriteServiceItem(sb, handler.Context, string.Format("{0}/{1}", "replicas", handler.ReplicaName), handler.ReplicaName);
      }
    }

    internal static StringBuilder WriteMobileServerBreadcrumbs(MobileServer.MobileServerRequestHandler handler)
    {
      StringBuilder sb = WriteFolderBreadcrumbs(handler);
      WriteServerHref(sb, handler.Context, handler.ServiceName, "MobileServer");
      return sb;
    }

    internal static StringBuilder WriteMobileLayerBreadcrumbs(MobileServer.MobileLayerRequestHandler handler)
    {
      StringBuilder sb = WriteMobileServerBreadcrumbs(handler);
      // The layer link is written only when LayerInfo is set; otherwise the href still ends at the
      // mobile service.
      if (handler.LayerInfo != null)
      {
        sb = WriteServiceItem(sb, handler.Context, handler.LayerID.ToString(), handler.LayerName);
      }
      return sb;
    }
    /// <summary>
    /// The server info page gets only the Home and folder links, with no service link.
    /// </summary>
    internal static StringBuilder WriteServerInfoBreadcrumbs(ServerInfo.ServerInfoRequestHandler handler)
    {
      StringBuilder sb = WriteFolderBreadcrumbs(handler);
      return sb;
    }
    #endregion

  }
}
