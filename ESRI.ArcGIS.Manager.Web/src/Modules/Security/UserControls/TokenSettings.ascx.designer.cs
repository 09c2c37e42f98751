using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using ESRI.ArcGIS.Manager.Framework.Controls;

public partial class Modules_Security_UserControls_TokenSettings
{
    protected Button btnLaunchTokenSettingsModalPopup;
    protected CallbackButton btnSaveTokenSettings;
    protected CallbackButton btnEnableTokens;
    protected CallbackButton loadTokenSettings;
    protected Label Label1;
    protected CheckBox chkUseToken;
    protected HtmlInputButton btnTokenSettings;
    protected Label Label3;
    protected Label Label7;
    protected Label Label2;
    protected Label Label4;
    protected Label lblTokenWindow;
    protected DropDownList ddlShortTokenTime;
    protected Panel ShortTokenPanel;
    protected Label lblMinutes;
    protected Label Label5;
    protected DropDownList ddlLongTokenTime;
    protected Panel LongTokenPanel;
    protected Label Label6;
    protected Label Label8;
    protected TextBox txtSharedKey;
    protected Panel SharedKeyPanel;
    protected Button btnOk;
    protected Button btnCancel;
    protected Label lblTMessage;
    protected HtmlTable Table1;
    protected Panel TokenSettingsDialog;
    protected Label lblMessage;
    protected Panel ErrorMessage;
    protected AjaxControlToolkit.ModalPopupExtender LaunchTokenSettingsModalPopupExtender;
}
