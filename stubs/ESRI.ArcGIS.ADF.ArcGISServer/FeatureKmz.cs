// Stand-in for the GIS server's KML answers of queries (esriQueryResultKMLAsMime) and its KMZ
// documents: a record set as KML placemarks in WGS84 (name from the display field, the attributes as
// the description's table, points, lines and polygons), zipped as doc.kml. Shared by the service
// objects of every family.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace ESRI.ArcGIS.ADF.ArcGISServer
{
    public static class FeatureKmz
    {
        /// <summary>The KML namespace.</summary>
        public static readonly XNamespace Kml = "http://www.opengis.net/kml/2.2";

        private static readonly SpatialReference Wgs84 = new GeographicCoordinateSystem { WKID = 4326, WKIDSpecified = true };

        /// <summary>A KML document (name, elements) zipped as doc.kml: the KMZ bytes.</summary>
        public static byte[] Zip(string name, IEnumerable<XElement> elements)
        {
            XDocument kml = new XDocument(new XElement(Kml + "kml", new XElement(Kml + "Document", new XElement(Kml + "name", name), elements)));
            using (MemoryStream stream = new MemoryStream())
            {
                using (ZipArchive zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
                using (Stream entry = zip.CreateEntry("doc.kml").Open())
                    kml.Save(entry);
                return stream.ToArray();
            }
        }

        /// <summary>The placemarks of a record set (its geometries projected to WGS84; the display field names them).</summary>
        public static IEnumerable<XElement> Placemarks(RecordSet recordSet, string displayField)
        {
            Field[] fields = recordSet.Fields.FieldArray;
            int display = RecordSelection.FieldIndex(recordSet.Fields, displayField ?? "");
            SpatialReference from = RecordSelection.SpatialReferenceOf(recordSet.Fields);
            foreach (Record record in recordSet.Records ?? new Record[0])
            {
                StringBuilder table = new StringBuilder("<table>");
                for (int i = 0; i < fields.Length; i++)
                    if (fields[i].Type != esriFieldType.esriFieldTypeGeometry)
                        table.AppendFormat("<tr><td>{0}</td><td>{1}</td></tr>", System.Security.SecurityElement.Escape(fields[i].AliasName ?? fields[i].Name),
                            System.Security.SecurityElement.Escape(Convert.ToString(record.Values[i], CultureInfo.InvariantCulture)));
                table.Append("</table>");
                Geometry shape = RecordSelection.Shape(recordSet.Fields, record);
                yield return new XElement(Kml + "Placemark",
                    new XElement(Kml + "name", display >= 0 ? Convert.ToString(record.Values[display], CultureInfo.InvariantCulture) : ""),
                    new XElement(Kml + "description", new XCData(table.ToString())),
                    shape == null ? null : KmlGeometry(GeometryEngine.Project(shape, GeometryEngine.SpatialReferenceOf(shape) ?? from, Wgs84)));
            }
        }

        /// <summary>A geometry (in WGS84) as a KML Point, LineString, Polygon or MultiGeometry.</summary>
        public static XElement KmlGeometry(Geometry geometry)
        {
            PointN point = geometry as PointN;
            if (point != null)
                return new XElement(Kml + "Point", new XElement(Kml + "coordinates", Coordinates(new Point[] { point })));
            MultipointN multipoint = geometry as MultipointN;
            if (multipoint != null)
                return new XElement(Kml + "MultiGeometry", multipoint.PointArray.Select(p => KmlGeometry(p)));
            PolylineN polyline = geometry as PolylineN;
            if (polyline != null)
                return new XElement(Kml + "MultiGeometry", polyline.PathArray.Select(p => new XElement(Kml + "LineString", new XElement(Kml + "coordinates", Coordinates(p.PointArray)))));
            PolygonN polygon = geometry as PolygonN;
            if (polygon != null)
                return new XElement(Kml + "MultiGeometry", polygon.RingArray.Select(r => new XElement(Kml + "Polygon",
                    new XElement(Kml + "outerBoundaryIs", new XElement(Kml + "LinearRing", new XElement(Kml + "coordinates", Coordinates(r.PointArray)))))));
            EnvelopeN envelope = geometry as EnvelopeN;
            if (envelope != null)
                return new XElement(Kml + "LatLonBox", new XElement(Kml + "north", envelope.YMax), new XElement(Kml + "south", envelope.YMin),
                    new XElement(Kml + "east", envelope.XMax), new XElement(Kml + "west", envelope.XMin));
            return null;
        }

        private static string Coordinates(Point[] points)
        {
            return string.Join(" ", points.Cast<PointN>().Select(p => p.X.ToString("R", CultureInfo.InvariantCulture) + "," + p.Y.ToString("R", CultureInfo.InvariantCulture)));
        }
    }
}
