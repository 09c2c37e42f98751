/*
 * Fetches one feature of a layer or standalone table by its object ID and keeps it as a
 * RecordsResult for the HTML or JSON feature formatters. It extends the layer handler, whose
 * lazily resolved metadata shapes both the query and the result: time support, the table
 * description, and the geometry, ID and display fields. CanExecute only checks that no errors have
 * been recorded. On failure ExecuteRequest logs a localized message and adds it to Errors, leaving
 * result null. The exception is MatchingETagException, which is passed on to the caller.
 */
namespace ESRI.ArcGIS.REST.MapServer
{
    using ESRI.ArcGIS.ADF.ArcGISServer;
    using System;
    using System.Net;
    using System.Collections.Generic;
    using System.Web;

    internal class MapFeatureRequestHandler : MapLayerRequestHandler
    {
        /// <summary>
        /// Object ID sent in the query's FIDSet and inserted into error messages.
        /// </summary>
        internal int featureID; // used by MapAttachmentsRequestHandler
        /// <summary>
        /// Null until ExecuteRequest succeeds.
        /// </summary>
        internal RecordsResult result;

        public MapFeatureRequestHandler(HttpContext context, string folder, string mapServiceName, int layerID, int featureID) :
            base(context, folder, mapServiceName, layerID)
        {
            this.featureID = featureID;
        }

        protected override ResponseFormatter GetFormatter()
        {
            switch (Format)
            {
                case "html":
                    return new MapFeatureHtmlFormatter(this);
                case "json":
                    return new MapFeatureJsonFormatter(this);
                default:
                    // Just use HTML formatter as a default
                    return new MapFeatureHtmlFormatter(this) { RestException = new RestException(string.Format(GetString("Rest_UnsupportedFormat"), Format), null, HttpStatusCode.BadRequest) };

            }
        }

        public override string HelpPage
        {
            get { return RestConfig.Help.MapService.Feature; }
        }

        public override bool CanExecute()
        {
            return (Errors.Count <= 0);
        }

        /// <summary>
        /// Virtual so the attachments handler can replace this record query with its own request
        /// for the same feature ID.
        /// </summary>
        protected internal virtual void ExecuteRequest()
        {
            try
            {
                QueryFilter queryFilter;
                // Time-aware layers and tables get a TimeQueryFilter whose output time reference
                // is UTC, so date values come back in UTC; all others use a plain QueryFilter.
                if (SupportsTime)
                {
                    TimeQueryFilter timeQueryFilter = new TimeQueryFilter();
                    queryFilter = timeQueryFilter;

                    timeQueryFilter.OutputTimeReference = new TimeReference() { TimeZoneNameID = "Etc/UTC" };
                }
                else
                {
                    queryFilter = new QueryFilter();
                }
                // Requests every field and limits the query to the single object ID, so at most
                // one record is expected back.
                queryFilter.SubFields = "*";
                queryFilter.FIDSet = new FIDSet();
                queryFilter.FIDSet.FIDArray = new int[] { featureID };
                
                // For layers this also turns on geometry densification in the returned
                // description; see GetMapTableDescription.
                MapTableDescription description = GetMapTableDescription(LayerID, IsStandAloneTable, LayerDescriptions, StandaloneTableDescriptions);

                using (MapServerProxy proxy = GetProxy())
                {
                    QueryResult queryResult = proxy.QueryData(MapName, description, queryFilter, new QueryResultOptions());
                    
                    // If there's no exception at this point, the query is valid.
                    RecordSet recordSet = (RecordSet)queryResult.Object;

                    // Field names are taken from the returned record set, in its order, rather
                    // than from the layer metadata.
                    ESRI.ArcGIS.ADF.ArcGISServer.Field[] adfFields = recordSet.Fields.FieldArray;
                    int numFields = adfFields.Length;
                    List<string> fields = new List<string>(adfFields.Length);
                    for (int i = 0; i < numFields; i++)
                        fields.Add(adfFields[i].Name);

                    result = new RecordsResult(recordSet,
                        GeometryField,
                        IdField,
                        DisplayField,
                        fields,
                        true
                        );
                }
            }
            catch (MatchingETagException eEx)
            {
                // ETag matches are passed on unchanged so the caller can handle them instead of
                // reporting a failure.
                throw eEx;
            }
            catch (Exception attEx)
            {
                // Any other failure, including a record set that cannot be cast, is logged and
                // added to Errors with the feature ID, and result stays null.
                string error = string.Format(GetString("Rest_UnableToRetrieveFeature"), featureID);
                Logger.Error(error, attEx);
                Errors.Add(error);
            }
        }
    }
}
