/*
 * Writes the details of one geodatabase version, read from the request handler, as a JSON object
 * with its name, description, timestamps, access level, parent, children and ancestors, and
 * reports a missing version as a 404 REST error.
 */
using System.Web;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.GeoDataServer
{
  internal class GeoDataVersionJsonFormatter : JsonFormatter
  {
    /// <summary>
    /// Kept with its concrete type so that VersionInfo and VersionName can be read.
    /// </summary>
    private GeoDataVersionRequestHandler handler;

    public GeoDataVersionJsonFormatter(GeoDataVersionRequestHandler handler)
      : base(handler)
    {
      this.handler = handler;
    }


    protected override void WriteJsonResponse()
    {
      using (JsonWriter jsonWriter = GetJsonWriter())
      {
        jsonWriter.StartObject();

        GPVersionInfo versionInfo = handler.VersionInfo;

        // A null VersionInfo means the requested version was not found; the using block still
        // disposes the writer as the exception leaves it.
        if (versionInfo != null)
        {
          jsonWriter.WritePropertyIndented("name", versionInfo.VersionName);
          jsonWriter.AppendPropertyIndented("description", versionInfo.Description);
          jsonWriter.AppendPropertyIndented("created", versionInfo.Created);
          jsonWriter.AppendPropertyIndented("modified", versionInfo.Modified);
          // The access value is written as its enum member name, not its number.
          jsonWriter.AppendPropertyIndented("access", System.Enum.GetName(typeof(esriVersionAccess), versionInfo.Access));
          jsonWriter.AppendPropertyIndented("parentVersion", versionInfo.ParentName);
          jsonWriter.AppendArrayProperty<string>("childVersions", versionInfo.ChildrenNames, true);
          jsonWriter.AppendArrayProperty<string>("ancestorVersions", versionInfo.AncestorNames, true);
        }
        else
          throw new RestException(string.Format(GetString("Rest_VersionNotFound"), handler.VersionName), null, System.Net.HttpStatusCode.NotFound);

        jsonWriter.EndObjectIndented();
      }
    }
  }
}
