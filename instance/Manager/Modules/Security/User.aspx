<%@ Page Language="C#" Inherits="Security_AddUser" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><title>User</title><link rel="stylesheet" href="../../Manager.css" />
<script type="text/javascript" src="../../Framework/Permissions.js"></script></head>
<body>
<form id="form1" runat="server">
<asp:ScriptManager ID="ScriptManager1" runat="server" />
<table>
<tr><td><label for="txtUserName">User name:</label></td><td><asp:TextBox ID="txtUserName" runat="server" />
<asp:RegularExpressionValidator ID="UserNameValidator" runat="server" ControlToValidate="txtUserName" ValidationExpression="[^,\\/]*" ErrorMessage="A user name cannot hold a comma or a slash." CssClass="error" Display="Dynamic" EnableClientScript="false" /></td></tr>
<tr><td><label for="txtEmail">E-mail:</label></td><td><asp:TextBox ID="txtEmail" runat="server" /></td></tr>
<tr id="PasswordRow" runat="server"><td><asp:Label ID="lblVerifyPass" runat="server" Text="Password:" AssociatedControlID="txtPassword" /></td><td><asp:TextBox ID="txtPassword" runat="server" TextMode="Password" />
<asp:RequiredFieldValidator ID="PasswordValidator" runat="server" ControlToValidate="txtPassword" ErrorMessage="Enter a password." CssClass="error" Display="Dynamic" EnableClientScript="false" /></td></tr>
<tr id="VerifyPasswordRow" runat="server"><td><label for="txtVerifyPassword">Verify password:</label></td><td><asp:TextBox ID="txtVerifyPassword" runat="server" TextMode="Password" />
<asp:CompareValidator ID="VerifyPasswordValidator" runat="server" ControlToValidate="txtVerifyPassword" ControlToCompare="txtPassword" ErrorMessage="The passwords do not match." CssClass="error" Display="Dynamic" EnableClientScript="false" /></td></tr>
<tr id="SecurityQuestionRow" runat="server"><td><label for="txtSecurityQuestion">Security question:</label></td><td><asp:TextBox ID="txtSecurityQuestion" runat="server" /></td></tr>
<tr id="SecurityAnswerRow" runat="server"><td><label for="txtSecurityAnswer">Security answer:</label></td><td><asp:TextBox ID="txtSecurityAnswer" runat="server" /></td></tr>
<tr id="IsUserLockedOutRow" runat="server"><td>Status:</td><td><asp:Label ID="lblLocked" runat="server" /></td></tr>
</table>
<table>
<tr><td>Available roles:<br /><select id="lstAvailableRoles" runat="server" multiple="true" size="10" style="min-width:150px"></select></td>
<td><input type="button" id="btnAdd" runat="server" value="Add &gt;" /><br /><input type="button" id="btnRemove" runat="server" value="&lt; Remove" /></td>
<td>Assigned roles:<br /><select id="lstAssignedRoles" runat="server" multiple="true" size="10" style="min-width:150px"></select></td></tr>
<tr id="MessageRow" runat="server"><td colspan="3"><asp:Label ID="lblMessage" runat="server" CssClass="error" /></td></tr>
</table>
<input type="hidden" id="listBox1Values" runat="server" />
<input type="hidden" id="listBox2Values" runat="server" />
<asp:Button ID="btnOK" runat="server" Text="OK" OnClick="btnOK_Click" OnClientClick="writeListValues(document.getElementById('lstAvailableRoles'), document.getElementById('lstAssignedRoles'));" />
<asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClick="btnCancel_Click" CausesValidation="false" />
</form>
</body>
</html>
