using System;
using System.Web.Configuration;
using System.Web.Security;
using ESRI.ArcGIS.Manager.Framework;
using ESRI.ArcGIS.Manager.ServerManager;

/// <summary>
/// The Manager's start (~/Login.aspx): logs a GIS server administrator on to a GIS server. The
/// server must answer (ServerManagerFactoryHelper.TryServerConnection) and the account must log on
/// to it as an administrator; then the session holds the server ("ArcGISServer"), the modules'
/// log-in actions (appSettings "ModuleLogInActions", type names separated by ';') run, and the
/// user goes on to the shell.
/// </summary>
public class Manager_Login : System.Web.UI.Page
{
    /// <summary>
    /// Why the last log-in failed, shown on the page.
    /// </summary>
    protected string Message = string.Empty;

    protected void Page_Load(object sender, EventArgs e)
    {
        if (Request.HttpMethod != "POST")
            return;
        string server = (Request.Form["server"] ?? string.Empty).Trim();
        string user = (Request.Form["user"] ?? string.Empty).Trim();
        string password = Request.Form["password"] ?? string.Empty;
        string domain = null;
        int slash = user.IndexOf('\\');
        if (slash >= 0)
        {
            domain = user.Substring(0, slash);
            user = user.Substring(slash + 1);
        }

        try
        {
            if (!new ServerManagerFactoryHelper().TryServerConnection(server))
                throw new NoSOMConnectionException();
        }
        catch (Exception ex)
        {
            Message = ex.Message;
            return;
        }
        if (!AGSAdminAuthHelper.IsUserIn_agsadmin_Group(user, domain, password, server))
        {
            Message = Resources.ManagerResources.InvalidUserPassword;
            return;
        }

        Session["ArcGISServer"] = server;
        FIPSCompliantIdentity identity = new FIPSCompliantIdentity(user, password, domain);
        foreach (string typeName in (WebConfigurationManager.AppSettings["ModuleLogInActions"] ?? string.Empty).Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            ((IModuleLogInActions)Activator.CreateInstance(Type.GetType(typeName.Trim(), true))).PerformLogInActions(identity);
        FormsAuthentication.RedirectFromLoginPage(string.IsNullOrEmpty(domain) ? user : domain + "\\" + user, false);
    }
}
