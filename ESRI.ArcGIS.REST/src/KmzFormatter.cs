/*
 * Base for formatters that answer a request with a KMZ download instead of an HTML page.
 * WriteResponse builds a KML document in memory, lets the subclass fill the root kml element
 * through WriteKmlContent, zips that KML as a single entry, and copies the archive to the HTTP
 * response as an attachment. When the handler has errors or a RestException is set, it falls back
 * to the base HTML response instead. The protected helpers turn GP values, GPRecords and point,
 * polyline, polygon and multipoint geometry into KML Placemarks and HTML fragments for subclasses.
 */
using System;
using System.Globalization;
using System.Text;
using System.Xml;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.REST.GPServer;
using System.IO;
using System.Web;
using ComponentAce.Compression.ZipForge;
using Path = ESRI.ArcGIS.ADF.ArcGISServer.Path;

namespace ESRI.ArcGIS.REST
{
    using ZipForge = ComponentAce.Compression.ZipForge.ZipForge;
    /// <summary>
    /// Abstract implementation of IHtmlFormatter. To be used by request handlers and output
    /// kml content as kmz.
    /// </summary>
    internal abstract class KmzFormatter : HtmlFormatter
    {
        /// <summary>
        /// Base name for both the downloaded .kmz file and the .kml entry inside it; set to
        /// "results" at response time when null or empty.
        /// </summary>
        protected string filename;
        /// <summary>
        /// Implementations write only the children of the kml root; WriteResponse opens and closes
        /// the root around this call.
        /// </summary>
        protected abstract void WriteKmlContent(XmlTextWriter writer);

        public KmzFormatter(RequestHandler handler, string filename) : base(handler) 
        {
            this.filename = filename;
        }

        protected override void WriteResponse()
		{
            // Only a request with no handler errors and no RestException produces KMZ; anything
            // else goes through the base HTML response.
            if (Handler.Errors.Count == 0 && this.RestException == null)
            {
                if (String.IsNullOrEmpty(filename))
                {
                    filename = "results";
                }

                // For example, filename "parcels" gives the header value attachment;
                // filename="parcels.kmz" and the entry parcels.kml.
                this.Context.Response.AddHeader("Content-Disposition", String.Format("attachment; filename=\"{0}.kmz\"", filename));
                this.Context.Response.ContentType = "application/vnd.google-earth.kmz .kmz";


                using (MemoryStream ms = new MemoryStream())
                {
                    // UTF8Encoding(false) leaves out the byte order mark at the start of the KML.
                    Encoding encoding = new UTF8Encoding(false);
                    XmlTextWriter writer = new XmlTextWriter(ms, encoding);
                    writer.Formatting = Formatting.Indented;
                    writer.WriteStartDocument();
                    // Root element in the KML 2.2 namespace, with an atom prefix declared so
                    // content can use Atom elements.
                    writer.WriteStartElement("kml", "http://www.opengis.net/kml/2.2");
                    writer.WriteAttributeString("xmlns", "atom", null, "http://www.w3.org/2005/Atom");

                    this.WriteKmlContent(writer);
                    writer.WriteEndElement();

                    // Pushes buffered XML into ms before the archive reads from it.
                    writer.Flush();

                    ZipForge archive = new ZipForge();
                    using (MemoryStream ms2 = new MemoryStream())
                    {
                        archive.OpenArchive(ms2, true);
                        archive.AddFromStream(filename + ".kml", ms);
                        // The archive is closed before ms2 is copied, so the response receives the
                        // finished archive.
                        archive.CloseArchive();
                        // MemoryStream.WriteTo copies the whole buffer regardless of the stream's
                        // current position.
                        ms2.WriteTo(this.Context.Response.OutputStream);
                    }
                }

            }
            else
            {
                base.WriteResponse();
            }
		}

        protected override void WriteBody()
        {
            // The KMZ path in WriteResponse writes no HTML body, so this member throws if called.
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Converts any known GPValue to a string representation.
        /// Includes HTML markup (<a> tags) where necessary.
        /// </summary>
        protected string GPValueToString(GPValue gpValue)
        {
            // Each GP type is tested in turn; the first match decides the text.
            if (gpValue is GPString)
            {
                return ((GPString)gpValue).Value;
            }
            else if (gpValue is GPBoolean)
            {
                // Lowercased so booleans read "true" or "false".
                return ((GPBoolean)gpValue).Value.ToString().ToLower();
            }
            else if (gpValue is GPDouble)
            {
                // Double, long and date values use the current culture's default ToString
                // formatting.
                return ((GPDouble)gpValue).Value.ToString();
            }
            else if (gpValue is GPLong)
            {
                return ((GPLong)gpValue).Value.ToString();
            }
            else if (gpValue is GPDate)
            {
                return ((GPDate)gpValue).Value.ToString();
            }
            else if (gpValue is GPLinearUnit)
            {
                GPLinearUnit luValue = (GPLinearUnit)gpValue;
                // Value and Units are joined by a single space.
                return string.Format("{0} {1}", luValue.Value, luValue.Units);
            }
            else if (gpValue is GPDataFile)
            {
                GPDataFile dfValue = (GPDataFile)gpValue;
                if (dfValue.Data != null && !string.IsNullOrEmpty(dfValue.Data.URL))
                {
                    // The URL serves as both the link target and the visible text.
                    return string.Format("<a href=\"{0}\">{0}</a>", dfValue.Data.URL);
                }
            }
            else if (gpValue is GPRasterData)
            {
                GPRasterData rdValue = (GPRasterData)gpValue;
                if (rdValue.Data != null && !string.IsNullOrEmpty(rdValue.Data.URL))
                {
                    return string.Format("<a href=\"{0}\">{0}</a>", rdValue.Data.URL);
                }
            }
            else if (gpValue is GPRasterDataLayer)
            {
                GPRasterDataLayer rdlValue = (GPRasterDataLayer)gpValue;
                if (rdlValue.Data != null && !string.IsNullOrEmpty(rdlValue.Data.URL))
                {
                    string download = string.Format(GetString("Rest_GenericValue"),
                        GetString("Rest_Format"), rdlValue.Format);
                    // The link is followed by the localized format label and the layer's format in
                    // parentheses.
                    return string.Format("<a href=\"{0}\">{0}</a> ({1})", rdlValue.Data.URL, download);
                }
            }

            // Null for any type not handled above, and for file and raster values whose Data is
            // null or has no URL.
            return null;
        }

        protected void WriteGPRecords(XmlTextWriter writer, GPRecords gpRecords, string styleUrl)
        {
            // One writer is chosen for the whole record set from its geometry type; it stays null
            // when there is no geometry field or the type is none of the four, and placemarks are
            // then written without geometry.
            WriteXmlGeometry writeGeometry = null;

            if (gpRecords.GeometryFieldIndex >= 0)
            {
                if (gpRecords.GeometryType == esriGeometryType.esriGeometryPoint)
                {
                    writeGeometry = WritePoint;
                }
                else if (gpRecords.GeometryType == esriGeometryType.esriGeometryPolygon)
                {
                    writeGeometry = WritePolygon;
                }
                else if (gpRecords.GeometryType == esriGeometryType.esriGeometryPolyline)
                {
                    writeGeometry = WritePolyline;
                }
                else if (gpRecords.GeometryType == esriGeometryType.esriGeometryMultipoint)
                {
                    writeGeometry = WriteMultipoint;
                }
            }


            Record[] records = gpRecords.Records;
            Int32 geomFieldIndex = gpRecords.GeometryFieldIndex;
            Record record = null;
            // Each record becomes one Placemark named by its 1-based position, so the third record
            // is "Feature 3".
            for (int i = 0; i < records.Length; i++)
            {
                record = records[i];
                writer.WriteStartElement("Placemark");
                writer.WriteElementString("name", String.Format("Feature {0}", i + 1));
                // An empty Snippet element is written for every placemark.
                writer.WriteElementString("Snippet", "");
                // The style reference is written only when a styleUrl is given.
                if (styleUrl != null)
                {
                    writer.WriteElementString("styleUrl", styleUrl);
                }
                writer.WriteStartElement("description");
                // The HTML attribute table goes into CDATA so its markup is kept as text inside
                // the KML.
                writer.WriteCData(GetRecordDescription(gpRecords, record));
                writer.WriteEndElement();

                if (writeGeometry != null)
                {
                    // The geometry object is taken from the record's value at the geometry field
                    // index.
                    writeGeometry(writer, record.Values[geomFieldIndex]);
                }
                writer.WriteEndElement();
            }
        }

        private string GetRecordDescription(GPRecords gpRecords, Record record)
        {
            // A null record or null value array yields an empty description.
            if (record == null || record.Values == null)
            {
                return "";
            }

            StringBuilder sb = new StringBuilder();
            Field[] fields = gpRecords.Fields;
            Object[] values = record.Values;
            Object val = null;

            sb.AppendLine();
            sb.AppendLine("<table>");
            // Fields are read by the same index as values, so Fields must have at least as many
            // entries as Values.
            for (int i = 0; i < values.Length; i++)
            {
                // The geometry column is left out of the table.
                if (i != gpRecords.GeometryFieldIndex)
                {
                    val = values[i];
                    sb.AppendLine("<tr>");
                    sb.AppendLine(string.Format("<td>{0}</td>", HttpUtility.HtmlEncode(fields[i].Name)));
                    // Dates go through DateTimeToString; other values use Convert.ToString, which
                    // turns null into an empty cell, and both field name and value are
                    // HTML-encoded.
                    if (val is DateTime)
                    {
                        val = DateTimeToString((DateTime)val);
                    }
                    sb.AppendLine(string.Format("<td>{0}</td>", HttpUtility.HtmlEncode(Convert.ToString(val))));
                    sb.AppendLine("</tr>");
                }
            }
            sb.AppendLine("</table>");
            sb.AppendLine();
            return sb.ToString();
        }

        protected void WritePoint(XmlTextWriter writer, object point)
        {
            PointN p = point as PointN;
            if (p != null)
            {
                writer.WriteStartElement("Point");
                // InvariantCulture keeps '.' as the decimal separator, so X=1.5, Y=2 gives
                // "1.5,2,0".
                writer.WriteElementString("coordinates", string.Format(CultureInfo.InvariantCulture, "{0},{1},0", p.X, p.Y));
                writer.WriteEndElement();
            }
        }

        protected void WritePolygon(XmlTextWriter writer, object polygon)
        {
            PolygonN p = polygon as PolygonN;
            // Nothing is written unless the value is a PolygonN with a ring array.
            if (p != null && p.RingArray != null)
            {
                writer.WriteStartElement("MultiGeometry");

                int count = p.RingArray.Length;
                Ring r = null;


                bool cw;
                for (int i = 0; i < count; i++)
                {
                    r = p.RingArray[i];
                    // The first ring is always an outer boundary; each later ring starts a new
                    // Polygon if RestUtils.IsRingCW reports it clockwise, and otherwise becomes an
                    // inner boundary of the Polygon still open.
                    cw = (i == 0 || RestUtils.IsRingCW(r));

                    if(cw)
                    {
                        // Closes the Polygon opened by the previous outer ring before starting the
                        // next one.
                        if (i > 0)
                        {
                            //level graph closure
                            writer.WriteEndElement();
                        }
                        // The Polygon element stays open after the outer boundary so inner rings
                        // that follow are nested inside it.
                        writer.WriteStartElement("Polygon");
                        writer.WriteStartElement("outerBoundaryIs");
                        writer.WriteStartElement("LinearRing");
                        writer.WriteStartElement("coordinates");
                        foreach (Point point in r.PointArray)
                        {
                            PointN pn = (PointN)point;
                            // Each vertex is written as "x,y,0 " with a trailing space separating
                            // the tuples; every point must be a PointN or the cast throws.
                            writer.WriteRaw(string.Format(string.Format(CultureInfo.InvariantCulture, "{0},{1},0 ",pn.X, pn.Y)));
                        }
                        writer.WriteEndElement();
                        writer.WriteEndElement();
                        writer.WriteEndElement();
                    }
                    else
                    {
                        writer.WriteStartElement("innerBoundaryIs");
                        writer.WriteStartElement("LinearRing");
                        writer.WriteStartElement("coordinates");
                        foreach (Point point in r.PointArray)
                        {
                            PointN pn = (PointN)point;
                            writer.WriteRaw(string.Format(string.Format(CultureInfo.InvariantCulture, "{0},{1},0 ", pn.X, pn.Y)));
                        }
                        writer.WriteEndElement();
                        writer.WriteEndElement();
                        writer.WriteEndElement();
                    }
                    // After the last ring the open Polygon is closed; for rings A clockwise, B
                    // counter-clockwise, C clockwise this yields Polygon(A outer, B inner) and
                    // Polygon(C outer).
                    if (i == count -1)
                    {
                        //level graph closure
                        writer.WriteEndElement();
                    }
                }

                // Closes the MultiGeometry that holds all the Polygons.
                writer.WriteEndElement();
            }
        }

        protected void WritePolyline(XmlTextWriter writer, object polyline)
        {
            PolylineN p = polyline as PolylineN;
            if (p != null)
            {
                writer.WriteStartElement("MultiGeometry");
                // Each path becomes its own LineString in the MultiGeometry; null paths and paths
                // without points are skipped.
                foreach (Path path in p.PathArray)
                {
                    if (path != null && path.PointArray != null)
                    {
                        writer.WriteStartElement("LineString");
                        writer.WriteStartElement("coordinates");
                        foreach (Point point in path.PointArray)
                        {
                            PointN pn = (PointN)point;
                            writer.WriteRaw(string.Format(string.Format(CultureInfo.InvariantCulture, "{0},{1},0 ", pn.X, pn.Y)));
                        }
                        writer.WriteEndElement();
                        writer.WriteEndElement();
                    }
                }
                writer.WriteEndElement();
            }
        }

        protected void WriteMultipoint(XmlTextWriter writer, object multipoint)
        {
            MultipointN p = multipoint as MultipointN;
            if (p != null)
            {
                writer.WriteStartElement("MultiGeometry");
                // Each point is written as a separate KML Point inside one MultiGeometry.
                foreach (Point point in p.PointArray)
                {
                    PointN pn = (PointN)point;
                    writer.WriteStartElement("Point");
                    writer.WriteStartElement("coordinates");
                    writer.WriteRaw(string.Format(string.Format(CultureInfo.InvariantCulture, "{0},{1},0 ", pn.X, pn.Y)));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
        }

        protected void AppendExtentLoc(EnvelopeN ext, StringBuilder sb, string label)
        {
			// The label is a resource key, localized and shown in bold above the four extent
			// values.
			sb.AppendLine(String.Format("<b>{0} </b>", GetString(label)));
			sb.AppendLine("<br/><br/>");
			sb.AppendLine(String.Format(GetString("Rest_XMinValue"), ext.XMin));
			sb.AppendLine("<br/>");
            sb.AppendLine(String.Format(GetString("Rest_YMinValue"), ext.YMin));
			sb.AppendLine("<br/>");
            sb.AppendLine(String.Format(GetString("Rest_XMaxValue"), ext.XMax));
			sb.AppendLine("<br/>");
            sb.AppendLine(String.Format(GetString("Rest_YMaxValue"), ext.YMax));
			sb.AppendLine("<br/>");
			// The spatial reference line is added only when the extent has one.
			if (ext.SpatialReference != null) 
			{ 
				sb.AppendLine(String.Format(GetString("Rest_SpatialReferenceValue"), SpatialReferenceToString(ext.SpatialReference))); 
				sb.AppendLine("<br/>");
			}
        }

        protected void AppendPropertyLoc(string name, StringBuilder sb, string value)
        {
            // Localizes the name from a resource key, then formats it as AppendProperty does.
            AppendProperty(GetString(name), sb, value);
        }

        protected void AppendProperty(string name, StringBuilder sb, string value)
        {
            // Name and value are placed into the localized bold-description pattern; this variant
            // ends with two line breaks.
            sb.AppendLine(string.Format(GetString("Rest_GenericBoldDescription"), name, value));
            sb.AppendLine("<br/><br/>");
        }

        protected void AppendPropertyLocNoBr(string name, StringBuilder sb, string value)
        {
            AppendPropertyNoBr(GetString(name), sb, value);
        }

        protected void AppendPropertyNoBr(string name, StringBuilder sb, string value)
        {
            // Same as AppendProperty but ends with a single line break.
            sb.AppendLine(string.Format(GetString("Rest_GenericBoldDescription"), name, value));
            sb.AppendLine("<br/>");
        }

        /// <summary>
        /// Signature shared by WritePoint, WritePolygon, WritePolyline and WriteMultipoint so
        /// WriteGPRecords can pick one per record set.
        /// </summary>
        private delegate void WriteXmlGeometry(XmlTextWriter writer, object geom);
    }
}
