using System.Net;

using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.GeometryServer
{
    using Geometry = ESRI.ArcGIS.ADF.ArcGISServer.Geometry;
    class CutGeometryJsonFormatter : JsonFormatter
    {
        private CutGeometryRequestHandler handler;

        public CutGeometryJsonFormatter(CutGeometryRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        /// <summary>
        /// Writes the cut pieces and, with them, the index pairs that link each piece back to its
        /// input geometry.
        /// </summary>
        protected override void WriteJsonResponse()
        {
            if (handler.Errors.Count == 0)
            {
                Geometry[] results = handler.Results;

                using (JsonWriter json = GetJsonWriter())
                {
                    json.StartObject();
                    // write geometries
                    if (results != null)
                    {
                        if (handler.GeometryType != null)
                            json.WriteGeometryArrayProperty("geometries", results, handler.GeometryType.Value, true);
                        else // no geometry type: extents, as project writes them
                            json.WriteExtentArrayProperty("geometries", results);
                        // addSeparator because the indexes array is a second property
                        json.AddSeparator();
                        // The indexes return as an array of a tuple - [secondGeometryIndex, firstResultIndex]
                        json.WriteArrayProperty<int>("cutIndexes", handler.CutIndexResults, false);
                    }
                    json.EndObjectIndented();
                }
            }
            else
            {
                // return a web exception with the first message
                throw new RestException(handler.Errors[0], null, HttpStatusCode.InternalServerError);
            }
        }

    } // class CutGeometryJsonFormatter
} // namespace ESRI.ArcGIS.REST.GeometryServer
