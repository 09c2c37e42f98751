/*
 * Handles a related-records query on a feature layer. As each query parameter arrives, it keeps
 * the raw string and parses it: object ids, return-geometry, output spatial reference, definition
 * expression, out fields, and a relationship id. The relationship id is looked up among the origin
 * table's relations to find the related table. ExecuteQuery builds the field list and asks the
 * feature server proxy for the related objects. For JSON and AMF it stores raw bytes in
 * responseData, and for other formats it stores DataObjectGroups in relatedGroups. Parse and query
 * failures become entries in Errors, which make CanExecute return false.
 */
using System;
using System.Web;

using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.Server;

namespace ESRI.ArcGIS.REST.FeatureServer
{
    internal class QueryRelatedRecordsRequestHandler : FeatureLayerRequestHandler
    {
        /// <summary>
        /// The raw parameter strings are kept so the HTML form can show them again.
        /// </summary>
        internal string inObjectIdsStr = null;
        internal string inRelationshipIdStr = null;
        internal string inReturnFieldsStr = null;
        internal string inDefinitionExpressionStr = null;
        internal string inReturnGeometryStr = null;
        internal string inOutSRStr = null;

        internal int[] objectIds;
        internal int? relationshipId = null;
        /// <summary>
        /// Starts as true so a missing returnGeometry parameter returns geometry.
        /// </summary>
        internal bool returnGeometry = true;
        internal SpatialReference outSR;

        /// <summary>
        /// Set only by SetRelatedTable from a valid relationship id; null otherwise.
        /// </summary>
        internal DataObjectTable relatedTable;

        internal DataObjectGroups relatedGroups;
        /// <summary>
        /// Filled only for the json and amf formats, with the server's embedded serialized data.
        /// </summary>
        internal byte[] responseData;

        internal QueryRelatedRecordsRequestHandler(HttpContext context, string folder,
            string featureServiceName, int layerID)
            : base(context, folder, featureServiceName, layerID)
        {

            // The service must allow queries, otherwise construction fails.
            if (!this.FeatureServiceInfo.CanQuery)
            {
                throw RequestHandlerUtils.GetUnsupportedOperationException("Query Related");
            }
            this.SuppressETag = true;
            
        }

        public override string HelpPage
        {
            get
            {
                return this.RestConfig.Help.FeatureService.QueryRelatedRecords;
            }
        }

        protected override void ProcessQueryParameter(string name, string value)
        {
            if (string.Compare(name, "objectIds", true) == 0)
            {
                inObjectIdsStr = value;
                objectIds = GetFeatureIDs(value);
            }
            else if (string.Compare(name, "relationshipId", true) == 0)
            {
                inRelationshipIdStr = value;
                // SetRelatedTable runs right after parsing and returns early if Errors already
                // holds an entry from this or an earlier parameter, leaving relatedTable null.
                SetRelationshipId(value);
                SetRelatedTable();
            }
            else if (string.Compare(name, "outFields", true) == 0)
            {
                inReturnFieldsStr = value;
            }
            else if (string.Compare(name, "definitionExpression", true) == 0)
            {
                inDefinitionExpressionStr = value;
            }
            else if (string.Compare(name, "returnGeometry", true) == 0) 
            {
                inReturnGeometryStr = value;
                // bool.TryParse accepts only true or false, in any letter case; on failure it sets
                // returnGeometry to false as well as adding the error.
                if (!bool.TryParse(value, out returnGeometry)) 
                {
                    Errors.Add(string.Format(GetString("Rest_ParamInvalid"), name));
                }
            }
            else if (string.Compare(name, "outSR", true) == 0)
            {
                inOutSRStr = value;
                outSR = RequestHandlerUtils.GetSpatialReference("outSR", value, this, false);
            }
            else
            {
                base.ProcessQueryParameter(name, value);
            }
        }

        /// <summary>
        /// Besides html and json, this handler also accepts amf.
        /// </summary>
        protected override ResponseFormatter GetFormatter()
        {
            switch (Format)
            {
                case "html":
                    return new QueryRelatedRecordsHtmlFormatter(this);
                case "json":
                    return new QueryRelatedRecordsJsonFormatter(this);
                case "amf":
                    return new QueryRelatedRecordsAmfFormatter(this);
            }
            var formatter = new QueryRelatedRecordsHtmlFormatter(this);
            formatter.RestException = RequestHandlerUtils.GetInvalidFormatException();
            return formatter;            
        }

        /// <summary>
        /// If several relations share the id, the last match wins; if none match, -1 is looked up
        /// and a null result records an invalid relationshipId error.
        /// </summary>
        private void SetRelatedTable()
        {
            // Cleared first so a failed or repeated relationshipId never leaves an earlier table
            // in place.
            this.relatedTable = null;
            if ( (Errors.Count > 0) || (!relationshipId.HasValue) )
            {
                return;
            }

            // Get the related table id from the relationship class
            DataObjectTable originTable = featureServiceInfo.GetDataObjectTable(tableID);
            if (originTable == null)
            {
                Errors.Add(string.Format(GetString("Rest_InvalidParameterValue"), "relationshipId"));
                return;
            }

            int relatedTableId = -1;
            foreach (RelateInfo relateInfo in originTable.Relations)
            {
                if ( relateInfo.RelationshipID == relationshipId.GetValueOrDefault() &&
                    (relationshipId.HasValue) )
                {
                    relatedTableId = relateInfo.RelatedTableID;
                }
            }

            relatedTable = featureServiceInfo.GetDataObjectTable(relatedTableId);
            if (relatedTable == null)
            {
                Errors.Add(string.Format(GetString("Rest_InvalidParameterValue"), "relationshipId" ));
            }
        }

        /// <summary>
        /// Empty text records a null-parameter error and non-numeric text records an invalid-value
        /// error; in both cases relationshipId keeps its previous value.
        /// </summary>
        private void SetRelationshipId(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                int relId;
                if (int.TryParse(value, out relId))
                {
                    relationshipId = relId;
                }
                else 
                {
                    Errors.Add(string.Format(GetString("Rest_InvalidParameterValue"), "relationshipId" ));
                }
            }
            else
            {
                Errors.Add(string.Format(GetString("Rest_NullParameter"), "relationshipId" ));
            }
        }

        /// <summary>
        /// For outFields NAME,TYPE on a feature layer with geometry field SHAPE and returnGeometry
        /// true, the result is NAME,TYPE,SHAPE; with empty outFields it is just SHAPE; for a table
        /// without geometry it is outFields unchanged, possibly null.
        /// </summary>
        private string GetReturnFields() 
        {
            if (relatedTable == null) 
            {
                return string.Empty;
            }

            string geomField = null;
            if (relatedTable is GraphicFeatureLayer) 
            {
                geomField = ((GraphicFeatureLayer)relatedTable).GeometryFieldName;
            }

            string returnFields = this.inReturnFieldsStr;

            // if returnGeometry==true and we have a geometry field, add it to outFields if it 
            // isn't already there
            if (returnGeometry && !string.IsNullOrEmpty(geomField)) 
            {
                if (string.IsNullOrEmpty(returnFields)) 
                {
                    returnFields = geomField;
                }
                else if (!QueryFeaturesRequestHandler.HasGeometryField(returnFields, geomField)) 
                {                    
                    returnFields = returnFields + "," + geomField;
                }
            }
            return returnFields;
        }

        public override bool CanExecute()
        {
            if (Errors.Count > 0)
            {
                return false;
            }
            // Both parsed objectIds and a resolved related table are required before a query is
            // sent.
            return (objectIds != null && relatedTable != null);
        }

        internal void ExecuteQuery()
        {
            if (!this.CanExecute())
            {
                return;
            }

            try
            {
                // An empty field list, meaning no outFields and no geometry field to add, is
                // rejected; the exception is caught below and becomes an error entry.
                string returnFields = GetReturnFields();
                if (string.IsNullOrEmpty(returnFields))
                {
                    throw new ArgumentException("'outFields' param not specified");
                }

                using (FeatureServerProxy fsProxy = GetProxy())
                {
                    // Create a TimeReference and TimeZone to serialize as Date fields correctly
                    TimeReference timeRef = new TimeReference();
                    timeRef.TimeZoneNameID = "Etc/UTC";

                    ServiceDataOptions dataOptions = new ServiceDataOptions();
                    // JSON and AMF ask the server for embedded serialized output that is passed
                    // through as bytes; every other format asks for native objects.
                    switch (Format)
                    {
                        case "json":
                            dataOptions.Format = "JSON";
                            dataOptions.TransportType = esriTransportType.esriTransportTypeEmbedded;
                            dataOptions.TransportTypeSpecified = true;
                            break;
                        case "amf":
                            dataOptions.Format = "AMF";
                            dataOptions.TransportType = esriTransportType.esriTransportTypeEmbedded;
                            dataOptions.TransportTypeSpecified = true;
                            break;                            
                        default:
                            dataOptions.Format = "Native";
                            break;
                    }

                    // relationshipId.Value has a value here because relatedTable, required by
                    // CanExecute, is set only when relationshipId has one.
                    ServiceData serviceData = fsProxy.QueryRelatedObjects(
                        tableID, objectIds, relationshipId.Value, inDefinitionExpressionStr, returnFields, returnGeometry, outSR, timeRef, dataOptions);
                    switch (Format)
                    {
                        case "json":
                            responseData = serviceData.EmbeddedData;
                            break;
                        case "amf":
                            responseData = serviceData.EmbeddedData;
                            break;
                        default:
                            this.relatedGroups = (DataObjectGroups)serviceData.Object;
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure is logged with its exception and reported to the client only as this
                // generic message.
                string message = GetString("Rest_UnableToPerformQuery");
                Logger.Error(message, e);
                Errors.Add(message);
            }
        }
    }
}
