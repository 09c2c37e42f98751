using System;
using System.Collections.Specialized;
using System.IO;
using System.Web;
using System.Web.UI;

namespace ESRI.ArcGIS.Manager.Framework.Controls
{
    /// <summary>
    /// A control that the page calls back through ASP.NET client callbacks: the client runtime
    /// (CallbackRuntime.js, object CallbackButton) posts a control's arguments as a query string
    /// ("name=value&amp;..."), which arrive parsed in CallbackArguments; the control handles them in
    /// OnCallback and fills CallbackResults, which go back as JSON and are applied on the page.
    /// </summary>
    public abstract class CompositeControl : System.Web.UI.WebControls.CompositeControl, ICallbackEventHandler
    {
        private const string RuntimeResource = "ESRI.ArcGIS.Manager.Framework.Controls.CallbackRuntime.js";

        private static string runtimeScript;

        private NameValueCollection callbackArguments = new NameValueCollection();

        private readonly CallbackResultCollection callbackResults = new CallbackResultCollection();

        private Exception callbackError;

        /// <summary>
        /// The arguments of the current callback by name; a name the client did not send gives null.
        /// </summary>
        public NameValueCollection CallbackArguments
        {
            get { return callbackArguments; }
        }

        /// <summary>
        /// The changes the current callback sends back to the page.
        /// </summary>
        public CallbackResultCollection CallbackResults
        {
            get { return callbackResults; }
        }

        /// <summary>
        /// Handles a callback to this control.
        /// </summary>
        protected virtual void OnCallback()
        {
        }

        void ICallbackEventHandler.RaiseCallbackEvent(string eventArgument)
        {
            callbackArguments = HttpUtility.ParseQueryString(eventArgument ?? string.Empty);
            callbackResults.Clear();
            callbackError = null;
            // Mono sends a failed callback's message with the results glued on: the failure is
            // thrown again from GetCallbackResult, whose message goes alone.
            try
            {
                OnCallback();
            }
            catch (Exception e)
            {
                callbackError = e;
            }
        }

        string ICallbackEventHandler.GetCallbackResult()
        {
            if (callbackError != null)
                throw callbackError;
            return callbackResults.ToString();
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (Page == null || Page.IsCallback)
                return;
            // Makes the page carry ASP.NET's callback script (WebForm_DoCallback).
            Page.ClientScript.GetCallbackEventReference(this, "''", "null", "null");
            // Mono writes a page's script blocks into one script element, where a page script's
            // error would stop the runtime and the registrations: each gets its own element.
            string runtime = "<script type=\"text/javascript\">\n" + RuntimeScript + "\n</script>\n";
            string register = string.Format("<script type=\"text/javascript\">CallbackButton.Register('{0}', '{1}');</script>\n", ClientID, UniqueID);
            if (ScriptManager.GetCurrent(Page) != null)
            {
                ScriptManager.RegisterClientScriptBlock(this, typeof(CompositeControl), "CallbackRuntime", runtime, false);
                ScriptManager.RegisterStartupScript(this, typeof(CompositeControl), "Register:" + ClientID, register, false);
            }
            else
            {
                Page.ClientScript.RegisterClientScriptBlock(typeof(CompositeControl), "CallbackRuntime", runtime, false);
                Page.ClientScript.RegisterStartupScript(typeof(CompositeControl), "Register:" + ClientID, register, false);
            }
        }

        private static string RuntimeScript
        {
            get
            {
                if (runtimeScript == null)
                {
                    using (Stream stream = typeof(CompositeControl).Assembly.GetManifestResourceStream(RuntimeResource))
                    using (StreamReader reader = new StreamReader(stream))
                        runtimeScript = reader.ReadToEnd();
                }
                return runtimeScript;
            }
        }
    }
}
