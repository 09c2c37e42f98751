/*
 * Abstract base for the JSON writers of network analysis solve results, providing helpers that
 * derived formatters combine: a messages array, record sets as feature arrays with a spatial
 * reference, and compact street directions with a summary and per-maneuver features. Each helper
 * streams directly into the JsonWriter it is given and places its own separators, writing none
 * before the first array item and one before each later item. Helpers that start with Append
 * variants expect a property to precede them in the current object.
 */
namespace ESRI.ArcGIS.REST.NAServer
{
    using System;
    using System.Collections.Generic;
    using ESRI.ArcGIS.ADF.ArcGISServer;

    internal abstract class SolveNAServerLayerJsonFormatter : NAServerLayerJsonFormatter
    {
        private SolveNAServerLayerRequestHandler handler;

        internal SolveNAServerLayerJsonFormatter(SolveNAServerLayerRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        /// <summary>
        /// Each message becomes an object with type and description; with no messages, the array is
        /// empty.
        /// </summary>
        protected void WriteMessages(JsonWriter json, GPMessages messages)
        {
            json.StartPropertyIndented("messages");
            bool first = true;
            json.StartArray();
            foreach (GPMessage message in messages.GPMessages1)
            {
                // The first object is opened with StartObjectIndented and later ones with
                // StartAppendObjectIndented, in place of a separate separator call.
                if (first)
                {
                    json.StartObjectIndented();
                }
                else
                {
                    json.StartAppendObjectIndented();
                }
                first = false;

                json.WritePropertyIndented("type", message.MessageType);
                json.AppendPropertyIndented("description", message.MessageDesc);
                json.EndObjectIndented();
            }
            json.EndArrayIndented();
        }

        protected void WriteRecordSetProperty(JsonWriter json, String name, RecordSet recordset)
        {
            if (recordset == null)
            {
                // A null record set is written as a null property rather than an empty object.
                json.WriteNullProperty(name);
            }
            else
            {
                int geometryFieldIndex = -1;
                List<int> attributeIndices = null;
                // The geometry index stays -1 when no field is of geometry type.
                GetIndices(recordset, out geometryFieldIndex, out attributeIndices);

                json.StartPropertyIndented(name);
                json.StartObject();
                if (geometryFieldIndex > -1)
                {
                    // Called even when the spatial reference is null; the check below only decides
                    // whether a separator follows.
                    json.WriteSpatialReferenceProperty("spatialReference", recordset.Fields.FieldArray[geometryFieldIndex].GeometryDef.SpatialReference);
                    // The separator is written only after a spatial reference, so the object
                    // never opens with a separator.
                    if (recordset.Fields.FieldArray[geometryFieldIndex].GeometryDef.SpatialReference != null)
                        json.AddSeparatorIndented();
                }
                // The features array follows inside the same object.
                WriteRecordSet(json, recordset, geometryFieldIndex, attributeIndices);
                json.EndObjectIndented();
            }
        }

        protected void WriteDirectionsProperty(JsonWriter json, NACompactStreetDirections[] dirsArray)
        {
            json.StartPropertyIndented("directions");
            json.StartArrayIndented();
            int i = 0;
            foreach (NACompactStreetDirections dirs in dirsArray)
            {
                // i++ > 0 tests before incrementing, so the first route gets no separator and each
                // later route gets one.
                if (i++ > 0) { json.AddSeparatorIndented(); }
                json.StartObject();
                json.WritePropertyIndented("routeId", dirs.RouteID);
                json.AppendPropertyIndented("routeName", dirs.RouteName);

                // Summary and features use Append variants because routeId and routeName already
                // started this object.
                WriteDirectionsSummaryProperty(json, dirs);

                WriteDirectionsFeaturesProperty(json, dirs);

                json.EndObjectIndented();
            }
            json.EndArrayIndented();
        }

        protected static void WriteDirectionsSummaryProperty(JsonWriter json, NACompactStreetDirections dirs)
        {
            json.StartAppendPropertyIndented("summary");
            json.StartObject();
            NACompactStreetDirectionSummary summary = dirs.Summary;
            json.WritePropertyIndented("totalLength", summary.TotalLength);
            json.AppendPropertyIndented("totalTime", summary.TotalTime);
            json.AppendPropertyIndented("totalDriveTime", summary.TotalDriveTime);
            // The summary envelope is cast to EnvelopeN, so it has to be of that type.
            json.AppendExtentProperty("envelope", (EnvelopeN)summary.Envelope);
            json.EndObjectIndented();
        }

        protected static void WriteDirectionsFeaturesProperty(JsonWriter json, NACompactStreetDirections dirs)
        {
            json.StartAppendPropertyIndented("features");
            json.StartArrayIndented();
            int i = 0;
            foreach (NACompactStreetDirection dir in dirs.Directions)
            {
                if (i++ > 0) { json.AddSeparatorIndented(); }

                json.StartObject();

                json.StartPropertyIndented("attributes");
                json.StartObject();
                json.WritePropertyIndented("length", dir.Length);
                json.AppendPropertyIndented("time", dir.Time);
                json.AppendPropertyIndented("text", dir.Text);
                // ETA is written as milliseconds since the Unix epoch in UTC.
                json.AppendPropertyIndented("ETA", RestUtils.ToMillisecondsSinceEpochUTC(dir.ETA));
                // The maneuver type is written as its enum member name, not as a number.
                json.AppendPropertyIndented("maneuverType", dir.ManeuverType.ToString());
                json.EndObjectIndented();

                // The compressed geometry is passed through unchanged.
                json.AppendPropertyIndented("compressedGeometry", dir.CompressedGeometry);

                json.EndObjectIndented();
            }
            json.EndArrayIndented();
        }

        protected void WriteRecordSet(JsonWriter json, RecordSet recordSet, int geometryFieldIndex, List<int> attributeIndices)
        {
            // A null record set or record array still gives an empty features array.
            if (recordSet == null || recordSet.Records == null)
            {
                json.StartPropertyIndented("features");
                json.StartArray();
                json.EndArray();
                return;
            }

            json.StartPropertyIndented("features");
            json.StartArray();
            Record[] records = recordSet.Records;
            Field[] fields = recordSet.Fields.FieldArray;
            for (int i = 0; i < records.Length; i++)
            {
                if (i > 0) { json.AddSeparator(); }
                Object[] values = records[i].Values;
                json.StartObjectIndented();
                json.StartPropertyIndented("attributes");
                json.StartObject();
                // Attributes follow the order of attributeIndices, which GetIndices builds in
                // field order; for example, fields OBJECTID, Shape and NAME give indices [0, 2]
                // and a geometry index of 1.
                for (int j = 0; j < attributeIndices.Count; j++)
                {
                    if (j > 0) { json.AddSeparator(); }
                    int attributeFieldIndex = attributeIndices[j];
                    json.WritePropertyIndented(fields[attributeFieldIndex].Name, values[attributeFieldIndex], fields[attributeFieldIndex].Type, /* fromQuery == */ true);
                }
                json.EndObjectIndented();
                if (geometryFieldIndex > -1)
                {
                    // The geometry follows the attributes only when a geometry field was found.
                    json.WriteGeometry("geometry", values[geometryFieldIndex], true, false, false);
                }
                json.EndObjectIndented();
            }
            json.EndArrayIndented();
        }
        /// <summary>
        /// Every non-geometry field becomes an attribute index; if several geometry fields exist,
        /// the last one sets geometryFieldIndex.
        /// </summary>
        private void GetIndices(RecordSet recordSet, out int geometryFieldIndex, out List<int> attributeIndices)
        {
            geometryFieldIndex = -1;
            attributeIndices = new List<int>();
            Field[] fields = recordSet.Fields.FieldArray;
            int i = 0;
            foreach (Field field in fields)
            {
                if (field.Type == esriFieldType.esriFieldTypeGeometry)
                {
                    geometryFieldIndex = i;
                }
                else
                {
                    attributeIndices.Add(i);
                }
                ++i;
            }
        }
    }
}
