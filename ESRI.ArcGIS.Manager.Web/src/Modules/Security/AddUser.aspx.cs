/*
 * Implements a page that either creates a membership user or edits an existing one, depending on
 * whether the request carries a "User" parameter. Page_Load builds the membership and role
 * providers and decides the mode on every request, showing or hiding the password and question
 * rows from the provider's settings. On the first request it fills the role lists. On OK it calls
 * AddUser or UpdateUser, and both finish by calling UpdateRoleMembership, which reads
 * comma-separated role names posted back in two hidden values. A result label reports success or
 * the exception text, and only success redirects to the user list.
 */
using System;
using System.Collections.Generic;
using System.Web.Security;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using ESRI.ArcGIS.Manager.Security;
using ESRI.ArcGIS.Manager.Framework;

public partial class Security_AddUser : ESRI.ArcGIS.Manager.ServerManager.ManagerWebPage
{
    /// <summary>
    /// Created by InitProvider on each request, since every request gets a new page instance; all
    /// other methods assume both providers are set.
    /// </summary>
    System.Web.Security.MembershipProvider m_userProvider = null;
    System.Web.Security.RoleProvider m_roleProvider = null;
    bool m_editMode = false;
    /// <summary>
    /// Read from the request when the page is constructed; a non-empty value switches the page to
    /// edit mode, and AddUser overwrites it with the typed name so that UpdateRoleMembership
    /// targets the new user.
    /// </summary>
    string m_userName = System.Web.HttpContext.Current.Request["User"];

    #region Properties

    protected System.Web.Profile.DefaultProfile Profile
    {
        get { return (System.Web.Profile.DefaultProfile)Context.Profile; }
    }
    protected ASP.global_asax ApplicationInstance
    {
        get { return (ASP.global_asax)this.Context.ApplicationInstance; }
    }

    #endregion
    #region EventHandlers

    /// <summary>
    /// Runs before the button handlers, so m_editMode and the providers are set again on each
    /// postback before btnOK_Click reads them.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        // init user and role providers
        if (!InitProvider())
            return;

        // initial setup depending on add or edit 
        if (!String.IsNullOrEmpty(m_userName)) 
        {
            // In edit mode, the password, verify and question rows appear only when the provider
            // can retrieve passwords, because UpdateUser needs the current password as the old
            // value.
            m_editMode = true;
            btnOK.Text = Resources.ManagerResources.UpdateUser;

            PasswordRow.Visible = m_userProvider.EnablePasswordRetrieval;
            VerifyPasswordRow.Visible = m_userProvider.EnablePasswordRetrieval;
            lblVerifyPass.Text = Resources.ManagerResources.NewPasswordPrompt;

            SecurityQuestionRow.Visible = (m_userProvider.RequiresQuestionAndAnswer && m_userProvider.EnablePasswordRetrieval);
            SecurityAnswerRow.Visible = (m_userProvider.RequiresQuestionAndAnswer && m_userProvider.EnablePasswordRetrieval);

            string jsFuncSetTitle = string.Format("top.ManagerApplication.SetPageTitle('{0}');", Resources.ManagerResources.UpdateUser);
            Page.ClientScript.RegisterStartupScript(GetType(), "SetTitle", jsFuncSetTitle, true);
        }
        else
        {
            // In add mode, the question and answer rows follow RequiresQuestionAndAnswer alone,
            // and no lock status exists yet.
            SecurityQuestionRow.Visible = m_userProvider.RequiresQuestionAndAnswer;
            SecurityAnswerRow.Visible = m_userProvider.RequiresQuestionAndAnswer;
            IsUserLockedOutRow.Visible = false;
        }

        // Lists are filled only on the first GET; on postback they come back from view state.
        if (!Page.IsCallback && !Page.IsPostBack)
        {
            if (m_editMode)
            {
                ShowUser();
            }
            else
            {
                LoadAllRoles();
            }
        }
    }

    protected void Page_PreRender(object sender, EventArgs e)
    {
        // Each button passes the client IDs of the source list and then the target list, so Add
        // moves available roles to assigned and Remove does the reverse in the browser.
        btnAdd.Attributes["onclick"] = string.Format("copySelected({0},{1})", lstAvailableRoles.ClientID, lstAssignedRoles.ClientID);
        btnRemove.Attributes["onclick"] = string.Format("copySelected({0},{1})", lstAssignedRoles.ClientID, lstAvailableRoles.ClientID);
    }

    protected void btnOK_Click(object sender, EventArgs e)
    {
        if (!Page.IsValid)
            return;
        bool bResult = false;
        if (m_editMode) 
            bResult = UpdateUser();
        else
            bResult = AddUser();
        // On failure the page re-renders with the error message set by AddUser or UpdateUser
        // instead of redirecting.
        if (bResult)  
            Response.Redirect("~/Modules/Security/Users.aspx");
    }

    protected void btnCancel_Click(object sender, EventArgs e)
    {
        Response.Redirect("~/Modules/Security/Users.aspx");
    }

    #endregion
    #region Private Functions

    private void ShowUser()
    {

        // If the user no longer exists, the method returns with an empty form and no roles loaded.
        System.Web.Security.MembershipUser curUser = m_userProvider.GetUser(m_userName, false);
        if (curUser == null)
            return;
        txtUserName.Text = curUser.UserName;
        txtUserName.Enabled = false;
        txtEmail.Text = curUser.Email;
        if (m_userProvider.EnablePasswordRetrieval)
        {
            // When passwords are retrievable, the password box is locked, and a new password is
            // entered in the verify box.
            txtPassword.Enabled = false;
            txtSecurityQuestion.Text = curUser.PasswordQuestion;
        }
        IsUserLockedOutRow.Visible = true;
        lblLocked.Text = curUser.IsLockedOut ? Resources.ManagerResources.UserLocked : Resources.ManagerResources.UserUnlocked;
        // load roles
        LoadRolesForUser();
    }

    private void LoadRolesForUser()
    {
        // users roles
        string[] curRoles = m_roleProvider.GetRolesForUser(m_userName);
        // Assigned roles are bound first so that the loop below can leave them out of the
        // available list.
        lstAssignedRoles.DataSource = curRoles;
        lstAssignedRoles.DataBind();
        // available roles for user
        string[] roles = m_roleProvider.GetAllRoles();
        foreach (string role in roles)
        {
             if (lstAssignedRoles.Items.FindByText(role) != null)
                continue;
            // The special role names "?", "*" and "@" are never offered for assignment.
            if (role == "?" || role == "*" || role == "@")
                continue;
            ListItem lst = new ListItem(role, role);
            lstAvailableRoles.Items.Add(lst);
        }
    }

    private void LoadAllRoles()
    {
        // all roles
        string[] roles = m_roleProvider.GetAllRoles();
        // The role list is data-bound, so each item's text and value are both the role name, which
        // is what the Contains and Remove calls compare against.
        lstAvailableRoles.DataSource = roles;
        lstAvailableRoles.DataBind();
        // remove the special roles from the available roles
        if (lstAvailableRoles.Items.Contains(new ListItem("?")))
            lstAvailableRoles.Items.Remove("?");
        if (lstAvailableRoles.Items.Contains(new ListItem("*")))
            lstAvailableRoles.Items.Remove("*");
        if (lstAvailableRoles.Items.Contains(new ListItem("@")))
            lstAvailableRoles.Items.Remove("@");
    }

    private bool UpdateUser()
    {
        bool bResult = true;
        string resultMsg = string.Empty;
        string pwd = string.Empty;
        string verifyPwd = string.Empty;
        string question = string.Empty;
        string answer = string.Empty;

        // The verify box, question and answer are read only when passwords are retrievable;
        // otherwise they stay empty and neither change below runs.
        if (m_userProvider.EnablePasswordRetrieval)
        {
            verifyPwd = txtVerifyPassword.Text.Trim();
            if (m_userProvider.RequiresQuestionAndAnswer)
            {
                question = txtSecurityQuestion.Text;
                answer = txtSecurityAnswer.Text;
            }
        }

        try
        {
            System.Web.Security.MembershipUser curUser = m_userProvider.GetUser(m_userName, false);
            // The current password is fetched to serve as the old password for the question/answer
            // and password changes.
            if (m_userProvider.EnablePasswordRetrieval)
                pwd = curUser.GetPassword();
            // The email and the role membership are saved before the question and password
            // changes, so if a later step throws, the earlier changes stay saved while the page
            // still reports failure.
            curUser.Email = txtEmail.Text;
            m_userProvider.UpdateUser(curUser);
            // update roles
            UpdateRoleMembership(m_userName);

            if ( (m_userProvider.EnablePasswordRetrieval && m_userProvider.RequiresQuestionAndAnswer) && (pwd != null && question != null) && answer != null )
            {
                curUser.ChangePasswordQuestionAndAnswer(pwd, question, answer);
            }
            if (m_userProvider.EnablePasswordRetrieval && !String.IsNullOrEmpty(pwd) && !String.IsNullOrEmpty(verifyPwd))
            {
                // The verify box holds the new password; for example, with a current password "a1"
                // and "b2" typed there, ChangePassword("a1", "b2") runs.
                curUser.ChangePassword(pwd, verifyPwd);
            }
            btnAdd.Disabled = true;
            resultMsg = Resources.ManagerResources.UserUpdatedMsg;
        }
        catch (Exception ex)
        {
            bResult = false;
            resultMsg = Resources.ManagerResources.UserUpdatedFailedMsg + " " + ex.Message;
        }
        SetResultMessage(resultMsg);
        return bResult;
    }

    private bool AddUser()
    {
        bool bResult = true;
        System.Web.Security.MembershipCreateStatus status = System.Web.Security.MembershipCreateStatus.Success;
        string resultMsg = string.Empty;
        m_userName = txtUserName.Text;
        string question = null;
        string answer = null;

        if (m_userProvider.RequiresQuestionAndAnswer)
        {
            question = txtSecurityQuestion.Text;
            answer = txtSecurityAnswer.Text;
        }

        try
        {
            // Users are created as approved with no provider key; when the provider does not need
            // a question, null is passed for question and answer.
            System.Web.Security.MembershipUser user = m_userProvider.CreateUser(txtUserName.Text, txtPassword.Text, txtEmail.Text, question, answer, true, null, out status);

            if (status == System.Web.Security.MembershipCreateStatus.Success && user != null && !string.IsNullOrEmpty(user.UserName))
            {
                UpdateRoleMembership(user.UserName);
            }
            else
            {
                // A failed create status becomes an exception, so the single catch below builds
                // the message, e.g. "DuplicateUserName" appended to the failure text.
                throw new Exception(status.ToString());
            }
            btnAdd.Disabled = true;
            resultMsg = Resources.ManagerResources.UserCreatedMsg;
        }
        catch (Exception ex)
        {
            bResult = false;
            resultMsg = Resources.ManagerResources.UserCreatedFailedMsg + " " + ex.Message;
        }
        SetResultMessage(resultMsg);
        return bResult;
    }

    /// <summary>
    /// Adds only roles the user is not in yet and removes only roles the user is in, so
    /// resubmitting the same lists is harmless. For example, listBox2Values "Admin,,Pub" for a user
    /// already in Pub skips the empty entry and Pub, then adds the user to Admin.
    /// </summary>
    private void UpdateRoleMembership(string userName)
    {
        System.Web.UI.WebControls.StringArrayConverter sc = new System.Web.UI.WebControls.StringArrayConverter();
        string[] UserArr = new string[1];
        UserArr[0] = m_userName;

        // assign roles
        string[] roles = listBox2Values.Value.Split(',');
        string assignRoles = string.Empty;
        foreach (string role in roles)
        {
            if (string.IsNullOrEmpty(role))
                continue;
            if (m_roleProvider.IsUserInRole(m_userName, role))
                continue;
            if (!String.IsNullOrEmpty(assignRoles))
                assignRoles += ",";
            assignRoles += role;
        }
        if (!string.IsNullOrEmpty(assignRoles))
        {
            // StringArrayConverter splits the comma-joined string back into an array.
            string[] AssignRoleArr = sc.ConvertFrom(assignRoles) as System.String[];
            if (AssignRoleArr.Length > 0)
                m_roleProvider.AddUsersToRoles(UserArr, AssignRoleArr);
        }

        // remove roles
        if (string.IsNullOrEmpty(listBox1Values.Value))
            return;

        roles = listBox1Values.Value.Split(',');
        assignRoles = string.Empty;
        foreach (string role in roles)
        {
            if (string.IsNullOrEmpty(role))
                continue;
            if (!m_roleProvider.IsUserInRole(m_userName, role))
                continue;
            if (!String.IsNullOrEmpty(assignRoles))
                assignRoles += ",";
            assignRoles += role;
        }
        if (!string.IsNullOrEmpty(assignRoles))
        {
            string[] AssignRoleArr = sc.ConvertFrom(assignRoles) as System.String[];
            if (AssignRoleArr.Length > 0)
               m_roleProvider.RemoveUsersFromRoles(UserArr, AssignRoleArr);
        }  
    }
    
    private bool InitProvider()
    {
        bool bResult = true;
        // Returns early when both providers already exist; otherwise both are built from the
        // server's security paths.
        if (m_userProvider != null && m_roleProvider != null)
            return bResult;
        try
        {
            // init user and role provider
            String strPhysPath = AGSInstanceUtil.GetSecurityPhysicalPath();
            string strVirPath = AGSInstanceUtil.GetSecurityVirtualPath();
            m_userProvider = new MembershipHelper(strPhysPath, strVirPath);
            m_roleProvider = new RoleHelper(strPhysPath, strVirPath);
        }
        catch (Exception ex)
        {
            bResult = false;
            // A failure is shown on the page, and Page_Load stops setting up the form.
            SetResultMessage(Resources.ManagerResources.ProviderInitFailedMsg + " " + ex.Message);
        }
        return bResult;
    }

    private void SetResultMessage(string resultMsg)
    {
        // An empty message hides the whole message row rather than showing a blank label.
        MessageRow.Visible = !(String.IsNullOrEmpty(resultMsg));
        lblMessage.Text = resultMsg;
    }

    #endregion
    #region Properties

    protected override string PageTitle
    {
        get { return Resources.ManagerResources.SecurityAddUserHeader; }
    }

    protected override string MenuItemId
    {
        get
        {
            // Uses the same menu id as the users list page.
            return "Users";
        }
    }
    #endregion
}
