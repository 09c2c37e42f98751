using System;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.FeatureServer
{
    /// <summary>
    /// ApplyEditsHtmlFormatter class is responsible for processing the 
    /// ApplyEdits request and producing an HTML representation of the response
    /// of the ApplyEdits on a feature layer.
    /// </summary>
    internal class ApplyEditsHtmlFormatter : FeatureLayerHtmlFormatter
    {
        private ApplyEditsRequestHandler handler;

        public ApplyEditsHtmlFormatter(ApplyEditsRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        /// <summary>
        /// Title of the web page.
        /// </summary>
        protected override string Title
        {
            get
            {
                // Looks up the table for TableID on every read. Header does the same.
                string tableName = handler.FeatureServiceInfo.GetDataObjectTable(handler.TableID).Name;
                return String.Format(GetString("Rest_ApplyEditsTitle"), tableName);
            }
        }

        /// <summary>
        /// Page header - this can be overriden by derrived classes and stands at the top
        ///                 of the page under the breadcrumbs
        ///  
        /// </summary>
        protected override string Header
        {
            get
            {
                string tableName = handler.FeatureServiceInfo.GetDataObjectTable(handler.TableID).Name;
                return String.Format(GetString("Rest_ApplyEditsHeader"), tableName);
            }
        }

        /// <summary>
        /// Writes the body - this shows the results if the request can be executed,
        /// otherwise a form to apply edits.
        /// </summary>
        protected override void WriteBody()
        {
            // CanExecute decides between applying the edits and showing the input form.
            if (handler.CanExecute())
            {
                WriteResults();
            }
            else
            {
                WriteForm();
            }
        }

        /// <summary>
        /// Write out an HTML form that allows the use to add, update, and/or delete features.
        /// </summary>
        private void WriteForm()
        {
            WriteLine("<i>");
            WriteLine(GetString("Rest_POSTOnly_Operation"));
            WriteLine("</i>");
            WriteBreakingLine();
            WriteBreakingLine();
            WriteBreakingLine();

            // With no action attribute the form posts back to the current URL.
            WriteLine("<form method='post'>");
            WriteLine("<table>");
            WriteLine("<tr><td>");

            WriteLine("<table style='border:1px solid #000000;' width='100%'>");

            // Fields are prefilled with the raw adds, updates and deletes strings the handler
            // received.
            WriteTextArea("Rest_Adds", "adds", handler.inAddsStr, "10", "50");
            WriteTextArea("Rest_Updates", "updates", handler.inUpdatesStr, "10", "50");
            WriteTextInput("Rest_Deletes", "deletes", handler.inDeletesStr, "65");

            // Output Format Specifier
            this.WriteFormatComboBox(handler.Format);


            //Submit stuff
            WriteLine(String.Format(
                "<tr><td colspan='2' align='left'><input type='submit' value='{0}' /></td></tr>",
                GetString("Rest_ApplyEdits")));


            WriteLine("</table>");
            WriteLine("</form>");
        }

        /// <summary>
        /// If the request is valid, execute it and write out the results.
        /// </summary>
        private void WriteResults()
        {
            // The edits are applied here, during body writing.
            handler.ExecuteRequest();

            // On errors, or with no edit result, nothing more is written by this method.
            if (handler.Errors.Count > 0 || handler.tableEditResult==null)
            {
                return;
            }

            // Squash the last part off the RawUrl
            string rawUrl = handler.RawUrl;
            // Drops the last path segment, so ".../FeatureServer/0/applyEdits" becomes
            // ".../FeatureServer/0". HTML-encoded because it goes into markup. RawUrl must contain
            // a '/'.
            rawUrl = System.Web.HttpUtility.HtmlEncode(rawUrl.Substring(0, rawUrl.LastIndexOf('/')));

            WriteLine(GetString("Rest_AddResultsLabel"));
            WriteBreakingLine();
            WriteBreakingLine();
            AddFeaturesHtmlFormatter.WriteEditResults(this, handler.tableEditResult.AddResults, rawUrl);

            WriteLine(GetString("Rest_UpdateResultsLabel"));
            WriteBreakingLine();
            WriteBreakingLine();
            AddFeaturesHtmlFormatter.WriteEditResults(this, handler.tableEditResult.UpdateResults, rawUrl);

            WriteLine(GetString("Rest_DeleteResultsLabel"));
            WriteBreakingLine();
            WriteBreakingLine();
            string deletesUrl = null;
            // Delete results get a null base URL, unlike adds and updates, which get the trimmed
            // layer URL.
            AddFeaturesHtmlFormatter.WriteEditResults(this, handler.tableEditResult.DeleteResults, deletesUrl);
        }
    }
}
