<%@ Page Language="C#" Inherits="Modules_Services_Settings" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><title>Server Settings</title><link rel="stylesheet" href="../../Manager.css" /></head>
<body>
<form id="form1" runat="server">
<asp:ScriptManager ID="ScriptManager1" runat="server" />
<mgr:CallbackButton style="display:none" ID="btnGetVEAccountDetails" runat="server" Text="Get VEAccount Details" OnClick="GetVEAccountDetails" />
<asp:Label ID="Label6" runat="server" />
<asp:Label ID="lblReEnterPrompt" runat="server" />
<asp:Label ID="lblVEUserName" runat="server" />
<asp:TextBox ID="txtVEUserName" runat="server" />
<asp:Label ID="lblVEUserNameHelp" runat="server" />
<asp:Label ID="lblVEPassword" runat="server" />
<asp:TextBox ID="txtVEPassword" runat="server" />
<asp:Label ID="Label5" runat="server" />
<asp:Label ID="lblBingMapsKeyDisplay" runat="server" />
<asp:Image ID="imgProgressBar" runat="server" />
<asp:Button ID="btnVEOk" runat="server" Text="VEOk" />
<asp:Button ID="btnVEClose" runat="server" Text="VEClose" />
<asp:Panel ID="VEAccountPanel" runat="server"></asp:Panel>
<ajaxToolkit:ModalPopupExtender ID="VEAccountPanelExtender" runat="server" TargetControlID="lnkDummyLaunchVEAccountDialog" PopupControlID="VEAccountPanel" />
<asp:Label ID="Label2" runat="server" />
<asp:Label ID="Label3" runat="server" />
<asp:Label ID="UserNameLabel" runat="server" />
<asp:TextBox ID="txtUserName" runat="server" />
<asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="txtUserName" Text="*" />
<asp:LinkButton ID="btnChange" runat="server" Text="Change" OnClick="btnChange_Click" />
<asp:Label ID="PasswordLabel" runat="server" />
<asp:TextBox ID="txtPassword" runat="server" />
<asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="txtPassword" Text="*" />
<table><tr id="rowPassword" runat="server"><td></td></tr></table>
<asp:Literal ID="FailureText" runat="server" />
<asp:Button ID="btnOK" runat="server" Text="OK" OnClick="btnOK_Click" />
<asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClick="btnCancel_Click" />
<asp:Label ID="Label1" runat="server" />
<asp:Label ID="lblSubHeading" runat="server" />
<asp:LinkButton ID="lnkDummyLaunchVEAccountDialog" runat="server" Text="Dummy Launch VEAccount Dialog" />
<asp:LinkButton ID="lnkLaunchVEAccountDialog" runat="server" Text="Launch VEAccount Dialog" />
</form>
</body>
</html>
