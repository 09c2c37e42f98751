/*
 * Handles a request for one named replica of a geodata service. The Replica property searches the
 * replica list loaded by the base handler for an exact name match, and GetFormatter picks an HTML
 * or JSON formatter for the result.
 */
using ESRI.ArcGIS.ADF.ArcGISServer;
using System.Web;

namespace ESRI.ArcGIS.REST.GeoDataServer
{
  internal class GeoDataReplicaRequestHandler : GeoDataServerRequestHandler
  {
    private string replicaName;
    private GPReplica replica;

    public GeoDataReplicaRequestHandler(HttpContext context, string folder, string serviceName, string replicaName)
      : base(context, folder, serviceName) 
    {
      this.replicaName = replicaName;    
    }

    public string ReplicaName
    {
      get { return replicaName; }
    }

    public GPReplica Replica
    {
      get
      {
        // The search runs only while no match is cached, so a missing name yields null and is
        // searched again on each access. A found replica is kept for later calls.
        if (replica == null && 
            this.GeoDataServiceInfo != null && 
            this.GeoDataServiceInfo.Replicas != null)
        {
          //lookup the replica
          foreach (GPReplica r in this.GeoDataServiceInfo.Replicas)
          { 
            if (r.Name == replicaName) 
            {
              replica = r;
              break;
            }
          }
        }
        
        return replica;
      }
    }


    protected override ResponseFormatter GetFormatter()
    {
      switch (Format)
      {
        case "html":
          return new GeoDataReplicaHtmlFormatter(this);
        case "json":
          return new GeoDataReplicaJsonFormatter(this);
        default:
          // Any other format falls back to the HTML formatter, which carries an invalid-format
          // exception.
          GeoDataReplicaHtmlFormatter formatter = new GeoDataReplicaHtmlFormatter(this);
          formatter.RestException = RequestHandlerUtils.GetInvalidFormatException();
          return formatter;
      }
    }

    public override string HelpPage
    {
      get { return this.RestConfig.Help.GeoDataService.GeoDataReplica; }
    }
  }
}
