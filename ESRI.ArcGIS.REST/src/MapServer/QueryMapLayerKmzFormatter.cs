/*
 * Returns a map layer query as KMZ. Init sets the output spatial reference and checks that the
 * needed results exist, setting a RestException when they don't. When geometry was requested and
 * the server-built KMZ exists, WriteResponse streams its bytes straight to the HTTP response.
 * Otherwise the base KmzFormatter writes the KML by calling WriteKmlContent, which lists every
 * record as a Placemark with an HTML attribute table and, for supported geometry types, its
 * geometry.
 */
using System;
using System.Xml;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.ADF.Web;
using ESRI.ArcGIS.ADF.Web.DataSources.AGS;


namespace ESRI.ArcGIS.REST.MapServer
{
    internal class QueryMapLayerKmzFormatter : KmzFormatter
    {
        /// <summary>
        /// One writer per geometry type is chosen once in WriteRecords and reused for every record.
        /// </summary>
        private delegate void WriteXmlGeometry(XmlTextWriter writer, object geom);

        QueryMapLayerRequestHandler handler;



        public QueryMapLayerKmzFormatter(QueryMapLayerRequestHandler handler, string filename)
            : base(handler, filename)
        {
            this.handler = handler;
        }

        public override void Init()
        {
            // This runs before the first QueryResult call below.
            handler.SetOutSpatialReference("4326"); // Wgs84
            // There is no return here, so later checks still run and may set the same exception
            // again.
            if (handler.Errors.Count > 0)
            {
                this.RestException = new RestException(GetString("Rest_CanNotPerformQuery"), null, System.Net.HttpStatusCode.InternalServerError);
            }

            // When geometry is requested but no kmz result exists, Init stops here and the records
            // check is skipped.
            if (handler.ReturnGeometry && handler.QueryResult("kmz") == null)
            {
                this.RestException = new RestException(GetString("Rest_CanNotPerformQuery"), null, System.Net.HttpStatusCode.InternalServerError);
                return;
            }
            if (handler.QueryResultAsRecords == null)
            {
                this.RestException = new RestException(GetString("Rest_CanNotPerformQuery"), null, System.Net.HttpStatusCode.InternalServerError);
            }
        }

        protected override void WriteResponse()
        {
            QueryResult result = handler.QueryResult("kmz");
            if (handler.ReturnGeometry && result != null)
            {
                // Marks the reply as a download named after the formatter's filename, e.g.
                // "cities.kmz" for "cities".
                Context.Response.AddHeader("Content-Disposition", string.Format("attachment; filename=\"{0}.kmz\"", filename));
                Context.Response.ContentType = "application/vnd.google-earth.kmz .kmz";

                // Writer output to Http response.
                Context.Response.OutputStream.Write(result.MimeData, 0, result.MimeData.Length);
            }
            else
            {
                base.WriteResponse();
            }
        }

        protected override void WriteKmlContent(XmlTextWriter writer)
        {
            writer.WriteStartElement("Folder");
            RecordsResult rsResult = handler.QueryResultAsRecords;
            // The folder name adds the record count, e.g. "Parcels (12)".
            writer.WriteElementString("name", string.Format("{0} ({1})", handler.LayerName, rsResult.recordSet.Records.Length));
            writer.WriteElementString("Snippet", handler.Text);
            writer.WriteElementString("open", "1");
            WriteRecords(writer);
            writer.WriteEndElement();
        }

        #region RecordsResult

        private void WriteRecords(XmlTextWriter writer)
        {
            RecordsResult rsResult = handler.QueryResultAsRecords;
            // A negative index means the result has no such field.
            int nameIndex = rsResult.displayFieldIndex;
            int geometryIndex = rsResult.geometryFieldIndex;
            string name = null;
            if (nameIndex >= 0)
            {
                name = rsResult.recordSet.Fields.FieldArray[nameIndex].Name;
            }
            WriteXmlGeometry writeGeometry = null;

            if (geometryIndex >= 0)
            {
                // Any other geometry type leaves writeGeometry null, so the placemarks carry only
                // a name and a description.
                if (handler.GeometryType == "esriGeometryPoint") writeGeometry = new WriteXmlGeometry(WritePoint);
                else if (handler.GeometryType == "esriGeometryPolygon") writeGeometry = new WriteXmlGeometry(WritePolygon);
                else if (handler.GeometryType == "esriGeometryPolyline") writeGeometry = new WriteXmlGeometry(WritePolyline);
                else if (handler.GeometryType == "esriGeometryMultipoint") writeGeometry = new WriteXmlGeometry(WriteMultipoint);
            }

            foreach (Record record in rsResult.recordSet.Records)
            {
                writer.WriteStartElement("Placemark");
                // A layer with no display field gets an empty name element.
                writer.WriteElementString("name", nameIndex >= 0 ? Convert.ToString(record.Values[nameIndex]) : null);
                writer.WriteElementString("Snippet", null);
                writer.WriteStartElement("description");
                // The attribute table goes in CDATA so its HTML markup is not escaped into the KML
                // text.
                writer.WriteCData(GetCData(record, nameIndex));
                writer.WriteEndElement();
                if (writeGeometry != null)
                {
                    writeGeometry(writer, record.Values[geometryIndex]);
                }

                writer.WriteEndElement();
            }
        }

        private string GetCData(Record record, int displayFieldIndex)//displayFieldIndex == nameIndex
        {
            System.IO.StringWriter sw = new System.IO.StringWriter();
            System.Web.UI.HtmlTextWriter w = new System.Web.UI.HtmlTextWriter(sw);
            RecordsResult rsResult = handler.QueryResultAsRecords;
            Field[] fieldAry = rsResult.recordSet.Fields.FieldArray;

            w.RenderBeginTag("table");
            // The display field row comes first; if that field is also among the first
            // AttributeCount fields, it appears twice.
            if (displayFieldIndex >= 0)
            {
                w.RenderBeginTag("tr");
                w.RenderBeginTag("td");
                w.WriteEncodedText(fieldAry[displayFieldIndex].Name);
                w.RenderEndTag();
                w.RenderBeginTag("td");
                w.WriteEncodedText(Convert.ToString(record.Values[displayFieldIndex]));
                w.RenderEndTag();
                w.RenderEndTag();
            }

            // Fields and values are read at the same position, covering the first AttributeCount
            // of each.
            for (int i = 0; i < handler.AttributeCount; i++)
            {
                w.RenderBeginTag("tr");
                w.RenderBeginTag("td");
                w.Write(fieldAry[i].Name);
                w.RenderEndTag();
                w.RenderBeginTag("td");

                object value = record.Values[i];
                // DateTime values are formatted by DateTimeToString and written unencoded; all
                // other values are converted to strings and HTML-encoded.
                if (value is DateTime)
                {
                    w.Write(DateTimeToString((DateTime)value));
                }
                else
                {
                    w.WriteEncodedText(Convert.ToString(value));
                }

                w.RenderEndTag();
                w.RenderEndTag();
            }
            w.RenderEndTag();
            return sw.ToString();
        }
        #endregion

        protected override void WriteBreadcrumbs()
        {
            BreadcrumbWriter.WriteMapServerBreadcrumbs(handler);
        }
    }
}
