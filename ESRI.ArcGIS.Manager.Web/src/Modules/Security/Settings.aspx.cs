/*
 * Backs the security settings page, which shows where users and roles come from and gates the
 * settings wizard. Page_Load impersonates the caller while it reads the provider description and
 * checks whether web.config in the security directory can be edited. Without write access, the
 * wizard button runs a client-side unauthorized dialog and cancels the postback. LocationString
 * builds the description from MemberProviderName and RoleProviderName, each of which rereads the
 * default provider from web.config on every call.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.Profile;
using ASP;
using System.Web.Security;
using ESRI.ArcGIS.Manager.Framework;
using ESRI.ArcGIS.Manager.Security;
using ESRI.ArcGIS.Manager.ServerManager;

public partial class Modules_Security_Settings : ManagerWebPage
{
  protected System.Web.UI.HtmlControls.HtmlHead Head1 = null;
  protected System.Web.UI.ScriptManager ScriptManager1 = null;
  protected System.Web.UI.WebControls.Label Label1 = null;
  protected System.Web.UI.WebControls.Label Label2 = null;
  protected System.Web.UI.WebControls.Label Label3 = null;
  protected System.Web.UI.WebControls.TextBox txtProviderName = null;
  protected System.Web.UI.WebControls.Button btnLaunchSecuritySettingsWizard = null;
  protected Modules_Security_UserControls_SecuritySettings SecuritySettings2 = null;
  protected Modules_Security_Wizard_SecuritySettingsWizard SecuritySettings1 = null;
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
  protected void Page_Load(object sender, EventArgs e)
  {
    bool hasWriteAccess = false;
    WindowsVistaImpersonation identity = new WindowsVistaImpersonation();
    try
    {
      // Impersonation is undone in finally, so it ends even if reading the configuration throws.
      // An UnauthorizedAccessException counts as no write access; other exceptions still
      // propagate.
      identity.Impersonate();

      txtProviderName.Text = LocationString;
      //check for the authority to edit web.config file. We need this because anonymous user even has "Write" access for administrator role.
      hasWriteAccess = ESRI.ArcGIS.Manager.Security.WebConfigHelper.CanEditWebConfig(AGSInstanceUtil.GetWebApplicationForSecurityDirectory());
    }
    catch (System.UnauthorizedAccessException)
    {
      hasWriteAccess = false;
    }
    finally
    {
      identity.UndoImpersonation();
    }
    // Returning false from OnClientClick stops the button from posting back, so the wizard can't
    // be started.
    if (!hasWriteAccess)
      btnLaunchSecuritySettingsWizard.OnClientClick = "SecurityWizard.ShowUnAuthorizedDialog();return false;";
  }
  /// <summary>
  /// Publishes the provider textbox's client id to script only on full page loads, not on callbacks
  /// or partial async postbacks.
  /// </summary>
  protected void Page_PreRender(object sender, EventArgs e)
  {
    if (!(Page.IsCallback || ScriptManager.GetCurrent(Page).IsInAsyncPostBack))
    {
      string script = string.Format("txtProviderNameClientID = '{0}';", txtProviderName.ClientID);
      ScriptManager.RegisterStartupScript(this, this.GetType(), "ClientIDs", script, true);
    }
  }
  protected override string PageTitle
  {
    get { return Resources.ManagerResources.SecuritySettingsHeader; }
  }

  /// <summary>
  /// No membership or role provider means the WindowsUsersAndGroups text. The same provider for
  /// both gives its name plus UsersAndGroups for Windows or UsersAndRoles otherwise. Different
  /// providers give "member Users And role Groups/Roles", with Groups chosen only when the role
  /// provider is Windows.
  /// </summary>
  public string LocationString
  {
    get
    {
      //unsecured mode
      if (string.IsNullOrEmpty(MemberProviderName) && string.IsNullOrEmpty(RoleProviderName))
        return Resources.ManagerResources.WindowsUsersAndGroups;

      //Both member provider and role provider are the same
      if (MemberProviderName == RoleProviderName)
      {
        string memberOrGroup = (RoleProviderName == Resources.ManagerResources.Windows) ? Resources.ManagerResources.UsersAndGroups : Resources.ManagerResources.UsersAndRoles;
        return MemberProviderName + " " + memberOrGroup;
      }

      //members from 1 member provider, roles from another role provider
      string roleProvider = RoleProviderName + " ";
      roleProvider += (RoleProviderName == Resources.ManagerResources.Windows) ? Resources.ManagerResources.Groups : Resources.ManagerResources.Roles;

      return MemberProviderName + " " + Resources.ManagerResources.Users + " " + Resources.ManagerResources.And + " " + roleProvider;
    }
  }

  /// <summary>
  /// Maps the default membership provider name to a display name by case-insensitive substring.
  /// "sql" is checked first, so a name holding both "sql" and "win" shows as SQL Server. Other
  /// names are returned as they stand, and a missing provider gives "".
  /// </summary>
  public string MemberProviderName
  {
    get
    {
      string memberProvider = WebConfigHelper.GetDefaultProviderForMembership(AGSInstanceUtil.GetWebApplicationForSecurityDirectory());
      if (string.IsNullOrEmpty(memberProvider))
        return "";

      if (memberProvider.ToLower().Contains("sql"))
        return Resources.ManagerResources.SQLServer;

      if (memberProvider.ToLower().Contains("win"))
        return Resources.ManagerResources.Windows;

      return memberProvider;
    }
  }

  /// <summary>
  /// Same mapping as MemberProviderName, applied to the default role provider.
  /// </summary>
  public string RoleProviderName
  {
    get
    {
      string roleProvider = WebConfigHelper.GetDefaultProviderForRoles(AGSInstanceUtil.GetWebApplicationForSecurityDirectory());
      if (string.IsNullOrEmpty(roleProvider))
        return "";

      if (roleProvider.ToLower().Contains("sql"))
        return Resources.ManagerResources.SQLServer;

      if (roleProvider.ToLower().Contains("win"))
        return Resources.ManagerResources.Windows;

      return roleProvider;
    }
  }

  protected override string MenuItemId
  {
    get
    {
      return "Settings";
    }
  }
}
