<%@ Control Language="C#" Inherits="Modules_Security_UserControls_TokenSettings" %>
<asp:Button ID="btnLaunchTokenSettingsModalPopup" runat="server" Text="Launch Token Settings Modal Popup" />
<mgr:CallbackButton style="display:none" ID="btnSaveTokenSettings" runat="server" Text="Save Token Settings" OnClick="btnSave_Clicked" />
<mgr:CallbackButton style="display:none" ID="btnEnableTokens" runat="server" Text="Enable Tokens" OnClick="btnEnableTokens_Clicked" />
<mgr:CallbackButton style="display:none" ID="loadTokenSettings" runat="server" Text="load Token Settings" OnClick="DoModalEventHandler" />
<asp:Label ID="Label1" runat="server" />
<asp:CheckBox ID="chkUseToken" runat="server" />
<input type="button" id="btnTokenSettings" runat="server" value="Token Settings" />
<asp:Label ID="Label3" runat="server" />
<asp:Label ID="Label7" runat="server" />
<asp:Label ID="Label2" runat="server" />
<asp:Label ID="Label4" runat="server" />
<asp:Label ID="lblTokenWindow" runat="server" />
<asp:DropDownList ID="ddlShortTokenTime" runat="server" />
<asp:Panel ID="ShortTokenPanel" runat="server"></asp:Panel>
<asp:Label ID="lblMinutes" runat="server" />
<asp:Label ID="Label5" runat="server" />
<asp:DropDownList ID="ddlLongTokenTime" runat="server" />
<asp:Panel ID="LongTokenPanel" runat="server"></asp:Panel>
<asp:Label ID="Label6" runat="server" />
<asp:Label ID="Label8" runat="server" />
<asp:TextBox ID="txtSharedKey" runat="server" />
<asp:Panel ID="SharedKeyPanel" runat="server"></asp:Panel>
<asp:Button ID="btnOk" runat="server" Text="Ok" />
<asp:Button ID="btnCancel" runat="server" Text="Cancel" />
<asp:Label ID="lblTMessage" runat="server" />
<table id="Table1" runat="server"><tr><td></td></tr></table>
<asp:Panel ID="TokenSettingsDialog" runat="server"></asp:Panel>
<asp:Label ID="lblMessage" runat="server" />
<asp:Panel ID="ErrorMessage" runat="server"></asp:Panel>
<ajaxToolkit:ModalPopupExtender ID="LaunchTokenSettingsModalPopupExtender" runat="server" TargetControlID="btnLaunchTokenSettingsModalPopup" PopupControlID="ErrorMessage" />
