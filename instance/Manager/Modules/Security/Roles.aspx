<%@ Page Language="C#" Inherits="Security_Roles" %>
<%@ Register TagPrefix="uc" TagName="RolesCollapsibleListView" Src="~/Modules/Security/UserControls/RolesCollapsibleListView.ascx" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><title>Roles</title><link rel="stylesheet" href="../../Manager.css" /></head>
<body>
<form id="form1" runat="server">
<asp:ScriptManager ID="ScriptManager1" runat="server" />
<uc:RolesCollapsibleListView ID="rolesListView" runat="server" />
</form>
</body>
</html>
