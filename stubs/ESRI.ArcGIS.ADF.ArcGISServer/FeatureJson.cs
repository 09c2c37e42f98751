// Stand-in for the GIS server's JSON and AMF answers of queries (QueryResult.MimeData): a feature set
// as a tree of JsonObject/arrays in the shape that the REST app's JsonWriter.WriteQueryResult and
// WriteQueryRelatedRecordsResult write (displayFieldName, fieldAliases, geometryType,
// spatialReference, features of attributes and geometry), and a writer of such a tree as JSON text.
// Amf3Writer writes the same tree as AMF3. Shared by the service objects of every family.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace ESRI.ArcGIS.ADF.ArcGISServer
{
    /// <summary>A JSON object: its properties in their order.</summary>
    public class JsonObject : List<KeyValuePair<string, object>>
    {
        public void Add(string name, object value)
        {
            Add(new KeyValuePair<string, object>(name, value));
        }
    }

    public static class FeatureJson
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>A date as milliseconds since the Unix epoch (UTC), as the answers write dates.</summary>
        public static double EpochMilliseconds(DateTime date)
        {
            return Math.Round((date.ToUniversalTime() - Epoch).TotalMilliseconds);
        }

        /// <summary>
        /// A record set as a feature set: displayFieldName, fieldAliases, geometryType and
        /// spatialReference (with a geometry field), features (attributes of the other fields,
        /// geometry).
        /// </summary>
        public static JsonObject FeatureSet(RecordSet recordSet, string displayField)
        {
            Field[] fields = recordSet.Fields.FieldArray;
            int shape = RecordSelection.FieldIndex(recordSet.Fields, esriFieldType.esriFieldTypeGeometry);
            JsonObject set = new JsonObject { { "displayFieldName", displayField ?? "" } };
            JsonObject aliases = new JsonObject();
            foreach (Field field in fields.Where(f => f.Type != esriFieldType.esriFieldTypeGeometry))
                aliases.Add(field.Name, string.IsNullOrEmpty(field.AliasName) ? field.Name : field.AliasName);
            set.Add("fieldAliases", aliases);
            if (shape >= 0)
                AddGeometryType(set, fields[shape]);
            set.Add("features", (recordSet.Records ?? new Record[0]).Select(r => Feature(fields, r)).ToArray());
            return set;
        }

        /// <summary>
        /// Related records as WriteQueryRelatedRecordsResult writes them: geometryType and
        /// spatialReference (with a geometry field), relatedRecordGroups of objectId and relatedRecords.
        /// </summary>
        public static JsonObject RelatedRecords(RelatedRecordSet relatedRecordSet)
        {
            Field[] fields = relatedRecordSet.RelatedRecordFields.FieldArray;
            int shape = RecordSelection.FieldIndex(relatedRecordSet.RelatedRecordFields, esriFieldType.esriFieldTypeGeometry);
            JsonObject set = new JsonObject();
            if (shape >= 0)
                AddGeometryType(set, fields[shape]);
            set.Add("relatedRecordGroups", (relatedRecordSet.RelatedRecordGroups ?? new RelatedRecordGroup[0]).Select(g => new JsonObject
            {
                { "objectId", g.SourceRowID },
                { "relatedRecords", (g.Records ?? new Record[0]).Select(r => Feature(fields, r)).ToArray() },
            }).ToArray());
            return set;
        }

        private static void AddGeometryType(JsonObject set, Field shape)
        {
            set.Add("geometryType", shape.GeometryDef.GeometryType.ToString());
            set.Add("spatialReference", SpatialReference(shape.GeometryDef.SpatialReference));
        }

        /// <summary>One record as a feature: attributes (dates as epoch milliseconds) and its geometry if the fields have one.</summary>
        public static JsonObject Feature(Field[] fields, Record record)
        {
            JsonObject attributes = new JsonObject();
            JsonObject feature = new JsonObject { { "attributes", attributes } };
            for (int i = 0; i < fields.Length; i++)
            {
                object value = record.Values[i];
                if (fields[i].Type == esriFieldType.esriFieldTypeGeometry)
                    feature.Add("geometry", Geometry(value as Geometry, false));
                else
                    attributes.Add(fields[i].Name, value is DateTime ? EpochMilliseconds((DateTime)value) : value);
            }
            return feature;
        }

        /// <summary>A spatial reference as {"wkid": n} or {"wkt": "..."}; null stays null.</summary>
        public static JsonObject SpatialReference(SpatialReference spatialReference)
        {
            if (spatialReference == null)
                return null;
            if (spatialReference.WKIDSpecified && spatialReference.WKID > 0)
                return new JsonObject { { "wkid", spatialReference.WKID } };
            return new JsonObject { { "wkt", spatialReference.WKT } };
        }

        /// <summary>A geometry as REST JSON (x/y, points, paths, rings, xmin...), with its spatial reference if asked; null stays null.</summary>
        public static JsonObject Geometry(Geometry geometry, bool withSpatialReference)
        {
            JsonObject json = new JsonObject();
            SpatialReference spatialReference = null;
            PointN point = geometry as PointN;
            MultipointN multipoint = geometry as MultipointN;
            PolylineN polyline = geometry as PolylineN;
            PolygonN polygon = geometry as PolygonN;
            EnvelopeN envelope = geometry as EnvelopeN;
            if (point != null)
            {
                json.Add("x", point.X);
                json.Add("y", point.Y);
                spatialReference = point.SpatialReference;
            }
            else if (multipoint != null)
            {
                json.Add("points", Coordinates(multipoint.PointArray));
                spatialReference = multipoint.SpatialReference;
            }
            else if (polyline != null)
            {
                json.Add("paths", (polyline.PathArray ?? new Path[0]).Select(p => Coordinates(p.PointArray)).ToArray());
                spatialReference = polyline.SpatialReference;
            }
            else if (polygon != null)
            {
                json.Add("rings", (polygon.RingArray ?? new Ring[0]).Select(r => Coordinates(r.PointArray)).ToArray());
                spatialReference = polygon.SpatialReference;
            }
            else if (envelope != null)
            {
                json.Add("xmin", envelope.XMin);
                json.Add("ymin", envelope.YMin);
                json.Add("xmax", envelope.XMax);
                json.Add("ymax", envelope.YMax);
                spatialReference = envelope.SpatialReference;
            }
            else
            {
                return null;
            }
            if (withSpatialReference && spatialReference != null)
                json.Add("spatialReference", SpatialReference(spatialReference));
            return json;
        }

        private static double[][] Coordinates(Point[] points)
        {
            return (points ?? new Point[0]).Cast<PointN>().Select(p => new[] { p.X, p.Y }).ToArray();
        }

        /// <summary>A tree of JsonObject, arrays and values (string, number, bool, null) as compact JSON text.</summary>
        public static string Write(object value)
        {
            StringBuilder text = new StringBuilder();
            Write(text, value);
            return text.ToString();
        }

        /// <summary>A tree as UTF-8 JSON bytes, as QueryResult.MimeData carries it.</summary>
        public static byte[] Bytes(object value)
        {
            return Encoding.UTF8.GetBytes(Write(value));
        }

        private static void Write(StringBuilder text, object value)
        {
            if (value == null)
            {
                text.Append("null");
            }
            else if (value is string)
            {
                WriteString(text, (string)value);
            }
            else if (value is bool)
            {
                text.Append((bool)value ? "true" : "false");
            }
            else if (value is DateTime)
            {
                text.Append(EpochMilliseconds((DateTime)value).ToString("R", CultureInfo.InvariantCulture));
            }
            else if (value is double || value is float)
            {
                double number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                text.Append(double.IsNaN(number) || double.IsInfinity(number) ? "null" : number.ToString("R", CultureInfo.InvariantCulture));
            }
            else if (value is JsonObject)
            {
                text.Append('{');
                bool first = true;
                foreach (KeyValuePair<string, object> property in (JsonObject)value)
                {
                    if (!first)
                        text.Append(',');
                    first = false;
                    WriteString(text, property.Key);
                    text.Append(':');
                    Write(text, property.Value);
                }
                text.Append('}');
            }
            else if (value is IEnumerable)
            {
                text.Append('[');
                bool first = true;
                foreach (object item in (IEnumerable)value)
                {
                    if (!first)
                        text.Append(',');
                    first = false;
                    Write(text, item);
                }
                text.Append(']');
            }
            else if (value is IConvertible && ((IConvertible)value).GetTypeCode() != TypeCode.Char)
            {
                text.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            else
            {
                WriteString(text, value.ToString());
            }
        }

        private static void WriteString(StringBuilder text, string value)
        {
            text.Append('"');
            foreach (char c in value)
            {
                switch (c)
                {
                    case '"': text.Append("\\\""); break;
                    case '\\': text.Append("\\\\"); break;
                    case '\n': text.Append("\\n"); break;
                    case '\r': text.Append("\\r"); break;
                    case '\t': text.Append("\\t"); break;
                    default:
                        if (c < ' ')
                            text.Append("\\u").Append(((int)c).ToString("x4"));
                        else
                            text.Append(c);
                        break;
                }
            }
            text.Append('"');
        }
    }
}
