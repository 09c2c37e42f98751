/*
 * Shows whether server security is on, and holds the enable-security dialog and the token
 * settings. On the first request, under impersonation, BindSecurity sets the status label and the
 * enable button, and LoadSettings hides the token panel when security is off. If a
 * NoSOMConnectionException or SOMVersionMismatchException is thrown, the whole section is hidden.
 * Page_PreRender publishes client IDs on every request.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using ESRI.ArcGIS.Manager;
using ESRI.ArcGIS.Manager.Framework;
using ESRI.ArcGIS.Manager.ServerManager;
using ESRI.ArcGIS.Manager.Security;
using System.Security.Principal;
using ESRI.ArcGIS.Manager.Resources;
using System.Drawing;

public partial class Modules_Security_UserControls_SecuritySettings : System.Web.UI.UserControl
{
    #region Event Handlers

    protected void Page_Load(object sender, EventArgs e)
    {
        // Runs only on the first GET; postbacks, callbacks and asynchronous postbacks skip the
        // binding.
        if (!this.Page.IsPostBack && !this.Page.IsCallback && !ScriptManager.GetCurrent(this.Page).IsInAsyncPostBack)
        {
            WindowsVistaImpersonation impersonate = new WindowsVistaImpersonation();
            try
            {
                impersonate.Impersonate();

                BindSecurity();
                LoadSettings();
            }
            catch (NoSOMConnectionException)
            {
                // Only these two exceptions hide the section; any other exception propagates after
                // impersonation is undone.
                SecuritySectionDiv.Style[HtmlTextWriterStyle.Display] = "none";
            }
            catch (SOMVersionMismatchException)
            {
                SecuritySectionDiv.Style[HtmlTextWriterStyle.Display] = "none";
            }
            finally
            {
                impersonate.UndoImpersonation();
            }
        }
    }

    #endregion Event Handlers

    public bool LoadSettings()
    {
        bool securityEnabled = ServerSecurityHelper.IsSecurityEnabled();
        
        // Nothing here shows the panel; when security is on, the panel's markup style is left as
        // it is.
        if (!securityEnabled)
            pnlTokens.Style["display"] = "none";

        return true;
    }

    protected void Page_PreRender(object sender, EventArgs e)
    {
        // Unlike the other handlers, this one registers on every request, including callbacks and
        // asynchronous postbacks.
        string js = string.Format(
@"pnlEnableSecurityClientID = '{0}';
                                       lblIsSecurityEnabledClientID = '{1}';                                                                              
                                       btnSaveSettingsClientID = '{2}';", EnableSecurityButton.ClientID, lblIsSecurityEnabled.ClientID, pnlTokens.ClientID);

        ScriptManager.RegisterStartupScript(this, this.GetType(), "ClientIDs", js, true);
    }

    private void BindSecurity()
    {
        // Security state is queried again here, separately from LoadSettings.
        bool isSecurityEnabled = ServerSecurityHelper.IsSecurityEnabled();
        if (isSecurityEnabled)
        {
            // When security is already on, the enable button is hidden and the status shows in
            // green; otherwise the button is shown and the status is red.
            btnEnableSecurity.Visible = false;
            lblIsSecurityEnabled.ForeColor = Color.Green;
            lblIsSecurityEnabled.Text = Resources.ManagerResources.ServiceSecurityEnabled;
        }
        else
        {
            btnEnableSecurity.Visible = true;
            lblIsSecurityEnabled.ForeColor = Color.Red;
            lblIsSecurityEnabled.Text = Resources.ManagerResources.ServiceSecurityDisabled;
        }
    }
}
