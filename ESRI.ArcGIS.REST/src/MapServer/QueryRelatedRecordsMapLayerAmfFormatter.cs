/*
 * Returns related records in AMF by copying the query's MIME bytes straight to the output. The
 * query runs in Init and is skipped when the handler already has errors, so WriteAmfResponse
 * relies on Init having run first. With errors it throws a 400, which the base class writes as
 * JSON.
 */
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.MapServer
{
  internal class QueryRelatedRecordsMapLayerAmfFormatter : AmfFormatter 
  {
    private QueryRelatedRecordsMapLayerRequestHandler handler;
    private QueryResult queryResults;

    public QueryRelatedRecordsMapLayerAmfFormatter(
      QueryRelatedRecordsMapLayerRequestHandler handler) : base(handler) 
    {
      this.handler = handler;  
    }

    protected override void WriteBreadcrumbs()
    {
      BreadcrumbWriter.WriteMapServerBreadcrumbs(handler);
    }

    public override void Init() 
    {
      base.Init();
      if (handler.Errors.Count > 0) { return; }
      queryResults = handler.QueryResults(esriRelateResultFormat.esriRelateResultAMFAsMime);
    }

    protected override void WriteAmfResponse()
    {
      if (handler.Errors.Count == 0)
      {
        Context.Response.ContentType = "application/x-amf";
        Context.Response.OutputStream.Write(queryResults.MimeData, 0, 
          queryResults.MimeData.Length);
      } 
      else 
      {
        throw new RestException(GetString("Rest_CanNotPerformQuery"),
          null, System.Net.HttpStatusCode.BadRequest);
      }
    }
  }
}
