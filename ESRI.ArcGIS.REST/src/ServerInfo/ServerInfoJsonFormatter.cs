/*
 * Writes the server info JSON: the version, the SOAP endpoints and whether token security is on.
 * When the handler has errors it returns without writing anything. Otherwise it builds one object
 * with a nested authInfo object. Any exception thrown while writing becomes a not-found
 * RestException.
 */
using System.Net;
using System.Globalization;
using ESRI.ArcGIS.GISClient.Config;
using ESRI.ArcGIS.GISClient;

namespace ESRI.ArcGIS.REST.ServerInfo
{
    internal class ServerInfoJsonFormatter : JsonFormatter
    {
        ServerInfoRequestHandler handler;

        public ServerInfoJsonFormatter(ServerInfoRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        protected override void WriteJsonResponse()
        {
            if (this.handler.Errors.Count > 0)
            {
                // don't override status code, etc.
                return;
            }

            using (JsonWriter w = GetJsonWriter())
            {

                try
                {
                    // currentVersion is written as a number when ServerVersion parses as an
                    // invariant-culture double, so "9.3" becomes 9.3; "10.1.1" fails to parse and
                    // is written as the raw string.
                    w.StartObjectIndented();
                    // handle version number which is either x.x or x.x.service pack
                    try
                    { w.WritePropertyIndented("currentVersion", double.Parse(handler.ServerVersion, CultureInfo.InvariantCulture)); }  // won't work if it's a value with more than one decimal in it, like "9.3.1"
                    catch { w.WritePropertyIndented("currentVersion", handler.ServerVersion); }

                    w.AppendPropertyIndented("soapUrl", handler.RestConfig.GISServer.SoapUrl);

                    w.AppendPropertyIndented("secureSoapUrl", handler.RestConfig.GISServer.SoapSslUrl);

                    w.StartAppendPropertyIndented("authInfo");
                    w.StartObject();

                    w.WritePropertyIndented("isTokenBasedSecurity", handler.IsTokenBasedSecurity);
                    // tokenServicesUrl appears only when token security is on, so readers must
                    // treat it as optional.
                    if (handler.IsTokenBasedSecurity)
                    {
                        w.AppendPropertyIndented("tokenServicesUrl", handler.TokenServicesUrl);
                    }

                    // The first call closes authInfo and the second closes the outer object, so
                    // both are needed for valid JSON.
                    w.EndObjectIndented();   // authInfo
                    w.EndObjectIndented();    // + close
                }
                catch
                {
                    // The message format receives an empty string and "info" as its two arguments;
                    // version parse failures are caught above and never reach this handler.
                    string errMsg = string.Format(GetString("Rest_ServiceNotAvailable"), "", "info");
                    throw new RestException(errMsg, null, HttpStatusCode.NotFound);
                }
            }
        }
    }
}
