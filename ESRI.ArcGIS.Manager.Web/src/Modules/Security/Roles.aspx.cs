/*
 * Code-behind for the roles list page: the list itself lives in the rolesListView user control,
 * and this class only supplies the typed profile and application accessors, the page title and the
 * "Roles" menu entry.
 */
using System.Web;
using System.Web.UI;
using System.Web.Profile;
using ASP;
using ESRI.ArcGIS.Manager.ServerManager;

public partial class Security_Roles : ManagerWebPage
{
  protected System.Web.UI.HtmlControls.HtmlHead Head1 = null;
  protected System.Web.UI.ScriptManager ScriptManager1 = null;
  protected Security_UserControls_RolesCollapsibleListView rolesListView = null;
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
  protected override string MenuItemId
  {
    get
    {
      return "Roles";
    }
  }
  protected override string PageTitle
  {
    get { return Resources.ManagerResources.SecurityRolesHeader; }
  }
}
