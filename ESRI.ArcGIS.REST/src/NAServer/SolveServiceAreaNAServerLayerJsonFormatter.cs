/*
 * Writes the JSON result of a service-area solve. WriteJsonResponse reads the solver parameters
 * and results from the handler and casts them to their service-area types. It writes one
 * record-set property for each output the parameters ask for: polygons, lines, facilities, and
 * point, polyline and polygon barriers. The solve messages always follow. Separators are inserted
 * by hand between properties, so the object never gets a leading or trailing separator, whatever
 * subset of sections is chosen.
 */
using NAWebServicePortType = ESRI.ArcGIS.ADF.ArcGISServer.NAWebServicePortType;
using NAServerServiceAreaResults = ESRI.ArcGIS.ADF.ArcGISServer.NAServerServiceAreaResults;
using NAServerServiceAreaParams = ESRI.ArcGIS.ADF.ArcGISServer.NAServerServiceAreaParams;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.NAServer
{
    //**This is is the result format for the Service Area Layer
    //http://localhost/ArcGIS/rest/services/USA_ServiceArea/NAServer/ServiceArea?f=json
    
    //so the properties of this class are:
    //  saPolygons
    //  saPolylines
    //  facilities
    //  barriers
    //  polylineBarriers
    //  polygonBarriers
    //  messages

    internal class SolveServiceAreaNAServerLayerJsonFormatter : SolveNAServerLayerJsonFormatter
    {
        /// <summary>
        /// Kept with its concrete type so the service-area parameters and results can be reached.
        /// </summary>
        SolveServiceAreaNAServerLayerRequestHandler 
            handler;

        internal SolveServiceAreaNAServerLayerJsonFormatter(SolveServiceAreaNAServerLayerRequestHandler handler)
            : base(handler) 
        {
            this.handler = handler;

        

        }

        public override void Init()
        {
            base.Init();
            NAServerSolverResults NAResults =
               (this.handler.SolveResults);

            
        }

        protected override void WriteJsonResponse()
        {
            using (var writer = GetJsonWriter())
            {

                // These casts throw InvalidCastException if the handler holds parameters or
                // results of another solver type.
                NAServerServiceAreaParams solveServiceAreaParams =
                   (ESRI.ArcGIS.ADF.ArcGISServer.NAServerServiceAreaParams)handler.SolverParams;

                NAServerSolverResults NAResults =
                   (ESRI.ArcGIS.ADF.ArcGISServer.NAServerSolverResults)handler.SolveResults;
                NAServerServiceAreaResults ssaResults =
                   (ESRI.ArcGIS.ADF.ArcGISServer.NAServerServiceAreaResults)NAResults;

                // Used as a flag rather than a tally: it rises to 1 with the first written section
                // and stays there. The first section gets no separator, and each later one is
                // preceded by one. For example, with polygons off and lines and facilities on,
                // lines are written bare and facilities come after a separator.
                int completedSections = 0;
                writer.StartObject();
                

                // Polygons are skipped only when the output type is none; any other polygon type
                // writes them.
                if (solveServiceAreaParams.OutputPolygons 
                    !=  ESRI.ArcGIS.ADF.ArcGISServer.esriNAOutputPolygonType.esriNAOutputPolygonNone)
                {
                    if (completedSections > 0)
                    {
                        writer.AddSeparator();
                    }
                    else
                    {
                        completedSections++;
                    }

                    WriteRecordSetProperty(writer, "saPolygons", ssaResults.SAPolygons);

                }
                if (solveServiceAreaParams.OutputLines 
                    != ESRI.ArcGIS.ADF.ArcGISServer.esriNAOutputLineType.esriNAOutputLineNone)
                {
                    if (completedSections > 0)
                    {
                        writer.AddSeparator();
                    }
                    else
                    {
                        completedSections++;
                    }

                    WriteRecordSetProperty(writer, "saPolylines", ssaResults.SALines);

                }
                if (solveServiceAreaParams.ReturnFacilities)
                {
                    if (completedSections > 0)
                    {
                        writer.AddSeparator();
                    }
                    else
                    {
                        completedSections++;
                    }

                    WriteRecordSetProperty(writer, "facilities", ssaResults.Facilities);

                }
                if (solveServiceAreaParams.ReturnBarriers)
                {
                    if (completedSections > 0)
                    {
                        writer.AddSeparator();
                    }
                    else
                    {
                        completedSections++;
                    }


                    WriteRecordSetProperty(writer, "barriers", ssaResults.Barriers);

                }
                // Polyline and polygon barriers require both the return flag and its Specified
                // companion to be true.
                if (solveServiceAreaParams.ReturnPolylineBarriers && solveServiceAreaParams.ReturnPolylineBarriersSpecified)
                {
                    if (completedSections > 0)
                    {
                        writer.AddSeparator();
                    }
                    else
                    {
                        completedSections++;
                    }

                    WriteRecordSetProperty(writer, "polylineBarriers", ssaResults.PolylineBarriers);

                }
                if (solveServiceAreaParams.ReturnPolygonBarriers && solveServiceAreaParams.ReturnPolygonBarriersSpecified)
                {
                    if (completedSections > 0)
                    {
                        writer.AddSeparator();
                    }
                    else
                    {
                        completedSections++;
                    }

                    WriteRecordSetProperty(writer, "polygonBarriers", ssaResults.PolygonBarriers);

                }
                

                // Messages are always written, preceded by a separator only when at least one
                // section came before them.
                if (completedSections > 0)
                    writer.AddSeparator();

                WriteMessages(writer, ssaResults.SolveMessages);

                writer.EndObjectIndented();
            }


        }
    }
}
