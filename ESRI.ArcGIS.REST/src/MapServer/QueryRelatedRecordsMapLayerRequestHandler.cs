/*
 * Handles a query-related-records request on a map layer. ProcessQueryParameter keeps each
 * recognized query string value as raw text. AfterProcessingQueryParameters converts these into
 * typed values, adding an error for each missing or invalid one. QueryResults then sends a
 * RelateDescription built from them to the map server. The relationship id leads through
 * RelateInfos to the related table, and that table's fields, geometry field and definition
 * expressions decide which columns are requested and filtered. The server result is cached in
 * queryResult, and field positions for the formatters are computed from the returned record set.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Web;
using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.ADF.Connection;
using ESRI.ArcGIS.ADF.Connection.AGS;
using ESRI.ArcGIS.ADF.Connection.Local;
using ESRI.ArcGIS.ADF.Web;
using ESRI.ArcGIS.Server;

namespace ESRI.ArcGIS.REST.MapServer
{
    internal class QueryRelatedRecordsMapLayerRequestHandler : MapLayerRequestHandler
    {
        /// <summary>
        /// Holds parameter values exactly as received, so formatters can echo them back through the
        /// *String properties even when parsing fails.
        /// </summary>
        private class RawQueryParameters
        {
            public string objectIds;
            public string relationshipId;
            public string outFields;
            public string definitionExpression;
            public string returnGeometry;
            public string maxAllowableOffset;
            public string outSR;
        }
        /// <summary>
        /// Parsed forms of the raw parameters. The defaults apply when a parameter is absent:
        /// returnGeometry is true and maxAllowableOffset is 0, which leaves generalization off.
        /// </summary>
        private class ProcessedQueryParameters
        {
            public int[] objectIds;
            public int? relationshipId = null;
            public List<string> outFields = new List<string>();
            public string definitionExpression;
            public bool returnGeometry = true;
            public double maxAllowableOffset = 0.0;
            public SpatialReference outSR;
        }
        private bool returnShapeFields = false;
        private string relatedGeometryField;
        private Fields relatedTableFields;
        private int attributeCount = 0;
        private QueryResult queryResult;
        private RawQueryParameters rawParams = new RawQueryParameters();
        private ProcessedQueryParameters processedParams = new ProcessedQueryParameters();
        private bool hasParams = false;

        /// <summary>
        /// Position of the geometry field: first within the requested field list, then, after
        /// results arrive, within the returned record set's fields. It is -1 when there is none.
        /// </summary>
        private int geometryFieldIndex = -1;
        private List<int> returnFieldsIndices = new List<int>();

        public QueryRelatedRecordsMapLayerRequestHandler(HttpContext context, string folder, string mapServiceName, int layerID)
            : base(context, folder, mapServiceName, layerID)
        {
            // The query capability comes from the service's WebCapabilities list, read by
            // MapServiceInfo.
            if (!this.MapServiceInfo.SupportsQueryCapability)
                Errors.Add(GetString("Rest_QueryLayerNotSupported"));
        }

        public string QueryDefinitionExpressionString
        {
            get { return this.rawParams.definitionExpression; }
        }
        public SpatialReference OutSR
        {
            get { return processedParams.outSR; }
        }
        public string OutSRString
        {
            get { return this.rawParams.outSR; }
        }
        public string OutFields
        {
            get { return this.rawParams.outFields; }
        }
        public bool ReturnGeometry
        {
            get { return processedParams.returnGeometry; }
        }
        /// <summary>
        /// Resolves and caches the related table's fields on first access. It returns null while no
        /// relationship id has been parsed. An unknown id records an error and passes -1 to
        /// GetRelatedTableFields, which returns null, so nothing is cached and the lookup runs
        /// again on the next access.
        /// </summary>
        public Fields RelatedTableFields
        {
            get
            {
                if (relatedTableFields == null)
                {
                    if (RelationshipId == null)
                        return null;

                    int ID = GetTableIdByRelationshipId((int)RelationshipId);
                    if (ID == -1)
                        Errors.Add(string.Format("relationshipID ({0}) not found", (int)RelationshipId));

                    this.relatedTableFields = GetRelatedTableFields(ID);
                }
                return relatedTableFields;
            }
        }
        /// <summary>
        /// Computed from the relatedTableFields field rather than the property, so
        /// RelatedTableFields must be read first; SetOutFields does this before it asks for the
        /// geometry field.
        /// </summary>
        public string RelatedGeometryField
        {
            get
            {
                if (relatedGeometryField == null)
                {
                    relatedGeometryField = RequestHandlerUtils.GetGeometryField(relatedTableFields);
                }
                return relatedGeometryField;
            }
        }
        public string InMaxAllowableOffsetString
        {
            get { return rawParams.maxAllowableOffset; }
        }
        public int GeometryFieldIndex
        {
            get { return geometryFieldIndex; }
        }
        public List<int> AttributeIndices
        {
            get { return returnFieldsIndices; }
        }
        public string ObjectIdsString
        {
            get { return rawParams.objectIds; }
        }
        public int? RelationshipId
        {
            get { return processedParams.relationshipId; }
        }
        public override ESRI.ArcGIS.REST.ResponseCacheMode ResponseCacheMode
        {
            get { return ESRI.ArcGIS.REST.ResponseCacheMode.DYNAMIC; }
        }

        /// <summary>
        /// Formats are matched case-sensitively. Any other value returns the HTML formatter
        /// carrying an invalid-format exception.
        /// </summary>
        protected override ResponseFormatter GetFormatter()
        {
            switch (this.Format)
            {
                case "html":
                    return new QueryRelatedRecordsMapLayerHtmlFormatter(this);
                case "json":
                    return new QueryRelatedRecordsMapLayerJsonFormatter(this);
                case "amf":
                    return new QueryRelatedRecordsMapLayerAmfFormatter(this);
            }
            return new QueryRelatedRecordsMapLayerHtmlFormatter(this) { RestException = RequestHandlerUtils.GetInvalidFormatException() };
        }

        public override string HelpPage { get { return this.RestConfig.Help.MapService.QueryRelatedRecordsMapLayer; } }

        /// <summary>
        /// Names match case-insensitively. Any parameter at all sets hasParams, including ones
        /// passed on to the base handler.
        /// </summary>
        protected override void ProcessQueryParameter(string name, string value)
        {
            this.hasParams = true;
            if (string.Compare(name, "objectIds", true) == 0)
            {
                this.rawParams.objectIds = value;
            }

            else if (string.Compare(name, "relationshipId", true) == 0)
            {
                this.rawParams.relationshipId = value;
            }

            else if (string.Compare(name, "outSR", true) == 0)
            {
                this.rawParams.outSR = value;
            }

            else if (string.Compare(name, "outFields", true) == 0)
            {
                this.rawParams.outFields = value;
            }

            else if (string.Compare(name, "definitionExpression", true) == 0)
            {
                this.rawParams.definitionExpression = value;
            }

            else if (string.Compare(name, "maxAllowableOffset", true) == 0)
            {
                this.rawParams.maxAllowableOffset = value;
            }

            else if (string.Compare(name, "returnGeometry", true) == 0)
            {
                this.rawParams.returnGeometry = value;
            }
            else
                base.ProcessQueryParameter(name, value);
        }

        protected override void AfterProcessingQueryParameters()
        {
            // With no query parameters at all, nothing is validated. objectIds and relationshipId
            // then stay null, so QueryResults never contacts the server.
            if (!this.hasParams)
                return;
            this.SetObjectIds(this.rawParams.objectIds);
            // The relationship id must be set before SetOutFields runs, because SetOutFields reads
            // RelatedTableFields, which needs the id to find the related table.
            this.SetRelationshipId(this.rawParams.relationshipId);
            // An outSR that RequestHandlerUtils cannot resolve falls back to the map's own spatial
            // reference. An absent outSR leaves OutSR null.
            if (!string.IsNullOrEmpty(this.rawParams.outSR))
            {
                this.processedParams.outSR = RequestHandlerUtils.GetSpatialReference("outSR", rawParams.outSR, this, false);
                if (processedParams.outSR == null)
                    processedParams.outSR = MapServerInfo.SpatialReference;
            }

            if (!string.IsNullOrEmpty(this.rawParams.definitionExpression))
            {
                this.processedParams.definitionExpression = this.rawParams.definitionExpression;
            }
            if (!string.IsNullOrEmpty(this.rawParams.maxAllowableOffset))
            {
                if (!double.TryParse(this.rawParams.maxAllowableOffset, NumberStyles.Float, CultureInfo.InvariantCulture, out this.processedParams.maxAllowableOffset))
                {
                    this.Errors.Add(string.Format(GetString("Rest_ParamInvalid"), "maxAllowableOffset"));
                }
            }
            // returnGeometry is parsed before SetOutFields because the field selection and the
            // geometry index depend on it.
            if (!string.IsNullOrEmpty(this.rawParams.returnGeometry))
            {
                if (!bool.TryParse(this.rawParams.returnGeometry, out this.processedParams.returnGeometry))
                {
                    this.Errors.Add(string.Format(GetString("Rest_ParamInvalid"), "returnGeometry"));
                }
            }
            this.SetOutFields(this.rawParams.outFields);
        }

        /// <summary>
        /// Spaces are stripped and the list is split on commas, so "1, 2,3" gives [1, 2, 3].
        /// int.TryParse stores 0 for any entry it cannot parse.
        /// </summary>
        private void SetObjectIds(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                string[] strObjectIds = value.Replace(" ", "").Split(',');
                int len = strObjectIds.Length;
                processedParams.objectIds = new int[len];
                try
                {
                    for (int oi = 0; oi < len; oi++)
                    {
                        int.TryParse(strObjectIds[oi], out processedParams.objectIds[oi]);
                    }
                }
                catch
                {
                    Errors.Add(string.Format(GetString("Rest_InvalidParameterValue"), "objectIds"));
                }
            }
            else
            {
                Errors.Add(string.Format(GetString("Rest_NullParameter"), "objectIds"));
            }
        }
        /// <summary>
        /// A missing or non-integer value adds an error and leaves relationshipId null, which later
        /// stops QueryResults from querying.
        /// </summary>
        private void SetRelationshipId(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                int id;

                if (!int.TryParse(value, out id))
                {
                    Errors.Add(string.Format(GetString("Rest_InvalidParameterValue"), "relationshipId"));
                    return;
                }
                else
                    processedParams.relationshipId = id;
            }
            else
            {
                Errors.Add(string.Format(GetString("Rest_NullParameter"), "relationshipId"));
            }
        }
        /// <summary>
        /// Builds processedParams.outFields without duplicates. An empty value is an error, and any
        /// value containing * selects every field of the related table.
        /// </summary>
        private void SetOutFields(string value)
        {
            try
            {
                if (string.IsNullOrEmpty(value))
                {
                    Errors.Add(string.Format(GetString("Rest_InvalidParameterValue"), "outFields"));
                    return;
                }

                bool returnsAll = value.Contains("*");

                if (returnsAll)
                {
                    if (RelatedTableFields == null)
                        return;
                    foreach (Field f in RelatedTableFields.FieldArray)
                    {
                        // With *, the geometry field's position is recorded even when geometry is
                        // off, but the field itself is added only when returnGeometry is true.
                        // Shape_Length and Shape_Area are also dropped when geometry is off. For
                        // example, fields OBJECTID, SHAPE, NAME with returnGeometry=false give
                        // outFields OBJECTID, NAME and a geometryFieldIndex of 1.
                        if (string.Compare(f.Name, RelatedGeometryField, true) == 0)
                        {
                            geometryFieldIndex = this.processedParams.outFields.Count;
                            if (!this.processedParams.returnGeometry)
                                continue;
                        }
                        if (this.processedParams.returnGeometry || ((string.Compare(f.Name, "Shape_Length", true) != 0) && (string.Compare(f.Name, "Shape_Area", true) != 0)))
                            this.AddFieldToReturnFields(f.Name);
                    }
                }
                else
                {
                    // Named fields are kept only if they exist in the related table, and the
                    // geometry field is appended last when geometry is requested. For example,
                    // "NAME,BOGUS" with geometry on and a geometry field SHAPE gives NAME, SHAPE
                    // and a geometryFieldIndex of 1.
                    string[] values = value.Replace(" ", "").Split(',');
                    foreach (string fieldName in values)
                    {
                        int fieldIndex = RestUtils.GetFieldIndex(RelatedTableFields, fieldName);
                        if (fieldIndex >= 0)
                        {
                            this.AddFieldToReturnFields(fieldName);
                        }
                    }
                    if (this.processedParams.returnGeometry && (RelatedGeometryField != null))
                    {
                        geometryFieldIndex = this.processedParams.outFields.Count;
                        this.AddFieldToReturnFields(RelatedGeometryField);
                    }
                }
            }
            catch
            {
                Errors.Add(string.Format(GetString("Rest_InvalidParameterValue"), "outFields"));
            }
        }


        internal QueryResult QueryResults(esriRelateResultFormat resultFormat)
        {
            // Runs the server query at most once per handler: a cached result is returned as it
            // is. Nothing is sent until object ids, relationship id and outFields are all set.
            if ((queryResult == null) && (processedParams.objectIds != null) && (processedParams.relationshipId != null) && (processedParams.outFields != null))
            {
                using (MapServerProxy msProxy = this.GetProxy())
                {
                    RelateDescription rd = new RelateDescription();
                    rd.RelationshipID = (int)processedParams.relationshipId;
                    int index;
                    StringBuilder sb = new StringBuilder();
                    // Joins outFields into one comma list, so [NAME, SHAPE] becomes "NAME,SHAPE".
                    for (index = 0; index < processedParams.outFields.Count; index++)
                    {
                        if (index > 0)
                        {
                            sb.Append(",");
                        }
                        sb.Append(processedParams.outFields[index]);
                    }
                    rd.RelatedTableFields = sb.ToString();
                    rd.ResultFormat = resultFormat;
                    int standaloneIndex = 0;
                    string tableDefinitionExpression = "";
                    int tableId = GetTableIdByRelationshipId((int)processedParams.relationshipId);
                    bool tableIsStandaloneTable = false;
                    // Standalone tables are searched first for the related table's own definition
                    // expression; if the table is not one of them, layer descriptions are searched
                    // by id.
                    if (this.StandaloneTableDescriptions != null)
                    {
                        for (standaloneIndex = 0; standaloneIndex < StandaloneTableDescriptions.Length; standaloneIndex++)
                        {
                            if (StandaloneTableDescriptions[standaloneIndex].ID == tableId)
                            {
                                tableDefinitionExpression = StandaloneTableDescriptions[standaloneIndex].DefinitionExpression ?? "";
                                tableIsStandaloneTable = true;
                                break;
                            }
                        }
                    }
                    // A table id that is not a standalone table is looked up by layer id in
                    // LayerDescriptions.
                    if (!tableIsStandaloneTable)
                    {
                        tableDefinitionExpression = this.LayerDescriptions.Where(ld => ld.LayerID == tableId).Select(ld => ld.DefinitionExpression).FirstOrDefault() ?? "";
                    }
                    // The table's expression and the request's expression are combined. If only
                    // one is present, it is used as it is; if both are present, the result is
                    // "(table) AND (request)". For example, "POP > 10" and "STATE = 'CA'" give
                    // "(POP > 10) AND (STATE = 'CA')".
                    if (string.IsNullOrEmpty(tableDefinitionExpression))
                    {
                        tableDefinitionExpression = processedParams.definitionExpression;
                    }
                    else if (!string.IsNullOrEmpty(processedParams.definitionExpression))
                    {
                        tableDefinitionExpression = "(" + tableDefinitionExpression + ") AND (" + processedParams.definitionExpression + ")";
                    }
                    rd.RelatedTableDefinitionExpression = tableDefinitionExpression;
                    rd.OutputSpatialReference = this.OutSR;
                    rd.IncludeGeometry = ReturnGeometry;
                    // Geometries are always densified. Generalization is turned on only for a
                    // positive maxAllowableOffset, which then serves as the tolerance.
                    GeometryResultOptions gro = new GeometryResultOptions();
                    gro.DensifyGeometries = true;
                    if (processedParams.maxAllowableOffset > 0)
                    {
                        gro.GeneralizeGeometries = true;
                        gro.MaximumAllowableOffset = processedParams.maxAllowableOffset;
                    }
                    rd.GeometryResultOptions = gro;
                    // Requests that time values in the result be expressed in UTC.
                    TimeReference tr = new TimeReference();
                    tr.TimeZoneNameID = "Etc/UTC";
                    rd.OutputTimeReference = tr;
                    FIDSet fidSet = new FIDSet();
                    fidSet.FIDArray = processedParams.objectIds;
                    queryResult = msProxy.QueryRelatedRecords(this.MapName, LayerID, fidSet, rd);
                }
            }
            return queryResult;
        }

        /// <summary>
        /// Returns the cached result when it already holds a RelatedRecordSet. Otherwise it asks
        /// QueryResults for the record-set format and, when a record set comes back, fills the
        /// field indices from it.
        /// </summary>
        internal RelatedRecordSet QueryResultsAsRecordSet
        {
            get
            {
                RelatedRecordSet rs = null;
                if (queryResult != null)
                {
                    rs = queryResult.Object as RelatedRecordSet;
                }
                if (rs == null)
                {
                    this.queryResult = QueryResults(esriRelateResultFormat.esriRelateResultRelatedRecordSetObject);
                    if (queryResult == null)
                        return null;
                    rs = queryResult.Object as RelatedRecordSet;
                    if (rs != null)
                        UpdateFieldIndices(rs);
                }

                return rs;
            }
        }

        /// <summary>
        /// The duplicate check ignores case, so adding "name" after "NAME" does nothing.
        /// attributeCount counts only the fields actually added.
        /// </summary>
        private void AddFieldToReturnFields(string fieldName)
        {
            if (string.IsNullOrEmpty(fieldName))
                return;
            if (this.processedParams.outFields.FindIndex(x => (string.Compare(x, fieldName, true) == 0)) >= 0)
            {
                return;
            }
            attributeCount++;
            this.processedParams.outFields.Add(fieldName);
        }

        /// <summary>
        /// Converts requested field names into positions in the returned record set, whose field
        /// order can differ from the request order. Names the server did not return are skipped.
        /// Positions of Shape_Length and Shape_Area are appended after the requested ones when
        /// geometry is returned.
        /// </summary>
        private void UpdateFieldIndices(ESRI.ArcGIS.ADF.ArcGISServer.RelatedRecordSet rs)
        {
            if (rs != null)
            {
                Fields flds = rs.RelatedRecordFields;
                if (!string.IsNullOrEmpty(RelatedGeometryField))
                {
                    geometryFieldIndex =
                        RestUtils.GetFieldIndex(flds, RelatedGeometryField);
                }
                foreach (string outField in this.processedParams.outFields)
                {
                    int index = RestUtils.GetFieldIndex(flds, outField);
                    if (index != -1)
                    {
                        this.returnFieldsIndices.Add(index);
                    }
                }
                if (returnShapeFields || this.processedParams.returnGeometry)
                {
                    int index = RestUtils.GetFieldIndex(flds, "Shape_Length");
                    if (index >= 0)
                        this.returnFieldsIndices.Add(index);
                    index = RestUtils.GetFieldIndex(flds, "Shape_Area");
                    if (index >= 0)
                        this.returnFieldsIndices.Add(index);
                }


            }
        }
        /// <summary>
        /// Linear search of RelateInfos; a negative id or an id with no matching relationship
        /// yields -1.
        /// </summary>
        private int GetTableIdByRelationshipId(int ID)
        {
            if (ID < 0)
                return -1;

            int tableId;
            foreach (RelateInfo ri in RelateInfos)
            {
                if (ri.RelationshipID == ID)
                {
                    tableId = ri.RelatedTableID;
                    return tableId;
                }
            }

            return -1;
        }
        /// <summary>
        /// Standalone tables are checked before map layers for the id. A negative id returns null.
        /// </summary>
        private Fields GetRelatedTableFields(int ID)
        {
            if (ID < 0)
                return null;
            StandaloneTableInfo ti = RestUtils.GetTableInfoById(this.StandaloneTableInfos, ID);
            if (ti != null)
                return ti.Fields;

            MapLayerInfo li = RestUtils.GetLayerInfoById(this.MapLayerInfos, ID);
            return li.Fields;
        }


    }
}
