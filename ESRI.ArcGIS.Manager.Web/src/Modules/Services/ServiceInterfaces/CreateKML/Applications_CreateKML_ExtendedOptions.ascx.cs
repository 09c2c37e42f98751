/*
 * Builds the Extended Options tab of the KML creation wizard. On the first request Page_Load fills
 * the time and view refresh-mode drop-downs and hooks their onchange attributes to client-side
 * functions. On every full render, Page_PreRender publishes the generated client IDs of the tab's
 * inputs as global JavaScript variables so that client script can find them. The two handlers
 * share nothing beyond the page's controls. The script block needs a ScriptManager on the page,
 * because its result is used without a null check.
 */
using System;
using System.Web;
using System.Web.Profile;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Resources;
using ESRI.ArcGIS.Manager.Framework;
using ASP;
using ESRI.ArcGIS.Manager.Framework.WebControls;
using ESRI.ArcGIS.Manager.Web.SeamlessPage;
using ESRI.ArcGIS.Manager.Web.Diagnostics;
using ESRI.ArcGIS.Manager.Web.Security;
using ESRI.ArcGIS.Manager.Web;
using ESRI.ArcGIS.Manager.Web.Theme;
using ESRI.ArcGIS.Manager.ServerManager;
using ESRI.ArcGIS.Manager.Framework.Controls;
using ESRI.ArcGIS.Manager.Common.Model.ViewModel;
using ESRI.ArcGIS.Manager.ServerManager.Wizards;

/// <summary>
/// User Control to that displays the UI for the Extended Options tab
/// </summary>
public partial class Applications_CreateKML_ExtendedOptions : System.Web.UI.UserControl
{

    /// <summary>
    /// Casts the request's profile to DefaultProfile, so an InvalidCastException results if the
    /// configured profile is of another type.
    /// </summary>
    protected DefaultProfile Profile
    {
        get { return (DefaultProfile)Context.Profile; }
    }

    /// <summary>
    /// Casts the running application object to global_asax in the same way, and throws if the cast
    /// does not hold.
    /// </summary>
    protected global_asax ApplicationInstance
    {
        get { return ((global_asax)(Context.ApplicationInstance));  }
    }


    /// <summary>
    /// Page Load event handler
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        // Runs only on the initial request, so a postback does not append a second copy of each
        // drop-down item.
        if (!IsPostBack)
        {
            LoadDropDowns();
        }
    }

    /// <summary>
    /// Inform the client about all the ids of control and their js variable names
    /// </summary>
    protected void Page_PreRender(object sender, System.EventArgs e)
    {
        // Only when we are not in a callback
        if (!this.Page.IsCallback && !ScriptManager.GetCurrent(this.Page).IsInAsyncPostBack)
        {
            // Each {n} placeholder is matched by position to the argument list below, so adding or
            // reordering a variable means changing both. The script names txtHostNameID and
            // lstTimeRefreshModeID are filled from txtHostMachine and lstRefreshMode.
            string clientIdsScriptFormat = @"var txtTimeHourID = '{0}';
                                  var txtTimeMinsID = '{1}';
                                  var txtTimeSecsID = '{2}';
                                  var txtViewHourID = '{3}';
                                  var txtViewMinsID = '{4}';
                                  var txtViewSecsID = '{5}';
                                  var txtViewBoundScaleID = '{6}';
                                  var cbFlyToViewID = '{7}';
                                  var cbSupressSnippetID = '{8}';
                                  var txtHostNameID = '{9}';
                                  var lstViewRefreshModeID = '{10}';
                                  var lstTimeRefreshModeID = '{11}';
                                  ";

            string clientids = String.Format(clientIdsScriptFormat, this.txtTimeHour.ClientID,
                                                            this.txtTimeMins.ClientID,
                                                            this.txtTimeSecs.ClientID,
                                                             this.txtViewHour.ClientID,
                                                            this.txtViewMins.ClientID,
                                                            this.txtViewSecs.ClientID,
                                                            this.txtViewBoundScale.ClientID,
                                                            this.cbFlyToView.ClientID,
                                                            this.cbSupressSnippet.ClientID,
                                                            this.txtHostMachine.ClientID,
                                                            this.lstViewRefreshMode.ClientID,
                                                            this.lstRefreshMode.ClientID
                                                            );

            // The fixed key ClientIDs, together with this control's type, means a second
            // registration with the same key and type in one request is ignored, and passing true
            // wraps the text in script tags.
            ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "ClientIDs", clientids, true);
        }
    }


    /// <summary>
    /// Load the set of DropDownLists for this tab.
    /// </summary>
    private void LoadDropDowns()
    {
        // Values such as onChange, onInterval and onExpire are what the form submits and what
        // client script reads, while the visible text comes from localized ManagerResources
        // strings.
        this.lstRefreshMode.Items.Add(new ListItem(ManagerResources.Once, "onChange"));
        lstRefreshMode.Items.Add(new ListItem(ManagerResources.Periodically, "onInterval"));
        lstRefreshMode.Items.Add(new ListItem(ManagerResources.OnExpiration, "onExpire"));
        // The attribute is rendered into the select element's markup, so TimeRefreshModeChanged
        // must be defined in the page's client script.
        this.lstRefreshMode.Attributes["onchange"] = "TimeRefreshModeChanged(this);";

        // No selection is set here, so Never, the first item added, is the one shown selected by
        // default.
        this.lstViewRefreshMode.Items.Add(new ListItem(ManagerResources.Never, "never"));
        lstViewRefreshMode.Items.Add(new ListItem(ManagerResources.OnRequest, "onRequest"));
        lstViewRefreshMode.Items.Add(new ListItem(ManagerResources.AfterCameraStops, "onStop"));
        lstViewRefreshMode.Items.Add(new ListItem(ManagerResources.WhenRegionInView, "onRegion"));

        this.lstViewRefreshMode.Attributes["onchange"] = "ViewRefreshModeChanged(this);";
    }

}
