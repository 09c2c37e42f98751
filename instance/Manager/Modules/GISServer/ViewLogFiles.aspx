<%@ Page Language="C#" Inherits="GISServer_ViewLogFiles" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><title>Logs</title><link rel="stylesheet" href="../../Manager.css" />
<script type="text/javascript" src="LogRecordsUIManager.js"></script></head>
<body>
<form id="form1" runat="server">
<asp:ScriptManager ID="ScriptManager1" runat="server" />
<mgr:CallbackButton style="display:none" ID="btnSaveLogSettings" runat="server" Text="Save Log Settings" OnClick="SaveLogSettings" />
<mgr:CallbackButton style="display:none" ID="btnRefreshLog" runat="server" Text="Refresh Log" OnClick="RefreshLog" />
<asp:DropDownList ID="ddlMessageOptions" runat="server" />
<asp:DropDownList ID="ddlLevel" runat="server" />
<asp:DropDownList ID="ddlHost" runat="server" />
<asp:DropDownList ID="ddlConfiguration" runat="server" />
<asp:DropDownList ID="ddlLogLevel" runat="server" />
<asp:CheckBoxList ID="cblColumns" runat="server" />
<asp:Button ID="btnRefresh" runat="server" Text="Refresh" />
<asp:Panel ID="LogRecordsListingPanel" runat="server"></asp:Panel>
<asp:TextBox ID="txtLogFilePath" runat="server" />
<asp:TextBox ID="txtLogFileSize" runat="server" />
</form>
</body>
</html>
