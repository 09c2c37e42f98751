/*
 * Handles a request for a mobile service resource. Its service info is loaded on first access and
 * kept in the shared cache under a key built from the service name. The constructor touches
 * ServiceInfo at once, so a service that cannot be loaded is recorded in Errors, and CanExecute
 * then refuses. GetProxy creates a mobile server proxy and, when the proxy supports it, wires in
 * ETag storing and matching.
 */
using System;
using System.Web;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.MobileServer
{
  internal class MobileServerRequestHandler : RequestHandler
  {
    /// <summary>
    /// serviceName must be set before ServiceInfo is read, because both the cache key and the info
    /// request use it.
    /// </summary>
    public MobileServerRequestHandler(HttpContext context, string folder, string ServiceName)
      : base(context, folder)
    {
      this.serviceName = ServiceName;
 
      if (ServiceInfo == null)
      {
        string strServiceNotAvailable = string.Format(GetString("Rest_ServiceNotAvailable"), ServiceName, "MobileServer");
        Errors.Add(strServiceNotAvailable);
      }
    }

    public override bool CanExecute()
    {
      return (Errors.Count <= 0);
    }

    public string ServiceName
    {
      get { return serviceName; }
    }

    public string MapName
    {
      get { return ServiceInfo.DefaultMapName; }
    }

    public MobileMapInfo MapInfo
    {
      get { return ServiceInfo.MapInfo; }
    }

    public MobileLayerInfo[] MapLayerInfos
    {
      get { return MapInfo.MobileLayerInfos; }
    }

    protected override ResponseFormatter GetFormatter()
    {
      switch (Format)
      {
        case "html":
          return new MobileServerHtmlFormatter(this);
        case "json":
          return new MobileServerJsonFormatter(this);
        default:
          return new MobileServerHtmlFormatter(this)
          {
            RestException =
              RequestHandlerUtils.GetInvalidFormatException()
          };
      }
    }

    public override string HelpPage
    {
      get { return RestConfig.Help.MobileService.MobileServer; }
    }
    private string serviceName;
    /// <summary>
    /// The proxy is built for the configured server with the caller's identity and user info.
    /// </summary>
    public MobileServerProxy GetProxy()
    {
      MobileServerProxy proxy = MobileServerProxy.Create(this.RestConfig.GISServer.ServerName, serviceName, Identity, GetUserInfo(), null);
      IETagSupport etagsupport = proxy as IETagSupport;
      if (etagsupport != null)
      {
        etagsupport.SetETagCallBack(StoreETag);
        etagsupport.SetETagToMatch(etagToMatch);
      }
      return proxy;
    }

    /// <summary>
    /// An ETag match is rethrown. Any other load failure is logged and returns null without storing
    /// anything, so the next access tries to load again.
    /// </summary>
    public MobileServiceInfo ServiceInfo
    {
      get
      {
        if (mobileServiceInfo == null)
        {
          try
          {
            GetMobileServiceInfo();
          }
          catch (MatchingETagException me)
          {
            throw me;
          }
          catch (Exception e)
          {            
            Logger.Error("Couldn't get mobile service info", e);
            return null;
          }
        }
        return mobileServiceInfo;
      }
    }
    private MobileServiceInfo mobileServiceInfo;

    public override ResponseCacheMode ResponseCacheMode
    {
      get { return ResponseCacheMode.STATIC; }
    }

    /// <summary>
    /// For example, service "Roads" uses the key "Roads.MobileServiceInfokey". A cached copy is
    /// used when present; otherwise a new one is built and stored.
    /// </summary>
    private void GetMobileServiceInfo()
    {
      string cacheKey = string.Format("{0}.MobileServiceInfokey", serviceName);
      if (!ReadFromCache<MobileServiceInfo>(cacheKey, ref mobileServiceInfo))
      {
        mobileServiceInfo = AddToCache(cacheKey, new MobileServiceInfo(RestConfig.GISServer.ServerName, serviceName, Identity, GetUserInfo()));
      }
    }
  }
}
