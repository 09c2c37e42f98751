/*
 * Writes the handler's area and length results as an indented JSON object when it recorded no
 * errors; otherwise it throws the first recorded error as HTTP 500.
 */
using ESRI.ArcGIS.ADF.ArcGISServer;
using System.Net;
using ESRI.ArcGIS.ADF;

namespace ESRI.ArcGIS.REST.GeometryServer
{
    class AreasAndLengthsGeometryJsonFormatter : JsonFormatter
    {
        /// <summary>
        /// Kept as the concrete handler type so Errors and Results can be read without a cast.
        /// </summary>
        private AreasAndLengthsGeometryRequestHandler handler;

        public AreasAndLengthsGeometryJsonFormatter(AreasAndLengthsGeometryRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        /// <summary>
        /// Results holds areas in First and lengths in Second; both are written only when the pair
        /// exists.
        /// </summary>
        protected override void WriteJsonResponse()
        {
            if (handler.Errors.Count == 0)
            {
                System.Web.UI.Pair results = handler.Results;

                using (JsonWriter json = GetJsonWriter())
                {
                    json.StartObjectIndented();
                    // With no results, an empty object is written.
                    if (results != null)
                    {
                        json.WriteArrayProperty<double>("areas", results.First as double[], false);
                        json.AppendArrayProperty<double>("lengths", results.Second as double[], false);
                    }

                    json.EndObjectIndented();
                }
            }
            else
            {
                // Only the first error is reported; any further errors are dropped.
                throw new RestException(handler.Errors[0], null, HttpStatusCode.InternalServerError);
            }
        }

    }

}
