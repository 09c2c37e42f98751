/*
 * Renders the HTML status page of one geoprocessing job from the handler given to the constructor.
 * WriteHead adds a script so that pressing Enter in the form still runs its onsubmit, which sets
 * the form action to the job URL prefix plus the typed job ID. WriteBody writes that form, a
 * Google Earth link, the job ID and the status. It then writes either a re-check link, or the
 * results and inputs, and finally the messages when they were requested. Results and inputs pair
 * each parameter definition with its value by index.
 */
using System;
using System.Text;
using System.Web;

using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.GPServer
{
    /// <summary>
    /// Writes the HTML page for a geoprocessing job: a form to check a job ID, the status, the
    /// results, the inputs and the messages.
    /// </summary>
    class GPJobHtmlFormatter : HtmlFormatter
    {
        /// <summary>
        /// Kept with its concrete type, so job ID, status, parameters, results and messages can be
        /// read without casting the base handler.
        /// </summary>
        private GPJobRequestHandler handler;

        public GPJobHtmlFormatter(GPJobRequestHandler handler)
                : base(handler)
        {
            this.handler = handler;
        }

        protected override void WriteHead()
        {
            base.WriteHead();

            WriteLine("<script type=\"text/javascript\">");
            WriteLine("<!--");
	        WriteLine("function submitOnEnter(e, formId) {");
	        WriteLine("var keycode;");
            // window.event covers browsers that expose the event globally, and e.which covers the
            // rest. With neither, returning true lets the keypress go ahead.
            WriteLine("if (window.event) keycode = window.event.keyCode;");
	        WriteLine("else if (e) keycode = e.which;");
	        WriteLine("else return true;");
	        // Pressing Enter (key code 13) runs onsubmit first so the form action gets set before
	        // the submit.
	        WriteLine("if (keycode == 13) {");
            WriteLine("document.forms[formId].onsubmit();");
	        WriteLine("document.forms[formId].submit();");
	        WriteLine("return false;");
	        WriteLine("}");
	        WriteLine("else");
	        WriteLine("return true;");
	        WriteLine("}");
	        WriteLine("//-->");
            WriteLine("</script>");	
        }
        protected override string Header
        {
            // Combines the localized label with the task name, separated by a colon and a space.
            get { return string.Format("{0}: {1}", GetString("Rest_JobDetails"), handler.TaskName); }

        }

        /// <summary>
        /// The check form's prefix is RawUrl cut just before the first occurrence of JobID, so
        /// RawUrl must contain JobID. For example, ".../jobs/j42?f=html" with ID "j42" gives
        /// ".../jobs/".
        /// </summary>
        protected override void WriteBody()
        {
            //get  Job URL
            string jobUrl = handler.RawUrl.Substring(0, handler.RawUrl.IndexOf(handler.JobID));
            

            //------check job details form
            WriteLine("<form name=\"checkDetails\" onsubmit='document.forms[\"checkDetails\"].action = \"" + ScriptStringEncode(jobUrl) + "\" + document.getElementById(\"jobId\").value;'>");
            WriteLine("<table style=\"border:1px solid #000;\">");
            WriteLine("<tr>");
            WriteLine(string.Format("<td><b>{0} </b></td>", GetString("Rest_CheckJobDetailsLabel")));
            WriteLine("<td>");
            // The current ID is HTML-encoded because it lands inside a double-quoted attribute
            // value.
            WriteLine(string.Format("<input type=\"text\" id=\"jobId\" name=\"jobId\" size=\"50\" value=\"{0}\" />", HttpUtility.HtmlEncode(handler.JobID)));
            WriteLine("</td>");
            WriteLine("</tr>");
            WriteLine("<tr>");
            WriteLine(string.Format("<td>{0}</td>", GetString("Rest_ReturnMessagesLabel")));
            WriteLine("<td>");
            // Exactly one radio is checked, the one matching ReturnMessages, so submitting again
            // keeps the current choice.
            WriteLine(string.Format("<input type=\"radio\" name=\"returnMessages\" value=\"true\" {0}/> {1} &nbsp;", (handler.ReturnMessages ? "checked='true'" : ""), GetString("Rest_Yes")));
            WriteLine(string.Format("<input type=\"radio\" name=\"returnMessages\" value=\"false\" {0}/> {1}", (handler.ReturnMessages ? "" : "checked='true'"), GetString("Rest_No")));

            WriteLine("</td>");
            WriteLine("</tr>");
            WriteLine("<tr><td colspan=\"2\">");
            WriteLine(string.Format("<input type=\"submit\" value=\"{0}\" />", GetString("Rest_Check")));
            WriteLine("</td></tr>");
            WriteLine("</table>");
            WriteLine("</form>");

            WriteBreakingLine();
            //------check job details form end


            jobUrl = string.Format("{0}/{1}/kml/{2}", handler.ServicesPath, handler.RawRestUriEncoded, "job.kmz");
            // The job KMZ link is built from ServicesPath and the encoded REST URI rather than
            // from the prefix above, which is overwritten here.
            WriteLine(string.Format("<b>{0} </b>",GetString("Rest_ViewInLabel")));
            WriteLine(string.Format("&nbsp;&nbsp;<a href=\"{0}\">{1}</a>", jobUrl,GetString("Rest_GoogleEarth")));
            WriteBreakingLine("<br/>");

            WritePropertyLoc("Rest_JobID", handler.JobID);            
            // Enum.GetName yields the member name, for example "esriJobSucceeded", and null for a
            // value the enum does not define.
            WritePropertyLoc("Rest_JobStatus", (Enum.GetName(typeof(esriJobStatus), handler.JobStatus)));

            // Results and inputs are only shown once the job is neither submitted nor executing.
            // Until then, a link to check again is shown.
            if (handler.JobStatus == esriJobStatus.esriJobSubmitted || handler.JobStatus == esriJobStatus.esriJobExecuting)
            {
                //if job is still executing or submitted, display the check result link                
                WriteBreakingLine(string.Format("<a href=\"{0}\">{1}</a><br/> ", HttpUtility.HtmlEncode(handler.RawUrl), GetString("Rest_CheckJobDetailsAgain")));
            }
            else if (handler.Result != null)
            {
                //display the job result                
                WriteJobResult();

                //also, write the job inputs
                WriteJobInputs();
            }

            // The messages label is written whenever messages were requested, even if there are
            // none. The list itself only appears when at least one message exists.
            if (handler.ReturnMessages)
            {                
                WritePropertyLoc("Rest_JobMessages", "");
                if (handler.JobMessages != null && handler.JobMessages.Length > 0) 
                {
                    WriteLine("<ul>");
                    foreach (JobMessage jm in handler.JobMessages)
                    {
                        WriteJobMessage(jm);
                    }
                    WriteLine("</ul>");
                    
                }               
            }                        
        }
                

        private void WriteJobResult()
        {
            WritePropertyLoc("Rest_Results", "");
            
            WriteLine("<ul>");
            for (int i = 0; i < handler.OutputParameters.Count; i++)
            {
                // Output definitions and result values are matched by index, so Result.Values must
                // have at least as many entries as OutputParameters.
                WriteGPValueResultProperty(handler.OutputParameters[i].Name, handler.Result.Values[i], handler.ResultMapServerName);
                WriteBreakingLine();
            }
            WriteLine("</ul>");
            
        }

        private void WriteJobInputs()
        {
            // i is the number of input parameter definitions and serves as the loop bound below.
            int i = handler.InputParameters.Count;
            // The whole inputs section, label included, is skipped when there are no input
            // definitions or JobInputs is null.
            if (i > 0 && handler.JobInputs != null)
            {
                WritePropertyLoc("Rest_Inputs", "");
                
                WriteLine("<ul>");
                // The loop is bounded by both counts, so a shorter JobInputs array simply
                // truncates the list.
                for (int j = 0; j < i && j < handler.JobInputs.Length; j++)
                {
                    WriteGPValueInputProperty(handler.InputParameters[j].Name, handler.JobInputs[j], handler.ResultMapServerName);
                    WriteBreakingLine();
                }
                WriteLine("</ul>");
                
            }
        }
        protected override void WriteBreadcrumbs()
        {
            // Breadcrumbs come from the shared writer's job variant, which is given the whole
            // handler.
            BreadcrumbWriter.WriteGPJobBreadcrumbs(handler);
        }

        private static string ScriptStringEncode(string value)
        {
            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || "/:.-_?=%~+,;@!*()$#".IndexOf(c) >= 0)
                    sb.Append(c);
                else
                    sb.Append("\\u").Append(((int)c).ToString("x4"));
            }
            // The builder's initial capacity is the input length, so output with escapes simply
            // grows past it.
            return sb.ToString();
        }
    }
}
