/*
 * Renders the HTML page for adding features to one table of a feature service. The title and
 * header name the table by looking up the handler's TableID in its service info. The body either
 * shows a POST form, when the handler reports it cannot execute, or runs the request and lists one
 * line per edit result. The two static writers take the target formatter as a parameter instead of
 * using this instance, and write the result list and each single result.
 */
namespace ESRI.ArcGIS.REST.FeatureServer
{
  using System;
  using System.Text;
  using ESRI.ArcGIS.ADF.ArcGISServer;

  internal class AddFeaturesHtmlFormatter : FeatureLayerHtmlFormatter
  {
    private AddFeaturesRequestHandler handler;

    public AddFeaturesHtmlFormatter(AddFeaturesRequestHandler handler)
      : base(handler)
    {
      this.handler = handler;
    }

    protected override string Title
    {
      get
      {
        // The table name is resolved freshly on every read and dropped into the localized format
        // string as its one argument; Header does the same with a different resource.
        string tableName = handler.FeatureServiceInfo.GetDataObjectTable(handler.TableID).Name;
        return string.Format(GetString("Rest_AddFeaturesTitle"), tableName);
      }
    }

    protected override string Header
    {
      get
      {
        string tableName = handler.FeatureServiceInfo.GetDataObjectTable(handler.TableID).Name;
        return string.Format(GetString("Rest_AddFeaturesHeader"), tableName);
      }
    }

    protected override void WriteBody()
    {
      // CanExecute decides between the two views: without executable input the user gets the form,
      // otherwise the edit is actually run while the page is written.
      if (handler.CanExecute())
        WriteResults();
      else
        WriteForm();
    }

    private void WriteForm()
    {
      WriteLine("<i>");
      WriteLine(GetString("Rest_POSTOnly_Operation"));
      WriteLine("</i>");
      WriteBreakingLine();
      WriteBreakingLine();
      WriteBreakingLine();

      WriteLine("<form method='post'>");
      WriteLine("<table>");
      WriteLine("<tr><td>");
      WriteLine("<table style='border:1px solid #000000;' width='100%'>");
      // Features
      WriteLine("<tr valign='top'>");
      WriteLine("<td>" + GetString("Rest_FeaturesLabel") + "</td>");
      // The previously submitted features text is HTML-encoded so that any markup in it stays
      // inside the textarea instead of breaking the page.
      WriteLine("<td><textarea name='features' rows='10' cols='50'>" + System.Web.HttpUtility.HtmlEncode(handler.inFeatureStr) + "</textarea></td>");
      WriteLine("</tr>");
      // Format
      string f = handler.Format;
      WriteLine("<tr>");
      WriteLine("<td>");
      WriteLabelLoc("Rest_Format");
      WriteLine("</td>");
      WriteLine("<td>");
      // The select is named after the format parameter so that submitting the form posts the
      // chosen format back; WriteSelected marks the option matching the current format.
      WriteLine(string.Format("<select name=\"{0}\">", RestUtils.FORMAT_PARAM));
      WriteLine("<option value='" + RestUtils.HTML_FORMAT + "'" + WriteSelected(RestUtils.HTML_FORMAT, f) + ">" + GetString("Rest_HTML") + "</option>");
      WriteLine("<option value='" + RestUtils.PJSON_FORMAT + "'" + WriteSelected(RestUtils.JSON_FORMAT, f) + ">" + GetString("Rest_JSON") + "</option>");
      WriteLine("</select>");
      WriteLine("</td>");
      WriteLine("</tr>");
      // Add Features
      WriteLine("<tr><td colspan='2' align='left'><input type='submit' value='" + GetString("Rest_AddFeatures") + "' /></td></tr>");
      WriteLine("</table>");
      WriteLine("</form>");
    }

    private void WriteResults()
    {
      // ExecuteRequest has to run before addResults is read. With no results or any recorded
      // error, this method writes nothing further.
      handler.ExecuteRequest();
      if (handler.addResults == null || handler.Errors.Count > 0)
        return;

      WriteLine(GetString("Rest_AddResultsLabel"));
      WriteBreakingLine();
      WriteBreakingLine();
      // The parent URL is the raw URL cut at its last '/', so ".../FeatureServer/0/addFeatures"
      // gives ".../FeatureServer/0". It is HTML-encoded because it ends up inside an href.
      string parentURL = System.Web.HttpUtility.HtmlEncode(handler.RawUrl.Substring(0, handler.RawUrl.LastIndexOf('/')));
      WriteEditResults(this, handler.addResults, parentURL);      
    }

    /// <summary>
    /// An empty array prints the localized "none" text. Otherwise results are separated by two
    /// breaks, with none before the first, and two trailing breaks are always written.
    /// </summary>
    internal static void WriteEditResults(HtmlFormatter html, EditResult[] editResults, string parentURL)
    {
      if (editResults.Length == 0)
      {
        html.WriteLine(html.GetString("Rest_None"));
      }
      else
      {
        bool afterFirst = false;
        foreach (EditResult editResult in editResults)
        {
          if (afterFirst)
          {
            html.WriteBreakingLine();
            html.WriteBreakingLine();
          }
          afterFirst = true;
          WriteEditResult(html, editResult, parentURL);
        }
      }
      html.WriteLine("<br/><br/>");
    }

    internal static void WriteEditResult(HtmlFormatter html, EditResult editResult, string parentURL)
    {
      // With a parent URL, the object id becomes a link to "{parent}/{oid}", so OID 12 renders as
      // <a href="parent/12">12</a>. An empty parent URL leaves plain text.
      string oidstr = string.IsNullOrEmpty(parentURL) ? editResult.OID.ToString() : string.Format("<a href=\"{0}/{1}\">{1}</a>", parentURL, editResult.OID.ToString());
      html.WritePropertyLocNoBoldNoBrNoBr("Rest_ObjectID", oidstr);
      html.Write(", ");
      // A missing GlobalID is shown as the localized "not available" text, so the line keeps the
      // same shape either way.
      if (string.IsNullOrEmpty(editResult.GlobalID))
        html.WritePropertyLocNoBoldNoBrNoBr("Rest_GlobalID", html.GetString("Rest_NotAvailable"));
      else
        html.WritePropertyLocNoBoldNoBrNoBr("Rest_GlobalID", editResult.GlobalID);
      html.Write(", ");
      html.WritePropertyLocNoBoldNoBrNoBr("Rest_Success", editResult.Succeeded.ToString());
      // Only failed edits get a second, italic line with the error code and description.
      if (editResult.Succeeded == false)
      {
        html.WriteBreakingLine();
        html.Write("<i>");
        html.WritePropertyLocNoBoldNoBrNoBr("Rest_Error", editResult.Code.ToString());
        html.Write(", ");
        html.WritePropertyLocNoBoldNoBrNoBr("Rest_Description", editResult.Description);
        html.Write("</i>");
      }
    }
  }
}
