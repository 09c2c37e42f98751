<%@ Page Language="C#" Inherits="Modules_Services_Settings" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><title>Server Settings</title><link rel="stylesheet" href="../../Manager.css" />
<script type="text/javascript">
// The map key dialog (VEAccountPanel): its Ok sends the account to btnGetVEAccountDetails, whose
// answer calls showVEOperationSuccess(key) or showVEOperationFailure(message).
function launchVEAccountDialog() {
    document.getElementById("lblBingMapsKeyDisplay").textContent = "";
    document.getElementById("lblVEError").textContent = "";
    document.getElementById("txtVEPassword").value = "";
    $find("VEAccountPanelExtender").show();
    return false;
}
function getVEAccountDetails() {
    document.getElementById("lblVEError").textContent = "";
    document.getElementById("imgProgressBar").style.display = "";
    CallbackButton.Invoke("btnGetVEAccountDetails", { uName: document.getElementById("txtVEUserName").value, password: document.getElementById("txtVEPassword").value });
    return false;
}
function showVEOperationSuccess(key) {
    document.getElementById("imgProgressBar").style.display = "none";
    document.getElementById("lblBingMapsKeyDisplay").textContent = key;
}
function showVEOperationFailure(message) {
    document.getElementById("imgProgressBar").style.display = "none";
    document.getElementById("lblVEError").textContent = message;
}
</script></head>
<body>
<form id="form1" runat="server">
<asp:ScriptManager ID="ScriptManager1" runat="server" />
<mgr:CallbackButton style="display:none" ID="btnGetVEAccountDetails" runat="server" Text="Get VEAccount Details" OnClick="GetVEAccountDetails" />
<h3><asp:Label ID="Label1" runat="server" Text="Server Settings" /></h3>
<asp:Label ID="lblSubHeading" runat="server" Text="The account the Manager connects to the GIS server with." />
<table>
<tr><td><asp:Label ID="UserNameLabel" runat="server" AssociatedControlID="txtUserName" Text="Account (domain\user):" /></td>
<td><asp:TextBox ID="txtUserName" runat="server" Enabled="false" /><asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="txtUserName" Text="*" CssClass="error" />
<asp:LinkButton ID="btnChange" runat="server" Text="Change" OnClick="btnChange_Click" CausesValidation="false" /></td></tr>
<tr id="rowPassword" runat="server" visible="false"><td><asp:Label ID="PasswordLabel" runat="server" AssociatedControlID="txtPassword" Text="Password:" /></td>
<td><asp:TextBox ID="txtPassword" runat="server" TextMode="Password" /><asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="txtPassword" Text="*" CssClass="error" /></td></tr>
</table>
<div class="error"><asp:Literal ID="FailureText" runat="server" /></div>
<div><asp:Label ID="Label2" runat="server" Text="Bing Maps key:" /> <asp:LinkButton ID="lnkLaunchVEAccountDialog" runat="server" Text="Show the key" OnClientClick="return launchVEAccountDialog();" /></div>
<div><asp:Button ID="btnOK" runat="server" Text="OK" OnClick="btnOK_Click" /> <asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClick="btnCancel_Click" CausesValidation="false" /></div>
<asp:LinkButton ID="lnkDummyLaunchVEAccountDialog" runat="server" Text="" style="display:none" />
<asp:Panel ID="VEAccountPanel" runat="server" CssClass="dialog" style="display:none">
<div class="dialog-title"><asp:Label ID="Label3" runat="server" Text="Bing Maps key" /></div>
<asp:Label ID="lblReEnterPrompt" runat="server" Text="Enter the name and password of an administrator of the GIS server's machine." />
<table>
<tr><td><asp:Label ID="lblVEUserName" runat="server" AssociatedControlID="txtVEUserName" Text="User name:" /></td><td><asp:TextBox ID="txtVEUserName" runat="server" /> <asp:Label ID="lblVEUserNameHelp" runat="server" Text="(domain\user)" /></td></tr>
<tr><td><asp:Label ID="lblVEPassword" runat="server" AssociatedControlID="txtVEPassword" Text="Password:" /></td><td><asp:TextBox ID="txtVEPassword" runat="server" TextMode="Password" /></td></tr>
<tr><td><asp:Label ID="Label5" runat="server" Text="Key:" /></td><td><asp:Label ID="lblBingMapsKeyDisplay" runat="server" /></td></tr>
</table>
<asp:Label ID="Label6" runat="server" /><span id="lblVEError" class="error"></span>
<asp:Image ID="imgProgressBar" runat="server" ImageUrl="~/Framework/images/expand.gif" AlternateText="Working..." style="display:none" />
<div class="dialog-buttons"><asp:Button ID="btnVEOk" runat="server" Text="Ok" OnClientClick="return getVEAccountDetails();" UseSubmitBehavior="false" /> <asp:Button ID="btnVEClose" runat="server" Text="Close" UseSubmitBehavior="false" /></div>
</asp:Panel>
<ajaxToolkit:ModalPopupExtender ID="VEAccountPanelExtender" runat="server" TargetControlID="lnkDummyLaunchVEAccountDialog" PopupControlID="VEAccountPanel" CancelControlID="btnVEClose" />
</form>
</body>
</html>
