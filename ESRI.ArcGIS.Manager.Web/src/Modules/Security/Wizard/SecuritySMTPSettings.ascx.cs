/*
 * Tests SMTP settings entered in the security wizard. On a full render it publishes the test
 * button's client ID to the SecurityWizard script object. The Test callback parses the posted
 * "smtpinfo" argument, runs the connection test while impersonating, and replies with a script
 * call that reports the result. Impersonation is undone in a finally block whether or not the test
 * throws.
 */
using System;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Security.Principal;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using ESRI.ArcGIS.Manager;
using ESRI.ArcGIS.Manager.Framework.Controls;
using ESRI.ArcGIS.Manager.Framework;
using Resources;

public partial class Modules_Security_Wizard_SecuritySMTPSettings : System.Web.UI.UserControl
{
    #region Callback Methods
        protected void Page_PreRender(object sender, EventArgs e)
        {
            // Runs only on a full page render, because callbacks and partial postbacks skip it, so
            // the ID assignment is sent only with complete pages.
            if (!Page.IsCallback && !ScriptManager.GetCurrent(Page).IsInAsyncPostBack)
            {
                string clientIdsScriptFormat = "SecurityWizard.btnTestClientID = '{0}';";
                string clientIdsScript = string.Format(clientIdsScriptFormat, btnTestCB.ClientID);
                ScriptManager.RegisterStartupScript(this, this.GetType(), "ClientIDs", clientIdsScript, true);
            }
        }

        protected void Test(object sender, EventArgs e)
        {
            CallbackButton cb = sender as CallbackButton;
            string smtpinfo = cb.CallbackArguments["smtpinfo"];

            WindowsVistaImpersonation impersonation = new WindowsVistaImpersonation();
            try
            {

                impersonation.Impersonate();
                SmtpInfo info = new SmtpInfo(smtpinfo);
                string message = info.TestConnection(); //Needs impersonation

                CallbackResultCollection callbackResults = new CallbackResultCollection();
                string scriptMessage = Utility.MakeStringJavascriptSafe(message);
                string response = string.Format("SecuritySMTPSettings_OnTestSuccess('{0}');", scriptMessage);
                // Success or failure depends only on whether the returned text contains the
                // localized Error string. For example, a message containing it calls
                // SecuritySMTPSettings_OnTestFail, and any other message calls OnTestSuccess, both
                // with the same escaped text.
                if (message.Contains(ManagerResources.Error))
                    response = string.Format("SecuritySMTPSettings_OnTestFail('{0}');", scriptMessage);

                cb.CallbackResults.Add(new CallbackResult(null, null, "javascript", response));
            }
            finally
            {
                impersonation.UndoImpersonation();
            }
        }
    #endregion
}
