/*
 * Code-behind for a settings page that shows and changes the account stored as the identity of the
 * first server entry in the services configuration, and also returns a map account key to the
 * browser. On the first request, Page_Load decodes the stored identity into a Domain\User string
 * for display and rewrites the configuration file while impersonating. btnChange_Click unlocks the
 * account fields, and SaveSettings writes new credentials only after a test logon with them
 * succeeds. GetVEAccountDetails answers a client callback: it checks that the caller is a local
 * Administrator and in the agsadmin group before asking the server manager for the key, and it
 * replies with JavaScript.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using ESRI.ArcGIS.Manager.Framework;
using ESRI.ArcGIS.Manager.Framework.Controls;
using System.DirectoryServices;
using System.Security.Principal;
using ESRI.ArcGIS.Manager.ServerManager;
using System.Drawing;
using ESRI.ArcGIS.ADF;

public class Modules_Services_Settings : ManagerWebPage, System.Web.SessionState.IRequiresSessionState
{
    #region Page Controls

    protected ScriptManager ScriptManager1;
    /// <summary>
    /// Raises the callback handled by GetVEAccountDetails; the arguments it sends are read under
    /// the keys "uName" and "password".
    /// </summary>
    protected CallbackButton btnGetVEAccountDetails;
    protected System.Web.UI.WebControls.Label Label6;
    protected System.Web.UI.WebControls.Label lblReEnterPrompt;
    protected System.Web.UI.WebControls.Label lblVEUserName;
    protected System.Web.UI.WebControls.TextBox txtVEUserName;
    protected System.Web.UI.WebControls.Label lblVEUserNameHelp;
    protected System.Web.UI.WebControls.Label lblVEPassword;
    protected System.Web.UI.WebControls.TextBox txtVEPassword;
    protected System.Web.UI.WebControls.Label Label5;
    protected System.Web.UI.WebControls.Label lblBingMapsKeyDisplay;
    protected System.Web.UI.WebControls.Image imgProgressBar;
    protected System.Web.UI.WebControls.Button btnVEOk;
    protected System.Web.UI.WebControls.Button btnVEClose;
    protected System.Web.UI.WebControls.Panel VEAccountPanel;
    protected AjaxControlToolkit.ModalPopupExtender VEAccountPanelExtender;
    protected System.Web.UI.WebControls.Label Label2;
    protected System.Web.UI.WebControls.Label Label3;
    protected System.Web.UI.WebControls.Label UserNameLabel;
    /// <summary>
    /// Starts disabled; btnChange_Click enables it, and SaveSettings treats the enabled state as
    /// the signal that new credentials were entered.
    /// </summary>
    protected System.Web.UI.WebControls.TextBox txtUserName;
    protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator1;
    protected System.Web.UI.WebControls.LinkButton btnChange;
    protected System.Web.UI.WebControls.Label PasswordLabel;
    protected System.Web.UI.WebControls.TextBox txtPassword;
    protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator2;
    /// <summary>
    /// Hidden until btnChange_Click makes it visible, so a password can only be typed after the
    /// user asks to change the account.
    /// </summary>
    protected System.Web.UI.HtmlControls.HtmlTableRow rowPassword;
    protected System.Web.UI.WebControls.Literal FailureText;
    protected System.Web.UI.WebControls.Button btnOK;
    protected System.Web.UI.WebControls.Button btnCancel;
    protected System.Web.UI.WebControls.Label Label1;
    protected System.Web.UI.WebControls.Label lblSubHeading;
    protected System.Web.UI.WebControls.LinkButton lnkDummyLaunchVEAccountDialog;
    protected System.Web.UI.WebControls.LinkButton lnkLaunchVEAccountDialog;
    protected System.Web.UI.HtmlControls.HtmlForm form1;

    #endregion

    #region Private Member Variables

    /// <summary>
    /// Casts Context.ApplicationInstance to the site's global application class so its members are
    /// available with their concrete type.
    /// </summary>
    protected ASP.global_asax ApplicationInstance
    {
        get
        {
            return (ASP.global_asax)Context.ApplicationInstance;
        }
    }

    /// <summary>
    /// Casts Context.Profile to DefaultProfile for typed access to the current user's profile.
    /// </summary>
    protected System.Web.Profile.DefaultProfile Profile
    {
        get
        {
            return (System.Web.Profile.DefaultProfile)Context.Profile;
        }
    }

    #endregion
    #region Page Event handler Methods
    protected void Page_Load(object sender, EventArgs e)
    {
        // Runs only on the first, non-asynchronous request, so a postback never overwrites what
        // the user typed into txtUserName.
        if (!IsPostBack && !ScriptManager1.IsInAsyncPostBack)//Just being extra careful w.r.t async postbacks
        {
            //open a WindowsImpersonation object to run the methods under
            WindowsVistaImpersonation vistaImpersonation = new WindowsVistaImpersonation();
            try
            {
                // Reads only the first configured server; an encoded identity such as one for
                // domain "CORP" and user "gis" is shown as "CORP\gis".
                string encodedArcGISServerAccount = ESRI.ArcGIS.ADF.Manager.Configuration.ServicesConfig.Current.GISServers[0].Identity.EncodedString;
                FIPSCompliantIdentity currentIdentity = FIPSCompliantIdentity.FromString(encodedArcGISServerAccount);
                txtUserName.Text = currentIdentity.Domain + "\\" + currentIdentity.UserName;

                // Impersonation starts only after the identity is read, so it covers just the file
                // write.
                vistaImpersonation.Impersonate();

                //save the file to disk
                ESRI.ArcGIS.ADF.Manager.Configuration.ServicesConfig.SaveCurrentConfig();
            }
            catch (UnauthorizedAccessException)
            {
                // The finally block still undoes impersonation when this redirect ends the
                // request.
                Response.Redirect("~/InsufficientPrivileges.aspx?resource=ManagerResources&msgid=UnableToAccessServicesConfigFile");
            }
            finally
            {
                vistaImpersonation.UndoImpersonation();
            }
        }
    }
    #endregion

    #region Server Operations

    #region btnChange_Click
    /// <summary>
    /// Enables editing of the account; nothing is saved until btnOK_Click calls SaveSettings.
    /// </summary>
    protected void btnChange_Click(object sender, EventArgs e)
    {
        txtUserName.Enabled = true;
        rowPassword.Visible = true;
    }
    #endregion

    #region btnOK_Click
    protected void btnOK_Click(object sender, EventArgs e)
    {
        // Redirects only on success; on failure the page stays and FailureText holds the reason.
        if (SaveSettings())
            Response.Redirect("~/Modules/Services/OrganizeServices.aspx");
    }

    /// <summary>
    /// Returns true without doing anything when the account field is still disabled. It returns
    /// false after writing a message to FailureText when the test logon fails or the configuration
    /// file cannot be written.
    /// </summary>
    public bool SaveSettings()
    {
        //user has entered and wants to save settings - make sure it is valid
        if (txtUserName.Enabled)
        {
            string userName = txtUserName.Text;
            string domain = String.Empty;

            //retrieve Domain\Account
            int i = userName.IndexOf('\\');
            // Splits at the first backslash: "CORP\gis" gives domain "CORP" and user "gis", and
            // "gis" alone leaves the domain empty.
            if (i > -1)
            {
                domain = userName.Substring(0, i);
                userName = userName.Substring(i + 1);
            }
            
            //retrive password
            string password = txtPassword.Text;

            //can only save the account if it is a valid account
            Impersonation imp = new Impersonation();
            // A successful logon with the typed credentials is the only check that the account
            // exists and the password is right; it is undone at once because it serves only as
            // validation.
            if (imp.Impersonate(userName, password, domain))
            {
                imp.UndoImpersonation();

                //open a WindowsImpersonation object to run the methods under
                WindowsVistaImpersonation vistaImpersonation = new WindowsVistaImpersonation();
                vistaImpersonation.Impersonate();
                try
                {
                    // The new identity is encoded and replaces the first server's identity, then
                    // the whole configuration is written to disk under impersonation.
                    FIPSCompliantIdentity rAccount = new FIPSCompliantIdentity(userName, password, domain);
                    ESRI.ArcGIS.ADF.Manager.Configuration.ServicesConfig.Current.GISServers[0].Identity.EncodedString = rAccount.ToString();

                    //save the file to disk
                    ESRI.ArcGIS.ADF.Manager.Configuration.ServicesConfig.SaveCurrentConfig();                  
                }
                catch (UnauthorizedAccessException)
                {
                    FailureText.Text = Resources.ManagerResources.UnableToAccessServicesConfigFile;
                    return false;
                }
                finally
                {
                    vistaImpersonation.UndoImpersonation();
                }
            }
            else
            {
                FailureText.Text = Resources.ManagerResources.InvalidUserPassword;
                return false;
            }
        }
        return true;
    }
    #endregion
    #region GetVEAccountDetails

    /// <summary>
    /// The Domain\User split is the same one SaveSettings uses. The checks run in order, first
    /// Administrator rights, then agsadmin membership, then the key lookup, and each failed check
    /// adds one failure script and stops.
    /// </summary>
    protected void GetVEAccountDetails(object sender, EventArgs e)
    {
        CallbackButton cButton = sender as CallbackButton;
        string userName = cButton.CallbackArguments["uName"];
        string password = cButton.CallbackArguments["password"];

        string domain = string.Empty;

        //retrieve Domain\Account
        int i = userName.IndexOf('\\');
        if (i > -1)
        {
            domain = userName.Substring(0, i);
            userName = userName.Substring(i + 1);
        }

        //if either not a valid user or an administrator, do not go past this point
        if (!isValidAdminUserAccount(userName, domain, password))
        {
            cButton.CallbackResults.Add(createVEOperationFailResponse(Resources.ManagerResources.NotAnAdminAccount));
            return;
        }

        if (!(AGSAdminAuthHelper.IsUserIn_agsadmin_Group(userName, domain, password, ServerManagerFactory.GetSOMServerHost())))
        {
            cButton.CallbackResults.Add(createVEOperationFailResponse(Resources.ManagerResources.NotAnAgsAdminAccount));
            return;
        }

        IArcGISServerManager agsmgr = ServerManagerFactory.GetArcGISServerManager();
        string veBingKey = String.Empty;
        int retCode = 0;
        // Return code 0 sends the key back, codes 1 to 4 each send their own failure message, and
        // any other code adds no callback result.
        agsmgr.GetVEAccountDetails(out retCode, out veBingKey);
        if (retCode == 0)
            cButton.CallbackResults.Add(createVEOperationSuccessResponse(veBingKey));
        else if (retCode == 1)
            cButton.CallbackResults.Add(createVEOperationFailResponse(Resources.ManagerResources.BingMapsKeyNotFound));
        else if(retCode == 2)
            cButton.CallbackResults.Add(createVEOperationFailResponse(Resources.ManagerResources.BingMapsKeyExpired));
        else if (retCode == 3)
            cButton.CallbackResults.Add(createVEOperationFailResponse(Resources.ManagerResources.BingMapsKeyDecryptFailed));
        else if (retCode == 4)
            cButton.CallbackResults.Add(createVEOperationFailResponse(Resources.ManagerResources.BingMapsKeyUnknownError));
    }

    /// <summary>
    /// Returns true only when the token provider reports an administrator and a WindowsPrincipal
    /// built from the same token confirms the built-in Administrator role.
    /// </summary>
    private bool isValidAdminUserAccount(string userName, string domain, string password)
    {
        bool isAdmin = false;
        IntPtr loginToken = IntPtr.Zero;
        
        try
        {
            loginToken = WindowsTokenProvider.GetWindowsTokenForUser(userName, domain, password, out isAdmin);
            if (isAdmin)
            {
                System.Security.Principal.WindowsIdentity id = new System.Security.Principal.WindowsIdentity(loginToken);
                System.Security.Principal.WindowsPrincipal adminPrincipal = new System.Security.Principal.WindowsPrincipal(id);
                isAdmin = adminPrincipal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
            }
        }
        catch
        {
        }
        finally
        {
            // Releases the token on every path, including when no token was obtained and it is
            // still IntPtr.Zero.
            WindowsTokenProvider.ReleaseWindowsToken(loginToken);
        }

        return isAdmin;
    }

    private CallbackResult createVEOperationSuccessResponse(string key)
    {
        // Builds a client script that calls showVEOperationSuccess, with the key passed as a
        // single-quoted string argument.
        return CallbackResult.CreateJavaScript(string.Format("showVEOperationSuccess('{0}');", key));
    }

    private CallbackResult createVEOperationFailResponse(string message)
    {
        // Escapes single quotes so a message such as "can't" becomes "can\'t" and the JavaScript
        // string literal stays closed.
        return CallbackResult.CreateJavaScript(string.Format("showVEOperationFailure('{0}');", message.Replace("'","\\'")));
    }
    #endregion
    #endregion

    /// <summary>
    /// Leaves the page without calling SaveSettings, so unsaved changes to the account are dropped.
    /// </summary>
    protected void btnCancel_Click(object sender, EventArgs e)
    {
        Response.Redirect("~/Modules/Services/OrganizeServices.aspx");
    }
}
