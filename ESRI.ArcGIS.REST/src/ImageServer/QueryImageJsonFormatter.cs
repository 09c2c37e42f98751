/*
 * Reads the results and parsed parameters that the request handler already holds and turns them
 * into one JSON object; the formatter computes nothing itself. Control runs through one method:
 * recorded errors stop it at once, then returnCountOnly is checked before returnIdsOnly, so a
 * request setting both gets only the count. In every mode a missing result (a negative count, null
 * IDs or null records) means no writer is opened and nothing is written. For full records, a
 * RecordSetInfo built over the result record set supplies the field names, attribute indices and
 * geometry column.
 */
#region Using Statements
using System.Collections.Generic;
using System.Web;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.REST;

using RestProperty = System.Collections.Generic.KeyValuePair<string, object>;
#endregion

namespace ESRI.ArcGIS.REST.ImageServer
{
    #region QueryImageJsonFormatter Class
    /// <summary>
    /// Writes image query results as JSON, as a count, as object IDs, or as full records, chosen in
    /// that order by the processed parameters.
    /// </summary>
    internal class QueryImageJsonFormatter : JsonFormatter
    {
        QueryImageRequestHandler handler;

        public QueryImageJsonFormatter(QueryImageRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        protected override void WriteJsonResponse()
        {
            // Returning here, before any writer is opened, leaves the error output to other code;
            // no partial JSON is mixed with it.
            if (handler.Errors.Count > 0)
                return;
            if (handler.ProcessedParams.returnCountOnly)
            {
                // A negative count means no result, and then nothing is written.
                if (handler.ResultAsCount >= 0)
                {
                    using (JsonWriter json = GetJsonWriter())
                    {
                        json.StartObject();
                        json.WriteProperty("count", handler.ResultAsCount);
                        json.EndObject();
                    }
                }
            }
            else
            {
                if (handler.ProcessedParams.returnIdsOnly)
                {
                    if (handler.ResultAsIds != null)
                    {
                        // The IDs are written in the order the array holds them, with the object
                        // ID field name from the service info alongside.
                        int[] OIDs = handler.ResultAsIds.FIDArray;
                        using (JsonWriter json = GetJsonWriter())
                        {
                            json.StartObjectIndented();
                            json.WritePropertyIndented("objectIdFieldName", handler.ImageServiceRestInfo.ObjectIDFieldName);
                            json.AppendArrayProperty("objectIds", OIDs, false);
                            json.EndObjectIndented();
                        }
                    }
                }
                else
                {
                    if (handler.ResultAsRecords != null)
                    {
                        RecordSet recordSet = handler.ResultAsRecords;

                        // Get recordset information
                        Record[] records;
                        string[] fieldNames;
                        List<int> fieldIndices;
                        // fieldNames covers every field of the record set, while
                        // attributeFieldIndices chooses which of those fields become attributes,
                        // so the two must be read together: an index from the second selects a
                        // name in the first.
                        RecordSetInfo osInfo = new RecordSetInfo(recordSet);
                        records = recordSet.Records;
                        fieldNames = osInfo.fieldNames;
                        fieldIndices = osInfo.attributeFieldIndices;

                        using (JsonWriter json = GetJsonWriter())
                        {
                            json.StartObject();
                            json.WritePropertyIndented("objectIdFieldName", handler.ImageServiceRestInfo.ObjectIDFieldName);
                            // The spatial reference and geometry type go out only when geometry
                            // was requested, so clients must not expect them otherwise.
                            if (handler.ProcessedParams.returnGeometry)
                            {
                                // The spatial reference written is the requested output one from
                                // the processed parameters, not one read from the record set.
                                json.AppendSpatialReferenceProperty("spatialReference", handler.ProcessedParams.outSR);
                                json.AppendPropertyIndented("geometryType", osInfo.geometryFieldType);
                            }
                            // The field list comes from RecordSetInfo, so it describes the same
                            // fields that the attributes below are drawn from.
                            json.AppendFieldsProperty("fields", osInfo.fields, false, true, false, false);

                            // write the features property here
                            json.StartAppendPropertyIndented("features");
                            json.StartArray();
                            // Separators are written only between features, so an empty record set
                            // yields "features":[].
                            bool isFirstTime = true;
                            foreach (Record record in records)
                            {
                                if (isFirstTime)
                                    isFirstTime = false;
                                else
                                    json.AddSeparator();

                                // Geometry, when requested, is the first property of each feature.
                                // Attributes are then appended after it; without geometry,
                                // attributes open the object, which is why the two branches below
                                // use different start calls.
                                json.StartObjectIndented();

                                // if geometry exists
                                if (handler.ProcessedParams.returnGeometry)
                                    json.WriteGeometry("geometry", record.Values[osInfo.geometryFieldIndex], false, false);

                                // Write Attributes
                                if (handler.ProcessedParams.returnGeometry)
                                    json.StartAppendPropertyIndented("attributes");
                                else
                                    json.StartPropertyIndented("attributes");

                                json.StartObjectIndented();
                                // Only the selected attribute fields are written, indexed into the
                                // full field name array.
                                for (int i = 0; i < fieldIndices.Count; i++)
                                {
                                    if (i > 0)
                                        json.AddSeparator();
                                    // For example, with fieldIndices [0, 2] the loop writes
                                    // fieldNames[0] with record.Values[0], then a separator, then
                                    // fieldNames[2] with record.Values[2]; field 1 is skipped.
                                    // Name and value always share the same index.
                                    int fieldIndex = fieldIndices[i];
                                    json.WritePropertyIndented(fieldNames[fieldIndex], record.Values[fieldIndex]);
                                }
                                json.EndObjectIndented(); // end attributes object

                                json.EndObjectIndented(); //end feature object
                            }
                            json.EndArrayIndented(); // end features array
                            json.EndObjectIndented(); // end json object
                        }
                    }
                }
            }
        }
    }
    #endregion
}
