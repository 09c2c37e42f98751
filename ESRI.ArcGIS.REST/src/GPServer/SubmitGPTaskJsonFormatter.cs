/*
 * Validates a geoprocessing task submission during Init and writes its JSON result later. Init
 * keeps any RestException from validation in restException, and WriteJsonResponse rethrows it
 * before writing anything, so validation errors surface at output time. An asynchronous request is
 * answered with the status of the job the handler names by JobID, and a synchronous one with the
 * handler's execute result. Any failure while writing becomes an InternalServerError naming the
 * task.
 */
using System.Web;
using System.Web.Script.Serialization;
using System.ServiceModel.Syndication;
using System.Net;

using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.ADF.Nas.REST;
using ESRI.ArcGIS.ADF.Nas.REST.MapServer;
using ESRI.ArcGIS.ADF.Nas.REST.CachedMapServer;
using ESRI.ArcGIS.ADF.Nas.REST.GPServer;
using ESRI.ArcGIS.ADF.Web.DataSources.ArcGISServer;
using ESRI.ArcGIS.ADF.Web.DataSources;
using ESRI.ArcGIS.ADF.Web.Display.Symbol;
using ESRI.ArcGIS.ADF.Web.Display.Drawing;
using ESRI.ArcGIS.ADF.Web.Display.Renderer;
using ESRI.ArcGIS.ADF.Web;
using ESRI.ArcGIS.ADF.Web.UI.WebControls;
using ESRI.ArcGIS.ADF.Web.Common.Utility;
using ESRI.ArcGIS.GISClient;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.GlobeCore;
using ESRI.ArcGIS.ADF.MapServer.Serialization.Json;

namespace ESRI.ArcGIS.REST.GPServer
{
  internal class SubmitGPTaskJsonFormatter : JsonFormatter
  {
    private SubmitGPTaskRequestHandler handler;
    private RestException restException;

    public SubmitGPTaskJsonFormatter(SubmitGPTaskRequestHandler handler) : base(handler)
    {
      this.handler = handler;
    }

    public override void Init()
    {
      base.Init();
      try
      {
        handler.ValidateRequest();
      }
      catch (MatchingETagException ex)
      {
        // Rethrown so it leaves Init at once instead of being held for WriteJsonResponse.
        throw ex;
      }
      catch (RestException rex)
      {
        restException = rex;
      }
    }

    protected override void WriteJsonResponse()
    {
      if (restException != null)
      {
        throw restException;
      }

      using (var json = GetJsonWriter())
      {
        try
        {
          if (handler.IsAsyncRequest)
          {
            var gpJobHander = new GPJobRequestHandler(Context, handler.FolderName, handler.GPServiceName, handler.TaskName, handler.JobID);
            json.WriteGPJobResult(gpJobHander);
          }
          else if (handler.ExecuteResult != null)
          {
            json.WriteExecuteTaskResult(handler);
          }
        }
        catch
        {
          string Error = string.Format(GetString("Rest_GPTaskNotAvailable"), handler.TaskName);
          throw new RestException(Error, null, HttpStatusCode.InternalServerError);
        }
      }
    }
  }
}
