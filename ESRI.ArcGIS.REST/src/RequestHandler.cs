/*
 * Turns an ASP.NET request into a formatted REST response and supplies the shared plumbing that
 * every handler uses. ProcessRequest resolves the folder, enforces the folder's SSL requirement
 * and reads the f, callback, pretty and indent parameters. It then asks the subclass for a
 * formatter and handles ETag-based 304 replies and RestException error pages. Many properties
 * build application, services, admin and login URLs, choosing http or https from the request
 * scheme, the configured ports and the SSL folder list. Those URLs are memoized per handler or in
 * the shared cache keyed by host. Folders and service info go through RestUtils' cache, and ETags
 * flow from proxies via StoreETag into the response header.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Specialized;
using System.Web;
using System.Web.Caching;
using System.Resources;

using System.Net;

using ESRI.ArcGIS;

using ESRI.ArcGIS.ADF.ArcGISServer;

using ESRI.ArcGIS.REST.Catalog;

namespace ESRI.ArcGIS.REST
{
    /// <summary>
    /// Subclasses supply CanExecute and GetFormatter, and may override ProcessQueryParameter,
    /// AfterProcessingQueryParameters, HelpPage, ResponseCacheMode and ETagObject.
    /// </summary>
    abstract class RequestHandler
    {
        private HttpContext context;
        /// <summary>
        /// These defaults hold until ProcessQueryParameters runs: HTML output with an indent of 2.
        /// </summary>
        private string format = "html";
        private int indent = 2;
        private RestError errors = new RestError();
        private string rawRestUri;
        private string rawRestUriEncoded;
        private Folder folder;
        private string folderName;
        private string operationName;
        private string callback;
        private string callbackHtml;
        private bool pretty;
        private string redirectUrl;
        private string url;
        private RestAppConfig restAppConfig;
        private bool isUsingSSL;
        private string currentServicesPath;
        private string servicesApplicationPath;
        private string applicationPath;
        private string sslApplicationPath;
        /// <summary>
        /// Set by StoreETag, which proxies call back, and written as the response ETag in dynamic
        /// cache mode. In static mode it is read from the cache by URL instead.
        /// </summary>
        protected string lastETag;
        /// <summary>
        /// Holds the client's If-None-Match value only when SetupETagMatching allows it; it is
        /// handed to proxies created afterwards.
        /// </summary>
        protected string etagToMatch;
        protected CacheStream cachedStaticResponse;
        private string servicesFullPath;
        private string sslServicesFullPath;
        private string host;
        /// <summary>
        /// When true, a static response does not register this handler in the request items.
        /// </summary>
        public bool SuppressETag = false;
        private readonly RequestLogger logger = new RequestLogger();

        public RequestLogger Logger
        {
            get { return logger; }
        }

        public abstract bool CanExecute();

        public RequestHandler(HttpContext context, string folderName)
        {
            // The scheme comparison ignores case.
            isUsingSSL = (string.Compare(context.Request.Url.Scheme, "https", true) == 0);
            this.context = context;
            // A null or empty folder name means the root folder "/".
            this.folderName = (String.IsNullOrEmpty(folderName)) ? "/" : folderName;

            // Seeds a shared cache entry with the current time in RFC 1123 form; it is written
            // only when absent, so the first request's time is kept.
            if (context.Cache["restCacheKey"] == null)
                context.Cache.Insert("restCacheKey", DateTime.Now.ToString("r"));

            RestConfig currentConfig = RestConfig.GetCurrentConfig(context);

            // Runs in the base constructor, so the expiry check happens before any subclass
            // constructor loads cached service or layer info.
            currentConfig.Cache.CheckExpiration(this);
        }
        /// <summary>
        /// Stores only the context. The folder name stays null, and the SSL flag and cache checks
        /// are skipped.
        /// </summary>
        public RequestHandler(HttpContext context)
        {
            this.context = context;
        }

        protected void ProcessQueryParameters()
        {
            // Form fields are handled before the query string, so when a name appears in both, the
            // query string value is applied last and wins.
            NameValueCollection nvc = Context.Request.Form;
            foreach (string name in nvc.Keys)
            {
                // Names are lowered here, so overrides of ProcessQueryParameter receive lower-case
                // names. Empty or null keys are skipped.
                if(!String.IsNullOrEmpty(name))
                    ProcessQueryParameter(name.ToLower(), nvc[name]);
            }
            
            nvc = Context.Request.QueryString;
            foreach (string name in nvc.Keys)
            {
                if(!String.IsNullOrEmpty(name))
                    ProcessQueryParameter(name.ToLower(), nvc[name]);
            }

            // Hook for subclasses that need every parameter before acting; it is called once,
            // after both collections.
            AfterProcessingQueryParameters();
        }

        protected virtual void ProcessQueryParameter(string name, string value)
        {
            if (string.Compare(name, "f", true) == 0)
            {
                //support ?f=pjson as an alias for ?f=json&pretty=true
                if (string.Compare(value,"pjson",true) == 0)
                {
                    // Example: f=PJSON becomes format "json" with pretty set, the same as
                    // f=json&pretty=true.
                    value = "json";
                    pretty = true;
                }
                format = value.ToLower();
            }
            else if (string.Compare(name, "callback", true) == 0)
            {
                callback = value;
            }
            else if (string.Compare(name, "callback.html", true) == 0)
            {
                callbackHtml = value;
            }
            else if (string.Compare(name, "pretty", true) == 0)
            {
                // A value that does not parse as a Boolean sets pretty to false.
                Boolean.TryParse(value, out pretty);
            }
            else if (string.Compare(name, "indent", true) == 0)
            {
                // An unparsable value gives 0, and larger values are capped, so indent=20 becomes
                // 12.
                int.TryParse(value, out indent);
                if (indent > 12)
                    indent = 12;
            }
        }

        protected virtual void AfterProcessingQueryParameters()
        {

        }

        public bool IsUsingSSL
        {
            get { return isUsingSSL; }
        }

        public HttpContext Context
        {
            get { return context; }
        }

        public virtual void ProcessRequest()
        {
            // If a redirect URL is already set, this method writes nothing.
            if (this.RedirectUrl == null)
            {
                if (Folder == null)
                {
                    // The format comes from RestRequest, because this handler's own parameters are
                    // not parsed yet and Format would still be the default html.
                    ServerErrorHandler seh = new ServerErrorHandler(context, new RestException(GetString("Rest_InvalidURL"), null, HttpStatusCode.NotFound));
                    seh.ProcessRequest(RestRequest.GetRestRequest(context).Format);
                    return;
                }


                //All RequestHandlers except for the ServerErrorHandler and the RedirectHandler
                //should check for SSL requirement.

                if (Folder.RequireSSL && string.Compare(context.Request.Url.Scheme, "https", true) != 0)
                {
                    // Folders that require SSL reject plain-http requests with 403, except admin
                    // requests and the HTML services root page.
                    RestRequest request = RestRequest.GetRestRequest(context);

                    //always allow admin requests
                    if (request.RequestType != RequestType.admin)
                    {
                        // Example: a raw URL ending "/rest/services/" is trimmed to
                        // ".../rest/services" and counts as the services root. Requested as HTML,
                        // it proceeds over http; any other path or format gets the SSL-required
                        // error.
                        string currentPath = Context.Request.RawUrl;
                        if (currentPath.EndsWith("/"))
                        {
                            currentPath = currentPath.Substring(0, currentPath.Length - 1);
                        }
                        bool isServices = string.IsNullOrEmpty(currentPath) || currentPath.EndsWith("/services", StringComparison.InvariantCultureIgnoreCase);
                        if (!isServices || (request.Format != "html"))
                        {
                            ServerErrorHandler seh = new ServerErrorHandler(context, new RestException(GetString("Rest_SSLRequired"), null, HttpStatusCode.Forbidden));
                            seh.ProcessRequest(request.Format);
                            return;
                        }
                    }
                }
                // Parameters are read only after the folder and SSL checks, and before
                // GetFormatter, which selects a formatter by Format.
                ProcessQueryParameters();
                ResponseFormatter f = GetFormatter();
                string etag = null;
                try
                {
                    etag = context.Request.Headers["if-none-match"];
                    // Must come before f.Init, because proxies created from here on receive
                    // etagToMatch.
                    SetupETagMatching(etag);
                    f.Init();
                    // Checked again because RedirectUrl may have been set since the first check.
                    // If it has, no body or ETag is written.
                    if (this.RedirectUrl == null)
                    {
                        f.WriteFormattedResponse();
                        AssignETagToResponse();
                    }
                }
                catch (ADF.ArcGISServer.MatchingETagException)
                {
                    // The client's copy is current, so any partial output is discarded and the
                    // reply is 304, echoing the client's own ETag.
                    context.Response.Clear();
                    context.Response.AddHeader("ETag", etag);
                    context.Response.StatusCode = (int)HttpStatusCode.NotModified;
                }
                catch (RestException restException)
                {
                    // Uses this.Format, which is parsed by now, so the error page matches the
                    // requested format.
                    ServerErrorHandler seh = new ServerErrorHandler(Context, restException);
                    seh.ProcessRequest(this.Format);
                    return;
                }
            }
        }

        public void SetCacheStream(CacheStream s)
        {
            this.cachedStaticResponse = s;
        }
        public CacheStream GetCacheStream()
        {
            return this.cachedStaticResponse;
        }

        private void SetupETagMatching(string etag)
        {
            // Matching is enabled only for dynamic-mode responses, with no redirect, with security
            // disabled and with a non-empty header. Otherwise etagToMatch stays null.
            if (this.RedirectUrl == null && !String.IsNullOrEmpty(etag) && !RestAppConfig.SecurityEnabled && this.ResponseCacheMode == ResponseCacheMode.DYNAMIC)
            {
                etagToMatch = etag;
            }
        }

        private void AssignETagToResponse()
        {
            if (this.ResponseCacheMode == ResponseCacheMode.DYNAMIC)
            {
                if (lastETag != null)
                {
                    context.Response.AddHeader("ETag", lastETag);
                }
            }
            else if(this.ResponseCacheMode == ResponseCacheMode.STATIC)
            {
                // In static mode, the ETag is read from the cache under the request's original
                // URL. Unless ETags are suppressed or errors were recorded, the handler is stored
                // in context.Items under "staticHandler" for later stages of this request.
                ReadFromCache<string>(Context.Request.Url.OriginalString, ref lastETag);
                if (!this.SuppressETag && Errors.Count == 0)
                {
                    context.Items["staticHandler"] = this;
                }
            }
        }

        public virtual string HelpPage
        {
            get
            {
                return "";
            }
        }

        public string RawUrl
        {
            get
            {
                return Context.Request.RawUrl;
            }
        }
        public string RawRestUri
        {
            get
            {
                // Computed once per handler.
                if (rawRestUri == null)
                {
                    string path = Context.Request.Url.AbsolutePath;
                    string servicesPath = new Uri(ServicesFullPath).AbsolutePath;

                    // Example: with application path /arcgis/rest, the request
                    // /arcgis/rest/services/Network/NAServer yields "Network/NAServer" (the +1
                    // drops the slash), and the services path itself yields an empty string.
                    // Substring assumes the request path starts with the services path.
                    if (string.Compare(servicesPath, path, true) != 0)
                    {
                        rawRestUri = path.Substring(servicesPath.Length + 1);
                    }
                    else
                    {
                        rawRestUri = path.Substring(servicesPath.Length);
                    }
                }
                return rawRestUri;
            }
        }
        public string RawRestUriEncoded
        {
            get
            {
                if (rawRestUriEncoded == null)
                {
                    rawRestUriEncoded = RestUtils.UrlEncode(RawRestUri);
                }
                return rawRestUriEncoded;
            }
        }
        public string ServicesPath
        {
            get
            {
                if (currentServicesPath == null)
                {
                    currentServicesPath = GetServicesPath(FolderName);
                }
                return currentServicesPath;
            }
        }
        public string ServerInfoPath
        {
            get
            {
                return string.Format("{0}/{1}", Context.Request.ApplicationPath, "info");
            }
        }
        public string GetServicesPath()
        {
            return GetServicesPath(FolderName);
        }
        public string GetServicesPath(string folder)
        {
            // SSL folders and SSL requests get an absolute https URL; all other requests get an
            // application-relative path.
            bool sslFolder = Folder.SSLFolders.Contains(folder);

            if (sslFolder || IsUsingSSL)
                return string.Format("{0}/{1}", SSLApplicationFullPath, "services");
            else
                return string.Format("{0}/{1}", Context.Request.ApplicationPath, "services");
        }

        public string SSLApplicationFullPath
        {
            get
            {
                string sslApplicationPathKey = "sslApplicationPath_" + Host;
                if (!ReadFromCache<string>(sslApplicationPathKey, ref sslApplicationPath))
                {
                    if (SSLPort == 443)
                    {
                        sslApplicationPath = string.Format("https://{0}{1}", Host, Context.Request.ApplicationPath);
                    }
                    else
                    {
                        sslApplicationPath = string.Format("https://{0}:{1}{2}", Host, SSLPort, Context.Request.ApplicationPath);
                    }
                    AddToCache<string>(sslApplicationPathKey, sslApplicationPath);
                }
                return sslApplicationPath;
            }
        }
        public string ApplicationFullPath
        {
            get
            {
                // Same scheme as the SSL path, for http, with the default port 80 left out of the
                // URL.
                string applicationPathKey = "applicationPath_" + Host;
                if (!ReadFromCache<string>(applicationPathKey, ref applicationPath))
                {
                    if (Port == 80)
                    {
                        applicationPath = string.Format("http://{0}{1}", Host, Context.Request.ApplicationPath);
                    }
                    else
                    {
                        applicationPath = string.Format("http://{0}:{1}{2}", Host, Port, Context.Request.ApplicationPath);
                    }
                    AddToCache<string>(applicationPathKey, applicationPath);
                }
                return applicationPath;
            }
        }

        private string ServicesFullPath
        {
            get
            {
                if (servicesFullPath == null)
                {
                    // Built from the cached application URL and memoized per handler; RawRestUri
                    // uses only its path part.
                    servicesFullPath = string.Format("{0}/{1}", ApplicationFullPath,"services");
                }
                return servicesFullPath;
            }
        }
        private string SSLServicesFullPath
        {
            get
            {
                if (sslServicesFullPath == null)
                {
                    sslServicesFullPath = string.Format("{0}/{1}", SSLApplicationFullPath, "services");
                }
                return sslServicesFullPath;
            }
        }
        private string Host
        {
            get
            {
                // The raw host is fetched once per handler. Any port suffix is cut at the first
                // colon, so "server:8080" gives "server", and the configured ports are added back
                // where needed.
                if (host == null)
                    host = RestUtils.GetHost(context);
                int index = host.IndexOf(':');
                if (index == -1)
                    return host;
                return host.Substring(0, index);
            }
        }
        public int Port
        {
            get
            {
                return RestConfig.Port;
            }
        }
        public int SSLPort
        {
            get
            {
                return RestConfig.SslPort;
            }
        }
        public string AdminPath
        {
            get
            {
                return string.Format("{0}/{1}", Context.Request.ApplicationPath, "admin");
            }
        }
        public string AdminFullPath
        {
            get
            {
                // Returns the absolute https admin URL when the request is already on SSL or the
                // config requires SSL for admin; otherwise returns the absolute http URL.
                if (IsUsingSSL || RestConfig.UseSslForLoginAndAdmin)
                    return string.Format("{0}/{1}", SSLApplicationFullPath, "admin");
                else
                    return string.Format("{0}/{1}", ApplicationFullPath, "admin");
            }
        }
        public string LoginPath
        {
            get
            {
                // Only a plain-http request under the SSL-login setting gets an absolute https
                // URL. Every other case returns the same application-relative path.
                if (RestConfig.UseSslForLoginAndAdmin)
                {
                    if (IsUsingSSL)
                        return string.Format("{0}/{1}", Context.Request.ApplicationPath, "login");
                    else
                        return string.Format("{0}/{1}", SSLApplicationFullPath, "login");
                }
                else if (IsUsingSSL)
                    return string.Format("{0}/{1}", Context.Request.ApplicationPath, "login");
                else
                    return string.Format("{0}/{1}", Context.Request.ApplicationPath, "login");
            }
        }
        public string AdminLoginPath
        {
            get
            {
                return string.Format("{0}/{1}/{2}", Context.Request.ApplicationPath, "admin", "login");
            }
        }
        public string LogoutPath
        {
            get
            {
                return string.Format("{0}/{1}", Context.Request.ApplicationPath, "logout");
            }
        }
        public string AdminLogoutPath
        {
            get
            {
                return string.Format("{0}/{1}/{2}", Context.Request.ApplicationPath, "admin", "logout");
            }
        }
        public string ServicesApplicationPath
        {
            get
            {
                if (servicesApplicationPath == null)
                {
                    servicesApplicationPath = GetServicesApplicationPath(FolderName);
                }
                return servicesApplicationPath;
            }
        }
        /// <summary>
        /// Unlike GetServicesPath, this ignores the request scheme and always returns an absolute
        /// URL, using https only for SSL folders.
        /// </summary>
        public string GetServicesApplicationPath(string folder)
        {
            bool sslFolder = Folder.SSLFolders.Contains(folder);
            if (sslFolder)
                return SSLServicesFullPath;
            else
                return ServicesFullPath;
        }

        //just adds the SSL URL if its required
        public string AddSSL(string url)
        {
            if (IsUsingSSL)
                return url.Replace("http://", "https://");
            else
                return url;
        }

        public string RedirectUrl
        {
            get
            {
                return redirectUrl;
            }
            set
            {
                redirectUrl = value;
            }
        }

        public string FolderName
        {
            get
            {
                return folderName;
            }
        }

        public string Format
        {
            get
            {
                return format;
            }
        }
        public string Callback
        {
            get
            {
                return callback;
            }
        }
        public string CallbackHtml
        {
            get
            {
                return callbackHtml;
            }
        }
        public bool Pretty
        {
            get
            {
                return pretty;
            }
            set
            {
                pretty = value;
            }
        }
        public int Indent
        {
            get
            {
                return indent;
            }
        }

        public string OperationName
        {
            get
            {
                return operationName;
            }
            set
            {
                operationName = value;
            }
        }
        public RestError Errors
        {
            get
            {
                return errors;
            }
        }

        public string SoapUrl
        {
            get
            {
                // The choice depends on whether this handler's folder is an SSL folder, and the
                // result is memoized per handler.
                if (string.IsNullOrEmpty(url))
                {
                    if (Folder.SSLFolders.Contains(FolderName))
                        url = RestConfig.GISServer.SoapSslUrl;
                    else
                        url = RestConfig.GISServer.SoapUrl;
                }
                return url;
            }
        }

        public RestConfig RestConfig
        {
            get
            {
                return RestAppConfig.RestConfig;
            }
        }


        public RestAppConfig RestAppConfig
        {
            get
            {
                if (restAppConfig == null)
                {
                    restAppConfig = RestUtils.GetRestAppConfig(context);
                }
                return restAppConfig;
            }
        }

        public string HelpURLBase
        {
            get
            {
                if (RestConfig.Help == null)
                    return null;
                else
                    return RestConfig.Help.BaseUrl;
            }
        }

        public Folder Folder
        {
            get
            {
                if (folder == null)
                {
                    // A null result is not memoized, so the next read looks the folder up again.
                    folder = GetFolder(folderName);
                }
                return folder;
            }
        }
        internal Folder GetFolder(string name)
        {
            Folder folder = null;

            //first thing we check is that the folder exists
            try
            {
                // With security off, a non-root folder must be listed in the root folder. The root
                // lookup also reads the RestAppConfig property, which fills the restAppConfig
                // field used on the next line.
                if (name != "/")
                {
                    Folder rootFolder = GetFolder("/");
                    if (!restAppConfig.SecurityEnabled && !rootFolder.Folders.Contains(name))
                    {
                        return null;
                    }
                }

                // With security on, nothing is cached: catalog handlers build the folder from the
                // current user's info, and other handlers get a bare Folder holding only the name.
                if (RestAppConfig.SecurityEnabled)
                {
                    //only get new folder if this is a catalog request handler. otherwise, simply return this class
                    if (this is CatalogRequestHandler)
                    {
                        string userInfo = GetUserInfo();
                        folder = Folder.CreateFolder(name, RestConfig.GISServer.ServerName, RestConfig.GISServer.Identity.EncodedString, userInfo);
                    } 
                    else 
                    {
                        folder = new Folder(name);
                        return folder;
                    }
                }
                else
                {
                    // Without security, folders are shared in the cache under keys such as
                    // "/.folderKey" for the root.
                    string folderKey = GetFolderKey(name);
                    if (!ReadFromCache<Folder>(folderKey, ref folder))
                    {
                        folder = AddToCache<Folder>(folderKey, Folder.CreateFolder(name, RestConfig.GISServer.ServerName, RestConfig.GISServer.Identity.EncodedString));
                    }
                }
            }
            catch
            {
                // Any failure, including a missing root folder, yields null, which ProcessRequest
                // reports as an invalid URL with status 404.
                return null;
            }
            return folder;
        }

        private string GetFolderKey(string name)
        {
            return string.Format("{0}.folderKey", name);
        }
        protected string GetUserInfo()
        {
            // A token found in the request items supplies the user name; without one, the user
            // info comes from the context.
            if (Token != null)
            {
                return ESRI.ArcGIS.TokenService.Utility.GetUserInfo(Token.UserName);
            }
            else
            {
                return ESRI.ArcGIS.TokenService.Utility.GetUserInfo(context);
            }
        }

        public ESRI.ArcGIS.TokenService.Token Token
        {
            get
            {
                return context.Items["token"] as ESRI.ArcGIS.TokenService.Token;
            }
        }
        public void ClearCache()
        {
            RestUtils.ClearCache(Context);            
        }
        public bool ReadFromCache<T>(string key, ref T value)
        {
            return RestUtils.ReadFromCache<T>(key, ref value);
        }
        /// <summary>
        /// Callers assign the returned value, as GetFolder and the info loaders do.
        /// </summary>
        public T AddToCache<T>(string key, T value)
        {
            return RestUtils.AddToCache<T>(context, key, value);
        }

        public virtual ResponseCacheMode ResponseCacheMode
        {
            get
            {
                // Static by default. Only subclasses returning DYNAMIC get If-None-Match matching
                // and proxy-supplied ETag headers.
                return ResponseCacheMode.STATIC;
            }
        }
        public virtual object ETagObject
        {
            get
            {
                return null;
            }
        }

        public string GetString(string name)
        {
            return RestUtils.GetString(name);
        }

        abstract protected ResponseFormatter GetFormatter();

        ADF.ArcGISServer.Catalog GetProxy()
        {
            return ADF.ArcGISServer.Catalog.Create(RestConfig.GISServer.ServerName, Identity, null, null);
        }

        public ADF.Identity Identity
        {
            get
            {
                return RestUtils.GetIdentity();
            }
        }

        /// <summary>
        /// Target of the ETagCallBackType delegate given to proxies; each call overwrites the
        /// previous value.
        /// </summary>
        protected void StoreETag(string etag)
        {
            lastETag = etag;
        }

    }

}
