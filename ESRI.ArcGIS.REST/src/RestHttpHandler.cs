/*
 * ASP.NET entry point for REST requests. A factory built from the context creates a request
 * handler, which then processes the request. Any exception is logged and passed to a server error
 * handler. Afterwards a server connection stored in the context under connection_key is disposed.
 * If the handler set a redirect URL, the response is redirected as the last step.
 */
using System;
using System.Web;

using ESRI.ArcGIS.ADF.Connection.AGS;

namespace ESRI.ArcGIS.REST
{
    internal class RestHttpHandler : IHttpHandler
    {
        bool IHttpHandler.IsReusable
        {
            get { return true; }
        }

        void IHttpHandler.ProcessRequest(HttpContext context)
        {
            RequestHandler requestHandler = null;
            try
            {
                Logger.Info( string.Format("Handling REST request") );

                RequestHandlerFactory requestHandlerFactory = new RequestHandlerFactory(context);
                requestHandler = requestHandlerFactory.CreateHandler();

                // Invoke the handler
                requestHandler.ProcessRequest();

                context.ApplicationInstance.CompleteRequest();
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("{0} :: {1}", e.Message, e.StackTrace));
                ServerErrorHandler serverErrorHandler = new ServerErrorHandler(context, e);
                serverErrorHandler.ProcessRequest();
            }
            finally
            {
                // Runs on success and on failure, so a connection placed in the context during the
                // request is disposed either way.
                AGSServerConnection connection = context.Items["connection_key"] as AGSServerConnection;
                if (connection != null)
                {
                    connection.Dispose();
                }
            }

            // The redirect comes after the connection is disposed and only when a handler was
            // created; this reads the base class RedirectUrl.
            if (requestHandler != null && requestHandler.RedirectUrl != null)
            {
                context.Response.Redirect(requestHandler.RedirectUrl);
            }
        }
    }
}
