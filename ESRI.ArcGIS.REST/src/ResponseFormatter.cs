/*
 * Turns a request handler's results into HTTP response bodies, with JSON output as the shared
 * path. WriteFormattedResponse is the entry point: in STATIC cache mode it first wraps the
 * response filter in a CacheStream and gives it to the handler, then calls WriteResponse.
 * JsonFormatter's WriteResponse may add gzip, opens a JSONP callback or an HTML element wrapper,
 * and then either reports errors already gathered in Handler.Errors or lets the subclass write its
 * JSON. Exceptions become JSON error objects inside the same wrapper. Handler.Errors is shared
 * state that is checked both before and after the subclass writes.
 */
using System;
using System.Web;
using System.IO.Compression;
using System.Text.RegularExpressions;
using System.Net;
using ESRI.ArcGIS.ADF.ArcGISServer;
namespace ESRI.ArcGIS.REST
{
    internal abstract class ResponseFormatter
    {
        HttpContext context;
        RequestHandler handler;
        /// <summary>
        /// Only assigned in STATIC cache mode; otherwise it stays null.
        /// </summary>
        CacheStream cacheStream;

        public ResponseFormatter(RequestHandler handler)
        {
            this.handler = handler;
            context = handler.Context;
        }

        /// <summary>
        /// Compression happens only when this flag is set and the client and config allow gzip.
        /// </summary>
        internal bool allowGzip = true;

        public virtual RestException RestException { get; set; }

        public void WriteFormattedResponse()
        {
            if (handler.ResponseCacheMode == ResponseCacheMode.STATIC)
            {
                cacheStream = new CacheStream(Context.Response.Filter);
                Context.Response.Filter = cacheStream;
                handler.SetCacheStream(cacheStream);
            }
            // Keeps error statuses such as 404 or 498 from having their JSON body replaced by IIS
            // custom error pages.
            context.Response.TrySkipIisCustomErrors = true;
            WriteResponse();
        }

        protected abstract void WriteResponse();

        public virtual void Init()
        {
            if (handler.Format == "help")
            {
                // The two parts are joined with no separator, so any slash must already be in one
                // of them.
                handler.RedirectUrl = string.Format("{0}{1}", handler.HelpURLBase, handler.HelpPage);
            }
        }

        public HttpContext Context
        {
            get
            {
                return context;
            }
        }

        public RequestHandler Handler
        {
            get
            {
                return handler;
            }
        }

        public void Write(string s)
        {
            context.Response.Write(s);
        }

        public void WriteLine(string s)
        {
            context.Response.Write(s + "\r\n");
        }

        public string GetString(string name)
        {
            return RestUtils.GetString(name);
        }

        /// <summary>
        /// Replaces only &amp;, &lt; and &gt;, with &amp; first so the entities it adds are not
        /// escaped again; null or empty input is returned unchanged.
        /// </summary>
        public string XmlEscape(string s)
        {
            if (!string.IsNullOrEmpty(s))
            {
                s = Regex.Replace(s, "&", "&amp;");
                s = Regex.Replace(s, "<", "&lt;");
                s = Regex.Replace(s, ">", "&gt;");
            }
            return s;
        }

    }

    internal abstract class JsonFormatter : ResponseFormatter
    {
        public JsonFormatter(RequestHandler handler)
            : base(handler)
        {
            // PrependString is set through the type, so this resets it for every JsonWriter and
            // not just this formatter's.
            JsonWriter.PrependString = string.Empty;
            // WriteResponse sets the content type again once it knows whether an HTML wrapper is
            // used.
            handler.Context.Response.ContentType = "text/plain; charset=utf-8";
        }

        public string CurrentVersionString
        {
            get
            {
                string version = Handler.RestConfig.CurrentVersion;
                version = string.IsNullOrEmpty(version) ? "null" : version;
                // Returns a ready-to-insert fragment, for example "currentVersion" : 10.1 when
                // pretty and "currentVersion":10.1 otherwise; an empty version gives the literal
                // null.
                version = Handler.Pretty ? "\"currentVersion\" : " + version : "\"currentVersion\":" + version;
                return version;
            }
        }

        protected abstract void WriteJsonResponse();

        protected override void WriteResponse()
        {
            // The gzip filter goes on before any body is written, so the whole response, wrapper
            // included, is compressed.
            if (IsGZipSupported() && allowGzip)
            {
                Context.Response.AppendHeader("Content-Encoding", "gzip");
                Context.Response.Filter = new GZipStream(Context.Response.Filter, CompressionMode.Compress);
            }
            bool hasCallback = !string.IsNullOrEmpty(Handler.Callback);
            // A JSONP callback takes precedence; the HTML wrapper is used only without one and
            // only for a plain alphanumeric element name.
            bool hasCallbackHtml = (!hasCallback && IsSafeElementName(Handler.CallbackHtml));
            try
            {
                if (hasCallbackHtml == true)
                {
                    Context.Response.ContentType = "text/html;charset=utf-8";
                }
                else
                {
                    Context.Response.ContentType = "text/plain;charset=utf-8";
                }
                if (hasCallback == true)
                {
                    // The closing text for this prefix is written after the try block, so it is
                    // added even when an exception produced the body.
                    Context.Response.Write(RestUtils.EncodeHtml(Handler.Callback) + "(");
                }
                else if (hasCallbackHtml == true)
                {
                    Context.Response.Write(string.Format("<html><body><{0}>", RestUtils.EncodeHtml(Handler.CallbackHtml)));
                }
                // Errors gathered before formatting skip the subclass body entirely.
                if (Handler.Errors.Count > 0)
                {
                    WriteErrors();
                }
                else
                {
                    WriteJsonResponse();
                    // WriteJsonResponse can add errors while it runs; WriteErrors clears the
                    // partial output.
                    if (Handler.Errors.Count > 0)
                    {
                        //Some errors occurred during the request after writing the JSON data, clear out any JSON data and report error(s)
                        WriteErrors();
                    }
                }

            }
            catch (MatchingETagException ex)
            {
                // ETag matches are passed on to the caller instead of becoming an error body.
                throw ex;
            }
            catch (RestException restEx)
            {
                WriteException(restEx, restEx.Code);
            }
            catch (Exception ex)
            {
                // The full details go to the log, while the client gets only a generic 500
                // message.
                Logger.Append(ex.Message + "\r\n" + ex.StackTrace, LogPriority.ERROR);
                WriteException(new RestException(GetString("Rest_UnexpectedError"), ex, HttpStatusCode.InternalServerError), HttpStatusCode.InternalServerError);
            }
            if (hasCallback == true)
            {
                Context.Response.Write(");");
            }
            else if (hasCallbackHtml == true)
            {
                Context.Response.Write(string.Format("</{0}></body></html>", RestUtils.EncodeHtml(Handler.CallbackHtml)));
            }
        }

        public bool IsGZipSupported()
        {

            RestAppConfig config = RestUtils.GetRestAppConfig(Context);
            if (config.RestConfig.Compression.Enabled)
            {
                string acceptEncoding = HttpContext.Current.Request.Headers["Accept-Encoding"];
                // This is a substring test on the raw header, so any header value containing
                // "gzip" qualifies.
                if (!string.IsNullOrEmpty(acceptEncoding) && acceptEncoding.Contains("gzip"))
                    return true;
            }
            return false;
        }

        protected void WriteErrors()
        {
            // Clear discards the buffered output, including any wrapper prefix, so the prefix is
            // written again below.
            Context.Response.Clear();
            if (Handler.Callback != null)
            {
                Context.Response.Write(RestUtils.EncodeHtml(Handler.Callback) + "(");
            }
            else if (IsSafeElementName(Handler.CallbackHtml))
            {
                Context.Response.Write(string.Format("<html><body><{0}>", RestUtils.EncodeHtml(Handler.CallbackHtml)));
            }

            int code = 400;
            RestError restError = Handler.Errors;
            // An invalid token is checked before unauthorized access; both replace the summary and
            // drop all details.
            if (Context.Items.Contains("invalidToken"))
            {
                restError.ErrorSummary = RestUtils.GetString("Rest_InvalidToken");
                code = 498;
                restError.Messages.Clear();
            }
            else if (Context.Items.Contains("unauthorized"))
            {
                restError.ErrorSummary = RestUtils.GetString("Rest_UnauthorizedAccess");
                code = 499;
                restError.Messages.Clear();
            }
            else if (restError.ErrorCode >= 400)
            {
                code = restError.ErrorCode;
                if (string.IsNullOrEmpty(restError.ErrorSummary))
                {
                    if (restError.Messages.Count > 0)
                    {
                        restError.ErrorSummary = restError.Messages[0];
                        restError.Messages.RemoveAt(0);
                    }
                    else
                    {
                        //Unable to determine error details, return a generic operation failed error message
                        restError.ErrorSummary = string.Format(GetString("Rest_OperationFailed"), Handler.OperationName);
                    }
                }
            }
            else
            {
                // An error code below 400 keeps the default 400 and gets a generic summary, while
                // its messages stay as details.
                restError.ErrorSummary = string.Format(GetString("Rest_OperationFailed"), Handler.OperationName);
            }
            using (JsonWriter JSON = GetJsonWriter())
            {
                JSON.StartObjectIndented();
                JSON.StartPropertyIndented("error");
                JSON.StartObjectIndented();
                JSON.WritePropertyIndented("code", code);
                JSON.AppendPropertyIndented("message", restError.ErrorSummary);
                JSON.AppendArrayProperty<string>("details", restError.Messages, true);
                JSON.EndObjectIndented();
                JSON.EndObjectIndented();
            }
        }

        /// <summary>
        /// The status comes in as a parameter so any exception type can be reported; details come
        /// from Handler.Errors, not from the exception.
        /// </summary>
        protected void WriteException(Exception e, HttpStatusCode code)
        {
            Context.Response.Clear();
            if (Handler.Callback != null)
            {
                Context.Response.Write(RestUtils.EncodeHtml(Handler.Callback) + "(");
            }
            else if (IsSafeElementName(Handler.CallbackHtml))
            {
                Context.Response.Write(string.Format("<html><body><{0}>", RestUtils.EncodeHtml(Handler.CallbackHtml)));
            }
            using (JsonWriter JSON = GetJsonWriter())
            {
                JSON.StartObjectIndented();
                JSON.StartPropertyIndented("error");
                JSON.StartObjectIndented();
                JSON.WritePropertyIndented("code", (int)code);
                JSON.AppendPropertyIndented("message", e.Message);
                JSON.AppendArrayProperty<string>("details", Handler.Errors.Messages, true);
                JSON.EndObjectIndented();
                JSON.EndObjectIndented();
            }
        }

        /// <summary>
        /// "div" passes; "1div", "my-tag", "" and "Script" fail, because only a letter followed by
        /// letters or digits is allowed, and script is refused in any case.
        /// </summary>
        private static bool IsSafeElementName(string name)
        {
            return !string.IsNullOrEmpty(name)
                && Regex.IsMatch(name, @"^[A-Za-z][A-Za-z0-9]*\z")
                && !string.Equals(name, "script", StringComparison.OrdinalIgnoreCase);
        }

        protected JsonWriter GetJsonWriter()
        {
            // Each call makes a new writer over the current response output, using the handler's
            // pretty and indent settings.
            return new JsonWriter(Handler.Context.Response.Output, Handler.Pretty, Handler.Indent);
        }
    }
}
