/*
 * Serves one layer or table of a feature service and gives derived edit handlers shared parsing of
 * request parameters. The constructor looks up the table's schema by ID, and the schema drives
 * both the layer properties exposed to formatters and the conversion of a JSON features array into
 * DataObjects. That conversion runs from GetDataObjects through DeserializeDataObjects into the
 * recursive ToPropertySet. The parameter parsers for ids, geometry type, spatial relation,
 * integers and geometry do not throw on bad input. Instead they add a message to Errors and return
 * a default or partial value.
 */
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.Common.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.Script.Serialization;

namespace ESRI.ArcGIS.REST.FeatureServer
{
    using Geometry = ESRI.ArcGIS.ADF.ArcGISServer.Geometry;
    class FeatureLayerRequestHandler : FeatureServerRequestHandler
    {
        /// <summary>
        /// Specifies whether query parameter results in a feature or an id result
        /// </summary>
        internal enum queryResultType
        {
            notSet,
            none = notSet,
            features,
            objectIDs,
            count
        }

        /// <summary>
        /// Contains query arguments and results
        /// </summary>
        internal class QueryResult
        {
            internal queryResultType resultType;
            internal DataObject[] resultFeatures;
            internal SpatialReference spatialRef;
            internal int[] resultIDs;
            internal long resultCount = -1;
        }

        /// <summary>
        /// Layer/table index within the service; passed on to the proxy by derived handlers.
        /// </summary>
        protected int tableID;
        private DataObjectTable m_table;

        public FeatureLayerRequestHandler(HttpContext context, string folder, string featureServiceName, int tableID)
            : base(context, folder, featureServiceName)
        {
            this.tableID = tableID;
            // The schema fetched here is what GetDataObjects validates against and what the layer
            // property getters read.
            m_table = featureServiceInfo.GetDataObjectTable(this.tableID);
            // Builds services path/featureServiceName/FeatureServer/tableID/images, e.g. table 3
            // of service "Parcels" ends in ".../Parcels/FeatureServer/3/images".
            imagesUrl = GetServicesPath();
            imagesUrl = RestUtils.CombineUri(imagesUrl, featureServiceName);
            imagesUrl = RestUtils.CombineUri(imagesUrl, "FeatureServer");
            imagesUrl = RestUtils.CombineUri(imagesUrl, tableID.ToString());
            imagesUrl = RestUtils.CombineUri(imagesUrl, "images");
        }

        private readonly string imagesUrl;
        public string ImagesUrl { get { return imagesUrl; } }

        protected override ResponseFormatter GetFormatter()
        {
            switch (Format)
            {
                case "html":
                    return new FeatureLayerHtmlFormatter(this);
                case "json":
                    return new FeatureLayerJsonFormatter(this);
                // An unknown format still gets the HTML formatter, carrying the invalid-format
                // exception so the error can be rendered.
                default:
                    FeatureLayerHtmlFormatter formatter = new FeatureLayerHtmlFormatter(this);
                    formatter.RestException = RequestHandlerUtils.GetInvalidFormatException();
                    return formatter;
            }
        }

        public override string HelpPage
        {
            get
            {
                return RestConfig.Help.FeatureService.FeatureLayer;
            }
        }

        /// <summary>
        /// Table/Layer ID
        /// </summary>
        internal int TableID
        {
            get
            {
                return this.tableID;
            }
        }

        /// <summary>
        /// Converts a JSON formated string into DataObjectS
        /// </summary>
        /// <param name="json">DataObject fields represented as JSON string</param>
        /// <returns>DataObjects on which operation is to be applied</returns>
        protected ESRI.ArcGIS.ADF.ArcGISServer.DataObjects GetDataObjects(string json)
        {
            // Null or empty input yields null without adding an error, so callers treat it as "no
            // features supplied".
            if (String.IsNullOrEmpty(json))
            {
                return null;
            }

            try
            {
                // Only a GraphicFeatureLayer has geometry; for a plain table the type stays
                // esriGeometryNull and geometries in the JSON are ignored later.
                GraphicFeatureLayer layer = m_table as GraphicFeatureLayer;
                esriGeometryType geometryType = esriGeometryType.esriGeometryNull;
                bool isLayer = false;
                if (layer != null)
                {
                    isLayer = true;
                    geometryType = layer.GeometryType;
                }

                bool containsDate = false;
                int nAttributes = m_table.PropertyInfos.GetLength(0);

                // Keys are lower-cased so attribute names in the request match fields
                // case-insensitively; two fields differing only by case make Add throw, which the
                // catch below turns into an error.
                Dictionary<string, esriFieldType> fieldTypes = new Dictionary<string, esriFieldType>(nAttributes);
                foreach (PropertyInfo propertyInfo in m_table.PropertyInfos)
                {
                    fieldTypes.Add(propertyInfo.Name.ToLower(), propertyInfo.Type);
                    if (propertyInfo.Type == esriFieldType.esriFieldTypeDate)
                    {
                        containsDate = true;
                    }
                }

                ArrayList dObjects = DeserializeDataObjects(json, isLayer, geometryType, fieldTypes);
                DataObjects dataObjects = new DataObjects();
                dataObjects.DataObjectArray = (ESRI.ArcGIS.ADF.ArcGISServer.DataObject[])dObjects.ToArray(typeof(ESRI.ArcGIS.ADF.ArcGISServer.DataObject));
                // Date attributes are converted to UTC in ToPropertySet, so the collection is
                // tagged with a UTC time reference to match.
                if (containsDate)
                {
                    TimeReference timeRef = new TimeReference();
                    timeRef.TimeZoneNameID = "Etc/UTC";
                    dataObjects.TimeReference = timeRef;
                }
                return dataObjects;
            }
            catch
            {
                Errors.Add(GetString("Rest_InvalidGraphicFeatures"));
                return null;
            }
        }

        public bool HasAttachments
        {
            get
            {
                // When the Specified flag is unset the HasAttachments value is ignored and the
                // layer reports no attachments.
                if (!m_table.HasAttachmentsSpecified)
                {
                    return false;
                }
                return m_table.HasAttachments;
            }
        }

        public esriServerHTMLPopupType HTMLPopupType
        {
            get
            {
                return m_table.HTMLPopupType;
            }
        }

        /// <summary>
        /// Converts json into a property set. For top level DataObjects, it is guaranteed that all attributes are present. For
        /// nested objects (array properties), they are not
        /// </summary>
        /// <param name="jsonObject">json string</param>
        /// <param name="fieldTypes">dictionary containing field name and its data type. All field names are mapped to lower case</param>
        /// <param name="ignoreMissingFields">throw we when see name which does not map to any field name or ignore it</param>
        private PropertySet ToPropertySet(
          Dictionary<string, object> jsonObject,
          Dictionary<string, esriFieldType> fieldTypes,
          bool ignoreMissingFields)
        {
            if (jsonObject == null)
            {
                return null;
            }

            PropertySet pSet = new PropertySet();
            // The array is sized from the JSON entry count before unknown keys are filtered out.
            pSet.PropertyArray = new PropertySetProperty[jsonObject.Count];
            int index = 0;

            foreach (KeyValuePair<string, object> kvp in jsonObject)
            {
                PropertySetProperty pSetProperty = new PropertySetProperty();
                pSetProperty.Key = kvp.Key;
                esriFieldType fieldType;
                // Lookup uses the lower-cased key while the property keeps the caller's original
                // spelling.
                if (!fieldTypes.TryGetValue(kvp.Key.ToLower(), out fieldType))
                {
                    if (ignoreMissingFields)
                    {
                        continue;
                    }
                    else
                    {
                        throw new ArgumentException(String.Format("Attribute {0} in graphic feature not present in layer", kvp.Key));
                    }
                }
                else
                {
                    // Null values are kept as null properties rather than being dropped.
                    if (kvp.Value == null)
                    {
                        pSetProperty.Value = kvp.Value;
                    }
                    else if (fieldType == esriFieldType.esriFieldTypeDate)
                    {
                        // date is supplied in javascript numeric form and we
                        // need to convert it to UTC
                        pSetProperty.Value = RestUtils.ToDateTimeUTC(Convert.ToDouble(kvp.Value));
                    }
                    else if (kvp.Value.GetType().Name == "Decimal")
                    {
                        // note that jsonserialization treats all numbers as decimals and converts them to double here
                        pSetProperty.Value = Convert.ToDouble(kvp.Value, CultureInfo.InvariantCulture);
                    }
                    else if (kvp.Value is Dictionary<string, object>)
                    {
                        // Nested objects are checked against the same top-level field dictionary,
                        // so their keys must also be layer field names or they are
                        // skipped/rejected like top-level ones.
                        pSetProperty.Value = ToPropertySet((Dictionary<string, object>)kvp.Value, fieldTypes, ignoreMissingFields);
                    }
                    else
                    {
                        pSetProperty.Value = kvp.Value;
                    }

                    // index advances only for accepted keys, so skipped keys do not leave gaps
                    // between filled entries.
                    pSet.PropertyArray[index++] = pSetProperty;
                }
            }
            return pSet;
        }

        /// <summary>
        /// Converts a json array to collection of DataObjects
        /// </summary>
        /// <param name="json">json tring</param>
        /// <param name="isLayer">indicates whether table is a graphic feature layer (GraphicsFeatureLayer) or not (DataTable)</param>
        /// <param name="geomType">in case of graphic feature layers, indicates the type of feature geometry we expect</param>
        /// <param name="fieldTypes">dictionary containing fieldNames, in lower case, and their data types</param>
        protected ArrayList DeserializeDataObjects(string json, bool isLayer, esriGeometryType geomType, Dictionary<string, esriFieldType> fieldTypes)
        {
            JavaScriptSerializer jsonSerializer = new JavaScriptSerializer();
            // JavaScriptSerializer returns a JSON array as object[] and a JSON object as
            // Dictionary<string, object>; the input must be an array of feature objects.
            object[] dObjects = (object[])jsonSerializer.DeserializeObject(json);
            object jsonValue;
            ArrayList result = new ArrayList(10);
            foreach (object dObjectJson in dObjects)
            {
                GraphicFeature graphicObject = null;
                ESRI.ArcGIS.ADF.ArcGISServer.DataObject dObject = null; // declared as DataObject so that DataProperties are automatically included
                if (isLayer)
                {
                    graphicObject = new GraphicFeature();
                    // The same object is held under both types: geometry is set through
                    // graphicObject, attributes through dObject.
                    dObject = graphicObject;
                }
                else
                {
                    dObject = new DataObject();
                }

                Dictionary<string, object> jsonFeature = dObjectJson as Dictionary<string, object>;
                // A geometry on a plain-table row is silently ignored because graphicObject is
                // null there.
                if (jsonFeature.TryGetValue("geometry", out jsonValue) && graphicObject != null)
                {
                    graphicObject.Geometry = RestUtils.GetGeometry(jsonValue as Dictionary<string, object>, geomType, null);
                }

                if (jsonFeature.TryGetValue("attributes", out jsonValue))
                {
                    // Passing true means attributes naming no layer field are dropped instead of
                    // failing the whole request.
                    dObject.Properties = ToPropertySet((Dictionary<string, object>)jsonValue, fieldTypes, true);
                }

                result.Add(dObject);
            }
            return result;
        }

        protected int[] GetFeatureIDs(string value)
        {
            int[] featureIDs = null;
            if (!String.IsNullOrEmpty(value))
            {
                // Empty entries are removed, so "1,,3" gives two ids, [1, 3]; null or empty input
                // returns null.
                string[] ids = value.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                featureIDs = new int[ids.Length];
                int i = 0;
                int id;
                foreach (string s in ids)
                {
                    // A non-numeric entry records an error but i still advances, keeping later ids
                    // at their original positions.
                    if (!Int32.TryParse(s, out id))
                    {
                        this.Errors.Add(string.Format(GetString("Rest_ParamInvalid"), "objectIds"));
                    }
                    else
                    {
                        featureIDs[i] = id;
                    }
                    i++;
                }
            }
            return featureIDs;
        }

        protected void GetGeometryType(string value, out bool usingBbox, out esriGeometryType geomType)
        {
            // Point is the fallback type; for an envelope it stays point, and usingBbox tells
            // GetGeometry to parse a bounding box instead.
            geomType = esriGeometryType.esriGeometryPoint;
            if (value == "esriGeometryEnvelope")
            {
                usingBbox = true;
            }
            else
            {
                usingBbox = false;
                try
                {
                    // Enum.Parse is case-sensitive, so the value must match the esriGeometry*
                    // member name exactly; a null value also ends in the catch.
                    geomType = (esriGeometryType)Enum.Parse(typeof(esriGeometryType), value);
                }
                catch
                {
                    this.Errors.Add(string.Format(GetString("Rest_ParamInvalid"), "geometryType"));
                }
            }
        }

        protected esriSpatialRelEnum GetSpatialRelation(string value)
        {
            // Intersects is the default when the parameter is absent or cannot be parsed.
            esriSpatialRelEnum result = esriSpatialRelEnum.esriSpatialRelIntersects;
            try
            {
                if (!String.IsNullOrEmpty(value))
                {
                    result = (esriSpatialRelEnum)Enum.Parse(typeof(esriSpatialRelEnum), value);
                }
            }
            catch
            {
                this.Errors.Add(string.Format(GetString("Rest_ParamInvalid"), "spatialRel"));
            }
            return result;
        }

        /// <summary>
        /// Parses an input string encoding a integer
        /// </summary>
        /// <param name="value">Input parameter value</param>
        /// <param name="paramName">Input parameter name</param>
        /// <returns>Integer value of input parameter.</returns>
        protected int? GetIntegerParameter(string value, string paramName)
        {
            int? result = null;
            // An empty or null value returns null, meaning the parameter was not given.
            if (!String.IsNullOrEmpty(value))
            {
                int numOut;
                if (!Int32.TryParse(value, out numOut))
                {
                    this.Errors.Add(string.Format(GetString("Rest_ParamInvalid"), paramName));
                }
                result = new Nullable<int>(numOut);
            }
            return result;
        }

        /// <summary>
        /// Parses an input geometry (Geometry type determiend using geomType parameter) and returns corresponding 
        /// geometry object
        /// </summary>
        /// <param name="inGeometryStr">string encoding geometry features to parse</param>
        /// <param name="inGeometryType">geometry object to parse</param>
        /// <param name="usingBbox">geometry is a bounding box and not a single geometry feature</param>
        protected static Geometry GetGeometry(string inGeometryStr, esriGeometryType inGeometryType, bool usingBbox, SpatialReference sr)
        {
            Geometry result = null;
            // The bounding-box flag takes precedence over the geometry type; any type other than
            // point, polyline, polygon or multipoint returns null.
            if (usingBbox)
            {
                result = RestUtils.GetBBox(inGeometryStr, sr);
            }
            else if (inGeometryType == esriGeometryType.esriGeometryPoint)
            {
                result = RestUtils.GetPoint(inGeometryStr, sr);
            }
            else if (inGeometryType == esriGeometryType.esriGeometryPolyline)
            {
                result = RestUtils.GetPolyline(inGeometryStr, sr);
            }
            else if (inGeometryType == esriGeometryType.esriGeometryPolygon)
            {
                result = RestUtils.GetPolygon(inGeometryStr, sr);
            }
            else if (inGeometryType == esriGeometryType.esriGeometryMultipoint)
            {
                result = RestUtils.GetMultipoint(inGeometryStr, sr);
            }
            return result;
        }

        #region Time Support related Helper methods & variables

        public bool SupportsTime
        {
            get
            {
                // Both the Specified flag and the value must be true, so an unset flag means no
                // time support.
                return this.m_table.SupportsTimeSpecified && this.m_table.SupportsTime;
            }
        }

        public string StartTimeFieldName
        {
            get
            {
                return this.m_table.StartTimeFieldName;
            }
        }

        public string EndTimeFieldName
        {
            get
            {
                return this.m_table.EndTimeFieldName;
            }
        }


        #endregion
    }
}
