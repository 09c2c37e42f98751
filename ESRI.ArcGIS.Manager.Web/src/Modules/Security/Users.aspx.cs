/*
 * Shows the security users list page with its title and menu id; it has no server-side load logic.
 * The add/edit page returns here after a save or cancel.
 */
using System;
using ESRI.ArcGIS.Manager.Framework;

public partial class Security_Users : ESRI.ArcGIS.Manager.ServerManager.ManagerWebPage
{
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

    protected void Page_Load(object sender, EventArgs e)
    {
    }    

    #endregion

    #region Properties

    protected override string MenuItemId
    {
        get
        {
            // Shares the "Users" id with the add/edit user page.
            return "Users";
        }
    }

    protected override string PageTitle
    {
        get { return Resources.ManagerResources.SecurityUsersHeader; }
    }
    #endregion
}
