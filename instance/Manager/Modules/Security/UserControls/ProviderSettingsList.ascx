<%@ Control Language="C#" Inherits="Modules_Security_UserControls_ProviderSettingsList" %>
<asp:Repeater ID="ProviderListGridView" runat="server" />
