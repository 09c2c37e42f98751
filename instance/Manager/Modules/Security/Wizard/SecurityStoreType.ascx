<%@ Control Language="C#" Inherits="Modules_Security_Wizard_SecurityStoreType" %>
<%@ Register TagPrefix="uc" TagName="ProviderSettingsList" Src="~/Modules/Security/UserControls/ProviderSettingsList.ascx" %>
<uc:ProviderSettingsList ID="MembershipProviderList" runat="server" ServiceName="membership" />
