<%@ Control Language="C#" Inherits="Manager_Framework_Permissions" %>
<script type="text/javascript" src="<%= ResolveUrl("~/Framework/Permissions.js") %>"></script>
<asp:Panel ID="DialogTitlePanel" runat="server"></asp:Panel>
<asp:Panel ID="EnableSecurityPanel" runat="server"></asp:Panel>
<asp:Panel ID="SecurityDisabledMessage" runat="server"></asp:Panel>
<asp:Panel ID="AllowedRolesPanel" runat="server"></asp:Panel>
<asp:Panel ID="AvailableRolesPanel" runat="server"></asp:Panel>
<asp:CheckBox ID="chkEnableApplicationSecurity" runat="server" />
<asp:RadioButton ID="rbLocal" runat="server" />
<asp:RadioButton ID="rbDomain" runat="server" />
<table><tr id="domainBar" runat="server"><td></td></tr></table>
<table><tr id="MessageRow" runat="server"><td></td></tr></table>
<select id="lstAvailableRoles" runat="server" multiple="true" size="10"></select>
<select id="lstAllowedRoles" runat="server" multiple="true" size="10"></select>
<input type="button" id="btnAdd" runat="server" value="Add" />
<input type="button" id="btnRemove" runat="server" value="Remove" />
<asp:Label ID="lblPErrorMessage" runat="server" />
<asp:Button ID="btnLaunchPermissionsModalPopup" runat="server" Text="Launch Permissions Modal Popup" />
<asp:Button ID="btnLaunchWarningModalPopup" runat="server" Text="Launch Warning Modal Popup" />
<mgr:CallbackButton style="display:none" ID="loadPermissions" runat="server" Text="load Permissions" OnClick="DoModalEventHandler" />
<mgr:CallbackButton style="display:none" ID="btnSavePermissions" runat="server" Text="Save Permissions" OnClick="PermissionsSavedEventHandler" />
<mgr:CallbackButton style="display:none" ID="btnUpdateView" runat="server" Text="Update View" OnClick="UpdateView" />
