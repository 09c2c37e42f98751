/*
 * Holds a snapshot of a geodata service, taken once in the constructor over a new server
 * connection. The workspace type is always read. The default working version, versions and
 * replicas are read only for a remote database workspace and stay null otherwise. Extensions and
 * description are read on a best-effort basis.
 */
using System.Collections.Generic;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.ADF.Connection.AGS;
using ESRI.ArcGIS.Server;

namespace ESRI.ArcGIS.REST.GeoDataServer
{
  internal class GeoDataServiceInfo
  {
    private esriWorkspaceType workspaceType;
    private string defaultWorkingVersion;
    private GPVersionInfo[] versions;
    private GPReplica[] replicas;
    private string description;
    private List<string> extensions = new List<string>();

    public GeoDataServiceInfo(string host, string serviceName, ADF.Identity identity, string userInfo)
    {
      AGSServerConnection connection = new AGSServerConnection(host, identity, userInfo, true);
      IServerContext context = connection.ServerObjectManager.CreateServerContext(serviceName, "GeoDataServer");

      using (GeoDataServerDcomProxy proxy = new GeoDataServerDcomProxy(context, true))
      {
        // An error from these proxy calls escapes the constructor, unlike the two guarded steps
        // below.
        workspaceType = proxy.GetWrappedWorkspaceType();

        if (workspaceType == esriWorkspaceType.esriRemoteDatabaseWorkspace)
        {
          defaultWorkingVersion = proxy.GetDefaultWorkingVersion();
          versions = proxy.GetVersions();
          replicas = proxy.GetReplicas();
        }

        // Failures here are swallowed and leave Extensions empty; the description step below still
        // runs.
        try
        {
          System.Collections.Specialized.StringCollection supportedExtensions =
            connection.GetExtensionsForServerObject(serviceName, "GeoDataServer");

          foreach (string str in supportedExtensions)
          {
            extensions.Add(str);
          }
        }
        catch { }

        // On failure the description stays null rather than failing the whole constructor.
        try
        {
          description = connection.ServerObjectManager.GetConfigurationInfo(serviceName, "GeoDataServer").Description;
        }
        catch { }
      }

    }

    public esriWorkspaceType WorkspaceType
    {
      get { return workspaceType; }
    }

    public string DefaultWorkingVersion
    {
      get { return defaultWorkingVersion; }
    }

    public GPVersionInfo[] Versions
    {
      get { return versions; }
    }

    public GPReplica[] Replicas
    {
      get { return replicas; }
    }

    public string Description
    {
      get { return description; }
    }

    public List<string> Extensions
    {
      get { return extensions; }
    }
  }
}
