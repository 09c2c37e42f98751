/*
 * Handles map legend requests. A map without legend info is recorded as an error when the handler
 * is built, and the f format picks the HTML or JSON legend formatter.
 */
using System.Web;

using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.MapServer
{
    class MapLegendRequestHandler : MapServerRequestHandler
    {
        public MapLegendRequestHandler(System.Web.HttpContext context, string folder, string mapServiceName)
            : base(context, folder, mapServiceName)
        {
            if (this.MapInfo.LegendInfo == null)
            {
                this.Errors.Add(GetString("Rest_LegendError"));
            }
        }

        protected override ResponseFormatter GetFormatter()
        {
            // An unknown format still gets the HTML formatter, with the invalid-format exception
            // attached to it.
            switch (Format)
            {
                case "html":
                    return new MapLegendHtmlFormatter(this);
                case "json":
                    return new MapLegendJsonFormatter(this);
                default:
                    ResponseFormatter formatter = new MapLegendHtmlFormatter(this);
                    formatter.RestException = RequestHandlerUtils.GetInvalidFormatException();
                    return formatter;
            }
        }

        public override ResponseCacheMode ResponseCacheMode
        {
            // Always reports the STATIC cache mode.
            get { return ResponseCacheMode.STATIC; }
        }
    }
}
