/*
 * Writes geocoding candidates as KML for a KMZ response. Init flags a 500 error when the handler
 * reports errors or has no results. WriteKmlContent writes a Folder named with the candidate count
 * and a snippet of the input address. WriteRecords then adds one Placemark per record, with the
 * match address as its name, an HTML table of chosen fields as its description, and the point
 * geometry.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Text;
using System.Xml;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.ADF.Web;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.REST.GeocodeServer
{
  internal class FindAddressCandidatesKmzFormatter : KmzFormatter
  {
    private FindAddressCandidatesRequestHandler handler;
    public FindAddressCandidatesKmzFormatter(FindAddressCandidatesRequestHandler handler, string filename)
      : base(handler, filename)
    {
      this.handler = handler;
      emptyBodyIfErrors = false;
    }

    public override void Init()
    {
      base.Init();
      if (handler.Errors.Count > 0 || handler.Results == null)
      {
        this.RestException = new RestException(GetString("Rest_CanNotPerformOperation"), null, System.Net.HttpStatusCode.InternalServerError);
      }
    }

    protected override void WriteKmlContent(System.Xml.XmlTextWriter writer)
    {
      StringBuilder snippet = new StringBuilder();
      bool bFirst = true;
      // Joins the non-empty address values with ", ", e.g. "380 Main St", "", "Springfield" gives
      // "380 Main St, Springfield".
      for (int i = 0; i < handler.AddressFieldValues.Count; i++)
      {
        string value = handler.AddressFieldValues[i];
        if (!string.IsNullOrEmpty(value))
        {
          if (!bFirst)
          {
            snippet.Append(", ");
          }
          snippet.Append(value);
          bFirst = false;
        }
      }

      writer.WriteStartElement("Folder");
      // With 3 records the folder name is the label followed by " (3)".
      writer.WriteElementString("name", String.Format("{0} ({1})", GetString("Rest_AddressCandidates"),
                                                                   handler.Results.Records.Length));
      writer.WriteStartElement("Snippet");
      // The snippet is wrapped in CDATA by hand with WriteRaw, so its text is not escaped.
      writer.WriteRaw(string.Format("<![CDATA[{0}]]>", snippet.ToString()));
      writer.WriteEndElement();
      writer.WriteElementString("open", "1");

      WriteRecords(writer);

      writer.WriteEndElement();
    }

    private void WriteRecords(XmlTextWriter writer)
    {
      Record[] recordArray = handler.Results.Records;
      Field[] fieldArray = handler.Results.Fields.FieldArray;
      List<int> returnIndices = handler.ReturnFieldIndices;

      // With no records no placemarks are written, though the enclosing Folder is still written.
      if (recordArray == null || recordArray.Length == 0)
      {
        return;
      }

      int geometryColumnIndex = -1;
      int matchAddressColumnIndex = -1;
      List<string> columnNames = new List<string>();
      List<int> columnIndices = new List<int>();
      Field field = null;
      string fieldName;
      Record record = recordArray[0];
      //find out which columns we want to display, which one is the geometry column, and which one is the match address
      for (int i = 0; i < fieldArray.Length; i++)
      {
        // Score and match_addr fields, matched ignoring case, are always shown; other fields are
        // shown only when their index is in ReturnFieldIndices. The geometry column is the last
        // field whose value in the first record is a PointN, and that index is used for every
        // record.
        field = fieldArray[i];
        fieldName = field.Name.ToLower();

        if (fieldName == "score" || fieldName == "match_addr")
        {
          columnNames.Add(field.Name);
          columnIndices.Add(i);
          if (fieldName == "match_addr")
          {
            matchAddressColumnIndex = i;
          }
        }
        else if (returnIndices.Contains(i))
        {
          columnNames.Add(field.Name);
          columnIndices.Add(i);
        }

        if (record.Values[i] is PointN)
        {
          geometryColumnIndex = i;
        }
      }

      //create the placemarks
      foreach (Record result in handler.Results.Records)
      {
        writer.WriteStartElement("Placemark");

        //name
        if (matchAddressColumnIndex != -1)
        {
          // Without a match_addr field the placemark gets no name element.
          writer.WriteStartElement("name");
          writer.WriteRaw(string.Format("<![CDATA[{0}]]>", result.Values[matchAddressColumnIndex]));
          writer.WriteEndElement();
        }

        //description
        writer.WriteStartElement("description");
        writer.WriteCData( GetCData(result, columnNames, columnIndices) );
        writer.WriteEndElement();

        writer.WriteElementString("Snippet", null);

        //geometry
        if (geometryColumnIndex != -1)
        {
          WritePoint(writer, result.Values[geometryColumnIndex]);
        }
        writer.WriteEndElement();
      }
    }

    private string GetCData(Record record, List<string> names, List<int> indices)
    {
      // Returns an empty description when no columns were chosen. Otherwise it writes one table
      // row per column, label then value, e.g. <tr><td>Score</td><td>100</td></tr>.
      if (names.Count <= 0)
        return "";

      StringBuilder htmlText = new StringBuilder();

      htmlText.AppendLine("<table>");

      //create _rows_ from data
      for (int i = 0; i < names.Count; i++)
      {
        htmlText.AppendLine(string.Format("<tr><td>{0}</td><td>{1}</td></tr>", names[i], record.Values[indices[i]]));
      }

      htmlText.AppendLine("</table>");

      return htmlText.ToString();
    }

    protected override void WriteBreadcrumbs()
    {
      BreadcrumbWriter.WriteGeocodeServerBreadcrumbs(handler);
    }
  }
}
