<%@ Page Language="C#" Inherits="Security_Role" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><title>Role</title><link rel="stylesheet" href="../../Manager.css" />
<script type="text/javascript" src="../../Framework/Permissions.js"></script></head>
<body>
<form id="form1" runat="server">
<asp:ScriptManager ID="ScriptManager1" runat="server" />
<mgr:CallbackButton style="display:none" ID="btnSwitch" runat="server" Text="Switch" OnClick="btnSwitch_Click" />
<asp:Label ID="Label2" runat="server" />
<asp:TextBox ID="txtRoleName" runat="server" />
<asp:Label ID="Label5" runat="server" />
<asp:TextBox ID="txtComment" runat="server" />
<table><tr id="DescriptionRow" runat="server"><td></td></tr></table>
<asp:Label ID="Label3" runat="server" />
<asp:Label ID="Label6" runat="server" />
<asp:RadioButton ID="rbLocal" runat="server" />
<asp:RadioButton ID="rbDomain" runat="server" />
<table><tr id="domainBar" runat="server"><td></td></tr></table>
<asp:Label ID="Label1" runat="server" />
<asp:Label ID="Label4" runat="server" />
<select id="lstAvailableUsers" runat="server" multiple="true" size="10"></select>
<asp:Panel ID="AvailableUsersPanel" runat="server"></asp:Panel>
<input type="button" id="btnAdd" runat="server" value="Add" />
<input type="button" id="btnRemove" runat="server" value="Remove" />
<select id="lstAssignedUsers" runat="server" multiple="true" size="10"></select>
<asp:Button ID="btnOK" runat="server" Text="OK" OnClick="btnOK_Click" />
<asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClick="btnCancel_Click" />
<asp:Label ID="lblMessage" runat="server" />
<table><tr id="MessageRow" runat="server"><td></td></tr></table>
<input type="hidden" id="listBox1Values" runat="server" />
<input type="hidden" id="listBox2Values" runat="server" />
</form>
</body>
</html>
