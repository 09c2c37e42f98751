<%@ Control Language="C#" Inherits="Modules_Services_Wizard_ParametersTabControls_SearchServiceParameters" %>
<mgr:CallbackButton style="display:none" ID="btnSearchServiceSettings" runat="server" Text="Search Service Settings" OnClick="GetRegisteredDataSources" />
<asp:Label ID="Label1" runat="server" />
<select id="ServiceWizard_ServiceParameters_SearchService_ddlIndexDirectory" runat="server" multiple="true" size="10"></select>
<asp:Label ID="Label7" runat="server" />
<asp:Label ID="Label3" runat="server" />
<asp:TextBox ID="txtRepeatIntervalInDays" runat="server" />
<asp:Label ID="Label5" runat="server" />
<asp:Label ID="Label4" runat="server" />
<asp:TextBox ID="txtFullIndexRepeatInterval" runat="server" />
<asp:Label ID="Label6" runat="server" />
<asp:Label ID="Label9" runat="server" />
<asp:TextBox ID="txtReindexRunAt" runat="server" />
<asp:DropDownList ID="ddlAMPM" runat="server" />
<asp:Panel ID="panelIndexingLayout" runat="server"></asp:Panel>
<asp:Label ID="Label8" runat="server" />
<asp:Button ID="btnAdd" runat="server" Text="Add" />
<asp:Button ID="btnRemove" runat="server" Text="Remove" />
<asp:Panel ID="panelRegisteredFoldersAndConnections" runat="server"></asp:Panel>
<asp:Label ID="Label2" runat="server" />
<asp:Label ID="Label11" runat="server" />
<asp:Label ID="ItemsIndexed" runat="server" />
<asp:Label ID="Label13" runat="server" />
<asp:Label ID="IndexingStatus" runat="server" />
<asp:Label ID="Label15" runat="server" />
<asp:Label ID="NextIndexing" runat="server" />
<asp:Label ID="Label12" runat="server" />
<asp:Label ID="NextIndexingType" runat="server" />
<asp:Panel ID="IndexingStatusPanel" runat="server"></asp:Panel>
<asp:Label ID="Label10" runat="server" />
<asp:Panel ID="SearchServiceParameters" runat="server"></asp:Panel>
<asp:Panel ID="browserPanel" runat="server"></asp:Panel>
<ajaxToolkit:ModalPopupExtender ID="SearchServiceBrowserModalPopupExtender" runat="server" TargetControlID="btnRemove" PopupControlID="browserPanel" />
<ajaxToolkit:MaskedEditExtender ID="MaskedEditExtender1" runat="server" TargetControlID="txtReindexRunAt" Mask="99:99" />
