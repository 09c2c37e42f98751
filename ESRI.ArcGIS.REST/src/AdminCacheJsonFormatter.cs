/*
 * Writes the JSON reply to a cache-clearing request. When the handler has no errors, the cache is
 * cleared only if the request carries a valid admin token, and then an indented object with a
 * single "success" flag is written. A missing or invalid token is not an error: it just gives
 * success false. A failed clear, or any error the handler already recorded, becomes a
 * RestException with status 500.
 */
using System.Net;

namespace ESRI.ArcGIS.REST
{
    internal class AdminCacheJsonFormatter : JsonFormatter
    {
        AdminCacheRequestHandler handler;

        public AdminCacheJsonFormatter(AdminCacheRequestHandler handler) : base(handler) { this.handler = handler; }

        protected override void WriteJsonResponse()
        {
            if (handler.Errors.Count == 0)
            {
                Security.AdminToken adminToken = RestUtils.GetAdminToken(handler.Context.Request);
                bool isAdminTokenValid = adminToken != null && adminToken.IsValid();
                
                bool deleteSuccess = false;
                if (isAdminTokenValid)
                {
                    try
                    {
                        // If ClearCache throws, the original exception is replaced by the
                        // localized cannot-clear message, so its details do not reach the client.
                        handler.ClearCache();
                        deleteSuccess = true;
                    }
                    catch
                    {
                        throw new RestException(GetString("Rest_CannotClearCache"), null, HttpStatusCode.InternalServerError);
                    }
                }
                using (JsonWriter jsonWriter = GetJsonWriter())
                {
                    jsonWriter.StartObjectIndented();
                    jsonWriter.WritePropertyIndented("success", deleteSuccess);
                    jsonWriter.EndObjectIndented();
                }
            }
            else
            {
                // Only the first recorded error is reported.
                throw new RestException(handler.Errors[0], null, HttpStatusCode.InternalServerError);
            }
        }

    }
}
