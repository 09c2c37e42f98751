<%@ Page Language="C#" Inherits="GISServer_ViewHostMachines" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><title>Host Machines</title><link rel="stylesheet" href="../../Manager.css" />
<script type="text/javascript" src="HostMachinesUIManager.js"></script></head>
<body>
<form id="form1" runat="server">
<asp:ScriptManager ID="ScriptManager1" runat="server" />
<mgr:CallbackButton style="display:none" ID="btnJPIPServerOperation" runat="server" Text="JPIPServer Operation" OnClick="JPIPServerOperation" />
<mgr:CallbackButton style="display:none" ID="btnImageServerOperation" runat="server" Text="Image Server Operation" OnClick="ImageServerOperation" />
<mgr:CallbackButton style="display:none" ID="btnDeleteHostMachines" runat="server" Text="Delete Host Machines" OnClick="DeleteHostMachines" />
<mgr:CallbackButton style="display:none" ID="btnUpdateHostDetails" runat="server" Text="Update Host Details" OnClick="UpdateHostDetails" />
<mgr:CallbackButton style="display:none" ID="btnSwitchPageNumber" runat="server" Text="Switch Page Number" OnClick="SwitchPageNumber" />
<asp:LinkButton ID="cmdDeleteMachines" runat="server" Text="Delete Machines" />
<asp:Panel ID="HostMachinesListingPanel" runat="server"></asp:Panel>
<asp:Button ID="btnOk" runat="server" Text="Ok" />
</form>
</body>
</html>
