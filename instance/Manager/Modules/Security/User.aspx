<%@ Page Language="C#" Inherits="Security_AddUser" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><title>User</title><link rel="stylesheet" href="../../Manager.css" />
<script type="text/javascript" src="../../Framework/Permissions.js"></script></head>
<body>
<form id="form1" runat="server">
<asp:ScriptManager ID="ScriptManager1" runat="server" />
<asp:TextBox ID="txtUserName" runat="server" />
<asp:TextBox ID="txtEmail" runat="server" />
<asp:TextBox ID="txtPassword" runat="server" />
<asp:TextBox ID="txtVerifyPassword" runat="server" />
<asp:TextBox ID="txtSecurityQuestion" runat="server" />
<asp:TextBox ID="txtSecurityAnswer" runat="server" />
<table><tr id="PasswordRow" runat="server"><td></td></tr></table>
<table><tr id="VerifyPasswordRow" runat="server"><td></td></tr></table>
<table><tr id="SecurityQuestionRow" runat="server"><td></td></tr></table>
<table><tr id="SecurityAnswerRow" runat="server"><td></td></tr></table>
<table><tr id="IsUserLockedOutRow" runat="server"><td></td></tr></table>
<table><tr id="MessageRow" runat="server"><td></td></tr></table>
<asp:Label ID="lblVerifyPass" runat="server" />
<asp:Label ID="lblLocked" runat="server" />
<asp:Label ID="lblMessage" runat="server" />
<select id="lstAvailableRoles" runat="server" multiple="true" size="10"></select>
<select id="lstAssignedRoles" runat="server" multiple="true" size="10"></select>
<input type="button" id="btnAdd" runat="server" value="Add" />
<input type="button" id="btnRemove" runat="server" value="Remove" />
<asp:Button ID="btnOK" runat="server" Text="OK" OnClick="btnOK_Click" />
<input type="hidden" id="listBox1Values" runat="server" />
<input type="hidden" id="listBox2Values" runat="server" />
<asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClick="btnCancel_Click" />
</form>
</body>
</html>
