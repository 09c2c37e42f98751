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
<asp:Image ID="Image1" runat="server" />
<asp:HyperLink ID="cmdEditDirectory" runat="server" Text="Edit Directory" />
<asp:Image ID="Image9" runat="server" />
<asp:LinkButton ID="cmdDeleteDirectories" runat="server" Text="Delete Directories" />
<asp:Label ID="Label5" runat="server" />
<asp:DropDownList ID="ddlServerDirectoryTypes" runat="server" />
<asp:Repeater ID="dtlDirectories" runat="server" />
<asp:Panel ID="ServerDirectoriesListingPanel" runat="server"></asp:Panel>
<asp:Label ID="lblInformation" runat="server" />
<asp:Label ID="lblErrorMessage" runat="server" />
<asp:Label ID="Label3" runat="server" />
<asp:TextBox ID="txtPath" runat="server" />
<asp:Label ID="Label1" runat="server" />
<asp:DropDownList ID="lstDirectoryTypes" runat="server" />
<asp:Label ID="Label4" runat="server" />
<asp:TextBox ID="txtUrl" runat="server" />
<asp:Label ID="Label2" runat="server" />
<asp:TextBox ID="txtDescription" runat="server" />
<asp:Label ID="Label6" runat="server" />
<asp:DropDownList ID="lstCleaningModeTypes" runat="server" />
<asp:Label ID="Label7" runat="server" />
<asp:TextBox ID="txtMaxFileAge" runat="server" />
<asp:Label ID="Label8" runat="server" />
<asp:Label ID="lblErrDirectoryOperation" runat="server" />
<asp:Button ID="btnOk" runat="server" Text="Ok" />
<asp:Button ID="btnCancel" runat="server" Text="Cancel" />
<asp:Panel ID="ServerDirectoryEditPanel" runat="server"></asp:Panel>
<asp:Button ID="btnDummyLaunchDialogButton" runat="server" Text="Dummy Launch Dialog Button" />
<ajaxToolkit:ModalPopupExtender ID="ServerDirectoryPopupExtender" runat="server" TargetControlID="btnDummyLaunchDialogButton" PopupControlID="ServerDirectoryEditPanel" />
</form>
</body>
</html>
