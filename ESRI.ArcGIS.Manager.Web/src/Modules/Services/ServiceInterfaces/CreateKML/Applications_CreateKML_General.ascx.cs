/*
 * Code-behind for the General tab of the KML creation wizard. Its Validate handler answers the
 * Next button's callback by sending back a script that shows an error message in the wizard.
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
/// User Control to that displays the UI for the General tab
/// </summary>
public partial class Applications_CreateKML_General : System.Web.UI.UserControl
{

    protected DefaultProfile Profile
    {
        get { return (DefaultProfile)Context.Profile; }
    }

    protected global_asax ApplicationInstance
    {
        get { return ((global_asax)(Context.ApplicationInstance));  }
    }


    protected void Page_Load(object sender, EventArgs e)
    {
 
    }

    /// <summary>
    /// Event handler for the Next button click in the General tab wizard page.
    /// </summary>
    protected void Validate(object sender, EventArgs e)
    {
        // The sender is assumed to be a CallbackButton, and any other sender leaves btn null so
        // that the Add call below throws.
        CallbackButton btn = sender as CallbackButton;
        // The resource text is escaped for JavaScript because it is embedded inside single quotes
        // in the script string built next.
        string errMsg = Utility.MakeStringJavascriptSafe(ManagerResources.CreateKMLErrMsg1);

        string certSubmitScript = String.Format("KmlWizard.SetResultMsg('{0}');", errMsg);

        // No condition is checked, so every invocation returns the same message script for the
        // client to run when the callback completes.
        btn.CallbackResults.Add(new CallbackResult(null, null, "javascript", new object[] { certSubmitScript }));
    }

}
