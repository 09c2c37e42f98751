/*
 * Returns related records as JSON text, taken as MIME bytes from the handler's query. The bytes
 * are either copied straight to the output or, when Pretty is set, decoded as UTF-8, re-indented
 * and encoded again. Handler errors and a null query result become a 400 RestException. Those and
 * other failures are caught here and written through WriteException, with unexpected ones logged
 * and reported as 500.
 */
using System;
using System.Text;

using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.MapServer
{
  internal class QueryRelatedRecordsMapLayerJsonFormatter : JsonFormatter 
  {
    private QueryRelatedRecordsMapLayerRequestHandler handler;

    public QueryRelatedRecordsMapLayerJsonFormatter(
      QueryRelatedRecordsMapLayerRequestHandler handler) : base(handler) 
    {
      this.handler = handler;  
    }

    public override void Init() 
    {
      base.Init();
    }

    protected override void WriteJsonResponse()
    {
      try
      {
        // No query runs when parameter processing already reported errors.
        if (handler.Errors.Count == 0)
        {
          Context.Response.ContentType = "text/plain";
          QueryResult queryResults = handler.QueryResults(esriRelateResultFormat.esriRelateResultJSONAsMime);
          if (queryResults == null)
          {
            throw new RestException(GetString("Rest_CanNotPerformQuery"),
              null, System.Net.HttpStatusCode.BadRequest);
          }

          if (handler.Pretty)
          {
            string prettyJson = JsonWriter.PrettifyJson(0, handler.Indent, 
              Encoding.UTF8.GetString(queryResults.MimeData));
            byte[] data = Encoding.UTF8.GetBytes(prettyJson);
            Context.Response.OutputStream.Write(data, 0, data.Length);
          } 
          else 
          {
            Context.Response.OutputStream.Write(queryResults.MimeData, 0, queryResults.MimeData.Length);
          }
        } 
        else 
        {
          throw new RestException(
            GetString("Rest_CanNotPerformQuery"),
            null, System.Net.HttpStatusCode.BadRequest);
        }
      }
      catch (MatchingETagException ex)
      {
        // Passed up unchanged so it is not written as an error body like the other exceptions.
        throw ex;
      }
      catch (RestException e) 
      {
        WriteException(e, e.Code);
      }
      catch (Exception e) 
      {
        Logger.Append(e.Message + "\r\n" + e.StackTrace, LogPriority.ERROR);
        WriteException(new RestException(
          GetString("Rest_UnexpectedError"),
          e, System.Net.HttpStatusCode.InternalServerError),
          System.Net.HttpStatusCode.InternalServerError);
      }
    }
  }
}
