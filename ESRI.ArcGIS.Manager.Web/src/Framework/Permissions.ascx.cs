/*
 * Backs a permissions dialog user control. On a full page request it decides whether the domain
 * selector is shown, and at pre-render it emits startup script that hands client script the client
 * IDs of its controls and wires the add, remove and view-switch buttons. All other work runs in
 * callback handlers: each reads arguments posted by client script (site name, site id, service
 * flag, domain flag, role list), stores them in the m_ fields the helpers read, resolves the
 * target through GetSite, and returns script or HTML fragments as CallbackResults.
 * DoModalEventHandler fills both role lists, UpdateView rebuilds only the available list, and
 * PermissionsSavedEventHandler writes allow and deny entries to PermissionStore and then refreshes
 * the lock icon. Store and config access runs inside WindowsVistaImpersonation blocks, using the
 * remote-machine form when the site's host differs from the local machine name.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.Configuration;

using ESRI.ArcGIS.Manager.Framework.Controls;
using ESRI.ArcGIS.Manager.Framework;
using ESRI.ArcGIS.Manager.Security;
using ESRI.ArcGIS.Manager.ServerManager;

public partial class Manager_Framework_Permissions : System.Web.UI.UserControl
{
    #region Event Handlers

    protected void Page_Load(object sender, EventArgs e)
    {
        // Callbacks and partial postbacks skip this, so the impersonated domain lookup runs only
        // on full page requests.
        if (!Page.IsCallback && !ScriptManager.GetCurrent(Page).IsInAsyncPostBack) {
            
            WindowsVistaImpersonation wi = new WindowsVistaImpersonation();
            try {
                wi.Impersonate();
                bool useWindowsRoles = SecurityHelper.UseWindowsRoles();
                // A domain name equal to the machine name is taken to mean the machine is not on a
                // domain.
                bool onDomain = SecurityHelper.GetDomainName(Environment.MachineName) != Environment.MachineName;
                // The domain bar appears only when Windows roles are in use and the machine is on
                // a domain; otherwise it stays hidden.
                domainBar.Visible = useWindowsRoles && onDomain;
            } 
            finally {
                // Undoing in finally restores the original identity even when the role or domain
                // lookup throws.
                wi.UndoImpersonation();
            }
        }
    }
    
    protected void Page_PreRender(object sender, EventArgs e)
    {
        // cannot do the following during page load because edit can be called from all folders and applications pages
        // it will not work properly because page load may not process the pages in order.
        // i.e. services may load before the folder
        if (!Page.IsCallback && !ScriptManager.GetCurrent(Page).IsInAsyncPostBack) {

            // Each {n} placeholder takes the argument in the same position of the Format call
            // below. Adding a client variable means adding a line here and an argument there, in
            // the same order.
            string initialJavaScript = "btnLaunchPermissionsModalPopupClientID = '{0}';\r\n" +
                                       "btnLaunchWarningModalPopupClientID = '{1}';\r\n" +
                                       "btnSavePermissionsClientID = '{2}';\r\n" +
                                       "loadPermissionsClientID = '{3}';\r\n" +
                                       "allowedRolesClientID = '{4}';\r\n" +
                                       "availableRolesClientID = '{5}';\r\n" +
                                       "securityDisabledWarningMessageClientID = '{6}';\r\n" +
                                       "chkEnableApplicationSecurityClientID = '{7}';\r\n" +
                                       "enableApplicationSecurityClientID = '{8}';\r\n" +
                                       "btnAddClientID = '{9}';\r\n" +
                                       "btnRemoveClientID = '{10}';\r\n" +
                                       "btnUpdateViewClientID = '{11}';\r\n" +
                                       "lblPErrorMessageClientID = '{12}';\r\n" +
                                       "refreshingLocalizedString = '{13}';";

            string script = string.Format(initialJavaScript, btnLaunchPermissionsModalPopup.ClientID, 
                                                             btnLaunchWarningModalPopup.ClientID, 
                                                             btnSavePermissions.ClientID,
                                                             loadPermissions.ClientID,
                                                             lstAllowedRoles.ClientID,
                                                             lstAvailableRoles.ClientID,
                                                             SecurityDisabledMessage.ClientID,
                                                             chkEnableApplicationSecurity.ClientID,
                                                             EnableSecurityPanel.ClientID,
                                                             btnAdd.ClientID,
                                                             btnRemove.ClientID,
                                                             btnUpdateView.ClientID,
                                                             lblPErrorMessage.ClientID,
                                                             Resources.ManagerResources.Refreshing);

            // Registered under a fixed key and this control's type, so ASP.NET emits the block
            // once per page.
            ScriptManager.RegisterStartupScript(this, GetType(), "ClientIDs", script, true);
            // Remove and Add call the same copySelected function with the two lists swapped.
            // Remove moves options from the allowed list to the available list, and Add moves them
            // back.
            btnRemove.Attributes["onclick"] = String.Format("copySelected({0},{1})", lstAllowedRoles.ClientID, lstAvailableRoles.ClientID);
            btnAdd.Attributes["onclick"] = String.Format("copySelected({0},{1})", lstAvailableRoles.ClientID, lstAllowedRoles.ClientID);
            chkEnableApplicationSecurity.Attributes["onClick"] = String.Format("javascript:enableApplicationSecurity();");
            // The radio buttons switch the client view between local roles (false) and domain
            // roles (true).
            rbLocal.Attributes["onClick"] = "javascript:switchview(false);";
            rbDomain.Attributes["onClick"] = "javascript:switchview(true);";
        }
    }

    /// <summary>
    /// When user clicks ok to save permissions, or efines the http handler for the button that controls the event
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void PermissionsSavedEventHandler(object sender, EventArgs e)
    {
        CallbackButton m = sender as CallbackButton;
        try {
            // get values from callback
            string assignedList = m.CallbackArguments["listBox2"];
            // The client sends the allowed list as comma-separated values, and empty entries are
            // dropped. For example, "a,,b" gives ["a","b"], and an empty string gives an empty
            // list.
            List<string> roleNames = new List<string>(assignedList.Split(new char[] { ',' }
                                        , StringSplitOptions.RemoveEmptyEntries));

            // Convert.ToBoolean accepts "true"/"false" in any case, and a missing argument (null)
            // becomes false.
            bool updateDescendants = Convert.ToBoolean(m.CallbackArguments["updateDescendants"]);
            // These values go into fields because GetSite, UpdateLockIcon and the icon helpers
            // read the fields, not parameters.
            m_siteName = m.CallbackArguments["sitename"];
            m_siteID = m.CallbackArguments["siteid"];
            m_isService = Convert.ToBoolean(m.CallbackArguments["isservice"]);
            m_enableApplicationSecurity = Convert.ToBoolean(m.CallbackArguments["enableappsecurity"]);

            ISite site = null;
            using (WindowsVistaImpersonation wi = new WindowsVistaImpersonation())
            {
                wi.Impersonate();
                // The site lookup runs under local impersonation, before anything is known about
                // which host the site is on.
                site = GetSite(IsService, SiteName, SiteID);
            }

            // With no site the callback ends without adding any result.
            if (site == null)
                return;

            // The case-insensitive host comparison picks the remote form of impersonation for
            // every later store access.
            bool servicesOnRemoteMachine = !(String.Compare(site.Host, Environment.MachineName, true) == 0);

            // if the user has chosen to disable security, remove all permission, deny, windows.conifg settings
            if (!m_isService && !m_enableApplicationSecurity)
            {
                // Disabling security on an application clears its settings and returns before any
                // role is processed. The lock icon then shows "unlocked", because
                // m_enableApplicationSecurity is false.
                using (WindowsVistaImpersonation wi = new WindowsVistaImpersonation(servicesOnRemoteMachine))
                {
                    wi.Impersonate();
                    WebConfigHelper.RemoveAllSecuritySettings(site);
                }

                using (WindowsVistaImpersonation wi = new WindowsVistaImpersonation())
                {
                    wi.Impersonate();
                    // An empty message passed to Permissions_Saved tells the client the save
                    // succeeded.
                    m.CallbackResults.Add(UpdateLockIcon(site));
                    m.CallbackResults.Add(UpdateMessage(""));
                }
                return;
            }

            // Roles needing confirmation are found before any setting is changed, so a cancelled
            // confirmation leaves the site untouched.
            if (!updateDescendants)
            {
                using (WindowsVistaImpersonation wi = new WindowsVistaImpersonation(servicesOnRemoteMachine))
                {
                    wi.Impersonate();
                    // The first loop checks roles that will be granted. The second loop checks
                    // principals that now hold permission and will be denied. Finding a mismatch
                    // in either one shows the warning and returns, so the save only goes ahead
                    // when a later request carries updateDescendants as true.
                    foreach (string roleName in roleNames)
                    {
                        // For applications, the localized Everyone and Authenticated entries are
                        // skipped, matching the skip in the allow loop below.
                        if (!m_isService && (roleName == Resources.ManagerResources.Everyone ||
                                             roleName == Resources.ManagerResources.Authenticated))
                        {
                            continue;
                        }

                        if (PermissionStore.CheckForDescendantsWithDifferentPermissions(roleName, site, "*"))
                        {
                            m.CallbackResults.Add(ShowWarning());
                            return;
                        }
                    }
                    foreach (string principal in PermissionStore.GetPrincipalsWithPermissionOnResource(site, "*"))
                    {
                        if (!roleNames.Contains(principal) &&
                            PermissionStore.CheckForDescendantsWithDifferentPermissions(principal, site, "*"))
                        {
                            m.CallbackResults.Add(ShowWarning());
                            return;
                        }
                    }
                }
            }

            // For applications, security settings are first copied from the security directory's
            // web application into the target. Then every user ("*") is denied as a baseline, so
            // that only the roles allowed below get access.
            if (!m_isService)
            {
                ISite srcSite = null;
                using (WindowsVistaImpersonation wi = new WindowsVistaImpersonation())
                {
                    wi.Impersonate();
                    srcSite = AGSInstanceUtil.GetWebApplicationForSecurityDirectory();
                    WebConfigHelper.CopySecuritySettings(srcSite, site);
                }

                using (WindowsVistaImpersonation wi = new WindowsVistaImpersonation(servicesOnRemoteMachine))
                {
                    wi.Impersonate();
                    //try to deny permission to all users at new target
                    PermissionStore.DenyPermission("*", site, "*");
                }
            }

            // loop thru the roles
            using (WindowsVistaImpersonation wi = new WindowsVistaImpersonation(servicesOnRemoteMachine))
            {
                wi.Impersonate();
                // Each role is granted "*" permission on the site. For services this includes the
                // special entries.
                foreach (string allowedName in roleNames)
                {
                    string roleName = allowedName;
                    // The same Everyone/Authenticated skip keeps application saves from granting
                    // the localized labels as if they were role names.
                    if (!m_isService && (allowedName == Resources.ManagerResources.Everyone ||
                                         allowedName == Resources.ManagerResources.Authenticated))
                    {
                        continue;
                    }

                    // Without updateDescendants the check above has already asked for confirmation.
                    PermissionStore.AllowPermission(roleName, site, "*");
                }

                // loop thru the remaining users on the site that do not appear on the assigned role list.
                string[] currentRoleNames = PermissionStore.GetPrincipalsWithPermissionOnResource(site, "*");
                // This list is read again after the allow calls, so it includes the roles just
                // granted; the check below skips them.
                foreach (string allowedName in currentRoleNames)
                {
                    string roleName = allowedName;
                    if (!m_isService)
                    {
                        // For applications, the wildcard principals are left as the baseline deny
                        // above set them.
                        if (allowedName == "*" || allowedName == "@")
                            continue;
                    }

                    // List<string>.Contains is an ordinal, case-sensitive match. A principal that
                    // differs only in case from an assigned role is therefore denied.
                    if (roleNames.Contains(roleName))
                        continue; // we already set this user above

                    // deny the user; without updateDescendants the check above has already asked
                    // for confirmation.
                    PermissionStore.DenyPermission(roleName, site, "*");
                }
            }

            using (WindowsVistaImpersonation wi = new WindowsVistaImpersonation())
            {
                wi.Impersonate();
                // The icon is refreshed under local impersonation after all store writes are
                // finished.
                m.CallbackResults.Add(UpdateLockIcon(site));
                m.CallbackResults.Add(UpdateMessage(""));
            }
        }
        catch (ConfigurationErrorsException configError)
        {
            // Configuration errors are reported to the client as the localized unauthorized
            // message instead of the raw text.
            m.CallbackResults.Add(UpdateMessage(Resources.ManagerResources.SecurityUnAuthorized));
        }
        catch (Exception f)
        {
            // Any other failure sends its exception message back through Permissions_Saved.
            m.CallbackResults.Add(UpdateMessage(f.Message));
        }
    }

    protected CallbackResult UpdateMessage(string message)
    {
        // The message is made JavaScript-safe before it goes into the single-quoted argument
        // below.
        string safeMessage = Utility.MakeStringJavascriptSafe(message);
        string script = string.Format("Permissions_Saved('{0}');", safeMessage);
        return CallbackResult.CreateJavaScript(script);
    }

    protected CallbackResult UpdateLockIcon(ISite site)
    {
        string script = "";

        // The branch depends on m_isService, so the calling handler must have set it from the
        // callback arguments first.
        if (m_isService)
        {
            script = UpdateServiceLockIcon(site);
        }
        else
        {
            script = UpdateApplicationLockIcon(site);
        }

        return CallbackResult.CreateJavaScript(script);
    }

    /// <summary>
    /// Folder rows use their own client function and also trigger refreshServices so the service
    /// rows are redrawn.
    /// </summary>
    private string UpdateFolderLockIcon(ISite site)
    {
        string lockState = "unlocked";
        // With server security off, the icon stays "unlocked" whatever permissions are stored.
        if (ServerSecurityHelper.IsSecurityEnabled())
            lockState = GetIcon(site);

        return String.Format("updateFolderLockIcon('{0}');refreshServices();", lockState);
    }

    private string UpdateServiceLockIcon(ISite site)
    {
        string name = site.Name;
        // Names without a dot are folders. For example, "Folder.Map" becomes "Folder_Map" and
        // targets the element ServiceRow_EditPermissions_Folder_Map, while "Folder" or an empty
        // name takes the folder path.
        if (string.IsNullOrEmpty(name) || !name.Contains("."))
            return UpdateFolderLockIcon(site);

        name = name.Replace('.', '_');
        string lock_state = "unlocked";
        if (ServerSecurityHelper.IsSecurityEnabled())
            lock_state = GetIcon(site);

        return String.Format("updateLockIcon('{0}', 'ServiceRow_EditPermissions_{1}');", lock_state, Utility.MakeStringJavascriptSafe(name));
    }

    private string UpdateApplicationLockIcon(ISite site)
    {
        string lock_state = "unlocked";
        // m_enableApplicationSecurity is set only by the save handler, so the icon reflects the
        // state that was just submitted.
        if (m_enableApplicationSecurity)
            lock_state = GetIcon(site);

        // Application rows are identified by SiteID, not by the site name.
        return String.Format("updateLockIcon('{0}', 'ServiceRow_EditPermissions_{1}');", lock_state, Utility.MakeStringJavascriptSafe(SiteID));
    }

    private string GetIcon(ISite site)
    {
        string[] principalNames = PermissionStore.GetPrincipalsWithPermissionOnResource(site, "*");
        // If any principal holds permission, the icon is "locked". If none does, it is "problem".
        return principalNames.Length > 0 ? "locked" : "problem";
    }

    protected CallbackResult ShowWarning()
    {
        return CallbackResult.CreateJavaScript("showWarningModalDialog();");
    }

    /// <summary>
    /// Defines the event handler for clicks on the Modal dialog
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void DoModalEventHandler(object sender, System.EventArgs e)
    {
        CallbackButton m = sender as CallbackButton;

        // DoModalEventHandler reads the domain flag but not the security-enable flag, which only
        // the save handler posts.
        m_siteName = m.CallbackArguments["sitename"];
        m_siteID = m.CallbackArguments["siteid"];
        m_isService = Convert.ToBoolean(m.CallbackArguments["isservice"]);
        m_domain = Convert.ToBoolean(m.CallbackArguments["domain"]);

        ISite site = null;
        using (WindowsVistaImpersonation wi = new WindowsVistaImpersonation())
        {
            wi.Impersonate();
            site = GetSite(IsService, SiteName, SiteID);
        }

        if (site == null)
            return;

        bool servicesOnRemoteMachine = !(String.Compare(site.Host, Environment.MachineName, true) == 0);
        
        // Reading the current permissions uses remote impersonation when the site's host is
        // another machine.
        using(WindowsVistaImpersonation wi = new WindowsVistaImpersonation(servicesOnRemoteMachine))
        {
            wi.Impersonate();
            // BindAllowedRoles also appends the available list, the dialog title and, for
            // applications, the security checkbox state.
            m.CallbackResults.CopyFrom(BindAllowedRoles(site));
        }
    }

    protected void UpdateView(object sender, EventArgs e)
    {
        CallbackButton m = sender as CallbackButton;

        m_siteName = m.CallbackArguments["sitename"];
        m_siteID = m.CallbackArguments["siteid"];
        m_isService = Convert.ToBoolean(m.CallbackArguments["isservice"]);
        m_domain = Convert.ToBoolean(m.CallbackArguments["domain"]);

        string assignedList = m.CallbackArguments["listBox2"];
        // The allowed list comes from the client's current selection, not from the store, so
        // changes that are not saved yet still shape the available list.
        string[] roleNames = assignedList.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

        WindowsVistaImpersonation wi = new WindowsVistaImpersonation();
        try
        {
            wi.Impersonate();
            // This HtmlSelect is never rendered. It only carries the posted names as items so
            // BindAvailableRoles can exclude them; data binding a string array gives each item the
            // same text and value.
            HtmlSelect allowedList = new HtmlSelect();
            allowedList.DataSource = roleNames;
            allowedList.DataBind();

            CallbackResultCollection results = new CallbackResultCollection();
            results.Add(BindAvailableRoles(allowedList));
            // Resets the wait cursor the client sets while the view refreshes.
            results.Add(CallbackResult.CreateJavaScript("document.body.style.cursor = '';"));
            m.CallbackResults.CopyFrom(results);
        }
        finally
        {
            wi.UndoImpersonation();
        }
    }

    #endregion // Event Handlers


    #region Helpers

    /// <summary>
    /// Creates the allowed list
    /// </summary>
    /// <returns></returns>
    protected CallbackResultCollection BindAllowedRoles(ISite site)
    {
        // A null site yields no collection at all.
        if (site == null)
            return null;

        HtmlSelect allowedRoles = new HtmlSelect();
        allowedRoles.Size = 20;
        allowedRoles.Attributes["style"] = "width: 280px;";
        allowedRoles.Multiple = true;
        // Giving the rendered select the existing list's ClientID lets client script keep finding
        // it by the same ID after the panel content is replaced.
        allowedRoles.ID = lstAllowedRoles.ClientID;

        // Get the permissions list for the folder or service
        string acct_name = "";
        string[] acct_names;
        try
        {
            // Call this method passing the directory path of the resource
            acct_names = PermissionStore.GetPrincipalsWithPermissionOnResource(site, "*");
            // Only the domain prefix is dropped from the display text. The value keeps the full
            // principal.
            if (acct_names != null)
            {
                // Removing the domain name from the display text
                foreach (string s in acct_names)
                {
                    // For example, "DOMAIN\Editors" has its backslash at index 6, so the text is
                    // "Editors". A name without a backslash gives IndexOf −1, and the whole string
                    // is kept.
                    acct_name = s.Substring(s.IndexOf("\\") + 1);

                    // Set the display text and value of the option for the items
                    ListItem item = new ListItem(acct_name, s);

                    if (m_isService)
                    {
                        // Services show the special principals "?", "*" and "@" with localized
                        // labels, while applications leave them out of the list.
                        if (item.Text == "?")
                            item.Text = Resources.ManagerResources.Anonymous;

                        else if (item.Text == "*")
                            item.Text = Resources.ManagerResources.Everyone;

                        else if (item.Text == "@")
                            item.Text = Resources.ManagerResources.Authenticated;

                    }
                    else
                    {
                        if (item.Text == "@" || item.Text == "*" || item.Text == "?")
                            continue; // the selected value is not a valid role
                    }

                    // Add the options to the control.
                    allowedRoles.Items.Add(item);
                }
            }
        }
        catch // still have to show the page even if the config file doesn't exist yet.
        {
        }


        // The control is rendered to a string so it can be sent as HTML that replaces the panel's
        // inner content.
        StringWriter sw = new StringWriter();
        HtmlTextWriter hw = new HtmlTextWriter(sw);
        allowedRoles.RenderControl(hw);
        string renderedAllowed = sw.ToString();
        sw.Close();

        CallbackResultCollection results = new CallbackResultCollection();
        // The results are applied in this order: allowed list, available list, dialog title, then
        // the security checkbox state for applications.
        results.Add(new CallbackResult(AllowedRolesPanel, "innercontent", renderedAllowed));
        results.Add(BindAvailableRoles(allowedRoles));
        results.Add(BindDialogTitle());

        if (!m_isService)
            results.Add(BindEnableSecurity());
       
        return results;
    }


    /// <summary>
    /// create the available list
    /// </summary>
    /// <param name="allowedRoles"></param>
    /// <returns></returns>
    protected CallbackResult BindAvailableRoles(HtmlSelect allowedRoles)
    {
    
        HtmlSelect availableRoles = new HtmlSelect();
        availableRoles.Size = 20;
        availableRoles.Attributes["style"] = "width: 280px;";
        availableRoles.Multiple = true;
        // The rendered list reuses the page control's ClientID so that the copySelected wiring
        // from pre-render still finds it.
        availableRoles.ID = lstAvailableRoles.ClientID;

        string machineName = Environment.MachineName;
        string domainName = SecurityHelper.GetDomainName(machineName);
        // Domain-qualified values are used only when Windows roles are enabled and the client
        // asked for the domain view.
        bool useDomain = SecurityHelper.UseWindowsRoles() && m_domain;

        string[] roleNames = null;
        try
        {
            roleNames = GetAllRoles();
        }
        catch (System.Data.SqlClient.SqlException e)
        {
            // A SQL connection failure returns an error message instead of the list, so the
            // available panel is not replaced.
            return UpdateMessage(Resources.ManagerResources.SqlConnectError);
        }

    
        // Removing the domain name from the display text
        string role_name = "";
        // GetAllRoles returns null when the role provider cannot be initialised; the list is then
        // shown empty.
        if (roleNames == null)
            roleNames = new string[0];
        foreach (string s in roleNames)
        {
            role_name = s.Substring(s.IndexOf("\\") + 1);
            // ListItem equality compares both text and value. An allowed role is hidden here only
            // when its item has the same display text and the same value form, with or without the
            // domain prefix.
            ListItem item = new ListItem(role_name, (useDomain ? s : role_name));

            if (m_isService)
            {
                if (item.Text == "?")
                    item.Text = Resources.ManagerResources.Anonymous;

                else if (item.Text == "*")
                    item.Text = Resources.ManagerResources.Everyone;

                else if (item.Text == "@")
                    item.Text = Resources.ManagerResources.Authenticated;
            }
            else
            {
                // For applications, the special principals are dropped, just as they are in the
                // allowed list.
                if (item.Text == "@" || item.Text == "*" || item.Text == "?")
                    continue; // the selected value is not a valid role
            }

            // if the user is already in the allowed list, dont show him in the available list
            if (allowedRoles.Items.Contains(item))
                continue;

            // Set the display text and value of the option for the items
            availableRoles.Items.Add(item);
        }

        StringWriter sw = new StringWriter();
        HtmlTextWriter hw = new HtmlTextWriter(sw);
        availableRoles.RenderControl(hw);
        string renderedAvailable = sw.ToString();
        sw.Close();

        // The rendered list replaces the inner content of AvailableRolesPanel on the client.
        return new CallbackResult(AvailableRolesPanel, "innercontent", renderedAvailable);
    }


    private CallbackResult BindDialogTitle()
    {
        Label lblSiteName = new Label();
        lblSiteName.Font.Bold = true;
        // The site name is HTML-encoded before it is rendered into the label.
        lblSiteName.Text = Resources.ManagerResources.Permissions + ": " + HttpUtility.HtmlEncode(SiteName);
    
        StringWriter sw = new StringWriter();
        HtmlTextWriter hw = new HtmlTextWriter(sw);
        lblSiteName.RenderControl(hw);
        string renderedHeader = sw.ToString();
        sw.Close();

        return new CallbackResult(DialogTitlePanel, "innercontent", renderedHeader);
    }

    private CallbackResult BindEnableSecurity()
    {
        // Sends 1 or 0 for the site cached by GetSite. The Site property is null until GetSite has
        // run in this request.
        return CallbackResult.CreateJavaScript(
            String.Format("SetSecurityEnabled('{0}');", ((SecurityHelper.IsSecurityEnabled(Site) == true)? 1 : 0)));
    }


    /// <summary>
    /// Returns false and shows the provider error in the dialog when the role helper cannot be
    /// built from the security directory paths.
    /// </summary>
    protected bool InitProvider()
    {
        bool success = true;

        try
        {
            string sPhyPath = AGSInstanceUtil.GetSecurityPhysicalPath();
            string sVirPath = AGSInstanceUtil.GetSecurityVirtualPath();

            // The helper is kept in a field, so later GetAllRoles calls in the same instance reuse
            // it.
            m_roleProvider = new RoleHelper(sPhyPath, sVirPath);
        }
        catch (Exception e)
        { //No roles provider defined.
            success = false;
            SetResultMessage(Resources.ManagerResources.ProviderInitFailedMsg + " " + e.Message);
        }
        return success;
    }

    
    private string[] GetAllRoles()
    {
        // Windows roles come from the groups of the local machine, or of its domain when the
        // domain view is on. Otherwise they come from the configured role provider.
        if (SecurityHelper.UseWindowsRoles())
        {
            string machineName = Environment.MachineName;
            if (m_domain)
                machineName = SecurityHelper.GetDomainName(Environment.MachineName);
            return SecurityHelper.GetGroups(machineName);
        }
        else
        {
            if (m_roleProvider == null)
            {
                bool success = InitProvider();
                // A null result tells BindAvailableRoles to show an empty list.
                if (!success)
                    return null;
            }
            return m_roleProvider.GetAllRoles();
        }
    }
    
    /// <summary>
    /// sets the message for the dialog
    /// </summary>
    /// <param name="resultMsg"></param>
    private void SetResultMessage(string resultMsg)
    {
        // The message row is hidden when the text is null or empty, and shown otherwise.
        MessageRow.Visible = !string.IsNullOrEmpty(resultMsg);
        lblPErrorMessage.Text = resultMsg;
    }


    /// <summary>
    /// The first site found is cached in m_site, and later calls return it whatever arguments they
    /// pass.
    /// </summary>
    private ISite GetSite(bool isService, string siteName, string siteID)
    {
        if (m_site != null)
            return m_site;

        if (isService) {
            // Services get a writable clone of the services directory site, named from the
            // arguments. Example: id "" gives name ""; id "Map" with name "Map" gives "Map"; name
            // "Folder" with id "Map" gives "Folder.Map".
            m_site = AGSInstanceUtil.GetClonedWritableSiteObjectForServicesDirectory();
            if (string.IsNullOrEmpty(siteID))
                m_site.Name = "";
            else if (siteID == siteName)
                m_site.Name = siteID; // site id provides the full service name
            else
                m_site.Name = siteName + '.' + siteID;
        }
        else {// use the real site here.  
            // Applications use the existing site found by id.
            m_site = SiteConfiguration.FindExistingSiteByID(siteID); // siteID provides the full service name
        }

        return m_site;
    }

    #endregion // Helpers

    private string SiteName { get { return m_siteName; } }
    private string SiteID { get { return m_siteID; } }
    private bool IsService { get { return m_isService; } }
    private ISite Site { get { return m_site; } }

    /// <summary>
    /// Created on demand by InitProvider the first time GetAllRoles needs a non-Windows role list.
    /// </summary>
    private System.Web.Security.RoleProvider m_roleProvider = null;
    /// <summary>
    /// Cache filled by GetSite; read through the Site property by BindEnableSecurity.
    /// </summary>
    private ISite m_site = null;
    private string m_siteName = "";
    private string m_siteID = "";
    private bool m_isService = false;
    /// <summary>
    /// Set only from the save callback. It controls whether a lock state is computed for
    /// applications.
    /// </summary>
    private bool m_enableApplicationSecurity = false;
    /// <summary>
    /// Set from callback arguments; selects the domain view in BindAvailableRoles and GetAllRoles.
    /// </summary>
    private bool m_domain = false;
}
