/*
 * Reads a network analysis service's route, service area and closest facility layer names, plus
 * its description, once in the constructor. It works over a server connection that is disposed
 * when done. Layer lookups that return null leave the matching list empty, and a failed
 * description lookup leaves the description null.
 */
using System.Collections.Generic;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.ADF.Connection.AGS;
using ESRI.ArcGIS.Server;

namespace ESRI.ArcGIS.REST.NAServer
{
  internal class NAServiceInfo
  {
    List<string> routeLayers = new List<string>();
    List<string> serviceAreaLayers = new List<string>();
    List<string> closestFacilityLayers = new List<string>();
    string description;
    List<string> extensions = new List<string>();
    
    public NAServiceInfo(string host, string serviceName, ADF.Identity identity, string userInfo)
    {
      // Errors from the connection or the layer name calls escape the constructor; only the
      // description step is guarded.
      using (AGSServerConnection connection = new AGSServerConnection(host, identity, userInfo, true, true))
      {
        IServerContext context = connection.ServerObjectManager.CreateServerContext(serviceName, "MapServer");

        using (NAServerDcomProxy proxy = new NAServerDcomProxy(context, true))
        {
          // Each call asks the same proxy for one layer type, so the three lists are filled
          // independently.
          string[] layers = proxy.GetNALayerNames(esriNAServerLayerType.esriNAServerRouteLayer);
          if (layers != null)
          {
            routeLayers.AddRange(layers);
          }

          string[] saLayers = proxy.GetNALayerNames(esriNAServerLayerType.esriNAServerServiceAreaLayer);
          if (saLayers != null)
          {
            serviceAreaLayers.AddRange(saLayers);
          }

          string[] cfLayers = proxy.GetNALayerNames(esriNAServerLayerType.esriNAServerClosestFacilityLayer);
          if (cfLayers != null)
          {
            closestFacilityLayers.AddRange(cfLayers);
          }
        }

        // The description is read after the proxy is disposed but while the connection is still
        // open.
        try
        {
          description = connection.ServerObjectManager.GetConfigurationInfo(serviceName,
            "MapServer").Description;
        }
        catch { }

      }
    }

    public List<string> RouteLayers
    {
      get{ return routeLayers; }
    }

    public List<string> ServiceAreaLayers
    {
      get{ return serviceAreaLayers; }
    }

    public List<string> ClosestFacilityLayers
    {
      get{ return closestFacilityLayers; }
    }

    public string Description
    {
      get{ return description; }
    }

    public List<string> Extensions
    {
      get{ return extensions; }
    }

  }
}
