<%@ Control Language="C#" Inherits="Modules_Security_Wizard_SecuritySettingsWizard" %>
<%@ Register TagPrefix="uc" TagName="SecuritySMTPSettings" Src="~/Modules/Security/Wizard/SecuritySMTPSettings.ascx" %>
<%@ Register TagPrefix="uc" TagName="SecuritySQLSettings" Src="~/Modules/Security/Wizard/SecuritySQLSettings.ascx" %>
<%@ Register TagPrefix="uc" TagName="SecuritySettingsAuthentication" Src="~/Modules/Security/Wizard/SecuritySettingsAuthentication.ascx" %>
<%@ Register TagPrefix="uc" TagName="SecurityStoreType" Src="~/Modules/Security/Wizard/SecurityStoreType.ascx" %>
<%@ Register TagPrefix="uc" TagName="SecurityWindowsSettings" Src="~/Modules/Security/Wizard/SecurityWindowsSettings.ascx" %>
<asp:Button ID="btnLaunchSecuritySettingsWizard" runat="server" Text="Launch Security Settings Wizard" style="display:none" />
<asp:Button ID="btnLaunchUnAuthorizedDialog" runat="server" Text="Launch Un Authorized Dialog" style="display:none" />
<mgr:CallbackButton style="display:none" ID="btnFinishWizard" runat="server" Text="Finish Wizard" OnClick="FinishWizard" />
<asp:Panel ID="SecurityWizardDialog" runat="server" CssClass="dialog" style="display:none;width:520px">
<div class="dialog-title" id="SecurityWizardTitle"></div>
<div id="SecurityWizardStep0" class="wizard-step">
<p>Where are the users kept?</p>
<table>
<tr><td><input type="radio" name="grpStore" id="rbStoreWindows" value="" onclick="SecurityStoreType_OnRadioClicked(this);" /></td><td><label for="rbStoreWindows"><b>Windows users and groups</b></label></td></tr>
<tr><td><input type="radio" name="grpStore" id="rbStoreSql" value="AspNetSqlMembershipProvider" onclick="SecurityStoreType_OnRadioClicked(this);" /></td><td><label for="rbStoreSql"><b>SQL Server</b></label></td></tr>
<uc:SecurityStoreType ID="SecurityStoreType1" runat="server" />
</table>
</div>
<div id="SecurityWizardSql" class="wizard-step">
<table>
<tr><td><label for="txtSqlServer">SQL Server instance:</label></td><td><input type="text" id="txtSqlServer" size="24" /> <input type="button" id="btnSqlConnect" value="Connect" onclick="SecurityWizard.ConnectServer();" /></td></tr>
<tr><td>Database:</td><td><uc:SecuritySQLSettings ID="SecuritySQLSettings1" runat="server" /></td></tr>
</table>
</div>
<div id="SecurityWizardStep2" class="wizard-step">
<p>Where are the roles kept?</p>
<table>
<tr><td><input type="radio" name="grpStore" id="rbRolesWindows" value="" onclick="SecurityRoleType_OnRadioClicked(this);" /></td><td><label for="rbRolesWindows"><b>Windows groups</b></label></td></tr>
<tr><td><input type="radio" name="grpStore" id="rbRolesSql" value="AspNetSqlRoleProvider" onclick="SecurityRoleType_OnRadioClicked(this);" /></td><td><label for="rbRolesSql"><b>SQL Server</b></label></td></tr>
<uc:SecurityWindowsSettings ID="SecurityWindowsSettings1" runat="server" />
</table>
<label><input type="checkbox" id="chkBuiltInRoles" /> Add the roles for anonymous, authenticated and all users</label>
</div>
<div id="SecurityWizardStep3" class="wizard-step">
<p>How do users log in?</p>
<label><input type="radio" name="grpAuthentication" id="rbAuthForms" value="Forms" /> With a user name and password (forms)</label>
<label><input type="radio" name="grpAuthentication" id="rbAuthWindows" value="Windows" /> With their Windows account</label>
<label><input type="checkbox" id="chkRequireTokens" /> Require tokens</label>
<uc:SecuritySettingsAuthentication ID="SecuritySettingsAuthentication1" runat="server" />
</div>
<div id="SecurityWizardStep4" class="wizard-step">
<table>
<tr><td><label for="txtSmtpServer">SMTP server:</label></td><td><input type="text" id="txtSmtpServer" size="30" /></td></tr>
<tr><td><label for="txtSmtpPort">Port:</label></td><td><input type="text" id="txtSmtpPort" size="6" /></td></tr>
<tr><td><label for="txtSmtpFrom">Sender address:</label></td><td><input type="text" id="txtSmtpFrom" size="30" /></td></tr>
<tr><td><label for="txtSmtpUser">User name:</label></td><td><input type="text" id="txtSmtpUser" size="30" /></td></tr>
<tr><td><label for="txtSmtpPassword">Password:</label></td><td><input type="password" id="txtSmtpPassword" size="30" /></td></tr>
</table>
<input type="button" id="btnSmtpTest" value="Test" onclick="SecurityWizard.TestSmtp();" />
<uc:SecuritySMTPSettings ID="SecuritySMTPSettings1" runat="server" />
</div>
<div id="SecurityWizardMessage"></div>
<div class="dialog-buttons">
<asp:Button ID="btnPrevious" runat="server" Text="Previous" OnClientClick="SecurityWizard.Previous();return false;" />
<asp:Button ID="btnNext" runat="server" Text="Next" OnClientClick="SecurityWizard.Next();return false;" />
<asp:Button ID="btnFinish" runat="server" Text="Finish" OnClientClick="SecurityWizard.Finish();return false;" />
<asp:Button ID="btnCancel" runat="server" Text="Cancel" />
</div>
</asp:Panel>
<ajaxToolkit:ModalPopupExtender ID="SecurityWizardPopupExtender" runat="server" TargetControlID="btnLaunchSecuritySettingsWizard" PopupControlID="SecurityWizardDialog" CancelControlID="btnCancel" />
<asp:Panel ID="UnAuthorizedDialog" runat="server" CssClass="dialog" style="display:none">
<div class="dialog-title">Security Settings</div>
<p>You are not allowed to change the security settings: the security web application's web.config cannot be written.</p>
<div class="dialog-buttons"><input type="button" id="btnUnAuthorizedOk" value="Ok" /></div>
</asp:Panel>
<ajaxToolkit:ModalPopupExtender ID="UnAuthorizedPopupExtender" runat="server" TargetControlID="btnLaunchUnAuthorizedDialog" PopupControlID="UnAuthorizedDialog" CancelControlID="btnUnAuthorizedOk" />
