<%@ Page Language="C#" Inherits="Services_OrganizeServices" %>
<%@ Register TagPrefix="uc" TagName="Permissions" Src="~/Framework/Permissions.ascx" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><title>Manage Services</title><link rel="stylesheet" href="../../Manager.css" />
<script type="text/javascript" src="ServicesManager.js"></script></head>
<body>
<form id="form1" runat="server">
<asp:ScriptManager ID="ScriptManager1" runat="server" />
<mgr:CallbackButton style="display:none" ID="btnExecuteCommand" runat="server" Text="Execute Command" OnClick="ExecuteCommand" />
<mgr:CallbackButton style="display:none" ID="btnSaveFolderProperties" runat="server" Text="Save Folder Properties" OnClick="SaveFolderProperties" />
<mgr:CallbackButton style="display:none" ID="btnDeleteFolder" runat="server" Text="Delete Folder" OnClick="DeleteFolder" />
<mgr:CallbackButton style="display:none" ID="btnShowServicesInFolder" runat="server" Text="Show Services In Folder" OnClick="ShowServicesInFolder" />
<mgr:CallbackButton style="display:none" ID="btnChangePage" runat="server" Text="Change Page" OnClick="ChangePageForServicesDisplayed" />
<asp:Label ID="CurrentFolder" runat="server" />
<asp:Label ID="lblErrFolderName" runat="server" />
<asp:Image ID="imgDropDown" runat="server" />
<asp:Image ID="imgFolderPermissions" runat="server" />
<asp:Image ID="imgPermissionsContextMenu" runat="server" />
<asp:Panel ID="pnlDropdown" runat="server"></asp:Panel>
<asp:Panel ID="ServicesPanel" runat="server"></asp:Panel>
<asp:Repeater ID="lstFolders" runat="server" />
<asp:LinkButton ID="cmdDeleteFolder" runat="server" Text="Delete Folder" />
<asp:LinkButton ID="cmdDelete" runat="server" Text="Delete" />
<asp:LinkButton ID="cmdPermissions" runat="server" Text="Permissions" />
<asp:DropDownList ID="ddlProtocols" runat="server" />
<asp:TextBox ID="txtNewFolder" runat="server" />
<mgr:CallbackButton style="display:none" ID="btnNewFolderOkCallback" runat="server" Text="New Folder Ok Callback" OnClick="btnNewFolderOk_Click" />
<ajaxToolkit:ModalPopupExtender ID="NewFolderPopupExtender" runat="server" TargetControlID="btnNewFolder" PopupControlID="pnlNewFolder" />
<uc:Permissions ID="Permissions1" runat="server" />
<asp:Button ID="btnNewFolder" runat="server" Text="New Folder" />
<asp:Panel ID="pnlNewFolder" runat="server"></asp:Panel>
</form>
</body>
</html>
