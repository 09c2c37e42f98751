<%@ Control Language="C#" Inherits="Modules_Security_UserControls_Permissionsl" %>
<script type="text/javascript" src="<%= ResolveUrl("~/Modules/Security/UserControls/Permissionsl.js") %>"></script>
<asp:Button ID="btnLaunchEnableSecurityModalPopup" runat="server" Text="Launch Enable Security Modal Popup" />
<asp:Label ID="Label3" runat="server" />
<asp:Label ID="Label7" runat="server" />
<asp:Label ID="Label2" runat="server" />
<asp:Label ID="Label1" runat="server" />
<asp:Label ID="Label4" runat="server" />
<mgr:CallbackButton ID="btnOk" runat="server" Text="Ok" OnClick="EnableSecurity" />
<asp:Button ID="btnCancel" runat="server" Text="Cancel" />
<table id="Table1" runat="server"><tr><td></td></tr></table>
<asp:Panel ID="EnableSecurityDialog" runat="server"></asp:Panel>
<ajaxToolkit:ModalPopupExtender ID="LaunchEnableSecurityModalPopupExtender" runat="server" TargetControlID="btnLaunchEnableSecurityModalPopup" PopupControlID="EnableSecurityDialog" />
