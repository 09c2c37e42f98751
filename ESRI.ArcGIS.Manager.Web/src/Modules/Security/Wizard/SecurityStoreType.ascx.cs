/*
 * Fills the membership provider list on this wizard page with the custom membership providers
 * configured on the security site. Binding happens on every load, while impersonating. If access
 * is denied, the list is left unbound and the page still renders.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.Security;

using ESRI.ArcGIS.Manager;
using ESRI.ArcGIS.Manager.Framework;
using ESRI.ArcGIS.Manager.Security;
using ESRI.ArcGIS.Manager.Security.Controls;

using Resources;

public partial class Modules_Security_Wizard_SecurityStoreType : System.Web.UI.UserControl
{
    #region Page Methods
    protected void Page_Load(object sender, EventArgs e)
    {
        WindowsVistaImpersonation impersonation = new WindowsVistaImpersonation();
        try
        {
            impersonation.Impersonate();
            BindProviderLists();
        }
        catch(UnauthorizedAccessException ex)
        {
            //pass
        }
        finally
        {
            impersonation.UndoImpersonation();
        }
    }

    private void BindProviderLists()
    {
        List<ProviderListItem> providers = GetCustomProviders();

        // The same provider list feeds both the item template and the data source. True is passed
        // here, where the role list binding passes false.
        MembershipProviderList.ItemTemplate = new ProviderSettingsItemTemplate(MembershipProviderList.ServiceName, true, providers);
        MembershipProviderList.DataSource = providers;
        MembershipProviderList.DataBind();
    }

    private List<ProviderListItem> GetCustomProviders()
    {
        ISite site = AGSInstanceUtil.GetWebApplicationForSecurityDirectory();
        return WebConfigHelper.GetCustomMembershipProviders(site);
    }
    #endregion
}
