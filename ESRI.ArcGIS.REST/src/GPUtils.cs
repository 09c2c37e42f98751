namespace ESRI.ArcGIS.REST
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using System.Web;
    using ESRI.ArcGIS.ADF.ArcGISServer;
    using System.Net;
    using System.Web.Script.Serialization;
    internal class GPUtils
    {

        /// <summary>
        /// Determines whether this is a simple value type that is descendant of type GPValue
        /// </summary>
        /// <param name="gpValue">The gp value.</param>
        /// <param name="resultMapServerName">Name of the result map server.</param>
        /// <returns>
        ///   <c>true</c> if the specified gp value is simple; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsSimpleGpDataType(GPValue gpValue, string resultMapServerName)
        {
            if (gpValue == null) return false;

            bool hasResultMapServer = !string.IsNullOrEmpty(resultMapServerName);
            return gpValue is GPBoolean ||
                    gpValue is GPDate ||
                    gpValue is GPDouble ||
                    gpValue is GPLinearUnit ||
                    gpValue is GPLong ||
                    gpValue is GPString ||
                    gpValue is GPDataFile ||
                    (gpValue is GPRasterData && hasResultMapServer) ||
                    (gpValue is GPRasterDataLayer && !hasResultMapServer)
                ;
        }

        /// <summary>
        /// Gets a list of spatial reference and geometry from recordset.
        /// </summary>
        /// <param name="rs">A recordset with geometry fields</param>
        /// <param name="geomType">The first geometry type found</param>
        /// <param name="spatialReference">The spatial reference of the first geometry type found</param>
        /// <param name="geomIndex">The index of the recordset field that contained the geometry type</param>
        /// <returns><c>true</c> if a geometry type exists within the record set, <c>false</c> otherwise.</returns>
        public static bool GetGeomFromFields(ADF.ArcGISServer.RecordSet rs, out ADF.ArcGISServer.esriGeometryType geomType, out ADF.ArcGISServer.SpatialReference spatialReference, out int geomIndex)
        {
            geomType = 0;
            spatialReference = null;
            geomIndex = -1;
            if (rs == null || rs.Fields == null || rs.Fields.FieldArray == null) return false;

            int index = 0;
            foreach (Field f in rs.Fields.FieldArray)
            {
                // Return the first geometry found
                if (f.Type == esriFieldType.esriFieldTypeGeometry)
                {
                    geomType = f.GeometryDef.GeometryType;
                    spatialReference = f.GeometryDef.SpatialReference;
                    geomIndex = index;
                    return true;
                }
                index++;
            }
            return false;
        }

        public static GPValue ConvertToGPValue(GPParameterInfo param, object inputObj)
        {
            return ConvertToGPValue(param.Value, param.DataType, inputObj);
        }

        /// <summary>
        /// Converts JSON (strings, dictionaries or object arrays) to a GPValue value type
        /// </summary>
        /// <param name="paramValue">The param value.</param>
        /// <param name="dataType">Type of the data.</param>
        /// <param name="inputObj">The input obj.</param>
        /// <returns>The converted GPValue, or null if the input cannot be converted</returns>
        public static GPValue ConvertToGPValue(GPValue paramValue, string dataType, object inputObj)
        {
            var inputStr = inputObj as string;
            var objArr = inputObj as object[];
            var inputDict = inputObj as IDictionary<string, object>;

            JavaScriptSerializer serializer = null;
            if (inputStr == null && dataType == "GPString")
            {               
                if (inputDict != null)
                {
                    serializer = new JavaScriptSerializer();
                    try
                    {
                        inputStr = serializer.Serialize(inputDict);
                    }
                    catch(Exception) { }
                }
                else if (objArr == null)
                {
                    inputStr = inputObj == null ? null : inputObj.ToString();
                }
            }

            if (inputStr != null)
            {
                // Try and convert raw strings and raw int, double, boolean and date types
                switch (dataType)
                {
                    // Simple GP data types
                    case "GPString":
                        return new GPString { Value = inputStr };

                    case "GPLong":
                        int resultInt;
                        if (int.TryParse(inputStr, out resultInt))
                            return new GPLong { Value = resultInt };
                        break;

                    case "GPDouble":
                        double resultDouble;
                        if (double.TryParse(inputStr, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out resultDouble))
                            return new GPDouble { Value = resultDouble };
                        break;

                    case "GPBoolean":
                        bool resultBool;
                        if (bool.TryParse(inputStr, out resultBool))
                            return new GPBoolean { Value = resultBool };
                        break;

                    case "GPDate":
                        long longValue = 0;
                        if (long.TryParse(inputStr, out longValue))
                        {
                            return ToGpDate(longValue);
                        }
                        break;                    
                }

                // Otherwise, convert string to a desderialized dictionary object for complex data types
                serializer = new JavaScriptSerializer();
                object dict = null;
                try
                {
                    dict = serializer.DeserializeObject(inputStr);
                }
                catch (Exception)
                {
                    return null;
                }

                inputDict = dict as IDictionary<string, object>;
                objArr = dict as object[];
            }

            // GP value array
            if (objArr != null && dataType.StartsWith("GPMultiValue:"))
            {
                string memberDataType = dataType.Substring(13);
                return ToGPMultiValue(paramValue, memberDataType, objArr);
            }

            // GP values
            if (inputDict == null) return null;

            GPValue gpValue = null;
            switch (dataType)
            {
                case "GPLinearUnit":
                    gpValue = ToGpLinearUnit(inputDict);
                    break;
                case "GPDate":
                    gpValue = ToGpDate(inputDict);
                    break;
                case "GPDataFile":
                    gpValue = ToGPDataFile(inputDict);
                    break;
                case "GPRasterData":
                    gpValue = ToGPRasterData(inputDict);
                    break;
                case "GPRasterDataLayer":
                    gpValue = ToGPRasterDataLayer(inputDict);
                    break;
                case "GPFeatureRecordSetLayer":
                    gpValue = ToGPFeatureRecordSetLayer(paramValue as GPFeatureRecordSetLayer, inputDict);
                    break;
                case "GPRecordSet":
                    gpValue = ToGPRecordSet(paramValue as GPRecordSet, inputDict);
                    break;
            }
            return gpValue;            
        }

        private static GPValue ToGPRasterDataLayer(IDictionary<string, object> dictionary)
        {
            string url = (string)dictionary["url"];
            var gds = CreateGDSData(url);
            if (gds != null)
            {
                GPRasterDataLayer gpRDValue = new GPRasterDataLayer();
                gpRDValue.Data = gds;
                string format = dictionary.ContainsKey("format") ? dictionary["format"] as string : null;
                if (!string.IsNullOrEmpty(format))
                    gpRDValue.Format = format;
                return gpRDValue;
            }
            return null;
        }

        private static GPValue ToGPRasterData(IDictionary<string, object> dictionary)
        {
            string url = (string)dictionary["url"];
            var gds = CreateGDSData(url);
            if (gds != null)
            {
                GPRasterData gpDFValue = new GPRasterData();
                gpDFValue.Data = gds;
                string format = dictionary.ContainsKey("format") ? dictionary["format"] as string : null;
                if (!string.IsNullOrEmpty(format))
                    gpDFValue.Format = format;
                return gpDFValue;
            }
            return null;
        }

        private static GPValue ToGPDataFile(IDictionary<string, object> dictionary)
        {
            if (dictionary.Keys.Count == 1)
            {
                string url = (string) dictionary["url"];
                var gds = CreateGDSData(url);
                if (gds != null)
                    return new GPDataFile { Data = gds };
            }
            return null;
        }

        private static GDSData CreateGDSData(string url)
        {
            return new GDSData {TransportType = esriGDSTransportType.esriGDSTransportHTTP, URL = url};
        }

        /// <summary>
        /// Converts a JSON like Dictionary to a GPDate object
        /// </summary>
        /// <param name="dictionary">A JSON like dictionary with date and format keys</param>
        /// <returns>A GPDate object</returns>
        /// <exception cref="FormatException">The date string cannot be recognized as a valid DateTime.</exception>
        private static GPValue ToGpDate(IDictionary<string, object> dictionary)
        {
            GPDate gpDate = null;
            var dateStr = (string)dictionary["date"];
            if (dictionary.Keys.Count == 1)
            {
                gpDate = new GPDate();
                gpDate.Value = DateTime.Parse(dateStr);
            }
            else if (dictionary.Keys.Count == 2)
            {
                gpDate = new GPDate();
                string format = (string) dictionary["format"];
                gpDate.Value = DateTime.ParseExact(dateStr, format, Thread.CurrentThread.CurrentCulture);
            }
            return gpDate;
        }

        /// <summary>
        /// Converts a long, in millisecond from 1970 UTC to a GPDate.
        /// </summary>
        /// <param name="number">number of milliseconds since 1970 UTC</param>
        /// <returns>A GPDate instance</returns>
        private static GPValue ToGpDate(long number)
        {
            return new GPDate()
            {
                Value = RestUtils.ToDateTimeUTC(number)
            };
        }

        /// <summary>
        /// Converts an object array or dictionary to a GPLinearUnit
        /// </summary>
        /// <param name="dictionary">A JSON like dictionary with distance and units keys</param>
        /// <returns>A GPLinearUnit object</returns>
        private static GPValue ToGpLinearUnit(IDictionary<string, object> dictionary)
        {
            return dictionary.Keys.Count == 2 ? new GPLinearUnit
                {
                    Units = (esriUnits) Enum.Parse(typeof (esriUnits), (string) dictionary["units"]),
                    Value = Convert.ToDouble(dictionary["distance"], CultureInfo.InvariantCulture)
                } : null;
        }

        /// <summary>
        /// Converts a JSON like Dictionary to a GPFeatureRecordSetLayer object
        /// </summary>
        /// <param name="inVal">A GPFeatureRecordSetLayer.</param>
        /// <param name="dictionary">A JSON like dictionary</param>
        /// <returns>A GPFeatureRecordSetLayer object</returns>
        private static GPValue ToGPFeatureRecordSetLayer(GPFeatureRecordSetLayer inVal, IDictionary<string, object> dictionary)
        {
            if (inVal == null) return null;

            if (inVal.RecordSet == null)
            {
                //Normally fields would be defined in the definition.  Create a default shape field.
                Field shapeField = new Field();
                shapeField.Name = "Shape";
                shapeField.Type = esriFieldType.esriFieldTypeGeometry;
                shapeField.GeometryDef = new GeometryDef();
                if (!dictionary.Keys.Contains("geometryType"))
                    return null;

                shapeField.GeometryDef.GeometryType = (esriGeometryType)Enum.Parse(typeof(esriGeometryType), dictionary["geometryType"] as string);
                Field[] fields = {shapeField};

                RecordSet recordSet = CreateRecordSet(dictionary, fields, shapeField.Name, null);
                if (recordSet == null)
                    return null;

                Fields newFields = new Fields();
                newFields.FieldArray = fields;
                recordSet.Fields = newFields;

                //Note the other members like feature layer description, shape field name, are meaningless leave as default
                return new GPFeatureRecordSetLayer
                {
                    ExceededTransferLimit = inVal.ExceededTransferLimit,
                    ExceededTransferLimitSpecified = inVal.ExceededTransferLimitSpecified,
                    OIDFieldName = inVal.OIDFieldName,
                    ShapeFieldName = shapeField.Name,
                    RecordSet = recordSet
                };
            }
            else
            {
                Fields fields = inVal.RecordSet.Fields;
                if (fields == null)
                    return null;

                RecordSet recordSet = CreateRecordSet(dictionary, fields.FieldArray, inVal.ShapeFieldName, inVal.OIDFieldName);
                if (recordSet == null)
                    return null;

                recordSet.Fields = fields;

                return new GPFeatureRecordSetLayer
                {
                    ExceededTransferLimit = inVal.ExceededTransferLimit,
                    ExceededTransferLimitSpecified = inVal.ExceededTransferLimitSpecified,
                    LayerDrawingDescription = inVal.LayerDrawingDescription,
                    OIDFieldName = inVal.OIDFieldName,
                    ShapeFieldName = inVal.ShapeFieldName,
                    RecordSet = recordSet
                };
            }
        }

        /// <summary>
        /// Converts a JSON like Dictionary to a GPRecordSet object
        /// </summary>
        /// <param name="inVal">A GPRecordSet</param>
        /// <param name="dictionary">A JSON like dictionary</param>
        /// <returns>A GPRecordSet object</returns>
        private static GPValue ToGPRecordSet(GPRecordSet inVal, IDictionary<string, object> dictionary)
        {
            if (inVal == null) return null;
            if (inVal.RecordSet == null) return null;

            Fields fields = inVal.RecordSet.Fields;
            if (fields == null)
                return null;

            RecordSet recordSet = CreateRecordSet(dictionary, fields.FieldArray, null, inVal.OIDFieldName);
            if (recordSet == null)
                return null;

            recordSet.Fields = fields;

            return new GPRecordSet
            {
                ExceededTransferLimit = inVal.ExceededTransferLimit,
                ExceededTransferLimitSpecified = inVal.ExceededTransferLimitSpecified,
                OIDFieldName = inVal.OIDFieldName,
                RecordSet = recordSet
            };
        }

        /// <summary>
        /// Creates a full or partial recordset based on a feature recordset, GP RecordSet
        /// or the output from FindAddressCandidates-- a json like dictionary array in all cases.
        /// </summary>
        /// <param name="dictionary">A json like dictionary</param>
        /// <param name="fields">The fields of the base feature recordset if available - otherwise null.</param>
        /// <param name="shapeFieldName">Name of the shape field.</param>
        /// <param name="oidFieldName">Name of the oid field.</param>
        /// <returns>
        /// A recordset
        /// </returns>
        /// <exception cref="RestException">The features could not be read from the given URL.</exception>
        private static RecordSet CreateRecordSet(IDictionary<string, object> dictionary, Field[] fields, string shapeFieldName, string oidFieldName)
        {
            string url;
            if (dictionary.Keys.Contains("url"))
            {
                url = dictionary["url"] as string;
                try
                {
                    string json = RestUtils.ReadAllowedUrl(url);
                    JavaScriptSerializer serializer = new JavaScriptSerializer();
                    dictionary = serializer.DeserializeObject(json) as IDictionary<string, object>;
                }
                catch (Exception exc)
                {                    
                    throw new RestException("Unable to from URL", exc, HttpStatusCode.InternalServerError);
                }
            }

            int oidIndex = !string.IsNullOrEmpty(oidFieldName) ? GetOIDIndex(fields, oidFieldName) : RestUtils.GetFieldIndex(fields, esriFieldType.esriFieldTypeOID);
            int geomIndex = !string.IsNullOrEmpty(shapeFieldName) ? GetGeometryIndex(fields, shapeFieldName) : RestUtils.GetFieldIndex(fields, esriFieldType.esriFieldTypeGeometry);
            if (geomIndex >= 0 && !dictionary.Keys.Contains("features")) return null;

            var objectArray = dictionary["features"] as object[];
            int recordCount = objectArray.Length;

            if (recordCount <= 0) return null;

            SpatialReference spatialReference = null;
            esriGeometryType geomType = 0;
            if (geomIndex >= 0)
            {
                //The input instance geometry type is non-discriminant relative to the actual instance geometry
                geomType = fields[geomIndex].GeometryDef.GeometryType;
                if (dictionary.ContainsKey("spatialReference"))
                {
                    spatialReference = RestUtils.GetJsonSpatialReference(dictionary["spatialReference"]);
                    fields[geomIndex].GeometryDef.SpatialReference = spatialReference;
                }

                //Z and M-aware geometries are not supported
                fields[geomIndex].GeometryDef.HasM = false;
                fields[geomIndex].GeometryDef.HasZ = false;
            }

            int fieldCount = fields.Length;
            Record[] records = new Record[recordCount];
            for (int n = 0; n < recordCount; n++)
            {
                var obj = objectArray[n] as IDictionary<string, object>;

                Geometry geometry = null;
                if (geomIndex >= 0)
                {
                    if (!obj.Keys.Contains("geometry")) return null;

                    geometry = RestUtils.GetGeometry(obj["geometry"] as Dictionary<string, object>, geomType, spatialReference);
                    if (geometry == null) return null;
                }

                IDictionary<string, object> attrs = null;
                if (obj.Keys.Contains("attributes"))
                    attrs = obj["attributes"] as Dictionary<string, object>;
                else
                    attrs = new Dictionary<string, object>();

                object[] aryVals = new object[fieldCount];
                for (int i = 0; i < fieldCount; i++)
                {
                    if (i == oidIndex)
                        aryVals[i] = n + 1;
                    else if (i == geomIndex)
                        aryVals[i] = geometry;
                    else
                    {                        
                        string name = fields[i].Name;
                        var fieldType = fields[i].Type;
                        if (attrs.Keys.Contains(name))
                            aryVals[i] = GetConvertedValue(attrs[name], fieldType);
                        else
                        {
                            object defaultVal = fields[i].DefaultValue;
                            if (defaultVal != null)
                                aryVals[i] = defaultVal;
                            else if (!fields[i].IsNullable)
                            {
                                if (fieldType == esriFieldType.esriFieldTypeString)
                                    aryVals[i] = "";
                                else if (IsNumericFieldType(fieldType))
                                    //Unhandled numeric types get cleanly initialized to zero - there may be an actual type mismatch, but
                                    //this is only a best attempt since none of the info came from service definition hence the data type is unknown.
                                    aryVals[i] = GetConvertedValue("0", fieldType);
                            }
                        }
                    }
                }

                records[n] = new Record();                
                records[n].Values = aryVals;
            }
            
            return new RecordSet { Records = records };
        }

        /// <summary>
        /// Determines whether this is one of the numeric field types
        /// </summary>
        /// <param name="fieldType">Type of the field.</param>
        /// <returns>
        ///   <c>true</c> if [is numeric field type] [the specified field type]; otherwise, <c>false</c>.
        /// </returns>
        private static bool IsNumericFieldType(esriFieldType fieldType)
        {
            return fieldType == esriFieldType.esriFieldTypeDouble ||
                   fieldType == esriFieldType.esriFieldTypeInteger ||
                   fieldType == esriFieldType.esriFieldTypeSingle ||
                   fieldType == esriFieldType.esriFieldTypeSmallInteger;
        }

        /// <summary>
        /// Gets the converted value given the parsed json value and the field's predefined type.
        /// </summary>
        /// <param name="val">The parsed json value.</param>
        /// <param name="fieldType">Type of the field.</param>
        /// <returns>
        /// The properly cast value for its field type
        /// </returns>
        private static object GetConvertedValue(object val, esriFieldType fieldType)
        {
            if (val == null) return null;

            switch (fieldType)
            {
                case esriFieldType.esriFieldTypeString:
                    return Convert.ToString(val);
                
                // Output feature classes json 'may' cast number types to doubles that exceed- 
                // attempt to handle the cast for the more restrictive data types.
                case esriFieldType.esriFieldTypeDouble:
                    return Convert.ToDouble(val);

                case esriFieldType.esriFieldTypeInteger:
                    return Convert.ToInt32(val);

                case esriFieldType.esriFieldTypeSingle:                
                    return Convert.ToSingle(val);

                case esriFieldType.esriFieldTypeSmallInteger:
                    return Convert.ToInt16(val);

                case esriFieldType.esriFieldTypeDate:
                    GPDate gpDate = null;
                    if (val is IDictionary<string, object>)
                    {
                        gpDate = (ToGpDate(val as IDictionary<string, object>)) as GPDate;                       
                    }
                    else
                    {
                        try
                        {
                            gpDate = ToGpDate((long)Convert.ToDouble(val)) as GPDate;
                        }                        
                        catch(InvalidCastException)
                        { }
                    }

                    if (gpDate != null)
                        return gpDate.Value;

                    return null;

                default:
                    return val;
            }
        }

        private static int GetFieldIndex(Field[] fields, string fieldName)
        {
            if (!string.IsNullOrEmpty(fieldName))
            {
                for (int i = 0; i < fields.Length; i++)
                {
                    if (fields[i].Name == fieldName)
                        return i;
                }
            }
            return -1;
        }

        private static int GetOIDIndex(Field[] fields, string oidFieldName)
        {
            int oidIndex = GetFieldIndex(fields, oidFieldName);
            if (oidIndex == -1)
            {
                for (int i = 0; i < fields.Length; i++)
                {
                    if (fields[i].Type == esriFieldType.esriFieldTypeOID)
                    {
                        oidIndex = i;
                        break;
                    }
                }
            }
            return oidIndex;
        }

        private static int GetGeometryIndex(Field[] fields, string geometryFieldName)
        {
            int geomIndex = GetFieldIndex(fields, geometryFieldName);
            if (geomIndex == -1)
            {
                for (int i = 0; i < fields.Length; i++)
                {
                    if (fields[i].Type == esriFieldType.esriFieldTypeGeometry)
                    {
                        geomIndex = i;
                        break;
                    }
                }
            }
            return geomIndex;
        }

        public static GPMultiValue ToGPMultiValue(GPValue paramValue, string dataType, object[] values)
        {
            if (values == null) return null;

            GPMultiValue gpMultiVal = new GPMultiValue();
            gpMultiVal.MemberDataType = dataType;
            long length = values.GetLength(0);
            if (length > 0)
                gpMultiVal.Values = new GPValue[length];

            GPMultiValue gpTemplate = paramValue as GPMultiValue;
            GPValue template = null;
            if (gpTemplate != null && gpTemplate.Values != null && gpTemplate.Values.Length > 0)
            {                
                template = gpTemplate.Values[0];                
            }
            for (int i = 0; i < values.GetLength(0); i++)
            {
                var val = ConvertToGPValue(template, dataType, values[i]);

                gpMultiVal.Values.SetValue(val, i);

            }
            return gpMultiVal;
        }
    }
}
