/*
 * Writes the token response as JSON. With no handler errors it writes an object holding "token"
 * and "expires" (the expiration cast to double), or an empty object when the token is null.
 * Otherwise it throws a 500 RestException carrying the first error.
 */
using System.Web;
using System.Web.UI;

namespace ESRI.ArcGIS.REST
{
    /// <summary>
    /// Summary description for GenerateTokenJsonFormatter
    /// </summary>
    internal class GenerateTokenJsonFormatter : JsonFormatter
    {
        GenerateTokenRequestHandler handler;
        public GenerateTokenJsonFormatter(GenerateTokenRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }
        protected override void WriteJsonResponse()
        {
            if (this.handler.Errors.Count == 0)
            {
                string token = this.handler.TokenString;
                using (JsonWriter writer = this.GetJsonWriter())
                {
                    writer.StartObjectIndented();
                        // A null token still produces a valid empty JSON object, not an error.
                        if (token != null)
                        {
                            writer.WritePropertyIndented("token", token);
                            writer.AppendPropertyIndented("expires", (double)this.handler.Expiration);
                        }
                    writer.EndObjectIndented();
                }
            }
            else
            {
                // Only the first error is reported, even when several were recorded.
                throw new RestException(this.handler.Errors[0], null, System.Net.HttpStatusCode.InternalServerError);
            }
        }
    }
}
