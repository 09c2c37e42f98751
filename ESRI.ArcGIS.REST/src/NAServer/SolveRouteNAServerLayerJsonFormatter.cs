/*
 * Writes the JSON response for a route solve. It reads the handler's route parameters and results
 * and emits one property for each result group the request asked for. The groups come in a fixed
 * order: directions, routes, stops, barriers, polyline barriers, polygon barriers, then the solve
 * messages. The hasWrittenResults flag records whether a property already precedes the next one,
 * so exactly one separator goes between properties. The parameters and results are cast to their
 * route-specific types, so the handler must carry route solver output.
 */
using ESRI.ArcGIS.ADF.Web;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.NAServer
{
    /// <summary>
    /// Class <c>SolveRouteNAServerLayerJsonFormatter</c> is a JSON formatter for SolveRouteNAServerLayer endpoint.
    /// </summary>
    /// <remarks>
    /// SolveRouteNAServerLayerJsonFormatter is derived from <c>SolveNAServerLayerJsonFormatter</c> and overrides <c>WriteJsonResponse</c> to format a JSON response.
    /// </remarks>
    /// <since>10.0</since>
    internal class SolveRouteNAServerLayerJsonFormatter : SolveNAServerLayerJsonFormatter
    {
        /// <summary>
        /// Constructs a SolveRouteNAServerLayerJsonFormatter object.
        /// </summary>
        /// <param name="handler">An <c>SolveRouteNAServerLayerRequestHandler</c> object serves as a communication channel between REST framework and this formatter. 
        /// <para>
        /// Based on the underlying request information, <c>SolveRouteNAServerLayerRequestHandler</c> processes the request and provides the output for this formatter.
        /// </para>
        /// </param>
        /// <since>10.0</since>
        public SolveRouteNAServerLayerJsonFormatter(SolveRouteNAServerLayerRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        /// <summary>
        /// Initializes the formatter.
        /// </summary>
        /// <since>10.0</since>
        public override void Init()
        {
            base.Init();
            if (handler.SolveResults == null)
            {
                return;
            }
        }

        /// <summary>
        /// Formats a JSON response for the SolveRouteNAServerLayer request.
        /// </summary>
        protected override void WriteJsonResponse()
        {
            using (JsonWriter json = GetJsonWriter())
            {
                // Both casts throw InvalidCastException when the handler holds parameters or
                // results of another solver type.
                NAServerRouteParams rp = (NAServerRouteParams)handler.SolverParams;
                NAServerSolverResults solverResults = handler.SolveResults;
                NAServerRouteResults results = (NAServerRouteResults)solverResults;

                json.StartObject();

                // Each section after the first is preceded by AddSeparator. For example, with only
                // routes and stops requested, the output is routes, separator, stops, separator,
                // messages.
                bool hasWrittenResults = false;

                if (rp.ReturnCompactDirections)
                {
                    WriteDirectionsProperty(json, results.CompactDirections);
                    hasWrittenResults = true;
                }

                if (rp.ReturnRoutes)
                {
                    if (hasWrittenResults)
                    {
                        json.AddSeparator();
                    }
                    else
                    {
                        hasWrittenResults = true;
                    }

                    WriteRecordSetProperty(json, "routes", results.Routes);
                }

                if (rp.ReturnStops)
                {
                    if (hasWrittenResults)
                    {
                        json.AddSeparator();
                    }
                    else
                    {
                        hasWrittenResults = true;
                    }

                    WriteRecordSetProperty(json, "stops", results.Stops);
                }

                if (rp.ReturnBarriers)
                {
                    if (hasWrittenResults)
                    {
                        json.AddSeparator();
                    }
                    else
                    {
                        hasWrittenResults = true;
                    }

                    WriteRecordSetProperty(json, "barriers", results.Barriers);
                }

                // Polyline and polygon barriers are written only when their flag is true and also
                // marked as specified.
                if (rp.ReturnPolylineBarriers && rp.ReturnPolylineBarriersSpecified)
                {
                    if (hasWrittenResults)
                    {
                        json.AddSeparator();
                    }
                    else
                    {
                        hasWrittenResults = true;
                    }

                    WriteRecordSetProperty(json, "polylineBarriers", results.PolylineBarriers);
                }

                if (rp.ReturnPolygonBarriers && rp.ReturnPolygonBarriersSpecified)
                {
                    if (hasWrittenResults)
                    {
                        json.AddSeparator();
                    }
                    else
                    {
                        hasWrittenResults = true;
                    }

                    WriteRecordSetProperty(json, "polygonBarriers", results.PolygonBarriers);
                }

                // Messages are always written, so a separator is needed whenever any result
                // section came before them.
                if (hasWrittenResults)
                {
                    json.AddSeparator();
                }

                WriteMessages(json, solverResults.SolveMessages);

                json.EndObjectIndented();
            }
        }

        private SolveRouteNAServerLayerRequestHandler handler;
    }
}
