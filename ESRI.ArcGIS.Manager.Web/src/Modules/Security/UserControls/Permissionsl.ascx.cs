/*
 * Hosts the dialog that turns on security: on full page loads it publishes the launch button's
 * client ID to page script, and its callback handler enables security under impersonation and
 * answers with a script that closes the dialog.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using ESRI.ArcGIS.Manager.Resources;
using ESRI.ArcGIS.Manager.Framework;
using ESRI.ArcGIS.Manager.Framework.Controls;
using ESRI.ArcGIS.Manager.Security;

public partial class Modules_Security_UserControls_Permissionsl : System.Web.UI.UserControl
{
    protected void Page_PreRender(object sender, EventArgs e)
    {
        // Skipped on callbacks and asynchronous postbacks, so the startup script is registered
        // once per full page render.
        if (!Page.IsCallback && !ScriptManager.GetCurrent(this.Page).IsInAsyncPostBack)
        {
            // The client script reads this global variable to find the button that opens the modal
            // popup.
            string applicationScript = string.Format(@"btnLaunchEnableSecurityModalPopupClientID = '{0}';", btnLaunchEnableSecurityModalPopup.ClientID);

            ScriptManager.RegisterStartupScript(this, this.GetType(), "ClientIDs", applicationScript, true);
        }
    }

    /// <summary>
    /// Enabling security runs under impersonation. A failure is passed on to the caller, and the client is
    /// told security was enabled and the dialog is hidden only when it succeeds.
    /// </summary>
    protected void EnableSecurity(object sender, EventArgs e)
    {
        CallbackButton btn = (sender as CallbackButton);
        WindowsVistaImpersonation impersonate = new WindowsVistaImpersonation();
        try
        {
            impersonate.Impersonate();

            SecurityHelper.EnableSecurity(true);
        }
        catch {
            throw;
        } 
        finally
        {
            impersonate.UndoImpersonation();
        }
        // Reached only after impersonation is undone and EnableSecurity has returned; the
        // localized enabled message goes to the client function as its argument.
        string hideEnableSecurityModalDialogScript = string.Format("hideEnableSecurityModalDialog('{0}');", Resources.ManagerResources.ServiceSecurityEnabled);
        CallbackResultCollection results = new CallbackResultCollection();
        results.Add(new CallbackResult(null, null, "javascript", hideEnableSecurityModalDialogScript));
        // CopyFrom places the single script result in the button's callback results, which the
        // client runs when the callback returns.
        btn.CallbackResults.CopyFrom(results);

    }
}
