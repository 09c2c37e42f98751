/*
 * Builds the JSON description of a geoprocessing service. The handler passed to the constructor
 * supplies everything written: the display name of each of its tasks is gathered first, then one
 * object is written with the service description, that array of task names, the execution type
 * name and the result map service name.
 */
namespace ESRI.ArcGIS.REST.GPServer
{
    using System;
    using System.Collections.Generic;
    using ESRI.ArcGIS.ADF.ArcGISServer;
    internal class GPServerJsonFormatter : JsonFormatter
    {
        private GPServerRequestHandler handler;

        public GPServerJsonFormatter(GPServerRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        protected override void WriteJsonResponse()
        {
            // List of task names used on the root task page.
            var toolDisplayNames = new List<string>();
            foreach (GPToolInfo tool in handler.Tasks)
            {
                toolDisplayNames.Add(tool.DisplayName);
            }

            using (JsonWriter writer = GetJsonWriter())
            {
                writer.StartObject();
                writer.WritePropertyIndented("serviceDescription", handler.ServiceDescription);
                writer.AppendArrayProperty("tasks", toolDisplayNames, true);
                // Enum.GetName writes the execution type as its member name rather than its
                // number; a value matching no member of esriExecutionType gives null.
                writer.AppendPropertyIndented("executionType", Enum.GetName(typeof(esriExecutionType), handler.ExecutionType));
                writer.AppendPropertyIndented("resultMapServerName", handler.ResultMapServerName);
                writer.EndObjectIndented();
            }
        }
    }
}
