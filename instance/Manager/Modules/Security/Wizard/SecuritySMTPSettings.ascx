<%@ Control Language="C#" Inherits="Modules_Security_Wizard_SecuritySMTPSettings" %>
<mgr:CallbackButton style="display:none" ID="btnTestCB" runat="server" Text="Test CB" OnClick="Test" />
