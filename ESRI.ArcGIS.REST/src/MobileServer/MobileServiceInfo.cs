/*
 * Gathers a mobile service's description, mobile map info and web capabilities once, in the
 * constructor, over a new server connection and a MapServer server context. Each part is read on a
 * best-effort basis. Failures are swallowed, leaving the map info null, the description null or
 * the capabilities empty.
 */
using System;
using System.Collections.Generic;

using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.ADF.Connection.AGS;
using ESRI.ArcGIS.Server;

namespace ESRI.ArcGIS.REST.MobileServer
{
  internal class MobileServiceInfo
  {
    private List<string> capabilities;
    private string description;
    private MobileMapInfo mapInfo;

    public MobileServiceInfo(string host, string serviceName, ADF.Identity identity, string userInfo)
    {
      capabilities = new List<string>();
      AGSServerConnection connection = new AGSServerConnection(host, identity, userInfo, true);
      IServerContext context = connection.ServerObjectManager.CreateServerContext(serviceName, Constants.MapServer);

      using (MobileServerDcomProxy mobileProxy = new MobileServerDcomProxy(context))
      {
        //mapInfo
        try
        {
          mapInfo = mobileProxy.GetMobileMapInfo(); 
        }
        catch {}

        try
        {
          // Description and capabilities share one guarded block, so a failure after the
          // description is read still keeps the description.
          IServerObjectConfigurationInfo2 configInfo2 = (IServerObjectConfigurationInfo2)connection.ServerObjectManager.GetConfigurationInfo(serviceName, Constants.MapServer);

          //description
          description = configInfo2.Description;

          ESRI.ArcGIS.esriSystem.IPropertySet extensionInfo = configInfo2.get_ExtensionInfo(Constants.MobileServer);
          string strWebCapabilities = (string)extensionInfo.GetProperty("WebCapabilities");
          if (!string.IsNullOrEmpty(strWebCapabilities)) 
          {
            // The comma list is split, trimmed and stripped of empty entries, e.g. "Query, ,Data"
            // gives Query and Data.
            string[] arrCapabilities = strWebCapabilities.Split(',');
            foreach (string capability in arrCapabilities)
            {
              string cap = capability.Trim();
              if (!string.IsNullOrEmpty(cap)) 
              {
                capabilities.Add(cap);
              }
            }
          }

        }
        catch { }
       
      }
      
    }

    public string ServiceDescription
    {
      get { return description; }
    }

    public string DefaultMapName
    {
      // Dereferences mapInfo, so it needs GetMobileMapInfo to have succeeded.
      get { return mapInfo.Name; }
    }

    public List<string> Capabilities
    {
      get { return capabilities; }
    }

    public MobileMapInfo MapInfo
    {
      get { return mapInfo; }
    }

  }
}
