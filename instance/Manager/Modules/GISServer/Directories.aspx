<%@ Page Language="C#" Inherits="GISServer_Directories" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><title>Server Directories</title><link rel="stylesheet" href="../../Manager.css" />
<script type="text/javascript" src="ServerDirectoriesUIManager.js"></script></head>
<body>
<form id="form1" runat="server">
<asp:ScriptManager ID="ScriptManager1" runat="server" />
<mgr:CallbackButton style="display:none" ID="btnSwitchPageNumber" runat="server" Text="Switch Page Number" OnClick="SwitchPageNumber" />
<mgr:CallbackButton style="display:none" ID="btnChangeDirectoryType" runat="server" Text="Change Directory Type" OnClick="SwitchDirectoryType" />
<mgr:CallbackButton style="display:none" ID="btnEditDirectoryDetails" runat="server" Text="Edit Directory Details" OnClick="UpdateServerDirectories" />
<mgr:CallbackButton style="display:none" ID="btnDeleteServerDirectories" runat="server" Text="Delete Server Directories" OnClick="DeleteServerDirectories" />
<asp:Image ID="Image1" runat="server" ImageUrl="~/Framework/images/edit_16x16.png" />
<asp:HyperLink ID="cmdEditDirectory" runat="server" Text="Add Directory" NavigateUrl="#" />
<asp:Image ID="Image9" runat="server" ImageUrl="~/Framework/images/delete_16x16.png" />
<asp:LinkButton ID="cmdDeleteDirectories" runat="server" Text="Delete Directories" />
<asp:Label ID="Label5" runat="server" Text="Directory type:" AssociatedControlID="ddlServerDirectoryTypes" />
<asp:DropDownList ID="ddlServerDirectoryTypes" runat="server" />
<asp:Repeater ID="dtlDirectories" runat="server" />
<asp:Panel ID="ServerDirectoriesListingPanel" runat="server"></asp:Panel>
<asp:Label ID="lblErrorMessage" runat="server" CssClass="error" />
<asp:Panel ID="ServerDirectoryEditPanel" runat="server" CssClass="dialog" style="display:none">
<div class="dialog-title"><asp:Label ID="lblInformation" runat="server" /></div>
<table>
<tr><td><asp:Label ID="Label3" runat="server" Text="Path:" AssociatedControlID="txtPath" /></td><td><asp:TextBox ID="txtPath" runat="server" Columns="40" /></td></tr>
<tr><td><asp:Label ID="Label1" runat="server" Text="Type:" AssociatedControlID="lstDirectoryTypes" /></td><td><asp:DropDownList ID="lstDirectoryTypes" runat="server" /></td></tr>
<tr><td><asp:Label ID="Label4" runat="server" Text="URL:" AssociatedControlID="txtUrl" /></td><td><asp:TextBox ID="txtUrl" runat="server" Columns="40" /></td></tr>
<tr><td><asp:Label ID="Label2" runat="server" Text="Description:" AssociatedControlID="txtDescription" /></td><td><asp:TextBox ID="txtDescription" runat="server" Columns="40" /></td></tr>
<tr><td><asp:Label ID="Label6" runat="server" Text="Cleaning mode:" AssociatedControlID="lstCleaningModeTypes" /></td><td><asp:DropDownList ID="lstCleaningModeTypes" runat="server" /></td></tr>
<tr><td><asp:Label ID="Label7" runat="server" Text="Maximum file age:" AssociatedControlID="txtMaxFileAge" /></td><td><asp:TextBox ID="txtMaxFileAge" runat="server" Columns="8" /> <asp:Label ID="Label8" runat="server" Text="minutes" /></td></tr>
</table>
<asp:Label ID="lblErrDirectoryOperation" runat="server" CssClass="error" />
<div class="dialog-buttons"><asp:Button ID="btnOk" runat="server" Text="Ok" /> <asp:Button ID="btnCancel" runat="server" Text="Cancel" /></div>
</asp:Panel>
<asp:Button ID="btnDummyLaunchDialogButton" runat="server" Text="Dummy Launch Dialog Button" style="display:none" />
<ajaxToolkit:ModalPopupExtender ID="ServerDirectoryPopupExtender" runat="server" TargetControlID="btnDummyLaunchDialogButton" PopupControlID="ServerDirectoryEditPanel" CancelControlID="btnCancel" />
</form>
</body>
</html>
