/*
 * Lists roles ten per page, taken either from the configured role provider or, when Windows roles
 * are in use, from the groups of the local machine or its domain. A full page load binds the first
 * page to the dtlRoles repeater. Search, page change and delete arrive as callbacks that build the
 * page in a fresh repeater, render it to HTML and send it back as the content of RolesPanel.
 * GetPagedListOfRoles does the filtering and paging for both paths, and every provider or group
 * lookup runs between Impersonate and UndoImpersonation.
 */
using System;
using System.IO;
using System.Security;
using System.Security.Principal;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Collections.Generic;
using ESRI.ArcGIS.Manager.Security;
using ESRI.ArcGIS.Manager.Framework;
using ESRI.ArcGIS.Manager.Security.Controls;
using ESRI.ArcGIS.Manager.Framework.Controls;
using ESRI.ArcGIS.Manager.Resources;

public partial class Security_UserControls_RolesCollapsibleListView : System.Web.UI.UserControl
{
    #region Private Members

    /// <summary>
    /// Every page except the last holds this many roles; both the page count and the slice bounds
    /// use it.
    /// </summary>
    private const int PageSize = 10;
    private MembershipProvider m_userProvider = null;
    private string[] m_roles = null; 
    private RoleProvider m_roleProvider = null;
    /// <summary>
    /// Both paths are read once when the control is built and handed to the lazily created
    /// providers.
    /// </summary>
    private readonly string m_securityPhysicalPath = AGSInstanceUtil.GetSecurityPhysicalPath();
    private readonly string m_securityVirtualPath = AGSInstanceUtil.GetSecurityVirtualPath();
    /// <summary>
    /// Chooses domain groups over local ones when Windows roles are in use; it stays false on a
    /// full load and is set from the "arg2" callback argument by search and paging.
    /// </summary>
    private bool m_domain = false;
    #endregion Private Members

    #region Event Handlers

    protected void Page_Load(object sender, EventArgs e)
    {
        if (!Page.IsCallback  && !ScriptManager.GetCurrent(this.Page).IsInAsyncPostBack)
        {
            WindowsVistaImpersonation impersonate = new WindowsVistaImpersonation();
            try
            {
                impersonate.Impersonate();
                bool roleProviderAllowsWindowsRoles = SecurityHelper.UseWindowsRoles();

                // The machine is taken to belong to a domain when the domain lookup returns a name
                // other than the machine's own.
                bool computerPartOfDomain = SecurityHelper.GetDomainName(Environment.MachineName) != Environment.MachineName;

                // The local/domain switch is offered only when both conditions hold.
                domainBar.Visible = roleProviderAllowsWindowsRoles && computerPartOfDomain;

                BindRoles();
            }
            finally
            {
                // Undone in finally so that a failing bind does not leave the request
                // impersonating.
                impersonate.UndoImpersonation();
            }
        }
    }

    protected override void OnPreRender(EventArgs e)
    {
        if (!Page.IsCallback && !ScriptManager.GetCurrent(this.Page).IsInAsyncPostBack)
        {
            string applicationScript = string.Format(
                                       @"btnDeleteClientID = '{0}';
                                       btnSearchClientID = '{1}';
                                       btnSwitchPageNumberClientID = '{2}';
                                       divProviderErrorClientID = '{3}';
                                       lblProviderErrorMsgClientID = '{4}';", cbtnDelete.ClientID, cbtnSearch.ClientID,btnSwitchPageNumber.ClientID, divProviderError.ClientID,lblProviderErrorMsg.ClientID);

            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "ClientIDs", applicationScript, true);

            // The client switchview function gets true for domain groups and false for local ones;
            // search and paging send that choice back as "arg2".
            rbLocal.Attributes["onClick"] = "javascript:switchview(false);";
            rbDomain.Attributes["onClick"] = "javascript:switchview(true);";
        }
    }

    protected void btnDelete_Click(object sender, EventArgs e)
    {
        CallbackButton btn = (sender as CallbackButton);

        string downloadscript = "";
        // The client sends the role name URL-encoded; it is decoded before deletion.
        string roleName = btn.CallbackArguments["arg1"];
        WindowsVistaImpersonation impersonate = new WindowsVistaImpersonation();
        try
        {
            impersonate.Impersonate();

            DeleteRole(System.Web.HttpUtility.UrlDecode(roleName));
            downloadscript = string.Format("setResultMessage('{0}', '{1}');", lblErrMsg.ClientID, "");
        }
        catch (Exception ex)
        {
            // A failed delete does not stop the refresh; its message is made safe for a quoted
            // script string and shown in place of the empty text.
            downloadscript = string.Format("setResultMessage('{0}', '{1}');", lblErrMsg.ClientID, Utility.MakeStringJavascriptSafe(ex.Message));
        }
        finally
        {
            impersonate.UndoImpersonation();
        }

        // The list is reloaded in a second impersonation whether or not the delete worked, always
        // from page 0 with no filter; this handler does not read "arg2", so m_domain is false
        // here.
        impersonate = new WindowsVistaImpersonation();
        try
        {
            impersonate.Impersonate();

            btn.CallbackResults.CopyFrom(RefreshRoles("*",0));
            // Added after the refreshed table so the message script runs once the new content is
            // in place.
            btn.CallbackResults.Add(new CallbackResult(null, null, "javascript", downloadscript));
        }
        finally
        {
            impersonate.UndoImpersonation();
        }
    }

    protected void btnSearch_Click(object sender, EventArgs e)
    {
        CallbackButton btn = (sender as CallbackButton);

        string name = btn.CallbackArguments["arg1"];
        // Convert.ToBoolean gives false for a missing argument and throws on text other than true
        // or false.
        m_domain = Convert.ToBoolean(btn.CallbackArguments["arg2"]);
        

        // An empty search means every role.
        if (string.IsNullOrEmpty(name))
            name = "*";

        WindowsVistaImpersonation impersonate = new WindowsVistaImpersonation();
        try
        {
            impersonate.Impersonate();

            btn.CallbackResults.CopyFrom(RefreshRoles(name,0));
        }
        finally
        {
            impersonate.UndoImpersonation();
        }
    }

     protected void SwitchPageNumber(object sender, EventArgs e)
    {
        CallbackButton btn = (sender as CallbackButton);

        // Page numbers are zero-based; a missing argument converts to 0, while non-numeric text
        // throws a FormatException that nothing here catches.
        int pagenum = Convert.ToInt32(btn.CallbackArguments["pagenumber"]);
        string searchstring = btn.CallbackArguments["searchstring"];
        m_domain = Convert.ToBoolean(btn.CallbackArguments["arg2"]);
        

        if (string.IsNullOrEmpty(searchstring))
            searchstring = "*";

        WindowsVistaImpersonation impersonate = new WindowsVistaImpersonation();
        try
        {
            impersonate.Impersonate();

            btn.CallbackResults.CopyFrom(RefreshRoles(searchstring, pagenum));
        }
        finally
        {
            impersonate.UndoImpersonation();
        }
    }

    private CallbackResultCollection RefreshRoles(string name,int pageNumber)
    {
        CallbackResultCollection cbResult = new CallbackResultCollection();
        int TotalRecords = 0;
        // The name is lowercased to match how GetPagedListOfRoles compares; TotalRecords must
        // start at 0 because the method adds to it.
        List<string> roles = GetPagedListOfRoles(PageSize, pageNumber, name.ToLower(), ref TotalRecords);
        // On a lookup error the callback returns no results, so the panel keeps its old content.
        if (roles == null)
            return cbResult;
            
        bool hasRoles = TotalRecords == 0 ? false : true;
        int upperbound = (int)TotalRecords;
        int maxpage = upperbound / PageSize;
        // Rounds up: 23 matches give 23/10 = 2 with remainder 3, so 3 pages; 20 give exactly 2; 0
        // give 0 pages with hasRoles false.
        maxpage = (upperbound % PageSize) == 0 ? maxpage : maxpage + 1;

        Repeater RoleListRepeat = new Repeater();
        RoleListRepeat.DataSource = roles;
        // Uses the same templates as BindRoles, so a page fetched by callback renders like the
        // first one.
        RoleListRepeat.ItemTemplate = new RoleListItemTemplate(roles, m_domain);
        RoleListRepeat.HeaderTemplate = new RolesListItemHeaderFooterTemplate(hasRoles,pageNumber,maxpage,PageSize, TotalRecords, true);
        RoleListRepeat.FooterTemplate = new RolesListItemHeaderFooterTemplate(hasRoles, pageNumber, maxpage, PageSize, TotalRecords, false);
        RoleListRepeat.DataBind();

        // get the HTML for the results
        StringWriter sw = new StringWriter();
        HtmlTextWriter sto = new HtmlTextWriter(sw);
        RoleListRepeat.RenderControl(sto);

        // The rendered rows are wrapped in a table and sent as the inner content of RolesPanel.
        string tableSection = string.Format(@"<table cellpadding=""0"" cellspacing=""0"" width=""94%""><tbody>{0}</tbody></table>", sw.ToString());
        sw.Close();

        cbResult.Add(new CallbackResult(RolesPanel, "innercontent", tableSection));
        // Clears the body cursor style on the client once the new content arrives.
        cbResult.Add(new CallbackResult(null, null, "javascript", "document.body.style.cursor = '';"));
            
        return cbResult;
    }

    #endregion

    private void BindRoles()
    {
        int TotalRecords = 0 ;
        List<string> roles = GetPagedListOfRoles(PageSize, 0, "*", ref TotalRecords);
        if (roles == null)
        {
            // After a failed lookup adding and searching are disabled, and the message set by
            // GetPagedListOfRoles is shown instead of the list.
            cmdAddRole.Enabled = false;
            SearchPanel.Enabled = false;    
            return;
        }
        cmdBar.Visible = true;

        bool hasRoles = TotalRecords == 0 ? false : true;
        int upperbound = (int)TotalRecords;
        int maxpage = upperbound/PageSize;
        maxpage = (upperbound % PageSize) == 0 ? maxpage : maxpage + 1;

        // With Windows roles the command bar shown just above is hidden again.
        if (SecurityHelper.UseWindowsRoles())
            cmdBar.Visible = false;

        dtlRoles.DataSource = roles;
        dtlRoles.ItemTemplate = new RoleListItemTemplate(roles, m_domain);
        // A full load always shows page 0.
        dtlRoles.HeaderTemplate = new RolesListItemHeaderFooterTemplate(hasRoles, 0, maxpage, PageSize, TotalRecords, true);
        dtlRoles.FooterTemplate = new RolesListItemHeaderFooterTemplate(hasRoles, 0, maxpage, PageSize, TotalRecords, false);
        dtlRoles.DataBind();
        
    }

    /// <summary>
    /// Returns the matches whose zero-based position falls in [pageNum*pageSize,
    /// pageNum*pageSize+pageSize) and adds the number of all matches to count; returns null after
    /// setting the error message when the lookup fails.
    /// </summary>
    private List<string> GetPagedListOfRoles(int pageSize, int pageNum, string searchString, ref int count)
    {
        List<string> list = new List<string>();

        int min = (int)(pageNum) * pageSize;
        int max = min + pageSize;
        int current = 0;

        try
        {
            if (SecurityHelper.UseWindowsRoles())
            {
                string machineName = Environment.MachineName;
                // m_domain switches the group lookup from the local machine to its domain.
                if (m_domain)
                    machineName = SecurityHelper.GetDomainName(Environment.MachineName);

                string[] roles = SecurityHelper.GetGroups(machineName);
                foreach (string role in roles)
                {
                    // searchString must already be lowercase; "*" matches everything, otherwise
                    // the lowercased group name must start with it.
                    bool found = searchString == "*" || role.ToLower().StartsWith(searchString);
                    if (!found)
                        continue;

                    // Keep track of the true number of records we are looking at
                    count++;
                    // Example for pageNum 1 and pageSize 10: matches 0 to 9 are skipped by the min
                    // test, 10 to 19 are added, and from the 20th on they are only counted.
                    if (current >= max)
                        continue;

                    // only record up to (the last item of what is on the page + 1)
                    if (current++ < min)
                        continue;

                    list.Add(role);
                }
            }
            else
            {
                string[] roles = RoleProvider.GetAllRoles();
                foreach (string role in roles)
                {
                    // Provider roles with these names are dropped before counting, so they neither
                    // appear nor affect the page count; the Windows path does not filter them.
                    if ((role == "?") || (role == "*") || (role == "@"))
                        continue; // these are reserved names

                    bool found = searchString == "*" || role.ToLower().StartsWith(searchString);
                    if (!found)
                        continue;

                    // Keep track of the true number of records we are looking at
                    count++;
                    if (current >= max)
                        continue;

                    // only record up to (the last item of what is on the page + 1)
                    if (current++ < min)
                        continue;

                    list.Add(role);
                }
            }
        }
        catch (System.Data.SqlClient.SqlException)
        {
            // SQL errors show a resource message instead of the raw exception text.
            SetResultMessage(Resources.ManagerResources.SqlConnectError);
            return null;
        }
        catch (Exception ex)
        {
            SetResultMessage(ex.Message);
            return null;
        }

        return list;
    }

    /// <summary>
    /// Prefix match ignoring case under the current culture over the cached Roles list; an empty
    /// name returns that list unchanged.
    /// </summary>
    private string[] FindRoles(string name)
    {
        if (string.IsNullOrEmpty(name))
            return Roles;

        string[] persons = Roles;
        List<string> found = new List<string>();
        foreach (string person in persons)
        {
            if (person.StartsWith(name, StringComparison.CurrentCultureIgnoreCase))
                found.Add(person);
        }

        return found.ToArray();
    }

    private void DeleteRole(string role)
    {
        // The true argument asks the provider, per the RoleProvider contract, to throw rather than
        // delete a role that still has members; btnDelete_Click shows that exception's message.
        RoleProvider.DeleteRole(role, true);    
    }
    
    private MembershipProvider MembershipProvider
    {
        get
        {
            // Created once per control instance and reused afterwards.
            if (m_userProvider != null)
                return m_userProvider;

            m_userProvider = new MembershipHelper(m_securityPhysicalPath, m_securityVirtualPath);

            return m_userProvider;
        }
    }

    private RoleProvider RoleProvider
    {
        get
        {
            // Same lazy creation as MembershipProvider, against the same security paths.
            if (m_roleProvider != null)
                return m_roleProvider;

            m_roleProvider = new RoleHelper(m_securityPhysicalPath, m_securityVirtualPath);

            return m_roleProvider;
        }
    }

    private void SetResultMessage(string resultMsg)
    {
        // An empty or null message hides the error panel.
        ErrorMessage.Visible = !String.IsNullOrEmpty(resultMsg);
        lblErrMsg.Text = resultMsg;
    }

    private string[] Roles
    {
        get
        {
            // Loaded once per control instance; after a failed load it stays null, and the lookup
            // is tried again on the next access.
            if (m_roles != null)
                return m_roles;

            // if the IIS virtual directory is setup with anonymous access, then IIS will try to pass that logon credential
            // to sql server.  this causes errors because the credential is actually the local machine's credential.
            try
            {
                if (!SecurityHelper.UseWindowsRoles())
                {
                    List<string> list = new List<string>();
                    string[] roles = RoleProvider.GetAllRoles();
                    foreach (string role in roles)
                    {
                        if ((role == "?") || (role == "*") || (role == "@"))
                            continue; // these are reserved names
                        list.Add(role);
                    }

                    m_roles = new string[list.Count];
                    list.CopyTo(m_roles);
                }
                else
                {
                    string machineName = Environment.MachineName;
                    // This path always reads the local machine's groups; m_domain is not
                    // consulted.
                    m_roles = SecurityHelper.GetGroups(machineName);
                }
            }
            catch
            {
                // On failure the provider error area is shown, adding and searching are disabled,
                // and null is returned.
                divProviderError.Visible = true;
                cmdAddRole.Enabled = false;
                SearchPanel.Enabled = false;
            }

            return m_roles;
        }
    }
}
