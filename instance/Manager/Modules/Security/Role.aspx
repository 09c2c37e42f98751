<%@ Page Language="C#" Inherits="Security_Role" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><title>Role</title><link rel="stylesheet" href="../../Manager.css" />
<script type="text/javascript" src="../../Framework/Permissions.js"></script>
<script type="text/javascript">
// The local/domain switch: the available users of that kind, leaving out those assigned.
function showdomain(domain) {
    CallbackButton.Invoke("btnSwitch", { arg1: domain, users: listNames(document.getElementById("lstAssignedUsers")) });
}
</script></head>
<body>
<form id="form1" runat="server">
<asp:ScriptManager ID="ScriptManager1" runat="server" />
<mgr:CallbackButton style="display:none" ID="btnSwitch" runat="server" Text="Switch" OnClick="btnSwitch_Click" />
<table>
<tr><td><asp:Label ID="Label2" runat="server" Text="Role name:" AssociatedControlID="txtRoleName" /></td><td><asp:TextBox ID="txtRoleName" runat="server" /></td></tr>
<tr id="DescriptionRow" runat="server"><td><asp:Label ID="Label5" runat="server" Text="Description:" AssociatedControlID="txtComment" /></td><td><asp:TextBox ID="txtComment" runat="server" /></td></tr>
</table>
<table>
<tr id="domainBar" runat="server"><td colspan="3"><asp:Label ID="Label3" runat="server" Text="Show:" /> <asp:RadioButton ID="rbLocal" runat="server" GroupName="view" Text="Local" Checked="true" /> <asp:RadioButton ID="rbDomain" runat="server" GroupName="view" Text="Domain" /> <asp:Label ID="Label6" runat="server" /></td></tr>
<tr><td><asp:Label ID="Label1" runat="server" Text="Available users:" /><br /><asp:Panel ID="AvailableUsersPanel" runat="server"><select id="lstAvailableUsers" runat="server" multiple="true" size="10" style="min-width:150px"></select></asp:Panel></td>
<td><input type="button" id="btnAdd" runat="server" value="Add &gt;" /><br /><input type="button" id="btnRemove" runat="server" value="&lt; Remove" /></td>
<td><asp:Label ID="Label4" runat="server" Text="Users in the role:" /><br /><select id="lstAssignedUsers" runat="server" multiple="true" size="10" style="min-width:150px"></select></td></tr>
<tr id="MessageRow" runat="server"><td colspan="3"><asp:Label ID="lblMessage" runat="server" CssClass="error" /></td></tr>
</table>
<input type="hidden" id="listBox1Values" runat="server" />
<input type="hidden" id="listBox2Values" runat="server" />
<asp:Button ID="btnOK" runat="server" Text="OK" OnClick="btnOK_Click" OnClientClick="writeListValues(document.getElementById('lstAvailableUsers'), document.getElementById('lstAssignedUsers'));" />
<asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClick="btnCancel_Click" />
</form>
</body>
</html>
