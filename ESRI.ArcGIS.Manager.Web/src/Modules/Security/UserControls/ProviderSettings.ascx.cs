/*
 * Lets the user choose the membership and role providers that secure the server, and pushes the
 * security directory's settings out to other web applications. Page_Load restores the open or
 * closed state of the two custom panels from hidden fields that client script writes, and
 * Page_PreRender wires the role checkbox and publishes client IDs. SaveSettings copies the
 * settings from the security web application to the services and token applications, then to each
 * site that has security enabled.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using ESRI.ArcGIS.Manager.Framework;
using ESRI.ArcGIS.Manager.Security;

public partial class Modules_Security_UserControls_ProviderSettings1 : System.Web.UI.UserControl
{
    protected void Page_Load(object sender, EventArgs e)
    {
        // The hidden field holds the literal text "true" when the client left the panel open; any
        // other value leaves the display style as the markup set it.
        bool showCustomProvider = pnlCustomProviderState.Value.ToString() == "true";

        if (showCustomProvider)
            pnlCustomProvider.Style["display"] = "block";

        showCustomProvider = pnlCustomRolesState.Value.ToString() == "true";

        if (showCustomProvider)
            pnlCustomRoles.Style["display"] = "block";
    }

    protected void Page_PreRender(object sender, EventArgs e)
    {
        // The click handler and the client IDs are set on every full load. Asynchronous postbacks
        // depend on the rendered attribute and script still being in place.
        if (!ScriptManager.GetCurrent(this.Page).IsInAsyncPostBack)
        {
            // Clicking the checkbox first toggles the custom roles panel and its state field, then
            // lets the client refresh the role provider controls.
            btnCustomRoles.Attributes["onClick"] = string.Format("javascript:togglePanel('{0}', '{1}');javascript:updateRoleProviderControls();", pnlCustomRoles.ClientID, pnlCustomRolesState.ClientID);

            string applicationScript = string.Format(@"btncustomRoleChkClientID = '{0}';
                                       txtSelectedMemberProviderClientID = '{1}';
                                       txtSelectedRoleProviderClientID = '{2}';", btnCustomRoles.ClientID, selectedMemberProvider.ClientID, selectedRoleProvider.ClientID);

            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "ClientIDs", applicationScript, true);
        }
    }

    public bool SaveSettings()
    {
        // Services first, then tokens, then the sites; the result is true in every case, so
        // failures surface only as exceptions.
        Save(AGSInstanceUtil.GetWebApplicationForServicesDirectory(), true);
        Save(AGSInstanceUtil.GetWebApplicationForTokensDirectory(), true);
        SaveApps();
        return true;
    }
    private bool SaveApps()
    {
        // go thru all the sites
        ISite[] sites = SiteConfiguration.GetSites();

        for (int i = 0; i < sites.Length; i++)
        {
            // The cast needs each entry returned by GetSites to be a Site.
            Site site = (Site)sites[i];

            // Make sure this site has security enabled... otherwise, it doesn't matter.
            if (SecurityHelper.IsSecurityEnabled(site))
            {
                Save(site, false);
            }
        }

        return true;
    }
    private bool Save(ISite site, bool isServices)
    {
        // The source application is looked up on every call, and WebConfigHelper copies its
        // security settings into the target site.
        ISite securitySite = AGSInstanceUtil.GetWebApplicationForSecurityDirectory();

        WebConfigHelper.CopySecuritySettings(securitySite, site);
        return true;
    }
}
