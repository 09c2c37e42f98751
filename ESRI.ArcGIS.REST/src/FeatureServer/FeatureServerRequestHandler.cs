/*
 * Handles requests for one named feature service. The constructor loads the service's metadata,
 * from a cache entry keyed by the service name or else from the GIS server. If that lookup fails
 * it records an error, and CanExecute then reports false. GetFormatter chooses HTML or JSON output
 * from the requested format, and GetProxy builds a server proxy for the same service with ETag
 * handling wired in when the proxy supports it. CreateAttachmentData turns the first file of a
 * POST upload into a single attachment record for a given feature.
 */
using System;
using System.Net;
using System.Web; //for HttpContext
using ESRI.ArcGIS.ADF.ArcGISServer;


namespace ESRI.ArcGIS.REST.FeatureServer
{
    class FeatureServerRequestHandler : RequestHandler
    {
        private string serviceName;
        protected FeatureServiceInfo featureServiceInfo;

        public FeatureServerRequestHandler(HttpContext context, string folder, string featureServiceName)
            : base(context, folder)
        {
            this.serviceName = featureServiceName;
            // This must run after serviceName is set, because both the cache key and the server
            // lookup use it. A null result means the lookup threw, and the error added below makes
            // CanExecute return false.
            this.featureServiceInfo = GetFeatureServiceInfo();
            if (this.featureServiceInfo == null)
            {
                string errorString = string.Format(GetString("Rest_ServiceNotAvailable"), serviceName, "FeatureServer");
                this.Errors.Add(errorString);
            }
        }

        protected override ResponseFormatter GetFormatter()
        {
            switch (Format)
            {
                case "html":
                    return new FeatureServerHtmlFormatter(this);
                case "json":
                    return new FeatureServerJsonFormatter(this);
                default:
                    // Any other format value, such as "xml", still gets an HTML page, so the
                    // attached invalid-format exception can be shown to the caller.
                    FeatureServerHtmlFormatter formatter = new FeatureServerHtmlFormatter(this);
                    formatter.RestException = RequestHandlerUtils.GetInvalidFormatException();
                    return formatter;
            }
        }

        public override string HelpPage
        {
            get
            {
                return RestConfig.Help.FeatureService.FeatureServer;
            }
        }

        protected FeatureServerProxy GetProxy()
        {
            FeatureServerProxy proxy = FeatureServerProxy.Create(RestConfig.GISServer.ServerName, serviceName, Identity, GetUserInfo(), null);

            // Only proxies that implement IETagSupport receive the StoreETag callback and the
            // etagToMatch value. Other proxies are returned as created.
            IETagSupport etagProxy = proxy as IETagSupport;
            if (etagProxy != null)
            {
                etagProxy.SetETagCallBack(new ETagCallBackType(StoreETag));
                etagProxy.SetETagToMatch(etagToMatch);
            }

            return proxy;
        }

        internal FeatureServiceInfo FeatureServiceInfo {
            get
            {
                return featureServiceInfo;
            }
        }

        internal string FeatureServiceName
        {
            get { return serviceName; }
        }


        public override bool CanExecute()
        {
            // True only when no error has been recorded, including the service-not-available error
            // added by the constructor.
            return Errors.Count <= 0;
        }

        private FeatureServiceInfo GetFeatureServiceInfo()
        {
            try
            {
                // The key depends only on the service name. For example, "Parcels" gives
                // "Parcels.FeatureServiceInfokey", so every request for that name looks up the
                // same entry.
                string key = string.Format("{0}.FeatureServiceInfokey", serviceName);
                FeatureServiceInfo cachedInfo = null;
                if (ReadFromCache(key, ref cachedInfo))
                {
                    return cachedInfo;
                }
                GISServer gisServer = RestConfig.GISServer;
                FeatureServiceInfo serviceInfo = new FeatureServiceInfo(gisServer.ServerName, serviceName, Identity, GetUserInfo());
                return AddToCache(key, serviceInfo);
            }
            catch (Exception e)
            {
                // Any exception from the cache or the server lookup is logged and turned into
                // null, which the constructor reports as service not available.
                Logger.Error("Error getting feature service info.", e);
                return null;
            }
        }

        protected AttachmentData[] CreateAttachmentData(HttpContext context, int featureID, int? attachmentID, long maxAttachmentSize)
        {
            // Returns null without adding an error when the request is not a POST or carries no
            // uploaded file.
            if (context.Request.HttpMethod != "POST" ||
                context.Request.Files == null ||
                context.Request.Files.Count == 0)
            {
                return null;
            }

            // Only the first uploaded file is used; any further files in the request are ignored.
            HttpPostedFile attachment = context.Request.Files[0];
            
            // GetFileName keeps only the last path segment of the client-supplied name, so
            // "C:\docs\a.pdf" becomes "a.pdf". A name that ends in a separator yields an empty
            // string.
            string fileName =  System.IO.Path.GetFileName(attachment.FileName);

            if (string.IsNullOrEmpty(fileName))
            {
                Errors.Add("'attachment' param not specified");
                return null;
            }
            // Integer division turns the length into whole kilobytes rounded down, and
            // maxAttachmentSize is compared in those units. With a limit of 10, an 11263-byte file
            // gives 10 and passes, while an 11264-byte file gives 11 and is rejected with status
            // 413.
            if (attachment.ContentLength/1024 > maxAttachmentSize)
            {
                throw new RestException(string.Format(GetString("Rest_RequestTooBig"), maxAttachmentSize / 1024),
                    null, HttpStatusCode.RequestEntityTooLarge);
            }
            AttachmentInfo ainfo = new AttachmentInfo();
            ainfo.ContentType = attachment.ContentType;
            ainfo.Name = fileName;
            ainfo.ParentID = featureID;
            ainfo.Size = attachment.ContentLength;
            if (attachmentID.HasValue)
            {
                // When no attachment id is given, AttachmentID keeps the default value of a new
                // AttachmentInfo.
                ainfo.AttachmentID = attachmentID.Value;
            }
            // The buffer is sized to the declared content length and filled by a single Read call
            // on the upload stream.
            byte[] data = new byte[attachment.ContentLength];
            attachment.InputStream.Read(data, 0, attachment.ContentLength);

            AttachmentData recData = new AttachmentData();
            recData.Data = data;
            recData.AttachmentInfo = ainfo;
            return new AttachmentData[] { recData };
        }
    }
}
