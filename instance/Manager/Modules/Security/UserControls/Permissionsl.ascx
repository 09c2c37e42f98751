<%@ Control Language="C#" Inherits="Modules_Security_UserControls_Permissionsl" %>
<script type="text/javascript" src="<%= ResolveUrl("~/Modules/Security/UserControls/Permissionsl.js") %>"></script>
<asp:Button ID="btnLaunchEnableSecurityModalPopup" runat="server" Text="Launch Enable Security Modal Popup" style="display:none" />
<asp:Panel ID="EnableSecurityDialog" runat="server" CssClass="dialog" style="display:none">
<div class="dialog-title"><asp:Label ID="Label3" runat="server" Text="Enable Security" /></div>
<table id="Table1" runat="server">
<tr><td><asp:Label ID="Label7" runat="server" Text="With security enabled the GIS server lets a user use a service only through the roles that have permission on it." /></td></tr>
<tr><td><asp:Label ID="Label2" runat="server" Text="Services and folders that no role may use are closed to everyone, anonymous users included." /></td></tr>
<tr><td><asp:Label ID="Label1" runat="server" Text="The services and REST web applications start over to take the change." /></td></tr>
<tr><td><b><asp:Label ID="Label4" runat="server" Text="Enable security now?" /></b></td></tr>
</table>
<div class="dialog-buttons"><mgr:CallbackButton ID="btnOk" runat="server" Text="Ok" OnClick="EnableSecurity" /> <asp:Button ID="btnCancel" runat="server" Text="Cancel" /></div>
</asp:Panel>
<ajaxToolkit:ModalPopupExtender ID="LaunchEnableSecurityModalPopupExtender" runat="server" TargetControlID="btnLaunchEnableSecurityModalPopup" PopupControlID="EnableSecurityDialog" CancelControlID="btnCancel" />
