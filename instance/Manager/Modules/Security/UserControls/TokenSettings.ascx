<%@ Control Language="C#" Inherits="Modules_Security_UserControls_TokenSettings" %>
<script type="text/javascript" src="<%= ResolveUrl("~/Modules/Security/UserControls/TokenSettings.js") %>"></script>
<asp:Button ID="btnLaunchTokenSettingsModalPopup" runat="server" Text="Launch Token Settings Modal Popup" style="display:none" />
<mgr:CallbackButton style="display:none" ID="btnSaveTokenSettings" runat="server" Text="Save Token Settings" OnClick="btnSave_Clicked" />
<mgr:CallbackButton style="display:none" ID="btnEnableTokens" runat="server" Text="Enable Tokens" OnClick="btnEnableTokens_Clicked" />
<mgr:CallbackButton style="display:none" ID="loadTokenSettings" runat="server" Text="load Token Settings" OnClick="DoModalEventHandler" />
<asp:Label ID="Label1" runat="server" Text="Clients must use tokens to access secured services." />
<asp:CheckBox ID="chkUseToken" runat="server" Text="Require tokens" />
<input type="button" id="btnTokenSettings" runat="server" value="Token Settings" onclick="openTokenSettings();" />
<asp:Panel ID="ErrorMessage" runat="server"><asp:Label ID="lblMessage" runat="server" CssClass="error" /></asp:Panel>
<asp:Panel ID="TokenSettingsDialog" runat="server" CssClass="dialog" style="display:none">
<div class="dialog-title"><asp:Label ID="Label3" runat="server" Text="Token Settings" /></div>
<asp:Label ID="Label7" runat="server" Text="A token is valid for the time its client asks for, up to these limits." />
<table id="Table1" runat="server">
<tr><td><asp:Label ID="Label2" runat="server" Text="Short-lived tokens:" /> <asp:Label ID="Label4" runat="server" /> <asp:Label ID="lblTokenWindow" runat="server" /></td>
<td><asp:Panel ID="ShortTokenPanel" runat="server"><asp:DropDownList ID="ddlShortTokenTime" runat="server" /></asp:Panel></td><td><asp:Label ID="lblMinutes" runat="server" Text="minutes" /></td></tr>
<tr><td><asp:Label ID="Label5" runat="server" Text="Long-lived tokens:" /></td>
<td><asp:Panel ID="LongTokenPanel" runat="server"><asp:DropDownList ID="ddlLongTokenTime" runat="server" /></asp:Panel></td><td><asp:Label ID="Label6" runat="server" Text="days" /></td></tr>
<tr><td><asp:Label ID="Label8" runat="server" Text="Shared key:" /></td>
<td colspan="2"><asp:Panel ID="SharedKeyPanel" runat="server"><asp:TextBox ID="txtSharedKey" runat="server" /></asp:Panel></td></tr>
</table>
<asp:Label ID="lblTMessage" runat="server" CssClass="error" />
<div class="dialog-buttons"><asp:Button ID="btnOk" runat="server" Text="Ok" OnClientClick="saveTokenSettings();return false;" /> <asp:Button ID="btnCancel" runat="server" Text="Cancel" /></div>
</asp:Panel>
<ajaxToolkit:ModalPopupExtender ID="LaunchTokenSettingsModalPopupExtender" runat="server" TargetControlID="btnLaunchTokenSettingsModalPopup" PopupControlID="TokenSettingsDialog" CancelControlID="btnCancel" />
