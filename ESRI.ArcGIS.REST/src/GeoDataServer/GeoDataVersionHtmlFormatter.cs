/*
 * Renders an HTML page for one geodatabase version from the handler's VersionInfo. The header is
 * built once and cached, and falls back to a version-not-found message if building it throws. The
 * body lists the description, created and modified values and access, then links to the parent,
 * child and ancestor versions. Those links are built relative to the current request URL. A
 * missing version info raises a 404 RestException.
 */
using System;
using System.Collections.Generic;
using System.Net;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.ADF.Web.DataSources;

namespace ESRI.ArcGIS.REST.GeoDataServer
{
  internal class GeoDataVersionHtmlFormatter : HtmlFormatter
  {
    private GeoDataVersionRequestHandler handler;
    private String header;

    public GeoDataVersionHtmlFormatter(GeoDataVersionRequestHandler handler): base(handler) 
    {
      this.handler = handler;
    }

    protected override String Header
    {
      get
      {
        // The header is computed on first access only and reused afterwards.
        if (header == null)
        {
          try
          {
            header = String.Format(GetString("Rest_GenericValue"), GetString("Rest_Version"), handler.VersionName);
          }
          catch
          {
            // Any exception while building the header switches it to the localized
            // version-not-found text for the requested name.
            header = String.Format(GetString("Rest_ErrorVersionNotFound"), handler.VersionName);
          }
        }
        return header;
      }
    }

    protected override void WriteBody()
    {
      // When errors exist, the body stays empty.
      if (Errors.Count > 0)
        return;

      GPVersionInfo versionInfo = handler.VersionInfo;
      if (versionInfo != null)
      {
        WritePropertyLoc("Rest_Description", versionInfo.Description);
        WritePropertyLoc("Rest_Created", versionInfo.Created);
        WritePropertyLoc("Rest_Modified", versionInfo.Modified);
        WritePropertyLoc("Rest_Access", esriVersionAccess.GetName(typeof(esriVersionAccess), versionInfo.Access));

        // Strips the last path segment of the raw URL, so "/…/versions/sde.A" gives "/…/versions"
        // and related versions link as siblings. The result is HTML-encoded.
        String hrefStart = System.Web.HttpUtility.HtmlEncode(handler.RawUrl.Substring(0, handler.RawUrl.LastIndexOf("/")));
        String parentVersion = "";
        // Generate link for parent version
        if (!string.IsNullOrEmpty(versionInfo.ParentName))
        {
          parentVersion = String.Format("<a href=\"{0}/{1}\">{2}</a> ", hrefStart, versionInfo.ParentName, versionInfo.ParentName);
        }
        WritePropertyLoc("Rest_ParentVersion", parentVersion);

        // Generate link for children
        WriteListPropertyLoc("Rest_ChildVersions", GetVersions(versionInfo.ChildrenNames, hrefStart));

        // Generate link for ancestors
        WriteListPropertyLoc("Rest_AncestorVersions", GetVersions(versionInfo.AncestorNames, hrefStart));

      }
      else
      {
        // A null version info is reported as 404 Not Found.
        throw new RestException(String.Format(GetString("Rest_VersionNotFound"), handler.VersionName), null, HttpStatusCode.NotFound);
      }
    }

    /// <summary>
    /// Returns an empty list for null or empty names, otherwise one anchor per name, each followed
    /// by a space.
    /// </summary>
    private List<String> GetVersions(String[] names, String hrefStart)
    {
      List<String> list = new List<string>();
      if (names != null && names.Length > 0)
      {
        foreach (String name in names)
        {
          list.Add(String.Format("<a href=\"{0}/{1}\">{2}</a> ", hrefStart, name, name));
        }
      }
      return list;
    }

    protected override void WriteBreadcrumbs()
    {
      BreadcrumbWriter.WriteGeoDataVersionBreadcrumbs(handler);
    }
  }
}
