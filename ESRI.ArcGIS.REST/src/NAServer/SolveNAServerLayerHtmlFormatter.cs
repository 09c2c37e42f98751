/*
 * Renders the HTML page for a network-analysis solve operation: WriteBody first writes an input
 * form supplied by a subclass, then, when the request counts as a solve request and no errors were
 * recorded, passes the handler's SolveResults to the subclass's WriteSolveResults. The remaining
 * members are shared helpers. Some build form rows whose values are pre-filled from the handler's
 * request parameters through GetParm. Others render parts of a result: street directions, record
 * sets and solver messages. Subclasses must implement WriteForm and WriteSolveResults and call the
 * helpers to build both halves of the page.
 */
using System;

namespace ESRI.ArcGIS.REST.NAServer
{
  internal abstract class SolveNAServerLayerHtmlFormatter : NAServerLayerHtmlFormatter
  {
    /// <summary>
    /// Same handler object the base constructor receives, kept here with its solve-specific type so
    /// its service name, request context, parameters and results can be reached.
    /// </summary>
    private SolveNAServerLayerRequestHandler handler;

    public SolveNAServerLayerHtmlFormatter(SolveNAServerLayerRequestHandler handler)
      : base(handler)
    {
      this.handler = handler;
      // Clears the inherited emptyBodyIfErrors flag. WriteBody checks Errors itself and still
      // writes the form when errors exist, so the user can correct the input.
      emptyBodyIfErrors = false;
    }

    protected override string Header
    {
      get
      {
        // The service name is inserted into the localized header pattern.
        return String.Format(GetString("Rest_FindNAServiceName"), handler.NAServiceName);
      }
    }

    protected override void WriteBody()
    {
      // The form is always written first, even on errors, so that a results section can only ever
      // appear below it.
      WriteForm();

      if (Errors.Count == 0)
      {
        // Because && binds tighter than ||, this reads (GET with at least one query parameter) or
        // any POST. A bare GET of the page URL only shows the empty form, while a submitted GET
        // form or a POST also shows results.
        if (handler.Context.Request.HttpMethod == "GET" &&
           handler.Context.Request.QueryString.Count > 0 || handler.Context.Request.HttpMethod == "POST")
        {
          ADF.ArcGISServer.NAServerSolverResults results = handler.SolveResults;
          WriteSolveResults(results);
        }
      }
    }

    protected abstract void WriteForm();

    protected abstract void WriteSolveResults(ADF.ArcGISServer.NAServerSolverResults results);

    protected void WriteNoResultsFound()
    {
      Write("<i>");
      Write(GetString("Rest_NoResultsFound"));
      WriteLine("</i>");
    }

    protected void WriteDirections(ADF.ArcGISServer.NACompactStreetDirections[] dirsArray)
    {
      // A null or empty array writes nothing, not even the Directions heading.
      if (dirsArray == null || dirsArray.Length == 0)
      {
        return;
      }

      Write("<b>");
      WriteLabelLoc("Rest_Directions");
      Write("</b><br/><br/>");

      foreach (ADF.ArcGISServer.NACompactStreetDirections streetDirections in dirsArray)
      {
        ADF.ArcGISServer.NACompactStreetDirectionSummary summary = streetDirections.Summary;
        // The route line joins ID and name with a dot. For example, RouteID 1 and RouteName "Main"
        // give "<route label>: 1.Main<br/>".
        string s = String.Format("{0}: {1}.{2}<br/>", GetString("Rest_Route"), streetDirections.RouteID, streetDirections.RouteName);

        WriteLine(s);
        WriteLabelLoc("Rest_Summary");

        WriteLine("<ul>");
        s = String.Format("{0}: {1} {2}: {3} {4}: {5}",
          GetString("Rest_TotalLength"),
          summary.TotalLength,
          GetString("Rest_TotalTime"),
          summary.TotalTime,
          GetString("Rest_TotalDriveTime"),
          summary.TotalDriveTime);
        WriteLine(s);
        Write("</br>");

        WriteLabelLoc("Rest_Envelope");
        // The summary's Envelope must actually be an EnvelopeN; any other runtime type makes this
        // cast throw.
        WriteEnvelope((ADF.ArcGISServer.EnvelopeN)summary.Envelope);
        Write("</br>");
        WriteLine("</ul>");

        WriteLabelLoc("Rest_Directions");

        WriteLine("<ul>");

        // Each maneuver gets one line with its text, length, time, ETA and maneuver type, then a
        // second line with its compressed geometry string.
        foreach (ADF.ArcGISServer.NACompactStreetDirection streetDirection in streetDirections.Directions)
        {
          s = String.Format("{0}: {1} {2}: {3} {4}: {5} {6}: {7} {8}: {9}", 
            GetString("Rest_Text"), 
            streetDirection.Text, 
            GetString("Rest_Length"), 
            streetDirection.Length,
            GetString("Rest_Time"), 
            streetDirection.Time,
            GetString("Rest_ETA"),
            streetDirection.ETA.ToString(),
            GetString("Rest_Maneuver"),
            streetDirection.ManeuverType);

          WriteLine(s);
          Write("</br>");

          s = String.Format("{0}: {1}", GetString("Rest_CompressedGeometry"), streetDirection.CompressedGeometry);
          WriteLine(s);

          Write("</br></br>");

        }

        WriteLine("</ul>");

      }
    }

    // Find out which field contains the geometry data in a record set.
    private int GetGeometryFieldIndex(ADF.ArcGISServer.RecordSet rs)
    {
      ADF.ArcGISServer.Field[] fieldArray = rs.Fields.FieldArray;
      // Scans the fields in order and returns the first geometry field. A record set with two
      // geometry fields reports the lower index.
      for (int i = 0; i < fieldArray.Length; i++)
      {
        if (fieldArray[i].Type == ADF.ArcGISServer.esriFieldType.esriFieldTypeGeometry)
        {
          return i;
        }
      }

      // -1 means the record set has no geometry field, and that value is passed on to WriteRecords
      // unchanged.
      return -1;
    }

    protected void WriteRecordSet(ADF.ArcGISServer.RecordSet rs)
    {
      // A null set still produces visible output, the localized "no records found" line. The
      // labeled overload below behaves differently.
      if (rs == null)
      {
        WriteLine("<i>" + GetString("Rest_NoRecordsFound") + "</i><br/><br/>");
        return;
      }

      // The record count is the length of the first dimension of the Records array.
      WriteLine("<i>#records: " + rs.Records.GetLength(0).ToString() + "</i><br/><br/>");

      WriteRecords(rs, -1, rs.Fields.FieldArray.GetLength(0), GetGeometryFieldIndex(rs));
    }

    protected void WriteRecordSet(ADF.ArcGISServer.RecordSet records, string label)
    {
      // Unlike the unlabeled overload, a null set here writes nothing at all: no rule, no label
      // and no "no records" notice.
      if (records == null)
      {
        return;
      }

      WriteLine("<hr><b>" + GetString(label) + "</b><br/><br/>");
      WriteRecordSet(records);
    }

    /// <summary>
    /// Returns the attribute text to splice into an option tag. The comparison ignores case, so
    /// "ESRIMETERS" selects "esriMeters". A null chosenItem never matches, so no option is marked.
    /// </summary>
    protected string WriteSelected(string selectItem, string chosenItem)
    {
      if (String.Compare(selectItem, chosenItem, true) == 0)
      {
        return "selected = \"true\"";
      }
      return String.Empty;
    }

    protected void WriteYesNoRadio(string label, string name)
    {
      string parmValue = handler.GetParm(name);
      // The handler's value for this parameter must parse as "true" or "false" (any case), because
      // Boolean.Parse throws on anything else.
      bool restrictUTurns = Boolean.Parse(parmValue);
      WriteLine("<tr>");

      Write("<td>");
      Write(GetString(label));
      WriteLine("</td>");

      WriteLine("<td>");
      // Exactly one of the two radio buttons is marked checked, so the form re-posts the current
      // value.
      Write(String.Format("<input type=\"radio\" name=\"{0}\" value=\"true\"{1}/>", name, restrictUTurns ? " checked='true'" : ""));
      Write(GetString("Rest_True"));
      WriteLine("&nbsp;");
      Write(String.Format("<input type=\"radio\" name=\"{0}\" value=\"false\"{1}/>", name, !restrictUTurns ? " checked='true'" : ""));
      Write(GetString("Rest_False"));
      WriteLine("</td>");

      WriteLine("</tr>");
    }

    protected void WriteTextInput(string label, string name, string size)
    {
      string parmValue = handler.GetParm(name);
      WriteLine("<tr>");
      WriteLine("<td>");
      WriteLabelLoc(label);
      WriteLine("</td>");

      string s;
      // The size attribute is written only when a size is given; an empty or null size lets the
      // browser use its default width.
      if (String.IsNullOrEmpty(size))
      {
        s = String.Format("<td><input type=\"text\" name=\"{0}\" value=\"{1}\"/></td>", name, RestUtils.EscapeFormat(parmValue));
      }
      else
      {
        s = String.Format("<td><input type=\"text\" name=\"{0}\" value=\"{1}\" size=\"{2}\"/></td>", name, RestUtils.EscapeFormat(parmValue), size);
      }
      WriteLine(s);
      WriteLine("</tr>");
    }

    protected void WriteTextArea(string label, string name, string rows, string cols)
    {
      string parmValue = handler.GetParm(name);
      WriteLine("<tr valign=\"top\">");
      WriteLine("<td>");
      WriteLabelLoc(label);
      WriteLine("</td>");
      // The current value goes between the textarea tags after passing through
      // RestUtils.EscapeFormat. The rows and cols values are inserted as given.
      WriteLine(String.Format("<td><textarea name=\"{0}\" rows=\"{1}\" cols=\"{2}\">{3}</textarea></td>", name, rows, cols, RestUtils.EscapeFormat(parmValue)));
      WriteLine("</tr>");

    }

    protected void WriteMessages(ADF.ArcGISServer.GPMessages messages)
    {
      // No messages means no Messages section is written at all.
      if (messages.GPMessages1.Length <= 0)
      {
        return;
      }

      WriteLine("<hr><b>" + GetString("Rest_Messages") + "</b><br/><br/>");
      WriteLine("<ul>");

      foreach (ADF.ArcGISServer.GPMessage message in messages.GPMessages1)
      {
        Write("<li>");
        WriteLine(message.MessageDesc);
        Write("</li>");
      }
      WriteLine("</ul>");
    }


    /// <summary>
    /// Uses the handler passed in rather than the field, although both are the same type.
    /// </summary>
    protected void WriteESRIUnitsComboBox(SolveNAServerLayerRequestHandler handler, string selectName, string labelResource)
    {
      string parmValue = handler.GetParm(selectName);

      WriteLine("<tr>");
      WriteLine("<td>");
      WriteLabelLoc(labelResource);
      WriteLine("</td>");
      WriteLine("<td>");

      WriteLine(String.Format("<select name=\"{0}\">", selectName));
      // Each option is marked selected only when its value matches the parameter, ignoring case. A
      // value outside this list leaves none marked, so the browser shows the first option.
      WriteLine("<option value=\"esriUnknownUnits\"" + WriteSelected("esriUnknownUnits", parmValue) + "  >" + GetString("Rest_Unknown") + "</option>");
      WriteLine("<option value=\"esriDecimalDegrees\"" + WriteSelected("esriDecimalDegrees", parmValue) + "  >" + GetString("Rest_DecimalDegrees") + "</option>");
      WriteLine("<option value=\"esriKilometers\"" + WriteSelected("esriKilometers", parmValue) + "  >" + GetString("Rest_Kilometers") + "</option>");
      WriteLine("<option value=\"esriMeters\"" + WriteSelected("esriMeters", parmValue) + "  >" + GetString("Rest_Meters") + "</option>");
      WriteLine("<option value=\"esriMiles\"" + WriteSelected("esriMiles", parmValue) + "  >" + GetString("Rest_Miles") + "</option>");
      WriteLine("<option value=\"esriNauticalMiles\"" + WriteSelected("esriNauticalMiles", parmValue) + "  >" + GetString("Rest_NauticalMiles") + "</option>");
      WriteLine("<option value=\"esriInches\"" + WriteSelected("esriInches", parmValue) + "  >" + GetString("Rest_Inches") + "</option>");
      WriteLine("<option value=\"esriPoints\"" + WriteSelected("esriPoints", parmValue) + "  >" + GetString("Rest_Points") + "</option>");
      WriteLine("<option value=\"esriFeet\"" + WriteSelected("esriFeet", parmValue) + "  >" + GetString("Rest_Feet") + "</option>");
      WriteLine("<option value=\"esriYards\"" + WriteSelected("esriYards", parmValue) + "  >" + GetString("Rest_Yards") + "</option>");
      WriteLine("<option value=\"esriMillimeters\"" + WriteSelected("esriMillimeters", parmValue) + "  >" + GetString("Rest_Millimeters") + "</option>");
      WriteLine("<option value=\"esriCentimeters\"" + WriteSelected("esriCentimeters", parmValue) + "  >" + GetString("Rest_Centimeters") + "</option>");
      WriteLine("<option value=\"esriDecimeters\"" + WriteSelected("esriDecimeters", parmValue) + "  >" + GetString("Rest_Decimeters") + "</option>");


      WriteLine("</select>");
      WriteLine("</td>");
      WriteLine("</tr>");
    }

    protected void WriteRestrictUTurnsComboBox(SolveNAServerLayerRequestHandler handler, string selectName, string labelResource)
    {
      string parmValue = handler.GetParm(selectName);

      WriteLine("<tr>");
      WriteLine("<td>");
      WriteLabelLoc(labelResource);
      WriteLine("</td>");
      WriteLine("<td>");

      WriteLine(String.Format("<select name=\"{0}\">", selectName));
      // Same pattern as the units list: fixed option values, with the current restrictUTurns
      // parameter picking the selected one.
      WriteLine("<option value=\"esriNFSBAllowBacktrack\"" + WriteSelected("esriNFSBAllowBacktrack", parmValue) + ">" + GetString("Rest_AllowBacktrack") + "</option>");
      WriteLine("<option value=\"esriNFSBAtDeadEndsOnly\"" + WriteSelected("esriNFSBAtDeadEndsOnly", parmValue) + ">" + GetString("Rest_AtDeadEndsOnly") + "</option>");
      WriteLine("<option value=\"esriNFSBNoBacktrack\"" + WriteSelected("esriNFSBNoBacktrack", parmValue) + ">" + GetString("Rest_NoBacktrack") + "</option>");
      WriteLine("<option value=\"esriNFSBAtDeadEndsAndIntersections\"" + WriteSelected("esriNFSBAtDeadEndsAndIntersections", parmValue) + ">" + GetString("Rest_AtDeadEndOrIntersections") + "</option>");

      WriteLine("</select>");
      WriteLine("</td>");

      WriteLine("</tr>");
    }

  }
}
