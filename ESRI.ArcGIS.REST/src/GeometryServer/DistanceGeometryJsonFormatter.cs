/*
 * Writes the JSON answer of the distance operation as an object holding the computed distance.
 * Reading handler.Distance inside the no-error branch triggers the computation. If the computation
 * fails there, the error is recorded and the object is written without a distance.
 */
using System.Net;

namespace ESRI.ArcGIS.REST.GeometryServer
{
    internal class DistanceGeometryJsonFormatter : JsonFormatter
    {
        DistanceGeometryRequestHandler handler;
        public DistanceGeometryJsonFormatter(DistanceGeometryRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        protected override void WriteJsonResponse()
        {
            if (handler.Errors.Count == 0)
            {
                double? dist = handler.Distance;
                using (JsonWriter writer = GetJsonWriter()) 
                {
                    writer.StartObjectIndented();
                    if (dist != null)
                    {
                        //just write the distance property here, so client side can parse it out as a value.
                        writer.WriteProperty("distance", (object)dist);
                    }
                    writer.EndObjectIndented();
                }
            }
            else
            {
                // Only the first recorded error is reported, and it is sent as a 500 response.
                throw new RestException(handler.Errors[0], null, HttpStatusCode.InternalServerError);
            }
        }
    }
}
