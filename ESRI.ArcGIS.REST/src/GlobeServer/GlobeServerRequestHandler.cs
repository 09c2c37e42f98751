/*
 * Serves a GlobeServer service resource. The constructor loads the service description through the
 * GlobeServiceInfo property, which reads it from the cache or builds and caches it. When that
 * fails, the constructor records a service-unavailable error, and CanExecute then refuses
 * execution. The service properties and the formatters read from the loaded info, and GetProxy
 * opens a connection for further server calls.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Caching;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.GlobeServer
{
    internal class GlobeServerRequestHandler : RequestHandler
	{
		string serviceName;
		GlobeServiceInfo globeServiceInfo;

		public GlobeServerRequestHandler(HttpContext context, string folder, string serviceName) : base(context,folder)
		{
			this.serviceName = serviceName;

            if (this.GlobeServiceInfo == null)
			{
				string error = string.Format(GetString("Rest_ServiceNotAvailable"), serviceName, "GlobeServer");
				Errors.Add(error);
			}
		}

		public override bool CanExecute()
		{
			return (Errors.Count <= 0);
		}

		#region Service Source members
		public string ServiceName
		{
			get { return serviceName; }
		}


		/// <summary>
		/// Like LayerNodes and ServiceDescription, this reads GlobeServiceInfo without a null
		/// check, so it is only usable when the constructor found the service.
		/// </summary>
		public GlobeLayerInfo[] GlobeLayerInfos
		{
           get { return  GlobeServiceInfo.GlobeLayerInfos; }
		}

        public List<LayerNode> LayerNodes
        {
			get { return GlobeServiceInfo.LayerNodes; }
		}

		public string ServiceDescription
		{
            get { return GlobeServiceInfo.Description; }
		}

		#endregion

        protected override ResponseFormatter GetFormatter()
		{
			switch (Format)
			{
				case "html":
                    return new GlobeServerHtmlFormatter(this);
				case "json":
                    return new GlobeServerJsonFormatter(this);
                case "lyr":
                    return new GlobeServerArcGlobeFormatter(this);
                case "nmf":
                    return new GlobeServerArcGISExplorerFormatter(this);
			}

			return new GlobeServerHtmlFormatter(this){RestException=RequestHandlerUtils.GetInvalidFormatException()};
		}

		public override string HelpPage
		{
            get { return this.RestConfig.Help.GlobeService.GlobeServer; }
		}

		public GlobeServerProxy GetProxy()
		{
            GlobeServerProxy proxy = GlobeServerProxy.Create(this.RestConfig.GISServer.ServerName, serviceName, this.Identity, GetUserInfo(), null);

            // ETag handling is wired only when the proxy supports it. The callback stores the
            // response ETag, and the handler's etag to match is passed along.
            IETagSupport tagSupport = proxy as IETagSupport;
			if (tagSupport != null)
			{
				tagSupport.SetETagCallBack(new ETagCallBackType(StoreETag));
				tagSupport.SetETagToMatch(etagToMatch);
			}
			return proxy;
		}
              
		internal GlobeServiceInfo GlobeServiceInfo
        {
            get
            {
                // Any failure other than an ETag match returns null without caching anything, so
                // the next read tries again.
                if (globeServiceInfo == null)
                {
                    try
                    {
						GetGlobeServiceInfo();
                    }
					catch (MatchingETagException ex)
					{
						throw ex;
					}
					catch
					{
						return null;
					}
                }

                return globeServiceInfo;
            }
        }

		private void GetGlobeServiceInfo()
		{
			// Set the key for the current service.
			string cacheKey = string.Format("{0}.GlobeServiceInfokey", serviceName);

			if (!ReadFromCache<GlobeServiceInfo>(cacheKey, ref this.globeServiceInfo))
			{
                GISServer gisServer = this.RestConfig.GISServer;
                this.globeServiceInfo = AddToCache<GlobeServiceInfo>(cacheKey, new GlobeServiceInfo(gisServer.ServerName, ServiceName, Identity, GetUserInfo()));
            }
		}

	}
}
