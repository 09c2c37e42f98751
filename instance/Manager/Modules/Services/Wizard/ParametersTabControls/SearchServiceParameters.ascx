<%@ Control Language="C#" Inherits="Modules_Services_Wizard_ParametersTabControls_SearchServiceParameters" %>
<%-- A search service's parameters (SearchServiceParameters.js): the data sources it indexes (Add picks
     a folder or a geodatabase in the share browser), its indexing schedule, and an edited service's
     indexing status (btnSearchServiceSettings). The list's id is the one the code-behind names. --%>
<mgr:CallbackButton style="display:none" ID="btnSearchServiceSettings" runat="server" Text="Search Service Settings" OnClick="GetRegisteredDataSources" />
<asp:Panel ID="SearchServiceParameters" runat="server">
<div id="lblSearchSettingsDisabled" class="error"></div>
<asp:Panel ID="panelRegisteredFoldersAndConnections" runat="server" GroupingText="Data sources">
<table>
<tr><td><asp:Label ID="Label1" runat="server" Text="Folders and geodatabases to index:" AssociatedControlID="btnAdd" /></td></tr>
<tr><td><select id="ServiceWizardTabContainer_Parameters_ServiceParametersUC_SearchServiceParameters_ServiceWizard_ServiceParameters_SearchService_ddlIndexDirectory" multiple="multiple" size="5" style="min-width:420px"></select></td>
<td><asp:Button ID="btnAdd" runat="server" Text="Add..." OnClientClick="SearchServiceParameters.AddDataSource();return false;" UseSubmitBehavior="false" /><br />
<asp:Button ID="btnRemove" runat="server" Text="Remove" OnClientClick="SearchServiceParameters.RemoveDataSource();return false;" UseSubmitBehavior="false" /></td></tr>
<tr><td colspan="2"><asp:Label ID="Label8" runat="server" Text="Each item found in a folder (and its subfolders) or geodatabase is indexed." /></td></tr>
</table>
</asp:Panel>
<asp:Panel ID="panelIndexingLayout" runat="server" GroupingText="Indexing options">
<table>
<tr><td><asp:Label ID="Label3" runat="server" Text="Index new and changed items every:" AssociatedControlID="txtRepeatIntervalInDays" /></td><td><asp:TextBox ID="txtRepeatIntervalInDays" runat="server" Columns="6" /> <asp:Label ID="Label5" runat="server" Text="minutes" /></td></tr>
<tr><td><asp:Label ID="Label4" runat="server" Text="Rebuild the whole index every:" AssociatedControlID="txtFullIndexRepeatInterval" /></td><td><asp:TextBox ID="txtFullIndexRepeatInterval" runat="server" Columns="6" /> <asp:Label ID="Label6" runat="server" Text="days" /></td></tr>
<tr><td><asp:Label ID="Label9" runat="server" Text="Starting at:" AssociatedControlID="txtReindexRunAt" /></td><td><asp:TextBox ID="txtReindexRunAt" runat="server" Columns="6" /> <asp:DropDownList ID="ddlAMPM" runat="server"><asp:ListItem Value="AM">AM</asp:ListItem><asp:ListItem Value="PM">PM</asp:ListItem></asp:DropDownList> <asp:Label ID="Label7" runat="server" Text="(hh:mm)" /></td></tr>
</table>
</asp:Panel>
<asp:Panel ID="IndexingStatusPanel" runat="server" GroupingText="Indexing status" style="display:none">
<table>
<tr><td><asp:Label ID="Label11" runat="server" Text="Items indexed:" /></td><td><asp:Label ID="ItemsIndexed" runat="server" /></td></tr>
<tr><td><asp:Label ID="Label13" runat="server" Text="Status:" /></td><td><asp:Label ID="IndexingStatus" runat="server" /></td></tr>
<tr><td><asp:Label ID="Label15" runat="server" Text="Next indexing:" /></td><td><asp:Label ID="NextIndexing" runat="server" /></td></tr>
<tr><td><asp:Label ID="Label12" runat="server" Text="Next indexing type:" /></td><td><asp:Label ID="NextIndexingType" runat="server" /></td></tr>
</table>
</asp:Panel>
</asp:Panel>
<asp:Button ID="btnBrowser" runat="server" Text="Browser" style="display:none" />
<asp:Panel ID="browserDialog" runat="server" CssClass="dialog" style="display:none">
<div class="dialog-title">Choose a folder (+) or a geodatabase to index</div>
<asp:Panel ID="browserPanel" runat="server"></asp:Panel>
<div class="dialog-buttons"><asp:Button ID="btnBrowserCancel" runat="server" Text="Cancel" UseSubmitBehavior="false" /></div>
</asp:Panel>
<ajaxToolkit:ModalPopupExtender ID="SearchServiceBrowserModalPopupExtender" runat="server" TargetControlID="btnBrowser" PopupControlID="browserDialog" CancelControlID="btnBrowserCancel" />
<ajaxToolkit:MaskedEditExtender ID="MaskedEditExtender1" runat="server" TargetControlID="txtReindexRunAt" Mask="99:99" />
