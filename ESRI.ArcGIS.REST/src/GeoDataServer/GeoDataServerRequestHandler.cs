/*
 * Base handler for geodata service requests. The constructor reads GeoDataServiceInfo, which loads
 * the service info from the cache or builds it on a cache miss; if that fails, an error is
 * recorded and CanExecute returns false. GetProxy creates a server proxy wired to the handler's
 * ETag callback and ETag to match.
 */
using System;
using System.Web;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.Server;
using ESRI.ArcGIS.ADF.Connection.AGS;

namespace ESRI.ArcGIS.REST.GeoDataServer
{
  internal class GeoDataServerRequestHandler : RequestHandler
  {
    private string geoDataServiceName;
    private GeoDataServiceInfo geoDataServiceInfo;

    public GeoDataServerRequestHandler(HttpContext context, string folder, string serviceName)
      : base(context, folder)
    {
      geoDataServiceName = serviceName;

      // Reading the property here forces the load, so a missing or unreachable service is reported
      // before any operation runs.
      if (this.GeoDataServiceInfo == null) 
      {
        string message = string.Format(GetString("Rest_ServiceNotAvailable"), geoDataServiceName, "GeoDataServer");
        Errors.Add(message);
      }
    }

    public override bool CanExecute()
    {
      return Errors.Count <= 0;
    }

    public string ServiceName
    {
      get { return geoDataServiceName; }
    }

    public string ServiceDescription
    {
      get { return this.GeoDataServiceInfo.Description; }
    }

    protected override ResponseFormatter GetFormatter()
    {
      switch (Format)
      {
        case "html":
          return new GeoDataServerHtmlFormatter(this);
        case "json":
          return new GeoDataServerJsonFormatter(this);
        default:
          GeoDataServerHtmlFormatter formatter = new GeoDataServerHtmlFormatter(this);
          formatter.RestException = RequestHandlerUtils.GetInvalidFormatException();
          return formatter;
      }
    }

    public override string HelpPage
    {
      get { return this.RestConfig.Help.GeoDataService.GeoDataServer; }
    }


    public GeoDataServerProxy GetProxy()
    {
      GeoDataServerProxy geodataServerProxy = GeoDataServerProxy.Create(this.RestConfig.GISServer.ServerName,
                                                       geoDataServiceName, Identity, GetUserInfo(), null);

      IETagSupport eTagobj = geodataServerProxy as IETagSupport;
      // The ETag hooks are set only when the proxy supports IETagSupport; otherwise the proxy is
      // returned without them.
      if (eTagobj != null)
      {
        eTagobj.SetETagCallBack(StoreETag);
        eTagobj.SetETagToMatch(etagToMatch);
      }

      return geodataServerProxy;
    }

    public GeoDataServiceInfo GeoDataServiceInfo
    {
      get
      {
        // MatchingETagException is rethrown so an ETag match still reaches the caller. Any other
        // failure returns null and leaves the field empty, so the next access tries again.
        if (geoDataServiceInfo == null)
        {
          try
          {
            GetServerInfo();
          }
          catch (MatchingETagException e)
          {
            throw e;
          }
          catch 
          {
            return null;
          }
        
        }

        return geoDataServiceInfo;
      }
    }

    private void GetServerInfo()
    {
      //if the service info is not in the cache, query the server to get the service info
      string cacheKey = string.Format("{0}.geoDataSvcInfokey", geoDataServiceName);
      // The key is the service name plus ".geoDataSvcInfokey", e.g. "Roads.geoDataSvcInfokey". On
      // a miss, the new info is stored and AddToCache's return value is kept.
      if (!ReadFromCache<GeoDataServiceInfo>(cacheKey, ref geoDataServiceInfo))
      {
        using (GeoDataServerProxy proxy = GetProxy())
        {
          GISServer gisServer = this.RestConfig.GISServer;
          geoDataServiceInfo = AddToCache<GeoDataServiceInfo>(cacheKey,
                                                            new GeoDataServiceInfo(gisServer.ServerName, ServiceName, Identity, GetUserInfo()));
        }
      }
    }

  }
}
