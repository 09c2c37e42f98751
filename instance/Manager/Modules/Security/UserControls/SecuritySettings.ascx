<%@ Control Language="C#" Inherits="Modules_Security_UserControls_SecuritySettings" %>
<%@ Register TagPrefix="uc" TagName="Permissionsl" Src="~/Modules/Security/UserControls/Permissionsl.ascx" %>
<%@ Register TagPrefix="uc" TagName="TokenSettings" Src="~/Modules/Security/UserControls/TokenSettings.ascx" %>
<div id="SecuritySectionDiv" runat="server">
<fieldset><legend><asp:Label ID="Label2" runat="server" Text="Service security" /></legend>
<asp:Label ID="lblEnableSecurity" runat="server" Text="The GIS server checks the permissions of its services when security is enabled." />
<asp:Panel ID="IsSecurityEnabled" runat="server"><asp:Label ID="lblIsSecurityEnabled" runat="server" /></asp:Panel>
<asp:Panel ID="EnableSecurityButton" runat="server"><asp:Button ID="btnEnableSecurity" runat="server" Text="Enable Security" OnClientClick="openEnableSecurityDialog();return false;" /></asp:Panel>
</fieldset>
<asp:Panel ID="pnlTokens" runat="server"><fieldset><legend><asp:Label ID="Label3" runat="server" Text="Tokens" /></legend>
<uc:TokenSettings ID="TokenSettings1" runat="server" />
</fieldset></asp:Panel>
<uc:Permissionsl ID="EnableSecurity1" runat="server" />
</div>
