/*
 * Resolves one layer or standalone table of a map service by its ID and exposes its metadata to
 * the layer formatters and to subclasses that query features. That metadata covers name, type,
 * fields, the display, ID and geometry fields, relationships, time settings and the definition
 * expression. Most properties load lazily from the service-level collections (MapLayerInfos,
 * StandaloneTableInfos and the description arrays) and cache the result in a private field, so the
 * first read does the lookup. IsStandAloneTable decides whether the ID names a layer or a table
 * and prefers a layer match. Many getters branch on it and then read the backing field that the
 * check caused to be loaded.
 */
namespace ESRI.ArcGIS.REST.MapServer
{
    using ESRI.ArcGIS.ADF.ArcGISServer;
    using System;
    using System.Collections.Generic;
    using System.Web;

    internal class MapLayerRequestHandler : MapServerRequestHandler
    {
        /// <summary>
        /// One ID space for both kinds: the value is matched against MapLayerInfo.LayerID for
        /// layers and StandaloneTableInfo.ID for tables.
        /// </summary>
        private int layerID;
        private MapLayerInfo mapLayerInfo;
        private MapTableInfo mapTableInfo;
        private StandaloneTableInfo standAloneTableInfo;
        private MapLayerInfo parentLayerInfo;
        private List<MapLayerInfo> subLayerInfos;
        private List<string> fieldNames;
        private string geometryType;
        private string idField;
        private string geometryField;
        /// <summary>
        /// Starts empty; LayerDefinitionExpression treats an empty value as not yet looked up.
        /// </summary>
        private string definitionExpressionString = string.Empty;
        private LayerDescription layerDescription;
        private StandaloneTableDescription tableDescription;
        /// <summary>
        /// Null means not yet computed; IsQueryable and IsStandAloneTable fill these on first read
        /// and reuse them afterwards.
        /// </summary>
        private Nullable<bool> isQueryable = null;
        private Nullable<bool> isStandAloneTable = null;
        private readonly String imagesUrl;

        public MapLayerRequestHandler(HttpContext context, string folder, string mapServiceName, int layerID) : 
                base(context, folder, mapServiceName) {
            this.layerID = layerID;

            // The path is built from the services path followed by the service name, "MapServer",
            // the layer ID and "images", so layer 3 of a service named Roads ends in the segments
            // Roads, MapServer, 3, images.
            imagesUrl = GetServicesPath();
            imagesUrl = RestUtils.CombineUri(imagesUrl, mapServiceName);
            imagesUrl = RestUtils.CombineUri(imagesUrl, "MapServer");
            imagesUrl = RestUtils.CombineUri(imagesUrl, layerID.ToString());
            imagesUrl = RestUtils.CombineUri(imagesUrl, "images");
        }

        /// <summary>
        /// Constructs path to retrieve legend graphics (can be used by HTML to output URLs to legend graphics)
        /// </summary>
        public String ImagesUrl { get { return imagesUrl; } }

        public int LayerID { get { return layerID; } }

        /// <summary>
        /// A layer name wins over a table name; null when the ID matches neither.
        /// </summary>
        public String LayerName {
            get {
                if (this.MapLayerInfo != null)
                    return this.MapLayerInfo.Name;
                else if (this.StandAloneTableInfo != null)
                    return this.StandAloneTableInfo.Name;
                else
                    return null;
            }
        }

        /// <summary>
        /// Falls back to esriServerHTMLPopupTypeNone when there is no layer info or the popup type was
        /// never specified, so callers always get a value.
        /// </summary>
        public esriServerHTMLPopupType HTMLPopupType
        {
            get
            {
                var ret = esriServerHTMLPopupType.esriServerHTMLPopupTypeNone;

                if (this.MapLayerInfo != null && this.MapLayerInfo.HTMLPopupTypeSpecified)
                    ret = this.MapLayerInfo.HTMLPopupType;

                return ret;
            }
        }

        public string LayerDefinitionExpressionString
        {
            get { return this.definitionExpressionString; }
        }

        /// <summary>
        /// Returns the configured display field only if it names a real field. The match against
        /// FieldNames ignores case, but the configured spelling is returned: a setting of "NAME"
        /// with a field called "Name" yields "NAME". An empty setting, an unmatched name or null
        /// FieldNames give null.
        /// </summary>
        public string DisplayField
        {
            get
            {

                string fieldName = string.Empty;

                if (IsStandAloneTable)
                    fieldName = standAloneTableInfo.DisplayField;
                else
                    fieldName = MapLayerInfo.DisplayField;

                if (string.IsNullOrEmpty(fieldName))
                    return null;

                if (FieldNames != null)
                {
                    int index = FieldNames.FindIndex((cmp) => string.Equals(cmp, fieldName, StringComparison.InvariantCultureIgnoreCase));
                    if (index >= 0)
                        return fieldName;
                }
                return null;
            }
        }

        /// <summary>
        /// Tables get the localized table type string; ArgumentNullException is thrown when neither
        /// the layer nor the table field has been resolved.
        /// </summary>
        public String LayerType
        {
            get
            {
                if (mapLayerInfo != null)
                    return MapLayerInfo.LayerType;
                else if (standAloneTableInfo != null)
                    return GetString("Rest_TableTypeValue");
                else
                    throw new ArgumentNullException();
            }
        }

        /// <summary>
        /// Only null triggers GetGeometryType, so an empty-string result is also cached and not
        /// recomputed.
        /// </summary>
        public String GeometryType {
            get {
                if (geometryType == null)
                    geometryType = GetGeometryType();

                return geometryType;
            }
        }

        public String Description {
            get {
                if (this.MapLayerInfo != null)
                    return MapLayerInfo.Description;
                else
                    return null;
            }
        }

        /// <summary>
        /// An unspecified flag reads as no attachments; the value is used only when the info marks
        /// it as specified.
        /// </summary>
        public Boolean HasAttachments
        {
            get {
                if (IsStandAloneTable)
                {
                    if (!StandAloneTableInfo.HasAttachmentsSpecified)
                        return false;
                    else
                        return standAloneTableInfo.HasAttachments;
                }
                else
                {
                    if (!MapLayerInfo.HasAttachmentsSpecified)
                        return false;
                    else
                        return MapLayerInfo.HasAttachments;
                }
            }
        }

        /// <summary>
        /// An empty cached value is looked up again on every read, so a layer or table without an
        /// expression repeats the lookup each time. A null expression from the server is stored as
        /// an empty string.
        /// </summary>
        public String LayerDefinitionExpression {
            get {
                if (String.IsNullOrEmpty(definitionExpressionString)) {
                    // Layers are found through the LayerDescription lookup by ID. Tables are
                    // searched by their ID as well.
                    if (!IsStandAloneTable) {
                        // Get the layer definition expression by doing a lookup with the layer ID
                        return this.definitionExpressionString = this.LayerDescription.DefinitionExpression ?? "";
                    }
                    else {
                        // Tables are matched by ID in StandaloneTableDescriptions; if none
                        // matches, the loop ends and the still-empty field is returned.
                        for (int i = 0; i < this.StandaloneTableDescriptions.Length; i++) {
                            if (this.StandaloneTableDescriptions[i].ID == layerID)
                                return this.definitionExpressionString = this.StandaloneTableDescriptions[i].DefinitionExpression ?? "";
                        }
                    }
                }
                // Return the cached value
                return definitionExpressionString;
            }
            // Writes the cache directly, so a non-empty value set here is returned instead of the
            // server's expression.
            set {
                definitionExpressionString = value;
            }
        }

        public String CopyrightText {
            get {
                return this.MapLayerInfo.CopyrightText;
            }
        }

        public double MinScale {
            get {
                return this.MapLayerInfo.MinScale;
            }
        }

        public double MaxScale {
            get {
                return this.MapLayerInfo.MaxScale;
            }
        }

        /// <summary>
        /// Cached after the first lookup by layer ID; a null lookup result is retried on the next
        /// read.
        /// </summary>
        public LayerDescription LayerDescription {
            get {
                if (this.layerDescription == null)
                {
                    layerDescription = RestUtils.GetLayerDescriptionById(LayerDescriptions, LayerID);
                }

                return this.layerDescription;
            }
        }

        public StandaloneTableDescription TableDescription {
            get {
                if (this.tableDescription == null) {
                    // Get the table description by doing a lookup with the table ID
                    tableDescription = RestUtils.GetTableDescriptionById(StandaloneTableDescriptions, LayerID);
                }

                return tableDescription;
            }
        }

        /// <summary>
        /// Reads the drawing description from MapInfo by layer ID only when the layer reports
        /// having one; otherwise null.
        /// </summary>
        public FeatureLayerDrawingDescription LayerDrawingDescription
        {
            get
            {
                if (this.MapLayerInfo.HasLayerDrawingDescription)
                    return MapInfo.LayerID2LayerDrawingDescription[this.LayerID];
                else
                    return null;
            }
        }

        public EnvelopeN Extent
        {
            get
            {
                return this.mapLayerInfo.Extent as EnvelopeN;
            }
        }

        public Fields Fields
        {
            get
            {
                // Tables return their Fields unchanged.
                if (this.IsStandAloneTable)
                    return this.StandAloneTableInfo.Fields;

                else {
                    // For layers, alias i from FieldAliases is copied onto field i before
                    // returning. This writes into the layer info's own Fields object on every
                    // read.
                    if (this.MapLayerInfo.Fields != null) {
                        var aliases = this.MapLayerInfo.FieldAliases;
                        var fields = this.MapLayerInfo.Fields.FieldArray;
                        for (int i = 0; i < aliases.Length; i++) {
                            fields[i].AliasName = aliases[i];
                        }
                        return this.MapLayerInfo.Fields;
                    }
                    else {
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// Null when Fields is null; that null is not cached, so the names are rebuilt on each read
        /// until Fields is available.
        /// </summary>
        public List<string> FieldNames
        {
            get
            {
                if (fieldNames == null)
                    fieldNames = GetFieldNames(Fields);

                return fieldNames;
            }
        }

        /// <summary>
        /// A layer is queryable only if the service supports the query capability and the layer is
        /// a feature layer; a table needs only the service capability. The result is computed once.
        /// </summary>
        public Nullable<bool> IsQueryable {
            get {
                if (!this.isQueryable.HasValue) {

                    if (!IsStandAloneTable)
                        isQueryable = this.MapServiceInfo.SupportsQueryCapability && this.MapLayerInfo.IsFeatureLayer;
                    else
                        isQueryable = this.MapServiceInfo.SupportsQueryCapability;

                }

                return isQueryable;
            }
        }

        /// <summary>
        /// A layer match takes precedence: the result is true only when no layer has this ID and a
        /// table does. Reading it loads mapLayerInfo, and also standAloneTableInfo when no layer
        /// matches; the getters that read those fields directly depend on this.
        /// </summary>
        public bool IsStandAloneTable {
            get {
                if (isStandAloneTable.HasValue)
                    return isStandAloneTable.Value;
                if (this.MapLayerInfo == null && this.StandAloneTableInfo != null)
                    isStandAloneTable = true;
                else
                    isStandAloneTable = false;

                return isStandAloneTable.Value;
            }
        }

        /// <summary>
        /// The first field of OID type; a null result is not cached, so the search repeats on later
        /// reads.
        /// </summary>
        public String IdField
        {
            get
            {
                if (idField == null)
                    idField = GetIdField();

                return idField;
            }
        }

        /// <summary>
        /// Cached once RequestHandlerUtils finds a geometry field; a null result is looked up again
        /// on the next read.
        /// </summary>
        public String GeometryField
        {
            get
            {
                if (geometryField == null)
                    geometryField = RequestHandlerUtils.GetGeometryField(Fields);

                return geometryField;
            }
        }

        /// <summary>
        /// A null result, such as for a top-level layer, is not cached, so the lookup repeats.
        /// </summary>
        public MapLayerInfo ParentLayerInfo
        {
            get
            {
                if (parentLayerInfo == null)
                    parentLayerInfo = GetParentLayerInfo();

                return parentLayerInfo;
            }
        }

        public List<MapLayerInfo> SubLayerInfos
        {
            get
            {
                if (subLayerInfos == null)
                    subLayerInfos = GetSubLayerInfos();

                return subLayerInfos;
            }
        }

        /// <summary>
        /// Keeps the order of MapLayerInfos rather than that of SubLayerIDs. When the layer has no
        /// sublayer IDs it returns an empty list, which SubLayerInfos caches.
        /// </summary>
        private List<MapLayerInfo> GetSubLayerInfos()
        {
            List<MapLayerInfo> subLayerInfos = new List<MapLayerInfo>();

            if (MapLayerInfo.SubLayerIDs != null)
                foreach (MapLayerInfo info in MapLayerInfos)
                    if (Array.IndexOf(MapLayerInfo.SubLayerIDs, info.LayerID) != -1)
                        subLayerInfos.Add(info);

            return subLayerInfos;
        }

        /// <summary>
        /// Unknown formats still get the HTML formatter, carrying the invalid-format exception so
        /// the error is rendered as HTML.
        /// </summary>
        protected override ResponseFormatter GetFormatter()
        {
            switch (Format)
            {
                case "html":
                    return new MapLayerHtmlFormatter(this);
                case "json":
                    return new MapLayerJsonFormatter(this);
                default:
                    return new MapLayerHtmlFormatter(this) { RestException = RequestHandlerUtils.GetInvalidFormatException() };
            }
        }

        /// <summary>
        /// Ignored for tables. It replaces the layer description's whole LayerResultOptions with
        /// one that includes geometry, so options set on it earlier, such as DensifyGeometries, are
        /// dropped. Generalizing is turned on only for a positive offset: 0 or a negative value is
        /// still sent, but GeneralizeGeometries stays false.
        /// </summary>
        public void SetMaxAllowableOffset(double maxAllowableOffset)
        {
            if (!this.IsStandAloneTable)
            {
                GeometryResultOptions geoOptions = new GeometryResultOptions();

                geoOptions.GeneralizeGeometries = maxAllowableOffset > 0;

                geoOptions.MaximumAllowableOffset = maxAllowableOffset;

                LayerResultOptions layerResult = new LayerResultOptions();
                layerResult.IncludeGeometry = true;
                layerResult.GeometryResultOptions = geoOptions;

                LayerDescription.LayerResultOptions = layerResult;
            }
        }

        public override string HelpPage
        {
            get { return RestConfig.Help.MapService.MapLayer; }
        }

        public MapLayerInfo MapLayerInfo
        {
            get
            {
                if (this.mapLayerInfo == null)
                    this.mapLayerInfo = this.GetMapLayerInfo();

                return this.mapLayerInfo;
            }
        }

        /// <summary>
        /// Reads the backing field of whichever kind IsStandAloneTable picked; that check is what
        /// loads it.
        /// </summary>
        public ESRI.ArcGIS.ADF.ArcGISServer.RelateInfo[] RelateInfos
        {
            get
            {
                if (IsStandAloneTable)
                    return this.standAloneTableInfo.RelateInfos;
                else
                    return this.mapLayerInfo.RelateInfos;
            }
        }

        public bool HasRelationships
        {
            get
            {
                if (this.RelateInfos != null && this.RelateInfos.Length > 0)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Not cached: each read resolves the info again, preferring the layer. If neither exists,
        /// the field keeps its earlier value, which starts as null.
        /// </summary>
        public MapTableInfo MapTableInfo
        {
            get
            {
                if (MapLayerInfo != null)
                    mapTableInfo = MapLayerInfo;
                else if (StandAloneTableInfo != null)
                    mapTableInfo = StandAloneTableInfo;

                return this.mapTableInfo;
            }
        }

        public StandaloneTableInfo StandAloneTableInfo
        {
            get
            {
                if (this.standAloneTableInfo == null)
                    this.standAloneTableInfo = GetStandAloneTableInfo();

                return this.standAloneTableInfo;
            }
        }

        /// <summary>
        /// Linear scan by LayerID. Returns null when the service has no layer infos or none
        /// matches, and MapLayerInfo then retries the scan on its next read.
        /// </summary>
        private MapLayerInfo GetMapLayerInfo()
        {
            if (MapLayerInfos == null)
                return null;

            foreach (MapLayerInfo mapLayerInfo in MapLayerInfos)
                if (mapLayerInfo.LayerID == LayerID)
                    return mapLayerInfo;

            return null;
        }

        /// <summary>
        /// Same scan over table infos by ID, with the same null cases and retry behavior.
        /// </summary>
        private StandaloneTableInfo GetStandAloneTableInfo() {
            if (this.StandaloneTableInfos == null)
                return null;

            foreach (StandaloneTableInfo info in this.StandaloneTableInfos)
                if (info.ID == LayerID)
                    return info;

            return null;
        }

        /// <summary>
        /// Null when MapInfo has no subtype entry for this layer ID.
        /// </summary>
        public MapTableSubtypeInfo SubTypeInfo
        {
            get
            {
                if (MapInfo.LayerID2SubTypeInfo.ContainsKey(layerID))
                    return MapInfo.LayerID2SubTypeInfo[layerID];
                else
                    return null;
            }
        }

        private List<string> GetFieldNames(ESRI.ArcGIS.ADF.ArcGISServer.Fields fields)
        {
            if (fields == null)
                return null;

            Field[] fieldArray = fields.FieldArray;

            List<string> fieldNames = new List<string>(fieldArray.Length);

            foreach (Field field in fieldArray)
                fieldNames.Add(field.Name);

            return fieldNames;
        }

        /// <summary>
        /// Non-feature layers give "". For feature layers, the GeometryDef of the first
        /// geometry-typed field decides, returned as the esriGeometryType member name. With no
        /// geometry field the error is logged and "" is returned.
        /// </summary>
        private String GetGeometryType()
        {
            if (!MapLayerInfo.IsFeatureLayer)
                return "";

            foreach (Field field in MapLayerInfo.Fields.FieldArray)
                if (field.Type == esriFieldType.esriFieldTypeGeometry)
                    return Enum.GetName(typeof(esriGeometryType), field.GeometryDef.GeometryType);

            Logger.Error(GetString("Rest_CouldNotRetrieveFtrGeometry"));
            return "";
        }

        private MapLayerInfo GetParentLayerInfo()
        {
            int parentLayerID = MapLayerInfo.ParentLayerID;

            // A ParentLayerID of -1 marks a top-level layer, so no search is made.
            if (parentLayerID != -1)
                foreach (MapLayerInfo info in MapLayerInfos)
                    if (info.LayerID == parentLayerID)
                        return info;

            return null;
        }

        /// <summary>
        /// Returns null when neither a layer nor a table matched, when there are no fields, or when
        /// no field has the OID type.
        /// </summary>
        private String GetIdField()
        {
            if (this.MapLayerInfo == null && this.StandAloneTableInfo == null)
                return null;
            if (Fields == null || Fields.FieldArray == null)
                return null;

            ESRI.ArcGIS.ADF.ArcGISServer.Field[] fields = Fields.FieldArray;
            for (int i = 0; i < Fields.FieldArray.Length; i++)
                if (fields[i].Type == ESRI.ArcGIS.ADF.ArcGISServer.esriFieldType.esriFieldTypeOID)
                    return fields[i].Name;

            return null; // no ID field found
        }

        /// <summary>
        /// Static, so callers pass in the description arrays and the layer-or-table decision
        /// themselves. For layers it creates LayerResultOptions and GeometryResultOptions if
        /// missing and sets DensifyGeometries on the returned description itself, so later queries
        /// with that description also densify. Table descriptions are returned as found.
        /// </summary>
        internal static MapTableDescription GetMapTableDescription(int layerID, bool isStandAloneTable, LayerDescription[] layerDescriptions, StandaloneTableDescription[] standAloneTableDescriptions) {
            MapTableDescription tableDescription;
            if (isStandAloneTable) {
                // Get the table description by doing a lookup with the table ID         
                tableDescription = RestUtils.GetTableDescriptionById(standAloneTableDescriptions, layerID);
            }
            else {
                // Get the layer description by doing a lookup with the layer ID
                LayerDescription layerDescription = RestUtils.GetLayerDescriptionById(layerDescriptions, layerID);

                if (layerDescription.LayerResultOptions == null)
                    layerDescription.LayerResultOptions = new LayerResultOptions();
                if (layerDescription.LayerResultOptions.GeometryResultOptions == null)
                    layerDescription.LayerResultOptions.GeometryResultOptions = new GeometryResultOptions();
                layerDescription.LayerResultOptions.GeometryResultOptions.DensifyGeometries = true;

                tableDescription = layerDescription;
            }

            return tableDescription;
        }

        /// <summary>
        /// True only when the time flag is both specified and set. Like the two time field getters
        /// below, it branches on IsStandAloneTable, which has loaded the backing field read here.
        /// </summary>
        public bool SupportsTime
        {
            get
            {
                if (IsStandAloneTable)
                    return standAloneTableInfo.SupportsTimeSpecified && standAloneTableInfo.SupportsTime;

                return mapLayerInfo.SupportsTimeSpecified && mapLayerInfo.SupportsTime;
            }
        }

        public string StartTimeFieldName
        {
            get
            {
                if (IsStandAloneTable)
                    return standAloneTableInfo.StartTimeFieldName;

                return mapLayerInfo.StartTimeFieldName;
            }
        }

        public string EndTimeFieldName
        {
            get
            {
                if (IsStandAloneTable)
                    return standAloneTableInfo.EndTimeFieldName;

                return mapLayerInfo.EndTimeFieldName;
            }
        }
    }
}
