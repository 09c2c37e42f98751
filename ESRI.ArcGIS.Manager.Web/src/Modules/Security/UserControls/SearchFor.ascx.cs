/*
 * Provides the search bar for the list views: on full loads it wires the find button, the find-all
 * label and the Enter key to client search functions. Its Enabled and Visible properties push
 * their value straight onto the child controls.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using ESRI.ArcGIS.Manager.Security;
using ESRI.ArcGIS.Manager.Framework;
using ESRI.ArcGIS.Manager.Security.Controls;
using ESRI.ArcGIS.Manager.Resources;

public partial class Modules_Security_UserControls_SearchFor : System.Web.UI.UserControl
{
    protected void Page_PreRender(object sender, EventArgs e)
    {
        if (Page.IsCallback || ScriptManager.GetCurrent(this.Page).IsInAsyncPostBack)
            return;

        // Returns false so the button runs the client search and does not post back.
        btnFind.OnClientClick = string.Format("search('{0}');return false;", tbSearchString.ClientID);
        // btnFindAll is a Label, so the handler goes on a raw onclick attribute; search(null) asks
        // for every entry.
        btnFindAll.Attributes["onclick"] = "search(null);return false;";
        tbSearchString.Attributes["onkeypress"] = string.Format("return onEnter(event, '{0}');", tbSearchString.ClientID);
    }

    public bool Enabled
    {
        set
        {
            m_enabled = value;
            UpdateControls(value);
        }
        get
        {
            // Returns the last value set, not the current state of the children.
            return m_enabled;
        }
    }

    /// <summary>
    /// This hides the inherited Visible rather than overriding it, so only callers typed as this
    /// class reach ShowControls, and the user control itself stays visible.
    /// </summary>
    public bool Visible
    {
        set
        {
            m_visible = value;
            ShowControls(value);
        }
        get
        {
            return m_visible;
        }
    }

    private void UpdateControls(bool enabled)
    {
        btnFind.Enabled = enabled;
        btnFindAll.Enabled = enabled;
        tbSearchString.Enabled = enabled;
    }

    private void ShowControls(bool visible)
    {
        tblActionBar.Visible = visible;
        btnFind.Visible = visible;
        btnFindAll.Visible = visible;
        tbSearchString.Visible = visible;
    }

    #region Data Members

    bool m_enabled = true;
    bool m_visible = true;

    #endregion Data Members
}
