<%@ Page Language="C#" Inherits="Security_Users" %>
<%@ Register TagPrefix="uc" TagName="UserCollapsibleListView" Src="~/Modules/Security/UserControls/UserCollapsibleListView.ascx" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><title>Users</title><link rel="stylesheet" href="../../Manager.css" /></head>
<body>
<form id="form1" runat="server">
<asp:ScriptManager ID="ScriptManager1" runat="server" />
<uc:UserCollapsibleListView ID="usersListView" runat="server" />
</form>
</body>
</html>
