<%@ Control Language="C#" Inherits="Modules_Security_Wizard_SecurityWindowsSettings" %>
<%@ Register TagPrefix="uc" TagName="ProviderSettingsList" Src="~/Modules/Security/UserControls/ProviderSettingsList.ascx" %>
<uc:ProviderSettingsList ID="RoleProviderList" runat="server" ServiceName="role" />
