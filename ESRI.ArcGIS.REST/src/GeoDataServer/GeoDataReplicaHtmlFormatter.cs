/*
 * Renders a geodata replica's properties as an HTML page for the request handler passed to the
 * constructor. The header is built from the handler's replica name and cached, and the body writes
 * each replica field as a localized name/value pair through WritePropertyLoc. Breadcrumbs are
 * delegated to BreadcrumbWriter. When errors are already recorded the body writes nothing, and
 * when the handler returns no replica the body throws a RestException with HTTP 404 instead of
 * writing output.
 */
using System;
using System.Text;
using System.Net;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.GeoDataServer
{
    /// <summary>
    /// Outputs the replica information in formatted HTML.
    /// </summary>
    internal class GeoDataReplicaHtmlFormatter : HtmlFormatter
    {
        /// <summary>
        /// Kept as the concrete handler type so ReplicaName and Replica can be read; the same
        /// object also goes to the base constructor.
        /// </summary>
        GeoDataReplicaRequestHandler handler;
        /// <summary>
        /// Cached header text, null until Header is first read.
        /// </summary>
        private string header;

        public GeoDataReplicaHtmlFormatter(GeoDataReplicaRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        protected override string Header
        {
            get
            {
                // Built once; later reads return the stored string, including the fallback text if
                // the first attempt threw.
                if (this.header == null)
                {
                    // Any exception while formatting falls back to the not-found message, which
                    // reads ReplicaName again.
                    try
                    {
                        this.header = string.Format(GetString("Rest_GenericValue"), GetString("Rest_Replica"), handler.ReplicaName);
                    }
                    catch
                    {
                        this.header = string.Format(GetString("Rest_ErrorVersionNotFound"), handler.ReplicaName);
                    }
                }
                return this.header;
            }
        }

        protected override void WriteBody()
        {
            // Recorded errors suppress the replica fields entirely, so error output is not
            // followed by partial data.
            if (this.Errors.Count > 0)
            {
                return;
            }

            GPReplica replica = handler.Replica;
            if (replica != null)
            {
                WritePropertyLoc("Rest_ReplicaID", replica.ID.ToString());
                WritePropertyLoc("Rest_ReplicaVersion", replica.ReplicaVersion);
                WritePropertyLoc("Rest_CreationDate", replica.CreationDate);
                WritePropertyLoc("Rest_GUID", replica.GUID);
                // Enum.GetName turns the numeric value into its member name and returns null for a
                // value that is not a defined member; the same holds for the other enum fields
                // below.
                WritePropertyLoc("Rest_Role", Enum.GetName(typeof(esriReplicaRole), replica.Role));
                WritePropertyLoc("Rest_AccessType", Enum.GetName(typeof(esriReplicaAccessType), replica.AccessType));
                WritePropertyLoc("Rest_MyGenerationNumber", replica.MyGenerationNumber.ToString());
                WritePropertyLoc("Rest_SibGenerationNumber", replica.SibGenerationNumber.ToString());
                WritePropertyLoc("Rest_SibMyGenerationNumber", replica.SibMyGenerationNumber.ToString());
                WritePropertyLoc("Rest_ReplicaState", Enum.GetName(typeof(esriReplicaState), replica.ReplicaState));
                WritePropertyLoc("Rest_SibConnectionString", replica.SibConnectionString);
                
                // Model type, generation mode, spatial relation, query geometry and related-object
                // transfer come only from the description; reconcile policy below is written
                // whether or not it exists.
                if (replica.GPReplicaDescription != null)
                {
                    WritePropertyLoc("Rest_ModelType", Enum.GetName(typeof(esriReplicaModelType), replica.GPReplicaDescription.ModelType));
                    // bool.ToString gives "True" or "False", lowercased here to "true" or "false".
                    WritePropertyLoc("Rest_SingleGeneration", replica.GPReplicaDescription.SingleGeneration.ToString().ToLower());
                    WritePropertyLoc("Rest_SpatialRelationship", Enum.GetName(typeof(esriSpatialRelEnum), replica.GPReplicaDescription.SpatialRelation));
                    this.WriteQueryGeometry(replica);
                    WritePropertyLoc("Rest_TransferRelatedObjects", replica.GPReplicaDescription.TransferRelatedObjects.ToString().ToLower());
                }
                WritePropertyLoc("Rest_ReconcilePolicy", Enum.GetName(typeof(esriReplicaReconcilePolicyType), replica.ReconcilePolicy));
            }
            else
            {
                // A null replica becomes a 404 RestException whose message names the requested
                // replica.
                throw new RestException(String.Format(this.GetString("Rest_ReplicaNotFound"), handler.ReplicaName), null, HttpStatusCode.NotFound);
            }

        }

        private void WriteQueryGeometry(GPReplica r)
        {
            // Writes the label with an empty value so the geometry written next appears under it.
            WritePropertyLoc("Rest_QueryGeometry", "");
            WriteGeometry(r.GPReplicaDescription.QueryGeometry);
        }

        protected override void WriteBreadcrumbs()
        {
            BreadcrumbWriter.WriteGeoDataReplicaBreadcrumbs(handler);
        }
    }
}
