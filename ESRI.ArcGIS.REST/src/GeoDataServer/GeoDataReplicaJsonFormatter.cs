/*
 * Writes one geodatabase replica, taken from the request handler, as a JSON object.
 * WriteJsonResponse opens the object, writes the replica's properties with enum values given by
 * name, adds description properties only when a description exists, then closes the object. A
 * missing replica throws a not-found RestException instead.
 */
using System;
using System.Web;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.GeoDataServer
{
  internal class GeoDataReplicaJsonFormatter : JsonFormatter
  {
    /// <summary>
    /// Gives the formatter both the replica to write and, when that replica is null, the replica
    /// name used in the not-found message.
    /// </summary>
    GeoDataReplicaRequestHandler handler;
    public GeoDataReplicaJsonFormatter(GeoDataReplicaRequestHandler handler) : base(handler)
      {
          this.handler = handler;
      }

      protected override void WriteJsonResponse()
      {
          using (JsonWriter writer = GetJsonWriter()) 
          {
              writer.StartObject();

              GPReplica replica = handler.Replica;
              // A null replica throws after the object is already opened. Leaving the using block
              // still disposes the writer, so the object is never closed.
              if (replica != null)
              {
                  writer.WritePropertyIndented("name", replica.Name);
                  writer.AppendPropertyIndented("id", replica.ID);
                  writer.AppendPropertyIndented("replicaVersion", replica.ReplicaVersion);
                  writer.AppendPropertyIndented("guid", replica.GUID);
                  // Enum.GetName writes the member name rather than its number. It yields null for
                  // a value with no defined member.
                  writer.AppendPropertyIndented("role", Enum.GetName(typeof(esriReplicaRole), replica.Role));
                  writer.AppendPropertyIndented("accessType", Enum.GetName(typeof(esriReplicaAccessType), replica.AccessType));
                  writer.AppendPropertyIndented("myGenerationNumber", replica.MyGenerationNumber);
                  writer.AppendPropertyIndented("sibGenerationNumber", replica.SibGenerationNumber);
                  writer.AppendPropertyIndented("sibMyGenerationNumber", replica.SibMyGenerationNumber);
                  writer.AppendPropertyIndented("replicaState", Enum.GetName(typeof(esriReplicaState), replica.ReplicaState));
                  writer.AppendPropertyIndented("sibConnectionString", replica.SibConnectionString);

                  GPReplicaDescription replicaDescription = replica.GPReplicaDescription;
                  if (replicaDescription != null)
                  {
                      writer.AppendPropertyIndented("modelType", Enum.GetName(typeof(esriReplicaModelType), replicaDescription.ModelType));
                      writer.AppendPropertyIndented("singleGeneration", replicaDescription.SingleGeneration);
                      writer.AppendPropertyIndented("spatialRelation", Enum.GetName(typeof(esriSpatialRelEnum), replicaDescription.SpatialRelation));

                      // The geometry is written under the given type property name and the given
                      // geometry property name.
                      writer.AppendGeometryProperty(replicaDescription.QueryGeometry, "queryGeometryType", "queryGeometry"); 

                      writer.AppendPropertyIndented("transferRelatedObjects", replicaDescription.TransferRelatedObjects);
                  }
                  // Written whether or not a description exists.
                  writer.AppendPropertyIndented("reconcilePolicy", Enum.GetName(typeof(esriReplicaReconcilePolicyType), replica.ReconcilePolicy));

              }
              else
                  throw new RestException(String.Format(GetString("Rest_ReplicaNotFound"), handler.ReplicaName), null, System.Net.HttpStatusCode.NotFound);

              writer.EndObjectIndented();
          }           
      }
    }
}
