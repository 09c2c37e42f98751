/*
 * Hooks into the ASP.NET pipeline to route REST requests and manage ETag-based caching.
 * AuthenticateRequest runs the security filter and then URL authorization, answering 401 when
 * access is denied. ResolveRequestCache answers 304 when the client's If-None-Match matches the
 * ETag cached for the URL. PostResolveRequestCache runs RestHttpHandler directly for requests that
 * look like REST calls. PreSendRequestHeaders either replaces all headers with ones a handler
 * placed in context.Items["rest_headers"], or hashes the output cached by the handler in
 * context.Items["staticHandler"] into an ETag and stores it in context.Cache under the URL for
 * later requests.
 */
using System;
using System.Web;
using System.Collections;
using System.Web.Compilation;
using System.Web.Security;
using System.IO;
using System.Net;
using System.Text;

namespace ESRI.ArcGIS.REST
{
    /// <summary>
    /// Http module to handle rest requests
    /// </summary>
    public class RestModule : IHttpModule
    {
        void IHttpModule.Init(HttpApplication app)
        {
            // The REST application configuration is loaded on each module initialization, before
            // any event is wired.
            RestUtils.GetRestAppConfig(app.Context);
            app.AuthenticateRequest += new EventHandler(app_AuthenticateRequest);
            app.PostResolveRequestCache += new EventHandler(app_PostResolveRequestCache);
            app.PreSendRequestHeaders += new EventHandler(app_PreSendRequestHeaders);
            app.ResolveRequestCache += new EventHandler(app_ResolveRequestCache);
        }

        void app_ResolveRequestCache(object sender, EventArgs e)
        {
             //checking if there is a cached response or not
            HttpApplication app = sender as HttpApplication;
            HttpContext context = app.Context;

            string inETag = context.Request.Headers["if-none-match"];
            if (inETag != null)
            {
                // The cache key is the full request URL, and the value is the ETag string stored
                // by app_PreSendRequestHeaders. The match must be exact.
                string cachedETag = context.Cache[context.Request.Url.ToString()] as string;
                if (cachedETag == inETag)
                {
                    context.Response.Clear();
                    context.Response.StatusCode = (int)HttpStatusCode.NotModified;
                    // Ending the response here returns an empty 304 before PostResolveRequestCache
                    // can run the REST handler.
                    context.Response.End();
                }
            }
        }

        void app_PreSendRequestHeaders(object sender, EventArgs e)
        {
            HttpApplication app = sender as HttpApplication;
            HttpContext context = app.Context;

            // if headers have already been set for custom rest request
            Hashtable customHeaders = context.Items["rest_headers"] as Hashtable;
            if (customHeaders != null)
            {
                // Custom headers replace every header already on the response, and the ETag logic
                // below is skipped entirely.
                context.Response.ClearHeaders();
                foreach (DictionaryEntry entry in customHeaders)
                {
                    // Under IIS 7 the header collection is set directly, which replaces an
                    // existing value of the same name; otherwise AppendHeader is used.
                    if (RequestHandlerUtils.IsIIS7)
                    {
                        context.Response.Headers.Set((string)entry.Key, (string)entry.Value);
                    }
                    else
                    {
                        context.Response.AppendHeader((string)entry.Key, (string)entry.Value);
                    }
                }
                return;
            }

            // Only a handler stored under "staticHandler" in context.Items gets an ETag; without
            // one this method does nothing more.
            RequestHandler handler = context.Items["staticHandler"] as RequestHandler;
            string outETag = null;

            if (handler != null)
            {
               // to cache the response
                Stream filter = context.Response.Filter;
                CacheStream cStream = handler.GetCacheStream();

                if (cStream != null)
                {
                    // Handlers that set SuppressETag, such as the add-attachment handler, or that
                    // recorded errors get no ETag, so outETag stays null and no 304 is sent below.
                    if (!handler.SuppressETag && handler.Errors.Count == 0)
                    {
                        byte[] data;
                        data = new byte[cStream.Length];
                        // The cached output is read in full from position 0, whatever position
                        // writing left the stream at.
                        cStream.Position = 0;
                        cStream.Read(data, 0, (int)cStream.Length);
                        UTF8Encoding encoding = new UTF8Encoding();
                        StringBuilder builder = new StringBuilder(encoding.GetString(data));

                        // The ETag is the decimal string of the hash code of the UTF-8 decoded
                        // response body.
                        outETag = builder.ToString().GetHashCode().ToString();

                        context.Response.AddHeader("ETag", outETag);

                        handler.AddToCache<string>(context.Request.Url.ToString(), outETag);
                    }
                    // The cache stream is closed after hashing, whether or not an ETag was
                    // produced.
                    cStream.Close();

                    // checking if there is a cached response or not
                    string inETag = context.Request.Headers["if-none-match"];
                    // Covers a client that already holds this exact content on its first pass
                    // through this request: the body is dropped and 304 is returned.
                    if (inETag != null && inETag == outETag)
                    {
                        context.Response.Clear();
                        context.Response.StatusCode = (int)HttpStatusCode.NotModified;
                        context.Response.End();
                    }
                }
            }
        }

        // adding this method for security
        void app_AuthenticateRequest(object sender, EventArgs e)
        {
            HttpApplication app = sender as HttpApplication;
            HttpContext context = app.Context;

            // The security filter runs before the URL authorization check, for every request.
            Security.SecurityFilter.DoFilter(context);

            // Requests with no user skip the URL authorization check.
            if (context.User != null)
            {
                if (!UrlAuthorizationModule.CheckUrlAccessForPrincipal(context.Request.Url.LocalPath, context.User, context.Request.HttpMethod))
                {
                    // Sets 401 and ends the request so no handler runs.
                    context.Response.StatusCode = (int)HttpStatusCode.Unauthorized;
                    app.CompleteRequest();
                }
            }
        }

        void app_PostResolveRequestCache(object sender, EventArgs e)
        {
            // find out whether it is a rest request or not
            HttpApplication app = sender as HttpApplication;

            HttpContext context = app.Context;

            // process only REST request
            if (this.IsRestRequest(context))
            {
                // The REST handler runs right away in this event, and it is then assigned as the
                // context's handler.
                IHttpHandler handler = new RestHttpHandler();
                handler.ProcessRequest(context);
                context.Handler = handler;
            }
        }

        /// <summary>
        /// Any query string, or a raw URL with no '.', counts as REST. Otherwise the URL must
        /// contain one of Constants.ServiceTypes, matched case-sensitively. For example, a path
        /// ending "logo.png" with no query string and no service type name returns false and is
        /// served normally.
        /// </summary>
        private bool IsRestRequest(HttpContext context)
        {
            // processing if it is a request with query string
            if (context.Request.QueryString.Count > 0)
            {
                return true;
            }

            // getting the URL and probing it for rest resource
            // if it does not contain '.', then it is obviously a rest resource
            string url = context.Request.RawUrl;
            if (!url.Contains("."))
            {
                return true;
            }

            // otherwise checking the url agains rest service types
            // like, MapServer, FeatureServer, LinearReferenceServer etc
            bool isServiceUrl = false;
            foreach (string serviceType in Constants.ServiceTypes)
            {
                if (url.Contains(serviceType))
                {
                    isServiceUrl = true;
                    break;
                }
            }
            return isServiceUrl;
        }

        void IHttpModule.Dispose()
        {

        }
    }
}
