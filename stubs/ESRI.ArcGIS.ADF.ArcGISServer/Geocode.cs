// Stand-in for the GIS server's geocode service object (behind GeocodeServerProxy and its DCOM form): a
// plain locator engine over the service's data folder (services/<name>.GeocodeServer/: the address,
// single-line, candidate and intersection candidate fields, the locator properties and the address
// table, a RecordSet of points). Candidates: the request's address values and each row's address
// split into lower-case words; score = 100 x request words found in the row / request words; rows
// above 0, best first. Reverse geocode: the nearest row within the distance (0 = no limit).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ESRI.ArcGIS.ADF.Connection.AGS;

namespace ESRI.ArcGIS.ADF.ArcGISServer
{
    internal class Locator
    {
        private readonly SiteServerContext site;

        internal Locator(ESRI.ArcGIS.Server.IServerContext context)
        {
            site = SiteData.Context(context);
        }

        internal Fields AddressFields { get { return SiteData.Read<Fields>(site, "AddressFields.xml"); } }

        internal Field SingleLineAddressField { get { return SiteData.Read<Field>(site, "SingleLineAddressField.xml"); } }

        internal Fields CandidateFields { get { return SiteData.Read<Fields>(site, "CandidateFields.xml"); } }

        internal PropertySet LocatorProperties { get { return SiteData.Read<PropertySet>(site, "LocatorProperties.xml"); } }

        private RecordSet Table { get { return SiteData.Read<RecordSet>(site, "Addresses.xml"); } }

        /// <summary>
        /// The candidates as a RecordSet of the candidate fields, best first.
        /// </summary>
        internal RecordSet FindAddressCandidates(PropertySet address, PropertySet options)
        {
            RecordSet table = Table;
            SpatialReference tableSR = ShapeSpatialReference(table.Fields);
            SpatialReference outSR = Option(options, "OutputSpatialReference") as SpatialReference ?? tableSR;
            List<string> words = Words(Values(address));
            Field[] fields = CandidateFields.FieldArray;
            List<KeyValuePair<double, Record>> found = new List<KeyValuePair<double, Record>>();
            foreach (Record row in table.Records)
            {
                HashSet<string> rowWords = new HashSet<string>(Words(AddressValues(table, row)));
                // Scoring here is plain word overlap, unlike a real locator, which parses address
                // parts and tolerates misspellings. For example, the request "12 main st" against
                // a row "12 Main Street" finds 2 of its 3 words, so 100 x 2 / 3 rounds to 66.67.
                double score = words.Count == 0 ? 0 : Math.Round(100.0 * words.Count(rowWords.Contains) / words.Count, 2);
                if (score <= 0)
                    continue;
                object[] values = new object[fields.Length];
                for (int i = 0; i < fields.Length; i++)
                {
                    if (fields[i].Type == esriFieldType.esriFieldTypeGeometry)
                        values[i] = GeometryEngine.Project((Geometry)Value(table, row, null), tableSR, outSR);
                    else if (fields[i].Name == "Score")
                        values[i] = score;
                    else if (fields[i].Name == "Match_addr")
                        values[i] = string.Join(", ", AddressValues(table, row).Where(v => !string.IsNullOrEmpty(v)));
                    else
                        values[i] = Value(table, row, fields[i].Name);
                }
                found.Add(new KeyValuePair<double, Record>(score, new Record { Values = values }));
            }
            return new RecordSet
            {
                Fields = new Fields { FieldArray = fields },
                Records = found.OrderByDescending(c => c.Key).Select(c => c.Value).ToArray(),
            };
        }

        /// <summary>
        /// The candidates as JSON: spatial reference, then address, location, score and the
        /// attributes that resultFields names ("*" all, a list, "" none) of each.
        /// </summary>
        internal QueryResult FindAddressCandidates2(PropertySet address, PropertySet options, string resultFields)
        {
            RecordSet candidates = FindAddressCandidates(address, options);
            Field[] fields = candidates.Fields.FieldArray;
            string[] names = (resultFields ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            List<JsonObject> list = new List<JsonObject>();
            foreach (Record candidate in candidates.Records)
            {
                JsonObject attributes = new JsonObject();
                for (int i = 0; i < fields.Length; i++)
                    if (fields[i].Type != esriFieldType.esriFieldTypeGeometry && (resultFields == "*" || names.Contains(fields[i].Name, StringComparer.OrdinalIgnoreCase)))
                        attributes.Add(fields[i].Name, candidate.Values[i]);
                list.Add(new JsonObject
                {
                    { "address", candidate.Values[Index(fields, "Match_addr")] },
                    { "location", FeatureJson.Geometry((Geometry)candidate.Values[Index(fields, null)], false) },
                    { "score", candidate.Values[Index(fields, "Score")] },
                    { "attributes", attributes },
                });
            }
            SpatialReference outSR = Option(options, "OutputSpatialReference") as SpatialReference ?? ShapeSpatialReference(candidates.Fields);
            return new QueryResult { MimeData = FeatureJson.Bytes(new JsonObject { { "spatialReference", FeatureJson.SpatialReference(outSR) }, { "candidates", list } }) };
        }

        /// <summary>
        /// The nearest address: its address fields by name, then Shape.
        /// </summary>
        internal PropertySet ReverseGeocode(Point location, PropertySet options)
        {
            RecordSet table = Table;
            SpatialReference tableSR = ShapeSpatialReference(table.Fields);
            PointN point = (PointN)GeometryEngine.Project(location, ((PointN)location).SpatialReference ?? tableSR, tableSR);
            double limit = Convert.ToDouble(Option(options, "ReverseDistance") ?? 0.0, CultureInfo.InvariantCulture);
            Record nearest = null;
            double best = double.MaxValue;
            foreach (Record row in table.Records)
            {
                double distance = Meters(point, (PointN)Value(table, row, null), tableSR);
                if (distance < best)
                {
                    best = distance;
                    nearest = row;
                }
            }
            if (nearest == null || (limit > 0 && best > limit))
                throw new InvalidOperationException("Unable to find address for the specified location.");
            List<PropertySetProperty> result = new List<PropertySetProperty>();
            foreach (Field field in AddressFields.FieldArray)
                result.Add(new PropertySetProperty { Key = field.Name, Value = Value(table, nearest, field.Name) });
            SpatialReference outSR = Option(options, "OutputSpatialReference") as SpatialReference ?? tableSR;
            PointN shape = (PointN)GeometryEngine.Project((Geometry)Value(table, nearest, null), tableSR, outSR);
            shape.SpatialReference = outSR;
            result.Add(new PropertySetProperty { Key = "Shape", Value = shape });
            return new PropertySet { PropertyArray = result.ToArray() };
        }

        /// <summary>
        /// The nearest address as JSON: {"address":{...},"location":{...}}.
        /// </summary>
        internal QueryResult ReverseGeocode2(Point location, PropertySet options)
        {
            JsonObject address = new JsonObject();
            Geometry shape = null;
            foreach (PropertySetProperty property in ReverseGeocode(location, options).PropertyArray)
            {
                if (property.Value is Geometry)
                    shape = (Geometry)property.Value;
                else
                    address.Add(property.Key, property.Value);
            }
            return new QueryResult { MimeData = FeatureJson.Bytes(new JsonObject { { "address", address }, { "location", FeatureJson.Geometry(shape, true) } }) };
        }

        private IEnumerable<string> AddressValues(RecordSet table, Record row)
        {
            foreach (Field field in AddressFields.FieldArray)
                yield return Value(table, row, field.Name) as string;
        }

        /// <summary>
        /// A row's value of the named field; a null name gives its geometry.
        /// </summary>
        private static object Value(RecordSet table, Record row, string name)
        {
            int index = Index(table.Fields.FieldArray, name);
            return index < 0 ? null : row.Values[index];
        }

        private static int Index(Field[] fields, string name)
        {
            return Array.FindIndex(fields, f => name == null ? f.Type == esriFieldType.esriFieldTypeGeometry : string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        private static SpatialReference ShapeSpatialReference(Fields fields)
        {
            int index = Index(fields.FieldArray, null);
            return index < 0 ? null : fields.FieldArray[index].GeometryDef.SpatialReference;
        }

        private static object Option(PropertySet options, string key)
        {
            PropertySetProperty property = options == null || options.PropertyArray == null ? null
                : options.PropertyArray.FirstOrDefault(p => p != null && string.Equals(p.Key, key, StringComparison.OrdinalIgnoreCase));
            return property == null ? null : property.Value;
        }

        private static IEnumerable<string> Values(PropertySet set)
        {
            return set == null || set.PropertyArray == null ? Enumerable.Empty<string>()
                : set.PropertyArray.Where(p => p != null && p.Value != null).Select(p => Convert.ToString(p.Value, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// The distinct lower-case words (letters and digits) of the values.
        /// </summary>
        private static List<string> Words(IEnumerable<string> values)
        {
            List<string> words = new List<string>();
            foreach (string value in values)
                foreach (string word in new string((value ?? "").Select(c => char.IsLetterOrDigit(c) ? char.ToLowerInvariant(c) : ' ').ToArray()).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                    if (!words.Contains(word))
                        words.Add(word);
            return words;
        }

        /// <summary>
        /// The distance in meters: on the sphere for a geographic reference, else in its units.
        /// </summary>
        private static double Meters(PointN a, PointN b, SpatialReference sr)
        {
            if (!GeometryEngine.IsGeographic(sr))
                return Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y)) * GeometryEngine.MetersPerUnit(sr);
            double rad = Math.PI / 180, dLat = (b.Y - a.Y) * rad, dLon = (b.X - a.X) * rad;
            double h = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(a.Y * rad) * Math.Cos(b.Y * rad) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return 2 * 6371008.8 * Math.Asin(Math.Min(1, Math.Sqrt(h)));
        }
    }
}
