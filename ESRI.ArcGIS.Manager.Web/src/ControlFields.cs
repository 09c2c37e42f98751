// The controls that the markup (instance/Manager) declares for the code-behind classes that have
// no designer file of their own: the fields their code uses, typed as the markup declares them.
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using ESRI.ArcGIS.Manager.Framework;
using ESRI.ArcGIS.Manager.Framework.Controls;

public partial class Manager_Framework_Permissions
{
    /// <summary>
    /// Each field's name must equal the ID of a runat=server control in that class's markup. While
    /// building the page, ASP.NET assigns that control to the field, and a field with no matching
    /// ID stays null.
    /// </summary>
    protected Panel DialogTitlePanel, EnableSecurityPanel, SecurityDisabledMessage, AllowedRolesPanel, AvailableRolesPanel;
    protected CheckBox chkEnableApplicationSecurity;
    protected RadioButton rbLocal, rbDomain;
    protected HtmlTableRow domainBar, MessageRow;
    /// <summary>
    /// HtmlSelect, HtmlInputButton and HtmlTableRow fields come from plain HTML elements marked
    /// runat=server, not from asp: controls.
    /// </summary>
    protected HtmlSelect lstAvailableRoles, lstAllowedRoles;
    protected HtmlInputButton btnAdd, btnRemove;
    protected Label lblPErrorMessage;
    protected Button btnLaunchPermissionsModalPopup, btnLaunchWarningModalPopup;
    /// <summary>
    /// CallbackButton is not a System.Web type; it resolves through the two imported
    /// ESRI.ArcGIS.Manager.Framework namespaces, as TreeViewPlus does further down.
    /// </summary>
    protected CallbackButton loadPermissions, btnSavePermissions, btnUpdateView;
}

public partial class GISServer_ViewHostMachines
{
    protected LinkButton cmdDeleteMachines;
    protected Panel HostMachinesListingPanel;
    protected Button btnOk;
}

public partial class GISServer_ViewLogFiles
{
    protected DropDownList ddlMessageOptions, ddlLevel, ddlHost, ddlConfiguration, ddlLogLevel;
    protected CheckBoxList cblColumns;
    protected Button btnRefresh;
    protected Panel LogRecordsListingPanel;
    protected TextBox txtLogFilePath, txtLogFileSize;
}

public partial class Security_AddUser
{
    protected TextBox txtUserName, txtEmail, txtPassword, txtVerifyPassword, txtSecurityQuestion, txtSecurityAnswer;
    /// <summary>
    /// MessageRow and the list and button names here repeat those of Manager_Framework_Permissions.
    /// Each partial class gets its own fields, so the names do not clash.
    /// </summary>
    protected HtmlTableRow PasswordRow, VerifyPasswordRow, SecurityQuestionRow, SecurityAnswerRow, IsUserLockedOutRow, MessageRow;
    protected Label lblVerifyPass, lblLocked, lblMessage;
    protected HtmlSelect lstAvailableRoles, lstAssignedRoles;
    protected HtmlInputButton btnAdd, btnRemove;
    protected Button btnOK;
    /// <summary>
    /// On postback, each HtmlInputHidden's Value holds what the browser sent for that hidden input.
    /// </summary>
    protected HtmlInputHidden listBox1Values, listBox2Values;
}

public partial class Security_UserControls_UserCollapsibleListView
{
    protected HyperLink cmdAddUser;
    protected HtmlTableRow cmdBar, domainBar;
    /// <summary>
    /// Typed as the user control's own class rather than UserControl, so this code can reach that
    /// control's members directly.
    /// </summary>
    protected Modules_Security_UserControls_SearchFor SearchPanel;
    protected RadioButton rbLocal, rbDomain;
    protected Repeater dtlUsers;
    protected Panel UsersPanel, ErrorMessage;
    protected Label lblErrMsg;
    protected CallbackButton cbtnDelete, cbtnSearch, btnSwitchPageNumber;
}

public partial class Modules_Security_Wizard_SecuritySMTPSettings
{
    protected CallbackButton btnTestCB;
}

public partial class Modules_Security_Wizard_SecuritySQLSettings
{
    protected CallbackButton btnConnectServer;
    protected Panel pnlDatabases;
}

public partial class Modules_Security_Wizard_SecuritySettingsWizard
{
    protected Button btnLaunchSecuritySettingsWizard, btnPrevious, btnNext, btnFinish, btnCancel, btnLaunchUnAuthorizedDialog;
    protected CallbackButton btnFinishWizard;
}

public partial class Modules_Security_Wizard_SecurityStoreType
{
    /// <summary>
    /// The same user control class serves here and in the Windows settings step, under a different
    /// ID in each.
    /// </summary>
    protected Modules_Security_UserControls_ProviderSettingsList MembershipProviderList;
}

public partial class Modules_Security_Wizard_SecurityWindowsSettings
{
    protected Modules_Security_UserControls_ProviderSettingsList RoleProviderList;
}

public partial class Services_OrganizeServices
{
    /// <summary>
    /// The ModalPopupExtender fields in this class and in Applications_ManageKMLNetworkLinks need a
    /// ScriptManager on the page, declared in both as ScriptManager1.
    /// </summary>
    protected ScriptManager ScriptManager1;
    protected Label CurrentFolder, lblErrFolderName;
    protected Image imgDropDown, imgFolderPermissions, imgPermissionsContextMenu;
    protected Panel pnlDropdown, ServicesPanel;
    protected Repeater lstFolders;
    protected LinkButton cmdDeleteFolder, cmdDelete, cmdPermissions;
    protected DropDownList ddlProtocols;
    protected TextBox txtNewFolder;
    protected CallbackButton btnNewFolderOkCallback;
    /// <summary>
    /// The AjaxControlToolkit namespace is not imported, so the extender types here and in
    /// Applications_ManageKMLNetworkLinks are written with it.
    /// </summary>
    protected AjaxControlToolkit.ModalPopupExtender NewFolderPopupExtender;
}

public partial class Applications_CreateKML
{
    protected HtmlGenericControl divNoServices, wizard;
    /// <summary>
    /// Typed as Applications_CreateKML_ServicesAndLayers, whose own fields are declared at the end
    /// of this file, so its controls are reachable through this field.
    /// </summary>
    protected Applications_CreateKML_ServicesAndLayers ServicesAndLayers;
    protected Button btnPrevious, btnNext, btnFinish;
    protected CallbackButton btnFinishWizard;
}

public partial class Modules_Services_ServiceInterfaces_KMLFileUpload
{
    protected FileUpload uploadKMZ;
}

public partial class Applications_ManageKMLNetworkLinks
{
    protected ScriptManager ScriptManager1;
    protected LinkButton cmdCreate, cmdPublish, cmdDelete;
    protected Panel KMLLinksListingPanel;
    protected AjaxControlToolkit.ModalPopupExtender KMLModalPopup;
}

public partial class Applications_CreateKML_ExtendedOptions
{
    protected TextBox txtTimeHour, txtTimeMins, txtTimeSecs, txtViewHour, txtViewMins, txtViewSecs, txtViewBoundScale, txtHostMachine;
    protected CheckBox cbFlyToView, cbSupressSnippet;
    protected DropDownList lstRefreshMode, lstViewRefreshMode;
}

public partial class Applications_CreateKML_ServicesAndLayers
{
    protected CallbackButton btnShowLayersForService;
    protected DropDownList ddlServices;
    protected TreeViewPlus trvLayers;
}
