/*
 * Serializes one geoprocessing job result parameter as JSON. WriteJsonResponse writes a map image
 * object for one case: a result map service is named, the return type is not "data", and the
 * parameter is a feature or raster layer. It writes embedded JSON data files through unchanged.
 * Otherwise it writes paramName, dataType and a value built by WriteGPValue. WriteGPValue stores
 * each value in currentValue before it dispatches, because the feature, record set and multivalue
 * writers read that field rather than taking an argument. Unexpected exceptions become a 500
 * RestException, while ETag and REST exceptions pass through.
 */
#region Using Statements
using System.Text;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.REST;
using System.Net;
using System;
using System.Xml;
#endregion

namespace ESRI.ArcGIS.REST.GPServer
{
    #region GPParameterJsonFormatter Class
    internal class GPParameterJsonFormatter : JsonFormatter
    {
        GPParameterRequestHandler handler;
        /// <summary>
        /// The value being written right now. WriteGPValue sets it, and nested multivalue elements
        /// overwrite it, so after a multivalue is written it holds the last element.
        /// </summary>
        GPValue currentValue;

        public GPParameterJsonFormatter(GPParameterRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        #region Json Formatting Methods

        /// <summary>
        /// Every path either returns after writing one complete JSON object or throws a
        /// RestException or MatchingETagException.
        /// </summary>
        protected override void WriteJsonResponse()
        {


            using (JsonWriter json = GetJsonWriter())
            {
                try
                {
                    // check to see if output is a map service
                    // if not then write json output as normal
                    // if so then change output to map service and catch attempts to "see" feature service properties...
                    try
                    {
                        // ReturnType is compared in lower case, so "Data" or "DATA" also selects
                        // plain data output; a null ReturnType throws NullReferenceException,
                        // which the outer catch turns into a 500 error.
                        if (!String.IsNullOrEmpty(handler.ResultMapServerName) && (handler.ReturnType.ToLower() != "data"))
                        {
                            // Only feature and raster layer outputs are drawn as a map image here;
                            // other types fall through to the normal value output.
                            if (handler.ParameterInfo.DataType.Equals("GPFeatureRecordSetLayer") || handler.ParameterInfo.DataType.Equals("GPRasterDataLayer"))
                            {
                                // An InvalidOperationException from building or writing the map is
                                // swallowed below, and the code then falls through to the data
                                // output.
                                ESRI.ArcGIS.REST.MapServer.ExportMapRequestHandler exportMapHandler = new ESRI.ArcGIS.REST.MapServer.ExportMapRequestHandler(handler);
                                ESRI.ArcGIS.REST.MapServer.ExportMapJsonFormatter exportMapFormatter = new ESRI.ArcGIS.REST.MapServer.ExportMapJsonFormatter(exportMapHandler);

                                // The resulting shape is {"paramName": ..., "dataType": ...,
                                // "value": {"mapImage": <map>}}; the two EndObjectIndented calls
                                // close the value object and then the outer object.
                                json.StartObject();
                                json.WritePropertyIndented("paramName", handler.ParameterInfo.Name);
                                json.AppendPropertyIndented("dataType", handler.ParameterInfo.DataType);
                                json.StartAppendPropertyIndented("value");
                                json.StartObject();
                                json.StartPropertyIndented("mapImage");
                                exportMapFormatter.WriteMap(json);
                                json.EndObjectIndented();
                                json.EndObjectIndented();
                                return;
                            }
                        }
                    }
                    catch (InvalidOperationException)
                    {
                    } // do nothing - this case is if a message told the service not to produce a map image so we should return the feature service

                    // Data files get special handling only when their bytes are embedded; any
                    // other transport type falls through to the generic writer below.
                    if (handler.Parameter is GPDataFile)
                    {
                        GPDataFile df = handler.Parameter as GPDataFile;

                        // if the data is embedded, JSON content is written directly
                        if (df.Data.TransportType == esriGDSTransportType.esriGDSTransportTypeEmbedded)
                        {
                            if (df.DataType == "JSON")
                            {
                                // The embedded bytes are decoded as UTF-8 and written unchanged,
                                // so the response is the stored JSON itself, without the
                                // paramName/dataType wrapper.
                                string json_text = Encoding.UTF8.GetString(df.Data.EmbeddedData);
                                json.WriteRawJson(json_text);
                                return;
                            }
                            else
                            {
                                // An embedded file of any other type cannot be returned as JSON;
                                // the message names the requested format in upper case (json
                                // becomes JSON) and the file's data type.
                                string info = string.Format(GetString("Rest_FormatNotAvailable"), handler.Format.ToUpper(), df.DataType);
                                throw new RestException(info, null, HttpStatusCode.InternalServerError);
                            }
                        }
                    }
                    // serialize GP values

                    json.StartObject();
                    // Unlike the map-image branch, the name here comes from handler.ParamName, not
                    // ParameterInfo.Name.
                    json.WritePropertyIndented("paramName", handler.ParamName);
                    json.AppendPropertyIndented("dataType", handler.ParameterInfo.DataType);
                    // Passing false makes WriteGPValue open its own "value" property.
                    WriteGPValue(handler.Parameter, json, false);
                    json.EndObjectIndented();
                }
                catch (MatchingETagException mee)
                {
                    // ETag matches and REST errors are rethrown as they are, so their own status
                    // codes reach the client instead of the generic 500 below.
                    throw mee;
                }
                catch (RestException re)
                {
                    throw re;
                }
                catch (Exception)
                {
                    // output a JSON formatted error message
                    string info = string.Format(GetString("Rest_GPParamNotAvailable"), handler.ParamName, handler.JobID);
                    // Any other failure, including null references while reading the parameter,
                    // becomes a 500 whose message names the parameter and the job ID.
                    throw new RestException(info, null, System.Net.HttpStatusCode.InternalServerError);

                }
            }
        }

        /// <summary>
        /// With isArray false it writes a "value" property; with true the caller is inside a JSON
        /// array and has already written any separator, so only the bare value is written.
        /// GPFeatureRecordSetLayer is tested before GPRecordSet, so a value matching both takes the
        /// feature path.
        /// </summary>
        private void WriteGPValue(GPValue v, JsonWriter json, bool isArray)
        {
            // Set before dispatch because the helper writers read currentValue instead of v.
            currentValue = v;
            if (v is GPFeatureRecordSetLayer)
            {
                if (!isArray)    // array caller already wrote a property that is ready for output
                    json.StartAppendPropertyIndented("value");
                WriteFeatureRecordSetLayerResultParameter(json);
            }
            else if (v is GPRecordSet)
            {
                if (!isArray)    // array caller already wrote a property that is ready for output
                    json.StartAppendPropertyIndented("value");
                WriteRecordSet(json);
            }
            else if (v is GPMultiValue)
            {
                if (!isArray)    // array caller already wrote a property that is ready for output
                    json.StartAppendPropertyIndented("value");
                // This serializes v, held in currentValue, so a nested multivalue writes its own
                // elements.
                WriteMultiValueParameter(json);
            }
            else
            {
                if (isArray)
                {
                    // Scalar values inside an array are written without a property name.
                    json.WriteArrayValue(v);
                }
                else
                {
                    json.AppendGPValueProperty("value", v);
                }
            }
        }

        /// <summary>
        /// Writes currentValue as a JSON array; if currentValue is not a multivalue or its Values
        /// is null, the result is [].
        /// </summary>
        private void WriteMultiValueParameter(JsonWriter json)
        {
            json.StartArray();
            // The multivalue is captured in a local because the recursive calls below overwrite
            // currentValue.
            GPMultiValue mul = currentValue as GPMultiValue;
            if (mul != null && mul.Values != null)
            {
                // write each Value in the GPMultiValue
                bool isFirstTime = true;
                foreach (GPValue val in mul.Values)
                {
                    // This puts a separator before every element except the first, so three values
                    // are written as v1, v2, v3.
                    if (isFirstTime)
                        isFirstTime = false;
                    else
                        json.AddSeparator();

                    WriteGPValue(val, json, true);
                }

            }
            json.EndArray();
        }

        /// <summary>
        /// Writes currentValue either as a map image object, when a result map service applies, or
        /// as a feature set with geometry.
        /// </summary>
        private void WriteFeatureRecordSetLayerResultParameter(JsonWriter json)
        {
            try
            {
                // This is the same map-image rule as in WriteJsonResponse, without the data type
                // check, because the caller has already matched a feature layer; it also covers
                // feature layers nested in a multivalue.
                if (!String.IsNullOrEmpty(handler.ResultMapServerName) && (handler.ReturnType.ToLower() != "data"))
                {
                    ESRI.ArcGIS.REST.MapServer.ExportMapRequestHandler exportMapHandler = new ESRI.ArcGIS.REST.MapServer.ExportMapRequestHandler(handler);
                    ESRI.ArcGIS.REST.MapServer.ExportMapJsonFormatter exportMapFormatter = new ESRI.ArcGIS.REST.MapServer.ExportMapJsonFormatter(exportMapHandler);

                    // The shape here is {"mapImage": <map>} with no paramName, because the caller
                    // has already opened the "value" property or the array slot.
                    json.StartObject();
                    json.StartPropertyIndented("mapImage");
                    exportMapFormatter.WriteMap(json);
                    json.EndObjectIndented();
                    return;
                }
            }
            catch (InvalidOperationException)
            {
            } // do nothing - this case is if a message told the service not to produce a map image so we should return the feature service

            // OTHERWISE, return the feature json...
            GPFeatureRecordSetLayer gps = currentValue as GPFeatureRecordSetLayer;
            json.StartObject();
            ESRI.ArcGIS.ADF.ArcGISServer.esriGeometryType geomType;
            ESRI.ArcGIS.ADF.ArcGISServer.SpatialReference spatialRef;
            int geometryFieldIndex;
            // If the record set has no geometry field, GetGeomFromFields returns false and the
            // object contains only exceededTransferLimit.
            if (GPUtils.GetGeomFromFields(gps.RecordSet, out geomType, out spatialRef, out geometryFieldIndex))
            {
                // Enum.GetName writes the member name, such as esriGeometryPolygon, rather than
                // its numeric value.
                json.WritePropertyIndented("geometryType", Enum.GetName(typeof(ESRI.ArcGIS.ADF.ArcGISServer.esriGeometryType), geomType));
                json.AppendSpatialReferenceProperty("spatialReference", spatialRef);
                json.StartAppendPropertyIndented("features");
                json.StartArray();
                WriteRecords(json, gps.RecordSet, geometryFieldIndex);
                json.EndArrayIndented();
            }

            json.AppendPropertyIndented("exceededTransferLimit", (gps.ExceededTransferLimit ? "true" : "false"));
            json.EndObjectIndented();
        }

        /// <summary>
        /// Writes one object per record into an array that the caller has already opened;
        /// geometryFieldIndex -1 means each feature has attributes only.
        /// </summary>
        private void WriteRecords(JsonWriter json, ESRI.ArcGIS.ADF.ArcGISServer.RecordSet recordSet, int geometryFieldIndex)
        {
            Record[] records = recordSet.Records;
            Field[] fields = recordSet.Fields.FieldArray;
            int numberOfFields = fields.Length;
            string[] fieldNames = new string[fields.Length];

            // Set up the field names, using alias names if possible
            for (int i = 0; i < numberOfFields; i++)
            {
                // A field with an empty or null alias is keyed by its name; for example, alias ""
                // and name POP2000 gives the key POP2000.
                fieldNames[i] = String.IsNullOrEmpty(fields[i].AliasName) ? fields[i].Name : fields[i].AliasName;
            }

            for (int rcdIndex = 0; rcdIndex < records.Length; rcdIndex++)
            {
                Record r = records[rcdIndex];
                // The first record opens with StartObjectIndented and later ones with
                // StartAppendObjectIndented, which keeps the array elements separated.
                if (rcdIndex > 0)
                {
                    json.StartAppendObjectIndented();
                } else
                {
                    json.StartObjectIndented();
                }

                // -1 means no geometry; geometry types other than point, polyline or polygon are
                // left out, and attributes then open the object.
                if (geometryFieldIndex != -1)
                {
                    if (r.Values[geometryFieldIndex] is PointN)
                    {
                        json.WritePointPropertyIndented("geometry", (PointN)r.Values[geometryFieldIndex]);
                    }
                    else if (r.Values[geometryFieldIndex] is PolylineN)
                    {
                        json.WritePolylinePropertyIndented("geometry", (PolylineN)r.Values[geometryFieldIndex]);
                    }
                    else if (r.Values[geometryFieldIndex] is PolygonN)
                    {
                        json.WritePolygonPropertyIndented("geometry", (PolygonN)r.Values[geometryFieldIndex]);
                    }
                }

                // This repeats the type test above: attributes are appended after a written
                // geometry, and otherwise they open the object. Both tests must stay in step.
                if (geometryFieldIndex != -1 && (r.Values[geometryFieldIndex] is PointN || r.Values[geometryFieldIndex] is PolylineN || r.Values[geometryFieldIndex] is PolygonN))
                {
                    json.StartAppendPropertyIndented("attributes");
                } else
                {
                    json.StartPropertyIndented("attributes");
                }

                json.StartObject();
                bool isFirstTime = true;
                for (int i = 0; i < numberOfFields; i++)
                {
                    // The geometry column is skipped. isFirstTime tracks the first attribute
                    // actually written, not field 0, so when geometry is field 0, field 1 starts
                    // the attributes object.
                    if (i != geometryFieldIndex)
                    {
                        if (isFirstTime)
                        {
                            json.WritePropertyIndented(fieldNames[i], r.Values[i], fields[i].Type);
                        }
                        else
                        {
                            json.AppendPropertyIndented(fieldNames[i], r.Values[i], fields[i].Type);
                        }
                        isFirstTime = false;
                    }
                }
                json.EndObjectIndented();

                json.EndObjectIndented();

            }           
        }

        /// <summary>
        /// Plain record sets have no geometry, so no geometryType or spatialReference is written,
        /// and passing -1 makes each feature hold only attributes.
        /// </summary>
        private void WriteRecordSet(JsonWriter json)
        {
            GPRecordSet grs = currentValue as GPRecordSet;
            json.StartObject();
            // no geometry
            json.StartPropertyIndented("features");
            json.StartArray();
            WriteRecords(json, grs.RecordSet, -1);
            json.EndArrayIndented();

            json.AppendPropertyIndented("exceededTransferLimit", (grs.ExceededTransferLimit ? "true" : "false"));
            json.EndObjectIndented();
        }
        #endregion
    }
    #endregion
}
