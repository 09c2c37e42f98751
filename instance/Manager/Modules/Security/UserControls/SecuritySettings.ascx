<%@ Control Language="C#" Inherits="Modules_Security_UserControls_SecuritySettings" %>
<%@ Register TagPrefix="uc" TagName="Permissionsl" Src="~/Modules/Security/UserControls/Permissionsl.ascx" %>
<%@ Register TagPrefix="uc" TagName="TokenSettings" Src="~/Modules/Security/UserControls/TokenSettings.ascx" %>
<asp:Label ID="Label2" runat="server" />
<asp:Label ID="Label3" runat="server" />
<asp:Label ID="lblEnableSecurity" runat="server" />
<asp:Label ID="lblIsSecurityEnabled" runat="server" />
<asp:Panel ID="IsSecurityEnabled" runat="server"></asp:Panel>
<asp:Button ID="btnEnableSecurity" runat="server" Text="Enable Security" />
<asp:Panel ID="EnableSecurityButton" runat="server"></asp:Panel>
<uc:TokenSettings ID="TokenSettings1" runat="server" />
<asp:Panel ID="pnlTokens" runat="server"></asp:Panel>
<uc:Permissionsl ID="EnableSecurity1" runat="server" />
<div id="SecuritySectionDiv" runat="server"></div>
