/*
 * Wraps a repeater that lists providers: the owner sets DataSource, optionally sets an
 * ItemTemplate, then calls DataBind, which binds only the repeater.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using ESRI.ArcGIS.Manager.Framework;

public partial class Modules_Security_UserControls_ProviderSettingsList : System.Web.UI.UserControl
{
    protected void Page_PreRender(object sender, EventArgs e)
    {
    }

    public bool SaveSettings()
    {
        return true;
    }

    /// <summary>
    /// The setter stores the list and hands it to the repeater; nothing renders until DataBind is
    /// called.
    /// </summary>
    public List<ProviderListItem> DataSource
    {
        get
        {
            return m_providers;
        }
        set
        {
            m_providers = value;
            this.ProviderListGridView.DataSource = value;
        }
    }

    public string ServiceName
    {
        get
        {
            return m_serviceName;
        }
        set
        {
            m_serviceName = value;
        }
    }
    public ITemplate ItemTemplate
    {
        set { this.ProviderListGridView.ItemTemplate = value; }
    }
    /// <summary>
    /// Overrides the control's own binding so that only the repeater is bound, not the control as a
    /// whole.
    /// </summary>
    public override void DataBind()
    {
        this.ProviderListGridView.DataBind();
    }

    #region Data Members
    /// <summary>
    /// ServiceName is only stored and returned here; m_providers stays null until DataSource is
    /// set.
    /// </summary>
    private string m_serviceName = string.Empty;
    private List<ProviderListItem> m_providers = null;
    #endregion Data Members
}
