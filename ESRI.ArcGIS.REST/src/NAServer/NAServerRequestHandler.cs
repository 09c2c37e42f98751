/*
 * Serves REST requests for a network analysis service and for one network layer within it. Each
 * handler's constructor loads the service or layer description through a lazy property. That
 * property reads the shared cache first, and otherwise builds the info object and stores it. A
 * failed load becomes an entry in Errors, which CanExecute checks. The public properties pass that
 * info to the HTML and JSON formatters chosen by the f parameter. Proxies from GetProxy report
 * ETags back through StoreETag and carry the incoming If-None-Match value, so an unchanged
 * resource can end in a 304.
 */
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.REST.NAServer;
using System.Web;

using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.NAServer
{
    class NAServerRequestHandler : RequestHandler
    {
        private string serviceName;
        private NAServiceInfo naServiceInfo;

        public NAServerRequestHandler(HttpContext context, string folder, string NAServiceName)
            : base(context, folder)
        {
            // The name must be stored before NAServiceInfo is read, because both the cache key and
            // the info lookup are built from it.
            serviceName = NAServiceName;
            // A null here means the lookup threw something other than an ETag match, so the
            // service is reported as unavailable instead of failing the constructor.
            if (NAServiceInfo == null)
            {
                string error = string.Format(GetString("Rest_ServiceNotAvailable"), serviceName, "NAServer");
                Errors.Add(error);
            }
        }

        public override bool CanExecute()
        {
            // True only when no constructor in the handler chain recorded an error.
            return (Errors.Count <= 0);
        }
        public string NAServiceName
        {
            get
            {
                return serviceName;
            }
        }
        public string ServiceDescription
        {
            get
            {
                return NAServiceInfo.Description;
            }
        }
        public List<string> RouteLayers
        {
            get
            {
                return NAServiceInfo.RouteLayers;
            }
        }
        public List<string> ServiceAreaLayers
        {
            get
            {
                return NAServiceInfo.ServiceAreaLayers;
            }
        }
        public List<string> ClosestFacilityLayers
        {
            get
            {
                return NAServiceInfo.ClosestFacilityLayers;
            }
        }

        protected override ResponseFormatter GetFormatter()
        {
            switch (Format)
            {
                case ("html"):
                    return new NAServerHtmlFormatter(this);
                case ("json"):
                    return new NAServerJsonFormatter(this);
                // Any value other than html or json still gets an HTML page, but one carrying the
                // invalid-format error.
                default:
                    NAServerHtmlFormatter f = new NAServerHtmlFormatter(this);
                    f.RestException = RequestHandlerUtils.GetInvalidFormatException();
                    return f;
            }
        }

        public override string HelpPage
        {
            get
            {
                return RestConfig.Help.NAService.NAServer;
            }
        }

        protected NAServerProxy GetProxy()
        {
            NAServerProxy proxy = NAServerProxy.Create(this.RestConfig.GISServer.ServerName, serviceName, Identity, GetUserInfo(), null);
            // Only proxies that implement IETagSupport take part in ETag handling; any other proxy
            // is returned without the callback or match value.
            IETagSupport eTagSupport = proxy as IETagSupport;
            if (eTagSupport != null)
            {
                // StoreETag keeps the proxy's reported ETag in lastETag, which the base class
                // writes as the response header in dynamic cache mode. etagToMatch gives the proxy
                // the client's If-None-Match value, so a match can surface as
                // MatchingETagException.
                eTagSupport.SetETagCallBack(new ETagCallBackType(this.StoreETag));
                eTagSupport.SetETagToMatch(etagToMatch);
            }
            return proxy;
        }
        protected NAServiceInfo NAServiceInfo
        {
            get
            {
                // Loaded once per handler. A null from a failed load is not remembered, so every
                // later read tries the lookup again.
                if (naServiceInfo == null)
                {
                    try
                    {
                        GetNAServiceInfo();
                    }
                    catch (ESRI.ArcGIS.ADF.ArcGISServer.MatchingETagException eEx)
                    {
                        // An ETag match is not a failure: it is passed up so ProcessRequest can
                        // answer 304 Not Modified.
                        throw eEx;
                    }
                    catch
                    {
                        // Any other failure is reported as null, which the constructor turns into
                        // a service-unavailable error.
                        return null;
                    }
                }
                return naServiceInfo;
            }
        }

        private void GetNAServiceInfo()
        {
            // There is one shared-cache entry per service name; for example, service Route gives
            // the key "Route.NAServiceInfokey", so all requests for that service reuse the cached
            // info.
            string cacheKey = string.Format("{0}.NAServiceInfokey", serviceName);
            if (!this.ReadFromCache<NAServiceInfo>(cacheKey, ref naServiceInfo))
            {
                GISServer server = this.RestConfig.GISServer;
                // On a miss, the info is built against the configured GIS server with this
                // request's identity and user info. The value AddToCache returns is the one kept.
                naServiceInfo = AddToCache<NAServiceInfo>(cacheKey, new NAServiceInfo(server.ServerName, serviceName, Identity, GetUserInfo()));
            }
        }

    }

    /// <summary>
    /// Narrows the service handler to one network layer. The base constructor runs first, so a
    /// missing service is already in Errors before the layer is looked up.
    /// </summary>
    class NAServerLayerRequestHandler : NAServerRequestHandler
    {
        private string layerName;
        private NAServiceLayerInfo naServiceLayerInfo;

        public NAServerLayerRequestHandler(HttpContext context, string folder, string NAServiceName, string layerName)
            : base(context, folder, NAServiceName)
        {
            // Set before NAServiceLayerInfo is read, because the layer cache key and lookup use
            // it.
            this.layerName = layerName;
            if (NAServiceLayerInfo == null)
            {
                // This message is a literal string, unlike the service error, which comes from a
                // resource string.
                string error = string.Format("Network Layer '{0}' not found.", LayerName);
                this.Errors.Add(error);
            }
        }
        public string LayerName
        {
            get
            {
                return layerName;
            }
        }
        public NAServerNetworkDescription Description
        {
            get
            {
                // Reads the field directly and relies on the constructor's lookup having filled
                // it.
                return naServiceLayerInfo.Description;
            }
        }
        public NAServerSolverParams DefaultSolverParams
        {
            get
            {
                return naServiceLayerInfo.SolverParams;
            }
        }

        public esriNAServerLayerType LayerType
        {
            get
            {
                // The layer kind is inferred from the runtime type of the default solver
                // parameters. A type matching none of the three raises a RestException with status
                // 500.
                if(DefaultSolverParams is NAServerRouteParams)
                    return esriNAServerLayerType.esriNAServerRouteLayer;
                else if(DefaultSolverParams is NAServerClosestFacilityParams)
                    return esriNAServerLayerType.esriNAServerClosestFacilityLayer;
                else if(DefaultSolverParams is NAServerServiceAreaParams)
                    return esriNAServerLayerType.esriNAServerServiceAreaLayer;
                else
                    throw new RestException("Unknown service layer type",null, System.Net.HttpStatusCode.InternalServerError);
            }
            
        }

        protected override ResponseFormatter GetFormatter()
        {
            switch (Format)
            {
                case ("html"):
                    return new NAServerLayerHtmlFormatter(this);
                case ("json"):
                    return new NAServerLayerJsonFormatter(this);
                default:
                    NAServerLayerHtmlFormatter f = new NAServerLayerHtmlFormatter(this);
                    f.RestException = RequestHandlerUtils.GetInvalidFormatException();
                    return f;
            }
        }

        public override string HelpPage
        {
            get
            {
                return RestConfig.Help.NAService.NALayer;
            }
        }
        protected NAServiceLayerInfo NAServiceLayerInfo
        {
            get
            {
                // Same loading rules as the service info: ETag matches propagate, and any other
                // failure yields null, which the constructor reports as a missing layer.
                if (naServiceLayerInfo == null)
                {
                    try
                    {
                        GetNAServiceLayerInfo();
                    }
                    catch (ESRI.ArcGIS.ADF.ArcGISServer.MatchingETagException eEx)
                    {
                        throw eEx;
                    }
                    catch
                    {
                        return null;
                    }
                }
                return naServiceLayerInfo;
            }
        }
        private void GetNAServiceLayerInfo()
        {
            // Keyed by service and layer together; for example, service Network and layer Route
            // give "Network_Route.NAServiceLayerInfokey", so layers with the same name in
            // different services get separate entries.
            string cacheKey = string.Format("{0}_{1}.NAServiceLayerInfokey", NAServiceName, layerName);
            if (!this.ReadFromCache<NAServiceLayerInfo>(cacheKey, ref naServiceLayerInfo))
            {
                GISServer server = this.RestConfig.GISServer;
                naServiceLayerInfo = AddToCache<NAServiceLayerInfo>(cacheKey, new NAServiceLayerInfo(server.ServerName, NAServiceName, layerName, Identity, GetUserInfo()));
            }
        }
    }
}
