<%@ Control Language="C#" Inherits="Manager_Framework_Permissions" %>
<script type="text/javascript" src="<%= ResolveUrl("~/Framework/Permissions.js") %>"></script>
<asp:Panel ID="PermissionsPanel" runat="server" CssClass="dialog" style="display:none">
<asp:Panel ID="DialogTitlePanel" runat="server" CssClass="dialog-title"></asp:Panel>
<asp:Panel ID="EnableSecurityPanel" runat="server" style="display:none"><asp:CheckBox ID="chkEnableApplicationSecurity" runat="server" Text="Enable security" /></asp:Panel>
<asp:Panel ID="SecurityDisabledMessage" runat="server" style="display:none" CssClass="error"></asp:Panel>
<table>
<tr id="domainBar" runat="server"><td colspan="3"><asp:RadioButton ID="rbLocal" runat="server" GroupName="RoleKind" Text="Local" Checked="true" /> <asp:RadioButton ID="rbDomain" runat="server" GroupName="RoleKind" Text="Domain" /></td></tr>
<tr><td>Available roles</td><td></td><td>Allowed roles</td></tr>
<tr>
<td><asp:Panel ID="AvailableRolesPanel" runat="server"><select id="lstAvailableRoles" runat="server" multiple="true" size="10" style="width:200px"></select></asp:Panel></td>
<td><input type="button" id="btnAdd" runat="server" value="Add &gt;" /><br /><input type="button" id="btnRemove" runat="server" value="&lt; Remove" /></td>
<td><asp:Panel ID="AllowedRolesPanel" runat="server"><select id="lstAllowedRoles" runat="server" multiple="true" size="10" style="width:200px"></select></asp:Panel></td>
</tr>
<tr id="MessageRow" runat="server"><td colspan="3"><asp:Label ID="lblPErrorMessage" runat="server" CssClass="error" /></td></tr>
</table>
<div class="dialog-buttons"><input type="button" id="btnPermissionsOk" value="OK" onclick="savePermissions(false);" /> <input type="button" id="btnPermissionsCancel" value="Cancel" /></div>
</asp:Panel>
<asp:Button ID="btnLaunchPermissionsModalPopup" runat="server" Text="Permissions" style="display:none" />
<ajaxToolkit:ModalPopupExtender ID="PermissionsPopupExtender" BehaviorID="PermissionsPopupExtender" runat="server" TargetControlID="btnLaunchPermissionsModalPopup" PopupControlID="PermissionsPanel" CancelControlID="btnPermissionsCancel" />
<asp:Panel ID="WarningPanel" runat="server" CssClass="dialog" style="display:none">
<div class="dialog-title">Permissions</div>
<div id="lblPermissionsWarning">Some services or folders inside this one have permissions of their own. Apply these permissions to them too?</div>
<div class="dialog-buttons"><input type="button" id="btnWarningYes" value="Yes" /> <input type="button" id="btnWarningNo" value="No" /></div>
</asp:Panel>
<asp:Button ID="btnLaunchWarningModalPopup" runat="server" Text="Warning" style="display:none" />
<ajaxToolkit:ModalPopupExtender ID="WarningPopupExtender" BehaviorID="WarningPopupExtender" runat="server" TargetControlID="btnLaunchWarningModalPopup" PopupControlID="WarningPanel" OkControlID="btnWarningYes" OnOkScript="savePermissions(true);" CancelControlID="btnWarningNo" />
<mgr:CallbackButton style="display:none" ID="loadPermissions" runat="server" Text="load Permissions" OnClick="DoModalEventHandler" />
<mgr:CallbackButton style="display:none" ID="btnSavePermissions" runat="server" Text="Save Permissions" OnClick="PermissionsSavedEventHandler" />
<mgr:CallbackButton style="display:none" ID="btnUpdateView" runat="server" Text="Update View" OnClick="UpdateView" />
