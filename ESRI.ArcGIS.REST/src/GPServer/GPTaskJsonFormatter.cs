/*
 * Writes a geoprocessing task's description as one JSON object. The object holds the task name,
 * display name, category, help URL, execution type name and parameter list, all taken from the
 * handler and its tool info. The writer is disposed whether writing succeeds or fails.
 */
using System;
using ESRI.ArcGIS.ADF.ArcGISServer;
using System.Net;
using System.Web.Script.Serialization;
using System.Runtime.Serialization.Json;
using System.Web.Security;
using System.Diagnostics.CodeAnalysis;

namespace ESRI.ArcGIS.REST.GPServer { 
  /// <summary>
  /// GPTask response information in Json format
  /// </summary>
  internal class GPTaskJsonFormatter : JsonFormatter
  {
    private GPTaskRequestHandler handler;

    public GPTaskJsonFormatter(GPTaskRequestHandler handler)
      : base(handler)
    {
      this.handler = handler;
    }
  
    protected override void WriteJsonResponse()
    {
      using (JsonWriter json = GetJsonWriter())
      {
        try
        {
          GPToolInfo toolInfo = handler.ToolInfo;
          // write resource info
          json.StartObject();
          json.WritePropertyIndented("name", handler.TaskName);
          json.AppendPropertyIndented("displayName", toolInfo.DisplayName);
          json.AppendPropertyIndented("category", toolInfo.Category);
          json.AppendPropertyIndented("helpUrl", toolInfo.Help);
          // Enum.GetName writes the member name as text rather than its number.
          json.AppendPropertyIndented("executionType", Enum.GetName(typeof(esriExecutionType), handler.ExecutionType));

          // write gp parameters
          json.AppendGPParameters("parameters", toolInfo.ParameterInfo);
          json.EndObjectIndented();
        }
        catch 
        {
          // Any failure, including a null tool info, is reported as a 500 RestException naming the
          // task, in place of the original exception.
          string errStr = string.Format(GetString("Rest_GPTaskNotAvailable"), handler.TaskName);
          throw new RestException(errStr, null, HttpStatusCode.InternalServerError);
        }
      } 
    }
  }
}
