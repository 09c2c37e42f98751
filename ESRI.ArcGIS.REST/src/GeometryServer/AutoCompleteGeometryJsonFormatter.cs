/*
 * Writes the JSON reply for the auto-complete geometry operation. It takes the polygons the
 * handler produced and emits them as an indented object holding a "geometries" array. If the
 * handler recorded errors, it raises a server error instead.
 */
using System.Net;
using System.Web;
using System.Runtime.Serialization.Json;

using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.GeometryServer
{
    using Geometry = ESRI.ArcGIS.ADF.ArcGISServer.Geometry;
    internal class AutoCompleteGeometryJsonFormatter : JsonFormatter
    {
        AutoCompleteGeometryRequestHandler handler;

        public AutoCompleteGeometryJsonFormatter (AutoCompleteGeometryRequestHandler handler) : base(handler) 
        { 
            this.handler = handler;
        }

        protected override void WriteJsonResponse()
        {
            if (handler.Errors.Count == 0)
            {
                // A null Results array still produces a response: an empty indented object with no
                // "geometries" property.
                Geometry[] geometries = handler.Results;
                using (JsonWriter writer = GetJsonWriter())
                {
                    writer.StartObjectIndented();

                    // Every geometry is written with the polygon geometry type.
                    if (geometries != null) writer.WriteGeometryArrayProperty("geometries", geometries, esriGeometryType.esriGeometryPolygon, false);                                        
                    
                    writer.EndObjectIndented();
                }                
            }
            else
            {
                // Only the first recorded error message is reported, with HTTP status 500.
                throw new RestException(handler.Errors[0], null, HttpStatusCode.InternalServerError);
            }
        }

        
    }
}
