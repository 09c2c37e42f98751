/*
 * Handles requests about a single geodata replica. The replicaID query parameter is captured
 * during parameter processing. The Replica property then fetches that replica through the
 * replication proxy on first use, keeping both the object and its serialized string. The resource
 * name comes from the parsed request.
 */
using System;
using System.Web;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.GeoDataServer
{
  internal class GeoDataReplicaRequestHandler : RequestHandler
    {
        
        public const string PARAM_REPLICAID = "replicaID";        

        string replicaID;
        GPReplica replica;
        string sReplica;

        public GeoDataReplicaRequestHandler(HttpContext context, RestRequest request)
            : base(context, request)
      {
      }

      public override void Init()
      {
          base.Init();
          // sReplica is set only by the Replica getter, so this error appears only if that getter
          // has already fetched a replica by this point.
          if (sReplica != null)
          {
              Errors.Add(GetString("TheOperationIsManagedInternallyByTheServer"));
          }
      }
      protected override ResponseFormatter GetFormatter()
        {
            switch (Format)
            {
                // Both html and json use the JSON formatter. Any other format gets the HTML
                // formatter carrying an invalid-format exception.
                case "html":
                case "json":
                    return new GeoDataReplicaJsonFormatter(this);
                default:
                    var formatter = new GeoDataHtmlFormatter(this);
                    formatter.RestException = RequestHandlerUtils.GetInvalidFormatException();
                    return formatter;
            }
        }

        public override string HelpPage
        {
            get { return RestConfig.Help.GeoDataService.GeoDataReplica; }
        }

        public GPReplica Replica
        {
            get
            {
                // A lookup runs only while nothing is cached. A null result leaves both fields
                // null, so a later read tries again, and an exception only adds its message to
                // Errors.
                if (replica == null && sReplica == null && replicaID != null)
                {
                    try
                    {
                        replica = GetReplicationProxy().GetReplica(replicaID);
                        if (replica != null)
                        {
                            sReplica = replica.SerializeToString(false);
                        }
                    }
                    catch (Exception e)
                    {
                        Errors.Add(e.Message);
                    }
                }
                return replica;
            }
        }


      protected override void ProcessQueryParameter(string name, string value)
      {
          // The parameter name matches without regard to case.
          if (string.Compare(name, PARAM_REPLICAID, true) == 0)
          {
              replicaID = value;
          }
          else
              base.ProcessQueryParameter(name, value);
      }

      public override void SetFromRequest(RestRequest request)
      {
          base.SetFromRequest(request);
          if (request != null)
          {
              // Reading Resource consumes tokens from the request's UriTokens list.
              ResourceName = request.Resource;
          }
      }      
    }
}
