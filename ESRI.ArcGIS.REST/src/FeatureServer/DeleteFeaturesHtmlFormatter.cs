/*
 * Renders the HTML page for a delete-features request. When the handler reports that it can run,
 * the page performs the delete and writes its outcome. Otherwise it shows a POST form, refilled
 * with the raw parameter strings the handler captured. Title and header both look up the target
 * table's name through the handler. The results section depends on ExecuteDelete running first,
 * because that call fills the handler's error list and its per-ID results.
 */
using System.Web;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.FeatureServer
{
  #region DeleteFeaturesHtmlFormatter
  internal class DeleteFeaturesHtmlFormatter : FeatureLayerHtmlFormatter
  {
    /// <summary>
    /// Typed as the derived handler so the formatter can reach the delete-specific members, such as
    /// the raw input strings, DeleteType and deleteByIDResults.
    /// </summary>
    DeleteFeaturesRequestHandler handler;

    public DeleteFeaturesHtmlFormatter(DeleteFeaturesRequestHandler handler)
      : base(handler)
    {
      this.handler = handler;
    }

    protected override string Title
    {
      get
      {
        string name = handler.FeatureServiceInfo.GetDataObjectTable(handler.TableID).Name;
        return string.Format(GetString("Rest_DeleteFeaturesTitle"), name);
      }
    }

    protected override string Header
    {
      get
      {
        string name = handler.FeatureServiceInfo.GetDataObjectTable(handler.TableID).Name;
        return string.Format(GetString("Rest_DeleteFeaturesHeader"), name);
      }
    }

    protected override void WriteBody()
    {
      // CanExecute is false when errors were recorded or when no objectIds, geometry or where was
      // given, so a bare request gets the empty form.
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

      // Without an action attribute the form posts back to the current URL, and the handler
      // rejects GET requests for the delete itself.
      WriteLine("<form method='post'>");
      WriteLine("<table class='formTable'>");

      WriteTextInput("Rest_ObjectIds", "objectIds", handler.inObjectIdsStr, "50");
      WriteTextInput("Rest_Where", "where", handler.inWhereStr, "50");
      WriteTextArea("Rest_InputGeometry", "geometry", handler.inGeometryStr, "5", "40");
      WriteGeometryTypeCombo(handler.inGeometryTypeStr);
      WriteTextInput("Rest_InputSpatialReference", "inSR", handler.inSRStr, "75");
      WriteSpatialRelCombo(handler.inSpatialRelStr);
      WriteFormatComboBox(handler.Format);
      WriteLine(string.Format("<tr><td colspan='2' align='left'><input type='submit' value='{0}' /></td></tr>", GetString("Rest_DeleteFeatures")));

      WriteLine("</table>");
      WriteLine("</form>");
    }

    private void WriteResults()
    {
      handler.ExecuteDelete();

      // After a failure nothing more is written here; the messages stay in handler.Errors.
      if (handler.Errors.Count > 0)
        return;

      // The handler keeps no per-feature results for a query-filter delete, so only a success line
      // can be shown.
      if (handler.DeleteType == DeleteFeaturesRequestHandler.FeatureServerDeleteType.byQueryFilter)
      {
        WriteLine("<b><i>" + GetString("Rest_FeaturesSuccessfullyDeleted") + "</i></b><br/><br/>");
        return;
      }

      WriteLine(GetString("Rest_DeleteResultsLabel"));
      WriteBreakingLine();
      WriteBreakingLine();

      // No association attribute name is passed to the shared edit-results writer.
      string FLAssocAttrName = null;
      AddFeaturesHtmlFormatter.WriteEditResults(this, handler.deleteByIDResults, FLAssocAttrName);
    }
  }
  #endregion
}
