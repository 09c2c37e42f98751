/*
 * Backs the page that creates a role or edits the membership of an existing one, with a list of
 * available users and a list of assigned users. The "Role" query value, read when the page object
 * is built, picks the mode: empty means create, anything else means edit. Page_Load sets up the
 * membership and role helpers, then fills the lists on first load. Users move between the lists in
 * the browser, and the assigned list comes back as a comma-separated hidden field. On OK, that
 * field drives AddRole or UpdateRole, which write through the role helper, show a result message
 * and redirect only on success.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.Profile;
using ASP;
using ESRI.ArcGIS.Manager.Security;
using ESRI.ArcGIS.Manager.Framework.Controls;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using ESRI.ArcGIS.Manager.Framework;
using System.IO;
using System.Web.UI.WebControls;
using ESRI.ArcGIS.Manager.ServerManager;
public partial class Security_Role : ManagerWebPage
{
  protected System.Web.UI.HtmlControls.HtmlHead Head1 = null;
  protected System.Web.UI.ScriptManager ScriptManager1 = null;
  protected CallbackButton btnSwitch = null;
  protected System.Web.UI.WebControls.Label Label2 = null;
  protected System.Web.UI.WebControls.TextBox txtRoleName = null;
  protected System.Web.UI.WebControls.Label Label5 = null;
  protected System.Web.UI.WebControls.TextBox txtComment = null;
  protected System.Web.UI.HtmlControls.HtmlTableRow DescriptionRow = null;
  protected System.Web.UI.WebControls.Label Label3 = null;
  protected System.Web.UI.WebControls.Label Label6 = null;
  protected System.Web.UI.WebControls.RadioButton rbLocal = null;
  protected System.Web.UI.WebControls.RadioButton rbDomain = null;
  protected System.Web.UI.HtmlControls.HtmlTableRow domainBar = null;
  protected System.Web.UI.WebControls.Label Label1 = null;
  protected System.Web.UI.WebControls.Label Label4 = null;
  protected System.Web.UI.HtmlControls.HtmlSelect lstAvailableUsers = null;
  protected System.Web.UI.WebControls.Panel AvailableUsersPanel = null;
  protected System.Web.UI.HtmlControls.HtmlInputButton btnAdd = null;
  protected System.Web.UI.HtmlControls.HtmlInputButton btnRemove = null;
  protected System.Web.UI.HtmlControls.HtmlSelect lstAssignedUsers = null;
  protected System.Web.UI.WebControls.Button btnOK = null;
  protected System.Web.UI.WebControls.Button btnCancel = null;
  protected System.Web.UI.WebControls.Label lblMessage = null;
  protected System.Web.UI.HtmlControls.HtmlTableRow MessageRow = null;
  protected System.Web.UI.HtmlControls.HtmlInputHidden listBox1Values = null;
  protected System.Web.UI.HtmlControls.HtmlInputHidden listBox2Values = null;
  protected System.Web.UI.HtmlControls.HtmlForm form1 = null;

  protected new DefaultProfile Profile
  {
    get { return ((DefaultProfile)(this.Context.Profile)); }
  }

  protected new global_asax ApplicationInstance
  {
    get
    {
      return ((global_asax)(this.Context.ApplicationInstance));
    }
  }
  /// <summary>
  /// Role and membership helpers, created by InitProvider; every provider call in this page needs
  /// them set first.
  /// </summary>
  System.Web.Security.RoleProvider m_roleProvider = null;
  System.Web.Security.MembershipProvider m_userProvider = null;
  /// <summary>
  /// True when a role name came in the query, so the page edits that role instead of creating one.
  /// </summary>
  private bool m_editMode = false;
  /// <summary>
  /// Read from the current request when the page object is created, before Page_Load runs.
  /// </summary>
  private string m_roleName = HttpContext.Current.Request["Role"];
  /// <summary>
  /// Set only from a callback argument in btnSwitch_Click; it picks the domain instead of the local
  /// machine in GetAllUsers.
  /// </summary>
  private bool m_showDomain = false;
  #region Page_Load
  /// <summary>
  /// Stops early if the helpers can't be built, leaving only the error message that InitProvider
  /// set. In edit mode the title and OK text change on every request, but the lists are filled only
  /// on first load so posted selections aren't overwritten.
  /// </summary>
  protected void Page_Load(object sender, EventArgs e)
  {
    if (!InitProvider())
      return;

    if (!string.IsNullOrEmpty(m_roleName))
      m_editMode = true;

    DescriptionRow.Visible = false;
    if (m_editMode)
    {
      string script = string.Format("top.ManagerApplication.SetPageTitle('{0}');", Resources.ManagerResources.UpdateRole);
      this.Page.ClientScript.RegisterStartupScript(this.GetType(), "SetTitle", script, true);
      this.btnOK.Text = Resources.ManagerResources.UpdateRole;
    }

    if (!IsPostBack)
    {
      if (m_editMode)
        ShowRole();
      else
        LoadAllUsers();
    }
  }
  #endregion
  #region preRender
  /// <summary>
  /// Wires the client-side handlers late, once ClientIDs are final. Add copies selected options
  /// from available to assigned, and Remove copies them back; the radio buttons toggle the domain
  /// row in the browser.
  /// </summary>
  protected void Page_PreRender(object sender, EventArgs e)
  {
    btnAdd.Attributes["onclick"] = string.Format("copySelected({0},{1})", lstAvailableUsers.ClientID, lstAssignedUsers.ClientID);
    btnRemove.Attributes["onclick"] = string.Format("copySelected({0},{1})", lstAssignedUsers.ClientID, lstAvailableUsers.ClientID);
    rbLocal.Attributes["onClick"] = "javascript:showdomain(false);";
    rbDomain.Attributes["onClick"] = "javascript:showdomain(true);";
  }
  #endregion
  #region Events
  /// <summary>
  /// Creates or updates depending on mode; on failure no redirect happens, so the message set by
  /// AddRole or UpdateRole stays on the page.
  /// </summary>
  protected void btnOK_Click(object sender, EventArgs e)
  {
    bool result = false;
    if (!m_editMode)
      result = AddRole();
    else
      result = UpdateRole();

    if (result)
      Response.Redirect("~/Modules/Security/Roles.aspx");
  }
  protected void btnCancel_Click(object sender, EventArgs e)
  {
    Response.Redirect("~/Modules/Security/Roles.aspx");
  }
  #endregion
  #region Callback functions
  /// <summary>
  /// Handles the local/domain switch without a full postback. "arg1" is parsed as a boolean for
  /// domain mode, and "users" holds the comma-separated assigned values. Those values are bound
  /// into a throwaway HtmlSelect so BindAvailableUsers can look them up by value. A second result
  /// clears the busy cursor in the browser.
  /// </summary>
  protected void btnSwitch_Click(object sender, EventArgs e)
  {
    CallbackButton senderButton = sender as CallbackButton;
    m_showDomain = Convert.ToBoolean(senderButton.CallbackArguments["arg1"]);
    string[] selectedValues = senderButton.CallbackArguments["users"].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

    HtmlSelect userList = new HtmlSelect();
    userList.DataSource = selectedValues;
    userList.DataBind();

    CallbackResultCollection uiUpdates = new CallbackResultCollection();
    uiUpdates.Add(BindAvailableUsers(userList));
    uiUpdates.Add(new CallbackResult(null, null, "javascript", "document.body.style.cursor = '';"));

    senderButton.CallbackResults.CopyFrom(uiUpdates);
  }
  /// <summary>
  /// Builds a fresh available-users list and renders it to markup that replaces the contents of
  /// AvailableUsersPanel. The new select reuses lstAvailableUsers.ClientID so client script that
  /// refers to that id still finds it. Users already in allowedUsers are skipped, so nobody shows
  /// up in both lists.
  /// </summary>
  protected CallbackResult BindAvailableUsers(HtmlSelect allowedUsers)
  {
    HtmlSelect users = new HtmlSelect();
    users.Size = 10;
    users.Attributes["style"] = "width: 165px;";
    users.Multiple = true;
    users.ID = lstAvailableUsers.ClientID;
    string userName = "";
    string[] spUsers = GetAllUsers();
    foreach (string spUser in spUsers)
    {
      // Strips any prefix before a backslash for display: "DOMAIN\bob" shows as "bob" but keeps
      // the full name as its value. With no backslash, IndexOf gives -1 and the whole name is
      // kept.
      userName = spUser.Substring(spUser.IndexOf("\\") + 1);
      ListItem item = new ListItem(userName, spUser);
      if (allowedUsers.Items.FindByValue(spUser) != null)
        continue;

      users.Items.Add(item);
    }
    // Serialize listbox to string
    System.IO.StringWriter sw = new System.IO.StringWriter();
    HtmlTextWriter htw = new HtmlTextWriter(sw);
    users.RenderControl(htw);
    string result = sw.ToString();
    sw.Close();
    return new CallbackResult(AvailableUsersPanel, "innercontent", result);
  }
  /// <summary>
  /// Lists accounts on the local machine, or on its domain when m_showDomain is set. Any exception
  /// is swallowed and null is returned.
  /// </summary>
  private string[] GetAllUsers()
  {
    string[] users = null;
    try
    {
      string domainName = System.Environment.MachineName;
      if (this.m_showDomain)
        domainName = SecurityHelper.GetDomainName(System.Environment.MachineName);

      users = SecurityHelper.GetUsers(domainName);
    }
    catch { }

    return users;
  }
  #endregion
  #region UI update
  /// <summary>
  /// Edit mode: the role name is shown but locked, since only membership can change here.
  /// </summary>
  private void ShowRole()
  {
    txtRoleName.Text = m_roleName;
    txtRoleName.Enabled = false;
    LoadUsersInRole();
  }

  /// <summary>
  /// Create mode: fills only the available list. Under Windows authentication the domain row shows
  /// only when the machine's domain name differs from the machine name. Accounts come from the
  /// domain or the machine according to rbDomain. Otherwise all users from the membership helper
  /// are bound in one page sized int.MaxValue. Errors are swallowed and leave the list partly
  /// filled or empty.
  /// </summary>
  private void LoadAllUsers()
  {
    int totalRecordCount = 0;
    try
    {
      if (SecurityHelper.IsWindowsAuth())
      {
        domainBar.Visible = SecurityHelper.GetDomainName(System.Environment.MachineName) != System.Environment.MachineName;

        string domainName = rbDomain.Checked ? SecurityHelper.GetDomainName(System.Environment.MachineName) : System.Environment.MachineName;
        string userName = "";
        string[] users = SecurityHelper.GetUsers(domainName);
        foreach (string user in users)
        {
          userName = user.Substring(user.IndexOf("\\") + 1);
          ListItem item = new ListItem(userName, user);
          lstAvailableUsers.Items.Add(item);
        }
      }
      else
      {
        domainBar.Visible = false;
        System.Web.Security.MembershipUserCollection users = m_userProvider.GetAllUsers(
            0, int.MaxValue, out totalRecordCount);

        lstAvailableUsers.DataSource = users;
        lstAvailableUsers.DataBind();
      }
    }
    catch { }
  }

  /// <summary>
  /// Fills the assigned list from the role's current members, then adds to the available list
  /// everyone else. Windows accounts are matched against assigned items by full value. Membership
  /// users are matched by displayed text, which equals the user name because no prefix is stripped
  /// there.
  /// </summary>
  private void LoadUsersInRole()
  {
    string[] usersInRole = m_roleProvider.GetUsersInRole(m_roleName);
    foreach (string user in usersInRole)
    {
      string userName = user.Substring(user.IndexOf("\\") + 1);
      ListItem item = new ListItem(userName, user);
      lstAssignedUsers.Items.Add(item);
    }

    int totalRecordCount = 0;
    try
    {
      if (SecurityHelper.IsWindowsAuth())
      {
        domainBar.Visible = SecurityHelper.GetDomainName(System.Environment.MachineName) != System.Environment.MachineName;

        string domainName = rbDomain.Checked ? SecurityHelper.GetDomainName(System.Environment.MachineName) : System.Environment.MachineName;
        string userName = "";
        string[] users = SecurityHelper.GetUsers(domainName);
        foreach (string user in users)
        {
          if (lstAssignedUsers.Items.FindByValue(user) != null)
            continue;

          userName = user.Substring(user.IndexOf("\\") + 1);
          ListItem item = new ListItem(userName, user);
          lstAvailableUsers.Items.Add(item);
        }
      }
      else
      {
        domainBar.Visible = false;
        System.Web.Security.MembershipUserCollection users = m_userProvider.GetAllUsers(
            0, int.MaxValue, out totalRecordCount);
        foreach (System.Web.Security.MembershipUser user in users)
        {
          if (lstAssignedUsers.Items.FindByText(user.UserName) != null)
            continue;

          ListItem item = new ListItem(user.UserName, user.UserName);
          lstAvailableUsers.Items.Add(item);
        }

      }
    }
    catch { }
  }

  /// <summary>
  /// Compares the role's stored members with the posted assigned list in both directions. Posted
  /// names not stored are added, and stored names not posted are removed. Example: stored {a, b}
  /// and posted {b, c} add c and remove a. Any exception turns into a failure message carrying the
  /// exception text.
  /// </summary>
  private bool UpdateRole()
  {
    bool success = true;
    string resultMsg = string.Empty;
    try
    {
      // Update role membership.
      string[] roleNames = new string[1];
      roleNames[0] = m_roleName;

      List<string> addUsers = new List<string>();
      string[] prevValues = m_roleProvider.GetUsersInRole(m_roleName);
      // Empty entries are dropped, so an empty hidden field means every current member is removed.
      string[] newValues = listBox2Values.Value.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

      bool found = false;
      foreach (string newVal in newValues)
      {
        foreach (string prevVal in prevValues)
        {
          if (newVal == prevVal)
          {
            found = true;
            break;
          }
        }
        if (!found)
          addUsers.Add(newVal);

        // Reset for each outer item, since found carries over from the inner search.
        found = false;
      }
      if (addUsers.Count > 0)
        m_roleProvider.AddUsersToRoles(addUsers.ToArray(), roleNames);

      addUsers.Clear();
      found = false;
      foreach (string prevVal in prevValues)
      {
        foreach (string newVal in newValues)
        {
          if (prevVal == newVal)
          {
            found = true;
            break;
          }
        }
        if (!found)
          addUsers.Add(prevVal);

        found = false;
      }
      if (addUsers.Count > 0)
        m_roleProvider.RemoveUsersFromRoles(addUsers.ToArray(), roleNames);

      success = true;
      resultMsg = Resources.ManagerResources.RoleUpdatedMsg;
    }
    catch (Exception ex)
    {
      success = false;
      resultMsg = Resources.ManagerResources.RoleUpdatedFailedMsg + " " + ex.Message;
    }
    SetResultMessage(resultMsg);
    return success;
  }

  /// <summary>
  /// Refuses a name that already exists, with a message and no redirect.
  /// </summary>
  private bool AddRole()
  {
    if (m_roleProvider.RoleExists(txtRoleName.Text))
    {
      SetResultMessage(Resources.ManagerResources.RoleExistsMsg);
      return false;
    }

    bool success = true;
    string resultMsg = string.Empty;
    try
    {
      string roleName = txtRoleName.Text;
      // Display names for anonymous, everyone and authenticated map to the symbols "?", "*" and
      // "@". For those, the role is created but no users are assigned.
      if (roleName == Resources.ManagerResources.Anonymous)
        roleName = "?";
      else if (roleName == Resources.ManagerResources.Everyone)
        roleName = "*";
      else if (roleName == Resources.ManagerResources.Authenticated)
        roleName = "@";

      m_roleProvider.CreateRole(txtRoleName.Text);

      if (roleName == "?" || roleName == "*" || roleName == "@")
        return true;

      string[] roleNames = new string[1];
      roleNames[0] = txtRoleName.Text;
      // The hidden field holds the assigned users' values joined by commas by client script;
      // nothing is added when it's empty.
      if (!String.IsNullOrEmpty(listBox2Values.Value))
      {
        string[] assignedUserNames = listBox2Values.Value.Split(',');
        List<string> lb2List = new List<string>();
        foreach (string lb2Value in assignedUserNames)
        {
          lb2List.Add(lb2Value);
        }
        m_roleProvider.AddUsersToRoles(lb2List.ToArray(), roleNames);
      }

      resultMsg = Resources.ManagerResources.RoleCreatedMsg;
    }
    catch (Exception ex)
    {
      success = false;
      resultMsg = Resources.ManagerResources.RoleCreatedFailedMsg + " " + ex.Message;
    }
    SetResultMessage(resultMsg);
    return success;
  }

  /// <summary>
  /// The message row shows only when there is text, so an empty message hides it.
  /// </summary>
  private void SetResultMessage(string resultMsg)
  {
    this.MessageRow.Visible = !string.IsNullOrEmpty(resultMsg);
    lblMessage.Text = resultMsg;
  }

  //for persisting lists between postbacks
  private void persistOptionsList()
  {
    string theString = string.Empty;
    for (int ctr = 0; ctr < lstAvailableUsers.Items.Count; ctr++)
    {
      string theText = lstAvailableUsers.Items[ctr].Text;
      string theValue = lstAvailableUsers.Items[ctr].Value;
      if (theString.Length > 0)
      {
        theString += ";";
      }
      theString += theText + ":" + theValue;
    }
    this.listBox1Values.Value = theString;

    theString = string.Empty;
    for (int ctr = 0; ctr < lstAssignedUsers.Items.Count; ctr++)
    {
      string theText = lstAssignedUsers.Items[ctr].Text;
      string theValue = lstAssignedUsers.Items[ctr].Value;
      if (theString.Length > 0)
      {
        theString += ";";
      }
      theString += theText + ":" + theValue;
    }
    this.listBox2Values.Value = theString;
  }
  #endregion
  #region Initialize
  /// <summary>
  /// Builds both helpers from the security directory's physical and virtual paths. On any exception
  /// it shows the error and returns false, and Page_Load then skips all further loading.
  /// </summary>
  private bool InitProvider()
  {
    if (m_userProvider != null && m_roleProvider != null)
      return true;

    bool success = true;
    try
    {
      string securityPhysicalPath = AGSInstanceUtil.GetSecurityPhysicalPath();
      string securityVirtualPath = AGSInstanceUtil.GetSecurityVirtualPath();

      m_userProvider = new ESRI.ArcGIS.Manager.Security.MembershipHelper(securityPhysicalPath,securityVirtualPath);
      m_roleProvider = new ESRI.ArcGIS.Manager.Security.RoleHelper(securityPhysicalPath, securityVirtualPath);
    }
    catch (Exception ex)
    {
      success = false;
      SetResultMessage(Resources.ManagerResources.ProviderInitFailedMsg + " " + ex.Message);
    }
    return success;
  }
  #endregion
  #region Override
  protected override string PageTitle
  {
    get { return Resources.ManagerResources.SecurityAddRoleHeader; }
  }
  /// <summary>
  /// Ties this page to the same menu entry as the roles list.
  /// </summary>
  protected override string MenuItemId
  {
    get
    {
      return "Roles";
    }
  }
  #endregion
}
