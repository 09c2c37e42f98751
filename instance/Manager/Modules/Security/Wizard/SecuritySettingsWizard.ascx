<%@ Control Language="C#" Inherits="Modules_Security_Wizard_SecuritySettingsWizard" %>
<%@ Register TagPrefix="uc" TagName="SecuritySMTPSettings" Src="~/Modules/Security/Wizard/SecuritySMTPSettings.ascx" %>
<%@ Register TagPrefix="uc" TagName="SecuritySQLSettings" Src="~/Modules/Security/Wizard/SecuritySQLSettings.ascx" %>
<%@ Register TagPrefix="uc" TagName="SecuritySettingsAuthentication" Src="~/Modules/Security/Wizard/SecuritySettingsAuthentication.ascx" %>
<%@ Register TagPrefix="uc" TagName="SecurityStoreType" Src="~/Modules/Security/Wizard/SecurityStoreType.ascx" %>
<%@ Register TagPrefix="uc" TagName="SecurityWindowsSettings" Src="~/Modules/Security/Wizard/SecurityWindowsSettings.ascx" %>
<asp:Button ID="btnLaunchSecuritySettingsWizard" runat="server" Text="Launch Security Settings Wizard" />
<asp:Button ID="btnPrevious" runat="server" Text="Previous" />
<asp:Button ID="btnNext" runat="server" Text="Next" />
<asp:Button ID="btnFinish" runat="server" Text="Finish" />
<asp:Button ID="btnCancel" runat="server" Text="Cancel" />
<asp:Button ID="btnLaunchUnAuthorizedDialog" runat="server" Text="Launch Un Authorized Dialog" />
<mgr:CallbackButton style="display:none" ID="btnFinishWizard" runat="server" Text="Finish Wizard" OnClick="FinishWizard" />
<uc:SecurityStoreType ID="SecurityStoreType1" runat="server" />
<uc:SecurityWindowsSettings ID="SecurityWindowsSettings1" runat="server" />
<uc:SecuritySQLSettings ID="SecuritySQLSettings1" runat="server" />
<uc:SecuritySettingsAuthentication ID="SecuritySettingsAuthentication1" runat="server" />
<uc:SecuritySMTPSettings ID="SecuritySMTPSettings1" runat="server" />
