<%@ Control Language="C#" Inherits="Services_UserControls_ServiceParameters" %>
<%@ Register TagPrefix="uc" TagName="SearchServiceParameters" Src="~/Modules/Services/Wizard/ParametersTabControls/SearchServiceParameters.ascx" %>
<asp:Label ID="Label39" runat="server" />
<asp:Label ID="Label1" runat="server" />
<asp:Label ID="Label2" runat="server" />
<asp:Label ID="lblResourceTip" runat="server" />
<asp:Label ID="Label40" runat="server" />
<asp:Button ID="btnChangeDataFrame" runat="server" Text="Read the data frames" OnClientClick="ServiceWizard.RetrieveDataFrames();return false;" UseSubmitBehavior="false" />
<asp:Label ID="Label41" runat="server" />
<asp:Label ID="Label42" runat="server" />
<asp:Label ID="Label43" runat="server" />
<asp:Label ID="Label45" runat="server" />
<asp:Label ID="Label46" runat="server" />
<asp:Label ID="lblOutputDirecotry" runat="server" />
<asp:Label ID="Label47" runat="server" />
<asp:Label ID="Label48" runat="server" />
<asp:Label ID="blbCacheDir" runat="server" />
<asp:Label ID="Label44" runat="server" />
<asp:Label ID="Label3" runat="server" />
<asp:Label ID="Label4" runat="server" />
<asp:Label ID="lblMaxImgSize" runat="server" />
<asp:Label ID="lblMaxImgSizeRows" runat="server" />
<asp:Label ID="lblMaxImgSizeCols" runat="server" />
<asp:Label ID="lblMaxRasters" runat="server" />
<asp:Label ID="Label5" runat="server" />
<asp:Label ID="lblAllowedCompression" runat="server" />
<asp:Label ID="lblDefaultCompressionQuality" runat="server" />
<asp:Label ID="lblAllowedMosaicMethods" runat="server" />
<asp:Label ID="lblMaxRecordsPerRequest" runat="server" />
<asp:Label ID="lblRasterMetadataLevel" runat="server" />
<asp:Label ID="lblAllowedFields" runat="server" />
<asp:Label ID="lblMaxItems" runat="server" />
<asp:Label ID="lblDirectories" runat="server" />
<asp:Label ID="lblVirtualDirectory" runat="server" />
<asp:Label ID="lblOpDirectory" runat="server" />
<asp:Label ID="lblOpVirtualDirectory" runat="server" />
<asp:Label ID="lblSupportedImgType" runat="server" />
<uc:SearchServiceParameters ID="SearchServiceParameters" runat="server" />
<asp:Button ID="btnAllowedList" runat="server" Text="Allowed List" />
<asp:Label ID="lblALHeader" runat="server" />
<asp:Label ID="lblDefMethod" runat="server" />
<asp:Literal ID="litEmpty" runat="server" />
<asp:Panel ID="allowedListPanel" runat="server"></asp:Panel>
<ajaxToolkit:ModalPopupExtender ID="allowedListModalPopup" runat="server" TargetControlID="btnAllowedList" PopupControlID="allowedListPanel" />
<table class="wizard-step">
<tr><td><label for="txtResourcePath">Resource (file path):</label></td><td><input type="text" id="txtResourcePath" size="60" onchange="ServiceWizard.RetrieveDataFrames();" /> <img id="imgBrowseResource" src="../../Framework/images/expand.gif" alt="Browse" title="Browse" class="lock-icon" onclick="ServiceWizard.ShowFileBrowserComponent();" /></td></tr>
<tr><td><label for="ddlDataFrame">Data frame:</label></td><td><select id="ddlDataFrame"></select></td></tr>
</table>
<span id="lblResourceError" class="error"></span>
