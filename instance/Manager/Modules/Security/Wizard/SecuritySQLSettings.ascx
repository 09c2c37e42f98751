<%@ Control Language="C#" Inherits="Modules_Security_Wizard_SecuritySQLSettings" %>
<mgr:CallbackButton style="display:none" ID="btnConnectServer" runat="server" Text="Connect Server" OnClick="ConnectServer" />
<asp:Panel ID="pnlDatabases" runat="server"></asp:Panel>
