<%@ Page Language="C#" Inherits="Services_OrganizeServices" %>
<%@ Register TagPrefix="uc" TagName="Permissions" Src="~/Framework/Permissions.ascx" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><title>Manage Services</title><link rel="stylesheet" href="../../Manager.css" />
<script type="text/javascript" src="../../Framework/ClientSideMessageDisplay.js"></script>
<script type="text/javascript" src="ServicesManager.js"></script></head>
<body>
<form id="form1" runat="server">
<asp:ScriptManager ID="ScriptManager1" runat="server" />
<mgr:CallbackButton style="display:none" ID="btnExecuteCommand" runat="server" Text="Execute Command" OnClick="ExecuteCommand" />
<mgr:CallbackButton style="display:none" ID="btnSaveFolderProperties" runat="server" Text="Save Folder Properties" OnClick="SaveFolderProperties" />
<mgr:CallbackButton style="display:none" ID="btnDeleteFolder" runat="server" Text="Delete Folder" OnClick="DeleteFolder" />
<mgr:CallbackButton style="display:none" ID="btnShowServicesInFolder" runat="server" Text="Show Services In Folder" OnClick="ShowServicesInFolder" />
<mgr:CallbackButton style="display:none" ID="btnChangePage" runat="server" Text="Change Page" OnClick="ChangePageForServicesDisplayed" />
<div class="folder-bar">Folder: <asp:Label ID="CurrentFolder" runat="server" />
<asp:Image ID="imgDropDown" runat="server" ImageUrl="~/Framework/images/expand.gif" AlternateText="Folders" ToolTip="Folders" style="cursor:pointer" />
<asp:Image ID="imgFolderPermissions" runat="server" AlternateText="Folder permissions" ToolTip="Folder permissions" CssClass="lock-icon" onclick="ServicesManager.ShowFolderPermissions(1);" />
<asp:Image ID="imgPermissionsContextMenu" runat="server" ImageUrl="~/Framework/images/expand.gif" AlternateText="Folder menu" style="display:none" /></div>
<asp:Panel ID="pnlDropdown" runat="server" CssClass="dialog" style="display:none;position:absolute;z-index:50"><asp:Repeater ID="lstFolders" runat="server" /></asp:Panel>
<div class="command-bar">
<a href="#" id="cmdStart" onclick="ServicesManager.ExecuteCommand('start');return false;">Start</a> |
<a href="#" id="cmdStop" onclick="ServicesManager.ExecuteCommand('stop');return false;">Stop</a> |
<a href="#" id="cmdPause" onclick="ServicesManager.ExecuteCommand('pause');return false;">Pause</a> |
<a href="#" id="cmdRestart" onclick="ServicesManager.ExecuteCommand('restart');return false;">Restart</a> |
<asp:LinkButton ID="cmdDelete" runat="server" Text="Delete" /> |
<asp:LinkButton ID="cmdPermissions" runat="server" Text="Permissions" /> |
<a href="#" id="cmdNewFolder" onclick="ServicesManager.OpenNewFolderDialog();return false;">New Folder</a> |
<asp:LinkButton ID="cmdDeleteFolder" runat="server" Text="Delete Folder" /> |
<a href="#" id="cmdFolderProperties" onclick="ServicesManager.OpenFolderProperties();return false;">Folder Properties</a>
</div>
<span id="lblServicesMessage"></span>
<asp:Panel ID="ServicesPanel" runat="server"></asp:Panel>
<div id="pnlFolderProperties" class="dialog" style="display:none">
<div class="dialog-title">Folder properties</div>
<table>
<tr id="rowWebProtocol"><td><label for="ddlProtocols">Web service protocol:</label></td><td><asp:DropDownList ID="ddlProtocols" runat="server" /></td></tr>
<tr><td colspan="2"><input type="checkbox" id="chkWebEncrypted" /><label for="chkWebEncrypted">Require encrypted web access (HTTPS)</label></td></tr>
</table>
<div class="dialog-buttons"><input type="button" id="btnFolderPropertiesOk" value="Save" onclick="ServicesManager.SaveFolderProperties();" /> <input type="button" id="btnFolderPropertiesCancel" value="Cancel" onclick="document.getElementById('pnlFolderProperties').style.display='none';" /></div>
</div>
<mgr:CallbackButton style="display:none" ID="btnNewFolderOkCallback" runat="server" Text="New Folder Ok Callback" OnClick="btnNewFolderOk_Click" />
<asp:Button ID="btnNewFolder" runat="server" Text="New Folder" style="display:none" />
<asp:Panel ID="pnlNewFolder" runat="server" CssClass="dialog" style="display:none">
<div class="dialog-title">New folder</div>
<table><tr><td><asp:Label ID="lblNewFolder" runat="server" AssociatedControlID="txtNewFolder" Text="Folder name:" /></td><td><asp:TextBox ID="txtNewFolder" runat="server" /></td></tr></table>
<asp:Label ID="lblErrFolderName" runat="server" CssClass="error" />
<div class="dialog-buttons"><input type="button" id="btnNewFolderOk" value="OK" /> <input type="button" id="btnNewFolderCancel" value="Cancel" /></div>
</asp:Panel>
<ajaxToolkit:ModalPopupExtender ID="NewFolderPopupExtender" runat="server" TargetControlID="btnNewFolder" PopupControlID="pnlNewFolder" OkControlID="btnNewFolderOk" CancelControlID="btnNewFolderCancel" />
<uc:Permissions ID="Permissions1" runat="server" />
</form>
</body>
</html>
