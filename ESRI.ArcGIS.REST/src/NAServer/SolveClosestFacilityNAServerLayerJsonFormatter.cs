/*
 * Serializes a closest-facility solve result to JSON. Both the handler's solver parameters and its
 * results are cast to the closest-facility types. Each record set the request asked for is written
 * in a fixed order: routes, facilities, incidents, point barriers, polyline barriers, polygon
 * barriers and compact directions. The solve messages always come last. The recordWritten flag
 * places a separator only between properties, never before the first one.
 */
using System.Web;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.NAServer
{
    /// <summary>
    /// Summary description for SolveClosestFacilityNAServerLayerJsonFormatter
    /// </summary>
    internal class SolveClosestFacilityNAServerLayerJsonFormatter: SolveNAServerLayerJsonFormatter
    {
        SolveClosestFacilityNAServerLayerRequestHandler handler;
        internal SolveClosestFacilityNAServerLayerJsonFormatter(SolveClosestFacilityNAServerLayerRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        public override void Init()
        {
            // Base initialization runs before the handler's solve results are read.
            base.Init();
            NAServerSolverResults results = this.handler.SolveResults;
        }

        protected override void WriteJsonResponse()
        {
            using (JsonWriter writer = this.GetJsonWriter())
            {
                // These casts throw InvalidCastException if the handler holds parameters or
                // results of another solver type.
                NAServerClosestFacilityParams inputParams = (NAServerClosestFacilityParams)this.handler.SolverParams;
                NAServerSolverResults results = this.handler.SolveResults;
                NAServerClosestFacilityResults result = (NAServerClosestFacilityResults)results;
                // This flag tracks whether any property has been written yet. For example, with
                // only facilities and incidents requested, the output is facilities, separator,
                // incidents, separator, messages.
                bool recordWritten = false;
                writer.StartObject();
                if (inputParams.ReturnCFRoutes)
                {
                    if (recordWritten)
                    {
                        writer.AddSeparator();
                    }
                    else
                    {
                        recordWritten = true;
                    }
                    // Written under the property name "routes", from the CFRoutes record set.
                    this.WriteRecordSetProperty(writer, "routes", result.CFRoutes);
                }
                if (inputParams.ReturnFacilities)
                {
                    if (recordWritten)
                    {
                        writer.AddSeparator();
                    }
                    else
                    {
                        recordWritten = true;
                    }
                    this.WriteRecordSetProperty(writer, "facilities", result.Facilities);
                }
                if (inputParams.ReturnIncidents)
                {
                    if (recordWritten)
                    {
                        writer.AddSeparator();
                    }
                    else
                    {
                        recordWritten = true;
                    }
                    this.WriteRecordSetProperty(writer, "incidents", result.Incidents);
                }
                if (inputParams.ReturnBarriers)
                {
                    if (recordWritten)
                    {
                        writer.AddSeparator();
                    }
                    else
                    {
                        recordWritten = true;
                    }
                    this.WriteRecordSetProperty(writer, "barriers", result.Barriers);
                }
                // Polyline barriers are written only when both the flag and its Specified
                // companion are true; the route handler sets the two together.
                if (inputParams.ReturnPolylineBarriers && inputParams.ReturnPolylineBarriersSpecified)
                {
                    if (recordWritten)
                    {
                        writer.AddSeparator();
                    }
                    else
                    {
                        recordWritten = true;
                    }
                    this.WriteRecordSetProperty(writer, "polylineBarriers", result.PolylineBarriers);
                }
                // Same rule as polyline barriers: ReturnPolygonBarriers alone is not enough.
                if (inputParams.ReturnPolygonBarriers && inputParams.ReturnPolygonBarriersSpecified)
                {
                    if (recordWritten)
                    {
                        writer.AddSeparator();
                    }
                    else
                    {
                        recordWritten = true;
                    }
                    this.WriteRecordSetProperty(writer, "polygonBarriers", result.PolygonBarriers);
                }
                // Directions go through WriteDirectionsProperty, which takes no property name
                // here, unlike the record sets.
                if (inputParams.ReturnCompactDirections)
                {
                    if (recordWritten)
                    {
                        writer.AddSeparator();
                    }
                    else
                    {
                        recordWritten = true;
                    }
                    this.WriteDirectionsProperty(writer, result.CompactDirections);
                }
                // A separator is needed before the messages only if something was written;
                // otherwise the messages are the object's first property.
                if (recordWritten)
                {
                    writer.AddSeparator();
                }
                // Messages are written whatever the Return flags are, so the object always has at
                // least this property.
                this.WriteMessages(writer, ((NAServerSolverResults)result).SolveMessages);
                writer.EndObjectIndented();
            }
        }
    }
}
