/*
 * Handles REST requests for one geocode service in a folder. The constructor loads the service's
 * GeocodeServiceInfo through a lazy property backed by a per-service cache entry. If loading fails
 * it records an error, which CanExecute then reports. GetFormatter picks an HTML or JSON
 * formatter, and that formatter reads the info back through Info and ServiceDescription. GetProxy
 * builds a server proxy wired to the handler's ETag handling.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Security.Cryptography;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Reflection.Emit;

using ESRI.ArcGIS.GISClient;
using ESRI.ArcGIS.ADF.Web;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.ADF.ArcGISServer.Reflection;
using ESRI.ArcGIS.ADF.Web.Geometry;
using ESRI.ArcGIS.ADF.Web.Display.Drawing;
using ESRI.ArcGIS.ADF.Web.DataSources;

using File = ESRI.ArcGIS.ADF.Web.DataSources.File;
using SpatialReference = ESRI.ArcGIS.ADF.ArcGISServer.SpatialReference;

namespace ESRI.ArcGIS.REST.GeocodeServer
{
    internal class GeocodeServerRequestHandler : RequestHandler
    {      
        private string geocodeServiceName;
        private GeocodeServiceInfo geocodeServiceInfo;

        public GeocodeServerRequestHandler(HttpContext context, string folder, string geocodeServiceName)
			: base(context, folder)
        {
            this.geocodeServiceName = geocodeServiceName;

			// Reading the property triggers the load; a MatchingETagException is not caught here,
			// so it leaves the constructor.
			if (GeocodeServiceInfo == null)
			{
				string error = string.Format(GetString("Rest_ServiceNotAvailable"), geocodeServiceName, "GeocodeServer");
				Errors.Add(error);	
			}
			
        }

        public override bool CanExecute()
        {
            return Errors.Count <= 0;
        }

        public string GeocodeServiceName
        {
            get { return geocodeServiceName; }
        }

        /// <summary>
        /// Info and the properties built on it read the field directly, so they only hold data when
        /// the constructor recorded no error.
        /// </summary>
        public string ServiceDescription
        {
            get { return Info.Description; }
        }

        public SpatialReference GeocoderSpatialReference
        {
            get { return geocodeServiceInfo.SpatialReference; }
        }

        public GeocodeServiceInfo Info
        {
            get { return geocodeServiceInfo; }
        }
        #region RequestHandler implementation

        protected override ResponseFormatter GetFormatter()
        {
            switch (Format)
            {
                case "html" : 
                    return new GeocodeServerHtmlFormatter(this);
                case "json" :
                    return new GeocodeServerJsonFormatter(this);
                // Any format other than html or json still gets the HTML formatter, which carries
                // an invalid-format exception for it to report.
                default:
                    return new GeocodeServerHtmlFormatter(this) { RestException = RequestHandlerUtils.GetInvalidFormatException() };
            }
        }

        public override string HelpPage
        {
            get { return RestConfig.Help.GeocodeService.GeocodeServer; }
        }

        public GeocodeServerProxy GetProxy()
        {
            GeocodeServerProxy proxy = GeocodeServerProxy.Create(RestConfig.GISServer.ServerName, geocodeServiceName, Identity, GetUserInfo(), null);
            // Only proxies that implement IETagSupport get the StoreETag callback and the ETag to
            // match; others are returned as built.
            IETagSupport etagProxy = proxy as IETagSupport;
            if (etagProxy != null)
            {
                etagProxy.SetETagCallBack(new ETagCallBackType(StoreETag));
                etagProxy.SetETagToMatch(etagToMatch);
            }
            return proxy;
        }

        protected GeocodeServiceInfo GeocodeServiceInfo
        {
            get
            {
                if (geocodeServiceInfo == null)
                {
                    try
                    {
                        GetGeocodeServiceInfo();
                    }
                    catch (MatchingETagException e)
                    {  // This is an 'expected' exception indicating that a matching ETag was found in the cache
                        throw e;
                    }
                    catch (Exception)
                    {
                        return null;
                    }   
                }
                return geocodeServiceInfo;
            }
        }

        private void GetGeocodeServiceInfo()
        {              
            // The key includes the service name, e.g. "Streets.GeocodeServiceInfokey", so each
            // service has its own entry. On a miss the info is built from the server and stored,
            // and the value returned by AddToCache becomes the field.
            string key = string.Format("{0}.GeocodeServiceInfokey", geocodeServiceName);
            if (!ReadFromCache<GeocodeServiceInfo>(key, ref geocodeServiceInfo))
                geocodeServiceInfo = AddToCache<GeocodeServiceInfo>(key, new GeocodeServiceInfo(RestConfig.GISServer.ServerName, geocodeServiceName, Identity, GetUserInfo()));
        }
        #endregion

    }
}
