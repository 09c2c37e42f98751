/*
 * Handles server errors in JSON format. The normal response path writes nothing and instead throws
 * the handler's stored RestException. WriteException writes a given exception, using the
 * exception's own code.
 */
using System.Web;
using System.Web.UI;

namespace ESRI.ArcGIS.REST
{
    /// <summary>
    /// Summary description for ServerErrorJsonFormatter
    /// </summary>
    internal class ServerErrorJsonFormatter : JsonFormatter
    {
        ServerErrorHandler handler;
        public ServerErrorJsonFormatter(ServerErrorHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }
        protected override void WriteJsonResponse()
        {
            throw this.handler.RestException;
        }

        public void WriteException(RestException restException)
        {
            // The exception's Code is passed on, so the JSON error carries the same code the
            // exception holds.
            base.WriteException(restException, restException.Code);
        }
    }
}
