/*
 * Serializes a geoprocessing job's result as JSON through the shared JSON writer. If writing fails
 * for any reason, the error is replaced with a server-error response that names the job as
 * unavailable.
 */
using System;
using System.Web;
using System.Net;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.GPServer
{
  internal class GPJobJsonFormatter : JsonFormatter
  {
    private GPJobRequestHandler handler;

    public GPJobJsonFormatter(GPJobRequestHandler handler) : base(handler) { this.handler = handler; }

    protected override void WriteJsonResponse()
    {
      using (JsonWriter jsonWriter = GetJsonWriter())
      {
        try
        {
          // Whatever this call throws is caught below and reported only as the job-not-available
          // message with the job ID.
          jsonWriter.WriteGPJobResult(handler);
        }
        catch
        {
          string msg = String.Format(GetString("Rest_JobNotAvailable"), handler.JobID);
          throw new RestException(msg, null, HttpStatusCode.InternalServerError);
        }
      }
    }
  }
}
