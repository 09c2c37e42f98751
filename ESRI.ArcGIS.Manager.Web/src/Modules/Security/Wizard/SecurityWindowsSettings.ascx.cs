/*
 * Fills the role provider list on this wizard page with the custom role providers read from the
 * security site's configuration. The list is bound on every load while impersonating. An
 * access-denied error leaves it unbound without failing the page, and impersonation is always
 * undone.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Configuration;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using ESRI.ArcGIS.Manager;
using ESRI.ArcGIS.Manager.Framework;
using ESRI.ArcGIS.Manager.Security;
using ESRI.ArcGIS.Manager.Security.Controls;

public partial class Modules_Security_Wizard_SecurityWindowsSettings : System.Web.UI.UserControl
{
    #region Page Events
        protected void Page_Load(object sender, EventArgs e)
        {
            WindowsVistaImpersonation impersonation = new WindowsVistaImpersonation();
            try
            {
                impersonation.Impersonate();
                BindProviderLists();
            }
            catch (UnauthorizedAccessException ex)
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
            // The provider list is shared by the template and the data source. False is passed
            // here, where the membership list passes true.
            RoleProviderList.ItemTemplate = new ProviderSettingsItemTemplate(RoleProviderList.ServiceName, false, providers);
            RoleProviderList.DataSource = providers;
            RoleProviderList.DataBind();
        }

        private List<ProviderListItem> GetCustomProviders()
        {
            ISite site = AGSInstanceUtil.GetWebApplicationForSecurityDirectory();
            return WebConfigHelper.GetCustomRoleProviders(site);
        }
    #endregion
}
