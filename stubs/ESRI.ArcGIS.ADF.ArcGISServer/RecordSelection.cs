// Stand-in for the GIS server's query engine over a layer's or table's rows: selects the records of a
// RecordSet by object ids, a plain where clause (a field against a number or a quoted string by
// = <> < <= > >=, LIKE with %, IS [NOT] NULL, AND/OR/NOT, parentheses, 1=1) ANDed with a definition
// expression, the spatial relation to a filter geometry (NetTopologySuite through GeometryEngine) and
// a time value on the time fields; and writes the selected records with the filter's SubFields and
// output spatial reference. Shared by the service objects of every family.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace ESRI.ArcGIS.ADF.ArcGISServer
{
    public static class RecordSelection
    {
        /// <summary>The index of a field by its name, in any case; -1 if there is none.</summary>
        public static int FieldIndex(Fields fields, string name)
        {
            Field[] array = fields == null ? null : fields.FieldArray;
            for (int i = 0; array != null && i < array.Length; i++)
                if (string.Equals(array[i].Name, name, StringComparison.OrdinalIgnoreCase))
                    return i;
            return -1;
        }

        /// <summary>The index of the first field of a type (OID, geometry, ...); -1 if there is none.</summary>
        public static int FieldIndex(Fields fields, esriFieldType type)
        {
            Field[] array = fields == null ? null : fields.FieldArray;
            for (int i = 0; array != null && i < array.Length; i++)
                if (array[i].Type == type)
                    return i;
            return -1;
        }

        /// <summary>The object id of a record (its OID field's value), -1 without an OID field.</summary>
        public static int ObjectId(Fields fields, Record record)
        {
            int oid = FieldIndex(fields, esriFieldType.esriFieldTypeOID);
            return oid < 0 ? -1 : Convert.ToInt32(record.Values[oid], CultureInfo.InvariantCulture);
        }

        /// <summary>The geometry of a record (its geometry field's value), null without one.</summary>
        public static Geometry Shape(Fields fields, Record record)
        {
            int shape = FieldIndex(fields, esriFieldType.esriFieldTypeGeometry);
            return shape < 0 ? null : record.Values[shape] as Geometry;
        }

        /// <summary>The spatial reference of a record set's geometry field, null without one.</summary>
        public static SpatialReference SpatialReferenceOf(Fields fields)
        {
            int shape = FieldIndex(fields, esriFieldType.esriFieldTypeGeometry);
            return shape < 0 || fields.FieldArray[shape].GeometryDef == null ? null : fields.FieldArray[shape].GeometryDef.SpatialReference;
        }

        /// <summary>
        /// The records that a filter selects, in the record set's order: object ids, the where clause
        /// ANDed with the definition expression, the spatial relation (for a SpatialFilter with a
        /// geometry) and the time value on the time fields (for a TimeQueryFilter with one). A null
        /// filter selects by the definition expression alone.
        /// </summary>
        public static Record[] Select(RecordSet data, QueryFilter filter, string definitionExpression, string startTimeField = null, string endTimeField = null)
        {
            Fields fields = data.Fields;
            IEnumerable<Record> records = data.Records ?? new Record[0];
            if (!string.IsNullOrEmpty(definitionExpression))
                records = records.Where(r => MatchesWhere(fields, r, definitionExpression));
            if (filter == null)
                return records.ToArray();
            if (filter.FIDSet != null && filter.FIDSet.FIDArray != null)
                records = records.Where(r => filter.FIDSet.FIDArray.Contains(ObjectId(fields, r)));
            if (!string.IsNullOrEmpty(filter.WhereClause))
                records = records.Where(r => MatchesWhere(fields, r, filter.WhereClause));
            SpatialFilter spatial = filter as SpatialFilter;
            if (spatial != null && spatial.FilterGeometry != null)
            {
                Geometry search = GeometryEngine.Project(spatial.FilterGeometry, GeometryEngine.SpatialReferenceOf(spatial.FilterGeometry), SpatialReferenceOf(fields));
                records = records.Where(r => MatchesSpatial(Shape(fields, r), search, spatial.SpatialRel, spatial.SpatialRelDescription));
            }
            TimeQueryFilter time = filter as TimeQueryFilter;
            if (time != null && time.TimeValue != null)
                records = records.Where(r => MatchesTime(fields, r, time.TimeValue, startTimeField, endTimeField));
            return records.ToArray();
        }

        /// <summary>
        /// The records as a record set of the fields that subFields names ("*" or empty: all) in its
        /// order, their geometries projected to the output spatial reference (null: as they are) and
        /// generalized by the maximum allowable offset (0: not).
        /// </summary>
        public static RecordSet Output(Fields fields, IEnumerable<Record> records, string subFields, SpatialReference outputSpatialReference, double maxAllowableOffset = 0)
        {
            List<int> indices = SubFieldIndices(fields, subFields);
            SpatialReference from = SpatialReferenceOf(fields);
            RecordSet result = new RecordSet { Fields = new Fields { FieldArray = indices.Select(i => OutputField(fields.FieldArray[i], outputSpatialReference)).ToArray() } };
            result.Records = records.Select(r => new Record
            {
                Values = indices.Select(i =>
                {
                    Geometry shape = r.Values[i] as Geometry;
                    if (shape == null)
                        return r.Values[i];
                    if (outputSpatialReference != null)
                        shape = GeometryEngine.Project(shape, from, outputSpatialReference);
                    return maxAllowableOffset > 0 ? Generalize(shape, maxAllowableOffset) : shape;
                }).ToArray()
            }).ToArray();
            return result;
        }

        /// <summary>A geometry generalized (Douglas-Peucker) by a maximum allowable offset, in its spatial reference.</summary>
        public static Geometry Generalize(Geometry geometry, double maxAllowableOffset)
        {
            if (geometry is PointN)
                return geometry;
            NetTopologySuite.Geometries.Geometry simple = NetTopologySuite.Simplify.DouglasPeuckerSimplifier.Simplify(GeometryEngine.ToNts(geometry), maxAllowableOffset);
            return GeometryEngine.FromNts(simple, GeometryEngine.SpatialReferenceOf(geometry), geometry);
        }

        /// <summary>The indices of the fields that a SubFields list names ("*" or empty: all), unknown names left out.</summary>
        public static List<int> SubFieldIndices(Fields fields, string subFields)
        {
            if (string.IsNullOrEmpty(subFields) || subFields.Trim() == "*")
                return Enumerable.Range(0, fields.FieldArray.Length).ToList();
            return subFields.Split(',').Select(s => FieldIndex(fields, s.Trim())).Where(i => i >= 0).Distinct().ToList();
        }

        private static Field OutputField(Field field, SpatialReference outputSpatialReference)
        {
            if (field.GeometryDef == null || outputSpatialReference == null)
                return field;
            return new Field
            {
                Name = field.Name, AliasName = field.AliasName, Type = field.Type, Length = field.Length, Required = field.Required,
                Editable = field.Editable, IsNullable = field.IsNullable, DefaultValue = field.DefaultValue, Domain = field.Domain,
                GeometryDef = new GeometryDef { GeometryType = field.GeometryDef.GeometryType, HasM = field.GeometryDef.HasM, HasZ = field.GeometryDef.HasZ, SpatialReference = outputSpatialReference }
            };
        }

        /// <summary>
        /// Whether a geometry stands in a spatial relation to the search geometry (both in one spatial
        /// reference): contains/within as the search geometry to the feature; relation by the DE-9IM
        /// string of the description. A null geometry meets no relation.
        /// </summary>
        public static bool MatchesSpatial(Geometry geometry, Geometry search, esriSpatialRelEnum relation, string relationDescription)
        {
            if (geometry == null || search == null)
                return false;
            NetTopologySuite.Geometries.Geometry feature = GeometryEngine.ToNts(geometry);
            NetTopologySuite.Geometries.Geometry filter = GeometryEngine.ToNts(search);
            switch (relation)
            {
                case esriSpatialRelEnum.esriSpatialRelContains: return filter.Contains(feature);
                case esriSpatialRelEnum.esriSpatialRelWithin: return filter.Within(feature);
                case esriSpatialRelEnum.esriSpatialRelCrosses: return filter.Crosses(feature);
                case esriSpatialRelEnum.esriSpatialRelOverlaps: return filter.Overlaps(feature);
                case esriSpatialRelEnum.esriSpatialRelTouches: return filter.Touches(feature);
                case esriSpatialRelEnum.esriSpatialRelEnvelopeIntersects:
                case esriSpatialRelEnum.esriSpatialRelIndexIntersects: return filter.EnvelopeInternal.Intersects(feature.EnvelopeInternal);
                case esriSpatialRelEnum.esriSpatialRelRelation: return filter.Relate(feature, relationDescription);
                default: return filter.Intersects(feature);
            }
        }

        /// <summary>
        /// Whether a record's time (start field, end field; one of them may be null) meets a time
        /// extent or instant; a record without a time meets none.
        /// </summary>
        public static bool MatchesTime(Fields fields, Record record, TimeValue value, string startTimeField, string endTimeField)
        {
            DateTime? start = TimeOf(fields, record, startTimeField ?? endTimeField);
            DateTime? end = TimeOf(fields, record, endTimeField ?? startTimeField);
            if (start == null || end == null)
                return false;
            TimeInstant instant = value as TimeInstant;
            if (instant != null)
                return start <= instant.Time && instant.Time <= end;
            TimeExtent extent = (TimeExtent)value;
            return (!extent.StartTimeSpecified || end >= extent.StartTime) && (!extent.EndTimeSpecified || start <= extent.EndTime);
        }

        private static DateTime? TimeOf(Fields fields, Record record, string field)
        {
            int index = field == null ? -1 : FieldIndex(fields, field);
            return index < 0 || !(record.Values[index] is DateTime) ? (DateTime?)null : (DateTime)record.Values[index];
        }

        /// <summary>Whether a record meets a where clause (empty: every record); an unknown field or a malformed clause throws.</summary>
        public static bool MatchesWhere(Fields fields, Record record, string whereClause)
        {
            if (string.IsNullOrWhiteSpace(whereClause))
                return true;
            WhereParser parser = new WhereParser(whereClause, name =>
            {
                int index = FieldIndex(fields, name);
                if (index < 0)
                    throw new ArgumentException("The where clause names a field that the table doesn't have: " + name);
                return record.Values[index];
            });
            return parser.Evaluate();
        }

        /// <summary>A recursive-descent reader of a where clause that evaluates it over one row.</summary>
        private sealed class WhereParser
        {
            private readonly List<string> tokens = new List<string>();
            private readonly Func<string, object> field;
            private int position;

            public WhereParser(string clause, Func<string, object> field)
            {
                this.field = field;
                Tokenize(clause);
            }

            public bool Evaluate()
            {
                bool result = Or();
                if (position < tokens.Count)
                    throw Malformed();
                return result;
            }

            private Exception Malformed()
            {
                return new ArgumentException("The where clause is not valid near: " + (position < tokens.Count ? tokens[position] : "its end"));
            }

            private string Peek()
            {
                return position < tokens.Count ? tokens[position] : null;
            }

            private bool Accept(string token)
            {
                if (!string.Equals(Peek(), token, StringComparison.OrdinalIgnoreCase))
                    return false;
                position++;
                return true;
            }

            private string Next()
            {
                if (position >= tokens.Count)
                    throw Malformed();
                return tokens[position++];
            }

            private bool Or()
            {
                bool value = And();
                while (Accept("OR"))
                    value = And() | value;
                return value;
            }

            private bool And()
            {
                bool value = Not();
                while (Accept("AND"))
                    value = Not() & value;
                return value;
            }

            private bool Not()
            {
                if (Accept("NOT"))
                    return !Not();
                if (Accept("("))
                {
                    bool value = Or();
                    if (!Accept(")"))
                        throw Malformed();
                    return value;
                }
                return Comparison();
            }

            private bool Comparison()
            {
                object left = Operand();
                if (Accept("IS"))
                {
                    bool negate = Accept("NOT");
                    if (!Accept("NULL"))
                        throw Malformed();
                    return (left == null) != negate;
                }
                bool not = Accept("NOT");
                if (Accept("LIKE"))
                {
                    object pattern = Operand();
                    return left != null && pattern != null && Like(Convert.ToString(left, CultureInfo.InvariantCulture), Convert.ToString(pattern, CultureInfo.InvariantCulture)) != not;
                }
                if (not)
                    throw Malformed();
                string op = Next();
                object right = Operand();
                if (left == null || right == null)
                    return false;
                int order = Compare(left, right);
                switch (op)
                {
                    case "=": return order == 0;
                    case "<>": case "!=": return order != 0;
                    case "<": return order < 0;
                    case "<=": return order <= 0;
                    case ">": return order > 0;
                    case ">=": return order >= 0;
                    default: position--; throw Malformed();
                }
            }

            private object Operand()
            {
                string token = Next();
                if (token.StartsWith("'", StringComparison.Ordinal))
                    return token.Substring(1);
                double number;
                if (double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                    return number;
                if (string.Equals(token, "DATE", StringComparison.OrdinalIgnoreCase) && Peek() != null && Peek().StartsWith("'", StringComparison.Ordinal))
                    return DateTime.Parse(Next().Substring(1), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
                if (string.Equals(token, "NULL", StringComparison.OrdinalIgnoreCase))
                    return null;
                if (!char.IsLetter(token[0]) && token[0] != '_')
                {
                    position--;
                    throw Malformed();
                }
                return field(token);
            }

            private static int Compare(object left, object right)
            {
                if (left is string || right is string)
                {
                    if (left is DateTime || right is DateTime)
                        return ToDate(left).CompareTo(ToDate(right));
                    return string.CompareOrdinal(Convert.ToString(left, CultureInfo.InvariantCulture), Convert.ToString(right, CultureInfo.InvariantCulture));
                }
                if (left is DateTime || right is DateTime)
                    return ToDate(left).CompareTo(ToDate(right));
                return Convert.ToDouble(left, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(right, CultureInfo.InvariantCulture));
            }

            private static DateTime ToDate(object value)
            {
                return value is DateTime ? (DateTime)value : DateTime.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
            }

            private static bool Like(string value, string pattern)
            {
                string regex = "^" + System.Text.RegularExpressions.Regex.Escape(pattern).Replace("%", ".*").Replace("_", ".") + "$";
                return System.Text.RegularExpressions.Regex.IsMatch(value, regex, System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline);
            }

            private void Tokenize(string clause)
            {
                int i = 0;
                while (i < clause.Length)
                {
                    char c = clause[i];
                    if (char.IsWhiteSpace(c))
                    {
                        i++;
                    }
                    else if (c == '\'')
                    {
                        // A quoted string keeps its opening quote as its mark; '' is a quote in it.
                        StringBuilder text = new StringBuilder("'");
                        i++;
                        while (true)
                        {
                            if (i >= clause.Length)
                                throw new ArgumentException("The where clause has an unclosed string.");
                            if (clause[i] == '\'')
                            {
                                if (i + 1 < clause.Length && clause[i + 1] == '\'')
                                {
                                    text.Append('\'');
                                    i += 2;
                                    continue;
                                }
                                i++;
                                break;
                            }
                            text.Append(clause[i++]);
                        }
                        tokens.Add(text.ToString());
                    }
                    else if ("<>!=".IndexOf(c) >= 0)
                    {
                        int length = i + 1 < clause.Length && "<>=".IndexOf(clause[i + 1]) >= 0 && c != '=' ? 2 : 1;
                        tokens.Add(clause.Substring(i, length));
                        i += length;
                    }
                    else if (c == '(' || c == ')')
                    {
                        tokens.Add(c.ToString());
                        i++;
                    }
                    else
                    {
                        int start = i;
                        bool number = char.IsDigit(c) || c == '-' || c == '+' || c == '.';
                        while (i < clause.Length && !char.IsWhiteSpace(clause[i]) && "<>!=()'".IndexOf(clause[i]) < 0)
                        {
                            if (!number && !(char.IsLetterOrDigit(clause[i]) || clause[i] == '_' || clause[i] == '.'))
                                throw new ArgumentException("The where clause is not valid at: " + clause.Substring(i));
                            i++;
                        }
                        tokens.Add(clause.Substring(start, i - start));
                    }
                }
            }
        }
    }
}
