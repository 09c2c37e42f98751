/*
 * Writes a reverse-geocode result as JSON by taking the MimeData bytes of the handler's "json"
 * query result and sending them as UTF-8 text.
 */
using System.Text;
using System.Web;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.GeocodeServer
{
    internal class ReverseGeocodeJsonFormatter : JsonFormatter
    {
        private ReverseGeocodeRequestHandler handler;

        public ReverseGeocodeJsonFormatter(ReverseGeocodeRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        protected override void WriteJsonResponse()
        {
            QueryResult qr = this.handler.QueryResult("json");
            if (qr == null) return; // the handler recorded why; the errors are written instead
            Context.Response.ContentType = "text/plain; charset=utf-8";
            if (handler.Pretty)
            {
                // Pretty output round-trips the bytes: they are decoded as UTF-8, reindented with
                // handler.Indent, then encoded again. The plain branch writes the bytes unchanged.
                string prettyJsonString = JsonWriter.PrettifyJson(0, handler.Indent, Encoding.UTF8.GetString(qr.MimeData));
                byte[] temp = Encoding.UTF8.GetBytes(prettyJsonString);
                Context.Response.OutputStream.Write(temp, 0, temp.Length);
            }
            else
            {
                Context.Response.OutputStream.Write(qr.MimeData, 0, qr.MimeData.Length);
            }
        }
    }
}
