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
<a id="cmdAddMachine" href="#" onclick="HostMachinesUIManager.AddHostMachine();return false;">Add Host Machine</a>
<asp:LinkButton ID="cmdDeleteMachines" runat="server" Text="Delete Machines" />
<span id="lblHostMachinesError" class="error"></span>
<asp:Panel ID="HostMachinesListingPanel" runat="server"></asp:Panel>
<fieldset id="ImageServerPanel"><legend>Image server</legend>
<div>Registered: <span id="lblRegisteredImageServer"></span></div>
<table>
<tr><td><label for="txtImageServerHost">Host:</label></td><td><input type="text" id="txtImageServerHost" /></td></tr>
<tr><td><label for="txtImageServerPort">Port:</label></td><td><input type="text" id="txtImageServerPort" value="3982" size="6" /></td></tr>
</table>
<input type="button" id="btnRegisterImageServer" value="Register" onclick="HostMachinesUIManager.ImageServerOperation('Register');" />
<input type="button" id="btnUnRegisterImageServer" value="Unregister" onclick="HostMachinesUIManager.ImageServerOperation('UnRegister');" />
<span id="lblImageServerError" class="error"></span>
</fieldset>
<fieldset id="JPIPServerPanel"><legend>JPIP server</legend>
<div>Registered: <span id="lblRegisteredJPIPServer"></span></div>
<table>
<tr><td><label for="txtJPIPServerHost">Host:</label></td><td><input type="text" id="txtJPIPServerHost" /></td></tr>
<tr><td><label for="txtJPIPServerPort">Port:</label></td><td><input type="text" id="txtJPIPServerPort" size="6" /></td></tr>
<tr><td><label for="txtJPIPServerUser">User name:</label></td><td><input type="text" id="txtJPIPServerUser" /></td></tr>
<tr><td><label for="txtJPIPServerPassword">Password:</label></td><td><input type="password" id="txtJPIPServerPassword" /></td></tr>
</table>
<input type="button" id="btnRegisterJPIPServer" value="Register" onclick="HostMachinesUIManager.JPIPServerOperation('Register');" />
<input type="button" id="btnUnRegisterJPIPServer" value="Unregister" onclick="HostMachinesUIManager.JPIPServerOperation('UnRegister');" />
<span id="lblJPIPServerError" class="error"></span>
</fieldset>
<asp:Panel ID="HostMachineEditPanel" runat="server" CssClass="dialog" style="display:none">
<div class="dialog-title" id="lblHostDialogTitle"></div>
<table>
<tr><td><label for="txtHostName">Host name:</label></td><td><input type="text" id="txtHostName" size="30" /></td></tr>
<tr><td><label for="txtHostCapacity">Capacity:</label></td><td><input type="text" id="txtHostCapacity" size="6" /> <label><input type="checkbox" id="chkUnlimitedCapacity" onclick="HostMachinesUIManager.ChangeUnlimited();" /> <span id="lblUnlimited">Unlimited</span></label></td></tr>
<tr><td><label for="txtHostDescription">Description:</label></td><td><input type="text" id="txtHostDescription" size="30" /></td></tr>
</table>
<span id="lblHostDialogError" class="error"></span>
<div class="dialog-buttons"><asp:Button ID="btnOk" runat="server" Text="Ok" /> <input type="button" id="btnHostCancel" value="Cancel" /></div>
</asp:Panel>
<asp:Button ID="btnLaunchHostDialog" runat="server" Text="Launch" style="display:none" />
<ajaxToolkit:ModalPopupExtender ID="HostMachinePopupExtender" runat="server" TargetControlID="btnLaunchHostDialog" PopupControlID="HostMachineEditPanel" CancelControlID="btnHostCancel" />
</form>
</body>
</html>
