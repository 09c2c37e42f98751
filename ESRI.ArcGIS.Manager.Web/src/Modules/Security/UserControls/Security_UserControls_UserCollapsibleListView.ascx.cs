/*
 * Shows a paged list of security users, taking names either from Windows machine or domain
 * accounts or from a membership provider. A normal page load binds the first page to a server-side
 * list. Later search, page-switch and delete requests arrive as callback buttons, and each one
 * renders the current page to HTML through a temporary Repeater that replaces the users panel's
 * content on the client. Most provider work runs inside a Windows impersonation that a finally
 * block undoes. The m_domain flag, set from callback arguments, chooses between local and domain
 * accounts under Windows authentication.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.IO;
using ESRI.ArcGIS.Manager.Security;
using ESRI.ArcGIS.Manager.Security.Controls;
using ESRI.ArcGIS.Manager.Framework;
using ESRI.ArcGIS.Manager.Framework.Controls;
using System.Data.SqlClient;

public partial class Security_UserControls_UserCollapsibleListView : System.Web.UI.UserControl
{
    /// <summary>
    /// Number of users per page. It sets the slice taken in GetPagedListOfUsers and the divisor for
    /// the page count.
    /// </summary>
    private const int PageSize = 10;
    private MembershipProvider m_userProvider = null;
    private RoleProvider m_roleProvider = null;
    /// <summary>
    /// Both paths are passed to the helpers that the provider properties create.
    /// </summary>
    private String m_securityPhysicalPath = AGSInstanceUtil.GetSecurityPhysicalPath();
    private String m_securityVirtualPath = AGSInstanceUtil.GetSecurityVirtualPath();

    /// <summary>
    /// Starts false on every request. Only the search and page-switch callbacks set it from arg2,
    /// so the first bind and the refresh after a delete list local accounts.
    /// </summary>
    private bool m_domain = false;

    protected void Page_Load(object sender, EventArgs e)
    {
        // The full bind runs only on ordinary requests; callbacks rebuild the list through
        // RefreshUsers instead. This line expects a ScriptManager on the page.
        if (!(Page.IsCallback || ScriptManager.GetCurrent(Page).IsInAsyncPostBack))
        {
            WindowsVistaImpersonation wvImp = new WindowsVistaImpersonation();
            try
            {
                wvImp.Impersonate();
                
                //check for authentication mode and machine domain type
                bool isActiveDirectoryMode = SecurityHelper.IsWindowsAuth();
                // The machine counts as a domain member when the domain name helper gives back
                // something other than the machine's own name.
                bool isMachineDomainMember = (SecurityHelper.GetDomainName(Environment.MachineName) != Environment.MachineName);
                // The local/domain toggle appears only under Windows authentication on a domain
                // member.
                domainBar.Visible = (isActiveDirectoryMode) ? isMachineDomainMember : false;

                BindUsers();
            }
            finally
            {
                // Runs even when BindUsers throws, so the thread does not keep the impersonated
                // identity.
                wvImp.UndoImpersonation();
            }
        }
    }

    protected void Page_PreRender(object sender, EventArgs e)
    {
        // Same guard as Page_Load: the client variables are registered only when the whole page
        // renders.
        if (Page.IsCallback || ScriptManager.GetCurrent(Page).IsInAsyncPostBack)
            return;

        // add client id values for delete, search, callback buttons to page as javascript variables
        String settingsScript =
    @"btnDeleteClientID = '{0}';
                                       btnSearchClientID = '{1}';
                                       btnSwitchPageNumberClientID = '{2}';";
        // Client script uses these IDs to fire the delete, search and page callbacks.
        settingsScript = String.Format(settingsScript, cbtnDelete.ClientID, cbtnSearch.ClientID, btnSwitchPageNumber.ClientID);
        Page.ClientScript.RegisterStartupScript(this.GetType(), "ClientIDs", settingsScript, true);

        // Client switchview gets true for domain accounts and false for local ones.
        rbLocal.Attributes["onClick"] = "javascript:switchview(false);";
        rbDomain.Attributes["onClick"] = "javascript:switchview(true);";
    }

    protected void btnDelete_Click(object sender, EventArgs e)
    {
        CallbackButton button = sender as CallbackButton;
        string resultscript = "";
        // arg1 holds the URL-encoded user name, which is decoded before the delete.
        string name = button.CallbackArguments["arg1"];
        
        WindowsVistaImpersonation wvImp = new WindowsVistaImpersonation();
        try
        {
            wvImp.Impersonate();
            DeleteUser(HttpUtility.UrlDecode(name));
            // Sending an empty message clears any earlier error shown on the client.
            resultscript = string.Format("setResultMessage('{0}', '{1}');", lblErrMsg.ClientID, ""); //no error message    
        }
        catch (Exception ex)
        {
            // The exception text is escaped because it is placed inside a single-quoted JavaScript
            // literal.
            resultscript = string.Format("setResultMessage('{0}', '{1}');", lblErrMsg.ClientID, JsStringEscape(ex.Message)); //error message
        }
        finally
        {
            wvImp.UndoImpersonation();
        }
        // The refresh always goes back to the first page with "*", whether or not the delete
        // succeeded. It runs after impersonation is undone, and m_domain is still false here.
        button.CallbackResults.CopyFrom(RefreshUsers("*", 0)); 
        button.CallbackResults.Add(new CallbackResult(null, null, "javascript", resultscript)); 
    }

    protected void btnSearch_Click(object sender, EventArgs e)
    {
        CallbackButton button = sender as CallbackButton;
        string criteria = button.CallbackArguments["arg1"];
        // arg2 is "true" or "false". Convert.ToBoolean throws on any other text.
        m_domain = Convert.ToBoolean(button.CallbackArguments["arg2"]);

        // Any term other than "*" gets a trailing "%" wildcard, so "ad" becomes "ad%" and an empty
        // term becomes "%". GetPagedListOfUsers then converts or strips the wildcard for each
        // provider.
        if (criteria != "*")
            criteria += "%";
        else
            criteria = "*";

        WindowsVistaImpersonation wvImp = new WindowsVistaImpersonation();
        try
        {
            wvImp.Impersonate();
            button.CallbackResults.CopyFrom(RefreshUsers(criteria, 0)); 
        }
        finally
        {
            wvImp.UndoImpersonation();
        }
    }

    protected void SwitchPageNumber(object sender, EventArgs e)
    {
        CallbackButton button = sender as CallbackButton;
        // Page numbers are zero-based, because GetPagedListOfUsers starts its slice at pageNum *
        // PageSize.
        int iPageNumber = Convert.ToInt32(button.CallbackArguments["pagenumber"]);
        string searchString = button.CallbackArguments["searchString"];
        m_domain = Convert.ToBoolean(button.CallbackArguments["arg2"]);

        // Same normalization as the search, so moving between pages keeps the current filter.
        if (searchString != "*")
            searchString += "%";
        else
            searchString = "*";

        WindowsVistaImpersonation wvImp = new WindowsVistaImpersonation();
        try
        {
            wvImp.Impersonate();
            button.CallbackResults.CopyFrom(RefreshUsers(searchString,iPageNumber)); 
        }
        finally
        {
            wvImp.UndoImpersonation();
        }

    }
    
    /// <summary>
    /// If GetPagedListOfUsers fails it returns null, and this method returns an empty collection:
    /// the panel keeps its content and the busy cursor is not cleared.
    /// </summary>
    private CallbackResultCollection RefreshUsers(string name, int pageNumber)
    {
        CallbackResultCollection callbackResults = new CallbackResultCollection();
        int totalCount = 0;

        List<SecurityUser> users = GetPagedListOfUsers(PageSize, pageNumber, name , ref totalCount);
        if (users == null)
            return callbackResults;

        // Despite its name, this is true whenever at least one user matched.
        bool hasMorePages = (totalCount != 0);
        int records = totalCount;
        // Ceiling division. 23 records give 23/10 = 2 plus 1 for the remainder 3, so 3 pages; 20
        // give 2 pages; 0 give 0 pages.
        int totalPages = (records / PageSize);
        totalPages = ((records % PageSize) > 0) ? totalPages + 1 : totalPages;  

        // The Repeater is never added to the control tree. It is only rendered to a string, which
        // is sent as UsersPanel's inner content.
        Repeater repeater = new Repeater();
        repeater.DataSource = users;
        repeater.ItemTemplate = new UserListItemTemplate(users, m_domain);
        // Header and footer get the same paging figures; the last argument is true for the header
        // and false for the footer.
        repeater.HeaderTemplate = new UserListItemHeaderFooterTemplate(hasMorePages, pageNumber, totalPages, PageSize, totalCount, true);
        repeater.FooterTemplate = new UserListItemHeaderFooterTemplate(hasMorePages, pageNumber, totalPages, PageSize, totalCount, false);
        repeater.DataBind();

        StringWriter sw = new StringWriter();
        HtmlTextWriter writer = new HtmlTextWriter(sw);
        repeater.RenderControl(writer);

        String html = String.Format("<table cellpadding=\"0\" cellspacing=\"0\" width=\"94%\"><tbody>{0}</tbody></table>", sw.ToString());
        sw.Close();
        callbackResults.Add(new CallbackResult(UsersPanel, "innercontent", html));
        callbackResults.Add(new CallbackResult(null, null, "javascript", "document.body.style.cursor = '';")); // clear busy cursor
        return callbackResults;
    }

    // Binds the first page of users to the list.
    private void BindUsers()
    {
        // The command bar starts visible and is hidden below for Windows or Active Directory
        // accounts.
        cmdBar.Visible = true;

        //bind first page
        int totalCount = 0;               
        List<SecurityUser> users = GetPagedListOfUsers(PageSize, 0, "*", ref totalCount);
        // A null result means GetPagedListOfUsers has already reported an error through
        // SetResultMessage. Adding and searching are then disabled.
        bool hasMorePages = (users != null);
        if (!hasMorePages) //error condition
        {
            cmdAddUser.Enabled = false;
            SearchPanel.Enabled = false;
        } 
        else
        {
            hasMorePages = (totalCount != 0);
            int records = totalCount;
            int totalPages = (records / PageSize);
            totalPages = ((records % PageSize) > 0) ? totalPages + 1 : totalPages;   

            // When true, the command bar is hidden rather than enabled, because accounts come from
            // Windows or Active Directory.
            bool addNewUserEnable = (IsWindowsAuthentication || IsActiveDirectoryProvider);
            if (addNewUserEnable)
                cmdBar.Visible = false; //hide addUser and search controls

            dtlUsers.DataSource = users;
            dtlUsers.ItemTemplate = new UserListItemTemplate(users, m_domain);
            dtlUsers.HeaderTemplate = new UserListItemHeaderFooterTemplate(hasMorePages, 0, totalPages, PageSize, totalCount, true);
            dtlUsers.FooterTemplate = new UserListItemHeaderFooterTemplate(hasMorePages, 0, totalPages, PageSize, totalCount, false);
            dtlUsers.DataBind();
        }
    }

    // Gets a page of users for the provider.  The count is set to total number of users for the give provider and search criteria.
    private List<SecurityUser> GetPagedListOfUsers(int pageSize, int pageNum, string searchString, ref int count)
    {
        List<SecurityUser> users = new List<SecurityUser>();

        // Zero-based window [selectStart, selectEnd). With page 2 and size 10, matches 20 through
        // 29 are kept.
        int selectStart = pageNum * pageSize;
        int selectEnd = selectStart + pageSize;
        int contentCounter = 0;
        try
        {            
            // search only the local owning server, not all machines in domain (the Localhost toggle control flag)
            if (IsWindowsAuthentication) // use WindowsAuthentication client logic
            {
                // The Windows path strips the trailing "%" and lowercases the term for a
                // case-insensitive substring match. "Ad%" becomes "ad", which matches both "Admin"
                // and "Leadership", while "*" still means all.
                searchString = searchString.TrimEnd('%').ToLower();
                string machineName = Environment.MachineName; // users of local machine
                if (m_domain) // all machines in domain
                    machineName = SecurityHelper.GetDomainName(Environment.MachineName);
                string[] localUsers = SecurityHelper.GetUsers(machineName);
                foreach (string localUser in localUsers)
                {
                    if (searchString != "*" && !localUser.ToLower().Contains(searchString))
                        continue;

                    { // total count of users
                        // count includes every match, even those outside the page, so the page
                        // total can be computed.
                        count++;
                    }

                    // continue rather than break, so matches after the page are still counted.
                    if (contentCounter >= selectEnd)
                        continue;

                    // Post-increment compares before counting, so the first match has index 0.
                    if (contentCounter++ >= selectStart)
                    { // paging
                        // Windows accounts have no login data here, so each gets the current UTC
                        // time and an empty email.
                        users.Add(new SecurityUser(localUser, DateTime.UtcNow, ""));
                    }
                }  
            }
            else // use Membership Helper client logic
            {
                //Query and filter users
                int records = 0;
                MembershipUserCollection memUsers = null;
                // The records out value is not used; count comes from the collection size below.
                if (searchString == "*")
                    memUsers = MembershipProvider.GetAllUsers(0, int.MaxValue, out records);
                else
                {
                    // Active Directory takes "*" as its wildcard ("ad%" becomes "ad*"). SQL keeps
                    // "ad%". Other providers get plain "ad".
                    if (IsActiveDirectoryProvider)
                        searchString = searchString.Replace('%', '*');
                    else if (!IsSqlProvider)  //only the Sql provider takes "%" as wildcard. 
                        searchString = searchString.TrimEnd('%');
                    memUsers = MembershipProvider.FindUsersByName(searchString, 0, int.MaxValue, out records); //for now, only support LIKE query
                }

                //Total Count of all users
                count = memUsers.Count;

                //Create paged user list
                foreach (MembershipUser user in memUsers)
                {
                    // Breaking early is fine here, because count already holds the collection
                    // size.
                    if (contentCounter >= selectEnd)
                    { // we going overboard,we dont need the rest
                        break;
                    }

                    // Pre-increment with a strict comparison gives the same window as the Windows
                    // branch: the first user reaches 1 > 0 on page 0.
                    contentCounter++;
                    if (contentCounter > selectStart)
                    {
                        // If reading LastLoginDate throws, the entry falls back to the local
                        // current time.
                        DateTime lastLoginDate = DateTime.Now;
                        try
                        {
                            lastLoginDate = user.LastLoginDate;
                        }
                        catch { }
                        users.Add(new SecurityUser(user.UserName, lastLoginDate, user.Email));                    
                    }
                }
            }
        }
        catch (SqlException) // handle SQL database connect error
        {
            // SQL connection failures show a resource message and other errors show the exception
            // text. Both return null, which callers treat as failure.
            SetResultMessage(Resources.ManagerResources.SqlConnectError);
            return null;
        }
        catch (Exception e)
        {
            SetResultMessage(e.Message);
            return null;
        }
        return users;
    }

    // Deletes a user from the database
    private void DeleteUser(string username)
    {
        // true asks the provider to remove the user's related data as well. Exceptions reach
        // btnDelete_Click.
        MembershipProvider.DeleteUser(username, true);
    }

    // Gets a list of users, filtered by name.
    private MembershipUserCollection FindUsers(string name)
    {
        // A null or empty name returns all users through Users, which is null if that lookup
        // failed.
        if (String.IsNullOrEmpty(name))
        {
            return Users;
        }
        else
        {
            int records = 0;
            return MembershipProvider.FindUsersByName(name, 0, int.MaxValue, out records); //for now, only support LIKE query
        }
    }

    /// <summary>
    /// Created on first use and reused for the rest of this control instance.
    /// </summary>
    private MembershipProvider MembershipProvider
    {
        get
        {
            if (m_userProvider != null)
                return m_userProvider;
            m_userProvider = new MembershipHelper(m_securityPhysicalPath, m_securityVirtualPath);
            return m_userProvider;
        }
    }

    /// <summary>
    /// Same lazy creation as MembershipProvider, using the role helper.
    /// </summary>
    private RoleProvider RoleProvider
    {
        get
        {
            if (m_roleProvider != null)
                return m_roleProvider;
            m_roleProvider = new RoleHelper(m_securityPhysicalPath, m_securityVirtualPath);
            return m_roleProvider;
        }
    }

    // Gets a list of users.
    private MembershipUserCollection Users
    {
        get
        {
            MembershipUserCollection users = null;
            try
            {
                int records = 0;
                // On error the message is shown and null is returned.
                users = MembershipProvider.GetAllUsers(0, int.MaxValue, out records);
            }
            catch (Exception e)
            {
                SetResultMessage(e.Message);
            }
            return users;
        }
    }


    // Escapes text for use inside a quoted JavaScript string literal.
    private static string JsStringEscape(string value)
    {
        if (String.IsNullOrEmpty(value))
            return String.Empty;
        StringBuilder sb = new StringBuilder(value.Length);
        foreach (char c in value)
        {
            if (c == '\\' || c == '\'' || c == '"' || c == '<' || c == '>' || c == '&' || c < 0x20 || c == '\u2028' || c == '\u2029')
                sb.AppendFormat("\\u{0:x4}", (int)c);
            else
                sb.Append(c);
        }
        return sb.ToString();
    }

    // Sets the result message to be displayed on the web page.
    private void SetResultMessage(string resultMsg)
    {
        // The error panel is shown only for a non-empty message; an empty one hides it.
        ErrorMessage.Visible = !String.IsNullOrEmpty(resultMsg);
        lblErrMsg.Text = resultMsg;
    }


    private bool IsWindowsAuthentication
    {
        get
        {
            // The three provider-type properties read the configuration on every access with no
            // caching, so one listing may read it several times.
            ISite webApp = AGSInstanceUtil.GetWebApplicationForSecurityDirectory(); //security
            return WebConfigHelper.IsWindowsAuth(webApp);
        }
    }

    private bool IsActiveDirectoryProvider
    {
        get
        {
            ISite webApp = AGSInstanceUtil.GetWebApplicationForSecurityDirectory(); //security
            return WebConfigHelper.IsActiveDirectoryProvider(webApp);
        }
    }

    private bool IsSqlProvider
    {
        get
        {
            ISite webApp = AGSInstanceUtil.GetWebApplicationForSecurityDirectory(); //security
            return WebConfigHelper.IsSqlServerProvider(webApp);
        }
    }
}
