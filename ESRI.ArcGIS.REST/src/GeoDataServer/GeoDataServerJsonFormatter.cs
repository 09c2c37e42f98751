/*
 * Writes a GeoData service's description as one JSON object. The object holds the service
 * description, the workspace type's enum name, the default working version, and arrays of version
 * names and replica names. When the handler has no service info, only an empty object is written.
 */
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.GeoDataServer
{
  internal class GeoDataServerJsonFormatter : JsonFormatter
  {
    private GeoDataServerRequestHandler handler;

    public GeoDataServerJsonFormatter(GeoDataServerRequestHandler handler)
      : base(handler)
    {
      this.handler = handler;
    }

    protected override void WriteJsonResponse()
    {
      using (JsonWriter writer = GetJsonWriter())
      {
        writer.StartObject();

        GeoDataServiceInfo si = handler.GeoDataServiceInfo;
        if (si != null)
        {
          writer.WritePropertyIndented("serviceDescription", handler.ServiceDescription);
          writer.AppendPropertyIndented("workspaceType",
              Enum.GetName(typeof(esriWorkspaceType), si.WorkspaceType));
          writer.AppendPropertyIndented("defaultWorkingVersion", si.DefaultWorkingVersion);
          writer.AppendArrayProperty<string>("versions", GetVersions(si), true);
          writer.AppendArrayProperty<string>("replicas", GetReplicas(si), true);
        }
        writer.EndObjectIndented();
      }
    }

    /// <summary>
    /// Returns an empty list, never null, when the service reports no versions; GetReplicas does
    /// the same for replicas.
    /// </summary>
    private List<string> GetVersions(GeoDataServiceInfo si)
    {
      List<string> names = new List<string>();
      if (si.Versions != null && si.Versions.Length > 0)
      {
        foreach (GPVersionInfo v in si.Versions)
        {
          names.Add(v.VersionName);
        }
      }
      return names;
    }

    private List<string> GetReplicas(GeoDataServiceInfo si)
    {
      List<string> names = new List<string>();
      if (si.Replicas != null && si.Replicas.Length > 0)
      {
        foreach (GPReplica v in si.Replicas)
        {
          names.Add(v.Name);
        }
      }
      return names;
    }
  }
}
