<%@ Control Language="C#" Inherits="Modules_Security_UserControls_ProviderSettings1" %>
<%@ Register TagPrefix="uc" TagName="ProviderSettingsList" Src="~/Modules/Security/UserControls/ProviderSettingsList.ascx" %>
<asp:Label ID="Label1" runat="server" />
<asp:Label ID="Label2" runat="server" />
<asp:Label ID="Label3" runat="server" />
<asp:TextBox ID="tbProviderName" runat="server" />
<asp:HyperLink ID="btnConfigure" runat="server" Text="Configure" />
<asp:Panel ID="Panel1" runat="server"></asp:Panel>
<uc:ProviderSettingsList ID="MembershipProviderList" runat="server" />
<asp:CheckBox ID="btnCustomRoles" runat="server" />
<uc:ProviderSettingsList ID="RoleProviderList" runat="server" />
<asp:Panel ID="pnlCustomRoles" runat="server"></asp:Panel>
<asp:Panel ID="pnlCustomProvider" runat="server"></asp:Panel>
<input type="hidden" id="pnlCustomProviderState" runat="server" />
<input type="hidden" id="pnlCustomRolesState" runat="server" />
<input type="hidden" id="selectedMemberProvider" runat="server" />
<input type="hidden" id="selectedRoleProvider" runat="server" />
