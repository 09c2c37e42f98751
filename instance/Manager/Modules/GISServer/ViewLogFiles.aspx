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
<table>
<tr><td><label for="ddlMessageOptions">Show:</label></td><td><asp:DropDownList ID="ddlMessageOptions" runat="server" /></td>
<td><label for="ddlLevel">Level:</label></td><td><asp:DropDownList ID="ddlLevel" runat="server" /></td></tr>
<tr><td><label for="ddlHost">Host:</label></td><td><asp:DropDownList ID="ddlHost" runat="server" /></td>
<td><label for="ddlConfiguration">Service:</label></td><td><asp:DropDownList ID="ddlConfiguration" runat="server" /></td></tr>
</table>
<asp:CheckBoxList ID="cblColumns" runat="server" RepeatDirection="Horizontal" />
<asp:Button ID="btnRefresh" runat="server" Text="Refresh" />
<asp:Panel ID="LogRecordsListingPanel" runat="server"></asp:Panel>
<fieldset id="LogSettingsPanel"><legend>Log settings</legend>
<table>
<tr><td><label for="txtLogFilePath">Log file path:</label></td><td><asp:TextBox ID="txtLogFilePath" runat="server" Columns="40" /></td></tr>
<tr><td><label for="txtLogFileSize">Log file size (MB):</label></td><td><asp:TextBox ID="txtLogFileSize" runat="server" Columns="6" /></td></tr>
<tr><td><label for="ddlLogLevel">Log level:</label></td><td><asp:DropDownList ID="ddlLogLevel" runat="server" /></td></tr>
<tr><td><label for="txtLogMaxFiles">Maximum number of log files:</label></td><td><input type="text" id="txtLogMaxFiles" size="6" /></td></tr>
</table>
<input type="button" id="btnSaveLog" value="Save" onclick="LogRecordsUIManager.SaveLogSettings();" />
<span id="lblLogSettingsError" class="error"></span>
</fieldset>
</form>
</body>
</html>
