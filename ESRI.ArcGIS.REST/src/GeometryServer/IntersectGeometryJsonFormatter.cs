/*
 * Serializes the intersect operation's output as JSON. When the handler has no errors, it reads
 * the handler's Results and writes an object holding a geometryType name and a geometries array.
 * If the handler already has errors, the first one is raised as a RestException with status 500
 * and no body is written.
 */
namespace ESRI.ArcGIS.REST.GeometryServer
{
    using System;
    using System.Web;
    using ESRI.ArcGIS.ADF;
    using ESRI.ArcGIS.ADF.Web;
    using ESRI.ArcGIS.ADF.ArcGISServer;
    using System.Net;
    using System.ServiceModel.Web;

    class IntersectGeometryJsonFormatter : JsonFormatter
    {
        private IntersectGeometryRequestHandler handler;

        public IntersectGeometryJsonFormatter(IntersectGeometryRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        protected override void WriteJsonResponse()
        {
            if (handler.Errors.Count == 0)
            {
                Geometry[] results = handler.Results;

                using (JsonWriter json = GetJsonWriter())
                {
                    json.StartObjectIndented();
                    // The type name is taken from results[0] alone. For a null or empty result set
                    // it is written as null.
                    json.WritePropertyIndented("geometryType", results != null && results.Length > 0 ? Enum.GetName(typeof(esriGeometryType), RestUtils.GetGeometryType(results[0]).Value) : null);
                    json.StartAppendPropertyIndented("geometries");

                    if (results != null && results.Length > 0)
                    {
                        bool first = true;
                        json.StartArrayIndented();
                        foreach (Geometry geom in results)
                        {
                            // The third argument is !first, which is false only for the first
                            // geometry, so the writer can tell the first array element from the
                            // ones after it.
                            json.WriteGeometry(null, geom, !first, false);
                            if (first) first = false;
                        }
                        json.EndArrayIndented();
                    }
                    else
                    {
                        // An empty or null result set still produces a geometries property,
                        // written as a null array value rather than an empty array.
                        json.WriteNullArrayValue();
                    }

                    json.EndObjectIndented();
                }
            }
            else
            {
                throw new RestException(handler.Errors[0], null, HttpStatusCode.InternalServerError);
            }
        }
    }
}
