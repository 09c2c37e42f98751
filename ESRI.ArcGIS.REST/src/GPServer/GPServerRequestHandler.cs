/*
 * Looks up a named geoprocessing service for a REST request and exposes its description, tasks,
 * result map server name and execution type to the formatters. The service description is loaded
 * lazily on first access through a per-service cache entry, so the constructor's check both loads
 * it and decides whether the request can run. GetFormatter picks an HTML or JSON formatter from
 * the requested format. GetProxy builds a service proxy that is wired to this handler's ETag
 * storing callback and to the ETag to match.
 */
using System;

using System.Collections.Generic;
using System.Web;
using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.Server;

namespace ESRI.ArcGIS.REST.GPServer
{
    internal class GPServerRequestHandler : RequestHandler
    {
        private string serviceName;
        private GPServiceInfo gpServiceInfo;

        /// <summary>
        /// Reading GPServiceInfo here triggers the lazy load. A null result adds a localized
        /// "service not available" error, which later makes CanExecute return false.
        /// </summary>
        public GPServerRequestHandler(HttpContext context, string folder, string GPServiceName)
            : base(context, folder)
        {
            this.serviceName = GPServiceName;
            if (this.GPServiceInfo == null)
            {
                string msg = string.Format(GetString("Rest_ServiceNotAvailable"), serviceName, "GPServer");
                Errors.Add(msg);

            }
           
        }

        /// <summary>
        /// Any error recorded by this constructor, or by a derived constructor, blocks execution.
        /// </summary>
        public override bool CanExecute()
        {
            return Errors.Count <= 0;
        }

        public string GPServiceName
        {
            get {return serviceName; }
        }

        /// <summary>
        /// This property and the ones below dereference GPServiceInfo directly, so they should only
        /// be read after CanExecute has returned true; when loading failed, GPServiceInfo is null.
        /// </summary>
        public string ServiceDescription
        {
            get { return GPServiceInfo.Description; }
        }

        public List<GPToolInfo> Tasks
        {
            get
            {
                return GPServiceInfo.Tasks;
            }
        }

        public string ResultMapServerName
        {
            get { return GPServiceInfo.ResultMapServerName; }
        }

        public esriExecutionType ExecutionType
        {
            get { return GPServiceInfo.ExecutionType; }
        }


        /// <summary>
        /// An unrecognized format still gets an HTML formatter, but one that carries the
        /// invalid-format exception, so the caller receives an error page rather than no formatter.
        /// </summary>
        protected override ResponseFormatter GetFormatter()
        {
            switch (Format)
            {
                case "html":
                    return new GPServerHtmlFormatter(this);
                case "json":
                    return new GPServerJsonFormatter(this);
                default:
                    return new GPServerHtmlFormatter(this) { RestException = RequestHandlerUtils.GetInvalidFormatException() };
            }

        }

        public override string HelpPage
        {
            get {
                return RestConfig.Help.GPService.GPServer;
            }
        }

        public GPServerProxy GetProxy()
        {
            // The proxy is created for the configured GIS server and this service, and uses the
            // request's identity and user info.
            GPServerProxy proxy = GPServerProxy.Create(this.RestConfig.GISServer.ServerName, serviceName, this.Identity, this.GetUserInfo(), null);
            IETagSupport support = proxy as IETagSupport;
            if (support != null)
            {
                support.SetETagCallBack(new ETagCallBackType(this.StoreETag));
                support.SetETagToMatch(this.etagToMatch);
            }
            return proxy;
        }

        /// <summary>
        /// A failed load leaves the field null, so every later access tries to load again.
        /// </summary>
        public GPServiceInfo GPServiceInfo
        {
            get
            {
                if (gpServiceInfo == null)
                {
                    try
                    {
                        GetGPServiceInfo();

                       
                    }
                    catch (MatchingETagException me)
                    {
                        // A MatchingETagException reaches the caller. Any other exception is
                        // logged and turned into a null result.
                        throw me; // just pass this up the chain
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex.Message);
                        return null;
                    }
                }
                return gpServiceInfo;
            }
        }

        /// <summary>
        /// For a service named "Buffer", the cache key is "Buffer.GPServiceInfokey". On a cache
        /// hit, ReadFromCache fills the field through ref. On a miss, a new description is built
        /// from the server, and the value returned by AddToCache is kept.
        /// </summary>
        private void GetGPServiceInfo()
        {
            string cacheKey = string.Format("{0}.GPServiceInfokey", serviceName);
            if (!ReadFromCache<GPServiceInfo>(cacheKey, ref gpServiceInfo))
            {
                gpServiceInfo = AddToCache<GPServiceInfo>(cacheKey, new GPServiceInfo(this.RestConfig.GISServer.ServerName, serviceName, this.Identity, GetUserInfo()));
            }
        }

        
       
    }
}
